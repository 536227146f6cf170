namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// Provides a series of convenience methods for data manipulation and extraction from data readers.
    /// </summary>
    /// <permission cref="System.Security.PermissionSet">Public access.</permission>
    public sealed class DataReading
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataReading"/> class.
        /// </summary>
        private DataReading()
        {
        }

        #region IDataReader & IDataRecord

        /// <summary>
        /// This method is used to read a string value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static string ReadStringDataField(IDataReader data, string fieldName)
        {
            // Every typed reader first calls ReadDataField, so a database null reaches the
            // converter as null and yields that converter's default.
            return ReadStringData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read a string value from a data record.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static string ReadStringDataField(IDataRecord data, string fieldName)
        {
            return ReadStringData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read a DateTime value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static DateTime ReadDateTimeDataField(IDataReader data, string fieldName)
        {
            return ReadDateTimeData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read a DateTime value from a data record.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static DateTime ReadDateTimeDataField(IDataRecord data, string fieldName)
        {
            return ReadDateTimeData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read an int value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static int ReadIntegerDataField(IDataReader data, string fieldName)
        {
            return ReadIntegerData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read an int value from a data record.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static int ReadIntegerDataField(IDataRecord data, string fieldName)
        {
            return ReadIntegerData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read an decimal value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static decimal ReadDecimalDataField(IDataReader data, string fieldName)
        {
            return ReadDecimalData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read an decimal value from a data record.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static decimal ReadDecimalDataField(IDataRecord data, string fieldName)
        {
            return ReadDecimalData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read an Integer64 value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static long ReadInteger64DataField(IDataReader data, string fieldName)
        {
            return ReadInteger64Data(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read an Integer64 value from a data record.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static long ReadInteger64DataField(IDataRecord data, string fieldName)
        {
            return ReadInteger64Data(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read a boolean value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static bool ReadBooleanDataField(IDataReader data, string fieldName)
        {
            return ReadBooleanData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read a boolean value from a data record.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static bool ReadBooleanDataField(IDataRecord data, string fieldName)
        {
            return ReadBooleanData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read a GUID value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static Guid ReadGuidDataField(IDataReader data, string fieldName)
        {
            return ReadGuidData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read a GUID value from a data record.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static Guid ReadGuidDataField(IDataRecord data, string fieldName)
        {
            return ReadGuidData(ReadDataField(data, fieldName));
        }

        #endregion

        #region SqlDataReader

        /// <summary>
        /// This method is used to read a string value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static string ReadStringDataField(SqlDataReader data, string fieldName)
        {
            return ReadStringData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read a DateTime value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static DateTime ReadDateTimeDataField(SqlDataReader data, string fieldName)
        {
            return ReadDateTimeData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read an int value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static int ReadIntegerDataField(SqlDataReader data, string fieldName)
        {
            return ReadIntegerData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read an decimal value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static decimal ReadDecimalDataField(SqlDataReader data, string fieldName)
        {
            return ReadDecimalData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read an Integer64 value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static long ReadInteger64DataField(SqlDataReader data, string fieldName)
        {
            return ReadInteger64Data(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read a boolean value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static bool ReadBooleanDataField(SqlDataReader data, string fieldName)
        {
            return ReadBooleanData(ReadDataField(data, fieldName));
        }

        /// <summary>
        /// This method is used to read a GUID value from a data reader.
        /// </summary>
        /// <param name="data"></param>        
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static Guid ReadGuidDataField(SqlDataReader data, string fieldName)
        {
            return ReadGuidData(ReadDataField(data, fieldName));
        }

        #endregion

        #region Helper Methods

        private static string ReadStringData(object value)
        {
            // A null value yields an empty string, never null.
            string returnValue = string.Empty;
            if (value != null)
            {
                if (value is string)
                {
                    returnValue = value as string;
                }
                else
                {
                    // Values that are not strings use their own ToString. Dates and decimals are
                    // therefore formatted with the current culture, so 1.5 may come back as "1,5".
                    returnValue = value.ToString();
                }
            }

            return returnValue;
        }

        private static DateTime ReadDateTimeData(object value)
        {
            // DateTime.MinValue stands for a null or a value of any other type, including a date
            // held as text.
            DateTime returnValue = DateTime.MinValue;
            if (value != null && value is DateTime)
            {
                returnValue = (DateTime)value;
            }

            return returnValue;
        }

        private static int ReadIntegerData(object value)
        {
            // Zero is returned for null and for any type not tested below, such as long or
            // decimal.
            int returnValue = 0;
            if (value != null)
            {
                if (value is int)
                {
                    returnValue = (int)value;
                }

                // A short widens to int without loss, so a smallint column reads the same as an
                // int column.
                if (value is short)
                {
                    returnValue = Convert.ToInt32(value);
                }

                if (value is int)
                {
                    returnValue = Convert.ToInt32(value);
                }
            }

            return returnValue;
        }

        private static long ReadInteger64Data(object value)
        {
            // Zero is returned for null and for any type not tested below, such as decimal.
            long returnValue = 0;
            if (value != null)
            {
                if (value is int)
                {
                    returnValue = (int)value;
                }

                // A short and an int both widen to long without loss, so smaller integer columns
                // also read through here.
                if (value is short)
                {
                    returnValue = Convert.ToInt32(value);
                }

                if (value is int)
                {
                    returnValue = Convert.ToInt32(value);
                }

                if (value is long)
                {
                    returnValue = Convert.ToInt64(value);
                }
            }

            return returnValue;
        }

        private static decimal ReadDecimalData(object value)
        {
            // Only decimal and int are converted. Null and every other type give zero.
            decimal returnValue = decimal.Zero;
            if (value != null)
            {
                if (value is decimal)
                {
                    returnValue = (decimal)value;
                }

                if (value is int)
                {
                    returnValue = new Decimal((int)value);
                }
            }

            return returnValue;
        }

        private static bool ReadBooleanData(object value)
        {
            // False is returned for null and for any type not tested below.
            bool returnValue = false;
            if (value != null)
            {
                if (value is bool)
                {
                    returnValue = (bool)value;
                }

                if (value is int)
                {
                    // Only positive numbers count as true: 1 gives true, while 0 and -1 both give
                    // false.
                    returnValue = (int)value > 0;
                }

                if (value is long)
                {
                    returnValue = (long)value > 0;
                }
            }

            return returnValue;
        }        

        private static Guid ReadGuidData(object value)
        {
            // Guid.Empty, all zeros, is the default for null and for unsupported types.
            Guid returnValue = new Guid();
            if (value != null)
            {
                // Only a non-empty string or a Guid is converted. A string that is not in a valid
                // Guid format makes the Guid constructor throw FormatException. An empty string
                // falls through to Guid.Empty.
                if (value.GetType() == typeof(string) && value.ToString().Length > 0)
                {
                    returnValue = new Guid(value.ToString());
                }

                // The exact type is compared, so only a boxed Guid matches here. A string never
                // reaches this branch.
                if (value.GetType() == typeof(Guid))
                {
                    returnValue = (Guid)value;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Provides an override to extract data from an <see cref="IDataReader"/> object.
        /// </summary>
        /// <param name="dataReader">The data reader from which to fetch the data.</param>
        /// <param name="fieldName">The field from which to read the data.</param>
        /// <returns>The actual data object that was requested or <b>null</b> if no data was found.</returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static object ReadDataField(IDataReader dataReader, string fieldName)
        {
            object value = null;
            // GetOrdinal throws when the reader has no column of this name, so a misspelt field
            // fails loudly instead of returning a default.
            int iField = dataReader.GetOrdinal(fieldName);

            // Database nulls are turned into a plain null here, so every typed reader falls back
            // to its own default instead of receiving DBNull.Value.
            if (!dataReader.IsDBNull(iField))
            {
                value = dataReader.GetValue(iField);
            }

            return value;
        }

        /// <summary>
        /// Provides an override to extract data from an <see cref="IDataRecord"/> object.
        /// </summary>
        /// <param name="dataRecord">The data record from which to fetch the data.</param>
        /// <param name="fieldName">The field from which to read the data.</param>
        /// <returns>The actual data object that was requested or <b>null</b> if no data was found.</returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static object ReadDataField(IDataRecord dataRecord, string fieldName)
        {
            object value = null;
            // The rules are the same as for the IDataReader overload: an unknown name throws, and
            // a database null comes back as null.
            int iField = dataRecord.GetOrdinal(fieldName);

            if (!dataRecord.IsDBNull(iField))
            {
                value = dataRecord.GetValue(iField);
            }

            return value;
        }

        /// <summary>
        /// Provides an override to extract data from a <see cref="SqlDataReader"/> object.
        /// </summary>
        /// <param name="dataReader">The data reader from which to fetch the data.</param>
        /// <param name="fieldName">The field from which to read the data.</param>
        /// <returns>The actual data object that was requested or <b>null</b> if no data was found.</returns>
        /// <permission cref="System.Security.PermissionSet">Public access.</permission>
        public static object ReadDataField(SqlDataReader dataReader, string fieldName)
        {
            object value = null;
            // The rules are the same as for the other overloads: an unknown name throws, and a
            // database null comes back as null.
            int iField = dataReader.GetOrdinal(fieldName);

            if (!dataReader.IsDBNull(iField))
            {
                value = dataReader.GetValue(iField);
            }

            return value;
        }

        #endregion

        /// <summary>
        /// A static method to ensure that a text value is SQL safe by escaping special characters.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>An escaped value.</returns>
        public static string EscapeSQLValue(string value)
        {
            // A null input gives an empty string rather than null, so callers always get a string
            // back.
            string returnValue = string.Empty;
            if( value != null )
            	returnValue = value.Replace("'", "''" );
            return returnValue;
        }

        /// <summary>
        /// A static method to ensure that a text value is SQL safe by escaping special characters.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <param name="maxlength">The maximum length of the result.</param>
        /// <returns>An escaped value.</returns>
        public static string EscapeSQLValue(string value, int maxlength)
        {
            // Quotes are doubled before the length check, so each quote counts twice against
            // maxlength. For example, "a'b" becomes "a''b", which is four characters.
            string returnValue = EscapeSQLValue(value);
            if (returnValue != null)
            {
                // A string exactly maxlength long goes on to Substring, which returns it whole. A
                // negative maxlength makes Substring throw ArgumentOutOfRangeException.
                if (returnValue.Length < maxlength)
                {
                    return returnValue;
                }
                // A cut inside a doubled quote drops its lone first half, so the result stays escaped.
                string cut = returnValue.Substring(0, maxlength);
                return (cut.Length - cut.TrimEnd('\'').Length) % 2 == 0 ? cut : cut.Substring(0, maxlength - 1);
            }
            return null;
        }
    }
}

/*
 * xUnit tests for the DataReading helpers. Table loads one fixture of seven named columns and
 * three rows, the last all DBNull. The row tests read it back through an IDataReader, through the
 * IDataRecord items of an enumerated DataTableReader, and through a SqlDataReader that
 * SqlServerStub serves over loopback TCP, comparing each row with Expected for the typed readers
 * and with Raw for ReadDataField. Field builds one-value readers for the checks on widening,
 * booleans, unconverted types and Guid text, and two tests cover EscapeSQLValue.
 */
namespace DataReading.Tests
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using Stubs;
    using Xunit;

    public class DataReadingTests
    {
        /// <summary>
        /// Names, each entry of Rows and Defaults are compared position by position, so all of them
        /// must keep the same column order.
        /// </summary>
        private static readonly string[] Names = { "Name", "Born", "Count", "Price", "Total", "Active", "Id" };

        /// <summary>
        /// Rows[0] may hold no DBNull because Table takes each column's type from it. Its values
        /// also survive the stub's encoding exactly: 08:30 is 30,600 seconds, or 9,180,000
        /// three-hundredths, a whole number. Likewise 12.5 and -0.25 times 10,000 give 125,000 and
        /// 2,500, with nothing cut off by Truncate.
        /// </summary>
        private static readonly object[][] Rows =
        {
            new object[] { "Ann", new DateTime(1980, 5, 17, 8, 30, 0), 42, 12.5m, 5000000000L, true, new Guid("6f9619ff-8b86-d011-b42d-00cf4fc964ff") },
            new object[] { "Bob O'Neil", new DateTime(2001, 12, 31), -7, -0.25m, -3L, false, new Guid("0b1e9b3a-7a4c-4c2e-9a51-3c1d2e4f5a6b") },
            new object[] { DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value },
        };

        /// <summary>
        /// What every typed reader is expected to return for DBNull, in Names order; text comes
        /// back as an empty string, not null.
        /// </summary>
        private static readonly object[] Defaults = { "", DateTime.MinValue, 0, 0m, 0L, false, Guid.Empty };

        [Fact]
        public void ReadsTypedValuesFromDataReader()
        {
            using IDataReader reader = Table().CreateDataReader();
            foreach (object[] row in Rows)
            {
                Assert.True(reader.Read());
                // Assert.Equal compares the two arrays element by element with Equals on the boxed
                // values, so a reader must return the exact type too: a boxed 42L would not equal
                // 42.
                Assert.Equal(Expected(row), new object[]
                {
                    DataReading.ReadStringDataField(reader, "Name"),
                    DataReading.ReadDateTimeDataField(reader, "Born"),
                    DataReading.ReadIntegerDataField(reader, "Count"),
                    DataReading.ReadDecimalDataField(reader, "Price"),
                    DataReading.ReadInteger64DataField(reader, "Total"),
                    DataReading.ReadBooleanDataField(reader, "Active"),
                    DataReading.ReadGuidDataField(reader, "Id"),
                });
            }
        }

        [Fact]
        public void ReadsTypedValuesFromDataRecord()
        {
            using DataTableReader reader = Table().CreateDataReader();
            // Counts the records, so the final assertion proves that all three rows were
            // enumerated.
            int index = 0;
            foreach (IDataRecord record in reader)
            {
                Assert.Equal(Expected(Rows[index++]), new object[]
                {
                    DataReading.ReadStringDataField(record, "Name"),
                    DataReading.ReadDateTimeDataField(record, "Born"),
                    DataReading.ReadIntegerDataField(record, "Count"),
                    DataReading.ReadDecimalDataField(record, "Price"),
                    DataReading.ReadInteger64DataField(record, "Total"),
                    DataReading.ReadBooleanDataField(record, "Active"),
                    DataReading.ReadGuidDataField(record, "Id"),
                });
            }

            Assert.Equal(Rows.Length, index);
        }

        [Fact]
        public void ReadsTypedValuesFromSqlDataReader()
        {
            using SqlServerStub server = new SqlServerStub(Table());
            using SqlConnection connection = new SqlConnection(server.ConnectionString);
            connection.Open();
            using SqlCommand command = new SqlCommand("SELECT * FROM People", connection);
            using SqlDataReader reader = command.ExecuteReader();
            foreach (object[] row in Rows)
            {
                Assert.True(reader.Read());
                Assert.Equal(Expected(row), new object[]
                {
                    DataReading.ReadStringDataField(reader, "Name"),
                    DataReading.ReadDateTimeDataField(reader, "Born"),
                    DataReading.ReadIntegerDataField(reader, "Count"),
                    DataReading.ReadDecimalDataField(reader, "Price"),
                    DataReading.ReadInteger64DataField(reader, "Total"),
                    DataReading.ReadBooleanDataField(reader, "Active"),
                    DataReading.ReadGuidDataField(reader, "Id"),
                });
                Assert.Equal(Raw(row), Array.ConvertAll(Names, name => DataReading.ReadDataField(reader, name)));
            }

            // A missing column is expected to throw IndexOutOfRangeException through a
            // SqlDataReader but ArgumentException through the DataTableReader in the next test, so
            // the exception type depends on the reader.
            Assert.Throws<IndexOutOfRangeException>(() => DataReading.ReadDataField(reader, "Missing"));
        }

        [Fact]
        public void ReadsRawValuesAndNullForDatabaseNull()
        {
            using IDataReader reader = Table().CreateDataReader();
            foreach (object[] row in Rows)
            {
                Assert.True(reader.Read());
                Assert.Equal(Raw(row), Array.ConvertAll(Names, name => DataReading.ReadDataField(reader, name)));
            }

            Assert.Throws<ArgumentException>(() => DataReading.ReadDataField(reader, "Missing"));
        }

        [Fact]
        public void EscapesTextForSql()
        {
            Assert.Equal("Bob O''Neil", DataReading.EscapeSQLValue("Bob O'Neil"));
            Assert.Equal("Bob O", DataReading.EscapeSQLValue("Bob O'Neil", 6));
        }

        [Fact]
        public void EscapeSqlValueTreatsNullAndNegativeLength()
        {
            // A null text is expected to give an empty string, and a negative length to throw
            // ArgumentOutOfRangeException rather than being clamped.
            Assert.Equal("", DataReading.EscapeSQLValue(null));
            Assert.Throws<ArgumentOutOfRangeException>(() => DataReading.EscapeSQLValue("a", -1));
        }

        [Fact]
        public void WidensSmallerIntegers()
        {
            // Field picks the column type from the value, so (short)7 makes an Int16 column and
            // the plain 7 below makes an Int32 one.
            Assert.Equal(7, DataReading.ReadIntegerDataField(Field((short)7), "Value"));
            Assert.Equal(7L, DataReading.ReadInteger64DataField(Field((short)7), "Value"));
            Assert.Equal(7L, DataReading.ReadInteger64DataField(Field(7), "Value"));
            Assert.Equal(7m, DataReading.ReadDecimalDataField(Field(7), "Value"));
        }

        [Fact]
        public void ReadsOnlyPositiveNumbersAsTrue()
        {
            Assert.True(DataReading.ReadBooleanDataField(Field(1), "Value"));
            // -1 reads as false, so a nonzero number is not enough: only values above zero count
            // as true, for both int and long columns.
            Assert.False(DataReading.ReadBooleanDataField(Field(-1), "Value"));
            Assert.True(DataReading.ReadBooleanDataField(Field(1L), "Value"));
            Assert.False(DataReading.ReadBooleanDataField(Field(0L), "Value"));
        }

        [Fact]
        public void GivesDefaultsForUnconvertedTypes()
        {
            // A long or decimal column is not narrowed to int even when the value fits, and date
            // text is not parsed; each gives its type's default instead.
            Assert.Equal(0, DataReading.ReadIntegerDataField(Field(5L), "Value"));
            Assert.Equal(0, DataReading.ReadIntegerDataField(Field(5m), "Value"));
            Assert.Equal(DateTime.MinValue, DataReading.ReadDateTimeDataField(Field("2001-12-31"), "Value"));
            Assert.Equal(42.ToString(), DataReading.ReadStringDataField(Field(42), "Value"));
        }

        [Fact]
        public void ReadsGuidsFromGuidsAndText()
        {
            Guid id = (Guid)Rows[0][6];
            Assert.Equal(id, DataReading.ReadGuidDataField(Field(id), "Value"));
            // Text is parsed into a Guid, empty text gives Guid.Empty, and malformed text throws
            // FormatException instead of giving a default.
            Assert.Equal(id, DataReading.ReadGuidDataField(Field(id.ToString()), "Value"));
            Assert.Equal(Guid.Empty, DataReading.ReadGuidDataField(Field(""), "Value"));
            Assert.Throws<FormatException>(() => DataReading.ReadGuidDataField(Field("not a guid"), "Value"));
        }

        private static DataTable Table()
        {
            DataTable table = new DataTable("People");
            for (int i = 0; i < Names.Length; i++)
            {
                table.Columns.Add(Names[i], Rows[0][i].GetType());
            }

            foreach (object[] row in Rows)
            {
                table.Rows.Add(row);
            }

            return table;
        }

        private static object[] Expected(object[] row)
        {
            // Only the first value is checked, which works because the fixture's null row is
            // DBNull in every column.
            return row[0] is DBNull ? Defaults : row;
        }

        private static object[] Raw(object[] row)
        {
            // ReadDataField is expected to give null, not DBNull.Value, for a database null, and
            // every other value unchanged.
            return Array.ConvertAll(row, value => value is DBNull ? null : value);
        }

        private static IDataReader Field(object value)
        {
            DataTable table = new DataTable();
            // value must not be null, since GetType on null throws NullReferenceException.
            table.Columns.Add("Value", value.GetType());
            table.Rows.Add(value);
            IDataReader reader = table.CreateDataReader();
            // Moves to the single row so the caller can read the field at once.
            reader.Read();
            return reader;
        }
    }
}

/*
 * Builds an in-memory People table of seven typed columns and three rows, then reads every row
 * three ways with the DataReading helpers and prints the typed values. The three ways are an
 * IDataReader, the IDataRecord items that enumerating a DataTableReader yields, and a
 * SqlDataReader that SqlServerStub feeds over loopback TCP. It ends by printing EscapeSQLValue's
 * result for a name holding an apostrophe, with and without a length limit.
 */
namespace Example
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using Stubs;

    /// <summary>
    /// Reads a small table through each of the overloads of <see cref="DataReading"/>, the last
    /// through SQL Server's stand-in, and escapes a text for SQL.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            DataTable table = new DataTable("People");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Born", typeof(DateTime));
            table.Columns.Add("Count", typeof(int));
            table.Columns.Add("Price", typeof(decimal));
            table.Columns.Add("Total", typeof(long));
            table.Columns.Add("Active", typeof(bool));
            table.Columns.Add("Id", typeof(Guid));
            table.Rows.Add("Ann", new DateTime(1980, 5, 17), 42, 12.5m, 5000000000L, true, new Guid("6f9619ff-8b86-d011-b42d-00cf4fc964ff"));
            table.Rows.Add("Bob", new DateTime(2001, 12, 31), -7, -0.25m, -3L, false, new Guid("0b1e9b3a-7a4c-4c2e-9a51-3c1d2e4f5a6b"));
            // Every column of this row is DBNull, so each reading path also prints what the typed
            // readers give for a database null. DataReadingTests expects defaults there, such as
            // an empty string, zero and DateTime.MinValue.
            table.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);

            // Declaring the variable as IDataReader makes the compiler pick the IDataReader
            // overloads, even though CreateDataReader returns a DataTableReader.
            using (IDataReader reader = table.CreateDataReader())
            {
                while (reader.Read())
                {
                    Print("IDataReader", DataReading.ReadStringDataField(reader, "Name"), DataReading.ReadDateTimeDataField(reader, "Born"),
                        DataReading.ReadIntegerDataField(reader, "Count"), DataReading.ReadDecimalDataField(reader, "Price"),
                        DataReading.ReadInteger64DataField(reader, "Total"), DataReading.ReadBooleanDataField(reader, "Active"),
                        DataReading.ReadGuidDataField(reader, "Id"));
                }
            }

            using (DataTableReader reader = table.CreateDataReader())
            {
                // Enumerating advances the DataTableReader itself, one row per item, and each item
                // is typed as IDataRecord so the IDataRecord overloads are chosen.
                foreach (IDataRecord record in reader)
                {
                    Print("IDataRecord", DataReading.ReadStringDataField(record, "Name"), DataReading.ReadDateTimeDataField(record, "Born"),
                        DataReading.ReadIntegerDataField(record, "Count"), DataReading.ReadDecimalDataField(record, "Price"),
                        DataReading.ReadInteger64DataField(record, "Total"), DataReading.ReadBooleanDataField(record, "Active"),
                        DataReading.ReadGuidDataField(record, "Id"));
                }
            }

            // Usings dispose in reverse order: reader, then connection, then the stub, so the stub
            // keeps listening while the connection still talks to it. The connection string sets
            // Pooling=false, so closing the connection also closes its socket.
            using (SqlServerStub server = new SqlServerStub(table))
            using (SqlConnection connection = new SqlConnection(server.ConnectionString))
            {
                connection.Open();
                SqlCommand command = new SqlCommand("SELECT * FROM People", connection);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Print("SqlDataReader", DataReading.ReadStringDataField(reader, "Name"), DataReading.ReadDateTimeDataField(reader, "Born"),
                            DataReading.ReadIntegerDataField(reader, "Count"), DataReading.ReadDecimalDataField(reader, "Price"),
                            DataReading.ReadInteger64DataField(reader, "Total"), DataReading.ReadBooleanDataField(reader, "Active"),
                            DataReading.ReadGuidDataField(reader, "Id"));
                    }
                }
            }

            Console.WriteLine("EscapeSQLValue(\"Bob O'Neil\"): " + DataReading.EscapeSQLValue("Bob O'Neil"));
            // DataReadingTests expects "Bob O" here, five characters, where a plain six-character
            // prefix would end with the apostrophe.
            Console.WriteLine("EscapeSQLValue(\"Bob O'Neil\", 6): " + DataReading.EscapeSQLValue("Bob O'Neil", 6));
        }

        private static void Print(string source, params object[] values)
        {
            // string.Join formats each boxed value with its ToString, so dates and decimals print
            // in the current culture.
            Console.WriteLine(source + ": " + string.Join(" | ", values));
        }
    }
}

// A plain stand-in for SQL Server, for the tests and the example: it listens on 127.0.0.1 and
// speaks just enough of SQL Server's wire protocol (TDS 7.4) for System.Data.SqlClient. It answers
// pre-login (no encryption) and login without checking the user, and answers every SQL batch,
// without parsing it, with the rows of its one DataTable as one result set.
namespace Stubs
{
    using System;
    using System.Data;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Serves one <see cref="DataTable"/> to System.Data.SqlClient as a SQL Server would.
    /// </summary>
    public sealed class SqlServerStub : IDisposable
    {
        private readonly DataTable table;
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        /// <summary>
        /// Starts listening on a free port of 127.0.0.1.
        /// </summary>
        /// <param name="table">The table that answers every SQL batch.</param>
        public SqlServerStub(DataTable table)
        {
            this.table = table;
            listener.Start();
            Task.Run(Accept);
        }

        /// <summary>
        /// The connection string that reaches this stand-in.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                return "Data Source=127.0.0.1," + port + ";User ID=stub;Password=stub;Pooling=false;Encrypt=false";
            }
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            listener.Stop();
        }

        private async Task Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte type = ReadMessage(stream);
                        // Messages of any other type, such as an RPC request or an attention
                        // signal, are read and then left unanswered here, whereas SQL Server
                        // replies to them.
                        if (type == 0x12)
                        {
                            Send(stream, PreLoginAnswer());
                        }
                        else if (type == 0x10)
                        {
                            Send(stream, LoginAnswer());
                        }
                        else if (type == 0x01)
                        {
                            Send(stream, ResultSet());
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        // Reads the packets of one message and returns its type; the body itself is not needed.
        private static byte ReadMessage(Stream stream)
        {
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                stream.ReadExactly(new byte[((header[2] << 8) | header[3]) - 8]);
            }
            while ((header[1] & 0x01) == 0);
            return header[0];
        }

        private static void Send(Stream stream, byte[] body)
        {
            int offset = 0;
            byte packet = 1;
            do
            {
                int size = Math.Min(4088, body.Length - offset);
                bool last = offset + size == body.Length;
                byte[] header = { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packet++, 0 };
                stream.Write(header);
                stream.Write(body, offset, size);
                offset += size;
            }
            while (offset < body.Length);
        }

        private static byte[] PreLoginAnswer()
        {
            // VERSION at offset 11, 6 bytes; ENCRYPTION at offset 17, 1 byte: not supported.
            return new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 };
        }

        private static byte[] LoginAnswer()
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body);
            byte[] name = Encoding.Unicode.GetBytes("SqlServerStub");

            // ENVCHANGE with the server's collation, whose locale (1033) the client uses to look up
            // column names.
            writer.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            writer.Write((byte)1);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            writer.Write((byte)(name.Length / 2));
            writer.Write(name);
            writer.Write(new byte[] { 16, 0, 0, 0 });
            WriteDone(writer, 0, 0, 0);
            return body.ToArray();
        }

        private byte[] ResultSet()
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body);
            writer.Write((byte)0x81);
            writer.Write((ushort)table.Columns.Count);
            foreach (DataColumn column in table.Columns)
            {
                writer.Write(0u);
                writer.Write((ushort)0x0001);
                writer.Write(TypeInfo(column.DataType));
                writer.Write((byte)column.ColumnName.Length);
                writer.Write(Encoding.Unicode.GetBytes(column.ColumnName));
            }

            foreach (DataRow row in table.Rows)
            {
                writer.Write((byte)0xD1);
                foreach (DataColumn column in table.Columns)
                {
                    WriteValue(writer, column.DataType, row[column]);
                }
            }

            WriteDone(writer, 0x0010, 0x00C1, table.Rows.Count);
            return body.ToArray();
        }

        private static byte[] TypeInfo(Type type)
        {
            if (type == typeof(string))
            {
                return new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 };
            }

            if (type == typeof(int))
            {
                return new byte[] { 0x26, 4 };
            }

            if (type == typeof(long))
            {
                return new byte[] { 0x26, 8 };
            }

            if (type == typeof(bool))
            {
                return new byte[] { 0x68, 1 };
            }

            if (type == typeof(DateTime))
            {
                return new byte[] { 0x6F, 8 };
            }

            if (type == typeof(decimal))
            {
                return new byte[] { 0x6A, 17, 38, 4 };
            }

            if (type == typeof(Guid))
            {
                return new byte[] { 0x24, 16 };
            }

            throw new NotSupportedException("SqlServerStub serves no column of type " + type);
        }

        private static void WriteValue(BinaryWriter writer, Type type, object value)
        {
            if (value is DBNull)
            {
                // A string column's NULL is the length 0xFFFF; every other type's is the size 0.
                if (type == typeof(string))
                {
                    writer.Write((ushort)0xFFFF);
                }
                else
                {
                    writer.Write((byte)0);
                }
            }
            else if (value is string text)
            {
                writer.Write((ushort)(text.Length * 2));
                writer.Write(Encoding.Unicode.GetBytes(text));
            }
            else if (value is int number)
            {
                writer.Write((byte)4);
                writer.Write(number);
            }
            else if (value is long longNumber)
            {
                writer.Write((byte)8);
                writer.Write(longNumber);
            }
            else if (value is bool flag)
            {
                writer.Write((byte)1);
                writer.Write(flag);
            }
            else if (value is DateTime date)
            {
                TimeSpan time = date.TimeOfDay;
                writer.Write((byte)8);
                writer.Write((date.Date - new DateTime(1900, 1, 1)).Days);
                writer.Write((uint)Math.Round(time.Ticks * 300.0 / TimeSpan.TicksPerSecond));
            }
            else if (value is decimal amount)
            {
                int[] bits = decimal.GetBits(decimal.Truncate(Math.Abs(amount) * 10000m));
                writer.Write((byte)17);
                writer.Write((byte)(amount < 0 ? 0 : 1));
                writer.Write(bits[0]);
                writer.Write(bits[1]);
                writer.Write(bits[2]);
                writer.Write(0);
            }
            else if (value is Guid id)
            {
                writer.Write((byte)16);
                writer.Write(id.ToByteArray());
            }
        }

        private static void WriteDone(BinaryWriter writer, ushort status, ushort command, long rows)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write(command);
            writer.Write(rows);
        }
    }
}

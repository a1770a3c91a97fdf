/*
 * Stand-in for SQL Server, not the real product: SQL Server cannot be had on this machine. A small
 * TDS server on 127.0.0.1:1433 that also answers SQL Browser instance look-ups on UDP 1434. It runs
 * what it receives on one SQLite database (Mono.Data.Sqlite), seeded at start from seed.sql beside
 * it, with the schemas sys, dbo and SalesLT attached so that the given SQL runs as written. SQL
 * batches, RPC calls of sp_executesql and of the stored procedures kept in sys.sql_modules (their
 * bodies run with the call's parameters bound by name), and transaction requests (acknowledged).
 * Any login, SQL or SSPI, is accepted. Failures go back as TDS error tokens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql");
            Database database = new Database(File.ReadAllText(seed));
            TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            new Thread(Browser) { IsBackground = true }.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433 (browser on udp 1434)");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, database).Run()) { IsBackground = true }.Start();
            }
        }

        // SQL Browser: a CLNT_UCAST_INST request (0x04 + instance name) is answered with that
        // instance on tcp port 1433.
        static void Browser()
        {
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = udp.Receive(ref from);
                // Any instance name that is asked for gets an answer naming this one TCP port. SQL
                // Server's Browser service answers only for instances that are installed and stays
                // silent otherwise.
                if (request.Length < 1 || request[0] != 0x04)
                {
                    continue;
                }
                string instance = Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0');
                byte[] text = Encoding.ASCII.GetBytes("ServerName;" + Environment.MachineName + ";InstanceName;" + instance.ToUpperInvariant() +
                    ";IsClustered;No;Version;10.0.1600.22;tcp;1433;;");
                byte[] response = new byte[text.Length + 3];
                response[0] = 0x05;
                response[1] = (byte)text.Length;
                response[2] = (byte)(text.Length >> 8);
                Array.Copy(text, 0, response, 3, text.Length);
                udp.Send(response, response.Length, from);
            }
        }
    }

    // The SQLite engine behind every session, one request at a time.
    class Database
    {
        SqliteConnection connection = new SqliteConnection("Data Source=:memory:");

        public Database(string seed)
        {
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "ATTACH ':memory:' AS sys; ATTACH ':memory:' AS dbo; ATTACH ':memory:' AS SalesLT;" + seed;
                command.ExecuteNonQuery();
            }
        }

        // SQL Server forms that SQLite does not take, rewritten to SQLite's.
        static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\b\w+\.(\w+)\.\*", "$1.*");
            sql = Regex.Replace(sql, @"scope_identity\(\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"@@ROWCOUNT", "changes()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\binsert\s+(?!into\b)", "INSERT INTO ", RegexOptions.IgnoreCase);
            return SeparateStatements(sql);
        }

        // T-SQL needs no ';' between statements: one goes before each statement that starts a line
        // outside parentheses, unless it goes on from a UNION.
        static string SeparateStatements(string sql)
        {
            StringBuilder separated = new StringBuilder();
            int depth = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                depth += sql[i] == '(' ? 1 : sql[i] == ')' ? -1 : 0;
                if (sql[i] == '\n' && depth == 0 &&
                    Regex.IsMatch(sql.Substring(i + 1), @"^\s*(SELECT|INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase) &&
                    !Regex.IsMatch(separated.ToString(), @"(^|;|\bUNION(\s+ALL)?|\bEXCEPT|\bINTERSECT)\s*$", RegexOptions.IgnoreCase))
                {
                    separated.Append(';');
                }
                separated.Append(sql[i]);
            }
            return separated.ToString();
        }

        public string ProcedureBody(string name)
        {
            lock (this)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT m.definition FROM sys.sql_modules m JOIN sys.all_objects o ON o.object_id = m.object_id " +
                        "WHERE o.type = 'P' AND o.name = @name";
                    command.Parameters.Add(new SqliteParameter("@name", name));
                    return command.ExecuteScalar() as string;
                }
            }
        }

        // Runs sql with the parameters and writes its result sets; returns the rows it changed.
        public int Execute(string sql, List<KeyValuePair<string, object>> parameters, TokenWriter output, byte doneToken)
        {
            if (sql.Trim().Length == 0)
            {
                return 0;
            }
            lock (this)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = Translate(sql);
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        command.Parameters.Add(new SqliteParameter(parameter.Key, parameter.Value ?? DBNull.Value));
                    }
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0)
                            {
                                output.WriteResult(reader, doneToken);
                            }
                        } while (reader.NextResult());
                        return Math.Max(reader.RecordsAffected, 0);
                    }
                }
            }
        }
    }

    // One client connection: reads TDS messages and answers each.
    class Session
    {
        const int PacketSize = 4096;
        TcpClient client;
        NetworkStream stream;
        Database database;
        long transaction;

        public Session(TcpClient client, Database database)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.database = database;
        }

        public void Run()
        {
            using (client)
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(out type)) != null)
                    {
                        TokenWriter output = new TokenWriter();
                        switch (type)
                        {
                            case 0x12: PreLogin(output); break;
                            case 0x10: Login(new TdsReader(message), output); break;
                            case 0x01: Batch(new TdsReader(message), output); break;
                            case 0x03: Rpc(new TdsReader(message), output); break;
                            case 0x0E: TransactionRequest(new TdsReader(message), output); break;
                            case 0x06: output.Done(0xFD, 0x20, 0, 0); break;
                            default: output.Error("Unsupported TDS message " + type); output.Done(0xFD, 0x02, 0, 0); break;
                        }
                        Send(output.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        byte[] ReadMessage(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(header, 8))
                {
                    return null;
                }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(body, body.Length))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        bool ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        void Send(byte[] data)
        {
            int offset = 0;
            byte packet = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                byte[] header = { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(data, offset, length);
                offset += length;
            } while (offset < data.Length);
        }

        // No encryption, the instance matches, no MARS.
        void PreLogin(TokenWriter output)
        {
            byte[][] options = { new byte[] { 10, 0, 0x06, 0x40, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[0], new byte[] { 0x00 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                output.Byte((byte)i);
                output.Bytes(new byte[] { (byte)(offset >> 8), (byte)offset, (byte)(options[i].Length >> 8), (byte)options[i].Length });
                offset += options[i].Length;
            }
            output.Byte(0xFF);
            foreach (byte[] option in options)
            {
                output.Bytes(option);
            }
        }

        void Login(TdsReader login, TokenWriter output)
        {
            login.Position = 68;
            int databaseOffset = login.UShort();
            int databaseLength = login.UShort();
            string database = Encoding.Unicode.GetString(login.Data, databaseOffset, databaseLength * 2);
            // The database named in the login is only echoed back in the environment change, and
            // every session works on the same SQLite database. SQL Server instead switches to the
            // named database and refuses the login if that database does not exist.
            output.EnvChange(1, database, "master");
            output.Byte(0xE3);
            output.UShort(8);
            output.Byte(7);
            output.Byte(5);
            output.Bytes(TokenWriter.Collation);
            output.Byte(0);
            output.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
            byte[] program = Encoding.Unicode.GetBytes("SQL Server stand-in");
            output.Byte(0xAD);
            output.UShort(1 + 4 + 1 + program.Length + 4);
            output.Byte(1);
            output.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            output.Byte((byte)(program.Length / 2));
            output.Bytes(program);
            output.Bytes(new byte[] { 10, 0, 0x06, 0x40 });
            output.Done(0xFD, 0, 0, 0);
        }

        static void SkipAllHeaders(TdsReader request)
        {
            int length = request.Int();
            request.Position += length - 4;
        }

        void Batch(TdsReader request, TokenWriter output)
        {
            SkipAllHeaders(request);
            string sql = Encoding.Unicode.GetString(request.Data, request.Position, request.Data.Length - request.Position);
            Run(sql, new List<KeyValuePair<string, object>>(), output, false);
        }

        void Rpc(TdsReader request, TokenWriter output)
        {
            SkipAllHeaders(request);
            int nameLength = request.UShort();
            // Of the procedures sent by id, only sp_executesql is recognised. Any other id leaves
            // the name empty, and that empty name is then looked up in sys.sql_modules. SQL Server
            // runs its other special procedures, such as sp_prepare, by id as well.
            string name = nameLength == 0xFFFF ? (request.UShort() == 10 ? "sp_executesql" : "") : request.Text(nameLength);
            request.UShort();
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (request.Position < request.Data.Length)
            {
                string parameterName = request.Text(request.Byte());
                // The parameter's status flags are skipped, and no RETURNVALUE token is ever
                // written. OUTPUT parameters therefore get no value back, unlike SQL Server, which
                // returns each one after the call.
                request.Byte();
                parameters.Add(new KeyValuePair<string, object>(parameterName.StartsWith("@") ? parameterName : "@" + parameterName, request.Value()));
            }
            name = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']');
            string sql;
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                sql = (string)parameters[0].Value;
                parameters.RemoveRange(0, Math.Min(2, parameters.Count));
            }
            else
            {
                sql = database.ProcedureBody(name);
                if (sql == null)
                {
                    output.Error("Could not find stored procedure '" + name + "'.");
                    output.Done(0xFE, 0x02, 0, 0);
                    return;
                }
            }
            Run(sql, parameters, output, true);
        }

        void Run(string sql, List<KeyValuePair<string, object>> parameters, TokenWriter output, bool rpc)
        {
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            try
            {
                int changed = database.Execute(sql, parameters, output, done);
                if (rpc)
                {
                    // The return status sent is always 0. SQL Server sends the value given by the
                    // procedure's RETURN statement.
                    output.Byte(0x79);
                    output.Int(0);
                }
                output.Done(rpc ? (byte)0xFE : done, 0x10, 0xC3, changed);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(sql + "\n  " + e.Message);
                output.Error(e.Message);
                output.Done(rpc ? (byte)0xFE : done, 0x02, 0, 0);
            }
        }

        // Begin, commit and rollback are acknowledged with the transaction's descriptor.
        void TransactionRequest(TdsReader request, TokenWriter output)
        {
            SkipAllHeaders(request);
            int kind = request.UShort();
            // Nothing is begun, committed or rolled back on the SQLite database, because each
            // statement takes effect as soon as it runs. A rollback here undoes nothing, unlike in
            // SQL Server.
            if (kind == 5)
            {
                transaction++;
                output.TransactionChange(8, transaction, true);
            }
            else if (kind == 7 || kind == 8)
            {
                output.TransactionChange((byte)(kind == 7 ? 9 : 10), transaction, false);
            }
            output.Done(0xFD, 0, 0, 0);
        }
    }

    class TdsReader
    {
        public byte[] Data;
        public int Position;

        public TdsReader(byte[] data)
        {
            Data = data;
        }

        public byte Byte() { return Data[Position++]; }
        public int UShort() { Position += 2; return BitConverter.ToUInt16(Data, Position - 2); }
        public int Int() { Position += 4; return BitConverter.ToInt32(Data, Position - 4); }

        public byte[] Bytes(int count)
        {
            byte[] bytes = new byte[count];
            Array.Copy(Data, Position, bytes, 0, count);
            Position += count;
            return bytes;
        }

        public string Text(int characters)
        {
            return Encoding.Unicode.GetString(Bytes(characters * 2));
        }

        static long Integer(byte[] bytes)
        {
            long value = 0;
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                value = (value << 8) | bytes[i];
            }
            return bytes.Length < 8 ? (value << (64 - 8 * bytes.Length)) >> (64 - 8 * bytes.Length) : value;
        }

        // A parameter's TYPE_INFO and value, as the value that SQLite is given: the types that
        // SqlClient sends for the callers' parameters.
        public object Value()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6F:
                    {
                        Byte();
                        int length = Byte();
                        if (length == 0) return null;
                        byte[] bytes = Bytes(length);
                        if (type != 0x6F) return Integer(bytes);
                        return Date(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(BitConverter.ToUInt32(bytes, 4) * 10 / 3.0));
                    }
                case 0x6A: case 0x6C:
                    {
                        Byte(); Byte();
                        int scale = Byte();
                        int length = Byte();
                        if (length == 0) return null;
                        int sign = Byte();
                        byte[] magnitude = Bytes(length - 1);
                        return new decimal(BitConverter.ToInt32(magnitude, 0), length > 5 ? BitConverter.ToInt32(magnitude, 4) : 0,
                            length > 9 ? BitConverter.ToInt32(magnitude, 8) : 0, sign == 0, (byte)scale);
                    }
                case 0x2A:
                    {
                        int scale = Byte();
                        int length = Byte();
                        if (length == 0) return null;
                        byte[] time = Bytes(length - 3);
                        byte[] date = Bytes(3);
                        return Date(new DateTime(1, 1, 1).AddDays(Integer(Pad(date))).AddTicks(Integer(Pad(time)) * (long)Math.Pow(10, 7 - scale)));
                    }
                case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                    {
                        int maximum = UShort();
                        if (type == 0xE7 || type == 0xEF) Bytes(5);
                        byte[] bytes;
                        if (maximum == 0xFFFF)
                        {
                            Position += 8;
                            if (BitConverter.ToInt64(Data, Position - 8) == -1) return null;
                            MemoryStream chunks = new MemoryStream();
                            int chunk;
                            while ((chunk = Int()) != 0) chunks.Write(Bytes(chunk), 0, chunk);
                            bytes = chunks.ToArray();
                        }
                        else
                        {
                            int length = UShort();
                            if (length == 0xFFFF) return null;
                            bytes = Bytes(length);
                        }
                        return type == 0xE7 || type == 0xEF ? (object)Encoding.Unicode.GetString(bytes) : bytes;
                    }
                default:
                    throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2"));
            }
        }

        static byte[] Pad(byte[] bytes)
        {
            byte[] padded = new byte[8];
            Array.Copy(bytes, padded, bytes.Length);
            return padded;
        }

        static string Date(DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }

    // Builds the tokens of a response.
    class TokenWriter
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        MemoryStream buffer = new MemoryStream();

        public byte[] ToArray() { return buffer.ToArray(); }
        public void Byte(byte value) { buffer.WriteByte(value); }
        public void Bytes(byte[] value) { buffer.Write(value, 0, value.Length); }
        public void UShort(int value) { Bytes(BitConverter.GetBytes((ushort)value)); }
        public void Int(int value) { Bytes(BitConverter.GetBytes(value)); }

        void Text(string value, bool wide)
        {
            if (wide) UShort(value.Length); else Byte((byte)value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort(3 + 2 * (newValue.Length + oldValue.Length));
            Byte(type);
            Text(newValue, false);
            Text(oldValue, false);
        }

        public void TransactionChange(byte type, long descriptor, bool isNew)
        {
            Byte(0xE3);
            UShort(11);
            Byte(type);
            Byte((byte)(isNew ? 8 : 0));
            if (isNew) Bytes(BitConverter.GetBytes(descriptor));
            Byte((byte)(isNew ? 0 : 8));
            if (!isNew) Bytes(BitConverter.GetBytes(descriptor));
        }

        public void Error(string message)
        {
            byte[] server = Encoding.Unicode.GetBytes(Environment.MachineName);
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length + 1 + 4);
            Int(50000);
            Byte(1);
            Byte(16);
            Text(message, true);
            Byte((byte)(server.Length / 2));
            Bytes(server);
            Byte(0);
            Int(1);
        }

        public void Done(byte token, int status, int command, long count)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Bytes(BitConverter.GetBytes(count));
        }

        // A column's TDS type, from its declared SQLite type or else from its values.
        enum Kind { Int, Bit, Text, Date, Decimal, Binary }

        static Kind KindOf(string declared, List<object[]> rows, int column, out int size)
        {
            declared = declared.ToUpperInvariant();
            size = declared.Contains("TINYINT") ? 1 : declared.Contains("SMALLINT") ? 2 : declared.Contains("BIGINT") ? 8 : 4;
            if (declared.Contains("INT")) return Kind.Int;
            if (declared.Contains("BIT")) return Kind.Bit;
            if (declared.Contains("CHAR") || declared.Contains("TEXT") || declared.Contains("SYSNAME")) return Kind.Text;
            if (declared.Contains("DATE")) return Kind.Date;
            if (declared.Contains("DEC") || declared.Contains("NUM") || declared.Contains("MONEY")) return Kind.Decimal;
            if (declared.Contains("BIN") || declared.Contains("BLOB") || declared.Contains("IMAGE") || declared.Contains("ROWVERSION") || declared.Contains("TIMESTAMP")) return Kind.Binary;
            if (declared.Length > 0) return Kind.Text;
            Kind kind = Kind.Int;
            foreach (object[] row in rows)
            {
                object value = row[column];
                if (value is DBNull) continue;
                if (value is long && ((long)value > int.MaxValue || (long)value < int.MinValue)) size = 8;
                else if (value is decimal) return Kind.Decimal;
                else if (value is byte[]) return Kind.Binary;
                else if (value is DateTime) return Kind.Date;
                else if (value is bool) return Kind.Bit;
                else if (!(value is long || value is int || value is short || value is byte)) return Kind.Text;
            }
            return kind;
        }

        public void WriteResult(SqliteDataReader reader, byte doneToken)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            Kind[] kinds = new Kind[reader.FieldCount];
            int[] sizes = new int[reader.FieldCount];
            Byte(0x81);
            UShort(reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                kinds[i] = KindOf(reader.GetDataTypeName(i) ?? "", rows, i, out sizes[i]);
                Int(0);
                UShort(0x0001);
                switch (kinds[i])
                {
                    case Kind.Int: Byte(0x26); Byte((byte)sizes[i]); break;
                    case Kind.Bit: Byte(0x68); Byte(1); break;
                    // Text columns are always described as Unicode text of maximum length,
                    // whatever length they were declared with. SQL Server sends each column's
                    // declared type and length.
                    case Kind.Text: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
                    // Date-only and datetime2 columns also go out as 8-byte datetime, with its
                    // 1/300-second steps. SQL Server sends each of these in its own type.
                    case Kind.Date: Byte(0x6F); Byte(8); break;
                    // Decimal columns are always described with precision 38 and scale 4, and
                    // WriteValue truncates their values to four places. SQL Server sends each
                    // column's declared precision and scale.
                    case Kind.Decimal: Byte(0x6A); Byte(17); Byte(38); Byte(4); break;
                    case Kind.Binary: Byte(0xA5); UShort(0xFFFF); break;
                }
                Text(reader.GetName(i), false);
            }
            foreach (object[] row in rows)
            {
                Byte(0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    WriteValue(kinds[i], sizes[i], row[i]);
                }
            }
            Done(doneToken, 0x01 | 0x10, 0xC1, rows.Count);
        }

        void WriteValue(Kind kind, int size, object value)
        {
            bool isNull = value == null || value is DBNull;
            switch (kind)
            {
                case Kind.Int:
                    Byte((byte)(isNull ? 0 : size));
                    if (!isNull) Bytes(Take(BitConverter.GetBytes(Convert.ToInt64(value, CultureInfo.InvariantCulture)), size));
                    break;
                case Kind.Bit:
                    Byte((byte)(isNull ? 0 : 1));
                    if (!isNull) Byte(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? (byte)1 : (byte)0);
                    break;
                case Kind.Date:
                    Byte((byte)(isNull ? 0 : 8));
                    if (isNull) break;
                    DateTime date = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    TimeSpan sinceBase = date - new DateTime(1900, 1, 1);
                    Int((int)Math.Floor(sinceBase.TotalDays));
                    Int((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 3 / 10));
                    break;
                case Kind.Decimal:
                    Byte((byte)(isNull ? 0 : 17));
                    if (isNull) break;
                    decimal scaled = decimal.Truncate(Convert.ToDecimal(value, CultureInfo.InvariantCulture) * 10000m);
                    int[] bits = decimal.GetBits(Math.Abs(scaled));
                    Byte((byte)(scaled < 0 ? 0 : 1));
                    Int(bits[0]); Int(bits[1]); Int(bits[2]); Int(0);
                    break;
                default:
                    if (isNull)
                    {
                        Bytes(BitConverter.GetBytes(-1L));
                        break;
                    }
                    byte[] data = kind == Kind.Binary ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    Bytes(BitConverter.GetBytes((long)data.Length));
                    if (data.Length > 0)
                    {
                        Int(data.Length);
                        Bytes(data);
                    }
                    Int(0);
                    break;
            }
        }

        static byte[] Take(byte[] bytes, int count)
        {
            byte[] taken = new byte[count];
            Array.Copy(bytes, taken, count);
            return taken;
        }
    }
}

// SQL Server stand-in: not SQL Server. A small listener that speaks the part of TDS 7.4 that
// System.Data.SqlClient sends with Encrypt off (PRELOGIN, LOGIN7, RPC calls of stored procedures)
// and hands the real work to MariaDB: the login opens a MariaDB connection with the same user,
// password and database, and each RPC calls the MariaDB procedure of the same name.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySql.Data.MySqlClient;

namespace StandIns
{
    public class TdsServer
    {
        readonly TcpListener listener;

        public TdsServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => new TdsSession(client).Run());
                }
            });
        }
    }

    class TdsSession
    {
        const byte PreLogin = 0x12, Login7 = 0x10, Rpc = 0x03, TabularResult = 0x04;
        const ushort DoneError = TokenWriter.DoneError, DoneCount = TokenWriter.DoneCount;
        // Latin1_General_CI_AS, sent as the default collation and with every text column.
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly TcpClient client;
        readonly NetworkStream stream;
        MySqlConnection db;

        public TdsSession(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte[] message;
                while ((message = ReadMessage(out byte type)) != null)
                {
                    var tokens = new TokenWriter();
                    switch (type)
                    {
                        case PreLogin: Send(PreLoginResponse()); continue;
                        case Login7: Login(message, tokens); break;
                        case Rpc when db != null: Call(message, tokens); break;
                        // Only LOGIN7 and, after a login, stored-procedure RPCs are served. A SQL
                        // batch (type 0x01), a transaction-manager request (0x0E) such as
                        // BeginTransaction sends, or an attention gets error 50000 here, where SQL
                        // Server would act on it.
                        default:
                            tokens.Error(50000, $"The stand-in does not take TDS packets of type 0x{type:X2}{(db == null ? " before a login" : "")}.", "");
                            tokens.Done(0xFD, DoneError, 0);
                            break;
                    }
                    Send(tokens.ToArray());
                }
            }
            catch (IOException) { }
            finally
            {
                db?.Dispose();
                client.Dispose();
            }
        }

        byte[] ReadMessage(out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(header)) return null;
                type = header[0];
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(body)) return null;
                message.Write(body);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        bool ReadExactly(byte[] buffer)
        {
            try { stream.ReadExactly(buffer); return true; }
            catch (EndOfStreamException) { return false; }
        }

        void Send(byte[] payload)
        {
            const int chunk = 4096 - 8;
            for (int offset = 0; offset == 0 || offset < payload.Length; offset += chunk)
            {
                int length = Math.Min(chunk, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                stream.Write(new byte[] { TabularResult, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 });
                stream.Write(payload, offset, length);
            }
            stream.Flush();
        }

        static byte[] PreLoginResponse()
        {
            // Options VERSION, ENCRYPTION (2 = NOT_SUP: no TLS at all), INSTOPT, THREADID, MARS;
            // offsets and lengths are big-endian, the data follows the terminator.
            byte[][] data = { new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var result = new List<byte>();
            int offset = data.Length * 5 + 1;
            for (byte option = 0; option < data.Length; option++)
            {
                result.AddRange(new[] { option, (byte)(offset >> 8), (byte)offset, (byte)(data[option].Length >> 8), (byte)data[option].Length });
                offset += data[option].Length;
            }
            result.Add(0xFF);
            foreach (var d in data) result.AddRange(d);
            return result.ToArray();
        }

        void Login(byte[] login, TokenWriter tokens)
        {
            string user = LoginField(login, 40, false), password = LoginField(login, 44, true), database = LoginField(login, 68, false);
            // An empty database name falls back to DB_NAME, where SQL Server would use the login's
            // default database.
            if (database == "") database = Program.Get("DB_NAME");
            try
            {
                db = new MySqlConnection(new MySqlConnectionStringBuilder
                {
                    Server = Program.Get("DB_HOST"), Port = (uint)Program.GetInt("DB_PORT"), UserID = user, Password = password,
                    Database = database, SslMode = MySqlSslMode.Disabled, Pooling = false
                }.ConnectionString);
                db.Open();
            }
            catch (MySqlException)
            {
                db = null;
                // Any MariaDB connect failure, not just bad credentials, comes back as SQL
                // Server's login error 18456.
                tokens.Error(18456, $"Login failed for user '{user}'.", "", 14);
                tokens.Done(0xFD, DoneError, 0);
                return;
            }
            tokens.Token(0xE3, w => { w.Write((byte)1); TokenWriter.BVarchar(w, database); TokenWriter.BVarchar(w, ""); });
            tokens.Token(0xE3, w => { w.Write((byte)7); w.Write((byte)Collation.Length); w.Write(Collation); w.Write((byte)0); });
            tokens.Token(0xAD, w =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                TokenWriter.BVarchar(w, "TDS stand-in");
                w.Write(new byte[] { 16, 0, 0x03, 0xE8 });
            });
            tokens.Done(0xFD, 0, 0);
        }

        // A LOGIN7 string: offset and length in characters at pos; the password's bytes are
        // scrambled (nibbles swapped, then XOR 0xA5).
        static string LoginField(byte[] login, int pos, bool scrambled)
        {
            int offset = BitConverter.ToUInt16(login, pos), length = BitConverter.ToUInt16(login, pos + 2) * 2;
            byte[] bytes = login.AsSpan(offset, length).ToArray();
            if (scrambled)
                for (int i = 0; i < bytes.Length; i++)
                {
                    int b = bytes[i] ^ 0xA5;
                    bytes[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
                }
            return Encoding.Unicode.GetString(bytes);
        }

        void Call(byte[] rpc, TokenWriter tokens)
        {
            string procedure = "";
            try
            {
                var reader = new RpcReader(rpc);
                procedure = reader.ProcedureName();
                var sent = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                while (reader.More) { var (name, value) = reader.Parameter(); sent[name.TrimStart('@')] = value; }

                var declared = new List<string>();
                using (var query = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() "
                    + "AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION", db))
                {
                    query.Parameters.AddWithValue("@name", procedure);
                    using (var names = query.ExecuteReader())
                        while (names.Read()) declared.Add(names.GetString(0));
                }

                // Declared parameters that the caller did not send get NULL, as SQL Server's "= NULL" defaults.
                var call = new MySqlCommand($"CALL `{procedure.Replace("`", "``")}`({string.Join(",", declared.Select((_, i) => "@p" + i))})", db);
                // Sent parameters that the MariaDB procedure does not declare are dropped
                // silently, and missing ones become NULL even without a default; SQL Server raises
                // an error in both cases.
                for (int i = 0; i < declared.Count; i++)
                    call.Parameters.AddWithValue("@p" + i, sent.TryGetValue(declared[i], out object value) && value != null ? value : DBNull.Value);

                var results = new TokenWriter();
                int affected;
                using (call)
                using (var data = call.ExecuteReader())
                {
                    do
                    {
                        if (data.FieldCount > 0) results.ResultSet(data, Collation);
                    } while (data.NextResult());
                    affected = data.RecordsAffected;
                }
                tokens.Append(results);
                // The return status is always 0 and no RETURNVALUE tokens follow, where SQL Server
                // sends back the procedure's RETURN value and each output parameter.
                tokens.Token(0x79, w => w.Write(0), false);
                tokens.Done(0xFE, DoneCount, Math.Max(affected, 0));
            }
            catch (Exception ex)
            {
                // MariaDB error numbers pass through unchanged, so SqlException.Number holds
                // MariaDB codes, not SQL Server's.
                tokens.Error(ex is MySqlException my && my.Number > 0 ? my.Number : 50000, ex.Message, procedure);
                tokens.Done(0xFE, DoneError, 0);
            }
        }

        /// <summary>Reads an RPC request: ALL_HEADERS, the procedure name, then its parameters.</summary>
        class RpcReader
        {
            readonly byte[] b;
            int pos;

            public RpcReader(byte[] rpc)
            {
                b = rpc;
                pos = BitConverter.ToInt32(b, 0);
            }

            public bool More => pos < b.Length && b[pos] != 0x80 && b[pos] != 0xFF;

            ushort UInt16() { pos += 2; return BitConverter.ToUInt16(b, pos - 2); }

            string Text(int bytes, Encoding encoding) { pos += bytes; return encoding.GetString(b, pos - bytes, bytes); }

            public string ProcedureName()
            {
                int length = UInt16();
                // Calls by procedure id, which SQL Server accepts for system procedures such as
                // sp_executesql, are refused.
                if (length == 0xFFFF)
                    throw new NotSupportedException($"The stand-in does not take RPC calls by procedure id ({UInt16()}).");
                string name = Text(length * 2, Encoding.Unicode);
                pos += 2;
                // Schema and database parts are dropped, so any prefix calls the procedure of that
                // name in the login's MariaDB database, unlike SQL Server.
                return name.Split('.').Last().Trim('[', ']');
            }

            public (string, object) Parameter()
            {
                string name = Text(b[pos++] * 2, Encoding.Unicode);
                // The status flags byte is skipped, so an output parameter is treated as plain
                // input.
                pos++;
                byte type = b[pos++];
                switch (type)
                {
                    case 0x26:
                    case 0x68:
                        pos++;
                        int length = b[pos++];
                        pos += length;
                        if (length == 0) return (name, null);
                        if (type == 0x68) return (name, b[pos - 1] != 0);
                        return (name, length switch { 1 => b[pos - 1], 2 => BitConverter.ToInt16(b, pos - 2), 4 => BitConverter.ToInt32(b, pos - 4), _ => (object)BitConverter.ToInt64(b, pos - 8) });
                    case 0xE7:
                    case 0xEF:
                    case 0xA7:
                    case 0xAF:
                        Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
                        int max = UInt16();
                        pos += 5;
                        if (max != 0xFFFF)
                        {
                            int size = UInt16();
                            return (name, size == 0xFFFF ? null : Text(size, encoding));
                        }
                        // PLP: a total length (all ones for NULL), then chunks up to a zero-length one.
                        if (BitConverter.ToUInt64(b, pos) == ulong.MaxValue) { pos += 8; return (name, null); }
                        pos += 8;
                        var text = new StringBuilder();
                        for (int chunk; (chunk = BitConverter.ToInt32(b, pos)) > 0;) { pos += 4; text.Append(Text(chunk, encoding)); }
                        pos += 4;
                        return (name, text.ToString());
                    // Decimal, date and time, GUID, binary and other parameter types are refused
                    // here, though SQL Server takes them.
                    default:
                        throw new NotSupportedException($"The stand-in does not take parameter {name} of TDS type 0x{type:X2}.");
                }
            }
        }
    }

    /// <summary>Builds the token stream of one response.</summary>
    class TokenWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        readonly MemoryStream buffer = new MemoryStream();
        readonly BinaryWriter writer;

        public TokenWriter()
        {
            writer = new BinaryWriter(buffer, Encoding.Unicode);
        }

        public byte[] ToArray() => buffer.ToArray();

        public void Append(TokenWriter other) => writer.Write(other.ToArray());

        public static void BVarchar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>A token; with lengthPrefix, its body is preceded by its two-byte length.</summary>
        public void Token(byte type, Action<BinaryWriter> body, bool lengthPrefix = true)
        {
            var part = new MemoryStream();
            body(new BinaryWriter(part));
            writer.Write(type);
            if (lengthPrefix) writer.Write((ushort)part.Length);
            writer.Write(part.ToArray());
        }

        public void Done(byte type, ushort status, long rows) => Token(type, w => { w.Write(status); w.Write((ushort)0); w.Write(rows); }, false);

        public void Error(int number, string message, string procedure, byte severity = 16) => Token(0xAA, w =>
        {
            w.Write(number);
            w.Write((byte)1);
            w.Write(severity);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            BVarchar(w, "stand-in");
            BVarchar(w, procedure);
            w.Write(1);
        });

        /// <summary>COLMETADATA (every column nullable: INT as INTN 4, BIGINT as INTN 8, the rest as
        /// NVARCHAR text), the rows, then DONEINPROC with the row count.</summary>
        public void ResultSet(MySqlDataReader data, byte[] collation)
        {
            var widths = Enumerable.Range(0, data.FieldCount)
                .Select(i => data.GetFieldType(i) == typeof(int) ? 4 : data.GetFieldType(i) == typeof(long) ? 8 : 0).ToArray();
            Token(0x81, w =>
            {
                w.Write((ushort)widths.Length);
                for (int i = 0; i < widths.Length; i++)
                {
                    w.Write(0u);
                    w.Write((ushort)0x0001);
                    if (widths[i] > 0) w.Write(new byte[] { 0x26, (byte)widths[i] });
                    else { w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(collation); }
                    BVarchar(w, data.GetName(i));
                }
            }, false);
            long rows = 0;
            while (data.Read())
            {
                rows++;
                Token(0xD1, w =>
                {
                    for (int i = 0; i < widths.Length; i++)
                    {
                        object value = data.IsDBNull(i) ? null : data.GetValue(i);
                        if (widths[i] == 4) { w.Write((byte)(value == null ? 0 : 4)); if (value != null) w.Write((int)value); }
                        else if (widths[i] == 8) { w.Write((byte)(value == null ? 0 : 8)); if (value != null) w.Write((long)value); }
                        else if (value == null) w.Write((ushort)0xFFFF);
                        else
                        {
                            // A filled DataSet therefore gets string columns for dates, decimals,
                            // smallints and the like, where SQL Server would give typed values.
                            string text = value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value, CultureInfo.InvariantCulture);
                            w.Write((ushort)(text.Length * 2));
                            w.Write(Encoding.Unicode.GetBytes(text));
                        }
                    }
                }, false);
            }
            Done(0xFF, DoneMore | DoneCount, rows);
        }
    }
}

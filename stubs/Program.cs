// SQL Server stand-in (not SQL Server): a small server that speaks the part of the SQL Server
// wire protocol (TDS 7.4) that the site's System.Data.SqlClient uses - PRELOGIN without
// encryption, LOGIN7 and RPC calls of stored procedures - and hands each call on to MariaDB
// through MySqlConnector as a call of the procedure of the same name with the same named
// parameters. It sends back every result set, the output parameters and MariaDB's errors.
// It holds none of the project's logic.
// Usage: TdsStandIn [port (1433)] [MariaDB connection string (or NFLCITO_MARIADB)]
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
string mariadb = args.Length > 1 ? args[1]
    : Environment.GetEnvironmentVariable("NFLCITO_MARIADB") ?? "Server=127.0.0.1;Port=3306;User ID=nflcito;Password=nflcito;Database=nflcito";

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"TDS stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client, mariadb).Run());
}

class Session(TcpClient client, string mariadb)
{
    const byte Prelogin = 0x12, Login7 = 0x10, Rpc = 0x03, TabularResult = 0x04;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly NetworkStream stream = client.GetStream();

    public void Run()
    {
        using (client)
        {
            try
            {
                while (ReadMessage(out byte type, out byte[] body))
                {
                    var answer = new TdsWriter();
                    // Only PRELOGIN, LOGIN7 and RPC are acted on; a SQL batch, an attention or any
                    // other message gets just a DONE with status 0, unlike SQL Server, which runs
                    // batches and acknowledges attentions.
                    if (type == Prelogin) PreloginAnswer(answer);
                    else if (type == Login7) LoginAnswer(answer);
                    else if (type == Rpc) CallProcedure(body, answer);
                    else answer.Done(0xFD, 0, 0);
                    Send(answer.ToArray());
                }
            }
            catch (IOException) { }
        }
    }

    bool ReadMessage(out byte type, out byte[] body)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadFull(header)) { body = null; return false; }
            type = header[0];
            var data = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFull(data)) { body = null; return false; }
            message.Write(data);
            if ((header[1] & 0x01) != 0) break;
        }
        body = message.ToArray();
        return true;
    }

    bool ReadFull(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
        return true;
    }

    void Send(byte[] message)
    {
        const int maxData = 4096 - 8;
        byte packetId = 1;
        for (int offset = 0; offset < message.Length || offset == 0; offset += maxData)
        {
            int size = Math.Min(maxData, message.Length - offset);
            bool last = offset + size >= message.Length;
            var packet = new byte[size + 8];
            packet[0] = TabularResult;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((size + 8) >> 8);
            packet[3] = (byte)(size + 8);
            packet[6] = packetId++;
            Array.Copy(message, offset, packet, 8, size);
            stream.Write(packet);
            if (last) break;
        }
    }

    static void PreloginAnswer(TdsWriter w)
    {
        // VERSION, ENCRYPTION (2: not supported), INSTOPT, MARS; then the terminator and the data.
        byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Byte((byte)i);
            w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
            w.Byte(0); w.Byte((byte)options[i].Length);
            offset += options[i].Length;
        }
        w.Byte(0xFF);
        foreach (var option in options) w.Bytes(option);
    }

    static void LoginAnswer(TdsWriter w)
    {
        const string program = "TdsStandIn";
        // The LOGIN7 body is never read, so any user name, password or database is accepted,
        // whereas SQL Server checks the login and refuses a wrong one with an error.
        w.Byte(0xAD);
        w.U16((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
        w.Byte(1);
        w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.BVarChar(program);
        w.Bytes(new byte[] { 16, 0, 0, 0 });
        // ENVCHANGE of the SQL collation: SqlClient sends string parameters in it.
        w.Byte(0xE3);
        w.U16(1 + 1 + 5 + 1);
        w.Byte(7);
        w.Byte(5);
        w.Bytes(Collation);
        w.Byte(0);
        w.Done(0xFD, 0, 0);
    }

    void CallProcedure(byte[] body, TdsWriter w)
    {
        var r = new TdsReader(body);
        r.Skip((int)r.U32() - 4);
        string procedure = r.UsVarChar();
        r.U16();
        var outputs = new List<(int Ordinal, string Name, MySqlParameter Parameter)>();
        try
        {
            // A new MariaDB connection for each RPC means nothing carries over between calls on
            // one session, unlike SQL Server, where temporary tables, SET options and open
            // transactions stay with the session.
            using var connection = new MySqlConnection(mariadb);
            using var command = new MySqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure };
            for (int ordinal = 0; !r.End; ordinal++)
            {
                string name = r.BVarChar();
                bool output = (r.Byte() & 0x01) != 0;
                var parameter = new MySqlParameter(name.TrimStart('@'), r.Value())
                {
                    Direction = output ? ParameterDirection.Output : ParameterDirection.Input
                };
                command.Parameters.Add(parameter);
                if (output) outputs.Add((ordinal, name, parameter));
            }
            connection.Open();
            using (var reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    var types = new Type[reader.FieldCount];
                    w.Byte(0x81);
                    w.U16((ushort)reader.FieldCount);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        w.U32(0);
                        // Every column gets user type 0 and the nullable flag, whatever MariaDB
                        // reports, while SQL Server sends each column's own nullability and flags.
                        w.U16(0x0001);
                        w.TypeInfo(types[i] = reader.GetFieldType(i));
                        w.BVarChar(reader.GetName(i));
                    }
                    long rows = 0;
                    for (; reader.Read(); rows++)
                    {
                        w.Byte(0xD1);
                        for (int i = 0; i < types.Length; i++) w.Value(types[i], reader.GetValue(i));
                    }
                    w.Done(0xFF, 0x0011, rows);
                } while (reader.NextResult());
            }
            // RETURNSTATUS always carries 0, whereas SQL Server sends the value the procedure
            // returned.
            w.Byte(0x79);
            w.U32(0);
            foreach (var (ordinal, name, parameter) in outputs)
            {
                var type = parameter.Value is null or DBNull ? typeof(string) : parameter.Value.GetType();
                w.Byte(0xAC);
                w.U16((ushort)ordinal);
                w.BVarChar(name);
                w.Byte(0x01);
                w.U32(0);
                w.U16(0x0001);
                w.TypeInfo(type);
                w.Value(type, parameter.Value);
            }
            w.Done(0xFE, 0, 0);
        }
        catch (Exception e) when (e is MySqlException || e is NotSupportedException || e is InvalidOperationException || e is ArgumentException)
        {
            w.Error(e is MySqlException m ? m.Number : 50000, e.Message, procedure);
            w.Done(0xFE, 0x0002, 0);
        }
    }

    class TdsReader(byte[] data)
    {
        int position;
        public bool End => position >= data.Length;
        public void Skip(int count) => position += count;
        public byte Byte() => data[position++];
        public ushort U16() { position += 2; return BitConverter.ToUInt16(data, position - 2); }
        public uint U32() { position += 4; return BitConverter.ToUInt32(data, position - 4); }
        string Unicode(int chars) { position += chars * 2; return Encoding.Unicode.GetString(data, position - chars * 2, chars * 2); }
        public string BVarChar() => Unicode(Byte());
        public string UsVarChar() => Unicode(U16());

        byte[] Take(int count) { position += count; return data[(position - count)..position]; }

        // TYPE_INFO then the value, for the types that SqlClient sends for the site's parameters.
        public object Value()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x6F: // DATETIMN
                    Byte();
                    int length = Byte();
                    if (length == 0) return DBNull.Value;
                    var bytes = Take(length);
                    if (type == 0x6F)
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes, 0))
                            .AddTicks(BitConverter.ToUInt32(bytes, 4) * 100000L / 3);
                    return length switch
                    {
                        1 => (object)bytes[0],
                        2 => BitConverter.ToInt16(bytes, 0),
                        4 => BitConverter.ToInt32(bytes, 0),
                        _ => BitConverter.ToInt64(bytes, 0),
                    };
                case 0xE7: // NVARCHAR
                case 0xA7: // VARCHAR
                    int maxLength = U16();
                    Skip(5);
                    byte[] text;
                    if (maxLength == 0xFFFF) text = Plp();
                    else { int size = U16(); text = size == 0xFFFF ? null : Take(size); }
                    if (text == null) return DBNull.Value;
                    return type == 0xE7 ? Encoding.Unicode.GetString(text) : Encoding.Latin1.GetString(text);
                default:
                    // Parameters of other types, such as bit, decimal or float, end the call with
                    // error 50000 through CallProcedure, whereas SQL Server accepts them.
                    throw new NotSupportedException($"TDS type 0x{type:X2} is not handled by the stand-in");
            }
        }

        byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(Take(8), 0);
            if (total == ulong.MaxValue) return null;
            var text = new MemoryStream();
            for (uint chunk; (chunk = U32()) != 0;) text.Write(Take((int)chunk));
            return text.ToArray();
        }
    }

    class TdsWriter
    {
        readonly MemoryStream buffer = new();
        public byte[] ToArray() => buffer.ToArray();
        public void Byte(byte value) => buffer.WriteByte(value);
        public void Bytes(byte[] value) => buffer.Write(value);
        public void U16(ushort value) => Bytes(BitConverter.GetBytes(value));
        public void U32(uint value) => Bytes(BitConverter.GetBytes(value));
        public void BVarChar(string value) { Byte((byte)value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }
        public void UsVarChar(string value) { U16((ushort)value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }

        public void Done(byte token, ushort status, long rows)
        {
            Byte(token);
            U16(status);
            U16(0);
            Bytes(BitConverter.GetBytes(rows));
        }

        public void Error(int number, string message, string procedure)
        {
            var error = new TdsWriter();
            error.Bytes(BitConverter.GetBytes(number));
            error.Byte(1);
            error.Byte(16);
            error.UsVarChar(message);
            error.BVarChar("TdsStandIn");
            error.BVarChar(procedure);
            error.Bytes(BitConverter.GetBytes(1));
            var bytes = error.ToArray();
            Byte(0xAA);
            U16((ushort)bytes.Length);
            Bytes(bytes);
        }

        // MariaDB's column types by type: 32-bit and smaller integers as int, 64-bit as bigint,
        // dates as datetime, anything else as nvarchar(max).
        static char Kind(Type type) =>
            type == typeof(int) || type == typeof(short) || type == typeof(ushort) || type == typeof(sbyte) || type == typeof(byte) ? 'i'
            : type == typeof(long) || type == typeof(uint) ? 'l'
            : type == typeof(DateTime) ? 'd'
            : 's';

        public void TypeInfo(Type type)
        {
            switch (Kind(type))
            {
                case 'i': Byte(0x26); Byte(4); break;
                case 'l': Byte(0x26); Byte(8); break;
                case 'd': Byte(0x6F); Byte(8); break;
                default: Byte(0xE7); U16(0xFFFF); Bytes(Collation); break;
            }
        }

        public void Value(Type type, object value)
        {
            bool isNull = value is null or DBNull;
            switch (Kind(type))
            {
                case 'i':
                case 'l':
                    if (isNull) { Byte(0); break; }
                    bool wide = Kind(type) == 'l';
                    Byte((byte)(wide ? 8 : 4));
                    Bytes(wide ? BitConverter.GetBytes(Convert.ToInt64(value)) : BitConverter.GetBytes(Convert.ToInt32(value)));
                    break;
                case 'd':
                    if (isNull) { Byte(0); break; }
                    var date = (DateTime)value;
                    Byte(8);
                    Bytes(BitConverter.GetBytes((date.Date - new DateTime(1900, 1, 1)).Days));
                    U32((uint)Math.Round(date.TimeOfDay.Ticks * 3 / 100000.0));
                    break;
                default:
                    if (isNull) { Bytes(BitConverter.GetBytes(ulong.MaxValue)); break; }
                    var text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    Bytes(BitConverter.GetBytes((ulong)text.Length));
                    if (text.Length > 0) { U32((uint)text.Length); Bytes(text); }
                    U32(0);
                    break;
            }
        }
    }
}

// Stand-in for Microsoft SQL Server, which can't be had here: a TDS 7.4 server that hands the site's T-SQL to
// MariaDB through MySqlConnector. It speaks what Mono's System.Data.SqlClient sends: PRELOGIN (no encryption),
// MARS sessions in SMP frames, LOGIN7 (checked by logging into MariaDB with the same user and password),
// SQL batches and RPC sp_executesql with NVARCHAR parameters.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

/// <summary>
/// Serve reads each TDS packet, unwrapped from its 16-byte SMP header once MARS is on, and gathers
/// a message per session until the end-of-message bit; Handle then answers PRELOGIN, LOGIN7, SQL
/// batches and RPCs through Reply. Login opens the one MariaDB connection that Run uses for every
/// session of the client.
/// </summary>
class Tds
{
    readonly string server; // MariaDB's server part of a MySqlConnector connection string
    readonly Stream net;
    bool mars, marsAsked; // MARS asked for in PRELOGIN, SMP frames from the end of the login on
    MySqlConnection db;
    string loginDb;
    // per SMP session: frames sent, frames received, the message being gathered and whether it asks for a reset
    readonly Dictionary<ushort, (uint sent, uint received, MemoryStream message, bool reset)> sessions = new();

    Tds(string server, Stream net) { this.server = server; this.net = net; }

    public static void Listen(IPEndPoint endPoint, string server)
    {
        var listener = new TcpListener(endPoint);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => { using (client) new Tds(server, client.GetStream()).Serve(); }) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    static byte[] ReadExact(Stream s, int n)
    {
        var b = new byte[n];
        for (int got = 0, r; got < n; got += r)
            if ((r = s.Read(b, got, n - got)) == 0) throw new EndOfStreamException();
        return b;
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                ushort sid = 0;
                byte[] packet;
                if (mars)
                {
                    var smp = ReadExact(net, 16);
                    sid = BitConverter.ToUInt16(smp, 2);
                    int length = BitConverter.ToInt32(smp, 4);
                    if (smp[1] == 0x01) sessions[sid] = (0, 0, new MemoryStream(), false); // SYN
                    if (smp[1] == 0x04) sessions.Remove(sid); // FIN
                    if (smp[1] != 0x08) continue; // only DATA carries a TDS packet
                    packet = ReadExact(net, length - 16);
                }
                else
                {
                    var header = ReadExact(net, 8);
                    packet = header.Concat(ReadExact(net, (header[2] << 8 | header[3]) - 8)).ToArray();
                }
                var s = sessions.TryGetValue(sid, out var found) ? found : (0, 0, new MemoryStream(), false);
                if (s.message.Length == 0) s.reset = (packet[1] & 0x08) != 0;
                s.message.Write(packet, 8, packet.Length - 8);
                s.received++;
                sessions[sid] = s;
                if ((packet[1] & 0x01) == 0)
                {
                    if (mars) SendFrame(sid, 0x02, Array.Empty<byte>());
                    continue;
                }
                var message = s.message.ToArray();
                s.message.SetLength(0);
                // A reset request only switches back to the login database here, whereas SQL
                // Server resets the whole session state, such as temporary tables and SET options.
                if (s.reset && db != null) db.ChangeDatabase(loginDb);
                Handle(sid, packet[0], message);
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        finally { db?.Dispose(); }
    }

    void SendFrame(ushort sid, byte flags, byte[] payload)
    {
        var s = sessions[sid];
        if (flags == 0x08) s.sent++;
        sessions[sid] = s;
        var frame = new MemoryStream();
        var w = new BinaryWriter(frame);
        w.Write((byte)0x53); w.Write(flags); w.Write(sid); w.Write(16 + payload.Length); w.Write(s.sent); w.Write(s.received + 4);
        w.Write(payload);
        net.Write(frame.ToArray());
    }

    // Sends a reply as TDS packets of at most 4096 bytes (type 4, tabular result).
    void Reply(ushort sid, byte[] data)
    {
        int at = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(4088, data.Length - at);
            var packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(at + n == data.Length ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8); packet[6] = id++;
            Array.Copy(data, at, packet, 8, n);
            at += n;
            if (mars) SendFrame(sid, 0x08, packet); else net.Write(packet);
        } while (at < data.Length);
    }

    void Handle(ushort sid, byte type, byte[] m)
    {
        var reply = new MemoryStream();
        var w = new BinaryWriter(reply, Encoding.Unicode);
        switch (type)
        {
            case 0x12: // PRELOGIN: version 15.0, encryption not supported, MARS as asked
                for (int i = 0; m[i] != 0xFF; i += 5)
                    if (m[i] == 0x04) marsAsked = m[m[i + 1] << 8 | m[i + 2]] == 1;
                w.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                    15, 0, 0x07, 0xD0, 0, 0, 2, 0, (byte)(marsAsked ? 1 : 0) });
                break;
            case 0x10:
                Login(w, m);
                Reply(sid, reply.ToArray());
                mars = marsAsked && db != null;
                return;
            case 0x01: // SQL batch, after its ALL_HEADERS
                Run(w, Encoding.Unicode.GetString(m, BitConverter.ToInt32(m, 0), m.Length - BitConverter.ToInt32(m, 0)), new List<(string, object)>(), false);
                break;
            case 0x03:
                Rpc(w, m);
                break;
            // Other packet types, such as an attention, get no reply here, while SQL Server
            // answers an attention with a DONE token carrying its attention bit.
            default:
                return;
        }
        Reply(sid, reply.ToArray());
    }

    static string Field(byte[] m, int at) =>
        Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), 2 * BitConverter.ToUInt16(m, at + 2));

    void Login(BinaryWriter w, byte[] m)
    {
        string user = Field(m, 40), database = Field(m, 68);
        var password = m.Skip(BitConverter.ToUInt16(m, 44)).Take(2 * BitConverter.ToUInt16(m, 46))
            .Select(b => (byte)(((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4) & 0xFF)).ToArray();
        try
        {
            db = new MySqlConnection(new MySqlConnectionStringBuilder(server)
            {
                UserID = user, Password = Encoding.Unicode.GetString(password), Database = database
            }.ConnectionString);
            db.Open();
            loginDb = database;
        }
        catch (MySqlException e)
        {
            db = null;
            Error(w, 18456, 14, "Login failed for user '" + user + "'. " + e.Message);
            Done(w, 0xFD, 0x02, 0);
            return;
        }
        EnvChange(w, 1, database);
        w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); // SQL collation Latin1_General_CI_AS
        w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); w.Write((byte)0);
        var program = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        w.Write((byte)0xAD); w.Write((ushort)(10 + program.Length)); w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); w.Write((byte)(program.Length / 2)); w.Write(program);
        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        Done(w, 0xFD, 0, 0);
    }

    static void EnvChange(BinaryWriter w, byte type, string value)
    {
        w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * value.Length)); w.Write(type);
        w.Write((byte)value.Length); w.Write(Encoding.Unicode.GetBytes(value)); w.Write((byte)0);
    }

    static void Error(BinaryWriter w, int number, byte severity, string text)
    {
        var message = Encoding.Unicode.GetBytes(text);
        w.Write((byte)0xAA); w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + 1 + 1 + 4));
        w.Write(number); w.Write((byte)1); w.Write(severity);
        w.Write((ushort)text.Length); w.Write(message); w.Write((byte)0); w.Write((byte)0); w.Write(1);
    }

    static void Done(BinaryWriter w, byte token, ushort status, long rows)
    {
        w.Write(token); w.Write(status); w.Write((ushort)0); w.Write(rows);
    }

    // RPC sp_executesql: the statement, the parameters' declaration, then the parameters' values.
    void Rpc(BinaryWriter w, byte[] m)
    {
        int at = BitConverter.ToInt32(m, 0);
        // The procedure's name or ID is skipped unchecked, so every RPC runs as sp_executesql,
        // unlike SQL Server, which runs the procedure named.
        at += BitConverter.ToUInt16(m, at) == 0xFFFF ? 4 : 2 + 2 * BitConverter.ToUInt16(m, at);
        at += 2; // option flags
        var values = new List<(string name, object value)>();
        while (at < m.Length)
        {
            string name = Encoding.Unicode.GetString(m, at + 1, 2 * m[at]);
            at += 1 + 2 * m[at] + 1;
            byte type = m[at++];
            object value = DBNull.Value;
            if (type == 0xE7 || type == 0xEF) // NVARCHAR / NCHAR
            {
                bool plp = BitConverter.ToUInt16(m, at) == 0xFFFF;
                at += 2 + 5;
                if (plp)
                {
                    var text = new MemoryStream();
                    bool isNull = BitConverter.ToUInt64(m, at) == ulong.MaxValue;
                    at += 8;
                    for (int n; !isNull && (n = BitConverter.ToInt32(m, at)) != 0; at += n) text.Write(m, at += 4, n);
                    at += isNull ? 0 : 4;
                    if (!isNull) value = Encoding.Unicode.GetString(text.ToArray());
                }
                else
                {
                    int n = BitConverter.ToUInt16(m, at);
                    at += 2;
                    if (n != 0xFFFF) { value = Encoding.Unicode.GetString(m, at, n); at += n; }
                }
            }
            else throw new NotSupportedException("parameter type " + type);
            values.Add((name, value));
        }
        Run(w, (string)values[0].value, values.Skip(2).ToList(), true);
    }

    // T-SQL to MariaDB: [name] becomes `name` outside string literals, db.dbo.table becomes db.table.
    static string Translate(string sql) =>
        Regex.Replace(sql, @"'[^']*'|\[([^\]]*)\]|(\w+)\.dbo\.", t =>
            t.Groups[1].Success ? "`" + t.Groups[1].Value + "`" : t.Groups[2].Success ? t.Groups[2].Value + "." : t.Value);

    void Run(BinaryWriter w, string sql, List<(string name, object value)> parameters, bool rpc)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD, final = rpc ? (byte)0xFE : (byte)0xFD;
        try
        {
            var command = new MySqlCommand(Translate(sql), db);
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                var rows = new MemoryStream();
                var r = new BinaryWriter(rows);
                long count = 0;
                bool[] integer = Enumerable.Range(0, reader.FieldCount)
                    .Select(i => Type.GetTypeCode(reader.GetFieldType(i)) is >= TypeCode.SByte and <= TypeCode.UInt64).ToArray();
                while (reader.Read())
                {
                    count++;
                    r.Write((byte)0xD1);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.GetValue(i);
                        if (integer[i])
                        {
                            if (value is DBNull) r.Write((byte)0);
                            else { r.Write((byte)8); r.Write(Convert.ToInt64(value)); }
                        }
                        else if (value is DBNull) r.Write((ushort)0xFFFF);
                        else
                        {
                            var text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                            r.Write((ushort)text.Length); r.Write(text);
                        }
                    }
                }
                w.Write((byte)0x81); w.Write((ushort)reader.FieldCount);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    w.Write(0); w.Write((ushort)0x0001);
                    // Integer columns go out as 8-byte INTN and every other column as
                    // NVARCHAR(4000) text, unlike SQL Server, which reports each column's own
                    // type.
                    if (integer[i]) { w.Write((byte)0x26); w.Write((byte)8); }
                    else { w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); }
                    w.Write((byte)reader.GetName(i).Length); w.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
                }
                w.Write(rows.ToArray());
                Done(w, done, 0x11, count);
            } while (reader.NextResult());
            reader.Close();
            Done(w, final, 0x10, Math.Max(reader.RecordsAffected, 0));
        }
        catch (MySqlException e)
        {
            // The error number is MariaDB's, not the SQL Server number for the same fault.
            Error(w, e.Number, 16, e.Message);
            Done(w, final, 0x02, 0);
        }
    }
}

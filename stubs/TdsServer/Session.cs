// Stands in for SQL Server's side of one TDS connection: PRELOGIN, LOGIN7, RPC (stored procedures by name,
// sp_executesql) and SQL batches, answered with the tokens SqlClient reads.
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

class Session(TcpClient client, SqliteConnection db, Dictionary<string, string> procs)
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // Latin1_General_CI_AS
    readonly NetworkStream net = client.GetStream();
    bool tds72; // TDS 7.2 and later: ALL_HEADERS before requests, 8-byte row counts, 4-byte user types and line numbers

    public void Serve()
    {
        using var _ = client;
        try
        {
            while (Receive() is var (type, msg))
            {
                var o = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                if (type == 0x12) PreLogin(o);
                else if (type == 0x10) Login(msg, o);
                else if (type == 0x03) Rpc(msg, o);
                else if (type == 0x01) Execute(Encoding.Unicode.GetString(msg, Headers(msg), msg.Length - Headers(msg)), [], o, 0xFD);
                else Done(o, 0xFD, 0x20, 0); // attention and the rest: acknowledged
                Send(((MemoryStream)o.BaseStream).ToArray());
            }
        }
        catch (IOException) { }
    }

    (byte, byte[])? Receive()
    {
        var msg = new MemoryStream();
        var head = new byte[8];
        while (true)
        {
            if (!ReadFully(head)) return null;
            var body = new byte[(head[2] << 8 | head[3]) - 8];
            if (!ReadFully(body)) return null;
            msg.Write(body);
            if ((head[1] & 1) != 0) return (head[0], msg.ToArray());
        }
    }

    bool ReadFully(byte[] buf)
    {
        for (int n = 0, r; n < buf.Length; n += r)
            if ((r = net.Read(buf, n, buf.Length - n)) == 0) return false;
        return true;
    }

    void Send(byte[] data)
    {
        byte id = 1;
        for (int at = 0; at < data.Length || at == 0; at += PacketSize - 8)
        {
            var n = Math.Min(PacketSize - 8, data.Length - at);
            var last = at + n >= data.Length;
            net.Write([0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0]);
            net.Write(data, at, n);
            if (last) break;
        }
    }

    static void PreLogin(BinaryWriter o) =>
        // VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte: NOT_SUP), terminator
        o.Write([0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 10, 0, 0, 0, 0, 0, 0x02]);

    void Login(byte[] msg, BinaryWriter o)
    {
        // Any user name and password are accepted here. SQL Server checks them and answers a
        // failed login with an error.
        var version = BitConverter.ToUInt32(msg, 4);
        tds72 = version >= 0x72000000;
        int dbAt = BitConverter.ToUInt16(msg, 68), dbLen = BitConverter.ToUInt16(msg, 70);
        var database = dbLen > 0 ? Encoding.Unicode.GetString(msg, dbAt, dbLen * 2) : "master";
        EnvChange(o, 1, BVarChar(database), BVarChar(""));
        EnvChange(o, 7, [5, .. Collation], [0]);
        o.Write((byte)0xAD); // LOGINACK
        o.Write((ushort)(1 + 4 + 1 + 2 * "TdsServer".Length + 4));
        o.Write((byte)1);
        o.Write(BitConverter.GetBytes(version).Reverse().ToArray());
        o.Write(BVarChar("TdsServer"));
        o.Write([10, 0, 0, 0]);
        EnvChange(o, 4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
        Done(o, 0xFD, 0, 0);
    }

    void Rpc(byte[] msg, BinaryWriter o)
    {
        var r = new BinaryReader(new MemoryStream(msg, Headers(msg), msg.Length - Headers(msg)), Encoding.Unicode);
        var nameLen = r.ReadUInt16();
        var name = nameLen == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(r.ReadChars(nameLen));
        r.ReadUInt16(); // option flags
        var args = new List<(string Name, object? Value)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            var pname = new string(r.ReadChars(r.ReadByte()));
            r.ReadByte(); // status
            args.Add((pname, Value(r)));
        }
        name = name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? name[4..] : name;
        if (name == "sp_executesql") Execute((string)args[0].Value!, args.Skip(2), o, 0xFF);
        else if (procs.TryGetValue(name, out var body)) Execute(body, args, o, 0xFF);
        else Error(o, 2812, $"Could not find stored procedure '{name}'.", 0xFE);
    }

    object? Value(BinaryReader r)
    {
        var type = r.ReadByte();
        switch (type)
        {
            case 0x26: // INTN
                r.ReadByte();
                var len = r.ReadByte();
                return len switch { 0 => null, 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
            case 0xE7: case 0xEF: // NVARCHAR, NCHAR
                r.ReadUInt16();
                r.ReadBytes(5);
                var n = r.ReadUInt16();
                return n == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(n));
            case 0x63: // NTEXT
                r.ReadInt32();
                r.ReadBytes(5);
                var m = r.ReadInt32();
                return m < 0 ? null : Encoding.Unicode.GetString(r.ReadBytes(m));
            // Any other parameter type throws here, while SQL Server accepts every TDS data type
            // as a parameter.
            default:
                throw new NotSupportedException($"TDS type 0x{type:X2}");
        }
    }

    // Runs the SQL; sp_executesql and procedures end in DONEINPROC, RETURNSTATUS and DONEPROC, a batch in DONE.
    void Execute(string sql, IEnumerable<(string Name, object? Value)> args, BinaryWriter o, byte end)
    {
        List<object?[]> rows;
        string[] columns;
        int changed;
        try { rows = Sql.Run(db, sql, args, out columns, out changed); }
        catch (SqliteException e) { Error(o, 50000, e.Message, end == 0xFF ? (byte)0xFE : end); return; }
        if (columns.Length > 0)
        {
            o.Write((byte)0x81); // COLMETADATA
            o.Write((ushort)columns.Length);
            for (int i = 0; i < columns.Length; i++)
            {
                if (tds72) o.Write(0); else o.Write((ushort)0);
                o.Write((ushort)1); // nullable
                var kind = Kind(rows, i);
                if (kind == 'i') o.Write([0x26, 4]);
                else if (kind == 'f') o.Write([0x6D, 8]);
                else { o.Write((byte)0xE7); o.Write((ushort)8000); o.Write(Collation); }
                o.Write(BVarChar(columns[i]));
            }
            foreach (var row in rows)
            {
                o.Write((byte)0xD1); // ROW
                for (int i = 0; i < row.Length; i++)
                {
                    var kind = Kind(rows, i);
                    if (row[i] is null) { if (kind == 's') o.Write((ushort)0xFFFF); else o.Write((byte)0); }
                    else if (kind == 'i') { o.Write((byte)4); o.Write(Convert.ToInt32(row[i])); }
                    else if (kind == 'f') { o.Write((byte)8); o.Write(Convert.ToDouble(row[i])); }
                    else { var s = Encoding.Unicode.GetBytes(Convert.ToString(row[i])!); o.Write((ushort)s.Length); o.Write(s); }
                }
            }
            changed = rows.Count;
        }
        if (end == 0xFD) { Done(o, 0xFD, 0x10, changed); return; }
        Done(o, 0xFF, 0x10, Math.Max(changed, 0));
        // The return status is always 0 here. SQL Server sends the value the procedure returns.
        o.Write((byte)0x79); // RETURNSTATUS
        o.Write(0);
        Done(o, 0xFE, 0, 0);
    }

    // Column kind from its values: int, float or string (SQLite holds no declared type per value).
    static char Kind(List<object?[]> rows, int i) =>
        rows.All(r => r[i] is null or long) && rows.Any(r => r[i] is long) ? 'i'
        : rows.All(r => r[i] is null or long or double) && rows.Any(r => r[i] is double) ? 'f' : 's';

    void Error(BinaryWriter o, int number, string text, byte end)
    {
        var body = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
        body.Write(number);
        body.Write((byte)1); // state
        body.Write((byte)16); // class
        body.Write((ushort)text.Length);
        body.Write(Encoding.Unicode.GetBytes(text));
        body.Write(BVarChar("TdsServer"));
        body.Write(BVarChar(""));
        if (tds72) body.Write(1); else body.Write((ushort)1);
        var bytes = ((MemoryStream)body.BaseStream).ToArray();
        o.Write((byte)0xAA);
        o.Write((ushort)bytes.Length);
        o.Write(bytes);
        Done(o, end, 0x02, 0);
    }

    void Done(BinaryWriter o, byte token, ushort status, int count)
    {
        o.Write(token);
        o.Write(status);
        o.Write((ushort)0);
        if (tds72) o.Write((long)count); else o.Write(count);
    }

    static void EnvChange(BinaryWriter o, byte type, byte[] now, byte[] old)
    {
        o.Write((byte)0xE3);
        o.Write((ushort)(1 + now.Length + old.Length));
        o.Write(type);
        o.Write(now);
        o.Write(old);
    }

    static byte[] BVarChar(string s) => [(byte)s.Length, .. Encoding.Unicode.GetBytes(s)];

    // TDS 7.2 requests start with ALL_HEADERS (its total length first).
    int Headers(byte[] msg) => tds72 ? BitConverter.ToInt32(msg, 0) : 0;
}

// SQL Server stand-in (SQL Server can't be had on these machines): a small server that speaks the
// TDS protocol that Mono's System.Data.SqlClient talks, and hands each batch and procedure call on
// to PostgreSQL through Npgsql, which does the real work. Settings: TDS_PORT, PG_CONNECTION.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

int port = int.Parse(Environment.GetEnvironmentVariable("TDS_PORT") ?? "14330");
string pg = Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=127.0.0.1;Port=5433;Username=postgres;Database=crm";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, pg).Run());
}

class TdsSession
{
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string pg;
    NpgsqlConnection db;

    public TdsSession(TcpClient client, string pg) { this.client = client; net = client.GetStream(); this.pg = pg; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, msg) = Read();
                var o = new MemoryStream();
                var w = new BinaryWriter(o);
                if (type == 0x12) // PRELOGIN: VERSION, ENCRYPTION not supported, INSTOPT, MARS off
                    w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 15, 0, 7, 0xD0, 0, 0, 2, 0, 0 });
                else if (type == 0x10) Login(w);
                else if (type == 0x01) Execute(w, Encoding.Unicode.GetString(msg, BitConverter.ToInt32(msg), msg.Length - BitConverter.ToInt32(msg)), new List<(string, object)>(), false);
                else if (type == 0x03) Rpc(w, msg);
                else continue;
                Send(o.ToArray());
            }
        }
        catch (IOException) { }
        finally { client.Close(); db?.Dispose(); }
    }

    (byte, byte[]) Read()
    {
        var body = new MemoryStream();
        var h = new byte[8];
        while (true)
        {
            net.ReadExactly(h);
            var part = new byte[(h[2] << 8 | h[3]) - 8];
            net.ReadExactly(part);
            body.Write(part);
            if ((h[1] & 1) != 0) return (h[0], body.ToArray());
        }
    }

    void Send(byte[] data)
    {
        int off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(8000 - 8, data.Length - off);
            bool last = off + n == data.Length;
            net.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            net.Write(data, off, n);
            off += n;
        } while (off < data.Length);
    }

    static void BVarChar(BinaryWriter w, string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    static void Done(BinaryWriter w, byte token, ushort status, ushort cmd, long count)
    {
        w.Write(token); w.Write(status); w.Write(cmd); w.Write(count);
    }

    static void Login(BinaryWriter w)
    {
        w.Write((byte)0xE3); w.Write((ushort)8); w.Write(new byte[] { 7, 5, 9, 4, 0xD0, 0, 0x34, 0 }); // collation Latin1 CI AS
        const string prog = "SQL Server stand-in";
        w.Write((byte)0xAD); w.Write((ushort)(10 + prog.Length * 2));
        w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(w, prog); w.Write(new byte[] { 15, 0, 7, 0xD0 });
        Done(w, 0xFD, 0, 0, 0);
    }

    void Rpc(BinaryWriter w, byte[] m)
    {
        var r = new BinaryReader(new MemoryStream(m));
        r.ReadBytes(r.ReadInt32() - 4);
        ushort nameLength = r.ReadUInt16();
        string name = nameLength == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();
        var ps = new List<(string, object)>();
        while (r.BaseStream.Position < m.Length)
        {
            string pn = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)).TrimStart('@');
            r.ReadByte();
            ps.Add((pn, ReadValue(r)));
        }
        if (name == "#10") // sp_executesql: statement, declarations, then the named parameters
        {
            Execute(w, (string)ps[0].Item2, ps.Skip(2).ToList(), true);
            return;
        }
        string proc = Regex.Replace(name, @"[\[\]]|^dbo\.", "", RegexOptions.IgnoreCase);
        // A procedure call becomes "select * from name(p => @p, ...)", so each procedure must
        // exist in PostgreSQL as a function with matching parameter names, where SQL Server would
        // run a stored procedure; a "dbo." prefix and brackets are dropped.
        Execute(w, "select * from " + proc + "(" + string.Join(", ", ps.Select(p => p.Item1 + " => @" + p.Item1)) + ")", ps, true);
    }

    static object ReadValue(BinaryReader r)
    {
        byte t = r.ReadByte();
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
                {
                    r.ReadByte();
                    int n = r.ReadByte();
                    if (n == 0) return null;
                    var b = r.ReadBytes(n);
                    if (t == 0x68) return b[0] != 0;
                    if (t == 0x6D) return n == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                    if (t == 0x6F) return n == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                    return n == 1 ? b[0] : n == 2 ? BitConverter.ToInt16(b) : n == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
                }
            case 0x6C: case 0x6A: // DECIMALN, NUMERICN
                {
                    r.ReadByte(); r.ReadByte();
                    int scale = r.ReadByte(), n = r.ReadByte();
                    if (n == 0) return null;
                    bool positive = r.ReadByte() == 1;
                    decimal v = (decimal)new BigInteger(r.ReadBytes(n - 1), isUnsigned: true) / (decimal)Math.Pow(10, scale);
                    return positive ? v : -v;
                }
            case 0x63: case 0x23: // NTEXT, TEXT
                {
                    r.ReadInt32(); r.ReadBytes(5);
                    int n = r.ReadInt32();
                    return n < 0 ? null : Text(t, r.ReadBytes(n));
                }
            default: // NVARCHAR, VARCHAR, NCHAR, CHAR
                {
                    ushort max = r.ReadUInt16();
                    r.ReadBytes(5);
                    if (max != 0xFFFF)
                    {
                        ushort n = r.ReadUInt16();
                        return n == 0xFFFF ? null : Text(t, r.ReadBytes(n));
                    }
                    if (r.ReadUInt64() == ulong.MaxValue) return null;
                    var buf = new MemoryStream();
                    for (int c; (c = r.ReadInt32()) != 0;) buf.Write(r.ReadBytes(c));
                    return Text(t, buf.ToArray());
                }
        }
    }

    static string Text(byte t, byte[] b) => (t == 0xE7 || t == 0xEF || t == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(b);

    // The T-SQL forms that PostgreSQL lacks, rewritten outside string literals.
    static string Translate(string sql) => Regex.Replace(sql, @"'(?:[^']|'')*'|[^']+", m => m.Value[0] == '\'' ? m.Value :
        Regex.Replace(Regex.Replace(Regex.Replace(m.Value, @"[\[\]]", ""),
            @"(\s+not)?\s+like\b", "::text$1 ilike", RegexOptions.IgnoreCase),
            @"convert\s*\(\s*n?varchar\s*\(\s*\d+\s*\)\s*,\s*([^,()]+?)\s*,\s*106\s*\)", "to_char($1, 'DD Mon YYYY')", RegexOptions.IgnoreCase));

    void Execute(BinaryWriter w, string sql, List<(string, object)> ps, bool rpc)
    {
        var o = new MemoryStream();
        var b = new BinaryWriter(o);
        try
        {
            if (db == null) { db = new NpgsqlConnection(pg); db.Open(); }
            using var cmd = new NpgsqlCommand(Translate(sql), db);
            foreach (var (name, value) in ps)
                cmd.Parameters.Add(new NpgsqlParameter(name, NpgsqlDbType.Unknown)
                {
                    Value = value switch { null => DBNull.Value, DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff"), IFormattable f => f.ToString(null, CultureInfo.InvariantCulture), _ => value }
                });
            using var reader = cmd.ExecuteReader();
            long count = -1;
            do
            {
                if (reader.FieldCount == 0 || reader.GetDataTypeName(0) == "void") continue;
                if (count >= 0) Done(b, rpc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC1, count);
                count = ResultSet(b, reader);
            } while (reader.NextResult());
            if (!rpc) Done(b, 0xFD, 0x10, 0xC1, count >= 0 ? count : Math.Max(reader.RecordsAffected, 0));
            else
            {
                if (count >= 0) Done(b, 0xFF, 0x11, 0xC1, count);
                b.Write((byte)0x79); b.Write(0);
                Done(b, 0xFE, 0, 0, 0);
            }
            w.Write(o.ToArray());
        }
        catch (Exception e)
        {
            // Any failure other than a PostgreSQL error drops the connection, so the next batch
            // opens a new one.
            if (e is not PostgresException) { db?.Dispose(); db = null; }
            // The client gets PostgreSQL's message text rather than SQL Server's own error numbers
            // and wording.
            string msg = e is PostgresException pe ? pe.MessageText : e.Message;
            w.Write((byte)0xAA); w.Write((ushort)(14 + (msg.Length + "PostgreSQL".Length) * 2));
            w.Write(50000); w.Write((byte)1); w.Write((byte)16);
            w.Write((ushort)msg.Length); w.Write(Encoding.Unicode.GetBytes(msg));
            BVarChar(w, "PostgreSQL"); BVarChar(w, ""); w.Write(1);
            Done(w, 0xFD, 2, 0, 0);
        }
    }

    // COLMETADATA and the rows of one result set; returns the row count.
    long ResultSet(BinaryWriter b, NpgsqlDataReader reader)
    {
        int n = reader.FieldCount;
        var rows = new List<object[]>();
        while (reader.Read()) { var v = new object[n]; reader.GetValues(v); rows.Add(v); }
        b.Write((byte)0x81); b.Write((ushort)n);
        var kinds = new char[n];
        var scales = new byte[n];
        for (int i = 0; i < n; i++)
        {
            Type t = reader.GetFieldType(i);
            kinds[i] = t == typeof(int) || t == typeof(short) ? 'i' : t == typeof(long) ? 'l' : t == typeof(bool) ? 'b'
                : t == typeof(double) || t == typeof(float) ? 'f' : t == typeof(decimal) ? 'm' : t == typeof(DateTime) ? 'd' : 's';
            foreach (var row in rows)
                if (row[i] is decimal dv) scales[i] = Math.Max(scales[i], dv.Scale);
            b.Write(0); b.Write((ushort)1);
            switch (kinds[i])
            {
                case 'i': b.Write(new byte[] { 0x26, 4 }); break;
                case 'l': b.Write(new byte[] { 0x26, 8 }); break;
                case 'b': b.Write(new byte[] { 0x68, 1 }); break;
                case 'f': b.Write(new byte[] { 0x6D, 8 }); break;
                case 'm': b.Write(new byte[] { 0x6C, 17, 38, scales[i] }); break;
                case 'd': b.Write(new byte[] { 0x6F, 8 }); break;
                default: b.Write((byte)0xE7); b.Write((ushort)8000); b.Write(new byte[] { 9, 4, 0xD0, 0, 0x34 }); break;
            }
            BVarChar(b, reader.GetName(i));
        }
        foreach (var row in rows)
        {
            b.Write((byte)0xD1);
            for (int i = 0; i < n; i++)
            {
                object v = row[i];
                if (v is DBNull) { if (kinds[i] == 's') b.Write((ushort)0xFFFF); else b.Write((byte)0); continue; }
                switch (kinds[i])
                {
                    case 'i': b.Write((byte)4); b.Write(Convert.ToInt32(v)); break;
                    case 'l': b.Write((byte)8); b.Write((long)v); break;
                    case 'b': b.Write((byte)1); b.Write((bool)v); break;
                    case 'f': b.Write((byte)8); b.Write(Convert.ToDouble(v)); break;
                    case 'm':
                        var big = new BigInteger(decimal.Round((decimal)v, scales[i]) * (decimal)Math.Pow(10, scales[i]));
                        var mag = new byte[16];
                        BigInteger.Abs(big).ToByteArray(isUnsigned: true).CopyTo(mag, 0);
                        b.Write((byte)17); b.Write((byte)(big.Sign < 0 ? 0 : 1)); b.Write(mag);
                        break;
                    case 'd':
                        var d = (DateTime)v;
                        b.Write((byte)8); b.Write((d.Date - new DateTime(1900, 1, 1)).Days); b.Write((uint)(d.TimeOfDay.Ticks * 3 / 100000));
                        break;
                    default:
                        string s = Convert.ToString(v, CultureInfo.InvariantCulture);
                        // Text is cut to 4000 characters, while SQL Server returns nvarchar(max)
                        // values whole.
                        s = s.Length > 4000 ? s[..4000] : s;
                        b.Write((ushort)(s.Length * 2)); b.Write(Encoding.Unicode.GetBytes(s));
                        break;
                }
            }
        }
        return rows.Count;
    }
}

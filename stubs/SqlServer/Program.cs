// Stand-in for SQL Server: a small TDS server on localhost:1433 that speaks only what Mono's SqlClient
// uses for zallarel (PRELOGIN without encryption, LOGIN7, SQL batches, RPC sp_executesql with NVARCHAR
// and INT parameters) and hands every statement on to SQLite.
// Usage: SqlServer <schema.sql> <database file>; a database file that doesn't exist yet is made from the schema.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

// Makes the SQLite database from the schema script only when the file is missing, then accepts
// loopback connections forever, each served on its own thread with its own SQLite connection, so
// all clients share one file.
string db = new SqliteConnectionStringBuilder { DataSource = args[1] }.ToString();
if (!File.Exists(args[1]))
{
    using var c = new SqliteConnection(db);
    c.Open();
    new SqliteCommand(File.ReadAllText(args[0]), c).ExecuteNonQuery();
}
var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("SQL Server stand-in on localhost:1433, database " + args[1]);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Tds.Serve(client, db)).Start();
}

static class Tds
{
    public static void Serve(TcpClient client, string db)
    {
        using var net = client.GetStream();
        using var conn = new SqliteConnection(db);
        conn.Open();
        try
        {
            while (true)
            {
                var (type, msg) = Read(net);
                var o = new BinaryWriter(new MemoryStream());
                // Any other message type, an attention among them, gets no reply, whereas SQL
                // Server acknowledges an attention with a DONE token.
                if (type == 0x12) // PRELOGIN: VERSION 16.0, ENCRYPTION = ENCRYPT_NOT_SUP
                    o.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                else if (type == 0x10) // LOGIN7: any login is accepted
                {
                    // The database named in the login is echoed back in the database-change token
                    // without any check, whereas SQL Server refuses a login to a database it
                    // doesn't have.
                    string database = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 68), BitConverter.ToUInt16(msg, 70) * 2);
                    Token(o, 0xE3, [1, .. BVarChar(database), .. BVarChar("")]);
                    Token(o, 0xE3, [7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0]); // default collation
                    Token(o, 0xAD, [1, 0x74, 0, 0, 4, .. BVarChar("SqlServer stand-in"), 16, 0, 0, 0]);
                    Done(o, 0xFD, 0, 0);
                }
                else if (type == 0x01) // SQL batch, after ALL_HEADERS
                {
                    int p = BitConverter.ToInt32(msg, 0);
                    Run(o, conn, Encoding.Unicode.GetString(msg, p, msg.Length - p), [], false);
                }
                else if (type == 0x03) // RPC: sp_executesql @stmt, @params, parameters...
                {
                    int p = BitConverter.ToInt32(msg, 0);
                    int name = BitConverter.ToUInt16(msg, p);
                    p += (name == 0xFFFF ? 4 : 2 + name * 2) + 2;
                    var values = new List<SqliteParameter>();
                    while (p < msg.Length)
                    {
                        string pname = Encoding.Unicode.GetString(msg, p + 1, msg[p] * 2);
                        p += 1 + msg[p] * 2 + 1;
                        object value;
                        byte t = msg[p++];
                        if (t == 0x26) // INTN
                        {
                            int len = msg[p + 1];
                            value = len == 0 ? DBNull.Value : BitConverter.ToInt32(msg, p + 2);
                            p += 2 + len;
                        }
                        else if (t == 0xE7) // NVARCHAR: max length, collation, length, text
                        {
                            int len = BitConverter.ToUInt16(msg, p + 7);
                            value = len == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(msg, p + 9, len);
                            p += 9 + (len == 0xFFFF ? 0 : len);
                        }
                        else
                            throw new NotSupportedException("parameter type 0x" + t.ToString("X2"));
                        values.Add(new SqliteParameter(pname, value));
                    }
                    Run(o, conn, (string)values[0].Value, values.Skip(2), true);
                }
                else
                    continue;
                Send(net, ((MemoryStream)o.BaseStream).ToArray());
            }
        }
        catch (IOException)
        {
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }

    // Runs the statements and writes each result set (COLMETADATA, ROW..., DONE), the affected count,
    // and for an RPC RETURNSTATUS and DONEPROC; an ERROR token where SQLite refuses a statement.
    static void Run(BinaryWriter o, SqliteConnection conn, string sql, IEnumerable<SqliteParameter> values, bool rpc)
    {
        byte done = (byte)(rpc ? 0xFF : 0xFD);
        try
        {
            using var cmd = new SqliteCommand(sql, conn);
            cmd.Parameters.AddRange(values);
            using var r = cmd.ExecuteReader();
            do
            {
                if (r.FieldCount == 0)
                    continue;
                var types = new byte[r.FieldCount];
                o.Write((byte)0x81);
                o.Write((ushort)r.FieldCount);
                for (int i = 0; i < r.FieldCount; i++)
                {
                    // SQLite's type affinity of the declared type: INTEGER as bigint, REAL as float, else nvarchar.
                    string decl = r.GetDataTypeName(i).ToUpperInvariant();
                    types[i] = decl.Contains("INT") ? (byte)0x26 : decl.Contains("REAL") || decl.Contains("FLOA") || decl.Contains("DOUB") ? (byte)0x6D : (byte)0xE7;
                    o.Write(0);
                    o.Write((ushort)1);
                    o.Write(types[i]);
                    if (types[i] == 0xE7)
                        o.Write(new byte[] { 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                    else
                        o.Write((byte)8);
                    o.Write(BVarChar(r.GetName(i)));
                }
                long rows = 0;
                for (; r.Read(); rows++)
                {
                    o.Write((byte)0xD1);
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        object v = r.GetValue(i);
                        if (v is DBNull)
                            o.Write(types[i] == 0xE7 ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                        else if (types[i] == 0x26)
                        {
                            o.Write((byte)8);
                            o.Write(Convert.ToInt64(v));
                        }
                        else if (types[i] == 0x6D)
                        {
                            o.Write((byte)8);
                            o.Write(Convert.ToDouble(v));
                        }
                        else
                        {
                            var text = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                            o.Write((ushort)text.Length);
                            o.Write(text);
                        }
                    }
                }
                Done(o, done, 0x11, rows);
            }
            while (r.NextResult());
            Done(o, done, r.RecordsAffected < 0 ? 0 : 0x10, Math.Max(r.RecordsAffected, 0));
        }
        catch (SqliteException e)
        {
            // Everything already written for this request is dropped and the error number is
            // always 50000, whereas SQL Server keeps results sent before an error and reports each
            // error's own number.
            o.BaseStream.SetLength(0);
            var text = Encoding.Unicode.GetBytes(e.Message);
            Token(o, 0xAA, [.. BitConverter.GetBytes(50000), 1, 16, .. BitConverter.GetBytes((ushort)(text.Length / 2)), .. text, .. BVarChar(""), .. BVarChar(""), 1, 0, 0, 0]);
            Done(o, done, 2, 0);
        }
        if (rpc)
        {
            o.Write((byte)0x79);
            o.Write(0);
            Done(o, 0xFE, 0, 0);
        }
    }

    static (int, byte[]) Read(Stream net)
    {
        var msg = new MemoryStream();
        var header = new byte[8];
        do
        {
            net.ReadExactly(header);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            net.ReadExactly(body);
            msg.Write(body);
        }
        while ((header[1] & 1) == 0);
        return (header[0], msg.ToArray());
    }

    // Sends a reply as tabular-result packets of at most 4096 bytes.
    static void Send(Stream net, byte[] data)
    {
        for (int off = 0; ; off += 4088)
        {
            int n = Math.Min(4088, data.Length - off);
            bool last = off + n == data.Length;
            net.Write([4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0]);
            net.Write(data, off, n);
            if (last)
                return;
        }
    }

    static byte[] BVarChar(string s) => [(byte)s.Length, .. Encoding.Unicode.GetBytes(s)];

    static void Token(BinaryWriter o, byte id, byte[] body)
    {
        o.Write(id);
        o.Write((ushort)body.Length);
        o.Write(body);
    }

    static void Done(BinaryWriter o, byte id, int status, long count)
    {
        o.Write(id);
        o.Write((ushort)status);
        o.Write((ushort)0);
        o.Write(count);
    }
}

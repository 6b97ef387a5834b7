// SQL Server stand-in: a small TDS 7.4 server on 127.0.0.1 that takes the place of the fund's
// SQL Server, which can't be had here. It accepts the SqlClient of Mono (PRELOGIN without
// encryption, LOGIN7, SQL batches), runs each batch on PostgreSQL after the rewriting in TSql.cs,
// and returns the result sets, row counts and errors.
//
//   dotnet SqlServerStandIn.dll [--port 14330] [--pg "Host=127.0.0.1;Username=fkr;Password=fkr"] [--schema FILE]
//
// --pg is the PostgreSQL connection string; the database is the one the client logs in to
// (Initial Catalog, else fkr). --schema runs a T-SQL file on fkr through the same path before
// listening.
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

static class Program
{
    static string PgConnectionString = "Host=127.0.0.1;Username=fkr;Password=fkr";
    const string DefaultDatabase = "fkr";

    static int Main(string[] args)
    {
        int port = 14330;
        string schema = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--pg": PgConnectionString = args[i + 1]; break;
                case "--schema": schema = args[i + 1]; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        if (schema != null)
        {
            using var conn = Open(DefaultDatabase);
            using var cmd = new NpgsqlCommand(TSql.ToPostgres(File.ReadAllText(schema)), conn);
            cmd.ExecuteNonQuery();
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static readonly HashSet<string> Prepared = new HashSet<string>();

    /// <summary>Opens the database and gives it, once, the string + operator of T-SQL.</summary>
    static NpgsqlConnection Open(string database)
    {
        var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(PgConnectionString) { Database = database }.ConnectionString);
        conn.Open();
        lock (Prepared)
        {
            if (Prepared.Add(database))
            {
                using var cmd = new NpgsqlCommand("CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat)", conn);
                try { cmd.ExecuteNonQuery(); }
                catch (PostgresException ex) when (ex.SqlState == "42723") { }
            }
        }
        return conn;
    }

    static void Serve(TcpClient client)
    {
        NpgsqlConnection pg = null;
        try
        {
            using NetworkStream stream = client.GetStream();
            while (true)
            {
                (byte type, byte[] data) = ReadMessage(stream);
                if (data == null) break;
                var reply = new Tokens();
                switch (type)
                {
                    case 0x12: // PRELOGIN: VERSION, then ENCRYPTION = not supported
                        reply.Bytes(0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF,
                                    0x10, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02);
                        break;
                    case 0x10: // LOGIN7: the database name is at offset 68
                        int offset = BitConverter.ToUInt16(data, 68), length = BitConverter.ToUInt16(data, 70);
                        // Only the database name is read from LOGIN7; the user name and password
                        // are never checked, so any login succeeds here, unlike SQL Server, which
                        // authenticates it.
                        string database = length > 0 ? Encoding.Unicode.GetString(data, offset, length * 2) : DefaultDatabase;
                        pg = Open(database);
                        // No ENVCHANGE tokens follow the login acknowledgement here, unlike SQL
                        // Server, which sends them after a successful login.
                        reply.LoginAck();
                        reply.Done(0, 0);
                        break;
                    case 0x01: // SQL batch: ALL_HEADERS, then the text
                        int headers = BitConverter.ToInt32(data, 0);
                        Run(pg, Encoding.Unicode.GetString(data, headers, data.Length - headers), reply);
                        break;
                    case 0x06: // attention
                        reply.Done(0x0020, 0);
                        break;
                    // Every other message type, RPC requests among them, gets an error here,
                    // unlike SQL Server, which runs them.
                    default:
                        reply.Error("Unsupported TDS message type 0x" + type.ToString("X2"));
                        reply.Done(0x0002, 0);
                        break;
                }
                WritePackets(stream, reply.ToArray());
            }
        }
        catch (IOException) { }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    static void Run(NpgsqlConnection pg, string sql, Tokens reply)
    {
        int results = 0;
        try
        {
            using var cmd = new NpgsqlCommand(TSql.ToPostgres(sql), pg);
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                if (results++ > 0) reply.DoneMore();
                reply.Result(reader, rows);
                reply.Done(0x0010, rows.Count);
            } while (reader.NextResult());
            // A batch with no result set gets a single DONE carrying the rows affected by all its
            // statements together, unlike SQL Server, which sends a DONE for each statement.
            if (results == 0)
                reply.Done(reader.RecordsAffected >= 0 ? 0x0010 : 0, Math.Max(reader.RecordsAffected, 0));
        }
        catch (Exception ex)
        {
            if (results > 0) reply.DoneMore();
            reply.Error(ex is PostgresException pe ? pe.MessageText : ex.Message);
            reply.Done(0x0002, 0);
        }
    }

    static (byte, byte[]) ReadMessage(Stream stream)
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        byte type = 0;
        while (true)
        {
            if (!ReadFully(stream, header)) return (0, null);
            type = header[0];
            byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFully(stream, body)) return (0, null);
            message.Write(body);
            if ((header[1] & 0x01) != 0) return (type, message.ToArray());
        }
    }

    static bool ReadFully(Stream stream, byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    /// <summary>Sends a reply as tabular-result packets of at most 4096 bytes.</summary>
    static void WritePackets(Stream stream, byte[] data)
    {
        const int body = 4096 - 8;
        byte id = 1;
        int pos = 0;
        do
        {
            int n = Math.Min(body, data.Length - pos);
            bool last = pos + n == data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            stream.Write(data, pos, n);
            pos += n;
        } while (pos < data.Length);
        stream.Flush();
    }
}

/// <summary>The token stream of one reply.</summary>
class Tokens
{
    readonly MemoryStream ms = new MemoryStream();
    readonly BinaryWriter w;
    long lastDone = -1;

    public Tokens() { w = new BinaryWriter(ms); }

    public byte[] ToArray() => ms.ToArray();

    public void Bytes(params byte[] b) => w.Write(b);

    void BVarChar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    void UsVarChar(string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    public void LoginAck()
    {
        byte[] name = Encoding.Unicode.GetBytes("SqlServerStandIn");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.Write((byte)(name.Length / 2));
        w.Write(name);
        w.Write(new byte[] { 11, 0, 0, 0 });
    }

    public void Done(int status, long count)
    {
        lastDone = ms.Position;
        w.Write((byte)0xFD);
        w.Write((ushort)status);
        w.Write((ushort)0xC1);
        w.Write(count);
    }

    /// <summary>Marks the DONE written last as followed by more results.</summary>
    public void DoneMore()
    {
        byte[] buffer = ms.GetBuffer();
        buffer[lastDone + 1] |= 0x01;
    }

    public void Error(string message)
    {
        var body = new MemoryStream();
        var b = new BinaryWriter(body);
        // Every error goes out with the same fixed number, state and class, unlike SQL Server,
        // where each error carries its own.
        b.Write(50000);
        b.Write((byte)1);
        b.Write((byte)16);
        b.Write((ushort)message.Length);
        b.Write(Encoding.Unicode.GetBytes(message));
        b.Write((byte)0);
        b.Write((byte)0);
        b.Write(1);
        w.Write((byte)0xAA);
        w.Write((ushort)body.Length);
        w.Write(body.ToArray());
    }

    enum Kind { Int, BigInt, Decimal, DateTime, Float, Bit, NVarChar }

    public void Result(NpgsqlDataReader reader, List<object[]> rows)
    {
        int n = reader.FieldCount;
        var kinds = new Kind[n];
        var scales = new byte[n];
        w.Write((byte)0x81);
        w.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            Type t = reader.GetFieldType(i);
            // Column types follow the .NET type Npgsql reports, not the declared type: smallint
            // goes out as a 4-byte int and any type not listed here as nvarchar, unlike SQL
            // Server, which reports each column's declared type.
            kinds[i] = t == typeof(short) || t == typeof(int) ? Kind.Int
                     : t == typeof(long) ? Kind.BigInt
                     : t == typeof(decimal) ? Kind.Decimal
                     : t == typeof(DateTime) ? Kind.DateTime
                     : t == typeof(double) || t == typeof(float) ? Kind.Float
                     : t == typeof(bool) ? Kind.Bit
                     : Kind.NVarChar;
            w.Write(0);                // user type
            w.Write((ushort)0x0001);   // nullable
            switch (kinds[i])
            {
                case Kind.Int: w.Write(new byte[] { 0x26, 4 }); break;
                case Kind.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                case Kind.Decimal:
                    // Decimal scale is the largest scale found in the rows, 0 when there are none,
                    // and precision is always 38, unlike SQL Server, which reports the column's
                    // declared precision and scale.
                    foreach (object[] row in rows)
                        if (row[i] is decimal d) scales[i] = Math.Max(scales[i], d.Scale);
                    w.Write(new byte[] { 0x6A, 17, 38, scales[i] });
                    break;
                case Kind.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                case Kind.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                case Kind.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                default: w.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
            }
            BVarChar(reader.GetName(i));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < n; i++)
                Value(kinds[i], scales[i], row[i]);
        }
    }

    void Value(Kind kind, byte scale, object v)
    {
        bool isNull = v == null || v is DBNull;
        switch (kind)
        {
            case Kind.Int:
                if (isNull) w.Write((byte)0);
                else { w.Write((byte)4); w.Write(Convert.ToInt32(v)); }
                break;
            case Kind.BigInt:
                if (isNull) w.Write((byte)0);
                else { w.Write((byte)8); w.Write((long)v); }
                break;
            case Kind.Decimal:
                if (isNull) { w.Write((byte)0); break; }
                decimal d = (decimal)v;
                int[] bits = decimal.GetBits(d);
                var unscaled = ((new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0])
                               * BigInteger.Pow(10, scale - d.Scale);
                byte[] magnitude = new byte[16];
                unscaled.ToByteArray(isUnsigned: true).CopyTo(magnitude, 0);
                w.Write((byte)17);
                w.Write((byte)(d < 0 ? 0 : 1));
                w.Write(magnitude);
                break;
            case Kind.DateTime:
                if (isNull) { w.Write((byte)0); break; }
                DateTime t = (DateTime)v;
                w.Write((byte)8);
                w.Write((int)(t.Date - new DateTime(1900, 1, 1)).TotalDays);
                w.Write((uint)Math.Round(t.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                break;
            case Kind.Float:
                if (isNull) w.Write((byte)0);
                else { w.Write((byte)8); w.Write(Convert.ToDouble(v)); }
                break;
            case Kind.Bit:
                if (isNull) w.Write((byte)0);
                else { w.Write((byte)1); w.Write((bool)v ? (byte)1 : (byte)0); }
                break;
            default:
                if (isNull) { w.Write((ushort)0xFFFF); break; }
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                w.Write((ushort)text.Length);
                w.Write(text);
                break;
        }
    }
}

// SQL Server stand-in for DralaRen's tests; it is not SQL Server. A small TDS server that speaks the part of
// the protocol that System.Data.SqlClient under Mono uses (pre-login without encryption, login, SQL batches,
// transaction-manager requests, the reset of a pooled connection) and hands every login and batch on to
// PostgreSQL through Npgsql. It rewrites only the T-SQL that the library sends and PostgreSQL lacks:
// `execute NAME args`, getdate() and BEGIN DISTRIBUTED TRANSACTION.
// Usage: SqlServer PORT [POSTGRES_HOST] [POSTGRES_PORT]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

static class Program
{
    public static string PgHost = "localhost";
    public static int PgPort = 5432;

    static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        if (args.Length > 1) PgHost = args[1];
        if (args.Length > 2) PgPort = int.Parse(args[2]);
        foreach (IPAddress address in new[] { IPAddress.Loopback, IPAddress.IPv6Loopback })
        {
            TcpListener listener = new TcpListener(address, port);
            try { listener.Start(); } catch (SocketException) { continue; }
            new Thread(() => Accept(listener)).Start();
        }
        Console.WriteLine("SQL Server stand-in on localhost," + port + ", PostgreSQL at " + PgHost + ":" + PgPort);
    }

    static void Accept(TcpListener listener)
    {
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client.GetStream()).Run()) { IsBackground = true }.Start();
        }
    }
}

// One client connection, and the PostgreSQL connection that its login opened.
class Session
{
    // How a column travels: its TDS type.
    enum Kind { Int, BigInt, Bit, Float, Decimal, DateTime, NVarChar }

    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime TdsEpoch = new DateTime(1900, 1, 1);

    readonly Stream net;
    NpgsqlConnection pg;
    int packetSize = 4096;
    long transactionId;

    public Session(Stream net) { this.net = net; }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte[] message = ReadMessage(out byte type, out byte status);
                // A pooled connection's first request after a reopen: nothing of the last use stays open.
                if ((status & 0x08) != 0 && pg != null) new NpgsqlCommand("rollback", pg).ExecuteNonQuery();
                switch (type)
                {
                    case 0x12: Send(PreLoginReply()); break;
                    case 0x10: Login(message); break;
                    case 0x01: Batch(message); break;
                    case 0x0E: TransactionRequest(message); break;
                    // Every other packet type, RPC calls and attention signals included, gets
                    // error 50000 in this stub, where SQL Server would run or honour them.
                    default: Send(ErrorReply(50000, 16, "Request type " + type + " is not supported.")); break;
                }
            }
        }
        catch (Exception) { } // the client went away, or PostgreSQL did
        finally
        {
            pg?.Dispose();
            net.Dispose();
        }
    }

    byte[] ReadMessage(out byte type, out byte status)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        net.ReadExactly(header);
        type = header[0];
        status = header[1];
        while (true)
        {
            byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
            net.ReadExactly(data);
            message.Write(data);
            if ((header[1] & 0x01) != 0) return message.ToArray();
            net.ReadExactly(header);
        }
    }

    // Cuts a reply into packets of at most the packet size, the end bit on the last.
    void Send(MemoryStream reply)
    {
        byte[] data = reply.ToArray();
        int offset = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - offset);
            bool last = offset + n == data.Length;
            net.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            net.Write(data, offset, n);
            offset += n;
        } while (offset < data.Length);
    }

    static MemoryStream PreLoginReply()
    {
        // VERSION (6 bytes at 11) and ENCRYPTION (1 byte at 17) = 2, not supported: the client skips TLS.
        return new MemoryStream(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 0x02 });
    }

    void Login(byte[] m)
    {
        packetSize = BitConverter.ToInt32(m, 8);
        string user = Field(m, 40), database = Field(m, 68);
        byte[] password = new byte[(m[46] | m[47] << 8) * 2];
        for (int i = 0; i < password.Length; i++)
        {
            int b = m[(m[44] | m[45] << 8) + i] ^ 0xA5;
            password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }
        NpgsqlConnectionStringBuilder cs = new NpgsqlConnectionStringBuilder
        {
            Host = Program.PgHost, Port = Program.PgPort, Username = user,
            Password = Encoding.Unicode.GetString(password), Database = database, Pooling = false
        };
        try
        {
            pg = new NpgsqlConnection(cs.ConnectionString);
            pg.Open();
        }
        catch (Exception e)
        {
            pg = null;
            // SQL Server's login error gives the client no reason, but this one appends the
            // PostgreSQL exception text to the message.
            Send(ErrorReply(18456, 14, "Login failed for user '" + user + "'. " + e.Message));
            return;
        }
        MemoryStream reply = new MemoryStream();
        BinaryWriter w = new BinaryWriter(reply);
        // The login reply holds only this collation change and the LOGINACK, without the database,
        // language and packet-size changes that SQL Server also sends.
        Token(w, 0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(Collation); b.Write((byte)0); });
        Token(w, 0xAD, b =>
        {
            b.Write((byte)1);
            b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(b, "DralaRen SQL Server stand-in");
            b.Write(new byte[] { 15, 0, 0, 0 });
        });
        Done(w, 0, 0, 0);
        Send(reply);
    }

    // A Login7 string: offset and length in characters at `at`, UCS-2 from the payload start.
    static string Field(byte[] m, int at)
    {
        return Encoding.Unicode.GetString(m, m[at] | m[at + 1] << 8, (m[at + 2] | m[at + 3] << 8) * 2);
    }

    void Batch(byte[] m)
    {
        // The ALL_HEADERS block, which holds the client's transaction descriptor, is skipped
        // unread, so each batch runs in whatever PostgreSQL transaction this connection has open.
        int headers = BitConverter.ToInt32(m, 0);
        Send(Execute(Rewrite(Encoding.Unicode.GetString(m, headers, m.Length - headers))));
    }

    // The T-SQL that the library sends and PostgreSQL lacks.
    static string Rewrite(string sql)
    {
        Match exec = Regex.Match(sql, @"^\s*exec(?:ute)?\s+([\w.]+)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (exec.Success)
        {
            // Arguments split at commas outside quotes; a bare word is a string, as T-SQL allows.
            List<string> args = new List<string>();
            StringBuilder arg = new StringBuilder();
            bool quoted = false;
            foreach (char c in exec.Groups[2].Value + ",")
            {
                if (c == '\'') quoted = !quoted;
                if (c != ',' || quoted)
                {
                    arg.Append(c);
                    continue;
                }
                string a = arg.ToString().Trim();
                if (a != "") args.Add(Regex.IsMatch(a, @"^[A-Za-z_]\w*$") ? "'" + a + "'" : a);
                arg.Clear();
            }
            sql = "select * from " + exec.Groups[1].Value + "(" + string.Join(", ", args) + ")";
        }
        sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "localtimestamp", RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"^\s*begin\s+distributed\s+tran(saction)?\b", "begin", RegexOptions.IgnoreCase);
    }

    // Runs a batch on PostgreSQL: each result set with its DONE, then one DONE for the rows changed.
    MemoryStream Execute(string sql)
    {
        MemoryStream reply = new MemoryStream();
        BinaryWriter w = new BinaryWriter(reply);
        long lastDone = -1;
        try
        {
            using NpgsqlCommand command = new NpgsqlCommand(sql, pg);
            using NpgsqlDataReader reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                List<object[]> rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                WriteResultSet(w, reader, rows);
                lastDone = reply.Position;
                Done(w, 0x11, 0xC1, rows.Count);
            } while (reader.NextResult());
            reader.Close();
            // SQL Server sends a count after each statement; here one count covers the whole
            // batch, and only the batch's first word picks its command code.
            if (reader.RecordsAffected >= 0)
            {
                // The rows that inserts, updates and deletes changed, all of them together.
                string verb = sql.TrimStart().Split(' ', 2)[0].ToLowerInvariant();
                lastDone = reply.Position;
                Done(w, 0x11, (ushort)(verb == "update" ? 0xC5 : verb == "delete" ? 0xC4 : 0xC3), reader.RecordsAffected);
            }
        }
        catch (Exception e)
        {
            return ErrorReply(50000, 16, e is PostgresException p ? p.MessageText : e.Message);
        }
        if (lastDone < 0)
        {
            lastDone = reply.Position;
            Done(w, 0, 0, 0);
        }
        reply.GetBuffer()[lastDone + 1] &= 0xFE; // every DONE but the last has the more bit
        return reply;
    }

    static void WriteResultSet(BinaryWriter w, NpgsqlDataReader reader, List<object[]> rows)
    {
        int n = reader.FieldCount;
        Kind[] kinds = new Kind[n];
        byte[] scales = new byte[n];
        w.Write((byte)0x81);
        w.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            Type t = reader.GetFieldType(i);
            kinds[i] = t == typeof(int) || t == typeof(short) ? Kind.Int : t == typeof(long) ? Kind.BigInt
                : t == typeof(bool) ? Kind.Bit : t == typeof(double) || t == typeof(float) ? Kind.Float
                : t == typeof(decimal) ? Kind.Decimal : t == typeof(DateTime) ? Kind.DateTime : Kind.NVarChar;
            foreach (object[] row in rows)
            {
                if (row[i] is decimal d) scales[i] = Math.Max(scales[i], d.Scale);
            }
            w.Write(0);
            // Every column is reported nullable, whatever PostgreSQL knows of it, unlike SQL
            // Server, which reports each column's real nullability.
            w.Write((ushort)0x0001); // nullable
            switch (kinds[i])
            {
                case Kind.Int: w.Write(new byte[] { 0x26, 4 }); break;
                case Kind.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                case Kind.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                case Kind.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                // Decimals always claim precision 38 and take the largest scale found in the
                // returned rows, not the column's declared precision and scale as SQL Server sends
                // them.
                case Kind.Decimal: w.Write(new byte[] { 0x6A, 17, 38, scales[i] }); break;
                case Kind.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                // Every other type, varchar included, goes out as nvarchar of 8000 bytes, where
                // SQL Server would send the declared type and length.
                default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
            }
            BVarChar(w, reader.GetName(i));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < n; i++) WriteValue(w, kinds[i], scales[i], row[i]);
        }
    }

    static void WriteValue(BinaryWriter w, Kind kind, int scale, object value)
    {
        if (value is DBNull)
        {
            if (kind == Kind.NVarChar) w.Write((ushort)0xFFFF);
            else w.Write((byte)0);
            return;
        }
        switch (kind)
        {
            case Kind.Int: w.Write((byte)4); w.Write(Convert.ToInt32(value)); break;
            case Kind.BigInt: w.Write((byte)8); w.Write((long)value); break;
            case Kind.Bit: w.Write((byte)1); w.Write((byte)((bool)value ? 1 : 0)); break;
            case Kind.Float: w.Write((byte)8); w.Write(Convert.ToDouble(value)); break;
            case Kind.Decimal:
                decimal d = (decimal)value;
                int[] bits = decimal.GetBits(d);
                BigInteger units = ((new BigInteger((uint)bits[2]) << 64) | ((ulong)(uint)bits[1] << 32 | (uint)bits[0]))
                    * BigInteger.Pow(10, scale - d.Scale);
                byte[] bytes = new byte[16];
                units.ToByteArray(true).CopyTo(bytes, 0);
                w.Write((byte)17);
                w.Write((byte)(d < 0 ? 0 : 1));
                w.Write(bytes);
                break;
            case Kind.DateTime:
                DateTime dt = (DateTime)value;
                w.Write((byte)8);
                w.Write((dt.Date - TdsEpoch).Days);
                w.Write((uint)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                break;
            default:
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                w.Write((ushort)text.Length);
                w.Write(text);
                break;
        }
    }

    // Begin, commit and rollback requests, run on PostgreSQL and answered with their ENVCHANGE.
    void TransactionRequest(byte[] m)
    {
        ushort request = BitConverter.ToUInt16(m, BitConverter.ToInt32(m, 0));
        // Only begin, commit and rollback are served; savepoints and other transaction-manager
        // requests give an error, and the isolation level and name in a begin request are not
        // read.
        string sql = request == 5 ? "begin" : request == 7 ? "commit" : request == 8 ? "rollback" : null;
        if (sql == null)
        {
            Send(ErrorReply(50000, 16, "Transaction request " + request + " is not supported."));
            return;
        }
        try
        {
            new NpgsqlCommand(sql, pg).ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Send(ErrorReply(50000, 16, e.Message));
            return;
        }
        MemoryStream reply = new MemoryStream();
        BinaryWriter w = new BinaryWriter(reply);
        Token(w, 0xE3, b =>
        {
            if (request == 5)
            {
                b.Write((byte)8);
                b.Write((byte)8);
                b.Write(++transactionId);
                b.Write((byte)0);
            }
            else
            {
                b.Write((byte)(request == 7 ? 9 : 10));
                b.Write((byte)0);
                b.Write((byte)8);
                b.Write(transactionId);
            }
        });
        Done(w, 0, 0, 0);
        Send(reply);
    }

    static MemoryStream ErrorReply(int number, byte severity, string message)
    {
        MemoryStream reply = new MemoryStream();
        BinaryWriter w = new BinaryWriter(reply);
        Token(w, 0xAA, b =>
        {
            b.Write(number);
            b.Write((byte)1);
            b.Write(severity);
            b.Write((ushort)message.Length);
            b.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(b, "DralaRen");
            BVarChar(b, "");
            b.Write(1);
        });
        Done(w, 0x02, 0, 0);
        return reply;
    }

    // A token with a 2-byte length before its body.
    static void Token(BinaryWriter w, byte type, Action<BinaryWriter> body)
    {
        MemoryStream data = new MemoryStream();
        body(new BinaryWriter(data));
        w.Write(type);
        w.Write((ushort)data.Length);
        w.Write(data.ToArray());
    }

    static void Done(BinaryWriter w, ushort status, ushort command, long rows)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write(command);
        w.Write(rows);
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }
}

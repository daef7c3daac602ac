// Stands for one SQL Server connection: login, database context, variables, transactions, and the
// execution of T-SQL batches and RPCs on PostgreSQL with the results sent back as TDS tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using static SqlServer.Translator;

namespace SqlServer
{
    public class SqlError : Exception
    {
        public int Number;
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    public class Session
    {
        public static string PgConnectionString = "Host=127.0.0.1;Port=5432;Username=dms;Password=dms";
        static readonly object createLock = new object();
        /// <summary>SQLSERVER_TRACE=1 writes every PostgreSQL statement to stderr.</summary>
        static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSERVER_TRACE") == "1";
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly TdsStream tds;
        NpgsqlConnection conn;
        NpgsqlTransaction tx;
        /// <summary>The session's connection to each database it has used, and, inside a transaction, the
        /// transaction on each: SQL Server's one transaction spans the databases a session switches between.</summary>
        readonly Dictionary<string, NpgsqlConnection> conns = new Dictionary<string, NpgsqlConnection>();
        readonly Dictionary<string, NpgsqlTransaction> txs = new Dictionary<string, NpgsqlTransaction>();
        bool inTx;
        long txId;
        string db, loginDb, dbName, loginDbName;
        TdsWriter w;
        string lastSql;
        long lastRows;
        bool inProc;
        readonly Ctx ctx = new Ctx();
        readonly Dictionary<string, (object val, NpgsqlDbType type)> vars = new Dictionary<string, (object, NpgsqlDbType)>();
        /// <summary>Original spelling of every identifier seen, to give result columns SQL Server's case.</summary>
        static readonly Dictionary<string, string> spellings = new Dictionary<string, string>();

        readonly HashSet<string> tableVars = new HashSet<string>();

        readonly NetworkStream stream;

        public Session(NetworkStream s)
        {
            stream = s;
            tds = new TdsStream(s);
            ctx.Var = v => tableVars.Contains(v) ? Quote("tv_" + v.Substring(1)) : v;
            ctx.Database = () => dbName;
        }

        /// <summary>Serves the connection: PRELOGIN, then either plain TDS or MARS sessions (SMP).</summary>
        public void Run()
        {
            try
            {
                int type = tds.ReadMessage(out var p, out _);
                if (type != 0x12) return;
                bool mars = MarsRequested(p);
                w = new TdsWriter();
                PreLogin(mars);
                tds.WriteMessage(4, w.Ms.ToArray());
                if (!mars) { Serve(tds); return; }
                // With MARS the login still travels plain; the client starts SMP once it is logged in.
                if (!Serve(tds, 1)) return;
                mux = new Smux(stream) { PacketSize = tds.PacketSize };
                mux.Run(ch => Serve(ch));
            }
            catch (IOException) { }
            finally { foreach (var c in conns.Values) c.Dispose(); }
        }

        Smux mux;

        static bool MarsRequested(byte[] p)
        {
            for (int i = 0; i + 5 <= p.Length && p[i] != 0xFF; i += 5)
                if (p[i] == 4) return p[(p[i + 1] << 8) | p[i + 2]] == 1;
            return false;
        }

        /// <summary>Answers one session's requests; MARS sessions share this connection's state one request at a time.</summary>
        bool Serve(ITdsChannel ch, int count = int.MaxValue)
        {
            for (int n = 0; n < count; n++)
            {
                int type = ch.ReadMessage(out var p, out int reset);
                if (type < 0) return false;
                byte[] reply;
                lock (this)
                {
                    // A pooled connection handed out again: back to the login database; a full reset also ends
                    // the transaction, while a reset within a transaction scope (0x10) keeps it.
                    if ((reset & 0x08) != 0) RollbackAll();
                    if (db != null && conn == null) conn = conns[db] = Open(db);
                    if (reset != 0 && db != loginDb) Use(loginDbName);
                    w = new TdsWriter();
                    switch (type)
                    {
                        case 0x10: Login(p); break;
                        case 0x01: Batch(p); break;
                        case 0x03: Rpc(p); break;
                        case 0x0E: TxRequest(p); break;
                        // An attention gets an immediate DONE with the attention flag (0x20).
                        // Requests on a channel run to the end before its next message is read, so
                        // nothing is cancelled here; SQL Server stops the running request.
                        case 0x06: w.Done(0xFD, 0x20, 0); break;
                        // Any other request type, bulk load (0x07) among them, gets an error and
                        // does no work. SQL Server accepts bulk load packets and stores their
                        // rows.
                        default: w.Error(0, 20, "Unsupported TDS packet type " + type); w.Done(0xFD, 2, 0); break;
                    }
                    reply = w.Ms.ToArray();
                    if (!inTx) { foreach (var c in conns.Values) c.Dispose(); conns.Clear(); conn = null; }
                }
                ch.WriteMessage(4, reply);
            }
            return true;
        }

        void PreLogin(bool mars)
        {
            // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, terminator.
            var opts = new (int tok, byte[] data)[] { (0, new byte[] { 11, 0, 0x08, 0x34, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { (byte)(mars ? 1 : 0) }) };
            int off = opts.Length * 5 + 1;
            foreach (var o in opts) { w.U8(o.tok); w.U8(off >> 8); w.U8(off); w.U8(o.data.Length >> 8); w.U8(o.data.Length); off += o.data.Length; }
            w.U8(0xFF);
            foreach (var o in opts) w.Bytes(o.data);
        }

        void Login(byte[] p)
        {
            // The user name and password are never checked; a login fails only when its database
            // cannot be opened. SQL Server rejects bad credentials with error 18456.
            var l = TdsParser.Login7(p);
            string name = string.IsNullOrEmpty(l["database"]) ? "master" : l["database"];
            try { Use(name); }
            catch (Exception e) when (e is SqlError || e is NpgsqlException)
            {
                Console.Error.WriteLine(e.Message);
                w.Error(4060, 11, "Cannot open database \"" + name + "\" requested by the login. The login failed.");
                w.Error(18456, 14, "Login failed for user '" + l["user"] + "'.");
                w.Done(0xFD, 2, 0);
                return;
            }
            loginDb = db;
            loginDbName = dbName;
            w.EnvChange(1, name, "master");
            w.EnvChangeBytes(7, Collation, new byte[0]);
            w.EnvChange(2, "us_english", "");
            int size = Math.Max(512, Math.Min(32767, int.Parse(l["packetsize"])));
            w.EnvChange(4, size.ToString(), tds.PacketSize.ToString());
            w.Token(0xAD, x => { x.U8(1); x.Bytes(new byte[] { 0x74, 0, 0, 4 }); x.BVarchar("Microsoft SQL Server"); x.Bytes(new byte[] { 11, 0, 0x08, 0x34 }); });
            w.Done(0xFD, 0, 0);
            tds.PacketSize = size;
        }

        // ---- databases ----

        NpgsqlConnection Open(string database)
        {
            // A session holds its PostgreSQL connections only while a request or a transaction runs; idle ones
            // leave the pool after a few seconds, so the many databases of a run do not use up PostgreSQL's connections.
            var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(PgConnectionString) { Database = database, SearchPath = "dbo,public", ConnectionIdleLifetime = 10, ConnectionPruningInterval = 2 }.ConnectionString);
            c.Open();
            return c;
        }

        /// <summary>Switches the session to a database; master is made on first use.</summary>
        void Use(string name)
        {
            string pg = name.ToLowerInvariant();
            if (pg == db) return;
            if (!DatabaseExists(pg))
            {
                if (pg != "master") throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
                CreateDatabase(pg);
            }
            if (!conns.TryGetValue(pg, out var c))
            {
                c = conns[pg] = Open(pg);
                Prepare(c);
            }
            conn = c;
            db = pg;
            if (inTx && !txs.TryGetValue(pg, out tx)) tx = txs[pg] = conn.BeginTransaction();
            if (!inTx) { tx = null; CloseOthers(); }
            dbName = name;
            LearnDatabase();
        }

        static string setup, setupHash;

        static readonly HashSet<string> prepared = new HashSet<string>();

        /// <summary>Runs Setup.sql in a database that lacks this version of it.</summary>
        static void Prepare(NpgsqlConnection c)
        {
            lock (prepared) if (prepared.Contains(c.Database)) return;
            if (setup == null)
            {
                using (var r = new StreamReader(typeof(Session).Assembly.GetManifestResourceStream("Setup.sql")))
                    setup = r.ReadToEnd();
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    setupHash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(setup)));
            }
            if (new NpgsqlCommand("SELECT obj_description(oid, 'pg_namespace') FROM pg_namespace WHERE nspname = 'sys'", c).ExecuteScalar() as string == setupHash) return;
            lock (createLock)
            {
                using (var t = c.BeginTransaction())
                {
                    new NpgsqlCommand(setup + "\nCOMMENT ON SCHEMA sys IS '" + setupHash + "';", c, t).ExecuteNonQuery();
                    t.Commit();
                }
            }
            lock (prepared) prepared.Add(c.Database);
        }

        static bool DatabaseExists(string pg)
        {
            using (var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(PgConnectionString) { Database = "postgres" }.ConnectionString))
            {
                c.Open();
                using (var cmd = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @n", c))
                {
                    cmd.Parameters.AddWithValue("n", pg);
                    return cmd.ExecuteScalar() != null;
                }
            }
        }

        static void CreateDatabase(string pg)
        {
            lock (createLock)
            {
                if (DatabaseExists(pg)) throw new SqlError(1801, "Database '" + pg + "' already exists. Choose a different database name.");
                using (var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(PgConnectionString) { Database = "postgres" }.ConnectionString))
                {
                    c.Open();
                    new NpgsqlCommand("CREATE DATABASE " + Quote(pg), c).ExecuteNonQuery();
                }
                try
                {
                    using (var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(PgConnectionString) { Database = pg, Pooling = false }.ConnectionString))
                    {
                        c.Open();
                        Prepare(c);
                    }
                }
                catch (Exception)
                {
                    using (var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(PgConnectionString) { Database = "postgres" }.ConnectionString))
                    {
                        c.Open();
                        new NpgsqlCommand("DROP DATABASE " + Quote(pg) + " WITH (FORCE)", c).ExecuteNonQuery();
                    }
                    throw;
                }
            }
        }

        void DropDatabase(string name)
        {
            string pg = name.ToLowerInvariant();
            // Only the session's own current database is refused with 3702. WITH (FORCE) ends
            // other sessions' connections to it, whereas SQL Server refuses the drop while any
            // session uses the database.
            if (pg == db) throw new SqlError(3702, "Cannot drop database \"" + name + "\" because it is currently in use.");
            if (conns.TryGetValue(pg, out var mine)) { txs.Remove(pg); mine.Dispose(); conns.Remove(pg); }
            lock (prepared) prepared.Remove(pg);
            lock (learned) learned.Remove(pg);
            NpgsqlConnection.ClearAllPools();
            using (var c = Open("postgres"))
                new NpgsqlCommand("DROP DATABASE " + Quote(pg) + " WITH (FORCE)", c).ExecuteNonQuery();
        }

        // ---- transactions ----

        void RollbackAll()
        {
            foreach (var t in txs.Values) { try { t.Rollback(); } catch (Exception) { } }
            txs.Clear();
            tx = null;
            inTx = false;
        }

        /// <summary>Outside a transaction only the current database's connection stays open.</summary>
        void CloseOthers()
        {
            foreach (var k in conns.Keys.Where(k => k != db).ToList()) { conns[k].Dispose(); conns.Remove(k); }
        }

        void Begin()
        {
            // A nested BEGIN TRANSACTION does nothing, and the first COMMIT or ROLLBACK ends the
            // whole transaction. There is no @@TRANCOUNT nesting as in SQL Server, where only the
            // outermost COMMIT commits.
            if (inTx) return;
            inTx = true;
            tx = txs[db] = conn.BeginTransaction();
        }

        /// <summary>Commits (or rolls back) the transaction on every database it touched.</summary>
        void End(bool commit)
        {
            try
            {
                foreach (var t in txs.Values) if (commit) t.Commit(); else t.Rollback();
            }
            finally
            {
                txs.Clear();
                tx = null;
                inTx = false;
                CloseOthers();
            }
        }

        void TxRequest(byte[] p)
        {
            var r = new TdsParser(p);
            r.AllHeaders();
            int kind = r.U16();
            var id = BitConverter.GetBytes(txId);
            if (kind == 5)
            {
                Begin();
                txId = DateTime.UtcNow.Ticks;
                w.EnvChangeBytes(8, BitConverter.GetBytes(txId), new byte[0]);
            }
            else if (kind == 7 || kind == 8)
            {
                try
                {
                    End(kind == 7);
                }
                catch (PostgresException e) { Error(e); w.Done(0xFD, 2, 0); return; }
                w.EnvChangeBytes(kind == 7 ? 10 : 9, new byte[0], id);
            }
            else if (kind == 9) { }
            else { w.Error(8509, 16, "Distributed transactions are not supported."); w.Done(0xFD, 2, 0); return; }
            w.Done(0xFD, 0, 0);
        }

        // ---- batches and RPCs ----

        void Batch(byte[] p)
        {
            var r = new TdsParser(p);
            r.AllHeaders();
            string sql = r.Ucs2((p.Length - r.Pos) / 2);
            vars.Clear();
            tableVars.Clear();
            inProc = false;
            RunText(sql);
            w.Done(0xFD, 0, 0);
        }

        void Rpc(byte[] p)
        {
            var r = new TdsParser(p);
            r.AllHeaders();
            var pars = new List<TdsValue>();
            string proc = r.Rpc(pars);
            vars.Clear();
            tableVars.Clear();
            inProc = true;
            string sql;
            if (proc == "sp_executesql")
            {
                sql = (string)pars[0].Value;
                // An untyped NULL (SqlClient sends it as nvarchar) takes its type from where it is used.
                foreach (var v in pars.Skip(2)) vars[v.Name.ToLowerInvariant()] = (v.Value, v.Value == null && PgType(v) == NpgsqlDbType.Text ? NpgsqlDbType.Unknown : PgType(v));
            }
            else
            {
                foreach (var v in pars) vars[v.Name.ToLowerInvariant()] = (v.Value, PgType(v));
                sql = "EXEC " + proc + " " + string.Join(", ", pars.Select(v => v.Name + " = " + v.Name));
            }
            bool ok = RunText(sql);
            if (ok)
            {
                int ord = 0;
                foreach (var v in pars)
                {
                    ord++;
                    if (!v.Output || !vars.TryGetValue(v.Name.ToLowerInvariant(), out var val)) continue;
                    var col = Column(v.Name, val.val?.GetType() ?? typeof(string), null, new[] { val.val });
                    w.U8(0xAC); w.U16(ord - 1); w.BVarchar(v.Name); w.U8(1);
                    WriteTypeInfo(col);
                    WriteValue(col, val.val);
                }
            }
            w.U8(0x79); w.I32(0);
            w.Done(0xFE, ok ? 0 : 2, 0);
        }

        static NpgsqlDbType PgType(TdsValue v)
        {
            switch (v.Type)
            {
                case 0x26: return v.MaxLength == 8 ? NpgsqlDbType.Bigint : v.MaxLength == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint;
                case 0x7F: return NpgsqlDbType.Bigint;
                case 0x38: return NpgsqlDbType.Integer;
                case 0x30: case 0x34: return NpgsqlDbType.Smallint;
                case 0x68: case 0x32: return NpgsqlDbType.Boolean;
                case 0x6D: return v.MaxLength == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double;
                case 0x3E: return NpgsqlDbType.Double;
                case 0x3B: return NpgsqlDbType.Real;
                case 0x6A: case 0x6C: case 0x6E: return NpgsqlDbType.Numeric;
                case 0x24: return NpgsqlDbType.Uuid;
                case 0x6F: case 0x2A: return NpgsqlDbType.Timestamp;
                case 0x2B: return NpgsqlDbType.TimestampTz;
                case 0x28: return NpgsqlDbType.Date;
                case 0x29: return NpgsqlDbType.Time;
                case 0xA5: case 0xAD: case 0x22: return NpgsqlDbType.Bytea;
            }
            return NpgsqlDbType.Text;
        }

        static NpgsqlDbType PgType(string sqlType)
        {
            switch (sqlType)
            {
                case "bigint": return NpgsqlDbType.Bigint;
                case "int": return NpgsqlDbType.Integer;
                case "smallint": case "tinyint": return NpgsqlDbType.Smallint;
                case "bit": return NpgsqlDbType.Boolean;
                case "float": return NpgsqlDbType.Double;
                case "real": return NpgsqlDbType.Real;
                case "decimal": case "numeric": case "money": return NpgsqlDbType.Numeric;
                case "uniqueidentifier": return NpgsqlDbType.Uuid;
                case "datetime": case "datetime2": case "smalldatetime": return NpgsqlDbType.Timestamp;
                case "datetimeoffset": return NpgsqlDbType.TimestampTz;
                case "date": return NpgsqlDbType.Date;
                case "varbinary": case "binary": case "image": case "rowversion": case "timestamp": return NpgsqlDbType.Bytea;
            }
            return NpgsqlDbType.Text;
        }

        /// <summary>Runs T-SQL text; false when it stopped at an error (which has been written).</summary>
        bool RunText(string sql)
        {
            try
            {
                foreach (var part in SplitGo(sql))
                    foreach (var s in Parse(Tokenize(part))) Exec(s);
                return true;
            }
            catch (SqlError e) { w.Error(e.Number, 16, e.Message); }
            catch (PostgresException e) { Console.Error.WriteLine("-- " + e.SqlState + " " + e.MessageText + "\n" + (lastSql?.Length > 2000 ? lastSql.Substring(0, 2000) + "..." : lastSql)); Error(e); }
            catch (NpgsqlException e) { w.Error(50000, 16, e.Message); }
            catch (NotSupportedException e) { w.Error(102, 15, e.Message); }
            catch (Exception e) when (!(e is IOException)) { Console.Error.WriteLine(e + "\n" + sql); w.Error(50000, 16, "Stand-in failure: " + e.Message); }
            // The first error stops the whole text, and no later statement runs. By default SQL
            // Server ends only the failing statement for many errors, such as a duplicate key, and
            // runs the rest of the batch.
            w.Done(inProc ? 0xFF : 0xFD, 3, 0);
            return false;
        }

        void Exec(Stmt s)
        {
            if (s.Block != null) { foreach (var x in s.Block) Exec(x); return; }
            if (s.Cond != null)
            {
                // WHILE stops after 1,000,000 passes even if its condition still holds; SQL Server
                // sets no such limit.
                if (s.Loop) { int guard = 0; while (Cond(s.Cond) && guard++ < 1000000) Exec(s.Then); }
                else if (Cond(s.Cond)) { if (s.Then != null) Exec(s.Then); }
                else if (s.Else != null) Exec(s.Else);
                return;
            }
            Simple(s.Toks);
        }

        bool Cond(List<Tok> c)
        {
            var v = Scalar("SELECT CASE WHEN " + Expr(c, 0, c.Count, ctx) + " THEN 1 ELSE 0 END", c);
            return Convert.ToInt32(v) == 1;
        }

        object Scalar(string pgSql, List<Tok> toks)
        {
            lastSql = pgSql;
            using (var cmd = Command(pgSql, toks))
            using (var r = cmd.ExecuteReader())
                return r.Read() ? r.GetValue(0) : null;
        }

        NpgsqlCommand Command(string pgSql, List<Tok> toks)
        {
            var cmd = new NpgsqlCommand(pgSql, conn) { CommandTimeout = 0 };
            foreach (var name in toks.Where(k => k.Kind == TK.Var).Select(k => k.Text.ToLowerInvariant()).Distinct())
            {
                if (name.StartsWith("@@") || tableVars.Contains(name) || !vars.TryGetValue(name, out var v)) continue;
                cmd.Parameters.Add(new NpgsqlParameter(name.Substring(1), v.type) { Value = v.val ?? DBNull.Value });
            }
            return cmd;
        }

        void Learn(List<Tok> t)
        {
            lock (spellings)
                foreach (var k in t)
                    if (k.Kind == TK.Ident || k.Kind == TK.Word)
                    {
                        var n = Name(k.Text);
                        if (!spellings.ContainsKey(n) || char.IsUpper(k.Text[0]) && !char.IsUpper(spellings[n][0])) spellings[n] = k.Text;
                    }
        }

        // ---- statements ----

        void Simple(List<Tok> t)
        {
            Learn(t);
            string a = t[0].Text.ToUpperInvariant(), b = t.Count > 1 ? t[1].Text.ToUpperInvariant() : "";
            int i;
            switch (a)
            {
                case "USE": { var old = dbName; Use(t[1].Text); w.EnvChange(1, t[1].Text, old); return; }
                // PRINT and RAISERROR send nothing here, and GRANT and DBCC have no effect. SQL
                // Server returns PRINT text as an informational message and RAISERROR as a message
                // or, at severity 11 or above, as an error.
                case "PRINT": case "GRANT": case "DBCC": case "RAISERROR": return;
                // RETURN ends only this statement, and the batch's next statement still runs. In
                // SQL Server it leaves the batch at once; inside procedures Pl turns it into a
                // real RETURN.
                case "RETURN": return;
                case "BEGIN": Begin(); return;
                // COMMIT or ROLLBACK with no open transaction succeeds silently. SQL Server
                // answers them with errors 3902 and 3903.
                case "COMMIT": End(true); return;
                case "ROLLBACK": End(false); return;
                case "SET":
                    if (t[1].Kind == TK.Var)
                    {
                        var name = t[1].Text.ToLowerInvariant();
                        var cur = vars.TryGetValue(name, out var cv) ? cv : (null, NpgsqlDbType.Text);
                        string e = Expr(t, 3, t.Count, ctx);
                        if (t[2].Text.Length == 2) e = name + " " + t[2].Text[0] + " (" + e + ")";
                        vars[name] = (Scalar("SELECT " + e, t), cur.Item2);
                    }
                    else if (b == "IDENTITY_INSERT" && t[t.Count - 1].Is("OFF"))
                    {
                        // IDENTITY_INSERT ON is ignored, and explicit identity values are taken at
                        // any time because identity columns are GENERATED BY DEFAULT; SQL Server
                        // refuses them with error 544 unless it is ON. OFF only moves the sequence
                        // past the largest stored value.
                        i = 2;
                        var table = ReadName(t, ref i, out var schema);
                        Run("", t, internalOnly: true, identityFix: (schema, table));
                    }
                    // SET NOCOUNT and other SET options outside procedures are accepted and
                    // ignored, so row counts still go out after SET NOCOUNT ON in a batch, where
                    // SQL Server stops sending them.
                    return;
                case "DECLARE": Declare(t); return;
                case "EXEC": case "EXECUTE": Execute(t); return;
                case "CREATE":
                    // Only the database name is read; any options after it are not applied, unlike
                    // in SQL Server.
                    if (b == "DATABASE") { CreateDatabase(t[2].Text.ToLowerInvariant()); Done(0); return; }
                    if (b == "FULLTEXT") { FullText(t); return; }
                    if (b == "TABLE") { CreateTable(t); return; }
                    if (b == "FUNCTION" || b == "PROCEDURE" || b == "PROC") { Run(Function(t), t, true); return; }
                    if (b == "INDEX" || b == "UNIQUE" || b == "NONCLUSTERED" || b == "CLUSTERED") { CreateIndex(t); return; }
                    break;
                case "DROP":
                    if (b == "DATABASE") { DropDatabase(t[2].Text); Done(0); return; }
                    if (b == "FULLTEXT") { FullText(t); return; }
                    if (b == "INDEX") { DropIndex(t); return; }
                    if (b == "PROCEDURE" || b == "PROC") t[1] = new Tok(TK.Word, "FUNCTION");
                    break;
                case "ALTER":
                    if (b == "TABLE") { AlterTable(t); return; }
                    // ALTER DATABASE and ALTER FULLTEXT are accepted and change nothing here,
                    // unlike in SQL Server.
                    if (b == "FULLTEXT" || b == "DATABASE") return;
                    break;
                case "INSERT": Insert(t); return;
                case "DELETE":
                    if (!b.Equals("FROM")) t.Insert(1, new Tok(TK.Word, "FROM"));
                    break;
                case "UPDATE":
                    i = 1;
                    var target = ReadName(t, ref i, out var ts);
                    if (t[i].Is("SET") && t[i + 1].Kind == TK.Var && t[i + 2].Is("=") && Find(t, "FROM") < 0)
                    {
                        // EF's "UPDATE t SET @p = 0 WHERE key AND rowversion" only counts the row, leaving it (and its rowversion) as it is.
                        int where = Find(t, "WHERE");
                        Run("SELECT 1 FROM " + Quote(ts) + "." + Quote(target) + (where < 0 ? "" : " " + Expr(t, where, t.Count, ctx)), t, true);
                        ctx.RowCount = lastRows;
                        Done(lastRows, t);
                        return;
                    }
                    t = UpdateFrom(t);
                    break;
                case "SELECT":
                    i = 1;
                    if (t[i].Is("DISTINCT")) i++;
                    if (t.Count > i + 1 && t[i].Kind == TK.Var && t[i + 1].Text == "=") { SelectAssign(t); return; }
                    t = SelectAliases(t, i);
                    break;
            }
            Run(Expr(t, 0, t.Count, ctx), t);
        }

        /// <summary>Runs PostgreSQL text and sends its result (rows, or a count), recording @@ROWCOUNT.</summary>
        void Run(string pgSql, List<Tok> toks, bool internalOnly = false, (string schema, string table)? identityFix = null, string identityColumn = null)
        {
            if (identityFix != null)
            {
                var col = IdentityColumn(identityFix.Value.schema, identityFix.Value.table);
                if (col == null) return;
                string q = Quote(identityFix.Value.schema) + "." + Quote(identityFix.Value.table);
                // As SQL Server, the identity moves on only when an explicit value went past it.
                pgSql = "SELECT setval(s, m) FROM (SELECT pg_get_serial_sequence(" + Lit(q) + ", " + Lit(col) + ") s, (SELECT max(" + Quote(col) + ") FROM " + q + ") m) x"
                    + " WHERE m >= coalesce(pg_sequence_last_value(s::regclass), 1)";
            }
            lastSql = pgSql;
            if (Trace) Console.Error.WriteLine(db + "> " + (pgSql.Length > 300 ? pgSql.Substring(0, 300) + "..." : pgSql));
            string save = null;
            if (tx != null) { save = "s" + Guid.NewGuid().ToString("N"); tx.Save(save); }
            try
            {
                using (var cmd = Command(pgSql, toks))
                using (var r = cmd.ExecuteReader())
                {
                    if (r.FieldCount == 0) { ctx.RowCount = Math.Max(0, r.RecordsAffected); if (!internalOnly) Done(ctx.RowCount, toks); }
                    else if (identityColumn != null)
                    {
                        long n = 0;
                        while (r.Read()) { ctx.Identity = r.GetValue(0); n++; }
                        ctx.RowCount = n;
                        Done(n, toks);
                    }
                    else if (internalOnly) { lastRows = 0; while (r.Read()) lastRows++; }
                    else SendRows(r, toks);
                }
                if (save != null) tx.Release(save);
            }
            catch (PostgresException) when (save != null)
            {
                try { tx.Rollback(save); } catch (Exception) { }
                throw;
            }
            if (pgSql.StartsWith("CREATE", StringComparison.OrdinalIgnoreCase) || pgSql.StartsWith("ALTER", StringComparison.OrdinalIgnoreCase) || pgSql.StartsWith("DROP", StringComparison.OrdinalIgnoreCase))
                lock (identities) identities.Clear();
        }

        void Done(long count, List<Tok> toks = null)
        {
            string k = toks == null ? "" : toks[0].Text.ToUpperInvariant();
            int cur = k == "INSERT" ? 0xC3 : k == "UPDATE" ? 0xC5 : k == "DELETE" ? 0xC4 : k == "SELECT" ? 0xC1 : 0;
            int status = cur == 0 ? 1 : 0x11;
            w.U8(inProc ? 0xFF : 0xFD); w.U16(status); w.U16(cur); w.I64(count);
        }

        static readonly Dictionary<string, string> identities = new Dictionary<string, string>();

        string IdentityColumn(string schema, string table)
        {
            string key = db + "|" + Name(schema) + "." + Name(table);
            lock (identities) if (identities.TryGetValue(key, out var c)) return c;
            string col;
            using (var cmd = new NpgsqlCommand("SELECT a.attname FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = @s AND c.relname = @t AND a.attidentity <> ''", conn))
            {
                cmd.Parameters.AddWithValue("s", Name(schema));
                cmd.Parameters.AddWithValue("t", Name(table));
                col = cmd.ExecuteScalar() as string;
            }
            lock (identities) identities[key] = col;
            return col;
        }

        void Declare(List<Tok> t)
        {
            foreach (var a in Args(t, 1, t.Count))
            {
                int i = a.Item1;
                var name = t[i++].Text.ToLowerInvariant();
                if (t[i].Is("AS")) i++;
                if (t[i].Is("TABLE"))
                {
                    var cols = Args(t, i + 2, Close(t, i + 1)).Select(c => { int j = c.Item1 + 1; return Quote(t[c.Item1].Text) + " " + Type(t, ref j, out _); });
                    tableVars.Add(name);
                    Run("CREATE TEMP TABLE IF NOT EXISTS " + Quote("tv_" + name.Substring(1)) + " (" + string.Join(", ", cols) + "); TRUNCATE " + Quote("tv_" + name.Substring(1)), t, true);
                    continue;
                }
                Type(t, ref i, out var sqlType);
                object val = null;
                if (i < a.Item2 && t[i].Is("=")) val = Scalar("SELECT " + Expr(t, i + 1, a.Item2, ctx), t);
                vars[name] = (val, PgType(sqlType));
            }
        }

        void SelectAssign(List<Tok> t)
        {
            int end = t.Count;
            foreach (var kw in new[] { "FROM", "WHERE", "ORDER", "GROUP" }) { int f = Find(t, kw); if (f > 0 && f < end) end = f; }
            var targets = new List<string>();
            var exprs = new List<string>();
            foreach (var a in Args(t, 1, end))
            {
                targets.Add(t[a.Item1].Text.ToLowerInvariant());
                exprs.Add(Expr(t, a.Item1 + 2, a.Item2, ctx));
            }
            using (var cmd = Command("SELECT " + string.Join(", ", exprs) + " " + Expr(t, end, t.Count, ctx), t))
            using (var r = cmd.ExecuteReader())
            {
                long n = 0;
                while (r.Read())
                {
                    n++;
                    for (int k = 0; k < targets.Count; k++)
                    {
                        var type = vars.TryGetValue(targets[k], out var cur) ? cur.type : NpgsqlDbType.Text;
                        vars[targets[k]] = (r.IsDBNull(k) ? null : r.GetValue(k), type);
                    }
                }
                ctx.RowCount = n;
            }
        }

        void Execute(List<Tok> t)
        {
            if (t[1].Is("("))
            {
                var text = Scalar("SELECT " + Expr(t, 2, Close(t, 1), ctx), t) as string;
                foreach (var s in Parse(Tokenize(text))) Exec(s);
                return;
            }
            int i = 1;
            if (t[i].Kind == TK.Var && t[i + 1].Is("=")) i += 2;
            var proc = ReadName(t, ref i, out var schema).ToLowerInvariant();
            var args = Args(t, i, t.Count).Select(a => a.Item1 + 1 < a.Item2 && t[a.Item1 + 1].Is("=") ? Tuple.Create(a.Item1 + 2, a.Item2) : a).ToList();
            if (proc == "sp_executesql")
            {
                var text = (string)Scalar("SELECT CAST(" + Expr(t, args[0].Item1, args[0].Item2, ctx) + " AS text)", t);
                foreach (var s in Parse(Tokenize(text))) Exec(s);
                return;
            }
            if (proc == "sp_rename") { Rename(args.Select(a => (string)Scalar("SELECT CAST(" + Expr(t, a.Item1, a.Item2, ctx) + " AS text)", t)).ToList()); return; }
            var call = Quote(schema) + "." + Quote(proc) + "(" + string.Join(", ", args.Select(a => Expr(t, a.Item1, a.Item2, ctx))) + ")";
            if (Scalar("SELECT 1 FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE n.nspname = " + Lit(Name(schema)) + " AND p.proname = " + Lit(Name(proc)) + " AND p.prorettype = 'integer'::regtype AND NOT p.proretset", t) != null)
            {
                // A procedure: its DML row count, or none after SET NOCOUNT ON.
                var rows = Convert.ToInt64(Scalar("SELECT " + call, t));
                // The INSERT, UPDATE and DELETE rows of the whole procedure come back as one
                // summed DONE count. SQL Server sends a count for each statement inside it.
                if (rows >= 0) Done(rows, new List<Tok> { new Tok(TK.Word, "DELETE") });
                return;
            }
            Run("SELECT * FROM " + call, t);
        }

        static List<string> Parts(string name)
        {
            var r = new List<string>();
            foreach (var k in Tokenize(name)) if (k.Kind == TK.Ident || k.Kind == TK.Word) r.Add(k.Text);
            return r;
        }

        void Rename(List<string> a)
        {
            var parts = Parts(a[0]);
            string kind = a.Count > 2 ? a[2].ToUpperInvariant() : "OBJECT", sql;
            if (kind == "COLUMN")
            {
                string schema = parts.Count > 2 ? parts[parts.Count - 3] : "dbo";
                sql = "ALTER TABLE " + Quote(schema) + "." + Quote(parts[parts.Count - 2]) + " RENAME COLUMN " + Quote(parts[parts.Count - 1]) + " TO " + Quote(a[1]);
            }
            else if (kind == "INDEX")
            {
                string schema = parts.Count > 2 ? parts[parts.Count - 3] : "dbo", table = parts[parts.Count - 2];
                sql = "ALTER INDEX " + Quote(schema) + "." + IndexName(table, parts[parts.Count - 1]) + " RENAME TO " + IndexName(table, a[1]) + "; COMMENT ON INDEX " + Quote(schema) + "." + IndexName(table, a[1]) + " IS " + Lit(a[1]);
            }
            else
            {
                string schema = parts.Count > 1 ? parts[parts.Count - 2] : "dbo", old = parts[parts.Count - 1];
                var owner = Scalar("SELECT conrelid::regclass::text FROM pg_constraint WHERE conname = " + Lit(Name(old)) + " LIMIT 1", new List<Tok>()) as string;
                sql = owner != null
                    ? "ALTER TABLE " + owner + " RENAME CONSTRAINT " + Quote(old) + " TO " + Quote(a[1])
                    : "ALTER TABLE " + Quote(schema) + "." + Quote(old) + " RENAME TO " + Quote(a[1]);
            }
            Run(sql, new List<Tok>(), true);
            if (kind == "COLUMN") Spell("COLUMN " + Quote(parts.Count > 2 ? parts[parts.Count - 3] : "dbo") + "." + Quote(parts[parts.Count - 2]) + "." + Quote(a[1]), a[1]);
            else if (kind != "INDEX" && !sql.Contains("RENAME CONSTRAINT")) Spell("TABLE " + Quote(parts.Count > 1 ? parts[parts.Count - 2] : "dbo") + "." + Quote(a[1]), a[1]);
            lock (spellings) spellings[Name(a[1])] = a[1];
        }

        /// <summary>Keeps a name's SQL Server spelling as the object's comment, for result column names after a restart.</summary>
        void Spell(string target, string name)
        {
            Run("COMMENT ON " + target + " IS " + Lit(name), new List<Tok>(), true);
        }

        static readonly HashSet<string> learned = new HashSet<string>();

        /// <summary>Learns the spellings kept in a database's comments, once per database and process.</summary>
        void LearnDatabase()
        {
            lock (learned) if (!learned.Add(db)) return;
            using (var cmd = new NpgsqlCommand("SELECT d.description FROM pg_description d JOIN pg_class c ON c.oid = d.objoid JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = 'dbo'", conn))
            using (var r = cmd.ExecuteReader())
                lock (spellings)
                    while (r.Read()) { var n = r.GetString(0); if (!spellings.ContainsKey(Name(n))) spellings[Name(n)] = n; }
        }

        void FullText(List<Tok> t)
        {
            // CREATE/DROP FULLTEXT INDEX ON table (column LANGUAGE n, ...) KEY INDEX pk: a GIN index over the columns' words.
            if (!t[2].Is("INDEX")) return;
            int i = 4;
            var table = ReadName(t, ref i, out var schema);
            var q = Quote(schema) + "." + Quote(table);
            if (t[0].Is("DROP")) { Run("DROP INDEX IF EXISTS " + Quote(schema) + "." + IndexName(table, "fulltext"), t, true); return; }
            var cols = Args(t, i + 1, Close(t, i)).Select(a => "coalesce(" + Quote(t[a.Item1].Text) + ", '')");
            Run("CREATE INDEX " + IndexName(table, "fulltext") + " ON " + q + " USING gin (to_tsvector('simple', " + string.Join(" || ' ' || ", cols) + "))", t, true);
        }

        string ColumnDef(List<Tok> t, int from, int to, out string rowversion)
        {
            rowversion = null;
            int i = from + 1;
            var col = t[from].Text;
            var type = Type(t, ref i, out var sqlType);
            if (sqlType == "rowversion" || sqlType == "timestamp") rowversion = col;
            var sb = new StringBuilder(Quote(col) + " " + type + Ci(type));
            while (i < to)
            {
                // IDENTITY(seed, increment) loses its arguments, so the column starts at 1 and
                // steps by 1 as PostgreSQL's identity default does. SQL Server uses the given seed
                // and increment.
                if (t[i].Is("IDENTITY")) { sb.Append(" GENERATED BY DEFAULT AS IDENTITY"); i++; if (i < to && t[i].Is("(")) i = Close(t, i) + 1; continue; }
                // A column's COLLATE clause is dropped, and Ci gives text columns sys.ci, so a
                // column that SQL Server would compare case-sensitively compares without regard to
                // case here.
                if (t[i].Is("COLLATE")) { i += 2; continue; }
                if (t[i].Is("ROWGUIDCOL") || t[i].Is("SPARSE")) { i++; continue; }
                if (t[i].Is("CONSTRAINT") && i + 2 < to && t[i + 2].Is("DEFAULT")) { i += 2; continue; }
                if (t[i].Is("DEFAULT"))
                {
                    int j = i + 1;
                    while (j < to && !t[j].Is("NOT") && !t[j].Is("NULL") && !t[j].Is("CONSTRAINT")) j++;
                    sb.Append(" DEFAULT ").Append(Expr(t, i + 1, j, ctx));
                    i = j;
                    continue;
                }
                if (t[i].Is("CLUSTERED") || t[i].Is("NONCLUSTERED")) { i++; continue; }
                sb.Append(' ').Append(Expr(t, i, i + 1, ctx));
                i++;
            }
            return sb.ToString();
        }

        /// <summary>Text columns compare as SQL Server's default collation does: without regard to case.</summary>
        static string Ci(string type) => type.StartsWith("varchar") || type.StartsWith("char") || type == "text" ? " COLLATE sys.ci" : "";

        static bool IsConstraint(Tok k) => k.Is("CONSTRAINT") || k.Is("PRIMARY") || k.Is("UNIQUE") || k.Is("FOREIGN") || k.Is("CHECK") || k.Is("INDEX");

        string Constraint(List<Tok> t, int from, int to)
            => Expr(new List<Tok>(t.Skip(from).Take(to - from).Where(k => !(k.Is("CLUSTERED") || k.Is("NONCLUSTERED")))), 0, t.Skip(from).Take(to - from).Count(k => !(k.Is("CLUSTERED") || k.Is("NONCLUSTERED"))), ctx);

        void CreateTable(List<Tok> t)
        {
            int i = 2;
            var table = ReadName(t, ref i, out var schema);
            string q = Quote(schema) + "." + Quote(table);
            if (table.StartsWith("#")) q = Quote(table);
            var parts = new List<string>();
            var rvs = new List<string>();
            int close = Close(t, i);
            foreach (var a in Args(t, i + 1, close))
            {
                if (IsConstraint(t[a.Item1])) { parts.Add(Constraint(t, a.Item1, a.Item2)); continue; }
                parts.Add(ColumnDef(t, a.Item1, a.Item2, out var rv));
                if (rv != null) rvs.Add(rv);
            }
            Run("CREATE " + (table.StartsWith("#") ? "TEMP " : "") + "TABLE " + q + " (" + string.Join(", ", parts) + ")", t, true);
            Spell("TABLE " + q, table);
            foreach (var a in Args(t, i + 1, close)) if (!IsConstraint(t[a.Item1])) Spell("COLUMN " + q + "." + Quote(t[a.Item1].Text), t[a.Item1].Text);
            foreach (var rv in rvs) RowVersion(q, rv, t);
        }

        void RowVersion(string table, string col, List<Tok> t)
            => Run("CREATE OR REPLACE TRIGGER " + Quote("rv$" + col) + " BEFORE INSERT OR UPDATE ON " + table + " FOR EACH ROW EXECUTE FUNCTION sys.rowversion(" + Lit(Name(col)) + ")", t, true);

        void AlterTable(List<Tok> t)
        {
            int i = 2;
            var table = ReadName(t, ref i, out var schema);
            string q = Quote(schema) + "." + Quote(table);
            if (t[i].Is("WITH")) i += 2;
            // ALTER TABLE ... CHECK or NOCHECK CONSTRAINT returns without effect, so constraints
            // stay enforced, whereas SQL Server turns their checking on or off.
            if (t[i].Is("NOCHECK") || t[i].Is("CHECK")) { if (t[i + 1].Is("CONSTRAINT")) return; i++; }
            var verb = t[i].Text.ToUpperInvariant();
            var items = Args(t, i + 1, t.Count);
            var acts = new List<string>();
            var rvs = new List<string>();
            var after = new List<string>();
            var spell = new List<string>();
            foreach (var a in items)
            {
                int s = a.Item1;
                if (verb == "ADD")
                {
                    if (t[s].Is("CONSTRAINT") && s + 2 < a.Item2 && t[s + 2].Is("DEFAULT"))
                    {
                        int f = a.Item2 - 2;
                        acts.Add("ALTER COLUMN " + Quote(t[a.Item2 - 1].Text) + " SET DEFAULT " + Expr(t, s + 3, f, ctx));
                    }
                    else if (IsConstraint(t[s])) acts.Add("ADD " + Constraint(t, s, a.Item2));
                    else { acts.Add("ADD COLUMN " + ColumnDef(t, s, a.Item2, out var rv)); if (rv != null) rvs.Add(rv); spell.Add(t[s].Text); }
                }
                else if (verb == "DROP")
                {
                    if (t[s].Is("COLUMN")) s++;
                    if (t[s].Is("CONSTRAINT")) { acts.Add("DROP CONSTRAINT IF EXISTS " + Quote(t[s + 1].Text)); continue; }
                    acts.Add("DROP COLUMN " + Quote(t[s].Text));
                    after.Add("DROP TRIGGER IF EXISTS " + Quote("rv$" + t[s].Text) + " ON " + q);
                }
                else if (verb == "ALTER")
                {
                    int j = s + 2;
                    var col = Quote(t[s + 1].Text);
                    var type = Type(t, ref j, out var sqlType);
                    if (sqlType == "rowversion" || sqlType == "timestamp") { rvs.Add(t[s + 1].Text); continue; }
                    acts.Add("ALTER COLUMN " + col + " TYPE " + type + Ci(type) + " USING " + col + "::" + type);
                    bool notNull = j < a.Item2 && t[j].Is("NOT");
                    acts.Add("ALTER COLUMN " + col + (notNull ? " SET" : " DROP") + " NOT NULL");
                }
                else throw new NotSupportedException("ALTER TABLE " + verb);
            }
            foreach (var x in after) Run(x, t, true);
            if (acts.Count > 0) Run("ALTER TABLE " + q + " " + string.Join(", ", acts), t, true);
            foreach (var c in spell) Spell("COLUMN " + q + "." + Quote(c), c);
            foreach (var rv in rvs) RowVersion(q, rv, t);
        }

        void CreateIndex(List<Tok> t)
        {
            bool unique = Find(t, "UNIQUE") == 1;
            int i = Find(t, "INDEX") + 1;
            var ix = t[i].Text;
            i = Find(t, "ON") + 1;
            var table = ReadName(t, ref i, out var schema);
            int close = Close(t, i);
            var sb = new StringBuilder("CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + IndexName(table, ix) + " ON " + Quote(schema) + "." + Quote(table) + " (" + Expr(t, i + 1, close, ctx) + ")");
            // Index WITH options are skipped, and an ON filegroup clause is passed over token by
            // token, so neither has an effect here; SQL Server applies both.
            i = close + 1;
            while (i < t.Count)
            {
                if (t[i].Is("INCLUDE")) { int c = Close(t, i + 1); sb.Append(" INCLUDE (" + Expr(t, i + 2, c, ctx) + ")"); i = c + 1; }
                else if (t[i].Is("WHERE"))
                {
                    int j = i + 1;
                    while (j < t.Count && !t[j].Is("WITH") && !(t[j].Is("ON") && j + 1 < t.Count && t[j + 1].Kind == TK.Ident && t[j + 1].Text.ToUpperInvariant() == "PRIMARY")) j++;
                    sb.Append(" WHERE " + Expr(t, i + 1, j, ctx));
                    i = j;
                }
                else if (t[i].Is("WITH")) i = Close(t, i + 1) + 1;
                else i++;
            }
            Run(sb.ToString(), t, true);
            Run("COMMENT ON INDEX " + Quote(schema) + "." + IndexName(table, ix) + " IS " + Lit(ix), t, true);
        }

        void DropIndex(List<Tok> t)
        {
            int i = 2, on = Find(t, "ON");
            string ix, table, schema;
            if (on > 0) { ix = t[2].Text; i = on + 1; table = ReadName(t, ref i, out schema); }
            else { var p = new List<string>(); while (i < t.Count) { if (IsIdent(t[i])) p.Add(t[i].Text); i++; } ix = p[p.Count - 1]; table = p[p.Count - 2]; schema = p.Count > 2 ? p[p.Count - 3] : "dbo"; }
            Run("DROP INDEX IF EXISTS " + Quote(schema) + "." + IndexName(table, ix), t, true);
        }

        void Insert(List<Tok> t)
        {
            int i = 1;
            if (t[i].Is("INTO")) i++; else t.Insert(i++, new Tok(TK.Word, "INTO"));
            var table = ReadName(t, ref i, out var schema);
            int output = Find(t, "OUTPUT");
            if (output > 0)
            {
                int end = output + 1;
                while (end < t.Count && !t[end].Is("VALUES") && !t[end].Is("SELECT") && !t[end].Is("DEFAULT") && !t[end].Is("INTO")) end++;
                var cleaned = new List<Tok>();
                for (int k = output + 1; k < end; k++) { if (t[k].Is("INSERTED") && t[k + 1].Is(".")) { k++; continue; } cleaned.Add(t[k]); }
                // OUTPUT ... INTO @table (EF's insert of a store-generated key) fills the table variable instead of answering rows.
                List<Tok> into = null;
                if (end < t.Count && t[end].Is("INTO")) { into = t.Skip(end + 1).Take(1).ToList(); end += 2; }
                var body = t.Take(output).Concat(t.Skip(end)).ToList();
                string returning = Expr(body, 0, body.Count, ctx) + " RETURNING " + Expr(cleaned, 0, cleaned.Count, ctx);
                if (into == null) Run(returning, t);
                else Run("WITH \"inserted_rows\" AS (" + returning + ") INSERT INTO " + Expr(into, 0, 1, ctx) + " SELECT * FROM \"inserted_rows\"", t);
                return;
            }
            var id = table.StartsWith("#") ? null : IdentityColumn(schema, table);
            var sql = Expr(t, 0, t.Count, ctx);
            if (id == null) Run(sql, t);
            else Run(sql + " RETURNING " + Quote(id), t, identityColumn: id);
        }

        /// <summary>SELECT [name] = expr becomes SELECT expr AS [name].</summary>
        static List<Tok> SelectAliases(List<Tok> t, int start)
        {
            if (t[start].Is("TOP")) start += t[start + 1].Is("(") ? Close(t, start + 1) - start + 1 : 2;
            int end = t.Count;
            foreach (var kw in new[] { "FROM", "WHERE", "ORDER", "GROUP", "UNION", "INTO" }) { int f = Find(t, kw); if (f > 0 && f < end) end = f; }
            var items = Args(t, start, end);
            if (!items.Any(a => a.Item2 - a.Item1 > 2 && IsIdent(t[a.Item1]) && t[a.Item1 + 1].Is("="))) return t;
            var r = t.Take(start).ToList();
            foreach (var a in items)
            {
                if (r.Count > start) r.Add(new Tok(TK.Op, ","));
                if (a.Item2 - a.Item1 > 2 && IsIdent(t[a.Item1]) && t[a.Item1 + 1].Is("="))
                {
                    r.AddRange(t.Skip(a.Item1 + 2).Take(a.Item2 - a.Item1 - 2));
                    r.Add(new Tok(TK.Word, "AS"));
                    r.Add(t[a.Item1].Kind == TK.Ident ? t[a.Item1] : new Tok(TK.Ident, t[a.Item1].Text));
                }
                else r.AddRange(t.Skip(a.Item1).Take(a.Item2 - a.Item1));
            }
            r.AddRange(t.Skip(end));
            return r;
        }

        /// <summary>UPDATE x SET x.c = y.v FROM x JOIN y ON cond WHERE w becomes UPDATE x SET c = y.v FROM y WHERE cond AND (w).</summary>
        static List<Tok> UpdateFrom(List<Tok> t)
        {
            int from = Find(t, "FROM");
            int set = Find(t, "SET");
            if (from < 0 || set < 0) return t;
            string target = t[1].Text;
            var r = new List<Tok>();
            int where = Find(t, "WHERE", from);
            int fromEnd = where < 0 ? t.Count : where;
            // The FROM clause's first source is the target itself (by name or alias).
            int i = from + 1;
            var firstName = ReadName(t, ref i, out _);
            string alias = null;
            if (i < fromEnd && t[i].Is("AS")) i++;
            if (i < fromEnd && IsIdent(t[i]) && !t[i].Is("JOIN") && !t[i].Is("INNER")) alias = t[i++].Text;
            bool same = string.Equals(firstName, target, StringComparison.OrdinalIgnoreCase) || string.Equals(alias, target, StringComparison.OrdinalIgnoreCase);
            if (!same) return t;
            if (i < fromEnd && t[i].Is("INNER")) i++;
            if (i >= fromEnd || !t[i].Is("JOIN")) return t;
            int on = Find(t, "ON", i);
            r.Add(t[0]);
            r.AddRange(t.Skip(from + 1).Take((t[i].Is("JOIN") && t[i - 1].Is("INNER") ? i - 1 : i) - from - 1));
            r.Add(t[set]);
            for (int k = set + 1; k < from; k++)
            {
                if (k + 1 < from && t[k + 1].Is(".") && string.Equals(t[k].Text, alias ?? target, StringComparison.OrdinalIgnoreCase) && (r.Last().Is("SET") || r.Last().Is(","))) { k++; continue; }
                if (k + 1 < from && t[k + 1].Is(".") && string.Equals(t[k].Text, target, StringComparison.OrdinalIgnoreCase) && (r.Last().Is("SET") || r.Last().Is(","))) { k++; continue; }
                r.Add(t[k]);
            }
            r.Add(new Tok(TK.Word, "FROM"));
            int onEnd = on + 1, depth = 0;
            while (onEnd < fromEnd && !(depth == 0 && (t[onEnd].Is("JOIN") || t[onEnd].Is("INNER") || t[onEnd].Is("LEFT")))) { if (t[onEnd].Is("(")) depth++; if (t[onEnd].Is(")")) depth--; onEnd++; }
            r.AddRange(t.Skip(i + 1).Take(on - i - 1));
            r.AddRange(t.Skip(onEnd).Take(fromEnd - onEnd));
            r.Add(new Tok(TK.Word, "WHERE"));
            r.Add(new Tok(TK.Op, "("));
            r.AddRange(t.Skip(on + 1).Take(onEnd - on - 1));
            r.Add(new Tok(TK.Op, ")"));
            if (where >= 0)
            {
                r.Add(new Tok(TK.Word, "AND"));
                r.Add(new Tok(TK.Op, "("));
                r.AddRange(t.Skip(where + 1));
                r.Add(new Tok(TK.Op, ")"));
            }
            return r;
        }

        // ---- functions ----

        /// <summary>CREATE FUNCTION (scalar or multi-statement table-valued) as a PL/pgSQL function.</summary>
        string Function(List<Tok> t)
        {
            int i = 2;
            var name = ReadName(t, ref i, out var schema);
            var pars = new List<string>();
            var locals = new List<string>();
            var tables = new HashSet<string>();
            bool proc = !t[1].Is("FUNCTION");
            // A procedure's parameters may stand without parentheses; its body follows AS.
            int close = proc && !t[i].Is("(") ? Find(t, "AS", i) : Close(t, i);
            foreach (var a in Args(t, proc && !t[i].Is("(") ? i : i + 1, close))
            {
                int j = a.Item1 + 1;
                if (t[j].Is("AS")) j++;
                var type = Type(t, ref j, out _);
                // SQL Server converts arguments to the parameter types; PostgreSQL picks functions by them, so take the widest.
                pars.Add(Quote("_" + t[a.Item1].Text.Substring(1)) + " " + (type.StartsWith("varchar") ? "text" : type == "integer" || type == "smallint" ? "bigint" : type));
            }
            string returns, rtn = null;
            var body = new StringBuilder();
            var fctx = new Ctx { Var = v => tables.Contains(v) ? Quote("tv_" + v.Substring(1)) : Quote("_" + v.Substring(1)) };
            i = proc && !t[i].Is("(") ? close : close + 1;
            if (proc)
            {
                // A procedure answers with the rows its statements touched, as ExecuteNonQuery reports them.
                returns = "integer";
                locals.Add("_rowcount integer := 0");
                locals.Add("_rc integer");
                fctx.Proc = true;
            }
            else if (t[++i].Kind == TK.Var)
            {
                rtn = t[i].Text.ToLowerInvariant();
                tables.Add(rtn);
                int c = Close(t, i + 2);
                var cols = Args(t, i + 3, c).Select(a => { int j = a.Item1 + 1; return Quote(t[a.Item1].Text) + " " + Type(t, ref j, out _); }).ToList();
                returns = "TABLE(" + string.Join(", ", cols) + ")";
                body.Append("CREATE TEMP TABLE IF NOT EXISTS " + fctx.Var(rtn) + " (" + string.Join(", ", cols) + "); TRUNCATE " + fctx.Var(rtn) + ";\n");
                i = c + 1;
            }
            else returns = Type(t, ref i, out _);
            if (t[i].Is("AS")) i++;
            var stmts = Parse(t.Skip(i).ToList());
            foreach (var st in stmts) Pl(st, body, fctx, locals, tables, rtn);
            if (proc) body.Append("RETURN _rowcount;\n");
            return "CREATE OR REPLACE FUNCTION " + Quote(schema) + "." + Quote(name) + "(" + string.Join(", ", pars) + ") RETURNS " + returns
                + " LANGUAGE plpgsql SET search_path = dbo, public AS $fn$\n#variable_conflict use_column\n"
                + (locals.Count > 0 ? "DECLARE\n" + string.Join("", locals.Select(l => l + ";\n")) : "")
                + "BEGIN\n" + body + "END $fn$";
        }

        void Pl(Stmt s, StringBuilder sb, Ctx c, List<string> locals, HashSet<string> tables, string rtn)
        {
            if (s.Block != null) { foreach (var x in s.Block) Pl(x, sb, c, locals, tables, rtn); return; }
            if (s.Cond != null)
            {
                sb.Append(s.Loop ? "WHILE " : "IF ").Append(Expr(s.Cond, 0, s.Cond.Count, c)).Append(s.Loop ? " LOOP\n" : " THEN\n");
                if (s.Then != null) Pl(s.Then, sb, c, locals, tables, rtn);
                if (s.Else != null) { sb.Append("ELSE\n"); Pl(s.Else, sb, c, locals, tables, rtn); }
                sb.Append(s.Loop ? "END LOOP;\n" : "END IF;\n");
                return;
            }
            var t = s.Toks;
            string a = t[0].Text.ToUpperInvariant();
            if (a == "DECLARE")
            {
                foreach (var d in Args(t, 1, t.Count))
                {
                    int i = d.Item1;
                    var name = t[i++].Text.ToLowerInvariant();
                    if (t[i].Is("AS")) i++;
                    if (t[i].Is("TABLE"))
                    {
                        tables.Add(name);
                        var cols = Args(t, i + 2, Close(t, i + 1)).Select(x => { int j = x.Item1 + 1; return Quote(t[x.Item1].Text) + " " + Type(t, ref j, out _); });
                        sb.Append("CREATE TEMP TABLE IF NOT EXISTS " + c.Var(name) + " (" + string.Join(", ", cols) + "); TRUNCATE " + c.Var(name) + ";\n");
                        continue;
                    }
                    var type = Type(t, ref i, out _);
                    locals.Add(c.Var(name) + " " + type);
                    if (i < d.Item2 && t[i].Is("=")) sb.Append(c.Var(name) + " := (" + Expr(t, i + 1, d.Item2, c) + ");\n");
                }
                return;
            }
            if (a == "SET" && t[1].Kind == TK.Var)
            {
                string v = c.Var(t[1].Text.ToLowerInvariant()), e = Expr(t, 3, t.Count, c);
                sb.Append(v + " := " + (t[2].Text.Length == 2 ? v + " " + t[2].Text[0] + " " : "") + "(" + e + ");\n");
                return;
            }
            // Only procedures honour SET NOCOUNT: ON sets the returned count to -1, which Execute
            // takes as no DONE count, and it stops the per-statement adding below.
            if (a == "SET" && t.Count > 2 && t[1].Is("NOCOUNT")) { c.NoCount = t[2].Is("ON"); if (c.NoCount) sb.Append("_rowcount := -1;\n"); return; }
            if (a == "SET" || a == "PRINT") return;
            if (a == "RETURN")
            {
                sb.Append(c.Proc ? "RETURN _rowcount;\n" : rtn != null ? "RETURN QUERY SELECT * FROM " + c.Var(rtn) + ";\nRETURN;\n" : "RETURN " + Expr(t, 1, t.Count, c) + ";\n");
                return;
            }
            if (a == "SELECT" && t.Count > 2 && t[1].Kind == TK.Var && t[2].Is("="))
            {
                int end = t.Count;
                foreach (var kw in new[] { "FROM", "WHERE", "ORDER", "GROUP" }) { int f = Find(t, kw); if (f > 0 && f < end) end = f; }
                var items = Args(t, 1, end);
                sb.Append("SELECT " + string.Join(", ", items.Select(x => Expr(t, x.Item1 + 2, x.Item2, c))) + " INTO " + string.Join(", ", items.Select(x => c.Var(t[x.Item1].Text.ToLowerInvariant()))) + " " + Expr(t, end, t.Count, c) + ";\n");
                return;
            }
            if (a == "INSERT" && !t[1].Is("INTO")) t.Insert(1, new Tok(TK.Word, "INTO"));
            if (a == "DELETE" && !t[1].Is("FROM")) t.Insert(1, new Tok(TK.Word, "FROM"));
            if (a == "UPDATE") t = UpdateFrom(t);
            sb.Append(Expr(t, 0, t.Count, c)).Append(";\n");
            if (c.Proc && !c.NoCount && (a == "INSERT" || a == "UPDATE" || a == "DELETE"))
                sb.Append("GET DIAGNOSTICS _rc = ROW_COUNT;\n_rowcount := _rowcount + _rc;\n");
        }

        // ---- results ----

        class Col { public string Name; public byte Type; public int Len; public byte Prec, Scale; public bool Tz; }

        string Spelling(string pgName, List<Tok> toks)
        {
            if (pgName == "?column?") return "";
            foreach (var k in toks) if ((k.Kind == TK.Ident || k.Kind == TK.Word) && Name(k.Text) == pgName) return k.Text;
            lock (spellings) return spellings.TryGetValue(pgName, out var s) ? s : pgName;
        }

        Col Column(string name, Type ft, string pgType, IEnumerable<object> values)
        {
            var c = new Col { Name = name };
            // Types follow the .NET value, not the declared SQL Server type. Text of any kind goes
            // out as nvarchar(max), timestamps as datetime2(7) and timestamptz as
            // datetimeoffset(7), where SQL Server sends varchar, char, datetime and the like with
            // their declared lengths.
            if (ft == typeof(short)) { c.Type = 0x26; c.Len = 2; }
            else if (ft == typeof(int) || ft == typeof(byte)) { c.Type = 0x26; c.Len = 4; }
            else if (ft == typeof(long) || ft == typeof(uint)) { c.Type = 0x26; c.Len = 8; }
            else if (ft == typeof(bool)) { c.Type = 0x68; c.Len = 1; }
            else if (ft == typeof(float)) { c.Type = 0x6D; c.Len = 4; }
            else if (ft == typeof(double)) { c.Type = 0x6D; c.Len = 8; }
            else if (ft == typeof(decimal))
            {
                // A decimal column is always reported with precision 38 and the largest scale
                // found among the rows sent (0 for no rows). SQL Server reports the column's
                // declared precision and scale.
                c.Type = 0x6A; c.Len = 17; c.Prec = 38;
                c.Scale = (byte)values.OfType<decimal>().Select(d => (decimal.GetBits(d)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
            }
            else if (ft == typeof(Guid)) { c.Type = 0x24; c.Len = 16; }
            else if (ft == typeof(DateTime) || ft == typeof(DateTimeOffset)) { c.Tz = pgType == "timestamp with time zone" || ft == typeof(DateTimeOffset); c.Type = pgType == "date" ? (byte)0x28 : c.Tz ? (byte)0x2B : (byte)0x2A; c.Scale = 7; }
            else if (ft == typeof(TimeSpan)) { c.Type = 0x29; c.Scale = 7; }
            else if (ft == typeof(byte[])) { c.Type = 0xA5; c.Len = 0xFFFF; }
            else { c.Type = 0xE7; c.Len = 0xFFFF; }
            return c;
        }

        void WriteTypeInfo(Col c)
        {
            w.U8(c.Type);
            switch (c.Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x24: w.U8(c.Len); break;
                case 0x6A: w.U8(c.Len); w.U8(c.Prec); w.U8(c.Scale); break;
                case 0x2A: case 0x2B: case 0x29: w.U8(c.Scale); break;
                case 0x28: break;
                case 0xA5: w.U16(c.Len); break;
                case 0xE7: w.U16(c.Len); w.Bytes(Collation); break;
            }
        }

        void Plp(byte[] b)
        {
            if (b == null) { w.I64(-1); return; }
            w.I64(b.Length);
            if (b.Length > 0) { w.I32(b.Length); w.Bytes(b); }
            w.I32(0);
        }

        void WriteValue(Col c, object v)
        {
            if (v is DBNull) v = null;
            switch (c.Type)
            {
                case 0x26:
                    if (v == null) { w.U8(0); break; }
                    w.U8(c.Len);
                    long l = Convert.ToInt64(v);
                    if (c.Len == 2) w.U16((int)l); else if (c.Len == 4) w.I32((int)l); else w.I64(l);
                    break;
                case 0x68: if (v == null) w.U8(0); else { w.U8(1); w.U8((bool)v ? 1 : 0); } break;
                case 0x6D:
                    if (v == null) { w.U8(0); break; }
                    w.U8(c.Len);
                    w.Bytes(c.Len == 4 ? BitConverter.GetBytes(Convert.ToSingle(v)) : BitConverter.GetBytes(Convert.ToDouble(v)));
                    break;
                case 0x6A:
                    {
                        if (v == null) { w.U8(0); break; }
                        var d = (decimal)v;
                        var m = BigInteger.Abs(new BigInteger(Math.Round(d * (decimal)Math.Pow(10, c.Scale))));
                        var mb = m.ToByteArray();
                        var buf = new byte[16];
                        Array.Copy(mb, buf, Math.Min(16, mb.Length));
                        w.U8(17); w.U8(d >= 0 ? 1 : 0); w.Bytes(buf);
                        break;
                    }
                case 0x24: if (v == null) w.U8(0); else { w.U8(16); w.Bytes(((Guid)v).ToByteArray()); } break;
                case 0x28: case 0x29: case 0x2A: case 0x2B:
                    {
                        if (v == null) { w.U8(0); break; }
                        DateTime dt; TimeSpan off = TimeSpan.Zero;
                        if (v is DateTimeOffset o) { dt = o.UtcDateTime; off = o.Offset; }
                        else if (v is TimeSpan ts) { dt = new DateTime(1, 1, 1).Add(ts); }
                        else { dt = (DateTime)v; if (c.Tz) dt = dt.ToUniversalTime(); }
                        w.U8(c.Type == 0x28 ? 3 : c.Type == 0x29 ? 5 : c.Type == 0x2A ? 8 : 10);
                        if (c.Type != 0x28) { long time = dt.TimeOfDay.Ticks; for (int k = 0; k < 5; k++) w.U8((int)(time >> (8 * k))); }
                        if (c.Type != 0x29) { int days = (int)(dt.Date - new DateTime(1, 1, 1)).TotalDays; w.U8(days); w.U8(days >> 8); w.U8(days >> 16); }
                        if (c.Type == 0x2B) w.U16((int)off.TotalMinutes);
                        break;
                    }
                case 0xA5: Plp((byte[])v); break;
                default:
                    Plp(v == null ? null : Encoding.Unicode.GetBytes(v is string s ? s : Convert.ToString(v, CultureInfo.InvariantCulture)));
                    break;
            }
        }

        void SendRows(NpgsqlDataReader r, List<Tok> toks)
        {
            int n = r.FieldCount;
            var rows = new List<object[]>();
            while (r.Read())
            {
                var row = new object[n];
                for (int k = 0; k < n; k++)
                    row[k] = r.IsDBNull(k) ? null : r.GetDataTypeName(k) == "timestamp with time zone" ? r.GetFieldValue<DateTimeOffset>(k) : r.GetValue(k);
                rows.Add(row);
            }
            var cols = Enumerable.Range(0, n).Select(k => Column(Spelling(r.GetName(k), toks), r.GetFieldType(k), r.GetDataTypeName(k), rows.Select(x => x[k]))).ToArray();
            w.U8(0x81); w.U16(n);
            // Every column is flagged nullable, named ones as 0x09 and unnamed ones as 0x01,
            // whether or not the table allows NULL; SQL Server reports each column's real
            // nullability.
            foreach (var c in cols) { w.I32(0); w.U16(c.Name == "" ? 0x01 : 0x09); WriteTypeInfo(c); w.BVarchar(c.Name); }
            foreach (var row in rows) { w.U8(0xD1); for (int k = 0; k < n; k++) WriteValue(cols[k], row[k]); }
            ctx.RowCount = rows.Count;
            w.U8(inProc ? 0xFF : 0xFD); w.U16(0x11); w.U16(0xC1); w.I64(rows.Count);
        }

        // ---- errors ----

        void Error(PostgresException e)
        {
            string table = e.TableName, obj = "dbo." + Spelling(table ?? "", new List<Tok>());
            switch (e.SqlState)
            {
                case "23505":
                    {
                        var key = System.Text.RegularExpressions.Regex.Match(e.Detail ?? "", @"\)=\((.*)\) already").Groups[1].Value;
                        var cons = e.ConstraintName ?? "";
                        if (cons.StartsWith("pk_"))
                            w.Error(2627, 14, "Violation of PRIMARY KEY constraint '" + Spelling(cons, new List<Tok>()) + "'. Cannot insert duplicate key in object '" + obj + "'. The duplicate key value is (" + key + ").");
                        else
                            w.Error(2601, 14, "Cannot insert duplicate key row in object '" + obj + "' with unique index '" + Spelling(cons.Contains("$") ? cons.Substring(cons.IndexOf('$') + 1) : cons, new List<Tok>()) + "'. The duplicate key value is (" + key + ").");
                        return;
                    }
                case "23503":
                    w.Error(547, 16, "The statement conflicted with the FOREIGN KEY constraint \"" + e.ConstraintName + "\". The conflict occurred in database \"" + db + "\", table \"" + obj + "\". " + e.MessageText);
                    return;
                case "23502":
                    w.Error(515, 16, "Cannot insert the value NULL into column '" + e.ColumnName + "', table '" + db + "." + obj + "'; column does not allow nulls. " + e.MessageText);
                    return;
                case "42P01": w.Error(208, 16, "Invalid object name " + Between(e.MessageText) + "."); return;
                case "42703": w.Error(207, 16, "Invalid column name " + Between(e.MessageText) + "."); return;
                case "42P07": case "42710": w.Error(2714, 16, "There is already an object named " + Between(e.MessageText) + " in the database."); return;
                case "42883": w.Error(4121, 16, e.MessageText); return;
                case "22001": w.Error(8152, 16, "String or binary data would be truncated."); return;
                case "22012": w.Error(8134, 16, "Divide by zero error encountered."); return;
                case "40P01": w.Error(1205, 13, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction."); return;
                case "3D000": w.Error(911, 16, e.MessageText); return;
                case "42P04": w.Error(1801, 16, e.MessageText); return;
            }
            // Other PostgreSQL errors come as number 50000 carrying PostgreSQL's text and
            // SQLSTATE, not the number and message SQL Server would give.
            w.Error(50000, 16, e.MessageText + " [" + e.SqlState + "]");
        }

        static string Between(string m)
        {
            var x = System.Text.RegularExpressions.Regex.Match(m, "\"([^\"]*)\"");
            return "'" + (x.Success ? x.Groups[1].Value : m) + "'";
        }
    }
}

// Stands for SQL Server's T-SQL parser: splits a batch into statements and rewrites each into PostgreSQL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SqlServer
{
    public enum TK { Word, Var, Ident, Str, Num, Hex, Op }

    public class Tok
    {
        public TK Kind;
        public string Text;
        public Tok(TK k, string t) { Kind = k; Text = t; }
        public bool Is(string w) => (Kind == TK.Word || Kind == TK.Op) && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
        public override string ToString() => Text;
    }

    /// <summary>A parsed statement: plain tokens, an IF with its branches, a BEGIN...END block or a WHILE loop.</summary>
    public class Stmt
    {
        public List<Tok> Toks;
        public List<Tok> Cond;
        public Stmt Then, Else;
        public List<Stmt> Block;
        public bool Loop;
    }

    public static class Translator
    {
        static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "USE", "SET", "DECLARE", "IF", "EXEC", "EXECUTE",
            "BEGIN", "PRINT", "RETURN", "TRUNCATE", "WHILE", "COMMIT", "ROLLBACK", "RAISERROR", "GRANT", "DBCC", "BREAK", "CONTINUE" };

        public static List<Tok> Tokenize(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                        else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (depth > 0 && i < n);
                    continue;
                }
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    i++;
                    while (i < n && !(s[i] == close && !(i + 1 < n && s[i + 1] == close))) { if (s[i] == close) i++; sb.Append(s[i++]); }
                    i++;
                    r.Add(new Tok(TK.Ident, sb.ToString()));
                    continue;
                }
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    var sb = new StringBuilder();
                    i++;
                    while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } break; } sb.Append(s[i++]); }
                    i++;
                    r.Add(new Tok(TK.Str, sb.ToString()));
                    continue;
                }
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    int st = i += 2;
                    while (i < n && Uri.IsHexDigit(s[i])) i++;
                    r.Add(new Tok(TK.Hex, s.Substring(st, i - st)));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                    r.Add(new Tok(TK.Num, s.Substring(st, i - st)));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    int st = i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    var w = s.Substring(st, i - st);
                    r.Add(new Tok(w[0] == '@' ? TK.Var : TK.Word, w));
                    continue;
                }
                var two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "+=" || two == "-=" || two == "!<" || two == "!>") { r.Add(new Tok(TK.Op, two)); i += 2; continue; }
                r.Add(new Tok(TK.Op, c.ToString()));
                i++;
            }
            return r;
        }

        /// <summary>Splits a batch on lines holding only GO.</summary>
        public static IEnumerable<string> SplitGo(string sql)
            => System.Text.RegularExpressions.Regex.Split(sql, @"^\s*GO\s*;?\s*$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        public static List<Stmt> Parse(List<Tok> t)
        {
            int i = 0;
            var r = new List<Stmt>();
            while (i < t.Count) { var s = ParseOne(t, ref i); if (s != null) r.Add(s); }
            return r;
        }

        static Stmt ParseOne(List<Tok> t, ref int i)
        {
            while (i < t.Count && t[i].Is(";")) i++;
            if (i >= t.Count) return null;
            if (t[i].Is("IF") || t[i].Is("WHILE"))
            {
                var s = new Stmt { Loop = t[i].Is("WHILE"), Cond = new List<Tok>() };
                i++;
                int depth = 0;
                while (i < t.Count && !(depth == 0 && (Starters.Contains(t[i].Text) && t[i].Kind == TK.Word) && s.Cond.Count > 0))
                {
                    if (t[i].Is("(")) depth++;
                    if (t[i].Is(")")) depth--;
                    s.Cond.Add(t[i++]);
                }
                s.Then = ParseOne(t, ref i);
                while (i < t.Count && t[i].Is(";")) i++;
                if (!s.Loop && i < t.Count && t[i].Is("ELSE")) { i++; s.Else = ParseOne(t, ref i); }
                return s;
            }
            if (t[i].Is("BEGIN") && !(i + 1 < t.Count && (t[i + 1].Is("TRAN") || t[i + 1].Is("TRANSACTION") || t[i + 1].Is("DISTRIBUTED"))))
            {
                i++;
                if (i < t.Count && (t[i].Is("TRY") || t[i].Is("CATCH"))) i++;
                var b = new Stmt { Block = new List<Stmt>() };
                while (i < t.Count && !t[i].Is("END")) { var s = ParseOne(t, ref i); if (s != null) b.Block.Add(s); while (i < t.Count && t[i].Is(";")) i++; }
                i++;
                if (i < t.Count && (t[i].Is("TRY") || t[i].Is("CATCH"))) i++;
                return b;
            }
            var toks = new List<Tok> { t[i++] };
            string first = toks[0].Text.ToUpperInvariant();
            bool body = first == "CREATE" && i < t.Count && (t[i].Is("FUNCTION") || t[i].Is("PROCEDURE") || t[i].Is("PROC") || t[i].Is("VIEW") || t[i].Is("TRIGGER"));
            bool setSeen = false, selectSeen = false;
            int d = 0, cases = 0;
            while (i < t.Count)
            {
                var k = t[i];
                if (body) { toks.Add(k); i++; continue; }
                if (k.Is("(")) d++;
                else if (k.Is(")")) d--;
                else if (k.Is("CASE")) cases++;
                else if (k.Is("END") && cases > 0) cases--;
                else if (d == 0 && cases == 0 && k.Kind == TK.Word)
                {
                    if (k.Is("VALUES")) selectSeen = true;
                    if (k.Is(";") || k.Is("END") || k.Is("ELSE")) break;
                    var prev = toks[toks.Count - 1];
                    bool starter = Starters.Contains(k.Text) && !prev.Is("ON") && !prev.Is("FOR");
                    if (starter && k.Is("SET") && ((first == "UPDATE" && !setSeen) || first == "ALTER")) { setSeen = true; starter = false; }
                    if (starter && k.Is("SELECT") && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || (first == "INSERT" && !selectSeen))) { selectSeen = true; starter = false; }
                    if (starter && first == "ALTER" && (k.Is("ALTER") || k.Is("DROP")) && i + 1 < t.Count && (t[i + 1].Is("COLUMN") || t[i + 1].Is("CONSTRAINT") || t[i + 1].Kind == TK.Ident)) starter = false;
                    if (starter) break;
                }
                else if (k.Is(";") && d == 0) break;
                toks.Add(k);
                i++;
            }
            return new Stmt { Toks = toks };
        }

        // ---- identifiers ----

        static readonly HashSet<string> SystemColumns = new HashSet<string> { "xmin", "xmax", "cmin", "cmax", "ctid", "tableoid", "oid" };

        /// <summary>The PostgreSQL name of a SQL Server identifier: lower case (SQL Server ignores case),
        /// system column names get a trailing underscore, names over 63 characters a hash tail.</summary>
        public static string Name(string s)
        {
            s = s.ToLowerInvariant();
            if (SystemColumns.Contains(s)) return s + "_";
            if (Encoding.UTF8.GetByteCount(s) > 63)
            {
                using (var md5 = MD5.Create())
                {
                    var h = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(x => x.ToString("x2")));
                    s = s.Substring(0, 50) + "_" + h.Substring(0, 12);
                }
            }
            return s;
        }

        public static string Quote(string s) => "\"" + Name(s).Replace("\"", "\"\"") + "\"";
        public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

        /// <summary>The PostgreSQL name of an index, which PostgreSQL keeps per schema while SQL Server keeps it per table.</summary>
        public static string IndexName(string table, string index) => Quote(table + "$" + index);

        public static bool IsIdent(Tok t) => t.Kind == TK.Ident || t.Kind == TK.Word;

        /// <summary>Reads a possibly qualified name ([db].[schema].[table]) at i; returns its last part and the schema.</summary>
        public static string ReadName(List<Tok> t, ref int i, out string schema)
        {
            var parts = new List<string> { t[i++].Text };
            while (i + 1 < t.Count && t[i].Is(".") && IsIdent(t[i + 1])) { i++; parts.Add(t[i++].Text); }
            schema = parts.Count > 1 ? parts[parts.Count - 2] : "dbo";
            return parts[parts.Count - 1];
        }

        // ---- types ----

        /// <summary>Translates the type at i (name and size) and moves i past it.</summary>
        public static string Type(List<Tok> t, ref int i, out string sqlType)
        {
            string name = t[i++].Text.ToLowerInvariant();
            string arg = null;
            if (i < t.Count && t[i].Is("("))
            {
                int j = i + 1;
                var a = new List<string>();
                while (j < t.Count && !t[j].Is(")")) a.Add(t[j++].Text);
                arg = string.Join("", a).ToLowerInvariant();
                i = j + 1;
            }
            sqlType = name;
            switch (name)
            {
                case "nvarchar": case "varchar": case "sysname": return arg == null || arg == "max" ? "text" : name == "sysname" ? "varchar(128)" : "varchar(" + arg + ")";
                case "nchar": case "char": return "char(" + (arg ?? "1") + ")";
                case "ntext": case "text": case "xml": return "text";
                case "varbinary": case "binary": case "image": return "bytea";
                // Both map to plain bytea with no generated value attached, while SQL Server sets
                // a rowversion column by itself on every insert and update.
                case "rowversion": case "timestamp": return "bytea";
                case "bit": return "boolean";
                case "tinyint": case "smallint": return "smallint";
                case "int": return "integer";
                case "bigint": return "bigint";
                case "float": return arg != null && int.Parse(arg) <= 24 ? "real" : "double precision";
                case "real": return "real";
                case "decimal": case "numeric": return arg == null ? "numeric(18,0)" : "numeric(" + arg + ")";
                case "money": return "numeric(19,4)";
                case "smallmoney": return "numeric(10,4)";
                case "uniqueidentifier": return "uuid";
                case "datetimeoffset": return "timestamptz";
                case "datetime": case "datetime2": case "smalldatetime": return "timestamp";
                case "date": return "date";
                case "time": return "time";
            }
            return name;
        }

        // ---- expressions ----

        /// <summary>Context of one statement's translation: the session's values for @@ROWCOUNT and SCOPE_IDENTITY().</summary>
        public class Ctx
        {
            public long RowCount;
            public object Identity;
            /// <summary>What a @variable becomes (a parameter, a PL/pgSQL variable or a table variable's temp table).</summary>
            public Func<string, string> Var = v => v;
            public Func<string> Database = () => null;
            public bool Proc, NoCount;
        }

        /// <summary>Rewrites the tokens from..to of an expression or query into PostgreSQL text.</summary>
        public static string Expr(List<Tok> t, int from, int to, Ctx ctx)
        {
            var sb = new StringBuilder();
            var limits = new List<(int depth, string n)>();
            int depth = 0;
            var castDepth = new Stack<int>();
            var suffix = new Dictionary<int, string>();
            var after = new SortedDictionary<int, string>();
            for (int i = from; i < to; i++)
            {
                var k = t[i];
                string o = null;
                switch (k.Kind)
                {
                    case TK.Ident: o = Quote(k.Text); break;
                    case TK.Str: o = Lit(k.Text); break;
                    case TK.Hex: o = "'\\x" + k.Text + "'::bytea"; break;
                    case TK.Num: o = k.Text; break;
                    case TK.Var:
                        var v = k.Text.ToLowerInvariant();
                        // @@TRANCOUNT always gives 0 and @@VERSION a fixed text here, while SQL
                        // Server reports the number of open transactions and its real version
                        // string.
                        if (v == "@@rowcount") o = ctx.RowCount.ToString(CultureInfo.InvariantCulture);
                        else if (v == "@@identity") o = ctx.Identity == null ? "NULL" : Convert.ToString(ctx.Identity, CultureInfo.InvariantCulture);
                        else if (v == "@@trancount") o = "0";
                        else if (v == "@@version") o = "'Microsoft SQL Server 2012 (stand-in on PostgreSQL)'";
                        else if (v == "@@spid") o = "pg_backend_pid()";
                        else o = ctx.Var(v);
                        break;
                    case TK.Op:
                        if (k.Text == "(") depth++;
                        if (k.Text == ")")
                        {
                            for (int x = limits.Count - 1; x >= 0; x--)
                                if (limits[x].depth == depth) { sb.Append(" LIMIT ").Append(limits[x].n); limits.RemoveAt(x); }
                            if (castDepth.Count > 0 && castDepth.Peek() == depth) castDepth.Pop();
                            depth--;
                        }
                        o = k.Text == "!=" ? "<>" : k.Text;
                        if (k.Text == ")" && suffix.TryGetValue(depth + 1, out var sfx)) { o += sfx; suffix.Remove(depth + 1); }
                        break;
                    case TK.Word:
                        string w = k.Text.ToLowerInvariant();
                        bool call = i + 1 < to && t[i + 1].Is("(");
                        if (w == "information_schema" && i + 2 < to && t[i + 1].Is("."))
                        {
                            o = "sys.is_" + t[i + 2].Text.ToLowerInvariant();
                            i += 2;
                            break;
                        }
                        // SQL Server compares text without regard to case: LIKE becomes ILIKE (PostgreSQL's
                        // case-insensitive collation sys.ci, which the columns carry, cannot do patterns).
                        // A backslash is no escape character in T-SQL's LIKE, as it is in PostgreSQL's.
                        if (w == "like") { o = "COLLATE \"default\" ILIKE"; NoEscape(t, i + 1, to, after); break; }
                        if (w == "not" && i + 1 < to && t[i + 1].Is("LIKE")) { o = "COLLATE \"default\" NOT ILIKE"; i++; NoEscape(t, i + 1, to, after); break; }
                        // APPLY is PostgreSQL's LATERAL join; OUTER APPLY keeps the rows without a match.
                        if ((w == "cross" || w == "outer") && i + 1 < to && t[i + 1].Is("APPLY"))
                        {
                            o = w == "cross" ? "CROSS JOIN LATERAL" : "LEFT JOIN LATERAL";
                            if (w == "outer")
                            {
                                int c = i + 2 < to && t[i + 2].Is("(") ? Close(t, i + 2) : i + 2;
                                if (c + 1 < to && t[c + 1].Is("(")) c = Close(t, c + 1);
                                if (c + 1 < to && t[c + 1].Is("AS")) c += 2;
                                else if (c + 1 < to && t[c + 1].Kind == TK.Ident) c++;
                                after[c] = " ON true";
                            }
                            i++;
                            break;
                        }
                        if (w == "top")
                        {
                            int j = i + 1;
                            string n;
                            if (t[j].Is("(")) { n = Expr(t, j + 1, Close(t, j), ctx); j = Close(t, j) + 1; }
                            else n = t[j++].Text;
                            // PERCENT is skipped, so TOP 10 PERCENT becomes LIMIT 10 and returns
                            // 10 rows, while SQL Server returns 10 percent of the rows.
                            if (j < to && t[j].Is("PERCENT")) j++;
                            limits.Add((depth, n));
                            i = j - 1;
                            continue;
                        }
                        if ((w == "union" || w == "except" || w == "intersect") && limits.Count > 0)
                        {
                            for (int x = limits.Count - 1; x >= 0; x--)
                                if (limits[x].depth == depth) { sb.Append(" LIMIT ").Append(limits[x].n); limits.RemoveAt(x); }
                        }
                        // Only NOLOCK, READUNCOMMITTED, ROWLOCK and UPDLOCK hints are dropped,
                        // with no locking effect; SQL Server applies these hints, and other hints
                        // pass through to PostgreSQL untouched.
                        if (w == "with" && i + 1 < to && t[i + 1].Is("(") && i + 2 < to && (t[i + 2].Is("NOLOCK") || t[i + 2].Is("READUNCOMMITTED") || t[i + 2].Is("ROWLOCK") || t[i + 2].Is("UPDLOCK")))
                        { i = Close(t, i + 1); continue; }
                        if (w == "as" && castDepth.Count > 0 && castDepth.Peek() == depth)
                        {
                            int j = i + 1;
                            o = "AS " + Type(t, ref j, out _);
                            i = j - 1;
                            break;
                        }
                        if (call)
                        {
                            int c = Close(t, i + 1);
                            var args = Args(t, i + 2, c);
                            string A(int n) => Expr(t, args[n].Item1, args[n].Item2, ctx);
                            switch (w)
                            {
                                case "isnull": o = "COALESCE"; break;
                                // LOCALTIMESTAMP is PostgreSQL's transaction start time, so
                                // repeated calls inside one transaction return the same value,
                                // while SQL Server's GETDATE returns the current time on each
                                // call.
                                case "getdate": case "sysdatetime": o = "LOCALTIMESTAMP"; i = c; break;
                                case "getutcdate": case "sysutcdatetime": o = "(now() AT TIME ZONE 'utc')"; i = c; break;
                                case "sysdatetimeoffset": o = "now()"; i = c; break;
                                // Both become random UUIDs, so NEWSEQUENTIALID values here do not
                                // increase from one call to the next as they do in SQL Server.
                                case "newid": case "newsequentialid": o = "gen_random_uuid"; break;
                                case "datalength": o = "CAST(octet_length"; suffix[depth + 1] = " AS bigint)"; break;
                                case "len": o = "length"; break;
                                case "count_big": o = "count"; break;
                                case "count": o = "CAST(count"; suffix[depth + 1] = " AS integer)"; break;
                                case "sum": o = "sys.tsum"; break;
                                case "scope_identity": o = ctx.Identity == null ? "NULL" : Convert.ToString(ctx.Identity, CultureInfo.InvariantCulture); i = c; break;
                                case "db_name": o = ctx.Database() == null || args.Count > 0 ? "current_database()" : Lit(ctx.Database()); i = c; break;
                                case "object_id": o = "sys.object_id"; break;
                                case "serverproperty": o = ServerProperty(t[args[0].Item1].Text); i = c; break;
                                case "db_id": o = "sys.db_id"; break;
                                case "col_name": o = "sys.col_name"; break;
                                case "fileproperty": o = "sys.fileproperty"; break;
                                case "suser_sname": case "user_name": case "suser_name": o = "current_user"; i = c; break;
                                case "charindex": o = "strpos((" + A(1) + ") COLLATE \"default\", " + A(0) + ")"; i = c; break;
                                case "replace": o = "replace((" + A(0) + ") COLLATE \"default\", " + A(1) + ", " + A(2) + ")"; i = c; break;
                                case "cast": o = "CAST"; castDepth.Push(depth + 1); break;
                                case "convert":
                                    {
                                        int j = args[0].Item1;
                                        o = "CAST(" + A(1) + " AS " + Type(t, ref j, out _) + ")";
                                        i = c;
                                        break;
                                    }
                                case "dateadd": o = "(" + A(2) + " + (" + A(1) + ") * interval '1 " + DatePart(t[args[0].Item1].Text) + "')"; i = c; break;
                                case "datediff": o = "sys.datediff('" + DatePart(t[args[0].Item1].Text) + "', " + A(1) + ", " + A(2) + ")"; i = c; break;
                                case "datepart": o = "CAST(date_part('" + DatePart(t[args[0].Item1].Text) + "', " + A(1) + ") AS integer)"; i = c; break;
                                case "year": case "month": case "day": o = "CAST(date_part('" + w + "', " + A(0) + ") AS integer)"; i = c; break;
                                case "containstable": case "freetexttable":
                                    // Every match gets rank 1 and the key is always taken from a
                                    // column named id, whereas SQL Server's CONTAINSTABLE and
                                    // FREETEXTTABLE compute a relevance rank and return the
                                    // table's full-text key column.
                                    o = "(SELECT \"id\" AS \"key\", 1 AS \"rank\" FROM " + A(0) + " WHERE " + FullText(A(1), A(2)) + ")";
                                    i = c;
                                    break;
                                case "contains": case "freetext": o = FullText(A(0), A(1)); i = c; break;
                                case "iif": o = "(CASE WHEN " + A(0) + " THEN " + A(1) + " ELSE " + A(2) + " END)"; i = c; break;
                            }
                        }
                        if (o == null)
                        {
                            if (SystemColumns.Contains(w) && !call) o = Quote(w);
                            else if (w == "nolock") o = k.Text;
                            else o = k.Text.Length > 63 ? Quote(k.Text) : k.Text;
                        }
                        break;
                }
                if (sb.Length > 0 && o != "." && sb[sb.Length - 1] != '.') sb.Append(' ');
                sb.Append(o);
                while (after.Count > 0 && after.Keys.First() <= i) { sb.Append(after.Values.First()); after.Remove(after.Keys.First()); }
            }
            foreach (var l in limits) sb.Append(" LIMIT ").Append(l.n);
            return sb.ToString();
        }

        static readonly HashSet<string> PatternEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "AND", "OR", "THEN", "WHEN", "ELSE", "END", "ESCAPE", "ORDER", "GROUP", "UNION", "FROM", "WHERE", "IS", "COLLATE", "HAVING", "ON", "JOIN", "INNER", "LEFT" };

        /// <summary>Marks the end of the LIKE pattern starting at i for ESCAPE '' unless it names its own ESCAPE.</summary>
        static void NoEscape(List<Tok> t, int i, int to, SortedDictionary<int, string> after)
        {
            int d = 0, j = i;
            for (; j < to; j++)
            {
                if (t[j].Is("(")) d++;
                else if (t[j].Is(")")) { if (d == 0) break; d--; }
                else if (d == 0 && (t[j].Is(",") || t[j].Is(";") || t[j].Is("=") || t[j].Is("<") || t[j].Is(">") || t[j].Is("<>") || (t[j].Kind == TK.Word && PatternEnd.Contains(t[j].Text)))) break;
            }
            if (j < to && t[j].Is("ESCAPE")) return;
            after[j - 1] = " ESCAPE ''";
        }

        /// <summary>
        /// Words are matched with PostgreSQL's simple configuration, so there is no stemming; SQL
        /// Server's full-text search applies language word breakers, and FREETEXT also matches
        /// inflectional forms and thesaurus entries.
        /// </summary>
        static string FullText(string column, string search)
            => "to_tsvector('simple', coalesce(CAST(" + column + " AS text), '')) @@ sys.fts_query(" + search + ")";

        static string ServerProperty(string p)
        {
            switch (p.ToLowerInvariant())
            {
                case "edition": return "'Express Edition (64-bit)'";
                case "engineedition": return "4";
                case "productversion": return "'11.0.2100.60'";
                case "productlevel": return "'RTM'";
                case "servername": case "machinename": return "'127.0.0.1'";
            }
            return "NULL";
        }

        static string DatePart(string p)
        {
            switch (p.ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "mm": case "m": case "month": return "month";
                case "dd": case "d": case "day": return "day";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                // PostgreSQL's milliseconds field counts the seconds as well, so 12.345 seconds
                // gives 12345, while SQL Server's DATEPART(ms) gives only 345.
                case "ms": case "millisecond": return "milliseconds";
                case "wk": case "ww": case "week": return "week";
                // PostgreSQL's dow counts Sunday as 0 through Saturday as 6, while SQL Server's
                // weekday with the default DATEFIRST of 7 runs from 1 to 7. Likewise, week here is
                // the ISO week, not SQL Server's week counted from January 1.
                case "dw": case "weekday": return "dow";
                case "dy": case "y": case "dayofyear": return "doy";
            }
            return p.ToLowerInvariant();
        }

        /// <summary>Index of the ')' that closes the '(' at i.</summary>
        public static int Close(List<Tok> t, int i)
        {
            int d = 0;
            for (; i < t.Count; i++)
            {
                if (t[i].Is("(")) d++;
                else if (t[i].Is(")") && --d == 0) return i;
            }
            return t.Count;
        }

        /// <summary>The comma-separated ranges between from and to at depth 0.</summary>
        public static List<Tuple<int, int>> Args(List<Tok> t, int from, int to)
        {
            var r = new List<Tuple<int, int>>();
            int d = 0, st = from;
            for (int i = from; i < to; i++)
            {
                if (t[i].Is("(")) d++;
                else if (t[i].Is(")")) d--;
                else if (t[i].Is(",") && d == 0) { r.Add(Tuple.Create(st, i)); st = i + 1; }
            }
            if (to > st) r.Add(Tuple.Create(st, to));
            return r;
        }

        public static int Find(List<Tok> t, string word, int from = 0)
        {
            int d = 0;
            for (int i = from; i < t.Count; i++)
            {
                if (t[i].Is("(")) d++;
                else if (t[i].Is(")")) d--;
                else if (d == 0 && t[i].Is(word) && t[i].Kind == TK.Word) return i;
            }
            return -1;
        }
    }
}

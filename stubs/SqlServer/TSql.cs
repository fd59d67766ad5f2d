// Part of the SQL Server stand-in (SQL Server is replaced by PostgreSQL here): turns the T-SQL that
// the code and the legacy Entity Framework's SQL Server generator write into PostgreSQL, token by token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>One lexical token of a T-SQL text.</summary>
    internal sealed class Tok
    {
        public TokKind Kind;
        public string Text;

        public Tok(TokKind kind, string text)
        {
            Kind = kind;
            Text = text;
        }

        public bool Is(string word)
        {
            return Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsPunct(string p)
        {
            return Kind == TokKind.Punct && Text == p;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    internal enum TokKind { Space, Word, Quoted, String, Number, Param, Punct }

    /// <summary>One statement of a rewritten text: plain SQL, a stored procedure call (EXEC) or a condition.</summary>
    internal sealed class Statement
    {
        /// <summary>PostgreSQL text (for If: the statement run when the condition holds).</summary>
        public string Sql;
        /// <summary>For EXEC: the procedure name and its argument texts.</summary>
        public string Procedure;
        public List<string> Arguments;
        /// <summary>For IF [NOT] EXISTS (..): the PostgreSQL query giving the condition.</summary>
        public string Condition;
        /// <summary>The body of an IF, itself a statement.</summary>
        public Statement Then;
    }

    /// <summary>The T-SQL to PostgreSQL rewriting.</summary>
    internal static class TSql
    {
        // Words that are syntax, never names: a bare word among these keeps its spelling.
        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "select", "from", "where", "order", "by", "group", "having", "asc", "desc", "and", "or", "not", "null",
            "is", "in", "exists", "like", "escape", "between", "case", "when", "then", "else", "end", "as", "on",
            "join", "inner", "left", "right", "full", "outer", "cross", "union", "all", "distinct", "insert",
            "into", "values", "update", "set", "delete", "create", "alter", "drop", "table", "view", "index",
            "database", "schema", "function", "procedure", "trigger", "if", "begin", "commit", "rollback",
            "transaction", "declare", "exec", "execute", "return", "returns", "limit", "offset", "top", "with",
            "primary", "key", "foreign", "references", "constraint", "default", "check", "unique", "true",
            "false", "over", "partition", "lateral", "apply", "except", "intersect", "any", "some", "cast",
            "convert", "collate", "grant", "revoke", "to", "use", "go", "truncate", "nocheck", "identity",
            "language", "replace", "cascade", "restrict", "extension", "returning", "call", "do", "perform",
            "for", "each", "row", "loop", "while", "raise", "notice", "exception", "using", "only", "fetch",
            "next", "rows", "first", "last", "nulls", "current", "of", "local", "global", "temp", "temporary",
            "sequence", "owned", "bit", "int", "integer", "bigint", "smallint", "tinyint", "varchar", "nvarchar",
            "char", "nchar", "text", "ntext", "datetime", "datetime2", "date", "time", "float", "real",
            "decimal", "numeric", "money", "uniqueidentifier", "varbinary", "binary", "image", "boolean", "max"
        };

        /// <summary>
        /// timestamptz keeps the instant but not the offset that datetimeoffset stores; timestamp,
        /// which is SQL Server's rowversion, becomes a plain bytea that nothing fills in on insert
        /// or update as SQL Server does; datetime becomes timestamp with microsecond steps instead
        /// of datetime's steps of about 3 ms.
        /// </summary>
        private static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "bit", "boolean" }, { "tinyint", "smallint" }, { "datetime", "timestamp" }, { "datetime2", "timestamp" },
            { "smalldatetime", "timestamp" }, { "datetimeoffset", "timestamptz" }, { "float", "double precision" },
            { "uniqueidentifier", "uuid" }, { "varbinary", "bytea" }, { "binary", "bytea" }, { "image", "bytea" },
            { "ntext", "text" }, { "nvarchar", "varchar" }, { "nchar", "char" }, { "money", "numeric(19,4)" },
            { "smallmoney", "numeric(10,4)" }, { "rowversion", "bytea" }, { "timestamp", "bytea" }
        };

        /// <summary>Splits a T-SQL text into tokens; [x] becomes "x" and N'..' becomes '..'.</summary>
        internal static List<Tok> Tokenize(string sql)
        {
            var list = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < n && char.IsWhiteSpace(sql[i])) i++;
                    list.Add(new Tok(TokKind.Space, sql.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    list.Add(new Tok(TokKind.Space, " "));
                }
                else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = e < 0 ? n : e + 2;
                    list.Add(new Tok(TokKind.Space, " "));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    int s = i++;
                    while (i < n)
                    {
                        if (sql[i] == '\'' && i + 1 < n && sql[i + 1] == '\'') i += 2;
                        else if (sql[i] == '\'') { i++; break; }
                        else i++;
                    }
                    list.Add(new Tok(TokKind.String, sql.Substring(s, i - s)));
                }
                else if (c == '[' && IsSubscript(sql, i))
                {
                    // A PostgreSQL array type or subscript (int[], a[1]) stays as it is.
                    int e = sql.IndexOf(']', i);
                    // A T-SQL quoted name made only of digits, colons, spaces or $ signs, such as
                    // [1], is kept as a subscript here instead of becoming the identifier "1" as
                    // in SQL Server.
                    i = e + 1;
                    list.Add(new Tok(TokKind.Punct, sql.Substring(start, i - start)));
                }
                else if (c == '[')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == ']' && i + 1 < n && sql[i + 1] == ']') { sb.Append(']'); i += 2; }
                        else if (sql[i] == ']') { i++; break; }
                        else sb.Append(sql[i++]);
                    }
                    // The bracketed name keeps its exact spelling and is never looked up in the
                    // mixed-case map, so it matches only a PostgreSQL name spelled alike, while
                    // SQL Server under a case-insensitive collation matches any case.
                    list.Add(new Tok(TokKind.Quoted, Quote(sb.ToString())));
                }
                else if (c == '"')
                {
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == '"' && i + 1 < n && sql[i + 1] == '"') i += 2;
                        else if (sql[i] == '"') { i++; break; }
                        else i++;
                    }
                    list.Add(new Tok(TokKind.Quoted, sql.Substring(start, i - start)));
                }
                else if (c == '$' && DollarTag(sql, i) != null)
                {
                    // A PostgreSQL dollar-quoted body stays as it is.
                    string tag = DollarTag(sql, i);
                    int e = sql.IndexOf(tag, i + tag.Length, StringComparison.Ordinal);
                    i = e < 0 ? n : e + tag.Length;
                    list.Add(new Tok(TokKind.String, sql.Substring(start, i - start)));
                }
                else if (c == '@')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    list.Add(new Tok(TokKind.Param, sql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.' || sql[i] == 'e' || sql[i] == 'E')) i++;
                    list.Add(new Tok(TokKind.Number, sql.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '#')) i++;
                    list.Add(new Tok(TokKind.Word, sql.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : null;
                    if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "::" || two == "=>" || two == "||")
                        i += 2;
                    else
                        i++;
                    list.Add(new Tok(TokKind.Punct, sql.Substring(start, i - start)));
                }
            }
            return list;
        }

        private static bool IsSubscript(string sql, int i)
        {
            int e = sql.IndexOf(']', i);
            if (e < 0)
                return false;
            string inside = sql.Substring(i + 1, e - i - 1);
            return inside.All(ch => char.IsDigit(ch) || ch == ':' || ch == ' ' || ch == '$');
        }

        private static string DollarTag(string sql, int i)
        {
            int j = i + 1;
            while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_')) j++;
            if (j < sql.Length && sql[j] == '$' && (j == i + 1 || !char.IsDigit(sql[i + 1])))
                return sql.Substring(i, j - i + 1);
            return null;
        }

        /// <summary>A PostgreSQL quoted identifier.</summary>
        internal static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>The name inside [x], "x" or x.</summary>
        internal static string Unquote(string name)
        {
            name = name.Trim();
            if (name.Length >= 2 && ((name[0] == '[' && name[name.Length - 1] == ']') || (name[0] == '"' && name[name.Length - 1] == '"')))
                return name.Substring(1, name.Length - 2).Replace(name[0] == '[' ? "]]" : "\"\"", name[0] == '[' ? "]" : "\"");
            return name;
        }

        /// <summary>
        /// Splits a T-SQL text into statements and rewrites each one. names maps "n:" or "f:" (routine) and
        /// the lower-case spelling of the database's mixed-case names to their spelling (bare T-SQL names are
        /// case-insensitive).
        /// </summary>
        internal static List<Statement> Rewrite(string sql, Func<IDictionary<string, string>> names)
        {
            var result = new List<Statement>();
            var tokens = Tokenize(sql ?? "");
            QuoteNames(tokens, names);
            foreach (var part in SplitStatements(tokens))
            {
                var stmt = RewriteStatement(part);
                if (stmt != null)
                    result.Add(stmt);
            }
            return result;
        }

        /// <summary>The statements between top-level ';' (EF's insert .. select and IF EXISTS (..) SELECT stay one).</summary>
        private static IEnumerable<List<Tok>> SplitStatements(List<Tok> tokens)
        {
            var current = new List<Tok>();
            int depth = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                var t = tokens[i];
                if (t.IsPunct("(")) depth++;
                else if (t.IsPunct(")")) depth--;
                // Statements are split only at ';', so T-SQL statements written one after another
                // without semicolons, which SQL Server accepts, stay one statement here.
                if (depth == 0 && t.IsPunct(";"))
                {
                    yield return current;
                    current = new List<Tok>();
                    continue;
                }
                current.Add(t);
            }
            yield return current;
        }

        private static Statement RewriteStatement(List<Tok> t)
        {
            int first = NextNonSpace(t, 0);
            if (first < 0)
                return null;
            // GO is dropped only when it stands alone in its ';'-delimited part; a GO line between
            // statements without semicolons stays in the text, where SQL Server's tools would take
            // it as a batch separator.
            if (t[first].Is("GO") && NextNonSpace(t, first + 1) < 0)
                return null;
            if (t[first].Is("IF"))
            {
                int e = NextNonSpace(t, first + 1);
                bool not = e >= 0 && t[e].Is("NOT");
                if (not) e = NextNonSpace(t, e + 1);
                // Only IF [NOT] EXISTS (..) is recognized; any other IF passes through as plain
                // SQL, and an ELSE after the body stays inside the body's text.
                if (e >= 0 && t[e].Is("EXISTS"))
                {
                    int open = NextNonSpace(t, e + 1);
                    int close = MatchParen(t, open);
                    var cond = t.GetRange(e, close - e + 1);
                    RewriteExpression(cond);
                    var body = RewriteStatement(t.GetRange(close + 1, t.Count - close - 1));
                    return new Statement
                    {
                        Condition = "SELECT " + (not ? "NOT " : "") + Join(cond),
                        Then = body
                    };
                }
            }
            if (t[first].Is("EXEC") || t[first].Is("EXECUTE"))
            {
                int nameStart = NextNonSpace(t, first + 1);
                int i = nameStart;
                var name = new StringBuilder();
                // Only a name is read after EXEC, so EXEC of a string or EXEC @r = name gives an
                // empty procedure name, and all the rest becomes arguments.
                while (i >= 0 && i < t.Count && (t[i].Kind == TokKind.Word || t[i].Kind == TokKind.Quoted || t[i].IsPunct(".")))
                    name.Append(t[i++].Text);
                var args = new List<string>();
                var arg = new List<Tok>();
                int depth = 0;
                for (; i < t.Count; i++)
                {
                    if (t[i].IsPunct("(")) depth++;
                    if (t[i].IsPunct(")")) depth--;
                    if (depth == 0 && t[i].IsPunct(","))
                    {
                        args.Add(Join(arg).Trim());
                        arg = new List<Tok>();
                    }
                    else
                        arg.Add(t[i]);
                }
                string last = Join(arg).Trim();
                if (last.Length > 0)
                    args.Add(last);
                return new Statement { Procedure = name.ToString(), Arguments = args };
            }
            RewriteExpression(t);
            RewriteDml(t);
            return new Statement { Sql = Join(t) };
        }

        /// <summary>Quotes the bare names that the database spells with capitals (T-SQL names are case-insensitive).</summary>
        private static void QuoteNames(List<Tok> t, Func<IDictionary<string, string>> names)
        {
            IDictionary<string, string> map = null;
            for (int i = 0; i < t.Count; i++)
            {
                var tok = t[i];
                if (tok.Kind != TokKind.Word || Keywords.Contains(tok.Text) || tok.Text == tok.Text.ToLowerInvariant())
                    continue;
                if (map == null)
                    map = names != null ? names() : new Dictionary<string, string>();
                // A call (COUNT(..)) is only quoted for a routine of that name, never for a column.
                int next = NextNonSpace(t, i + 1);
                string kind = next >= 0 && t[next].IsPunct("(") ? "f:" : "n:";
                string spelled;
                if (map.TryGetValue(kind + tok.Text.ToLowerInvariant(), out spelled))
                    t[i] = new Tok(TokKind.Quoted, Quote(spelled));
            }
        }

        /// <summary>Rewrites the expression-level T-SQL: TOP, APPLY, CAST/CONVERT types, date parts, functions.</summary>
        private static void RewriteExpression(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                var tok = t[i];
                // Names that start with @@, such as @@IDENTITY, are left as written instead of
                // being evaluated as SQL Server does; only @@ROWCOUNT in EF's insert/update
                // pattern is rewritten, in RewriteDml.
                if (tok.Kind == TokKind.Param && !tok.Text.StartsWith("@@", StringComparison.Ordinal))
                    t[i] = new Tok(TokKind.Param, "@" + ParameterName(tok.Text));
                if (tok.Kind != TokKind.Word)
                    continue;
                if (tok.Is("COUNT_BIG"))
                    t[i] = new Tok(TokKind.Word, "COUNT");
                else if (tok.Is("OUTER") || tok.Is("CROSS"))
                {
                    int a = NextNonSpace(t, i + 1);
                    if (a >= 0 && t[a].Is("APPLY"))
                    {
                        bool outer = tok.Is("OUTER");
                        t[i] = new Tok(TokKind.Word, outer ? "LEFT JOIN LATERAL" : "CROSS JOIN LATERAL");
                        t.RemoveRange(i + 1, a - i);
                        if (outer)
                        {
                            int end = OperandEnd(t, i + 1);
                            t.Insert(end + 1, new Tok(TokKind.Word, " ON TRUE"));
                        }
                    }
                }
                else if (tok.Is("CAST"))
                {
                    int open = NextNonSpace(t, i + 1);
                    if (open < 0 || !t[open].IsPunct("("))
                        continue;
                    int close = MatchParen(t, open);
                    int asAt = -1, depth = 0;
                    for (int j = open + 1; j < close; j++)
                    {
                        if (t[j].IsPunct("(")) depth++;
                        else if (t[j].IsPunct(")")) depth--;
                        else if (depth == 0 && t[j].Is("AS")) asAt = j;
                    }
                    if (asAt < 0)
                        continue;
                    string expr = Join(t.GetRange(open + 1, asAt - open - 1)).Trim();
                    string type = Join(t.GetRange(asAt + 1, close - asAt - 1)).Trim();
                    if (type.Equals("bit", StringComparison.OrdinalIgnoreCase) && (expr == "1" || expr == "0"))
                    {
                        t.RemoveRange(i, close - i + 1);
                        t.Insert(i, new Tok(TokKind.Word, expr == "1" ? "TRUE" : "FALSE"));
                    }
                    else
                    {
                        t.RemoveRange(asAt + 1, close - asAt - 1);
                        t.Insert(asAt + 1, new Tok(TokKind.Word, " " + MapType(type)));
                    }
                }
                else if (tok.Is("CONVERT"))
                {
                    // CONVERT(type, expr[, style]) -> CAST(expr AS type)
                    int open = NextNonSpace(t, i + 1);
                    if (open < 0 || !t[open].IsPunct("("))
                        continue;
                    int close = MatchParen(t, open);
                    var parts = SplitArgs(t, open, close);
                    if (parts.Count < 2)
                        continue;
                    // The style argument is dropped, so CONVERT(varchar, d, 120) casts with
                    // PostgreSQL's default text form instead of formatting by style 120 as SQL
                    // Server does.
                    string type = MapType(Join(parts[0]).Trim());
                    var expr = parts[1];
                    t.RemoveRange(i, close - i + 1);
                    var repl = new List<Tok> { new Tok(TokKind.Word, "CAST"), new Tok(TokKind.Punct, "(") };
                    repl.AddRange(expr);
                    repl.Add(new Tok(TokKind.Word, " AS " + type));
                    repl.Add(new Tok(TokKind.Punct, ")"));
                    t.InsertRange(i, repl);
                    i--;
                }
                else if (tok.Is("DATEPART") || tok.Is("DATEADD") || tok.Is("DATEDIFF") || tok.Is("DATENAME"))
                {
                    int open = NextNonSpace(t, i + 1);
                    int part = open < 0 ? -1 : NextNonSpace(t, open + 1);
                    if (part >= 0 && t[open].IsPunct("(") && t[part].Kind == TokKind.Word)
                        t[part] = new Tok(TokKind.String, "'" + t[part].Text.ToLowerInvariant() + "'");
                }
                else if (tok.Is("SELECT"))
                    RewriteTop(t, i);
            }
        }

        /// <summary>SELECT [DISTINCT] TOP (n) .. becomes SELECT [DISTINCT] .. LIMIT n at the end of that SELECT.</summary>
        private static void RewriteTop(List<Tok> t, int select)
        {
            int k = NextNonSpace(t, select + 1);
            if (k >= 0 && t[k].Is("DISTINCT"))
                k = NextNonSpace(t, k + 1);
            if (k < 0 || !t[k].Is("TOP"))
                return;
            int v = NextNonSpace(t, k + 1);
            int vEnd = t[v].IsPunct("(") ? MatchParen(t, v) : v;
            // TOP .. PERCENT and WITH TIES are not handled: only the count moves to LIMIT, and
            // PERCENT or WITH TIES stay where they were.
            string count = t[v].IsPunct("(") ? Join(t.GetRange(v + 1, vEnd - v - 1)).Trim() : t[v].Text;
            t.RemoveRange(k, vEnd - k + 1);

            // The end of this SELECT: a ')' closing its level, a set operator, or the end of the statement.
            int depth = 0, end = t.Count;
            bool setOp = false;
            for (int j = select + 1; j < t.Count; j++)
            {
                if (t[j].IsPunct("(")) depth++;
                else if (t[j].IsPunct(")"))
                {
                    if (depth == 0) { end = j; break; }
                    depth--;
                }
                else if (depth == 0 && (t[j].Is("UNION") || t[j].Is("EXCEPT") || t[j].Is("INTERSECT")))
                {
                    end = j;
                    setOp = true;
                    break;
                }
            }
            int before = PrevNonSpace(t, select - 1);
            if (before >= 0 && (t[before].Is("ALL") || t[before].Is("UNION") || t[before].Is("EXCEPT") || t[before].Is("INTERSECT") || t[before].Is("DISTINCT")))
                setOp = true;
            t.Insert(end, new Tok(TokKind.Word, " LIMIT " + count + (setOp ? ") " : " ")));
            if (setOp)
                t.Insert(select, new Tok(TokKind.Punct, "("));
        }

        /// <summary>
        /// The statement-level rewrites: insert/delete without INTO/FROM, and EF's
        /// "insert/update .. select .. where @@ROWCOUNT > 0 and .." as INSERT/UPDATE .. RETURNING.
        /// </summary>
        private static void RewriteDml(List<Tok> t)
        {
            int first = NextNonSpace(t, 0);
            if (first < 0)
                return;
            // A database name keeps its spelling (T-SQL names are case-insensitive, PostgreSQL's database names are not).
            int db = NextNonSpace(t, first + 1);
            int dbName = db < 0 ? -1 : NextNonSpace(t, db + 1);
            if ((t[first].Is("CREATE") || t[first].Is("DROP") || t[first].Is("ALTER")) && db >= 0 && t[db].Is("DATABASE")
                && dbName >= 0 && t[dbName].Kind == TokKind.Word && !t[dbName].Is("IF"))
                t[dbName] = new Tok(TokKind.Quoted, Quote(t[dbName].Text));
            if (t[first].Is("INSERT") || t[first].Is("DELETE"))
            {
                int next = NextNonSpace(t, first + 1);
                if (next >= 0 && !t[next].Is("INTO") && !t[next].Is("FROM"))
                    t.Insert(first + 1, new Tok(TokKind.Word, t[first].Is("INSERT") ? " INTO" : " FROM"));
            }
            int rc = t.FindIndex(x => x.Kind == TokKind.Param && x.Text.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase));
            if (rc < 0)
                return;
            int sel = -1, depth = 0;
            for (int j = rc - 1; j > first; j--)
            {
                if (t[j].IsPunct(")")) depth++;
                else if (t[j].IsPunct("(")) depth--;
                else if (depth == 0 && t[j].Is("SELECT")) { sel = j; break; }
            }
            if (sel < 0)
                return;
            int from = t.FindIndex(sel, x => x.Is("FROM"));
            string columns = Join(t.GetRange(sel + 1, from - sel - 1)).Trim();
            t.RemoveRange(sel, t.Count - sel);
            t.Add(new Tok(TokKind.Word, " RETURNING " + columns));
        }

        /// <summary>The Npgsql name of a T-SQL parameter: no '@', and a letter before a leading digit (EF's @0).</summary>
        internal static string ParameterName(string name)
        {
            name = (name ?? "").TrimStart('@');
            return name.Length > 0 && char.IsDigit(name[0]) ? "p" + name : name;
        }

        private static string MapType(string type)
        {
            var tokens = Tokenize(type);
            int w = NextNonSpace(tokens, 0);
            if (w < 0)
                return type;
            string name = Unquote(tokens[w].Text);
            string rest = Join(tokens.GetRange(w + 1, tokens.Count - w - 1)).Trim();
            bool max = rest.Replace(" ", "").Equals("(max)", StringComparison.OrdinalIgnoreCase);
            string lower = name.ToLowerInvariant();
            // For these types any length or precision is dropped: float(24) becomes double
            // precision where SQL Server makes it real, datetime2(3) becomes timestamp with
            // microseconds, and varbinary(16) becomes bytea with no length limit.
            if (lower == "varbinary" || lower == "binary" || lower == "image" || lower == "uniqueidentifier" || lower == "bit" ||
                lower == "datetime" || lower == "datetime2" || lower == "smalldatetime" || lower == "datetimeoffset" ||
                lower == "float" || lower == "money" || lower == "smallmoney" || lower == "tinyint" || lower == "ntext" ||
                lower == "rowversion" || lower == "timestamp")
                return TypeNames[lower];
            if (lower == "nvarchar" || lower == "varchar" || lower == "nchar" || lower == "char")
            {
                // varchar or nvarchar without a length becomes text with no limit, while SQL
                // Server gives it a length of 30 in CAST or CONVERT and 1 in a declaration.
                if (max || rest.Length == 0 && lower.EndsWith("varchar"))
                    return "text";
                return TypeNames.ContainsKey(lower) ? TypeNames[lower] + rest : name + rest;
            }
            return name + rest;
        }

        /// <summary>The last token of an APPLY operand and its alias.</summary>
        private static int OperandEnd(List<Tok> t, int i)
        {
            int j = NextNonSpace(t, i);
            if (t[j].IsPunct("("))
                j = MatchParen(t, j);
            else
            {
                while (j + 1 < t.Count && (t[j + 1].IsPunct(".") || t[j + 1].Kind == TokKind.Word || t[j + 1].Kind == TokKind.Quoted) && !t[j + 1].Is("AS"))
                    j++;
                int open = NextNonSpace(t, j + 1);
                if (open >= 0 && t[open].IsPunct("("))
                    j = MatchParen(t, open);
            }
            int a = NextNonSpace(t, j + 1);
            if (a >= 0 && t[a].Is("AS"))
                return NextNonSpace(t, a + 1);
            return j;
        }

        private static List<List<Tok>> SplitArgs(List<Tok> t, int open, int close)
        {
            var parts = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            for (int j = open + 1; j < close; j++)
            {
                if (t[j].IsPunct("(")) depth++;
                else if (t[j].IsPunct(")")) depth--;
                if (depth == 0 && t[j].IsPunct(","))
                {
                    parts.Add(cur);
                    cur = new List<Tok>();
                }
                else
                    cur.Add(t[j]);
            }
            parts.Add(cur);
            return parts;
        }

        internal static int MatchParen(List<Tok> t, int open)
        {
            int depth = 0;
            for (int j = open; j < t.Count; j++)
            {
                if (t[j].IsPunct("(")) depth++;
                else if (t[j].IsPunct(")") && --depth == 0) return j;
            }
            throw new FormatException("Unbalanced parentheses in the SQL text.");
        }

        private static int NextNonSpace(List<Tok> t, int i)
        {
            for (; i < t.Count; i++)
                if (t[i].Kind != TokKind.Space) return i;
            return -1;
        }

        private static int PrevNonSpace(List<Tok> t, int i)
        {
            for (; i >= 0; i--)
                if (t[i].Kind != TokKind.Space) return i;
            return -1;
        }

        internal static string Join(IEnumerable<Tok> tokens)
        {
            var sb = new StringBuilder();
            Tok prev = null;
            foreach (var tok in tokens)
            {
                // Keep words apart where a removed space or an inserted token joined them.
                if (prev != null && prev.Kind != TokKind.Space && tok.Kind != TokKind.Space && sb.Length > 0 &&
                    IsWordChar(sb[sb.Length - 1]) && tok.Text.Length > 0 && IsWordChar(tok.Text[0]))
                    sb.Append(' ');
                sb.Append(tok.Text);
                prev = tok;
            }
            return sb.ToString();
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '"' || c == '\'' || c == '@';
        }
    }
}

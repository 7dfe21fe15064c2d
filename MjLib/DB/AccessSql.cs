using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MjLib.DB
{
    /// <summary>
    /// The MySQL forms the client's SQL uses, in the Access engine's (Jet/ACE) form: a chain of joins
    /// nested in parentheses, CONCAT(a, b) as (a &amp; b), IF( as IIF(, IFNULL(a, b) as
    /// IIF(ISNULL(a), b, a), SUBSTRING( as MID(, SHA2('text', 256) as the text's hash,
    /// TRUNCATE t as DELETE FROM t and DELETE a FROM t AS a as DELETE a.* FROM t AS a; in either form, a
    /// field that its select item's alias repeats gets its table in front where the SELECT reads one table.
    /// Quoted text and names are never touched; SQL already in Access's form comes out otherwise unchanged.
    /// </summary>
    internal static class AccessSql
    {
        enum Kind { Word, Quoted, Group, Other }

        struct Token
        {
            public Kind Kind;
            public int Start, End;   // End: one past the last character
            public string Text(string s) => s.Substring(Start, End - Start);
        }

        static readonly Regex Truncate = new Regex(@"^\s*TRUNCATE\s+(TABLE\s+)?", RegexOptions.IgnoreCase);
        static readonly Regex DeleteAlias = new Regex(@"^(\s*DELETE\s+)(\w+)(\s+FROM\b)", RegexOptions.IgnoreCase);
        static readonly string[] JoinKinds = { "INNER", "LEFT", "RIGHT", "OUTER", "CROSS" };
        static readonly string[] ClauseEnds = { "SELECT", "FROM", "UPDATE", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "SET" };

        internal static string FromMySql(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            sql = Truncate.Replace(sql, "DELETE FROM ", 1);
            sql = DeleteAlias.Replace(sql, "$1$2.*$3", 1);
            return Level(sql);
        }

        /// <summary>One level of the statement (the whole, or what a pair of parentheses holds).</summary>
        static string Level(string s)
        {
            List<Token> ts = Tokens(s);
            var sb = new StringBuilder();
            int copied = 0;
            for (int i = 0; i < ts.Count; i++)
            {
                Token t = ts[i];
                if (t.Kind != Kind.Group) continue;
                sb.Append(s, copied, t.Start - copied);
                copied = t.End;
                string inner = Level(s.Substring(t.Start + 1, t.End - t.Start - 2));
                bool named = i > 0 && ts[i - 1].Kind == Kind.Word;
                string call = named ? Call(ts[i - 1].Text(s).ToUpperInvariant(), inner) : null;
                if (call == null)
                {
                    sb.Append('(').Append(inner).Append(')');
                    continue;
                }
                int at = sb.Length - (t.Start - ts[i - 1].Start);   // where the function's name stands
                sb.Remove(at, sb.Length - at).Append(call);
            }
            sb.Append(s, copied, s.Length - copied);
            return QualifyAliases(NestJoins(sb.ToString()));
        }

        /// <summary>The call of a MySQL function in Access's form (its arguments already are); null for any other.</summary>
        static string Call(string name, string inner)
        {
            if (name == "IF") return "IIF(" + inner + ")";
            if (name == "SUBSTRING") return "MID(" + inner + ")";
            if (name != "CONCAT" && name != "IFNULL" && name != "SHA2") return null;
            string[] a = Args(inner);
            if (name == "CONCAT") return "(" + string.Join(" & ", a) + ")";
            if (name == "IFNULL" && a.Length == 2) return "IIF(ISNULL(" + a[0] + "), " + a[1] + ", " + a[0] + ")";
            if (name == "SHA2" && a.Length == 2 && a[1] == "256" && IsText(a[0]))
                return "'" + Crypto.GetSHA256Hash(a[0].Substring(1, a[0].Length - 2).Replace("''", "'")) + "'";
            return null;
        }

        static bool IsText(string arg) => arg.Length >= 2 && arg[0] == '\'' && arg[arg.Length - 1] == '\'';

        /// <summary>The arguments of a call (what its parentheses hold), split at its own commas and trimmed.</summary>
        static string[] Args(string inner)
        {
            var args = new List<string>();
            int from = 0;
            foreach (Token t in Tokens(inner).Where(t => t.Kind == Kind.Other && inner[t.Start] == ','))
            {
                args.Add(inner.Substring(from, t.Start - from).Trim());
                from = t.End;
            }
            args.Add(inner.Substring(from).Trim());
            return args.ToArray();
        }

        /// <summary>
        /// FROM a JOIN b ON x JOIN c ON y → FROM (a JOIN b ON x) JOIN c ON y: each run of two joins or more
        /// at this level, between FROM (or UPDATE, or a comma) and the clause that follows, is nested.
        /// </summary>
        static string NestJoins(string s)
        {
            List<Token> ts = Tokens(s);
            var inserts = new List<KeyValuePair<int, string>>();
            int segStart = 0;
            var joins = new List<int>();   // token index where each join's keywords begin
            for (int i = 0; i <= ts.Count; i++)
            {
                string word = i < ts.Count && ts[i].Kind == Kind.Word ? ts[i].Text(s).ToUpperInvariant() : null;
                bool comma = i < ts.Count && ts[i].Kind == Kind.Other && s[ts[i].Start] == ',';
                if (word == "JOIN")
                {
                    int k = i;
                    while (k > segStart && ts[k - 1].Kind == Kind.Word && JoinKinds.Contains(ts[k - 1].Text(s).ToUpperInvariant())) k--;
                    joins.Add(k);
                    continue;
                }
                if (i < ts.Count && !comma && !ClauseEnds.Contains(word)) continue;
                if (joins.Count >= 2)
                {
                    inserts.Add(new KeyValuePair<int, string>(ts[segStart].Start, new string('(', joins.Count - 1)));
                    foreach (int k in joins.Skip(1)) inserts.Add(new KeyValuePair<int, string>(ts[k - 1].End, ")"));
                }
                joins.Clear();
                segStart = i + 1;
            }
            var sb = new StringBuilder(s);
            foreach (var ins in inserts.OrderByDescending(p => p.Key)) sb.Insert(ins.Key, ins.Value);
            return sb.ToString();
        }

        /// <summary>
        /// SELECT code, (name &amp; code) AS name FROM t → SELECT code, (t.name &amp; code) AS name FROM t: the Access
        /// engine refuses an alias that repeats an unqualified field of its own expression (a circular
        /// reference), so where a SELECT at this level reads one table, such a field gets that table's alias
        /// (or name) in front.
        /// </summary>
        static string QualifyAliases(string s)
        {
            List<Token> ts = Tokens(s);
            var inserts = new List<KeyValuePair<int, string>>();
            for (int i = 0; i < ts.Count; i++)
            {
                if (!IsWord(s, ts[i], "SELECT")) continue;
                int from = NextClause(s, ts, i + 1);
                if (from == ts.Count || !IsWord(s, ts[from], "FROM")) continue;
                int end = NextClause(s, ts, from + 1);
                int item = i + 1;   // each select item ends at its comma or at FROM: expression AS alias
                for (int k = i + 1; k <= from; k++)
                {
                    if (k < from && !(ts[k].Kind == Kind.Other && s[ts[k].Start] == ',')) continue;
                    string alias = k - item >= 3 && IsWord(s, ts[k - 2], "AS") ? Name(s, ts[k - 1]) : null;
                    List<int> fields = alias == null ? null : Fields(s, ts[item].Start, ts[k - 2].Start, alias);
                    string table = fields == null || fields.Count == 0 ? null : OnlyTable(s, ts, from + 1, end, alias);
                    if (table != null) inserts.AddRange(fields.Select(at => new KeyValuePair<int, string>(at, table + ".")));
                    item = k + 1;
                }
            }
            var sb = new StringBuilder(s);
            foreach (var ins in inserts.OrderByDescending(p => p.Key)) sb.Insert(ins.Key, ins.Value);
            return sb.ToString();
        }

        /// <summary>Where the unqualified field <paramref name="name"/> stands in s[start, end), in parentheses too but not in a subquery.</summary>
        static List<int> Fields(string s, int start, int end, string name)
        {
            var found = new List<int>();
            string part = s.Substring(start, end - start);
            List<Token> ts = Tokens(part);
            if (ts.Count > 0 && IsWord(part, ts[0], "SELECT")) return found;
            for (int k = 0; k < ts.Count; k++)
            {
                Token t = ts[k];
                if (t.Kind == Kind.Group) found.AddRange(Fields(s, start + t.Start + 1, start + t.End - 1, name));
                else if (string.Equals(Name(part, t), name, StringComparison.OrdinalIgnoreCase)
                    && !(k > 0 && IsDot(part, ts[k - 1])) && !(k + 1 < ts.Count && (IsDot(part, ts[k + 1]) || ts[k + 1].Kind == Kind.Group)))
                    found.Add(start + t.Start);
            }
            return found;
        }

        /// <summary>
        /// The alias (or else the name) of the one table in the FROM clause ts[from, end) that can hold
        /// <paramref name="field"/>; null where the clause names more tables or nests joins, or where a
        /// derived table there may hold the field too (its text names the field, or *).
        /// </summary>
        static string OnlyTable(string s, List<Token> ts, int from, int end, string field)
        {
            string table = null;
            bool source = true;
            for (int k = from; k < end; k++)
            {
                Token t = ts[k];
                if (IsWord(s, t, "JOIN") || (t.Kind == Kind.Other && s[t.Start] == ',')) { source = true; continue; }
                if (!source) continue;
                source = false;
                if (t.Kind == Kind.Group)
                {
                    string inner = s.Substring(t.Start + 1, t.End - t.Start - 2);
                    List<Token> its = Tokens(inner);
                    if (its.Count == 0 || !IsWord(inner, its[0], "SELECT") || inner.Contains("*")
                        || Regex.IsMatch(inner, @"(?<![\w@$])" + Regex.Escape(field) + @"(?![\w@$])", RegexOptions.IgnoreCase)) return null;
                    continue;
                }
                if (table != null || Name(s, t) == null) return null;
                int a = k + 1 < end && IsWord(s, ts[k + 1], "AS") ? k + 2 : k + 1;
                bool aliased = a < end && Name(s, ts[a]) != null && !IsWord(s, ts[a], "JOIN") && !IsWord(s, ts[a], "ON")
                    && !JoinKinds.Contains(ts[a].Text(s).ToUpperInvariant());
                table = (aliased ? ts[a] : t).Text(s);
            }
            return table;
        }

        /// <summary>The index of the first clause word (FROM, WHERE, UNION ...) at or after <paramref name="i"/>; ts.Count when none follows.</summary>
        static int NextClause(string s, List<Token> ts, int i)
        {
            while (i < ts.Count && !(ts[i].Kind == Kind.Word && ClauseEnds.Contains(ts[i].Text(s).ToUpperInvariant()))) i++;
            return i;
        }

        static bool IsWord(string s, Token t, string word) => t.Kind == Kind.Word && string.Equals(t.Text(s), word, StringComparison.OrdinalIgnoreCase);

        static bool IsDot(string s, Token t) => t.Kind == Kind.Other && s[t.Start] == '.';

        /// <summary>A word, or the name in `...` or [...]; null for anything else.</summary>
        static string Name(string s, Token t)
        {
            if (t.Kind == Kind.Word) return t.Text(s);
            char c = s[t.Start];
            return t.Kind == Kind.Quoted && (c == '`' || c == '[') ? s.Substring(t.Start + 1, t.End - t.Start - 2) : null;
        }

        /// <summary>The tokens of one level: words, quoted text or names, parenthesized groups, other characters.</summary>
        static List<Token> Tokens(string s)
        {
            var ts = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                Kind kind;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (IsWordChar(c))
                {
                    while (i < s.Length && IsWordChar(s[i])) i++;
                    kind = Kind.Word;
                }
                else if (QuoteEnd(s, i) != i)
                {
                    int close = QuoteEnd(s, i);
                    i = close < 0 ? s.Length : close + 1;
                    kind = Kind.Quoted;
                }
                else if (c == '(' && Close(s, i) > 0)
                {
                    i = Close(s, i) + 1;
                    kind = Kind.Group;
                }
                else
                {
                    i++;
                    kind = Kind.Other;
                }
                ts.Add(new Token { Kind = kind, Start = start, End = i });
            }
            return ts;
        }

        /// <summary>
        /// Where the quoted text or name ('...', "...", `...`, [...]) opened at <paramref name="i"/> closes:
        /// -1 when it never does; i itself when no quote opens there.
        /// </summary>
        static int QuoteEnd(string s, int i)
        {
            char c = s[i];
            if (c != '\'' && c != '"' && c != '`' && c != '[') return i;
            return s.IndexOf(c == '[' ? ']' : c, i + 1);
        }

        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '$';

        /// <summary>Where the parenthesis opened at <paramref name="open"/> closes; -1 when it never does.</summary>
        static int Close(string s, int open)
        {
            int depth = 0;
            for (int i = open; i < s.Length; i++)
            {
                char c = s[i];
                int quoteEnd = QuoteEnd(s, i);
                if (quoteEnd < 0) return -1;
                if (quoteEnd != i) i = quoteEnd;
                else if (c == '(') depth++;
                else if (c == ')' && --depth == 0) return i;
            }
            return -1;
        }
    }
}

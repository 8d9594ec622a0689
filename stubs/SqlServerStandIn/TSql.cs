// Stand-in for SQL Server (see StandInFactory): rewrites the T-SQL that this library and its
// schema script send into SQLite's dialect. String literals are set aside first, so that only the
// statement's own text is rewritten.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSql
    {
        private static readonly Regex Literal = new Regex(@"(?:(?<![\w@#$])[Nn])?'(?:[^']|'')*'");
        private static readonly Regex Placeholder = new Regex("\u0001(\\d+)\u0001");
        private static readonly Regex Top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(\(\s*[^)]*\)|\d+)", RegexOptions.IgnoreCase);

        private static readonly (Regex, string)[] Rewrites =
        {
            (new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline), ""),
            (new Regex(@"\bSET\s+IDENTITY_INSERT\s+\S+\s+(ON|OFF)\s*;?", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\bCREATE\s+FULLTEXT\s+[^;]*;?", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)([^,]*?)PRIMARY\s+KEY", RegexOptions.IgnoreCase), "INTEGER$1PRIMARY KEY AUTOINCREMENT"),
            (new Regex(@"\(\s*MAX\s*\)", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\bWITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\bISNULL\s*\(", RegexOptions.IgnoreCase), "IFNULL("),
            (new Regex(@"\bSTRING_AGG\s*\(", RegexOptions.IgnoreCase), "group_concat("),
            (new Regex(@"\bSCOPE_IDENTITY\s*\(\s*\)", RegexOptions.IgnoreCase), "last_insert_rowid()"),
            // CONTAINS((a, b), @p) passes its columns to the function one by one.
            (new Regex(@"\b(CONTAINS|FREETEXT)\s*\(\s*\(([^()]*)\)\s*,", RegexOptions.IgnoreCase), "$1($2,"),
            (new Regex(@"\bOFFSET\s+(\S+)\s+ROWS\s+FETCH\s+NEXT\s+(\S+)\s+ROWS\s+ONLY", RegexOptions.IgnoreCase), "LIMIT $2 OFFSET $1"),
        };

        public static string ToSqlite(string sql)
        {
            var literals = new List<string>();
            var text = Literal.Replace(sql, m =>
            {
                literals.Add(m.Value.TrimStart('N', 'n'));
                return "\u0001" + (literals.Count - 1) + "\u0001";
            });
            foreach (var (pattern, replacement) in Rewrites)
                text = pattern.Replace(text, replacement);
            text = TopToLimit(text);
            return Placeholder.Replace(text, m => literals[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>
        /// SELECT TOP n … becomes SELECT … LIMIT n, the LIMIT placed where that SELECT ends: at
        /// the parenthesis that closes its subquery, at a semicolon, or at the end of the text.
        /// </summary>
        private static string TopToLimit(string text)
        {
            for (var match = Top.Match(text); match.Success; match = Top.Match(text))
            {
                var count = match.Groups[2].Value.Trim('(', ')', ' ');
                var end = match.Index + match.Length;
                var depth = 0;
                while (end < text.Length && text[end] != ';' && !(text[end] == ')' && depth == 0))
                {
                    depth += text[end] == '(' ? 1 : text[end] == ')' ? -1 : 0;
                    end++;
                }
                text = text.Substring(0, end) + " LIMIT " + count + text.Substring(end);
                text = text.Substring(0, match.Index) + "SELECT" + match.Groups[1].Value + text.Substring(match.Index + match.Length);
            }
            return text;
        }
    }
}

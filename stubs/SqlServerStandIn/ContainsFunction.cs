// Stand-in for SQL Server (see StandInFactory): full-text CONTAINS(column, …, condition). The
// condition is a phrase, in double quotes (a double quote inside it doubled) or not, and any
// other quoting is a syntax error; a row matches where one of the columns holds the phrase's
// words in that order as whole words, case aside.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    [SqliteFunction(Name = "CONTAINS", Arguments = -1, FuncType = FunctionType.Scalar)]
    public class ContainsFunction : SqliteFunction
    {
        private static readonly Regex Phrase = new Regex("^\\s*(\"(?:[^\"]|\"\")*\"|[^\"]*)\\s*$");

        public override object Invoke(object[] args)
        {
            var condition = args[args.Length - 1];
            if (!Phrase.IsMatch(Convert.ToString(condition)))
                throw new ArgumentException("Syntax error in the full-text search condition " + condition);
            var phrase = Words(condition);
            return phrase.Length > 0 && args.Take(args.Length - 1).Select(Words).Any(words =>
                Enumerable.Range(0, Math.Max(0, words.Length - phrase.Length + 1)).Any(start => words.Skip(start).Take(phrase.Length).SequenceEqual(phrase))) ? 1 : 0;
        }

        /// <summary>
        /// The value's words, lower case: runs of letters, their marks and digits.
        /// </summary>
        public static string[] Words(object value)
        {
            if (value == null || value is DBNull)
                return new string[0];
            return Regex.Matches(value.ToString().ToLowerInvariant(), @"[\p{L}\p{M}\p{N}]+").Cast<Match>().Select(m => m.Value).ToArray();
        }
    }
}

// Stand-in for SQL Server (see StandInFactory): full-text FREETEXT(column, …, text). A row
// matches where one of the columns holds any word of the text, case aside.
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    [SqliteFunction(Name = "FREETEXT", Arguments = -1, FuncType = FunctionType.Scalar)]
    public class FreeTextFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            var words = ContainsFunction.Words(args[args.Length - 1]);
            return args.Take(args.Length - 1).Any(column => ContainsFunction.Words(column).Intersect(words).Any()) ? 1 : 0;
        }
    }
}

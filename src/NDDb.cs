namespace QUADARIO.Security
{
    /// <summary>
    /// Passes the name "QUADARIO.Security" to Db.
    /// </summary>
    public class NDDb : Db
    {
        public NDDb()
            : base("QUADARIO.Security") { }
    }
}

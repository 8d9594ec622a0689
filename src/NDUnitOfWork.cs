namespace QUADARIO.Security
{
    /// <summary>
    /// A unit of work on the QUADARIO.Security database.
    /// </summary>
    public class NDUnitOfWork : UnitOfWork
    {
        public NDUnitOfWork() : base(new NDDb()) { }
    }
}

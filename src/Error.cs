namespace QUADARIO.Security
{
    /// <summary>
    /// A row of the Error table; only its key is known here.
    /// </summary>
    public class Error : Entity<Error>
    {
        public Error() : base() { }
        public Error(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
    }
}

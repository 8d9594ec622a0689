namespace QUADARIO.Security
{
    /// <summary>
    /// A row of the RefreshToken table; only its key is known here.
    /// </summary>
    public class RefreshToken : Entity<RefreshToken>
    {
        public RefreshToken() : base() { }
        public RefreshToken(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
    }
}

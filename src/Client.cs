namespace QUADARIO.Security
{
    /// <summary>
    /// A row of the Client table; only its key is known here.
    /// </summary>
    public class Client : Entity<Client>
    {
        public Client() : base() { }
        public Client(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
    }
}

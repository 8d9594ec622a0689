namespace QUADARIO.Security
{
    /// <summary>
    /// A row of the ConfigRouteLink table; only its key is known here.
    /// </summary>
    public class ConfigRouteLink : Entity<ConfigRouteLink>
    {
        public ConfigRouteLink() : base() { }
        public ConfigRouteLink(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
    }
}

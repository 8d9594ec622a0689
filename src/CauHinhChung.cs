namespace QUADARIO.Security
{
    /// <summary>
    /// A row of the CauHinhChung table; only its key is known here.
    /// </summary>
    public class CauHinhChung : Entity<CauHinhChung>
    {
        public CauHinhChung() : base() { }
        public CauHinhChung(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
    }
}

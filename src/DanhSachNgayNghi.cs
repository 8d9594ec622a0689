namespace QUADARIO.Security
{
    /// <summary>
    /// A row of the DanhSachNgayNghi table; only its key is known here.
    /// </summary>
    public class DanhSachNgayNghi : Entity<DanhSachNgayNghi>
    {
        public DanhSachNgayNghi() : base() { }
        public DanhSachNgayNghi(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
    }
}

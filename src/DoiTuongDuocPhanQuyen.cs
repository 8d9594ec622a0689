/*
 * Holds a record with a nullable Id and the text fields Ten, IdTuCap and MoTa, built on
 * Entity<DoiTuongDuocPhanQuyen>.
 */
using PSC.UseFul;

namespace QUADARIO.Security
{
    public class DoiTuongDuocPhanQuyen : Entity<DoiTuongDuocPhanQuyen>
    {

        public DoiTuongDuocPhanQuyen()
        {
        }

        public DoiTuongDuocPhanQuyen(bool defaults) : base(defaults)
        {

        }

        public int? Id { get; set; }

        public string Ten { get; set; }

        public string IdTuCap { get; set; }

        public string MoTa { get; set; }

    }
}

/*
 * Holds a record with a nullable Id, text fields including ControllerName and ActionName, and
 * DoiTuongDuocPhanQuyenId stored as a string, built on Entity<ChucNang>.
 */
using PSC.UseFul;
using System.Data.SqlClient;

namespace QUADARIO.Security
{
    public class ChucNang : Entity<ChucNang>
    {
        public ChucNang()
        {
        }

        public ChucNang(bool defaults) : base(defaults)
        {

        }

        public int? Id { get; set; }

        public string Ten { get; set; }

        public string ControllerName { get; set; }

        public string ActionName { get; set; }

        public string MoTa { get; set; }

        public string DoiTuongDuocPhanQuyenId { get; set; }

    }
}

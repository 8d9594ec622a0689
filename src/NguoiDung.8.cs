using PSC.UseFul;
using HRM.Domain;

namespace QUADARIO.Security
{
    public partial class NguoiDung : Entity<NguoiDung>
    {
    }


}

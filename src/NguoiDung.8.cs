using Luc.Data;
using PSC.UseFul.Extended;
using PSC.UseFul;
using HRM.Domain;
using AGS.Notification;
using RLib.Account;

namespace QUADARIO.Security
{
    public partial class NguoiDung : Entity<NguoiDung>
    {
    }


}

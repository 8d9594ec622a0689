/*
 * Entity whose KichHoat flag marks the row TreeNode.Render selects with KichHoat=1 when choosing
 * which BanDich labels to read.
 */
using System;

namespace QUADARIO.Security
{
    public class NgonNgu : Entity<NgonNgu>
    {
        public NgonNgu() : base() { }
        public NgonNgu(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
        public string Ten { get; set; }
        public string KyHieu { get; set; }
        public Boolean KichHoat { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}

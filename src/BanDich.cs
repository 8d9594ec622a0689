/*
 * Entity holding the Dich text for one TuKhoa key and NgonNguId; TreeNode.Render reads four such
 * rows as its link labels.
 */
using System;

namespace QUADARIO.Security
{
    public class BanDich : Entity<BanDich>
    {
        public BanDich() : base() { }
        public BanDich(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
        public string TuKhoa { get; set; }
        public string Dich { get; set; }
        public string MoTa { get; set; }
        public int? NgonNguId { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}

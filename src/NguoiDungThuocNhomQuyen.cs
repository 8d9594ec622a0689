/*
 * Entity row linking a user id to a permission-group id, with a property that resolves the group
 * from the shared security cache.
 */
using System.Linq;
using PSC.UseFul;

namespace QUADARIO.Security
{
    public class NguoiDungThuocNhomQuyen : Entity<NguoiDungThuocNhomQuyen>
    {
        #region Properties
        public int? Id { get; set; }
        public int? NguoiDungId { get; set; }
        public int? NhomQuyenId { get; set; }

        public NhomQuyen NhomQuyen
        {
            get
            {
                if (NhomQuyenId.HasValue)
                {
                    // The group is looked up on each read and not stored. SingleOrDefault gives
                    // null when no cached group matches and throws if more than one does.
                    return SecurityCache.NhomQuyens.Where(t => t.Id == NhomQuyenId).SingleOrDefault();
                }
                else
                    return null;
            }
        }

        #endregion

        #region Start
        public NguoiDungThuocNhomQuyen() { }
        public NguoiDungThuocNhomQuyen(bool defaults) : base(defaults) { }
        #endregion

    }
}

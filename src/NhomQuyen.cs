
/*
 * Permission-group entity that follows the same save pattern as the working groups. Each insert,
 * update or delete opens a unit of work, commits with Complete, then clears NhomQuyenKey, so the
 * cached group list that other entities read is rebuilt.
 */
namespace QUADARIO.Security
{
    public class NhomQuyen : Entity<NhomQuyen>
    {
        #region Properties
        public int? Id { get; set; }
        public string Ten { get; set; }
        public string MoTa { get; set; }
        public bool IsSystem { get; set; }
        public int? ThuocDonViId { get; set; }
        public int? AppId { get; set; }
        #endregion

        #region Overrides
        public override int Insert()
        {
            using (NDUnitOfWork _UnitOfWork = new NDUnitOfWork())
            {
                if (this.IsSystem)
                    this.ThuocDonViId = null;

                _UnitOfWork.Insert<NhomQuyen>(this);
                // Complete runs before the cache is cleared so that a reload sees the committed
                // row. An exception from Complete skips the clear.
                _UnitOfWork.Complete();
                SecurityCache.Clear("NhomQuyenKey");
                return this.Id.Value;
            }
        }

        public override void Update()
        {
            using (NDUnitOfWork _UnitOfWork = new NDUnitOfWork())
            {
                // Update applies the same rule as Insert, so switching a group to IsSystem also
                // drops its unit.
                if (this.IsSystem)
                    this.ThuocDonViId = null;

                _UnitOfWork.Update<NhomQuyen>(this);
                _UnitOfWork.Complete();
                SecurityCache.Clear("NhomQuyenKey");
            }
        }

        public override void Delete()
        {
            using (NDUnitOfWork _UnitOfWork = new NDUnitOfWork())
            {
                _UnitOfWork.Delete<NhomQuyen>(this);
                _UnitOfWork.Complete();
                SecurityCache.Clear("NhomQuyenKey");
            }
        }
        #endregion

        #region Start
        public NhomQuyen() { }
        public NhomQuyen(bool defaults) : base(defaults) { }
        #endregion
    }
}

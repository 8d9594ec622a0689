/*
 * Working-group entity that saves itself through its own NDUnitOfWork on each call and clears the
 * NhomLamViecKey cache entry after each committed change. Groups marked IsSystem are saved with no
 * owning unit.
 */
using System.Collections.Generic;
using PSC.UseFul;

namespace QUADARIO.Security
{
    public class NhomLamViec : Entity<NhomLamViec>
    {
        #region Properties
        public int? Id { get; set; }
        public string Ten { get; set; }
        public int? ThuocDonViId { get; set; }
        public int? AppId { get; set; }
        public bool IsSystem { get; set; }
        public List<NguoiDung> DanhSachNguoiDung { get; set; }
        #endregion

        #region Overrides
        public override int Insert()
        {
            using (NDUnitOfWork _UnitOfWork = new NDUnitOfWork())
            {
                // A system group must not belong to a unit, so ThuocDonViId is cleared on the
                // object itself before saving. The caller's instance still holds the null
                // afterwards.
                if (this.IsSystem)
                    this.ThuocDonViId = null;

                _UnitOfWork.Insert<NhomLamViec>(this);
                _UnitOfWork.Complete();
                SecurityCache.Clear("NhomLamViecKey");
                // Id.Value relies on the insert filling Id. If Id is still null, reading Value
                // throws InvalidOperationException.
                return this.Id.Value;
            }
        }

        public override void Update()
        {
            using (NDUnitOfWork _UnitOfWork = new NDUnitOfWork())
            {
                if (this.IsSystem)
                    this.ThuocDonViId = null;

                _UnitOfWork.Update<NhomLamViec>(this);
                _UnitOfWork.Complete();
                SecurityCache.Clear("NhomLamViecKey");
            }
        }

        public override void Delete()
        {
            using (NDUnitOfWork _UnitOfWork = new NDUnitOfWork())
            {
                _UnitOfWork.Delete<NhomLamViec>(this);
                _UnitOfWork.Complete();
                SecurityCache.Clear("NhomLamViecKey");
            }
        }
        #endregion

        #region Start
        public NhomLamViec() { }
        public NhomLamViec(bool defaults) : base(defaults) { }
        #endregion
    }
}

/*
 * Employee entity whose insert, update and delete run the base persistence first and then clear
 * the NhanVienKey cache entry, so later cached reads reload employee data.
 */
using System;

namespace QUADARIO.Security
{
    public class NhanVien : Entity<NhanVien>
    {
        #region Start
        public NhanVien() { }
        #endregion

        #region Overrides

        public override void Delete()
        {
            // The cache is cleared only after the base call returns. If the base call throws, the
            // entry is left as it was.
            base.Delete();
            SecurityCache.Clear("NhanVienKey");
        }

        public override int Insert()
        {
            // The base call supplies the new id, which is passed back to the caller unchanged.
            var id = base.Insert();
            SecurityCache.Clear("NhanVienKey");
            return id;
        }

        public override void Update()
        {
            base.Update();
            SecurityCache.Clear("NhanVienKey");
        }

        public NhanVien(bool defaults) : base(defaults) { }
        #endregion

        #region Properties

        public int? Id { get; set; }
        public int? NguoiDungId { get; set; }
        public int? PhongBanId { get; set; }
        public int? ChucVuId { get; set; }
        public string ChucVuText { get; set; }
        public int? ThuocDonViId { get; set; }
        public string LoaiChucVu { get; set; }
        public int? ThuTu { get; set; }
        public Guid? HRMHoSoOid { get; set; }
        public Guid? HRMBoPhanOid { get; set; }
        public Guid? HRMChucVuOid { get; set; }
        public bool? IsDelete { get; set; }
        //2021-05-20, Bổ sung thạm số xác định người đại diện phòng ban
        public bool? NguoiDaiDienPB { get; set; }
        #endregion
    }
}

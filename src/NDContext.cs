using System.Collections.Generic;

namespace QUADARIO.Security
{
    /// <summary>
    /// The repositories of the QUADARIO.Security database, one each, and its raw queries.
    /// </summary>
    public static class NDContext
    {
        public static NguoiDungs NguoiDungs { get; } = new NguoiDungs();
        public static PhongBans PhongBans { get; } = new PhongBans();
        public static NhanViens NhanViens { get; } = new NhanViens();
        public static ChucVus ChucVus { get; } = new ChucVus();
        public static DonViHanhChinhs DonViHanhChinhs { get; } = new DonViHanhChinhs();
        public static NhomLamViecs NhomLamViecs { get; } = new NhomLamViecs();
        public static NhomQuyens NhomQuyens { get; } = new NhomQuyens();
        public static NguoiDungThuocNhomQuyens NguoiDungThuocNhomQuyens { get; } = new NguoiDungThuocNhomQuyens();
        public static NguoiDungThamGiaNhoms NguoiDungThamGiaNhoms { get; } = new NguoiDungThamGiaNhoms();
        public static PhanQuyens PhanQuyens { get; } = new PhanQuyens();
        public static Menus Menus { get; } = new Menus();
        public static PhanMems PhanMems { get; } = new PhanMems();
        public static DonViPhanMems DonViPhanMems { get; } = new DonViPhanMems();
        public static NgonNgus NgonNgus { get; } = new NgonNgus();
        public static BanDichs BanDichs { get; } = new BanDichs();

        /// <summary>
        /// Rows as dynamic objects whose members are the column names; DBNull is read as null.
        /// </summary>
        public static IEnumerable<dynamic> Query(string sql, params object[] parms)
        {
            return new NDDb().Read(sql, parms);
        }
    }
}

using System;
using System.IO;

namespace QUADARIO.Security.Tests
{
    /// <summary>
    /// Each test starts from the shipped schema and its rows on the SQL Server stand-in: the
    /// databases are created once, then the rows that earlier tests made are deleted and the
    /// caches cleared.
    /// </summary>
    public abstract class DatabaseTest
    {
        private static bool created;

        private static readonly string[] Tables =
        {
            "NguoiDung", "LichSuNguoiDung", "PhongBan", "NhanVien", "ChucVu", "DonViHanhChinh", "NhomLamViec",
            "NguoiDungThamGiaNhom", "NhomQuyen", "NguoiDungThuocNhomQuyen", "PhanQuyen", "PhanMem", "DonViPhanMem",
        };

        protected DatabaseTest()
        {
            if (!created)
            {
                new NDDb().Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "QUADARIO.Security.sql")));
                new Db("HRM").Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HRM.Domain", "HRM.sql")));
                created = true;
            }
            foreach (var table in Tables)
                new NDDb().Execute("DELETE FROM [" + table + "]");
            new NDDb().Execute("DELETE FROM [Menu] WHERE [Id] <> 60");
            new Db("HRM").Execute("DELETE FROM [BoPhan]");
            SecurityCache.Clear();
        }
    }
}

using System;
using System.Configuration;
using System.IO;
using System.Reflection;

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
                KeepTheConfigurationUnderMono();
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

        /// <summary>
        /// Under Mono, the first HtmlEncode starts System.Web's runtime, which hands
        /// ConfigurationManager to a configuration system that, in a test AppDomain without an
        /// entry assembly, reads machine.config alone; the tests' App.config would be lost. The
        /// runtime is started here and the configuration system that reads App.config put back.
        /// </summary>
        private static void KeepTheConfigurationUnderMono()
        {
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            if (configSystem == null)
                return;
            var ownSystem = configSystem.GetValue(null);
            System.Web.HttpUtility.HtmlEncode("");
            configSystem.SetValue(null, ownSystem);
        }
    }
}

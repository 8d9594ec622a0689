/*
 * Checks what SecurityCache serves from the tables: which rows each cached list holds, in what
 * order, and when the lists reload. The second test sets out the reload rules. Raw SQL run through
 * Execute leaves a loaded list stale until its key, or the whole cache, is cleared. Insert and
 * Update through the entities refresh the list at once. Both tests assume they start on empty
 * tables with nothing cached.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace QUADARIO.Security.Tests
{
    public class CacheTests : DatabaseTest
    {
        [Fact]
        public void TheCachedListsHoldTheRowsInTheirOrder()
        {
            // Root has no CapTiepNhan (a cap of 0 maps to null) and ThuTu 0. The assertions below
            // expect it in neither PhongBans nor CapTiepNhan.
            foreach (var (ten, loai, cap, thuTu) in new[] { ("Trung tâm", "donvi", 5, 1), ("Huyện", "donvi", 2, 3), ("Root", "donvi", 0, 0), ("Tỉnh", "donvi", 1, 2), ("Văn phòng", "phongban", 0, 4) })
                new PhongBan { Ten = ten, Loai = loai, CapTiepNhan = cap == 0 ? (int?)null : cap, ThuTu = thuTu }.Insert();
            var vanPhong = NDContext.PhongBans.Single("Ten = @0", "Văn phòng");
            new NguoiDung("an@so.gov.vn", "An", "Lê", null, null, "x")
            {
                DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = vanPhong.Id } },
            }.Insert();
            new NguoiDung(null, "Bình", "Trần", null, null, "x")
            {
                DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = vanPhong.Id } },
            }.Insert();
            new DonViHanhChinh { Ten = "Xã", ThuTu = 2 }.Insert();
            new DonViHanhChinh { Ten = "Huyện", ThuTu = 1 }.Insert();

            // The expected order is neither the insertion order nor the ThuTu order (Trung tâm 1,
            // Tỉnh 2, Huyện 3).
            Assert.Equal(new[] { "Huyện", "Trung tâm", "Tỉnh", "Văn phòng" }, SecurityCache.PhongBans.Select(p => p.Ten));
            Assert.Equal("Văn phòng", SecurityCache.DicPhongBans[vanPhong.Id].Ten);
            // Expects the units that have a CapTiepNhan in ThuTu order, followed by one entry
            // named Cấp plus the name of each administrative unit, Huyện (ThuTu 1) before Xã.
            Assert.Equal(new[] { "Trung tâm", "Tỉnh", "Huyện", "Cấp Huyện", "Cấp Xã" }, SecurityCache.CapTiepNhan.Select(p => p.Ten));
            Assert.Equal(new int?[] { 5, 1, 2, 3, 4 }, SecurityCache.CapTiepNhan.Select(p => p.CapTiepNhan));
            // Only the row whose Loai is phongban.
            Assert.Equal(new[] { "Văn phòng" }, SecurityCache.ListPhongBans.Select(p => p.Ten));
            Assert.Equal(new[] { vanPhong.Id, vanPhong.Id }, SecurityCache.NhanViens.Select(n => n.PhongBanId));
            // Bình has no email and gets no key, though his staff record is in the same
            // department.
            Assert.Equal(new[] { "an@so.gov.vn" }, SecurityCache.LayDanhSachPhongBanTheoNguoiDung.Keys);
            Assert.Equal(new[] { "Văn phòng" }, SecurityCache.LayDanhSachPhongBanTheoNguoiDung["an@so.gov.vn"].Select(p => p.Ten));
            Assert.Equal(new[] { "Huyện", "Xã" }, SecurityCache.DonViHanhChinhs.Select(d => d.Ten));
        }

        [Fact]
        public void ACachedListReloadsOnlyAfterItsKeyIsCleared()
        {
            new PhongBan { Ten = "Phòng A" }.Insert();
            Assert.Single(SecurityCache.PhongBans);

            // This insert bypasses the entity, so the loaded list still has one row.
            NDContext.PhongBans.Execute("INSERT INTO PhongBan (Ten) VALUES (@0)", "Phòng B");
            Assert.Single(SecurityCache.PhongBans);

            // Clearing only PhongBanKey reloads this list; Clear() with no key below empties every
            // cached list.
            SecurityCache.Clear("PhongBanKey");
            Assert.Equal(2, SecurityCache.PhongBans.Count);

            NDContext.PhongBans.Execute("INSERT INTO PhongBan (Ten) VALUES (@0)", "Phòng C");
            SecurityCache.Clear();
            Assert.Equal(3, SecurityCache.PhongBans.Count);

            // An insert through the entity refreshes the list without any Clear.
            new PhongBan { Ten = "Phòng D" }.Insert();
            Assert.Equal(4, SecurityCache.PhongBans.Count);

            Assert.Empty(SecurityCache.NhanViens);
            new NhanVien { PhongBanId = 1 }.Insert();
            Assert.Single(SecurityCache.NhanViens);
            var nguoiDung = new NguoiDung("an@so.gov.vn", "An", "Lê", null, null, "x")
            {
                DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = 1 } },
            };
            // Inserting the user also inserts the staff record in its list, so the count goes to
            // 2.
            nguoiDung.Insert();
            Assert.Equal(2, SecurityCache.NhanViens.Count());
            var binh = new NguoiDung("binh@so.gov.vn", "Bình", "Trần", null, null, "x");
            binh.Insert();
            binh.DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = 1 } };
            // Bình was inserted without a staff record; Update inserts the one added afterwards,
            // giving 3.
            binh.Update();
            Assert.Equal(3, SecurityCache.NhanViens.Count());
        }
    }
}

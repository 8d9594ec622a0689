/*
 * Integration tests that seed rows, either through domain Insert calls or raw SQL, and then check
 * the static search methods on NguoiDung and PhongBan. Each test builds its own data, calls one
 * search with different keywords and filter arguments, and asserts which rows come back and what
 * fields they carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HRM.Domain;
using Xunit;

namespace QUADARIO.Security.Tests
{
    public class TimKiemTests : DatabaseTest
    {
        [Fact]
        public void TheDirectorsAreTheUsersOfTheGroupThatTheSettingNames()
        {
            var so = new PhongBan { Ten = "Sở Tư pháp", Loai = "donvi" };
            so.Insert();
            var phong = new PhongBan { Ten = "Văn phòng", Loai = "phongban", PhongBanParentId = so.Id };
            phong.Insert();
            var chiDao = new NhomQuyen { Ten = "Chỉ đạo" };
            chiDao.Insert();
            var khac = new NhomQuyen { Ten = "Chuyên viên" };
            khac.Insert();
            // An and Cường join the chiDao group and Bình joins the other. All three share the
            // same unit and department, so only group membership and the keyword separate them.
            foreach (var (email, ten, nhom) in new[] { ("an@stp.gov.vn", "An", chiDao), ("binh@stp.gov.vn", "Bình", khac), ("cuong@stp.gov.vn", "Cường", chiDao) })
            {
                new NguoiDung(email, ten, "Phạm Văn", null, null, "x")
                {
                    DonViId = so.Id,
                    DanhSachNhomQuyenCuaNguoiDung = new List<NhomQuyen> { nhom },
                    DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = phong.Id } },
                }.Insert();
            }

            // The expected names show that Ten is read back as the third constructor argument
            // followed by the second, e.g. "Phạm Văn" + "An".
            Assert.Equal(new[] { "Phạm Văn An", "Phạm Văn Cường" }, NguoiDung.LayDanhSachNguoiChiDao().Select(n => n.Ten).OrderBy(t => t));
            // "văn cường" spans the family and given names in lower case and still matches,
            // narrowed further by department and unit.
            Assert.Equal(new[] { "cuong@stp.gov.vn" }, NguoiDung.LayDanhSachNguoiChiDao("văn cường", phong.Id, so.Id).Select(n => n.Email));
            // "cuong" has no diacritics yet finds Cường. TenPB is filled from the employee's
            // department.
            Assert.Equal("Văn phòng", NguoiDung.LayDanhSachNguoiChiDao("cuong").Single().TenPB);
            // Bình's name matches, but he is not in the chiDao group, so nothing is returned.
            Assert.Empty(NguoiDung.LayDanhSachNguoiChiDao("bình"));
            // Passing the unit id as pbId returns nothing, because users are linked to that id
            // only through DonViId, not through their employee department.
            Assert.Empty(NguoiDung.LayDanhSachNguoiChiDao(pbId: so.Id));
        }

        [Fact]
        public void CustomersAreFoundByTheColumnThatTheTypeNames()
        {
            var caNhan = new NguoiDung("lan@gmail.com", "Lan", "Hoàng Thị", null, null, "x") { Loai = "khachhang", SoCMND = "012345678", IsToChuc = false };
            caNhan.Insert();
            var toChuc = new NguoiDung("info@abc.vn", "Công ty Lan Anh", "", null, null, "x") { Loai = "khachhang", MaSoThue = "0101234567", IsToChuc = true };
            toChuc.Insert();
            // Sets the student-code column directly in the table so the "masv" search has data.
            NDContext.NguoiDungs.Execute("UPDATE NguoiDung SET MaSinhVien = @0 WHERE Id = @1", "SV2024", caNhan.Id);

            // "cn" matches SoCMND by substring: "2345" lies inside "012345678".
            Assert.Equal(new[] { caNhan.Id }, NguoiDung.LayDanhSachKhachHang("2345", "cn").Select(k => k.Id));
            Assert.Equal(new[] { toChuc.Id }, NguoiDung.LayDanhSachKhachHang("0101234567", "tc").Select(k => k.Id));
            // "lan" occurs in both customers' names. "cnht" keeps only the individual and "tcht"
            // only the organisation.
            Assert.Equal(new[] { caNhan.Id }, NguoiDung.LayDanhSachKhachHang("lan", "cnht").Select(k => k.Id));
            Assert.Equal(new[] { toChuc.Id }, NguoiDung.LayDanhSachKhachHang("lan", "tcht").Select(k => k.Id));
            Assert.Equal(new[] { caNhan.Id }, NguoiDung.LayDanhSachKhachHang("2024", "masv").Select(k => k.Id));
            // With an unrecognised type, both customers come back even though neither contains the
            // keyword.
            Assert.Equal(2, NguoiDung.LayDanhSachKhachHang("bất kỳ").Count());
            Assert.Empty(NguoiDung.LayDanhSachKhachHang("", "cn"));
            var tim = NguoiDung.LayDanhSachKhachHang("012345678", "cn").Single();
            Assert.Equal("Hoàng Thị Lan", tim.TenHienThi);
            Assert.False(tim.IsToChuc);
        }

        [Fact]
        public void HrmDepartmentsAreFoundByPartOfTheirNameUnlessDeleted()
        {
            var oid = Guid.NewGuid();
            // The second row has a non-null GCRecord and must be left out.
            HRMContext.Query("INSERT INTO BoPhan (Oid, TenBoPhan, GCRecord) VALUES (@0, @1, NULL), (@2, @3, 1)", oid, "Phòng Nhân sự", Guid.NewGuid(), "Phòng Nhân sự cũ");

            var ketQua = NguoiDung.LayDanhSachPhongBan("nhân sự").Single();

            Assert.Equal(oid, ketQua.PhongBanGuidId);
            Assert.Equal("Phòng Nhân sự", ketQua.TenPB);
            Assert.Empty(NguoiDung.LayDanhSachPhongBan(""));
        }

        [Fact]
        public void ReceivingDepartmentsMatchAnyWordOfTheKeywordWithinTheirUnit()
        {
            var hanoi = new DonViHanhChinh { Ten = "Hà Nội" };
            hanoi.Insert();
            var hue = new DonViHanhChinh { Ten = "Huế" };
            hue.Insert();
            new PhongBan { Ten = "Phòng Tiếp nhận", ThuocDonViId = hanoi.Id }.Insert();
            new PhongBan { Ten = "Bộ phận Một cửa", ThuocDonViId = hue.Id }.Insert();
            new PhongBan { Ten = "Phòng Kế toán", ThuocDonViId = hue.Id }.Insert();

            // The keyword is split into words, and a name matching any one word qualifies; "Phòng
            // Kế toán" shares none and is excluded.
            var ketQua = PhongBan.LayDanhSachPhongBanNhan("tiếp nhận một cửa").ToList();

            Assert.Equal(new[] { "Phòng Tiếp nhận", "Bộ phận Một cửa" }, ketQua.Select(p => p.Ten));
            Assert.Equal(new[] { "Hà Nội", "Huế" }, ketQua.Select(p => p.TenDonVi));
            // The second argument limits results to departments of that unit.
            Assert.Equal(new[] { "Bộ phận Một cửa" }, PhongBan.LayDanhSachPhongBanNhan("tiếp nhận một cửa", hue.Id).Select(p => p.Ten));
            Assert.Empty(PhongBan.LayDanhSachPhongBanNhan(""));
        }
    }
}

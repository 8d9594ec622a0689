/*
 * Covers PhongBan rows: how their app links are written and rewritten, the soft delete that
 * spreads to staff records and users, and the listing rules. Insert and Update also write the
 * department's DonViPhanMem rows from DanhSachPhanMem. Delete only sets flags. The All and Paged
 * listings hide the department named "Root", and a user's departments are found through the staff
 * records.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace QUADARIO.Security.Tests
{
    public class PhongBanTests : DatabaseTest
    {
        private static PhanMem PhanMemMoi(string ten)
        {
            // Creates a top-level app entry to link departments to.
            var phanMem = new PhanMem { Ten = ten, Loai = "app" };
            phanMem.Insert();
            return phanMem;
        }

        [Fact]
        public void ADepartmentIsWrittenWithItsSoftwareLinksAndReadBack()
        {
            var vanBan = PhanMemMoi("Văn bản");
            var hoSo = PhanMemMoi("Hồ sơ");
            var phongBan = new PhongBan { Ten = "Văn phòng", Loai = "phongban", DanhSachPhanMem = new List<PhanMem> { vanBan, hoSo } };
            // Insert returns the new department id, which is used for reading back.
            var id = phongBan.Insert();

            var saved = NDContext.PhongBans.Single(id);
            // The link rows follow the order of DanhSachPhanMem.
            Assert.Equal(new[] { vanBan.Id, hoSo.Id }, saved.DonViPhanMems.Select(d => d.AppId));

            saved.Ten = "Văn phòng Sở";
            // Update replaces the whole link set: vanBan's link must be gone afterwards.
            saved.DanhSachPhanMem = new List<PhanMem> { hoSo };
            saved.Update();

            saved = NDContext.PhongBans.Single(id);
            Assert.Equal("Văn phòng Sở", saved.Ten);
            Assert.Equal(new[] { hoSo.Id }, saved.DonViPhanMems.Select(d => d.AppId));
            // A missing id reads back as null, not as an error.
            Assert.Null(NDContext.PhongBans.Single(id + 1));
        }

        [Fact]
        public void DeletingADepartmentMarksItItsStaffAndTheirUsersAsDeleted()
        {
            var phongBan = new PhongBan { Ten = "Phòng Kế toán" };
            phongBan.Insert();
            // This user has no staff record in the department, so the delete must leave the user
            // untouched.
            new NguoiDung("chi@so.gov.vn", "Chi", "Lê", null, null, "x").Insert();
            var nguoiDungId = new NguoiDung("dung@so.gov.vn", "Dũng", "Võ", null, null, "x")
            {
                DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = phongBan.Id } },
            }.Insert();

            phongBan.Delete();

            // The department row stays, flagged IsDelete.
            Assert.True(NDContext.PhongBans.Single(phongBan.Id).IsDelete);
            Assert.True(NDContext.NhanViens.Single("NguoiDungId = @0", nguoiDungId).IsDelete);
            // Users are listed by Id: the first user keeps DaXoa null, and the user with a staff
            // record in the department gets true.
            Assert.Equal(new bool?[] { null, true }, NDContext.NguoiDungs.All(orderBy: "Id").Select(n => n.DaXoa));
        }

        [Fact]
        public void ListsLeaveRootOutAndFindTheDepartmentsOfAUser()
        {
            foreach (var ten in new[] { "Root", "Phòng A", "Phòng B", "Phòng C" })
                new PhongBan { Ten = ten }.Insert();
            var phongB = NDContext.PhongBans.Single("Ten = @0", "Phòng B");
            var nguoiDungId = new NguoiDung("e@so.gov.vn", "E", "Hồ", null, null, "x")
            {
                DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = phongB.Id } },
            }.Insert();

            // The department named Root is left out of the listing.
            Assert.Equal(new[] { "Phòng A", "Phòng B", "Phòng C" }, NDContext.PhongBans.All(orderBy: "Id").Select(p => p.Ten));
            // Page 0 is the first page. Of its two rows, one is Root and is dropped, so only Phòng
            // A is left.
            Assert.Equal(new[] { "Phòng A" }, NDContext.PhongBans.Paged(out int total, orderBy: "Id", page: 0, pageSize: 2).Select(p => p.Ten));
            // The total still counts Root, so it is 4.
            Assert.Equal(4, total);
            // Both lookups go from the user through the staff record to Phòng B.
            Assert.Equal(new[] { "Phòng B" }, PhongBan.LayDanhSachPhongBanNguoiDung(nguoiDungId).Select(p => p.Ten));
            Assert.Equal(new[] { "Phòng B" }, NDContext.PhongBans.LayDanhSachPhongBanTheoNguoiDung(nguoiDungId).Select(p => p.Ten));
        }
    }
}

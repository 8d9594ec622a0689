/*
 * Checks NguoiDung's save rules against the database. Insert writes the user with its
 * permission-group, working-group and staff-record links, and derives the login name and the MD5
 * password. Update records logins, replaces the links with the lists given, and resets or changes
 * the password according to its flags. Delete leaves a history behind. The read side fills the
 * department fields and builds the recipient lists for pickers. NguoiDungMoi gives each test a
 * user in unit 3 with the password secret unless told otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using PSC.UseFul;
using Xunit;

namespace QUADARIO.Security.Tests
{
    public class NguoiDungTests : DatabaseTest
    {
        private static NguoiDung NguoiDungMoi(string email, string matKhau = "secret")
        {
            // DonViId 3 is what the link-replacement test expects as ThuocDonViId on the staff
            // records.
            return new NguoiDung(email, "An", "Nguyễn Văn", "0901", "ThS", matKhau) { DonViId = 3 };
        }

        [Fact]
        public void AUserIsInsertedWithItsLinksUpdatedOnLoginAndDeletedWithHistory()
        {
            var nhomQuyen = new NhomQuyen { Ten = "Quản trị" };
            nhomQuyen.Insert();
            var nhomLamViec = new NhomLamViec { Ten = "Tổ soạn thảo" };
            nhomLamViec.Insert();
            var nguoiDung = NguoiDungMoi("an.nguyen@so.gov.vn");
            nguoiDung.DanhSachNhomQuyenCuaNguoiDung = new List<NhomQuyen> { nhomQuyen };
            nguoiDung.DanhSachNhomLamViecCuaNguoiDung = new List<NhomLamViec> { nhomLamViec };
            nguoiDung.DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = 8 } };

            // This single Insert also writes the link rows and the staff record from the three
            // lists set above.
            var id = nguoiDung.Insert();

            var saved = NDContext.NguoiDungs.Single(id);
            // The login name is the part of the email before the @.
            Assert.Equal("an.nguyen", saved.TenDangNhap);
            // Only the MD5 of the password is stored.
            Assert.Equal("secret".AsEncodeMD5(), saved.MatKhau);
            // Users who are not customers get no registration date; compare
            // ACustomerGetsItsRegistrationDate.
            Assert.Null(saved.NgayDangKy);
            // Reading back fills both the link rows and the groups they point to.
            Assert.Equal(new int?[] { nhomQuyen.Id }, saved.DanhSachNguoiDungThuocNhomQuyenCuaNguoiDung.Select(l => l.NhomQuyenId));
            Assert.Equal(new[] { "Quản trị" }, saved.DanhSachNhomQuyenCuaNguoiDung.Select(n => n.Ten));
            Assert.Equal(new[] { "Tổ soạn thảo" }, saved.DanhSachNhomLamViecCuaNguoiDung.Select(n => n.Ten));
            Assert.Equal(new int?[] { nhomLamViec.Id }, saved.DanhSachNguoiThamGiaNhomCuaNguoiDung.Select(l => l.NhomLamViecId));
            Assert.Equal(new int?[] { 8 }, saved.DanhSachThongTinNhanVienCuaNguoiDung.Select(n => n.PhongBanId));

            // An Update with UpdateLogin set records the Đăng nhập history entry, the first one
            // expected below.
            saved.UpdateLogin = true;
            saved.DangOnline = true;
            saved.Update();
            Assert.True(NDContext.NguoiDungs.Single(id).DangOnline);

            saved.Delete();
            Assert.Null(NDContext.NguoiDungs.Single(id));
            // The history outlives the user: Đăng nhập, then Xóa, ordered by Id. A top of 0 means
            // no limit.
            Assert.Equal(new[] { "Đăng nhập", "Xóa" }, new LichSuNguoiDungs().All("NguoiDungId = @0", "Id", 0, id).Select(l => l.ThucHien));
        }

        [Fact]
        public void WithoutAnEmailTheLoginNameIsTheInitialsAndTheNameWithoutMarks()
        {
            // With a null or empty email, the name is the initials of the family names followed by
            // the given name without marks: Nguyễn Văn gives NV and Đỗ Thị gives DT.
            Assert.Equal("NV An", new NguoiDung(null, "An", "Nguyễn Văn", null, null, "x").TenDangNhap);
            Assert.Equal("DT Duc", new NguoiDung("", "Đức", "Đỗ Thị", null, null, "x").TenDangNhap);
        }

        [Fact]
        public void ACustomerGetsItsRegistrationDate()
        {
            var khachHang = NguoiDungMoi("kh@congty.vn");
            khachHang.Loai = "khachhang";

            // Loai khachhang makes Insert set NgayDangKy.
            Assert.NotNull(NDContext.NguoiDungs.Single(khachHang.Insert()).NgayDangKy);
        }

        [Fact]
        public void PasswordsAreResetToTheNewOneOrTheDefaultAndChangedOnlyWithTheOldOne()
        {
            var id = NguoiDungMoi("an@so.gov.vn").Insert();
            var nguoiDung = NDContext.NguoiDungs.Single(id);

            nguoiDung.ResetPassword = true;
            nguoiDung.MatKhauMoi = "moi";
            // With ResetPassword set, MatKhauMoi becomes the new password.
            nguoiDung.Update();
            Assert.Equal("moi".AsEncodeMD5(), NDContext.NguoiDungs.Single(id).MatKhau);

            // With no new password, the reset falls back to Abc@123, as the next assertion
            // expects.
            nguoiDung.MatKhauMoi = null;
            nguoiDung.Update();
            Assert.Equal("Abc@123".AsEncodeMD5(), NDContext.NguoiDungs.Single(id).MatKhau);

            // Re-read to start the change-password path from a fresh object.
            nguoiDung = NDContext.NguoiDungs.Single(id);
            nguoiDung.UpdatePasss = true;
            nguoiDung.MatKhauCu = "sai";
            nguoiDung.MatKhauMoi = "khac";
            // The old password is wrong, so Update throws and the stored hash stays as it was.
            Assert.Throws<BusinessLayerException>(() => nguoiDung.Update());
            Assert.Equal("Abc@123".AsEncodeMD5(), NDContext.NguoiDungs.Single(id).MatKhau);

            nguoiDung.MatKhauCu = "Abc@123";
            // With the right old password, the change goes through.
            nguoiDung.Update();
            Assert.Equal("khac".AsEncodeMD5(), NDContext.NguoiDungs.Single(id).MatKhau);
        }

        [Fact]
        public void AnUpdateReplacesTheGroupLinksAndStaffRecordsGiven()
        {
            var cu = new NhomQuyen { Ten = "Cũ" };
            cu.Insert();
            var moi = new NhomQuyen { Ten = "Mới" };
            moi.Insert();
            var nhom = new NhomLamViec { Ten = "Nhóm" };
            nhom.Insert();
            var nguoiDung = NguoiDungMoi("an@so.gov.vn");
            nguoiDung.DanhSachNhomQuyenCuaNguoiDung = new List<NhomQuyen> { cu };
            nguoiDung.DanhSachNhomLamViecCuaNguoiDung = new List<NhomLamViec> { nhom };
            nguoiDung.DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = 1 } };
            var id = nguoiDung.Insert();

            // Update replaces the links with these lists: the old group goes, the empty
            // working-group list leaves no link row, and the staff record is swapped for one in
            // department 2.
            nguoiDung.DanhSachNhomQuyenCuaNguoiDung = new List<NhomQuyen> { moi };
            nguoiDung.DanhSachNhomLamViecCuaNguoiDung = new List<NhomLamViec>();
            nguoiDung.DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = 2 } };
            nguoiDung.Update();

            var saved = NDContext.NguoiDungs.Single(id);
            Assert.Equal(new[] { "Mới" }, saved.DanhSachNhomQuyenCuaNguoiDung.Select(n => n.Ten));
            Assert.Empty(saved.DanhSachNguoiThamGiaNhomCuaNguoiDung);
            var nhanVien = Assert.Single(saved.DanhSachThongTinNhanVienCuaNguoiDung);
            Assert.Equal(2, nhanVien.PhongBanId);
            // The new staff record takes ThuocDonViId from the user's DonViId of 3.
            Assert.Equal(3, nhanVien.ThuocDonViId);
        }

        [Fact]
        public void UsersAreReadWithTheirDepartmentsAndListedForPickers()
        {
            var phongBan = new PhongBan { Ten = "Văn phòng", Loai = "phongban" };
            phongBan.Insert();
            var an = NguoiDungMoi("an@so.gov.vn");
            an.DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = phongBan.Id } };
            var anId = an.Insert();
            var binhId = NguoiDungMoi("binh@so.gov.vn").Insert();
            new NhomLamViec { Ten = "Tổ công tác" }.Insert();
            // Backdating an's CreatedOn is what puts binh before an in SecurityCache.NguoiDungs
            // below.
            NDContext.NguoiDungs.Execute("UPDATE NguoiDung SET CreatedOn = @0 WHERE Id = @1", new System.DateTime(2020, 1, 1), anId);

            var all = NDContext.NguoiDungs.All(orderBy: "Id").ToList();
            // A user with no staff record gets PhongBanId 0 and a null TenPhongBan.
            Assert.Equal(new[] { phongBan.Id.Value, 0 }, all.Select(n => n.PhongBanId));
            Assert.Equal(new[] { "Văn phòng", null }, all.Select(n => n.TenPhongBan));
            // The sum of two positive ids is larger than either of them, so no row has that key
            // and Single gives null.
            Assert.Null(NDContext.NguoiDungs.Single(anId + binhId));
            Assert.Equal(new int?[] { binhId, anId }, SecurityCache.NguoiDungs.Keys);

            // For an, the list holds the other user first, then the department and the working
            // group, each with Email chuaco and a capitalized type label; an himself is left out.
            var nhan = NguoiDung.LayDanhSachNguoiDungPhongBanNhomLamViec("an@so.gov.vn", true, true).ToList();
            Assert.Equal(new[] { "binh@so.gov.vn", "chuaco", "chuaco" }, nhan.Select(n => n.Email));
            Assert.Equal(new[] { "NGƯỜI DÙNG", "PHÒNG BAN", "NHÓM LÀM VIỆC" }, nhan.Select(n => n.TenLoai));
            // With both flags false, only the other user remains.
            Assert.Single(NguoiDung.LayDanhSachNguoiDungPhongBanNhomLamViec("an@so.gov.vn", false, false));
        }
    }
}

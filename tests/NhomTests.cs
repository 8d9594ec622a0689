/*
 * Covers permission groups (NhomQuyen), work groups (NhomLamViec) and positions (ChucVu): how they
 * are linked to users on insert, found again through those users, and mirrored in SecurityCache. A
 * user is inserted together with the group lists and staff records that join it to them. The
 * lookups then run by user id and by login name. Changes made with Update and Delete must appear
 * in the SecurityCache lists, which hold only the rows made in each case. System groups are
 * checked to come back with no owning unit.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace QUADARIO.Security.Tests
{
    public class NhomTests : DatabaseTest
    {
        /// <summary>
        /// Creates a user in exactly one permission group and one work group, with the given staff
        /// records (possibly none), and returns the new id from Insert.
        /// </summary>
        private static int NguoiDungTrongNhom(string email, NhomQuyen nhomQuyen, NhomLamViec nhomLamViec, params NhanVien[] nhanViens)
        {
            return new NguoiDung(email, "An", "Nguyễn Văn", null, null, "x")
            {
                DanhSachNhomQuyenCuaNguoiDung = new List<NhomQuyen> { nhomQuyen },
                DanhSachNhomLamViecCuaNguoiDung = new List<NhomLamViec> { nhomLamViec },
                DanhSachThongTinNhanVienCuaNguoiDung = nhanViens.ToList(),
            }.Insert();
        }

        [Fact]
        public void GroupsAndPositionsAreWrittenAndFoundThroughTheirMembers()
        {
            var nhomQuyen = new NhomQuyen { Ten = "Văn thư", ThuocDonViId = 2 };
            nhomQuyen.Insert();
            var nhomLamViec = new NhomLamViec { Ten = "Tổ tiếp dân", ThuocDonViId = 2 };
            nhomLamViec.Insert();
            var chucVu = new ChucVu { Ten = "Chuyên viên" };
            chucVu.Insert();
            // The position reaches the user only through the staff record's ChucVuId.
            var id = NguoiDungTrongNhom("an@so.gov.vn", nhomQuyen, nhomLamViec, new NhanVien { ChucVuId = chucVu.Id });

            // Permission groups can be looked up by user id or by the full email.
            Assert.Equal(new[] { "Văn thư" }, NDContext.NhomQuyens.LayDanhSachNhomQuyenTheoNguoiDung(id).Select(n => n.Ten));
            Assert.Equal(new[] { "Văn thư" }, NDContext.NhomQuyens.LayDanhSachNhomQuyenTheoNguoiDung("an@so.gov.vn").Select(n => n.Ten));
            Assert.Equal(new[] { "Tổ tiếp dân" }, NDContext.NhomLamViecs.LayDanhSachNhomLamViecTheoNguoiDung(id).Select(n => n.Ten));
            // The work group read back from the database lists its members, holding just this
            // user.
            Assert.Equal(new int?[] { id }, NDContext.NhomLamViecs.Single(nhomLamViec.Id).DanhSachNguoiDung.Select(n => n.Id));
            Assert.Equal(new[] { "Chuyên viên" }, ChucVu.LayDanhSachChucVuNguoiDung(id).Select(c => c.Ten));
            // The user's own link rows carry the linked NhomQuyen, so its name can be read without
            // a second query.
            Assert.Equal("Văn thư", NDContext.NguoiDungs.Single(id).DanhSachNguoiDungThuocNhomQuyenCuaNguoiDung.Single().NhomQuyen.Ten);

            nhomQuyen.Ten = "Văn thư đơn vị";
            nhomQuyen.Update();
            nhomLamViec.Ten = "Tổ một cửa";
            nhomLamViec.Update();
            chucVu.Ten = "Chuyên viên chính";
            chucVu.Update();
            // Every cache list shows the renamed value, so each Update must reach the cache.
            Assert.Equal(new[] { "Văn thư đơn vị" }, SecurityCache.NhomQuyens.Select(n => n.Ten));
            Assert.Equal(new[] { "Tổ một cửa" }, SecurityCache.NhomLamViecs.Select(n => n.Ten));
            Assert.Equal(new[] { "Chuyên viên chính" }, SecurityCache.ChucVus.Select(c => c.Ten));

            nhomQuyen.Delete();
            nhomLamViec.Delete();
            chucVu.Delete();
            // After Delete, the cache lists are empty, not just stale.
            Assert.Empty(SecurityCache.NhomQuyens);
            Assert.Empty(SecurityCache.NhomLamViecs);
            Assert.Empty(SecurityCache.ChucVus);
        }

        [Fact]
        public void ASystemGroupBelongsToNoUnit()
        {
            // The permission group is a system group from its first insert, while the work group
            // only becomes one through a later Update.
            var nhomQuyen = new NhomQuyen { Ten = "Hệ thống", ThuocDonViId = 2, IsSystem = true };
            nhomQuyen.Insert();
            var nhomLamViec = new NhomLamViec { Ten = "Hệ thống", ThuocDonViId = 2 };
            nhomLamViec.Insert();
            nhomLamViec.IsSystem = true;
            nhomLamViec.Update();

            // Both read back with no ThuocDonViId even though 2 was written, whether IsSystem was
            // set on insert or on update.
            Assert.Null(NDContext.NhomQuyens.Single(nhomQuyen.Id).ThuocDonViId);
            Assert.Null(NDContext.NhomLamViecs.Single(nhomLamViec.Id).ThuocDonViId);
        }

        [Fact]
        public void GroupsAreFoundByLoginNameAndNotForAnUnknownUserOrOneWithoutStaffRecords()
        {
            var nhomQuyen = new NhomQuyen { Ten = "Lãnh đạo" };
            nhomQuyen.Insert();
            var nhomLamViec = new NhomLamViec { Ten = "Ban" };
            nhomLamViec.Insert();
            var id = NguoiDungTrongNhom("binh.tran@so.gov.vn", nhomQuyen, nhomLamViec);

            // The part of the email before the @ is enough to find the user's groups.
            Assert.Equal(new[] { "Lãnh đạo" }, NDContext.NhomQuyens.LayDanhSachNhomQuyenTheoNguoiDung("binh.tran").Select(n => n.Ten));
            // An unknown login name yields an empty list, not an error.
            Assert.Empty(NDContext.NhomQuyens.LayDanhSachNhomQuyenTheoNguoiDung("khong.co"));
            // A user with no staff records has no positions.
            Assert.Empty(ChucVu.LayDanhSachChucVuNguoiDung(id));
        }
    }
}

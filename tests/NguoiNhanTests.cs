/*
 * Checks NguoiDung.LayDanhSachNguoiNhan against one fixed tree of units, departments, users and a
 * work group built in the constructor. Most cases call it in two forms, with a single pbId and
 * with a comma-separated pbIds string, and expect the same rows from both unless the difference is
 * the point of the case. Results go through Ten, which turns each DropdownDataSelect into
 * "kind:name", so row order counts in every assertion. The type argument chooses what is searched
 * (users, departments, units, groups or a mix), and the keyword is matched as a phrase without
 * regard to case.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace QUADARIO.Security.Tests
{
    /// <summary>
    /// A unit with two departments, a unit under it, a department not in use and a group of
    /// departments; three users with staff records, one of them barred from login, and a work
    /// group.
    /// </summary>
    public class NguoiNhanTests : DatabaseTest
    {
        /// <summary>
        /// so is the only root unit. toChuc, hanhChinh, trungTam and khongDung hang from it, and
        /// nhomPhong has no parent at all and reaches so only through its group parent.
        /// </summary>
        private readonly PhongBan so, toChuc, hanhChinh, trungTam, khongDung, nhomPhong;
        /// <summary>
        /// Ids returned by NguoiDung.Insert for the three users.
        /// </summary>
        private readonly int an, binh, khang;
        private readonly NhomLamViec toAnNinh;

        public NguoiNhanTests()
        {
            so = PhongBanMoi("Sở Nội vụ", "donvi", null);
            // toChuc is the only department flagged IsNhanHSLienThong.
            toChuc = PhongBanMoi("Phòng Tổ chức", "phongban", so.Id, lienThong: true);
            hanhChinh = PhongBanMoi("Phòng Hành chính", "phongban", so.Id);
            trungTam = PhongBanMoi("Trung tâm Tổ chức An toàn", "donvi", so.Id);
            // khongDung's name contains "Tổ chức" just as toChuc's does, so every search for that
            // phrase also shows that rows flagged IsNotUse are left out.
            khongDung = PhongBanMoi("Phòng Tổ chức cũ", "phongban", so.Id, khongDung: true);
            nhomPhong = PhongBanMoi("Nhóm Tổ chức", "nhom", null);
            // PhongBanMoi takes no group parent, so it is set after the insert and written back
            // with Update.
            nhomPhong.PhongBanTheoNhomParentId = so.Id;
            nhomPhong.Update();
            toAnNinh = new NhomLamViec { Ten = "Tổ An ninh", ThuocDonViId = so.Id };
            toAnNinh.Insert();
            an = NguoiDungMoi("an@so.gov.vn", "Nguyễn Văn", "An", toChuc);
            binh = NguoiDungMoi("binh@so.gov.vn", "Trần Thị", "Bình", hanhChinh);
            // khang sits in the same department as an, so a filter on toChuc cannot tell them
            // apart by department alone.
            khang = NguoiDungMoi("khang@so.gov.vn", "Lê An", "Khang", toChuc);
            var nguoiKhang = NDContext.NguoiDungs.Single(khang);
            // khang is barred from login only after the insert. User searches such as nd-all and
            // ndpbdv with "an" then leave khang out, while the member list built by nhomndphong
            // still names khang.
            nguoiKhang.KhongChoDangNhap = true;
            nguoiKhang.Update();
            // binh alone gets a permission group row; no other user in this fixture has one.
            new NguoiDungThuocNhomQuyen { NguoiDungId = binh, NhomQuyenId = 13 }.Insert();
        }

        /// <summary>
        /// Inserts a department with the given name, kind ("donvi", "phongban" or "nhom") and
        /// parent, with the two flags off unless asked.
        /// </summary>
        private static PhongBan PhongBanMoi(string ten, string loai, int? chaId, bool lienThong = false, bool khongDung = false)
        {
            var phongBan = new PhongBan { Ten = ten, Loai = loai, PhongBanParentId = chaId, IsNhanHSLienThong = lienThong, IsNotUse = khongDung };
            phongBan.Insert();
            return phongBan;
        }

        /// <summary>
        /// The constructor takes the given name before the family name, yet the results show the
        /// family name first: ho "Nguyễn Văn" and ten "An" come back as one Ten "Nguyễn Văn An".
        /// Each user belongs to unit so and work group toAnNinh and has one staff record in the
        /// given department, and Insert returns the new id.
        /// </summary>
        private int NguoiDungMoi(string email, string ho, string ten, PhongBan phongBan)
        {
            return new NguoiDung(email, ten, ho, null, null, "x")
            {
                DonViId = so.Id,
                DanhSachNhomLamViecCuaNguoiDung = new List<NhomLamViec> { toAnNinh },
                DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = phongBan.Id } },
            }.Insert();
        }

        /// <summary>
        /// Takes the first non-null of Ten, TenNhom, TenPB and TenDonVi. A group row from
        /// nhomndphong carries its member names in Ten, so those win over TenNhom. A null or empty
        /// Loai leaves a bare colon, as in ":Nhóm Tổ chức".
        /// </summary>
        private static IEnumerable<string> Ten(IEnumerable<DropdownDataSelect> ketQua)
        {
            return ketQua.Select(d => d.Loai + ":" + (d.Ten ?? d.TenNhom ?? d.TenPB ?? d.TenDonVi));
        }

        [Fact]
        public void UsersArePickedByAPhraseOfTheirNameInBothForms()
        {
            // The lower-case phrase "văn an" still finds an. khang ("Lê An Khang", also in toChuc)
            // is not returned, because "văn" is not in that name.
            var theoPhong = NguoiDung.LayDanhSachNguoiNhan(keyword: "văn an", type: "nd", pbId: toChuc.Id).Single();
            // The list form takes two department ids and still yields the single row for an.
            var theoDanhSach = NguoiDung.LayDanhSachNguoiNhan(keyword: "Văn An", type: "nd", pbIds: toChuc.Id + "," + hanhChinh.Id).Single();
            // A stray double quote inside the keyword does not stop the match.
            Assert.Equal(an, NguoiDung.LayDanhSachNguoiNhan(keyword: "văn \"an", type: "nd", pbId: toChuc.Id).Single().NguoiDungId);

            foreach (var nguoi in new[] { theoPhong, theoDanhSach })
            {
                Assert.Equal(an, nguoi.NguoiDungId);
                Assert.Equal("Nguyễn Văn An", nguoi.Ten);
                Assert.Equal("nguoidung", nguoi.Loai);
                Assert.Equal(toChuc.Id, nguoi.PhongBanId);
                Assert.Equal("Phòng Tổ chức", nguoi.TenPB);
                Assert.Equal(so.Id, nguoi.DonViId);
                Assert.Equal("Sở Nội vụ", nguoi.TenDonVi);
            }
        }

        [Fact]
        public void EveryTypeReturnsTheRowsItsQuerySelects()
        {
            // A null and an empty pbIds must both behave as no department filter, so every case
            // runs once for each.
            foreach (var pbIds in new[] { null, "" })
            {
                // Each entry holds the pbId form and the pbIds form of one type. dvpb also gets
                // the unit so.Id, and the last entry passes no type at all.
                var cases = new Dictionary<string, IEnumerable<DropdownDataSelect>[]>
                {
                    ["nd-all"] = new[] { NguoiDung.LayDanhSachNguoiNhan(keyword: "x", type: "nd-all", pbId: null), NguoiDung.LayDanhSachNguoiNhan(keyword: "x", type: "nd-all", pbIds: pbIds) },
                    ["pb"] = new[] { NguoiDung.LayDanhSachNguoiNhan(keyword: "tổ chức", type: "pb", pbId: null), NguoiDung.LayDanhSachNguoiNhan(keyword: "tổ chức", type: "pb", pbIds: pbIds) },
                    ["dvpblt"] = new[] { NguoiDung.LayDanhSachNguoiNhan(keyword: "tổ chức", type: "dvpblt", pbId: null), NguoiDung.LayDanhSachNguoiNhan(keyword: "tổ chức", type: "dvpblt", pbIds: pbIds) },
                    ["dv"] = new[] { NguoiDung.LayDanhSachNguoiNhan(keyword: "sở", type: "dv", pbId: null), NguoiDung.LayDanhSachNguoiNhan(keyword: "sở", type: "dv", pbIds: pbIds) },
                    ["dvpb"] = new[] { NguoiDung.LayDanhSachNguoiNhan(keyword: "tổ chức", type: "dvpb", pbId: null, dvId: so.Id), NguoiDung.LayDanhSachNguoiNhan(keyword: "tổ chức", type: "dvpb", pbIds: pbIds, dvId: so.Id) },
                    ["ndpbdv"] = new[] { NguoiDung.LayDanhSachNguoiNhan(keyword: "an", type: "ndpbdv", pbId: null), NguoiDung.LayDanhSachNguoiNhan(keyword: "an", type: "ndpbdv", pbIds: pbIds) },
                    [""] = new[] { NguoiDung.LayDanhSachNguoiNhan(keyword: "bình", pbId: null), NguoiDung.LayDanhSachNguoiNhan(keyword: "bình", pbIds: pbIds) },
                };
                // nd-all returns every user who can log in whatever the keyword: "x" is in neither
                // name, and only khang is missing. pb and dvpblt return toChuc and trungTam, but
                // not khongDung (not in use) or nhomPhong (a group). dvpb reports toChuc with kind
                // "donvi". The default type finds users only.
                var expected = new Dictionary<string, string[]>
                {
                    ["nd-all"] = new[] { "nguoidung:Nguyễn Văn An", "nguoidung:Trần Thị Bình" },
                    ["pb"] = new[] { "phongban:Phòng Tổ chức", "donvi:Trung tâm Tổ chức An toàn" },
                    ["dvpblt"] = new[] { "phongban:Phòng Tổ chức", "donvi:Trung tâm Tổ chức An toàn" },
                    ["dv"] = new[] { "donvi:Sở Nội vụ" },
                    ["dvpb"] = new[] { "donvi:Phòng Tổ chức", "donvi:Trung tâm Tổ chức An toàn" },
                    ["ndpbdv"] = new[] { "nguoidung:Nguyễn Văn An", "donvi:Trung tâm Tổ chức An toàn" },
                    [""] = new[] { "nguoidung:Trần Thị Bình" },
                };
                // Each type must give the expected names in the expected order from both calls.
                foreach (var type in cases.Keys)
                    foreach (var ketQua in cases[type])
                        Assert.Equal(expected[type], Ten(ketQua));
            }
        }

        [Fact]
        public void TheTypesThatJoinGroupsListGroupsBesideUsersAndDepartments()
        {
            // ndnhom puts the matching user first and then the matching work group.
            foreach (var ketQua in new[] { NguoiDung.LayDanhSachNguoiNhan(keyword: "an", type: "ndnhom", pbId: null), NguoiDung.LayDanhSachNguoiNhan(keyword: "an", type: "ndnhom", pbIds: null) })
                Assert.Equal(new[] { "nguoidung:Nguyễn Văn An", "nhom:Tổ An ninh" }, Ten(ketQua));

            foreach (var ketQua in new[] { NguoiDung.LayDanhSachNguoiNhan(keyword: "tổ", type: "nhomndphong", pbId: null), NguoiDung.LayDanhSachNguoiNhan(keyword: "tổ", type: "nhomndphong", pbIds: null) })
            {
                // The group row lists all three members in insert order, khang included, and is
                // followed by the matching department. trungTam is missing because it is a unit.
                Assert.Equal(new[] { "nhom:Nguyễn Văn An,Trần Thị Bình,Lê An Khang", "phongban:Phòng Tổ chức" }, Ten(ketQua));
                // The group's own name stays reachable in TenNhom even though Ten holds the
                // members.
                Assert.Equal("Tổ An ninh", ketQua.First().TenNhom);
            }

            // dvpbNhom returns only the group-kind department, and its kind comes back empty.
            foreach (var ketQua in new[] { NguoiDung.LayDanhSachNguoiNhan(keyword: "tổ chức", type: "dvpbNhom", pbId: null), NguoiDung.LayDanhSachNguoiNhan(keyword: "tổ chức", type: "dvpbNhom", pbIds: null) })
                Assert.Equal(new[] { ":Nhóm Tổ chức" }, Ten(ketQua));
        }

        [Fact]
        public void WithoutAKeywordOnlyTheLeadersAreListed()
        {
            // With no keyword, the lanhdao type still returns binh, from both forms.
            foreach (var ketQua in new[] { NguoiDung.LayDanhSachNguoiNhan(type: "lanhdao", pbId: null), NguoiDung.LayDanhSachNguoiNhan(type: "lanhdao", pbIds: null) })
                Assert.Equal(new[] { "nguoidung:Trần Thị Bình" }, Ten(ketQua));
            // A pbId of toChuc drops binh, whose staff record is in hanhChinh, leaving nothing.
            Assert.Empty(NguoiDung.LayDanhSachNguoiNhan(type: "lanhdao", pbId: toChuc.Id));
            // The plain user type with no keyword returns no rows at all.
            Assert.Empty(NguoiDung.LayDanhSachNguoiNhan(type: "nd", pbId: null));
        }

        [Fact]
        public void OnlyDigitIdsOfPbIdsFilterAndNoneLeftMatchesNoUser()
        {
            // Holds a padded id, a quoted id and an entry with a letter. Both users come back, so
            // the quoted toChuc id still counts and a3 is skipped.
            var ids = " " + hanhChinh.Id + ", '" + toChuc.Id + "', a3, ";

            Assert.Equal(new[] { "nguoidung:Nguyễn Văn An", "nguoidung:Trần Thị Bình" }, Ten(NguoiDung.LayDanhSachNguoiNhan(keyword: "x", type: "nd-all", pbIds: ids)));
            // When no entry is left after a3 and 'x' are dropped, nothing matches. This differs
            // from a null or empty pbIds, which does not filter.
            Assert.Empty(NguoiDung.LayDanhSachNguoiNhan(keyword: "x", type: "nd-all", pbIds: "a3, 'x'"));
        }

        [Fact]
        public void APhraseWithMoreWordsThanANameMatchesOnlyTheLongerNames()
        {
            // All five words must appear; the shorter "Phòng Tổ chức" has only two of them and is
            // not returned.
            Assert.Equal(new[] { "donvi:Trung tâm Tổ chức An toàn" }, Ten(NguoiDung.LayDanhSachNguoiNhan(keyword: "Trung tâm Tổ chức An toàn", type: "pb", pbId: null)));
        }

        [Fact]
        public void ADepartmentSearchUnderAUnitFallsBackToTheUnitOnlyInTheListForm()
        {
            // With a unit given and a hit found, the pb search gives the same rows as it does
            // without dvId.
            Assert.Equal(new[] { "phongban:Phòng Tổ chức", "donvi:Trung tâm Tổ chức An toàn" }, Ten(NguoiDung.LayDanhSachNguoiNhan(keyword: "tổ chức", type: "pb", pbId: null, dvId: so.Id)));
            // With no department matching, the pbId form returns nothing.
            Assert.Empty(NguoiDung.LayDanhSachNguoiNhan(keyword: "kế toán", type: "pb", pbId: null, dvId: so.Id));
            // The pbIds form falls back to the unit so.Id itself, as a "donvi" row.
            Assert.Equal(new[] { "donvi:Sở Nội vụ" }, Ten(NguoiDung.LayDanhSachNguoiNhan(keyword: "kế toán", type: "pb", pbIds: null, dvId: so.Id)));
            // User searches get no such fallback.
            Assert.Empty(NguoiDung.LayDanhSachNguoiNhan(keyword: "kế toán", type: "nd", pbIds: null));
        }
    }
}

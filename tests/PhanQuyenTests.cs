/*
 * Covers permission grants (PhanQuyen) and menus. Grants are made for an object and function 1,
 * either to a user named by login or to a permission group named by its name, and
 * SecurityCache.KiemTraQuyen checks them. Menus hang from parent 60 and are built into a tree
 * ordered by ThuTu, which renders into Menu objects. The permission tree marks each menu by its
 * grant and leaves out menus under a parent that has a link.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace QUADARIO.Security.Tests
{
    public class PhanQuyenTests : DatabaseTest
    {
        /// <summary>
        /// Writes one grant row for function 1. loai says whether ten is a user's login or a
        /// permission group's name, and choPhep can also record a denial.
        /// </summary>
        private static void Cap(string doiTuong, string loai, string ten, bool choPhep)
        {
            new PhanQuyen { DoiTuongDuocPhanQuyenId = doiTuong, ChucNangId = 1, LoaiDoiTuongSuDung = loai, TenDoiTuongSuDung = ten, ChoPhep = choPhep }.Insert();
        }

        private static Menu MenuMoi(string ten, int? chaId, int thuTu, string duongDan = null)
        {
            // Every menu starts with An false, so any true value in a result comes from the tree
            // being built.
            var menu = new Menu { Ten = ten, MenuChaId = chaId, ThuTu = thuTu, DuongDan = duongDan, An = false };
            menu.Insert();
            return menu;
        }

        [Fact]
        public void APermissionIsGrantedToTheUserThenToItsGroupsByName()
        {
            var vanThu = new List<NhomQuyen> { new NhomQuyen { Ten = "Văn thư" } };
            Cap("VanBan", "NguoiDung", "an@so.gov.vn", true);
            Cap("HoSo", "NhomQuyen", "Văn thư", true);
            Cap("BaoCao", "NguoiDung", "an@so.gov.vn", false);
            Cap("BaoCao", "NhomQuyen", "Lãnh đạo", true);

            // The user's own grant is enough, even with no groups.
            Assert.True(SecurityCache.KiemTraQuyen("VanBan", 1, "an@so.gov.vn", new List<NhomQuyen>()));
            // Only the name of the passed group is compared: a fresh NhomQuyen named "Văn thư"
            // matches the grant.
            Assert.True(SecurityCache.KiemTraQuyen("HoSo", 1, "binh@so.gov.vn", vanThu));
            // The grant covers function 1 only.
            Assert.False(SecurityCache.KiemTraQuyen("HoSo", 2, "binh@so.gov.vn", vanThu));
            Assert.False(SecurityCache.KiemTraQuyen("VanBan", 1, "binh@so.gov.vn", vanThu));
            // The user's own denial gives false. The Lãnh đạo grant does not apply because that
            // group is not in the list passed.
            Assert.False(SecurityCache.KiemTraQuyen("BaoCao", 1, "an@so.gov.vn", vanThu));
            Assert.Equal(4, SecurityCache.PhanQuyens.Count());
            // The user row is listed before the group row for the same object and function.
            Assert.Equal(new[] { "NguoiDung", "NhomQuyen" }, new PhanQuyen().GetPhanQuyenTheoDoiThuongVaChucnang("BaoCao", 1).Select(p => p.LoaiDoiTuongSuDung));
        }

        [Fact]
        public void MenusFormATreeUnderTheRootMenuAndRenderIntoMenus()
        {
            // Both top menus hang from parent id 60, and the rendered root carries Id 60.
            var heThong = MenuMoi("Hệ thống", 60, 2);
            var vanBan = MenuMoi("Văn bản", 60, 1);
            MenuMoi("Người dùng", heThong.Id, 1, "/nguoi-dung");
            MenuMoi("Văn bản đến", vanBan.Id, 1, "/den");

            var tree = SecurityCache.MenuTree;
            var menu = tree.RenderList(m => m.Id, m => m.Ten, m => m.DuongDan, m => m.An, m => m.MenuChaId, m => m.ThuTu, m => m.TenIcon);

            Assert.Equal(60, menu.Id);
            // Children are sorted by ThuTu, so Văn bản (1) comes before Hệ thống (2) even though
            // it was inserted second.
            Assert.Equal(new[] { "Văn bản", "Hệ thống" }, menu.DanhSachMenuCons.Select(m => m.Ten));
            Assert.Equal("/den", menu.DanhSachMenuCons[0].DanhSachMenuCons.Single().DuongDan);
            // A leaf renders with an empty child list, not null.
            Assert.Empty(menu.DanhSachMenuCons[0].DanhSachMenuCons[0].DanhSachMenuCons);
        }

        [Fact]
        public void PermissionMenusShowTheGrantsAndLeaveMenusUnderALinkedParentOut()
        {
            var vanBan = MenuMoi("Văn bản", 60, 1);
            var baoCao = MenuMoi("Báo cáo", 60, 2, "/bao-cao");
            // Chi tiết hangs under Báo cáo, which has a link (DuongDan), so it is left out and Báo
            // cáo becomes a leaf.
            MenuMoi("Chi tiết", baoCao.Id, 1);
            Cap("Menu_" + vanBan.Id, "NhomQuyen", "Văn thư", true);

            var tree = SecurityCache.MenuTreePermission("an@so.gov.vn", new List<NhomQuyen> { new NhomQuyen { Ten = "Văn thư" } });

            Assert.Equal(new[] { "Văn bản", "Báo cáo" }, tree.Children.Select(n => n.Data.Ten));
            // Văn bản, granted to the group, comes back with An true, and Báo cáo, with no grant,
            // with false.
            Assert.Equal(new bool?[] { true, false }, tree.Children.Select(n => n.Data.An));
            Assert.True(tree.Children.All(n => n.IsLeaf));
        }
    }
}

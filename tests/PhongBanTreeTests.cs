/*
 * Checks the department trees that SecurityCache builds from a fixed set of departments and two
 * users, and the HTML and lists they render to. The tree by parent, the tree by group parent, the
 * tree of departments that have staff, and the tree of receiving levels are each compared through
 * Cay. The HTML renderers are compared through Ten, which pulls the names out of their spans, or
 * compared as whole strings. Some cases change rows after the constructor and expect the cached
 * trees to follow, so the cache has to see those Update and Insert calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace QUADARIO.Security.Tests
{
    /// <summary>
    /// So, the root, holds Phong A (with To C), Phong B (not in use), Chi cuc D (with Tram E) and
    /// Phong H; Nhom G hangs from So by group only, and Phong H belongs to Nhom G. U works in
    /// Phong A, V in So. Names are ASCII so that the HTML is the same under every encoder.
    /// </summary>
    public class PhongBanTreeTests : DatabaseTest
    {
        /// <summary>
        /// Fixture departments. so is the root; b is not in use; d and e have receiving levels 2
        /// and 5; g has no parent and hangs from so by group only; h hangs from so and from g.
        /// </summary>
        private readonly PhongBan so, a, c, b, d, e, g, h;
        /// <summary>
        /// User ids: u works in a and v in so, both in unit so.
        /// </summary>
        private readonly int u, v;

        public PhongBanTreeTests()
        {
            so = PhongBanMoi("So", "donvi", null, 1);
            a = PhongBanMoi("Phong A", "phongban", so.Id, 1);
            c = PhongBanMoi("To C", "phongban", a.Id, 1);
            b = PhongBanMoi("Phong B", "phongban", so.Id, 2, khongDung: true);
            // Only d and e set CapTiepNhan, so the receiving-level tree holds just these two.
            d = PhongBanMoi("Chi cuc D", "donvi", so.Id, 3, capTiepNhan: 2);
            e = PhongBanMoi("Tram E", "donvi", d.Id, 1, capTiepNhan: 5);
            g = PhongBanMoi("Nhom G", "nhom", null, 4, nhomCha: so.Id);
            h = PhongBanMoi("Phong H", "phongban", so.Id, 5, nhomCha: g.Id);
            u = NguoiDungMoi("u@so.vn", "U", a);
            v = NguoiDungMoi("v@so.vn", "V", so);
        }

        /// <summary>
        /// Inserts a department with a display order, ThuTu, which sets the order of siblings in
        /// every tree and is also printed as the "n." prefix in some markup.
        /// </summary>
        private static PhongBan PhongBanMoi(string ten, string loai, int? cha, int thuTu, int? nhomCha = null, bool khongDung = false, int? capTiepNhan = null)
        {
            var phongBan = new PhongBan { Ten = ten, Loai = loai, PhongBanParentId = cha, ThuTu = thuTu, PhongBanTheoNhomParentId = nhomCha, IsNotUse = khongDung, CapTiepNhan = capTiepNhan };
            phongBan.Insert();
            return phongBan;
        }

        /// <summary>
        /// The user's staff record sets both the department and the owning unit so. Names render as
        /// "Nguyen" plus the given name, e.g. "Nguyen U".
        /// </summary>
        private int NguoiDungMoi(string email, string ten, PhongBan phongBan)
        {
            return new NguoiDung(email, ten, "Nguyen", null, null, "x")
            {
                DonViId = so.Id,
                DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = phongBan.Id, ThuocDonViId = so.Id } },
            }.Insert();
        }

        /// <summary>
        /// Writes a node as its name followed by its children in brackets, and a leaf as its bare
        /// name. For example, d renders as "Chi cuc D(Tram E)".
        /// </summary>
        private static string Cay(TreeNode<PhongBan> node)
        {
            return node.Data.Ten + (node.IsLeaf ? "" : "(" + string.Join(",", node.Children.Select(Cay)) + ")");
        }

        private static IEnumerable<string> Ten(string html)
        {
            // Collects the text of every non-binding span in order, which holds the department or
            // user names in the rendered HTML.
            return Regex.Matches(html, "<span ng-non-bindable>([^<]*)</span>").Cast<Match>().Select(m => m.Groups[1].Value);
        }

        [Fact]
        public void TheTreesFollowTheParentsTheGroupsTheStaffAndTheReceivingLevels()
        {
            // The parent tree includes b even though it is not in use, and leaves out g, which has
            // no parent.
            Assert.Equal("So(Phong A(To C),Phong B,Chi cuc D(Tram E),Phong H)", Cay(SecurityCache.PhongBanTree));
            Assert.Equal("So(Phong A(To C),Phong B,Chi cuc D(Tram E),Phong H)", Cay(SecurityCache.PhongBanTree_V1));
            // V2 follows group parents instead, so h sits under g.
            Assert.Equal("So(Nhom G(Phong H))", Cay(SecurityCache.PhongBanTree_V2));
            // This tree holds only departments with staff: so for v and a for u.
            Assert.Equal("So(Phong A)", Cay(SecurityCache.PhongBanTreeNotGetUser));
            // The receiving-level tree starts at d, the topmost department with a CapTiepNhan.
            Assert.Equal("Chi cuc D(Tram E)", Cay(SecurityCache.PhongBanTreeCapTiepNhan));
            // After Clear, the combined tree is built again and must match the parent tree.
            SecurityCache.Clear();
            Assert.Equal("So(Phong A(To C),Phong B,Chi cuc D(Tram E),Phong H)", Cay(SecurityCache.DonViPhongBanTree));
        }

        [Fact]
        public void TheTreeOfAUserStartsAtTheUsersDepartment()
        {
            const string caCay = "So(Phong A(To C),Phong B,Chi cuc D(Tram E),Phong H)";
            // v's staff record is in so, so v gets the whole tree.
            Assert.Equal(caCay, Cay(SecurityCache.DonViTreeCuaMotNguoi(v)));
            // u gets the subtree rooted at a.
            Assert.Equal("Phong A(To C)", Cay(SecurityCache.DonViTreeCuaMotNguoi(u)));
            // Cutting out u's subtree must leave the cached full tree whole.
            Assert.Equal(caCay, Cay(SecurityCache.PhongBanTree));
            // u + v is greater than both user ids, so no user has it, and the result is a node
            // whose Data is null, not null itself.
            Assert.Null(SecurityCache.DonViTreeCuaMotNguoi(u + v).Data);
            Assert.Equal(caCay, Cay(SecurityCache.DonViPhongBanTree));
        }

        [Fact]
        public void ADepartmentMovedUnderANewerOneTakesItsSubtreeAlong()
        {
            // k is created after a, so a now has a parent with a higher id.
            var k = PhongBanMoi("Phong K", "phongban", so.Id, 6);
            a.PhongBanParentId = k.Id;
            a.Update();

            // k sorts last by its ThuTu of 6 and carries a and c along with it.
            const string cay = "So(Phong B,Chi cuc D(Tram E),Phong H,Phong K(Phong A(To C)))";
            Assert.Equal(cay, Cay(SecurityCache.PhongBanTree));
            Assert.Equal(cay, Cay(SecurityCache.PhongBanTree_V1));
            Assert.Equal(new[] { "To C" }, Ten(SecurityCache.PhongBanTreeRenderByParent(a.Id, "cap")));
            // GetListDelete lists k and everything below it, parents before children.
            Assert.Equal(new[] { k.Id, a.Id, c.Id }, SecurityCache.PhongBanTree_V1.FindNode(n => n.Data.Id == k.Id).GetListDelete(p => p.Id).Select(p => p.Id));
        }

        [Fact]
        public void TheStaffAndIdFiltersCompareWholeIds()
        {
            var k = PhongBanMoi("Phong K", "phongban", so.Id, 6);
            // l is k's id with a 1 appended, e.g. k = 9 gives l = 91, so the digits of one id
            // appear inside the other.
            var l = k.Id * 10 + 1;
            // The raw insert forces the chosen id into the identity column.
            new NDDb().Execute("SET IDENTITY_INSERT [PhongBan] ON; INSERT INTO [PhongBan] ([Id], [Ten], [Loai], [PhongBanParentId], [ThuTu]) VALUES (@0, @1, @2, @3, @4); SET IDENTITY_INSERT [PhongBan] OFF;", l, "Phong L", "phongban", so.Id, 7);
            NguoiDungMoi("l@so.vn", "L", NDContext.PhongBans.Single(l));

            // With no id filter, a and l are returned, the two children of so that have staff.
            Assert.Equal(new[] { "Phong A", "Phong L" }, Ten(SecurityCache.PhongBanTreeRenderByParentDonViALTEZA(so.Id, null, so.Id)));
            // The id "9" followed by l contains l's digits but is a different id, so only a
            // matches.
            Assert.Equal(new[] { "Phong A" }, Ten(SecurityCache.PhongBanTreeRenderByParentDonViALTEZA(so.Id, "9" + l + ", " + a.Id, null, so.Id)));
            // The same whole-id rule holds in the variant that also lists users: h is kept and v
            // follows as the user in so.
            Assert.Equal(new[] { "Phong H", "Nguyen V" }, Ten(SecurityCache.PhongBanTreeAndUserRenderByParentDonViALTEZA(so.Id, "9" + l + ", " + h.Id, c.Id, so.Id)));
        }

        [Fact]
        public void TheTreesRenderAsHtmlWithTheCaptionsOfTheActiveLanguage()
        {
            // The root gets add and edit links but no delete link, and its checkbox starts
            // checked.
            Assert.Equal("<li><label for= 'subfolder" + so.Id + "'>So <a ng-click = _aClickThemDonVi(" + so.Id + ",'donvi') > Thêm </a> | <a ng-click = _aClickSuaDonVi(" + so.Id + ",'donvi') > Sửa </a> </label><input ng-click='_lblClickExpand(" + so.Id + ")' type = 'checkbox' checked='checked'  id='subfolder" + so.Id + "' /><ol id='" + so.Id + "'></ol></li>",
                SecurityCache.PhongBanTreeRendered(null));
            // A child is prefixed with its ThuTu and gets delete and view-users links as well.
            Assert.StartsWith("<li><label for= 'subfolder" + a.Id + "'>1.Phong A <a ng-click = _aClickThemDonVi(" + a.Id + ",'phongban') > Thêm </a> | <a ng-click = _aClickSuaDonVi(" + a.Id + ",'phongban') > Sửa </a> | <a ng-click = '_aClickXoaDonVi(" + a.Id + ")' > Xóa </a> |<a ui-sref='app.quanlynhanvien({ phongBanId: " + a.Id + "})'>Xem người dùng </a></label>",
                SecurityCache.PhongBanTreeRendered(a.Id));
            // Passing "nhom" renders g, the group-kind department, with its links.
            Assert.StartsWith("<li><label for= 'subfolder" + g.Id + "'>4.Nhom G <a", SecurityCache.PhongBanTreeRendered(g.Id, "nhom"));
            // The receiving-level markup has no links, and its checkbox is unchecked.
            Assert.Equal("<li><label for= 'subfolder" + d.Id + "'>3.Chi cuc D</label><input ng-click='_lblClickExpand(" + d.Id + ")' type = 'checkbox' id='subfolder" + d.Id + "' /><ol id='" + d.Id + "'></ol></li>",
                SecurityCache.PhongBanCapTiepNhanTreeRendered(d.Id));

            // With "cap", the children of so are listed by ThuTu.
            Assert.Equal(new[] { "Phong A", "Phong B", "Chi cuc D", "Phong H" }, Ten(SecurityCache.PhongBanTreeRenderByParent(null, "cap")));
            // Without "cap", a null parent lists g, the top of the group tree.
            Assert.Equal(new[] { "Nhom G" }, Ten(SecurityCache.PhongBanTreeRenderByParent(null)));
            // A group id lists the departments that hang from it by group.
            Assert.Equal(new[] { "Phong H" }, Ten(SecurityCache.PhongBanTreeRenderByParent(g.Id)));
            Assert.Equal(new[] { "Phong A", "Phong B", "Chi cuc D", "Phong H" }, Ten(SecurityCache.PhongBanCapTiepNhanTreeRenderByParent(so.Id)));
            // An id that no department in this fixture carries falls back to the children of so.
            Assert.Equal(new[] { "Phong A", "Phong B", "Chi cuc D", "Phong H" }, Ten(SecurityCache.DanhSachDonViTreeRenderByParent(so.Id + 100)));
            Assert.Equal(new[] { "To C" }, Ten(SecurityCache.DanhSachDonViTreeRenderByParent(a.Id)));
            // Only unit-kind children are listed, so d alone.
            Assert.Equal(new[] { "Chi cuc D" }, Ten(SecurityCache.PhongBanTreeRenderByParentDonVi(so.Id)));
            // Users in the department follow its child departments.
            Assert.Equal(new[] { "To C", "Nguyen U" }, Ten(SecurityCache.PhongBanTreeAndUserRenderByParentDonVi(a.Id)));
            // b, not in use, and d, a unit, are left out, and v is listed after the departments.
            Assert.Equal(new[] { "Phong A", "Phong H", "Nguyen V" }, Ten(SecurityCache.PhongBanTreeAndUserRenderByParentDonViNew(so.Id)));
            Assert.Equal(new[] { "To C", "Nguyen U" }, Ten(SecurityCache.PhongBanTreeAndUserRenderByParentDonViALTEZA(a.Id, c.Id, so.Id)));
            // The id filter may be given as a string instead of an int.
            Assert.Equal(new[] { "Phong H", "Nguyen V" }, Ten(SecurityCache.PhongBanTreeAndUserRenderByParentDonViALTEZA(so.Id, h.Id.ToString(), c.Id, so.Id)));
            Assert.Equal(new[] { "Phong A" }, Ten(SecurityCache.PhongBanTreeRenderByParentDonViALTEZA(so.Id, a.Id, so.Id)));
            Assert.Equal(new[] { "Phong A" }, Ten(SecurityCache.PhongBanTreeRenderByParentDonViALTEZA(so.Id, a.Id.ToString(), null, so.Id)));
        }

        [Fact]
        public void MarkupMarksLeavesNotInUseTheLoginDepartmentAndTheLevelsThatReceive()
        {
            var cap = SecurityCache.PhongBanTreeRenderByParent(null, "cap");
            // Of so's children, only b and h are leaves. b, not in use, gets the extra notuse
            // class, and both keep their ThuTu prefix.
            Assert.Equal(new[] { "<li class='file notuse'><label>2.", "<li class='file'><label>5." }, Regex.Matches(cap, "<li class='file[^']*'><label>\\d+\\.").Cast<Match>().Select(m => m.Value));
            // c, passed as the login department, gets its name wrapped in the spNameIn span.
            Assert.Contains("<span class='spNameIn'><span ng-non-bindable>To C</span>", SecurityCache.PhongBanTreeAndUserRenderByParentDonViALTEZA(a.Id, c.Id, so.Id));
            var capTiepNhan = SecurityCache.PhongBanCapTiepNhanTreeRenderByParent(so.Id);
            // Only d, the child of so that has a receiving level, gets the view link.
            Assert.Equal(new[] { "_aClickXemHoSo(" + d.Id + ")" }, Regex.Matches(capTiepNhan, @"_aClickXemHoSo\(\d+\)").Cast<Match>().Select(m => m.Value));
        }

        [Fact]
        public void TreeNodesRenderNestedListsAndCopiesUpAndDown()
        {
            var cay = SecurityCache.PhongBanTree_V1;
            var nodeA = cay.FindNode(n => n.Data.Id == a.Id);

            // Render gives nested list items carrying the ids and names.
            Assert.Equal("<li class='dd-item' data-id='" + a.Id + "'><div class='dd-handle'>Phong A</div><ol class='dd-list'><li class='dd-item' data-id='" + c.Id + "'><div class='dd-handle'>To C</div></li></ol></li>", nodeA.Render(p => p.Id, p => p.Ten));
            // Render2 gives a node with children an unchecked box and an empty list, and leaves
            // its children out.
            Assert.Equal("<li><label for= 'subfolder" + a.Id + "'>1.Phong A</label><input ng-click='_lblClickExpand(" + a.Id + ")' type = 'checkbox' id='subfolder" + a.Id + "' /><ol id='" + a.Id + "'></ol></li>", nodeA.Render2(p => p.Id, p => p.Ten, p => p.PhongBanParentId, p => p.Loai, p => p.ThuTu));
            // A leaf renders as a file item with its ThuTu prefix.
            Assert.Equal("<li class='file'><label>1.To C</label></li>", nodeA.Children.Single().Render2(p => p.Id, p => p.Ten, p => p.PhongBanParentId, p => p.Loai, p => p.ThuTu));
            // RenderList walks from the node up to the root.
            Assert.Equal(new[] { "To C", "Phong A", "So" }, nodeA.Children.Single().RenderList(p => p.Id, p => p.Ten, p => p.PhongBanParentId).Select(p => p.Ten));
            // GetList lists the whole tree, parents before children, siblings by ThuTu.
            Assert.Equal(new[] { "So", "Phong A", "To C", "Phong B", "Chi cuc D", "Tram E", "Phong H" }, cay.GetList(p => p.Id, p => p.Ten).Select(p => p.Ten));
            Assert.Equal(new[] { d.Id, e.Id }, cay.FindNode(n => n.Data.Id == d.Id).GetListDelete(p => p.Id).Select(p => p.Id));
            // RenderPhongBanList copies the tree down through the mapping, so c becomes the only
            // child of the first child.
            Assert.Equal("To C", cay.RenderPhongBanList(p => new PhongBan { Ten = p.Ten }).DanhSachPhongBan.First().DanhSachPhongBan.Single().Ten);
        }
    }
}

/*
 * Checks the administrative-unit hierarchy that SecurityCache holds. Units hang under a Root node,
 * and edits show both in the cached tree and in each unit's child list. The tree renders to HTML
 * list items with the name encoded. Deleting a unit moves its children to the deleted unit's
 * parent.
 */
using System.Linq;
using Xunit;

namespace QUADARIO.Security.Tests
{
    public class DonViHanhChinhTests : DatabaseTest
    {
        [Fact]
        public void UnitsFormATreeUnderRootThatRendersAsHtml()
        {
            // Root is there before this test inserts any unit, and new units attach to its Id.
            var root = SecurityCache.DonViHanhChinhTree.Data;
            Assert.Equal("Root", root.Ten);
            // The angle brackets check that rendering encodes the name as &lt;Hue&gt;.
            var tinh = new DonViHanhChinh { Ten = "Tinh <Hue>", ChaId = root.Id, ThuTu = 1, Cap = "tinh" };
            tinh.Insert();
            var huyen = new DonViHanhChinh { Ten = "Huyen Phu Vang", ChaId = tinh.Id, ThuTu = 2, Cap = "huyen" };
            huyen.Insert();
            // Renaming after the insert checks that Update reaches the cached tree.
            huyen.Ten = "Thi xa Phu Vang";
            huyen.Update();

            var tree = SecurityCache.DonViHanhChinhTree;
            Assert.Equal("Thi xa Phu Vang", tree.FindNode(n => n.Data.Id == huyen.Id).Data.Ten);
            Assert.Equal(new[] { huyen.Id }, NDContext.DonViHanhChinhs.Single(tinh.Id).DanhSachDonViHanhChinh.Select(d => d.Id));
            // The projection copies the tree with its nesting intact: Root, then tinh, then huyen.
            Assert.Equal("Thi xa Phu Vang", tree.RenderDonViHanhChinhList(d => new DonViHanhChinh { Id = d.Id, Ten = d.Ten }).DanhSachDonViHanhChinh.Single().DanhSachDonViHanhChinh.Single().Ten);
            // Rendering by id gives the unit's own item: ThuTu as a number prefix, add, edit,
            // delete and view links carrying the Id and Cap, and a checkbox with an empty ol
            // because the unit has children.
            Assert.Equal("<li><label for= 'subfolder" + tinh.Id + "'>1.Tinh &lt;Hue&gt; <a ng-click = _aClickThemDonVi(" + tinh.Id + ",'tinh') > Thêm </a> | <a ng-click = _aClickSuaDonVi(" + tinh.Id + ",'tinh') > Sửa </a> | <a ng-click = '_aClickXoaDonVi(" + tinh.Id + ")' > Xóa </a> |<a ui-sref='app.quanlynhanvien({ phongBanId: " + tinh.Id + "})'>Xem người dùng </a></label><input ng-click='_lblClickExpand(" + tinh.Id + ")' type = 'checkbox' id='subfolder" + tinh.Id + "' /><ol id='" + tinh.Id + "'></ol></li>",
                SecurityCache.DonViHanhChinhTreeRendered(tinh.Id));
            // Rendering by parent lists Root's children, with each name wrapped in ng-non-bindable
            // and a single view link.
            Assert.Equal("<li><label for= 'subfolder" + tinh.Id + "'>1.<span ng-non-bindable>Tinh &lt;Hue&gt;</span> | <a ng-click = _aClickXemHoSo(" + tinh.Id + ")>Xem hồ sơ </a></label><input ng-click='_lblClickExpand(" + tinh.Id + ")' type = 'checkbox' id='subfolder" + tinh.Id + "' /><ol id='" + tinh.Id + "'></ol></li>",
                SecurityCache.DanhSachDonViHanhChinhTreeRenderByParent(root.Id));
            // huyen has no children, so it renders as a file item with no checkbox and no ol.
            Assert.Equal("<li class='file'><label>2.<span ng-non-bindable>Thi xa Phu Vang</span> | <a ng-click = _aClickXemHoSo(" + huyen.Id + ")>Xem hồ sơ </a></label></li>",
                SecurityCache.DanhSachDonViHanhChinhTreeRenderByParent(tinh.Id));
        }

        [Fact]
        public void DeletingAUnitMovesItsChildrenUpToItsParent()
        {
            var tinh = new DonViHanhChinh { Ten = "Tỉnh" };
            tinh.Insert();
            var huyen = new DonViHanhChinh { Ten = "Huyện", ChaId = tinh.Id };
            huyen.Insert();
            foreach (var ten in new[] { "Xã A", "Xã B" })
                new DonViHanhChinh { Ten = ten, ChaId = huyen.Id }.Insert();

            // huyen has a parent and two children, so the move can be seen in full.
            huyen.Delete();

            Assert.Null(NDContext.DonViHanhChinhs.Single(huyen.Id));
            // Both communes are now children of tinh, in insertion order.
            Assert.Equal(new[] { "Xã A", "Xã B" }, NDContext.DonViHanhChinhs.Single(tinh.Id).DanhSachDonViHanhChinh.Select(d => d.Ten));
            // Sorted before comparing because the cache order is not what is checked. Root, which
            // heads the tree in the test above, is not in this list.
            Assert.Equal(new[] { "Tỉnh", "Xã A", "Xã B" }, SecurityCache.DonViHanhChinhs.Select(d => d.Ten).OrderBy(t => t));
        }
    }
}

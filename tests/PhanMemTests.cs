/*
 * Covers PhanMem rows, which form trees of app, module and menu entries that all share the app's
 * AppId. PhanMemMoi copies the parent's AppId to each child, and the app itself reads back with
 * AppId equal to its own Id. SecurityCache builds one tree per app, which can be rendered into
 * nested entries. Deletes remove whole branches and the unit links to a deleted app.
 */
using System.Linq;
using Xunit;

namespace QUADARIO.Security.Tests
{
    public class PhanMemTests : DatabaseTest
    {
        private static PhanMem PhanMemMoi(string ten, string loai, PhanMem cha)
        {
            // A root app gets a null ParentId and AppId; a child copies both values from its
            // parent. MoTa is the name plus a full stop, so it can be told apart from Ten.
            var phanMem = new PhanMem { Ten = ten, Loai = loai, ParentId = cha?.Id, AppId = cha?.AppId, MoTa = ten + "." };
            phanMem.Insert();
            return phanMem;
        }

        [Fact]
        public void AnAppIsItsOwnTreeThatRendersIntoSoftwareEntries()
        {
            var app = PhanMemMoi("Văn bản", "app", null);
            var module = PhanMemMoi("Văn bản đến", "module", app);
            var menu = PhanMemMoi("Sổ văn bản", "menu", module);
            menu.Ten = "Sổ văn bản đến";
            menu.Update();

            // The app was written with a null AppId but reads back with AppId equal to its own Id.
            Assert.Equal(app.Id, NDContext.PhanMems.Single(app.Id).AppId);
            var tree = SecurityCache.PhanMemTree(app.Id);
            var rendered = tree.RenderPhanMem(p => p.Id, p => p.Ten, p => p.MoTa, p => p.Loai, p => p.ParentId);
            Assert.Equal("Văn bản", rendered.Ten);
            Assert.Equal("Văn bản đến.", rendered.children.Single().MoTa);
            Assert.Equal("Sổ văn bản đến", rendered.children.Single().children.Single().Ten);
            // The cached values come back in name order, not insert order: the menu was inserted
            // last but is listed first.
            Assert.Equal(new[] { "Sổ văn bản đến", "Văn bản", "Văn bản đến" }, SecurityCache.PhanMems.Values.Select(p => p.Ten));
        }

        [Fact]
        public void DeletingAnAppRemovesAllItsRowsAndDeletingAnEntryRemovesTwoLevelsBelowIt()
        {
            var vanBan = PhanMemMoi("Văn bản", "app", null);
            var den = PhanMemMoi("Văn bản đến", "module", vanBan);
            // Sổ sits two levels below den: den, then Tiếp nhận, then Sổ.
            PhanMemMoi("Sổ", "menu", PhanMemMoi("Tiếp nhận", "menu", den));
            PhanMemMoi("Văn bản đi", "module", vanBan);
            var hoSo = PhanMemMoi("Hồ sơ", "app", null);
            PhanMemMoi("Tra cứu", "module", hoSo);
            // Links one department to both apps, so the app delete can be seen to remove its link
            // row.
            new PhongBan { Ten = "Văn thư", DanhSachPhanMem = new[] { vanBan, hoSo }.ToList() }.Insert();

            // Removes den and both levels under it, and leaves the sibling module and the other
            // app alone.
            den.Delete();
            Assert.Equal(new[] { "Hồ sơ", "Tra cứu", "Văn bản", "Văn bản đi" }, NDContext.PhanMems.All(orderBy: "Ten").Select(p => p.Ten));

            // Deleting an app removes every row of its tree and its department link, leaving only
            // vanBan's link.
            hoSo.Delete();
            Assert.Equal(new[] { "Văn bản", "Văn bản đi" }, NDContext.PhanMems.All(orderBy: "Ten").Select(p => p.Ten));
            Assert.Equal(new[] { vanBan.Id }, NDContext.DonViPhanMems.All().Select(d => d.AppId));
        }
    }
}

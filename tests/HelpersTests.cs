/*
 * Checks two helpers that need no database: GenerateTree, which nests a flat list by id and parent
 * id, and the NguoiDung routine that strips Vietnamese marks.
 */
using System.Linq;
using Xunit;

namespace QUADARIO.Security.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void AFlatListBecomesATreeUnderTheRootId()
        {
            // E names parent 9, which no row has, so it is in no tree below.
            var rows = new[] { (Id: 1, Cha: 0, Ten: "A"), (Id: 2, Cha: 1, Ten: "B"), (Id: 3, Cha: 0, Ten: "C"), (Id: 4, Cha: 2, Ten: "D"), (Id: 5, Cha: 9, Ten: "E") };

            var tree = rows.GenerateTree(r => r.Id, r => r.Cha).ToList();

            Assert.Equal(new[] { "A", "C" }, tree.Select(n => n.Data.Ten));
            Assert.Equal("D", tree[0].Children.Single().Children.Single().Data.Ten);
            // With root id 2, only B's child D is returned.
            Assert.Equal(new[] { "D" }, rows.GenerateTree(r => r.Id, r => r.Cha, 2).Select(n => n.Data.Ten));
        }

        [Fact]
        public void VietnameseMarksAreRemoved()
        {
            Assert.Equal("Dang Thi Thuy Duong", NguoiDung.convertToUnSign3("Đặng Thị Thùy Dương"));
        }
    }
}

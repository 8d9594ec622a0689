using System.Linq;
using Xunit;

namespace QUADARIO.Security.Tests
{
    public class DataAccessTests : DatabaseTest
    {
        [Fact]
        public void ChucVuIsInsertedReadUpdatedAndDeletedThroughItsRepository()
        {
            var chucVu = new ChucVu { Ten = "Trưởng phòng", ThuocDonViId = 4 };
            var id = NDContext.ChucVus.Insert(chucVu);

            Assert.Equal(id, chucVu.Id);
            Assert.Equal("Trưởng phòng", NDContext.ChucVus.Single(id).Ten);
            Assert.Equal(id, NDContext.ChucVus.Single("Ten = @0 AND ThuocDonViId = @1", "Trưởng phòng", 4).Id);

            chucVu.Ten = "Phó phòng";
            NDContext.ChucVus.Update(chucVu);
            Assert.Equal("Phó phòng", NDContext.ChucVus.Single(id).Ten);

            NDContext.ChucVus.Delete(chucVu);
            Assert.Null(NDContext.ChucVus.Single(id));
        }
    }
}

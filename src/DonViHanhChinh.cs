/*
 * Entity for a DonViHanhChinh row that points to its parent through ChaId. Insert, Update and
 * Delete each run in one NDUnitOfWork, and after Complete returns they clear the DonViHanhChinhKey
 * and DonViHanhChinhTreeKey cache entries. DanhSachDonViHanhChinh holds child rows when
 * TreeNode.RenderDonViHanhChinhList builds a nested result.
 */
using System.Collections.Generic;
using System.Linq;

namespace QUADARIO.Security
{
    public class DonViHanhChinh : Entity<DonViHanhChinh>
    {

        /// <summary>
        /// Id.Value throws if Id is still null after Complete. The cache is cleared only after
        /// Complete, so a commit that throws leaves the cache entries in place.
        /// </summary>
        public override int Insert()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                unitOfWork.Insert(this);
                unitOfWork.Complete();
                SecurityCache.Clear("DonViHanhChinhKey");
                SecurityCache.Clear("DonViHanhChinhTreeKey");
                return Id.Value;
            }
        }

        public override void Update()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                
                unitOfWork.Update(this);
                unitOfWork.Complete();
                SecurityCache.Clear("DonViHanhChinhKey");
                SecurityCache.Clear("DonViHanhChinhTreeKey");
            }

        }

        public override void Delete()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                // Each row whose ChaId is this Id moves to this row's own parent in the same unit
                // of work. For example, deleting B in A(1) > B(2) > C(3) sets C.ChaId to 1.
                // Deleting a row whose ChaId is null makes its children top rows.
                var donviconlist = NDContext.DonViHanhChinhs.All("ChaId =@0", null, 0, Id).ToList<DonViHanhChinh>();

                foreach (var item in donviconlist)
                {
                    item.ChaId = this.ChaId;
                    unitOfWork.Update(item);
                }

                unitOfWork.Delete(this);
                unitOfWork.Complete();
                SecurityCache.Clear("DonViHanhChinhKey");
                SecurityCache.Clear("DonViHanhChinhTreeKey");

            }
        }

        /// <summary>
        /// Only this constructor creates DanhSachDonViHanhChinh; the defaults overload does not set
        /// it here.
        /// </summary>
        public DonViHanhChinh() : base() { DanhSachDonViHanhChinh = new List<DonViHanhChinh>(); }
        public DonViHanhChinh(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
        public string Ten { get; set; }
        public int? ThuTu { get; set; }
        public int? ChaId { get; set; }
        public string Cap { get; set; }
        public string MaQuyDinh { get; set; }
        public List<DonViHanhChinh> DanhSachDonViHanhChinh { get; set; }


        
    }
}

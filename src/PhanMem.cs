/*
 * Writes PhanMem rows linked by ParentId and AppId, and clears the "PhanMemKey" security cache
 * after each insert, update or delete. Insert copies Id into AppId for rows whose Loai is "app".
 * Delete removes dependent rows, DonViPhanMem links and the row itself in one unit of work.
 */
using PSC.UseFul;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace QUADARIO.Security
{
    public class PhanMem : Entity<PhanMem>
    {
        public PhanMem()
        {
            children = new List<PhanMem>();

        }
        public List<PhanMem> children { get; set; }
       
        public override int Insert()
        {

            // AppId copies Id only after base.Insert, and it needs a second write through Update,
            // which also clears the cache.
            base.Insert();
            if (Loai == "app")
            {
                this.AppId = this.Id;
                this.Update();
            }

            SecurityCache.Clear("PhanMemKey");
            return this.Id.Value;
        }

        public override void Update()
        {
            base.Update();
            SecurityCache.Clear("PhanMemKey");
        }

        public override void Delete()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                // Both conditions bind the same @0, so rows tied to this Id by either AppId or
                // ParentId are loaded.
                var listPhanMemByAppId = NDContext.PhanMems.All("AppId = @0 or ParentId = @0",null,0, this.Id).ToList();

                var appData = NDContext.PhanMems.Single(this.Id);

                foreach (var phanMem in listPhanMemByAppId)
                {
                    // Loai comes from the stored row. For an "app", each matched row is deleted.
                    // Otherwise each row's own children go first, one level deep: deleting 5 with
                    // child 8 and grandchild 9 removes 9, 8, then 5.
                    if (appData.Loai == "app")
                    {
                        unitOfWork.Delete(phanMem);
                    }
                    else
                    {
                        var children = NDContext.PhanMems.All("ParentId = @0", null, 0, phanMem.Id).ToList() ;
                        if (children.Count() > 0)
                        {
                            foreach (var child in children)
                            {
                                unitOfWork.Delete(child);
                            }
                            unitOfWork.Delete(phanMem);
                        }
                        else
                            unitOfWork.Delete(phanMem);
                    }

                }

                var donViPhanMems = NDContext.DonViPhanMems.All("AppId = @0", null, 0, this.Id).ToList();
                foreach (var donViPhanMem in donViPhanMems)
                {
                    unitOfWork.Delete(donViPhanMem);
                }

                unitOfWork.Delete(this);

                unitOfWork.Complete();
                SecurityCache.Clear("PhanMemKey");
            }
        }

        public int? Id { get; set; }

        public string Ten { get; set; }

        public string Loai { get; set; }

        public string MoTa { get; set; }

        public int? ParentId { get; set; }

        public int? AppId { get; set; }
    }
}

/*
 * Searches department rows by a fragment of their name and returns them as dropdown items.
 */
using System;
namespace QUADARIO.Security
{
    using System.Collections.Generic;
    using HRM.Domain;
    using PSC;
    using System.Runtime.Caching;
    using System.Linq;

    public partial class NguoiDung: Entity<NguoiDung>
    {
        public static IEnumerable<DropdownDataSelect> LayDanhSachPhongBan(string keyword = "")
        {
            var list = new List<DropdownDataSelect>();           
            // A null or empty keyword skips the query, so callers get an empty list rather than
            // every department.
            if (!string.IsNullOrEmpty(keyword))
            {
                var query = "select  pb.Oid,pb.TenBoPhan from BoPhan pb";
                // Each single quote in the keyword is doubled so it stays inside the N'...'
                // literal, and the fragment can match anywhere in the name.
                var conditions = $"pb.TenBoPhan like N'%{keyword.Replace("'", "''")}%' AND GCRecord is null";

                var result = HRMContext.Query(query + " Where " + conditions);                
                // The rows are read dynamically by the column names Oid and TenBoPhan, so renaming
                // either one in the select breaks this loop at runtime.
                foreach (dynamic item in result)
                {
                    var dr = new DropdownDataSelect { 
                        PhongBanGuidId = item.Oid,
                        TenPB = item.TenBoPhan
                    };
                    list.Add(dr);
                }
            }
            return list;
        }
    }
}

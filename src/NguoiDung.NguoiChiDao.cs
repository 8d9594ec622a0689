/*
 * Builds a dropdown list of at most ten users who belong to the permission group named by the
 * "NQ_ChiDao" app setting. Each user row is joined with their employee record, group membership,
 * department and unit. Users marked with a Loai value or barred from logging in are left out. The
 * list can also be narrowed by department, by unit and by a full-text keyword on name and email.
 * Each row is mapped to a DropdownDataSelect of type "nguoidung".
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Transactions;
using PSC;
using System.Xml.XPath;

namespace QUADARIO.Security
{
    public partial class NguoiDung: Entity<NguoiDung>
    {
        public static IEnumerable<DropdownDataSelect> LayDanhSachNguoiChiDao(string keyword = "", int?pbId = null, int? dvId = null)
        {
            List<DropdownDataSelect> result = new List<DropdownDataSelect>();
            // The group name is bound as parameter @0 in both query branches, so it is never
            // spliced into the SQL text.
            var nhomQuyenChiDao = WebConfigurationManager.AppSettings["NQ_ChiDao"];
            // PhongBan is joined twice: pb through the employee's PhongBanId, dv through the
            // user's DonViId. With TOP 10 and no ORDER BY, which ten rows come back is not fixed.
            var query = $@"select top 10 nd.Id, nq.NhomQuyenId ,pb.Id as PhongBanId,dv.Id as DonViId, dv.Ten as TenDonVi,nd.Email,nd.Photo,nd.HoVaTenDem,nd.Ten,
                            pb.Ten as TenPhongBan
                    from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join NguoiDungThuocNhomQuyen nq on nd.Id = nq.NguoiDungId
                    join nhomquyen nhom on nhom.Id=nq.nhomquyenid
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
            // A null KhongChoDangNhap counts as 0, so it is allowed. Department and unit ids are
            // added as integer literals, e.g. pbId 5 adds " AND pb.Id =5". A null id drops that
            // filter.
            var where = "nd.Loai is NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 AND nhom.Ten = @0" + (pbId.HasValue ?" AND pb.Id =" + pbId.Value.ToString():"") + (dvId.HasValue? " AND dv.Id =" + dvId.Value.ToString() : "");
            if (!string.IsNullOrEmpty(keyword))
            {
                // Wrapping the keyword in double quotes makes CONTAINS treat it as one phrase, so
                // "Nguyen Van" matches that exact word sequence rather than being parsed as
                // separate search terms. A double quote inside the keyword is doubled, so it stays
                // within the phrase.
                keyword = string.Format(@"""{0}""", keyword.Replace("\"", "\"\""));
                where += " AND Contains((TenDayDu, nd.Email),@1)";
                // The quoted keyword binds to @1 after the group name at @0.
                IEnumerable<dynamic> nguoidung = NDContext.Query(query + " Where " + where, nhomQuyenChiDao, keyword);
                foreach (var item in nguoidung)
                {
                    var nguoidungSelect = new DropdownDataSelect();
                    nguoidungSelect.Loai = "nguoidung";
                    nguoidungSelect.NguoiDungId = item.Id;
                    nguoidungSelect.Ten = item.HoVaTenDem + " " + item.Ten;
                    nguoidungSelect.Email = item.Email;
                    nguoidungSelect.UrlImg = item.Photo;
                    nguoidungSelect.PhongBanId = item.PhongBanId;
                    nguoidungSelect.TenPB = item.TenPhongBan;
                    nguoidungSelect.DonViId = item.DonViId;
                    nguoidungSelect.TenDonVi = item.TenDonVi;
                    result.Add(nguoidungSelect);
                }
            }
            else 
            {
                // This mapping must match the keyword branch's field for field.
                IEnumerable<dynamic> nguoidung = NDContext.Query(query + " Where " + where, nhomQuyenChiDao);
                foreach (var item in nguoidung)
                {
                    var nguoidungSelect = new DropdownDataSelect();
                    
                    nguoidungSelect.Loai = "nguoidung";
                    nguoidungSelect.NguoiDungId = item.Id;
                    nguoidungSelect.Ten = item.HoVaTenDem + " " + item.Ten;
                    nguoidungSelect.Email = item.Email;
                    nguoidungSelect.UrlImg = item.Photo;
                    nguoidungSelect.PhongBanId = item.PhongBanId;
                    nguoidungSelect.TenPB = item.TenPhongBan;
                    nguoidungSelect.DonViId = item.DonViId;
                    nguoidungSelect.TenDonVi = item.TenDonVi ;
                    result.Add(nguoidungSelect);
                }
            }
            // When nothing matches, the result is an empty list, not null.
            return result;
        }
      
    }
}

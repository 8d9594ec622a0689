/*
 * Looks up rows of NguoiDung with Loai 'khachhang' that match a keyword in the way the search type
 * selects, and copies each row into a DropdownKhachHang. A null or empty keyword skips the query
 * and returns an empty list.
 */
using System.Linq;
using System.Collections.Generic;
using PSC;
using HRM;


namespace QUADARIO.Security
{
    ///#GENERATE SERVICEINTERFACE
    public partial class NguoiDung : Entity<NguoiDung>
    {
        public static IEnumerable<DropdownKhachHang> LayDanhSachKhachHang(string keyword = "", string type = "")
        {
            List<DropdownKhachHang> data = new List<DropdownKhachHang>();
            if (!string.IsNullOrEmpty(keyword))
            {
                // The percent signs make LIKE match the keyword anywhere in the value. For
                // example, keyword "123" becomes "%123%", which matches "A1234".
                string key = "%" + keyword + "%";
                // The double quotes make Contains treat the keyword as one phrase; a double quote
                // inside the keyword is doubled, so it stays within the phrase.
                string fullText = "\"" + keyword.Replace("\"", "\"\"") + "\"";
                string sql = "select * from NguoiDung";
                string where = " Loai = 'khachhang'";
                // The type values are distinct strings, so at most one of these clauses is
                // appended. A type that matches none of them adds no clause, and then every row
                // with Loai 'khachhang' is returned.
                if(type == "cn")
                {
                    where += " and (SoCMND = @0 or SoCMND like @1) ";
                }
                if (type == "tc")
                {
                    where += " and (MaSoThue = @0 or MaSoThue like @1) ";
                }
                if (type == "cnht")
                {
                    where += " and (IsToChuc = 0 or IsToChuc is null) and Contains(Ten ,@2)";
                }
                if (type == "tcht")
                {
                    where += " and IsToChuc = 1 and Contains(Ten ,@2)";
                }
                if (type == "masv")
                {
                    where += " and MaSinhVien like @1";
                }
                var wh = " where " + (!string.IsNullOrWhiteSpace(where) ? where : "1=2");
                // Values bind by position: keyword to @0, key to @1 and fullText to @2. Each
                // clause uses only the ones it needs.
                var result = NDContext.Query(sql + wh, keyword, key, fullText);
                foreach (var item in result)
                {
                    var khachHang = new DropdownKhachHang()
                    {
                        Id = item.Id,
                        TenDayDu = item.TenDayDu,
                        Ten = item.Ten,
                        NDD_Ten = item.NDD_Ten,
                        SoCMND = item.SoCMND,
                        NgaySinh = item.NgaySinh,
                        NDD_NgaySinh = item.NDD_NgaySinh,
                        GioiTinh = item.GioiTinh,
                        NDD_GioiTinh = item.NDD_GioiTinh,
                        QuocTich = item.QuocTich,
                        NDD_QuocTich = item.NDD_QuocTich,
                        TinhThanh = item.TinhThanh,
                        NDD_TinhThanh = item.NDD_TinhThanh,
                        QuanHuyen = item.QuanHuyen,
                        NDD_QuanHuyen = item.NDD_QuanHuyen,
                        PhuongXa = item.PhuongXa,
                        NDD_PhuongXa = item.NDD_PhuongXa,
                        DiaChi = item.DiaChi,
                        NDD_DiaChi = item.NDD_DiaChi,
                        NgayCapCMND = item.NgayCapCMND,
                        NoiCapCMND = item.NoiCapCMND,
                        SoDKKD = item.SoDKKD,
                        NgayCapQuyetDinh = item.NgayCapQuyetDinh,
                        SoQuyetDinhThanhLap = item.SoQuyetDinhThanhLap,
                        MaSoThue = item.MaSoThue,
                        Website = item.Website,
                        Email = item.Email,
                        SoDT = item.SoDT,
                        IsToChuc = item.IsToChuc,
                        TenHienThi = item.TenDayDu,
                    };
                    data.Add(khachHang);
                }
            }
            // The list is empty when no keyword was given or when no row matched.
            return data;
        }

    }

}

/*
 * Runs the library end to end on a fresh database. It executes the schema script copied beside the
 * program, then inserts a unit and a department under it, a permission group, two users in that
 * group and department, and a grant of function 1 on VanBanDen to the group. It then prints a
 * recipient search, the rendered department tree and a permission check. The order matters,
 * because each Insert sets the Id that later rows link to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using QUADARIO.Security;

namespace QuickStart
{
    /// <summary>
    /// Creates the database on the SQL Server stand-in, adds a department and two users, then
    /// searches recipients, renders the department tree and checks a permission.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // UTF-8 without a byte order mark, so the Vietnamese names print intact.
            Console.OutputEncoding = new UTF8Encoding(false);
            new NDDb().Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "QUADARIO.Security.sql")));

            var so = new PhongBan { Ten = "Sở Nội vụ", Loai = "donvi", ThuTu = 1 };
            so.Insert();
            var vanPhong = new PhongBan { Ten = "Văn phòng", Loai = "phongban", PhongBanParentId = so.Id, ThuTu = 1 };
            vanPhong.Insert();
            var vanThu = new NhomQuyen { Ten = "Văn thư" };
            vanThu.Insert();
            foreach (var (email, ten, ho) in new[] { ("an.nguyen@snv.gov.vn", "An", "Nguyễn Văn"), ("binh.tran@snv.gov.vn", "Bình", "Trần Thị") })
            {
                new NguoiDung(email, ten, ho, null, null, "Abc@123")
                {
                    DonViId = so.Id,
                    DanhSachNhomQuyenCuaNguoiDung = new List<NhomQuyen> { vanThu },
                    DanhSachThongTinNhanVienCuaNguoiDung = new List<NhanVien> { new NhanVien { PhongBanId = vanPhong.Id } },
                }.Insert();
            }
            // The grant names its holder by group type and group name, Văn thư, rather than by
            // group Id.
            new PhanQuyen { DoiTuongDuocPhanQuyenId = "VanBanDen", ChucNangId = 1, LoaiDoiTuongSuDung = "NhomQuyen", TenDoiTuongSuDung = "Văn thư", ChoPhep = true }.Insert();

            Console.WriteLine("Recipients for \"văn an\":");
            foreach (var nguoiNhan in NguoiDung.LayDanhSachNguoiNhan(keyword: "văn an", type: "nd", pbId: null))
                Console.WriteLine("  " + nguoiNhan.Ten + " <" + nguoiNhan.Email + ">, " + nguoiNhan.TenPB + ", " + nguoiNhan.TenDonVi);
            Console.WriteLine("Department tree:");
            Console.WriteLine("  " + SecurityCache.PhongBanTreeRendered(null));
            // The groups are looked up by login name, which comes from the part of the email
            // before the @, while KiemTraQuyen takes the email.
            var nhomQuyen = NDContext.NhomQuyens.LayDanhSachNhomQuyenTheoNguoiDung("binh.tran").ToList();
            Console.WriteLine("May binh.tran open VanBanDen? " + SecurityCache.KiemTraQuyen("VanBanDen", 1, "binh.tran@snv.gov.vn", nhomQuyen));
        }
    }
}

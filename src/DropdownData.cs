/*
 * Plain data carriers for selection lists, with no logic of their own. Two classes take their main
 * values through a constructor, while the third is filled property by property. Nullable ids,
 * dates and flags let a row leave fields empty. Values are stored as given, with no checks for
 * null or format.
 */
using System;
using PSC.UseFul;

namespace QUADARIO.Security
{
    public class NguoiPhongBanNhomNhan
    {
        /// <summary>
        /// Copies each argument into the matching property. NhanLoai is not a parameter, so it
        /// stays null until it is set separately.
        /// </summary>
        public NguoiPhongBanNhomNhan(int? id, string ten, string tenLoai, string email, DateTime? ngayBaoCao, int? nhiemVu)
        {
            Id = id;
            Ten = ten;
            TenLoai = tenLoai;
            Email = email;
            NgayBaoCao = ngayBaoCao;
            NhiemVu = nhiemVu;
        }
        /// <summary>
        /// Parameterless form for callers that fill properties after construction. Every property
        /// starts as null.
        /// </summary>
        public NguoiPhongBanNhomNhan()
        { }

        public int? Id { get; set; }
        public string Ten { get; set; }
        public string TenLoai { get; set; }
        public string Email { get; set; }
        public DateTime? NgayBaoCao { get; set; }
        public int? NhiemVu { get; set; }

        public string NhanLoai { get; set; }
    }

    public class DropdownDataSelect
    {
        /// <summary>
        /// Maps the short parameter names onto the properties, so pbId becomes PhongBanId and
        /// pbGuidId becomes PhongBanGuidId. If loai is omitted, Loai is null. NhomId, TenNhom and
        /// Type are not set here.
        /// </summary>
        public DropdownDataSelect(int? id, int? pbId, int? donviId, string ten, string tenpb, string tendv, string email, string urlImg, Guid? pbGuidId, string loai = default)
        {
            NguoiDungId = id;
            PhongBanId = pbId;
            DonViId = donviId;
            Ten = ten;
            TenPB = tenpb;
            TenDonVi = tendv;
            Email = email;
            UrlImg = urlImg;
            PhongBanGuidId = pbGuidId;
            Loai = loai;
        }
        public DropdownDataSelect()
        { }

        public int? NguoiDungId { get; set; }
        public int? PhongBanId { get; set; }
        public int? DonViId { get; set; }
        public int? NhomId { get; set; }
        public string Ten { get; set; }
        public string TenPB { get; set; }
        public string TenNhom { get; set; }
        public string TenDonVi { get; set; }
        public string Email { get; set; }
        public string UrlImg { get; set; }
        /// <summary>
        /// Phân loại struct TO HRM_CoCauToChuc
        /// </summary>
        public string Loai { get; set; }
        public Guid? PhongBanGuidId { get; set; }

        //2021-08-25 , Add property Type
        public string Type { get; set; }
    }

    //2021-08-17, Update lại class: DropdownKhachHang
    //Bổ sung thêm các trường nguyên gốc lấy từ bảng CRM_KhachHang
    //Nhằm đơn giản hoá thuật toán đẩy dữ liệu lên View
    public class DropdownKhachHang
    {
        /// <summary>
        /// Properties prefixed NDD_ parallel the unprefixed name, birth date, gender, nationality,
        /// address and area ids, so one row can carry both sets. IsToChuc is nullable, so a reader
        /// must handle null apart from false.
        /// </summary>
        public int? Id { get; set; }
        public string TenDayDu { get; set; }
        public string SoDT { get; set; }
        public string Ten { get; set; }
        public string NDD_Ten { get; set; }
        public string Email { get; set; }
        public DateTime? NgaySinh { get; set; }
        public DateTime? NDD_NgaySinh { get; set; }
        public bool? GioiTinh { get; set; }
        public bool? NDD_GioiTinh { get; set; }
        public string SoCMND { get; set; }
        public DateTime? NgayCapCMND { get; set; }
        public string NoiCapCMND { get; set; }
        public string QuocTich { get; set; }
        public string NDD_QuocTich { get; set; }
        /// <summary>
        /// TinhThanh, QuanHuyen and PhuongXa hold integer ids, not names.
        /// </summary>
        public int? TinhThanh { get; set; }
        public int? NDD_TinhThanh { get; set; }
        public int? QuanHuyen { get; set; }
        public int? NDD_QuanHuyen { get; set; }
        public int? PhuongXa { get; set; }
        public int? NDD_PhuongXa { get; set; }
        public string DiaChi { get; set; }
        public string NDD_DiaChi { get; set; }
        public string SoDKKD { get; set; }
        public string SoQuyetDinhThanhLap { get; set; }
        public DateTime? NgayCapQuyetDinh { get; set; }
        public string MaSoThue { get; set; }
        public string Website { get; set; }
        public bool? IsToChuc { get; set; }
        public string TenHienThi { get; set; }
    }
}

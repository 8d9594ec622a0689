/*
 * Entity storing a copy of a NguoiDung's account and profile fields, plus a ThucHien string. The
 * copying constructor fills it one property at a time from a NguoiDung. Every copied value is a
 * string, a nullable value type or a Guid?. So later changes to the source's properties do not
 * reach a copy already made.
 */
using System;

namespace QUADARIO.Security
{
    public class LichSuNguoiDung : Entity<LichSuNguoiDung>
    {
        public LichSuNguoiDung() : base() { }

        /// <summary>
        /// Copies each listed property from nd. nd must not be null: the first read, nd.Id, would
        /// throw a NullReferenceException. No base constructor is named, so the base's
        /// parameterless constructor runs first, as it does for the parameterless overload.
        /// </summary>
        public LichSuNguoiDung(NguoiDung nd)
        {
            // Id takes nd.Id, the same value stored later in NguoiDungId, so a new copy starts
            // with Id equal to the source's key.
            Id = nd.Id;
            DonViId = nd.DonViId;
            TenDangNhap = nd.TenDangNhap;
            // MatKhau is copied exactly as nd holds it, with no change.
            MatKhau = nd.MatKhau;
            Photo = nd.Photo;
            HoVaTenDem = nd.HoVaTenDem;
            HocHamHocViVietTat = nd.HocHamHocViVietTat;
            SoDT = nd.SoDT;
            Ten = nd.Ten;
            NDD_Ten = nd.NDD_Ten;
            Email = nd.Email;
            NgaySinh = nd.NgaySinh;
            NDD_NgaySinh = nd.NDD_NgaySinh;
            NguoiQuanLyId = nd.NguoiQuanLyId;
            KhongChoDangNhap = nd.KhongChoDangNhap;
            KhongChoDoiMatKhau = nd.KhongChoDoiMatKhau;
            DoiMatKhauKhiDangNhapLanDau = nd.DoiMatKhauKhiDangNhapLanDau;
            MatKhauKhongHetHan = nd.MatKhauKhongHetHan;
            NgayDangNhapCuoiCung = nd.NgayDangNhapCuoiCung;
            DangNhapLanDau = nd.DangNhapLanDau;
            DangOnline = nd.DangOnline;
            GioiTinh = nd.GioiTinh;
            NDD_GioiTinh = nd.NDD_GioiTinh;
            SoCMND = nd.SoCMND;
            NgayCapCMND = nd.NgayCapCMND;
            NoiCapCMND = nd.NoiCapCMND;
            QuocTich = nd.QuocTich;
            NDD_QuocTich = nd.NDD_QuocTich;
            TinhThanh = nd.TinhThanh;
            NDD_TinhThanh = nd.NDD_TinhThanh;
            QuanHuyen = nd.QuanHuyen;
            NDD_QuanHuyen = nd.NDD_QuanHuyen;
            PhuongXa = nd.PhuongXa;
            NDD_PhuongXa = nd.NDD_PhuongXa;
            DiaChi = nd.DiaChi;
            NDD_DiaChi = nd.NDD_DiaChi;
            NguyenQuan = nd.NguyenQuan;
            SoDKKD = nd.SoDKKD;
            SoQuyetDinhThanhLap = nd.SoQuyetDinhThanhLap;
            NgayCapQuyetDinh = nd.NgayCapQuyetDinh;
            MaSoThue = nd.MaSoThue;
            SoFax = nd.SoFax;
            Website = nd.Website;
            DaXoa = nd.DaXoa;
            Loai = nd.Loai;
            NgayDangKy = nd.NgayDangKy;
            HRMOid = nd.HRMOid;
            TenDayDu = nd.TenDayDu;
            IsToChuc = nd.IsToChuc;
            // NguoiDungId is also set from nd.Id. It is the only property here that does not
            // mirror a same-named property of nd.
            NguoiDungId = nd.Id;
            // SoCCCD is copied last. The order of these assignments does not matter, because each
            // one reads a single property of nd and writes a single property here.
            SoCCCD = nd.SoCCCD;
        }


        /// <summary>
        /// Passes defaults to the base constructor and copies nothing from any NguoiDung.
        /// </summary>
        public LichSuNguoiDung(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
        public int? NguoiDungId { get; set; }
        public int? DonViId { get; set; }
        public string TenDangNhap { get; set; }
        public string MatKhau { get; set; }
        public string Photo { get; set; }
        public string HoVaTenDem { get; set; }
        public string HocHamHocViVietTat { get; set; }
        public string SoDT { get; set; }
        public string Ten { get; set; }
        public string NDD_Ten { get; set; }
        public string Email { get; set; }
        public DateTime? NgaySinh { get; set; }
        public DateTime? NDD_NgaySinh { get; set; }
        public int? NguoiQuanLyId { get; set; }
        public bool? KhongChoDangNhap { get; set; }
        public bool? KhongChoDoiMatKhau { get; set; }
        public bool? DoiMatKhauKhiDangNhapLanDau { get; set; }
        public bool? MatKhauKhongHetHan { get; set; }
        public DateTime? NgayDangNhapCuoiCung { get; set; }
        public bool? DangNhapLanDau { get; set; }
        public bool? DangOnline { get; set; }
        public bool? GioiTinh { get; set; }
        public bool? NDD_GioiTinh { get; set; }
        public string SoCMND { get; set; }
        public DateTime? NgayCapCMND { get; set; }
        public string NoiCapCMND { get; set; }
        public string QuocTich { get; set; }
        public string NDD_QuocTich { get; set; }
        public int? TinhThanh { get; set; }
        public int? NDD_TinhThanh { get; set; }
        public int? QuanHuyen { get; set; }
        public int? NDD_QuanHuyen { get; set; }
        public int? PhuongXa { get; set; }
        public int? NDD_PhuongXa { get; set; }
        public string DiaChi { get; set; }
        public string NDD_DiaChi { get; set; }
        public string NguyenQuan { get; set; }
        public string SoDKKD { get; set; }
        public string SoQuyetDinhThanhLap { get; set; }
        public DateTime? NgayCapQuyetDinh { get; set; }
        public string MaSoThue { get; set; }
        public string SoFax { get; set; }
        public string Website { get; set; }
        public bool? DaXoa { get; set; }
        public string Loai { get; set; }
        public DateTime? NgayDangKy { get; set; }
        public Guid? HRMOid { get; set; }
        public string TenDayDu { get; set; }
        public bool? IsToChuc { get; set; }
        /// <summary>
        /// The copying constructor does not set ThucHien, so it stays null until a caller assigns
        /// it.
        /// </summary>
        public string ThucHien { get; set; }
        public string SoCCCD { get; set; }
    }
}

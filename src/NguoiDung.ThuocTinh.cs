/*
 * Declares one part of the NguoiDung entity as plain auto-properties with no logic, so reads and
 * writes only store and return values. Almost every value-typed member is nullable, so an unset
 * field stays distinct from zero, false or a default date. The constructor passes its flag
 * straight to the Entity<NguoiDung> base.
 */
using HRM.Domain;
using System;
using System.Transactions;

namespace QUADARIO.Security
{
    public partial class NguoiDung : Entity<NguoiDung>
    {
        /// <summary>
        /// No parameterless constructor is declared here, so callers must supply the flag.
        /// </summary>
        public NguoiDung(bool defaults) : base(defaults) { }

        /// <summary>
        /// Null and 0 stay distinct; reading Id.Value while it is null throws
        /// InvalidOperationException, so check HasValue first.
        /// </summary>
        public int? Id { get; set; }
        public int? DonViId { get; set; }
        public string TenDangNhap { get; set; }
        public string MatKhau { get; set; }
        public string Photo { get; set; }
        public string HoVaTenDem { get; set; }
        public string HocHamHocViVietTat { get; set; }
        public string SoDT { get; set; }
        public string Ten { get; set; }
        /// <summary>
        /// Each NDD_ field pairs with a same-named field of the same type (Ten, NgaySinh, GioiTinh,
        /// QuocTich, TinhThanh, QuanHuyen, PhuongXa, DiaChi); setting one never changes the other.
        /// </summary>
        public string NDD_Ten { get; set; }
        public string Email { get; set; }
        public DateTime? NgaySinh { get; set; }
        public DateTime? NDD_NgaySinh { get; set; }
        public int? NguoiQuanLyId { get; set; }
        /// <summary>
        /// These bool? flags have three states: a test like x == true treats null as false, while
        /// x.Value throws on null.
        /// </summary>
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
        /// <summary>
        /// Being nullable, HRMOid keeps null separate from Guid.Empty.
        /// </summary>
        public Guid? HRMOid { get; set; }
        public string TenDayDu { get; set; }
        public bool? IsToChuc { get; set; }
        public string MaNguoiDung { get; set; }
        public string GhiChu { get; set; }
        public string SoCCCD { get; set; }
        public bool? IsRegisSinged { get; set; }
        public DateTime? NgayDangKyNoiBo { get; set; }
        public bool? IsRegisSignRep { get; set; }
        public bool? IsSignedPublic { get; set; }
    }
}

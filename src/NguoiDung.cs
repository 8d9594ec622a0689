/*
 * Manages the user account entity: building a new account with a derived login name and
 * first-login defaults, and saving, updating and deleting it together with its role, work-group
 * and employee rows in one NDUnitOfWork. The flags UpdateLogin, ResetPassword and UpdatePasss, set
 * by the caller before Update, choose which write path runs. MatKhau is run through AsEncodeMD5 on
 * insert and whenever a new password is set, and old-password checks compare against that encoded
 * value. Insert and the full Update clear the "NhanVienKey" entry of SecurityCache after
 * completing. Static helpers build a mixed recipient list and strip Vietnamese diacritics.
 */
using HRM.Domain;
using PSC.UseFul;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;

namespace QUADARIO.Security
{
    public partial class NguoiDung : Entity<NguoiDung>
    {
        public NguoiDung()
        {
            UpdatePasss = false;
            UpdateLogin = false;
        }
        /// <summary>
        /// When true, a normal Update first checks MatKhauCu against the stored MatKhau and only
        /// then replaces it with MatKhauMoi.
        /// </summary>
        public bool UpdatePasss
        {
            get;
            set;
        }
        /// <summary>
        /// When true, Update sets a new password (MatKhauMoi, or the PwDefault app setting if it is
        /// null) and saves only the user row, without touching role, group or employee rows.
        /// </summary>
        public bool ResetPassword
        {
            get;
            set;
        }
        /// <summary>
        /// Plain-text old password, compared after AsEncodeMD5 with the stored MatKhau, so MatKhau
        /// must still hold the encoded value loaded for this user.
        /// </summary>
        public string MatKhauCu
        {
            get;
            set;
        }

        public string MatKhauMoi
        {
            get;
            set;
        }
        /// <summary>
        /// When true, Update only records a login history row and saves the user, returning before
        /// any password or membership handling and without clearing the cache.
        /// </summary>
        public bool UpdateLogin
        {
            get;
            set;
        }
        public List<NhomLamViec> DanhSachNhomLamViecCuaNguoiDung
        { get; set; }

        public List<NguoiDungThamGiaNhom> DanhSachNguoiThamGiaNhomCuaNguoiDung
        { get; set; }

        public List<NhomQuyen> DanhSachNhomQuyenCuaNguoiDung
        { get; set; }

        public List<NguoiDungThuocNhomQuyen> DanhSachNguoiDungThuocNhomQuyenCuaNguoiDung
        { get; set; }
        public List<NhanVien> DanhSachThongTinNhanVienCuaNguoiDung
        { get; set; }


        public string TenPhongBan { get; set; }

        public int PhongBanId { get; set; }
        /// <summary>
        /// Builds a new account whose MatKhau is still plain text; Insert encodes it, so calling
        /// Insert on this object only once avoids encoding it twice.
        /// </summary>
        public NguoiDung(string email, string ten, string ho,
            string sdt, string hochamhocvi, string PwDefault)
        {
            this.Email = email;
            this.Ten = ten;
            this.HoVaTenDem = ho;
            this.TenDayDu = ho + " " + ten;
            this.SoDT = sdt;
            this.HocHamHocViVietTat = hochamhocvi;
            this.MatKhau = PwDefault;


            if (!this.Email.IsNullOrEmpty() && this.Email.Contains("@"))
            {
                this.TenDangNhap = this.Email.Substring(0, this.Email.IndexOf("@"));
            }
            else
            {   //Tạo tự động từ chữ cái đầu của họ và tên đệm cùng với tên
                // With no usable email, ho must be non-null because Trim is called on it; repeated
                // spaces make empty pieces, which the Length check skips.
                string[] strarray = ho.Trim().Split(' ');
                string firstname = strarray.Aggregate(string.Empty, (current, next) => current + (next.Length > 0 ? next[0].ToString() : string.Empty));
                // Example: ho "Nguyen Van", ten "An" gives initials "NV", then "NV An", then
                // AsNonUnicode is applied.
                this.TenDangNhap = (firstname + " " + ten).AsNonUnicode();
            }
            // New accounts may log in, must change the password on first login, have a
            // non-expiring password and are marked as not yet logged in.
            this.KhongChoDangNhap = false;
            this.DoiMatKhauKhiDangNhapLanDau = true;
            this.MatKhauKhongHetHan = true;
            this.DangNhapLanDau = true;
            this.KhongChoDoiMatKhau = false;

        }

        /// <summary>
        /// Returns one flat list in a fixed order: every user except the one whose Email equals
        /// EmailNguoiDangNhap, then all departments if isDepartment, then all work groups if
        /// isGroup. Ids come from different tables and can repeat across kinds, so TenLoai is what
        /// tells an entry's kind apart.
        /// </summary>
        public static IEnumerable<NguoiPhongBanNhomNhan> LayDanhSachNguoiDungPhongBanNhomLamViec(string EmailNguoiDangNhap, bool isDepartment, bool isGroup)
        {
            List<NguoiPhongBanNhomNhan> dsnguoiphongbannhomnhan = new List<NguoiPhongBanNhomNhan>();

            //Lay nguoi dung
            var dsnguoidung = NDContext.NguoiDungs.All("Email != @0", null, 0, EmailNguoiDangNhap).ToList();
            foreach (var item in dsnguoidung)
            {
                var nguoiNhan = new NguoiPhongBanNhomNhan();
                nguoiNhan.Id = item.Id.Value;
                nguoiNhan.Ten = item.HoVaTenDem + " " + item.Ten;
                nguoiNhan.Email = item.Email;
                nguoiNhan.TenLoai = "NGƯỜI DÙNG";
                dsnguoiphongbannhomnhan.Add(nguoiNhan);
            }
            if (isDepartment)
            {
                //Lay phong ban
                var dsphongban = NDContext.PhongBans.All().ToList();
                foreach (var item in dsphongban)
                {
                    var nguoiNhan = new NguoiPhongBanNhomNhan();
                    nguoiNhan.Id = item.Id.Value;
                    nguoiNhan.Ten = item.Ten;
                    // Departments without an email get the fixed value "chuaco" so Email is never
                    // null in the result.
                    if (item.Email != null)
                    {
                        nguoiNhan.Email = item.Email;
                    }
                    else
                    {
                        nguoiNhan.Email = "chuaco";
                    }
                    nguoiNhan.TenLoai = "PHÒNG BAN";
                    dsnguoiphongbannhomnhan.Add(nguoiNhan);
                }
            }
            if (isGroup)
            {
                //Lay nhom lam viec
                var dsnhomlamviec = NDContext.NhomLamViecs.All().ToList();
                foreach (var item in dsnhomlamviec)
                {
                    var nguoiNhan = new NguoiPhongBanNhomNhan();
                    nguoiNhan.Id = item.Id.Value;
                    nguoiNhan.Ten = item.Ten;
                    // Work groups carry no email here, so every group entry gets the same "chuaco"
                    // value.
                    nguoiNhan.Email = "chuaco";
                    nguoiNhan.TenLoai = "NHÓM LÀM VIỆC";
                    dsnguoiphongbannhomnhan.Add(nguoiNhan);
                }
            }
            return dsnguoiphongbannhomnhan;
        }
        /// <summary>
        /// Encodes MatKhau, inserts the user and then its role links, group links and employee
        /// rows, all completed as one unit of work, and returns the new Id.
        /// </summary>
        public override int Insert()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                try
                {
                    this.MatKhau = this.MatKhau.AsEncodeMD5();
                    // Only accounts whose Loai is exactly "khachhang" get a registration date;
                    // other kinds leave NgayDangKy as set by the caller.
                    if (this.Loai == "khachhang")
                    {
                        NgayDangKy = DateTime.Now;
                    }
                    unitOfWork.Insert(this);

                    #region DanhSachNhomQuyen
                    // The child rows are built after the user insert so they can use this.Id, the
                    // same Id returned as Id.Value at the end; a null list simply adds nothing.
                    if (DanhSachNhomQuyenCuaNguoiDung != null)
                    {
                        foreach (var item in DanhSachNhomQuyenCuaNguoiDung)
                        {
                            var nguoiDungThuocNhomQuyen = new NguoiDungThuocNhomQuyen
                            {
                                NguoiDungId = this.Id,
                                NhomQuyenId = item.Id,
                            };
                            unitOfWork.Insert(nguoiDungThuocNhomQuyen);
                        }
                    }
                    #endregion
                    #region DanhSachNgươiThamGiaNhomLamViec
                    if (DanhSachNhomLamViecCuaNguoiDung != null)
                    {
                        foreach (var item in DanhSachNhomLamViecCuaNguoiDung)
                        {
                            var nguoiDungThamGiaNhom = new NguoiDungThamGiaNhom
                            {
                                NguoiDungId = this.Id,
                                NhomLamViecId = item.Id,
                            };
                            unitOfWork.Insert(nguoiDungThamGiaNhom);
                        }
                    }

                    #endregion
                    #region DanhSách thông tin nhân viên
                    if (DanhSachThongTinNhanVienCuaNguoiDung != null)
                    {
                        foreach (var item in DanhSachThongTinNhanVienCuaNguoiDung)
                        {
                            item.NguoiDungId = this.Id;
                            unitOfWork.Insert(item);
                        }
                    }
                    #endregion

                    unitOfWork.Complete();//transaction kết thúc ở đây
                    // Cleared only after Complete, so cached employee data is dropped once the new
                    // rows are written.
                    SecurityCache.Clear("NhanVienKey");
                    return this.Id.Value;
                }
                catch (BusinessLayerException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    unitOfWork.Dispose();
                }
            }
        }
        /// <summary>
        /// Takes one of three paths, checked in order: UpdateLogin, then ResetPassword, then the
        /// full update with an optional password change and membership replacement.
        /// </summary>
        public override void Update()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                try
                {
                    if (UpdateLogin == true)
                    {
                        // The history row is added in the same unit of work as the user update, so
                        // both are completed together.
                        LichSuNguoiDung ls = new LichSuNguoiDung(this);
                        ls.NguoiDungId = this.Id;
                        ls.ThucHien = "Đăng nhập";
                        unitOfWork.Insert(ls);
                        unitOfWork.Update(this);
                        unitOfWork.Complete();//transaction kết thúc ở đây
                        return;
                    }

                    if (ResetPassword == true)
                    {
                        if (this.MatKhauMoi != null)
                        {
                            this.MatKhau = this.MatKhauMoi.AsEncodeMD5();
                        }
                        else
                        {
                            this.MatKhau = WebConfigurationManager.AppSettings["PwDefault"].AsEncodeMD5();
                        }
                        unitOfWork.Update(this);
                    }
                    else
                    {
                        if (UpdatePasss == true)
                        {
                            // A wrong old password throws before any write is queued, keyed
                            // "MatKhauCu" so the caller can attach the message to that field.
                            if (MatKhauCu.AsEncodeMD5() == this.MatKhau)
                                this.MatKhau = this.MatKhauMoi.AsEncodeMD5();
                            else
                                throw new BusinessLayerException("MatKhauCu", "Mật khẩu cũ không đúng.");
                        }


                        unitOfWork.Update(this);
                        #region DanhSachNhomQuyen

                        // A null list leaves existing role links as they are; an empty list
                        // deletes them all and adds none. Old links are removed through each
                        // item's own Delete before the new ones are queued on the unit of work.
                        if (DanhSachNhomQuyenCuaNguoiDung != null)
                        {
                            var DanhsachDaDeQuyen = NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId=@0", parms: this.Id);
                            foreach (var item1 in DanhsachDaDeQuyen)
                            {
                                item1.Delete();
                            }

                            foreach (var item in DanhSachNhomQuyenCuaNguoiDung)
                            {
                                //Cấp lại cho nó quyền khác
                                var nguoiDungThuocNhomQuyen = new NguoiDungThuocNhomQuyen
                                {
                                    NguoiDungId = this.Id,
                                    NhomQuyenId = item.Id,
                                };
                                unitOfWork.Insert(nguoiDungThuocNhomQuyen);
                            }
                        }
                        #endregion
                        #region DanhSachNhomLamViec
                        // Same replace-all rule as the roles: null keeps the current group
                        // memberships, an empty list removes every one.
                        if (DanhSachNhomLamViecCuaNguoiDung != null)
                        {
                            var DanhsachDaDeQuyen = NDContext.NguoiDungThamGiaNhoms.All("NguoiDungId=@0", parms: this.Id);
                            foreach (var item1 in DanhsachDaDeQuyen)
                            {
                                item1.Delete();
                            }

                            foreach (var item in DanhSachNhomLamViecCuaNguoiDung)
                            {
                                //Cấp lại chô nó nhóm làm việc khác
                                var nguoiDungThuocNhomQuyen = new NguoiDungThamGiaNhom
                                {
                                    NguoiDungId = this.Id,
                                    NhomLamViecId = item.Id,
                                };
                                unitOfWork.Insert(nguoiDungThuocNhomQuyen);
                            }
                        }
                        #endregion
                        #region DanhSách thông tin nhân viên
                        if (DanhSachThongTinNhanVienCuaNguoiDung != null)
                        {
                            // Unlike roles and groups, an empty employee list keeps the existing
                            // rows, because the replacement runs only when Count is above zero.
                            if (DanhSachThongTinNhanVienCuaNguoiDung.Count > 0)
                            {
                                var DanhsachDaDeQuyen = NDContext.NhanViens.All("NguoiDungId=@0", parms: Id);
                                foreach (var item1 in DanhsachDaDeQuyen)
                                {
                                    item1.Delete();
                                }
                                foreach (var item in DanhSachThongTinNhanVienCuaNguoiDung)
                                {
                                    item.NguoiDungId = this.Id;
                                    // On update each employee row also gets this user's DonViId,
                                    // which Insert does not set.
                                    item.ThuocDonViId = this.DonViId;
                                    unitOfWork.Insert(item);
                                }
                            }
                        }
                        #endregion
                    }

                    unitOfWork.Complete(); //transaction kết thúc ở đây
                    SecurityCache.Clear("NhanVienKey");
                }
                catch (BusinessLayerException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    unitOfWork.Dispose();
                }
            }
        }
        /// <summary>
        /// Records a "Xóa" history row and deletes the user in the same unit of work; the
        /// SecurityCache entry is not cleared here.
        /// </summary>
        public override void Delete()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                try
                {
                    LichSuNguoiDung ls = new LichSuNguoiDung(this);
                    ls.NguoiDungId = this.Id;
                    ls.ThucHien = "Xóa";
                    unitOfWork.Insert(ls);
                    unitOfWork.Delete(this);
                    unitOfWork.Complete();//transaction kết thúc ở đây
                }
                catch (BusinessLayerException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    unitOfWork.Dispose();
                }
            }
        }
        /// <summary>
        /// Decomposes s into base letters plus combining marks (FormD), removes the marks with the
        /// regex, then maps đ and Đ, which have no decomposition, to d and D. Example: "Đặng"
        /// becomes "Dang". s must not be null, since Normalize is called on it.
        /// </summary>
        public static string convertToUnSign3(string s)
        {
            Regex regex = new Regex("\\p{IsCombiningDiacriticalMarks}+");
            string temp = s.Normalize(NormalizationForm.FormD);
            return regex.Replace(temp, String.Empty).Replace('\u0111', 'd').Replace('\u0110', 'D');
        }
    }
}

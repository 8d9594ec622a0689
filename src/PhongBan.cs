/*
 * Defines the department entity and a small dropdown row type. Insert, Update and Delete each run
 * inside an NDUnitOfWork: they write the department together with its DonViPhanMem links, or
 * soft-delete it along with its staff and their users, then call Complete, and only after that
 * clear the department cache keys. Two static helpers read departments for a user's staff records,
 * or search department names with SQL Server full-text FREETEXT joined to their administrative
 * unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PSC.UseFul;

namespace QUADARIO.Security
{
    public class PhongBan : Entity<PhongBan>
    {
        /// <summary>
        /// Creating the three lists here lets Insert and Update loop over them with no null check;
        /// the PhongBan(bool) constructor leaves them unset.
        /// </summary>
        public PhongBan()
        {
            DanhSachPhanMem = new List<PhanMem>();
            DanhSachPhongBan = new List<PhongBan>();
            DonViPhanMems = new List<DonViPhanMem>();
        }
        public bool Check { get; set; }
        public List<PhongBan> DanhSachPhongBan { get; set; }
        public List<PhanMem> DanhSachPhanMem { get; set; }
        public List<DonViPhanMem> DonViPhanMems { get; set; }
        /// <summary>
        /// Same queries as PhongBans.LayDanhSachPhongBanTheoNguoiDung, callable without a
        /// repository.
        /// </summary>
        public static IEnumerable<PhongBan> LayDanhSachPhongBanNguoiDung(int? nguoiDungId)
        {
            var ds_nhanvien = NDContext.NhanViens.All("NguoiDungId = @0", parms: nguoiDungId);
            // The ids are spliced into the IN list as text; if the user has no NhanVien rows
            // CommaSeparate gives '', and the IN clause matches no row.
            string danhsachPhongBanId = ds_nhanvien.CommaSeparate(t => t.PhongBanId);
            var DanhSachPhongBan = NDContext.PhongBans.All("Id In (" + danhsachPhongBanId + ")");
            return DanhSachPhongBan;
        }
        public override int Insert()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                // The department is inserted first; each link row copies Id after that insert, and
                // the method returns Id.Value.
                unitOfWork.Insert(this);
                // One DonViPhanMem link is inserted per software in DanhSachPhanMem; an empty list
                // inserts only the department.
                foreach (var phanmem in DanhSachPhanMem)
                {
                    var donvi_phanmem = new DonViPhanMem();
                    donvi_phanmem.DonViId = Id;
                    donvi_phanmem.AppId = phanmem.Id;
                    unitOfWork.Insert(donvi_phanmem);
                }
                unitOfWork.Complete();
                // The caches are cleared only after Complete returns, so a failed write leaves
                // them untouched. This key list differs from Update's and Delete's: it has
                // PhongBanTreeKey2 and lacks PhongBanTreeRendered_V2.
                SecurityCache.Clear("PhongBanKey");
                SecurityCache.Clear("PhongBanDicKey");
                SecurityCache.Clear("PhongBanTreeKey");
                SecurityCache.Clear("PhongBanTreeKey2");
                SecurityCache.Clear("PhongBanTreeCapTiepNhanKey");
                SecurityCache.Clear("CapTiepNhanKey");
                SecurityCache.Clear("PhongBanTreeRendered_V1");
                return Id.Value;
            }

        }

        /// <summary>
        /// Replaces the links wholesale: every row in DonViPhanMems is deleted, then one link per
        /// DanhSachPhanMem entry is inserted. Example: links for apps 1 and 2, with DanhSachPhanMem
        /// holding 2 and 3, end as links for 2 and 3. Only links held in DonViPhanMems are deleted,
        /// and PhongBans.Single is the shown code that fills that list.
        /// </summary>
        public override void Update()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                foreach (var item in DonViPhanMems)
                {
                    unitOfWork.Delete(item);
                }
                foreach (var phanmem in DanhSachPhanMem)
                {
                    var donvi_phanmem = new DonViPhanMem();
                    donvi_phanmem.DonViId = Id;
                    donvi_phanmem.AppId = phanmem.Id;
                    unitOfWork.Insert(donvi_phanmem);
                }
                // The department row itself is updated last, inside the same transaction as the
                // link changes.
                unitOfWork.Update(this);

                unitOfWork.Complete();
                SecurityCache.Clear("PhongBanKey");
                SecurityCache.Clear("PhongBanDicKey");
                SecurityCache.Clear("PhongBanTreeKey");
                SecurityCache.Clear("PhongBanTreeCapTiepNhanKey");
                SecurityCache.Clear("CapTiepNhanKey");
                SecurityCache.Clear("PhongBanTreeRendered_V1");
                SecurityCache.Clear("PhongBanTreeRendered_V2");
            }
        }
        /// <summary>
        /// Soft delete: no rows are removed. Every staff record in this department gets IsDelete
        /// and its user gets DaXoa, then the department gets IsDelete, all in one transaction.
        /// </summary>
        public override void Delete()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                var listNhanVien = NDContext.NhanViens.All("PhongBanId = @0", parms: Id);
                foreach (var item in listNhanVien)
                {
                    // The staff record's user; Single may return null, and with no matching user,
                    // setting DaXoa throws and the whole transaction rolls back.
                    var nguoiDung = NDContext.NguoiDungs.Single($"Id = @0", item.NguoiDungId);
                    nguoiDung.DaXoa = true;
                    unitOfWork.Update(nguoiDung);
                    item.IsDelete = true;
                    unitOfWork.Update(item);
                }
                IsDelete = true;
                unitOfWork.Update(this);
                unitOfWork.Complete();
                SecurityCache.Clear("PhongBanKey");
                SecurityCache.Clear("PhongBanDicKey");
                SecurityCache.Clear("PhongBanTreeKey");
                SecurityCache.Clear("PhongBanTreeCapTiepNhanKey");
                SecurityCache.Clear("CapTiepNhanKey");
                SecurityCache.Clear("PhongBanTreeRendered_V1");
            }
        }

        /// <summary>
        /// Returns an empty list when keyword is null or empty, without querying. Otherwise it
        /// returns at most 10 departments whose Ten matches keyword under FREETEXT, each with its
        /// administrative unit, optionally limited to unit dvId.
        /// </summary>
        public static IEnumerable<DropdownPhongBanSelect> LayDanhSachPhongBanNhan(string keyword = "", int? dvId = null) 
        {
            var resultArr = new List<DropdownPhongBanSelect>();

            if (!string.IsNullOrEmpty(keyword))
            {
                var query = @"select top 10 pb.Id,pb.Ten, dv.Id dvId, dv.Ten TenDonVi from PhongBan pb
                                join DonViHanhChinh dv on dv.Id = pb.ThuocDonViId";
                // keyword is bound as @0, while dvId is written into the SQL as its integer text;
                // for example, 5 gives ' AND dv.Id =5'.
                var whereClause = "FREETEXT (pb.Ten, @0)" + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                var result = NDContext.Query(query + " Where " + whereClause, keyword);

                foreach (var item in result)
                {
                    // The selected columns are aliased dvId and TenDonVi to match the property
                    // names read here.
                    var obj = new DropdownPhongBanSelect() {
                        Id = item.Id,
                        Ten = item.Ten,
                        DonViId = item.dvId,
                        TenDonVi = item.TenDonVi
                    };

                    resultArr.Add(obj);
                }
            }
            return resultArr;
        }

        public PhongBan(bool defaults) : base(defaults)
        {
        }
        public int? Id { get; set; }
        public string Ten { get; set; }
        public string MaPhongBan { get; set; }
        public int? ThuTu { get; set; }
        public string DiaChi { get; set; }
        public string SoDT { get; set; }
        public string Email { get; set; }
        public string Photo { get; set; }
        public int? PhongBanParentId { get; set; }
        public int? PhongBanTheoNhomParentId { get; set; }
        public string Loai { get; set; }
        public int? ThuocDonViId { get; set; }
        public int? CapTiepNhan { get; set; }
        public string SoDTCanBo { get; set; }
        public string SoDTDDCoQuan { get; set; }
        public string EmailCanBo { get; set; }
        public string EmailNguoiDungDauCQ { get; set; }
        public string EmailCCHC1 { get; set; }
        public string EmailCCHC2 { get; set; }
        public string TenDonViSMS { get; set; }
        public string MaBuuDien { get; set; }
        public bool? IsNhanHSLienThong { get; set; }
        public Guid? HRMOid { get; set; }
        public Guid? HRMChaOid { get; set; }
        public bool? IsNotUse { get; set; }
        public bool? IsDelete { get; set; }
    }

    /// <summary>
    /// Plain row for the department dropdown; the parameterless constructor serves the object
    /// initializer in LayDanhSachPhongBanNhan.
    /// </summary>
    public class DropdownPhongBanSelect
    {
        public int Id { get; set; }
        public int DonViId { get; set; }
        public string Ten { get; set; }
        public string TenDonVi { get; set; }

        public DropdownPhongBanSelect(int id, int dvId, string ten, string tendonvi)
        {
            Id = id;
            DonViId = dvId;
            Ten = ten;
            TenDonVi = tendonvi;
        }

        public DropdownPhongBanSelect() { }
    }
}

/*
 * Gives each security entity type a repository, plus two transaction wrappers. The repository
 * passes reads, writes and aggregates to one shared static instance of that entity. Some
 * repositories override Single, All or Paged to fill related lists through NDContext after the
 * base read, or to drop departments named Root. Several lookups read a link table first, join the
 * ids it names into text and then read the target rows with an Id IN list. UnitOfWork begins a
 * transaction when it is built, sends writes through its Db, ends the transaction in Complete and
 * calls RollbackTransaction in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlTypes;
using System.Data.Common;
using PSC.UseFul;
using System.Transactions;
using System.Data;

namespace QUADARIO.Security
{
    #region [ BanDichs Model ]
    // --------------------------------------------------
    // BanDich
    // --------------------------------------------------
    public class BanDichs : Repository<BanDich>
    {
        #region [ Constructors ]
        /// <summary>
        /// Like every repository in this file, this passes a null Db, so the Repository constructor
        /// calls Entity&lt;BanDich&gt;.Init with null for all three arguments.
        /// </summary>
        public BanDichs() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ DanhSachNgayNghis Model ]
    // --------------------------------------------------
    // DanhSachNgayNghi
    // --------------------------------------------------
    public class DanhSachNgayNghis : Repository<DanhSachNgayNghi>
    {
        #region [ Constructors ]
        public DanhSachNgayNghis() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ CauHinhChungs Model ]
    // --------------------------------------------------
    // CauHinhChung
    // --------------------------------------------------
    public class CauHinhChungs : Repository<CauHinhChung>
    {
        #region [ Constructors ]
        public CauHinhChungs() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ ConfigRouteLinks Model ]
    // --------------------------------------------------
    // ConfigRouteLink
    // --------------------------------------------------
    public class ConfigRouteLinks : Repository<ConfigRouteLink>
    {
        #region [ Constructors ]
        public ConfigRouteLinks() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ DonViPhanMems Model ]
    // --------------------------------------------------
    // DonViPhanMem
    // --------------------------------------------------
    public class DonViPhanMems : Repository<DonViPhanMem>
    {
        #region [ Constructors ]
        public DonViPhanMems() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ DonViHanhChinhs Model ]
    // --------------------------------------------------
    // DonViHanhChinh
    // --------------------------------------------------
    public class DonViHanhChinhs : Repository<DonViHanhChinh>
    {
        /// <summary>
        /// Loads the unit and also fills its direct children, meaning the units whose ChaId equals
        /// id; null when no unit has that id.
        /// </summary>
        public override DonViHanhChinh Single(int? id)
        {
            var donViHanhChinh = base.Single(id);
            if (donViHanhChinh == null)
                return null;
            // The children are read with id as a bound parameter, and the new list replaces
            // whatever DanhSachDonViHanhChinh held before.
            donViHanhChinh.DanhSachDonViHanhChinh = NDContext.DonViHanhChinhs.All("ChaId=@0", parms: id).ToList();
            return donViHanhChinh;
        }
        #region [ Constructors ]
        public DonViHanhChinhs() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ LichSuNguoiDungs Model ]
    // --------------------------------------------------
    // LichSuNguoiDung
    // --------------------------------------------------
    public class LichSuNguoiDungs : Repository<LichSuNguoiDung>
    {
        #region [ Constructors ]
        public LichSuNguoiDungs() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ Logs Model ]
    // --------------------------------------------------
    // Log
    // --------------------------------------------------
    public class Logs : Repository<Log>
    {
        #region [ Constructors ]
        public Logs() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ NgonNgus Model ]
    // --------------------------------------------------
    // NgonNgu
    // --------------------------------------------------
    public class NgonNgus : Repository<NgonNgu>
    {
        #region [ Constructors ]
        public NgonNgus() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ PhanMems Model ]
    // --------------------------------------------------
    // PhanMem
    // --------------------------------------------------
    public class PhanMems : Repository<PhanMem>
    {
        #region [ Constructors ]
        public PhanMems() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ ChucNangs Model ]
    // --------------------------------------------------
    // ChucNang
    // --------------------------------------------------
    public class ChucNangs : Repository<ChucNang>
    {
        #region [ Constructors ]
        public ChucNangs() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ Menus Model ]
    // --------------------------------------------------
    // Menu
    // --------------------------------------------------
    public class Menus : Repository<Menu>
    {
        #region [ Constructors ]
        public Menus() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ ChucVus Model ]
    // --------------------------------------------------
    // ChucVu
    // --------------------------------------------------
    public class ChucVus : Repository<ChucVu>
    {
        #region [ Constructors ]
        public ChucVus() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ DoiTuongDuocPhanQuyens Model ]
    // --------------------------------------------------
    // DoiTuongDuocPhanQuyen
    // --------------------------------------------------
    public class DoiTuongDuocPhanQuyens : Repository<DoiTuongDuocPhanQuyen>
    {
        #region [ Constructors ]
        public DoiTuongDuocPhanQuyens() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ Errors Model ]
    // --------------------------------------------------
    // Error
    // --------------------------------------------------
    public class Errors : Repository<Error>
    {
        #region [ Constructors ]
        public Errors() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ NguoiDungs Model ]
    // --------------------------------------------------
    // NguoiDung
    // --------------------------------------------------
    public class NguoiDungs : Repository<NguoiDung>
    {
        /// <summary>
        /// Danh sách các đơn vị mà người dừng có quyền truy cập
        /// </summary>
        public List<PhongBan> DanhSachDonVi { get; set; }

        /// <summary>
        /// Loads the user, then fills five related lists with one or more queries each:
        /// permission-group links, the groups, work-group links, the work groups and the staff
        /// records. A missing user returns null with no further queries.
        /// </summary>
        public override NguoiDung Single(int? id)
        {
            var nguoiDung = base.Single(id);
            if (nguoiDung != null)
            {
                nguoiDung.DanhSachNguoiDungThuocNhomQuyenCuaNguoiDung = NDContext.NguoiDungThuocNhomQuyens.All(
                    "NguoiDungId=@0", parms: nguoiDung.Id).ToList();
                // LayDanhSachNhomQuyenTheoNguoiDung reads the NguoiDungThuocNhomQuyen rows a
                // second time and then the groups they name. The work-group call below does the
                // same through NguoiDungThamGiaNhoms.
                nguoiDung.DanhSachNhomQuyenCuaNguoiDung = NDContext.NhomQuyens.LayDanhSachNhomQuyenTheoNguoiDung(nguoiDung.Id).ToList();
                nguoiDung.DanhSachNguoiThamGiaNhomCuaNguoiDung = NDContext.NguoiDungThamGiaNhoms.All(
                    "NguoiDungId=@0", parms: nguoiDung.Id).ToList();
                nguoiDung.DanhSachNhomLamViecCuaNguoiDung = NDContext.NhomLamViecs.LayDanhSachNhomLamViecTheoNguoiDung(nguoiDung.Id).ToList();
                nguoiDung.DanhSachThongTinNhanVienCuaNguoiDung = NDContext.NhanViens.All("NguoiDungId = @0", parms: nguoiDung.Id).ToList();
            }
            return nguoiDung;
        }

        /// <summary>
        /// ToList fixes the set of user objects, so the department fields written in the loop are
        /// on the same objects the caller receives. Only this overload is overridden; All(string
        /// ids) returns users without these fields.
        /// </summary>
        public override IEnumerable<NguoiDung> All(string where = null, string orderBy = null, int top = 0, params object[] parms)
        {
            var arrNguoiDung = base.All(where, orderBy, top, parms).ToList();
            if (arrNguoiDung.Count() != 0)
            {
                foreach (var nguoiDung in arrNguoiDung)
                {
                    // This adds two queries per user: one staff record, then its department. A
                    // user with no staff record, or whose department is not found, keeps
                    // PhongBanId and TenPhongBan as base.All left them. When a user has several
                    // staff records, Single decides which one is used.
                    var nhanvien = NDContext.NhanViens.Single("NguoiDungId = @0", nguoiDung.Id);
                    if (nhanvien != null)
                    {
                        var phongban = NDContext.PhongBans.Single(nhanvien.PhongBanId);
                        if (phongban != null)
                        {
                            nguoiDung.PhongBanId = phongban.Id.Value;
                            nguoiDung.TenPhongBan = phongban.Ten;
                        }
                    }
                }
            }
            return arrNguoiDung;
        }

        #region [ Constructors ]
        public NguoiDungs() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ NhanViens Model ]
    // --------------------------------------------------
    // NhanVien
    // --------------------------------------------------
    public class NhanViens : Repository<NhanVien>
    {
        #region [ Constructors ]
        public NhanViens() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ NguoiDungThamGiaNhoms Model ]
    // --------------------------------------------------
    // NguoiDungThamGiaNhom
    // --------------------------------------------------
    public class NguoiDungThamGiaNhoms : Repository<NguoiDungThamGiaNhom>
    {
        #region [ Constructors ]
        public NguoiDungThamGiaNhoms() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ NguoiDungThuocNhomQuyens Model ]
    // --------------------------------------------------
    // NguoiDungThuocNhomQuyen
    // --------------------------------------------------
    public class NguoiDungThuocNhomQuyens : Repository<NguoiDungThuocNhomQuyen>
    {
        #region [ Constructors ]
        public NguoiDungThuocNhomQuyens() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ NhomLamViecs Model ]
    // --------------------------------------------------
    // NhomLamViec
    // --------------------------------------------------
    public class NhomLamViecs : Repository<NhomLamViec>
    {
        /// <summary>
        /// Two-step lookup: reads the user's NguoiDungThamGiaNhom rows, joins their NhomLamViecId
        /// values into text and selects the work groups whose Id is in that list. The id list
        /// becomes part of the SQL text rather than a bound parameter.
        /// </summary>
        public IEnumerable<NhomLamViec> LayDanhSachNhomLamViecTheoNguoiDung(int? id)
        {
            var dsNhomLamViec = NDContext.NguoiDungThamGiaNhoms.All("NguoiDungId=@0", parms: id);
            string chuoiNhomLamViecId = dsNhomLamViec.CommaSeparate(t => t.NhomLamViecId);
            var dsNhomLamViec_Nguoi = NDContext.NhomLamViecs.All("Id IN (" + chuoiNhomLamViecId + ")");
            return dsNhomLamViec_Nguoi;
        }
        /// <summary>
        /// Fills DanhSachNguoiDung with the members. The group's NguoiDungThamGiaNhom rows give the
        /// user ids, which go into an Id IN list for the user read. A missing group returns null
        /// without those queries.
        /// </summary>
        public override NhomLamViec Single(int? id)
        {
            var objNhomLamViec = base.Single(id);
            if (objNhomLamViec != null)
            {
                var chuoiNguoiDungId = NDContext.NguoiDungThamGiaNhoms.All("NhomLamViecId=@0", parms: objNhomLamViec.Id).CommaSeparate(t => t.NguoiDungId);
                objNhomLamViec.DanhSachNguoiDung = NDContext.NguoiDungs.All("Id IN (" + chuoiNguoiDungId + ")").ToList();
            }
            return objNhomLamViec;
        }
        #region [ Constructors ]
        public NhomLamViecs() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ NhomQuyens Model ]
    // --------------------------------------------------
    // NhomQuyen
    // --------------------------------------------------
    public class NhomQuyens : Repository<NhomQuyen>
    {
        /// <summary>
        /// Same two-step pattern as the work-group lookup, going through NguoiDungThuocNhomQuyen
        /// rows to NhomQuyen rows; NguoiDungs.Single uses it to fill DanhSachNhomQuyenCuaNguoiDung.
        /// </summary>
        public IEnumerable<NhomQuyen> LayDanhSachNhomQuyenTheoNguoiDung(int? id)
        {
            var dsNguoiDungThuocNhomQuyen = NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId=@0", parms: id);
            string chuoiNhomQuyenID = dsNguoiDungThuocNhomQuyen.CommaSeparate(t => t.NhomQuyenId);
            var dsNhomQuyen = NDContext.NhomQuyens.All("Id IN (" + chuoiNhomQuyenID + ")");
            return dsNhomQuyen;
        }

        public IEnumerable<NhomQuyen> LayDanhSachNhomQuyenTheoNguoiDung(string email)
        {
            var nguoidung = NDContext.NguoiDungs.Single("Email=@0 or TenDangNhap=@0", email);
            // An unknown login sends a null NguoiDungId. Under standard SQL, NguoiDungId = NULL is
            // never true, so no link rows come back.
            var dsNguoiDungThuocNhomQuyen = NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId=@0", parms: nguoidung == null ? (int?)null : nguoidung.Id);
            string chuoiNhomQuyenID = dsNguoiDungThuocNhomQuyen.CommaSeparate(t => t.NhomQuyenId);
            var dsNhomQuyen = NDContext.NhomQuyens.All("Id IN (" + chuoiNhomQuyenID + ")");
            return dsNhomQuyen;
        }
        #region [ Constructors ]
        public NhomQuyens() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ PhanQuyens Model ]
    // --------------------------------------------------
    // PhanQuyen
    // --------------------------------------------------
    public class PhanQuyens : Repository<PhanQuyen>
    {
        #region [ Constructors ]
        public PhanQuyens() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ PhongBans Model ]
    // --------------------------------------------------
    // PhongBan
    // --------------------------------------------------
    public class PhongBans : Repository<PhongBan>
    {
        /// <summary>
        /// Finds the departments of a user's staff records: each NhanVien row gives a PhongBanId,
        /// and these go into an Id IN list. PhongBan.LayDanhSachPhongBanNguoiDung runs the same
        /// queries.
        /// </summary>
        public IEnumerable<PhongBan> LayDanhSachPhongBanTheoNguoiDung(int? nguoiDungId)
        {
            var ds_nhanvien = NDContext.NhanViens.All("NguoiDungId =@0", parms: nguoiDungId);
            string danhsachPhongBanId = ds_nhanvien.CommaSeparate(t => t.PhongBanId);
            var DanhSachPhongBan = NDContext.PhongBans.All("Id In (" + danhsachPhongBanId + ")");
            return DanhSachPhongBan;
        }
        /// <summary>
        /// Drops departments named Root after the base paging, so a page can hold fewer than
        /// pageSize rows, and totalRows is the count the base reported before the filter. The
        /// default pageSize of 10 applies only to calls made through a PhongBans reference; calls
        /// through Repository&lt;PhongBan&gt; get 20, since C# takes defaults from the static type.
        /// </summary>
        public override IEnumerable<PhongBan> Paged(out int totalRows, string where = null, string orderBy = null, int page = 0, int pageSize = 10, params object[] parms)
        {
            var paged = base.Paged(out totalRows, @where, orderBy, page, pageSize, parms).Where(i => i.Ten != "Root");
            return paged;
        }
        /// <summary>
        /// The Root filter is a deferred LINQ Where, run when the caller enumerates. The !=
        /// comparison is ordinal and case-sensitive, so 'root' stays in, and a null Ten also
        /// passes.
        /// </summary>
        public override IEnumerable<PhongBan> All(string where = null, string orderBy = null, int top = 0, params object[] parms)
        {
            var all = base.All(where, orderBy, top, parms).Where(i => i.Ten != "Root");
            return all;
        }
        /// <summary>
        /// Single does not filter Root. It fills DonViPhanMems with the DonViPhanMem rows whose
        /// DonViId is id; PhongBan.Update deletes exactly the rows in this list before inserting
        /// new links.
        /// </summary>
        public override PhongBan Single(int? id)
        {
            var phongban = base.Single(id);
            if (phongban == null)
                return null;
            phongban.DonViPhanMems = NDContext.DonViPhanMems.All("DonViId =@0",parms: id).ToList();
            return phongban;
        }
        #region [ Constructors ]
        public PhongBans() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ Clients Model ]
    // --------------------------------------------------
    // Client
    // --------------------------------------------------
    public class Clients : Repository<Client>
    {
        #region [ Constructors ]
        public Clients() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ RefreshTokens Model ]
    // --------------------------------------------------
    // RefreshToken
    // --------------------------------------------------
    public class RefreshTokens : Repository<RefreshToken>
    {
        #region [ Constructors ]
        public RefreshTokens() : base(null)
        {
        }
        #endregion
    }
    #endregion
    #region [ Repositories ]
    /// <summary>
    /// Thin pass-through to Entity&lt;T&gt;: reads and aggregates go to a shared instance, while
    /// writes go to the entity the caller passes in. T needs a public parameterless constructor for
    /// that shared instance.
    /// </summary>
    public class Repository<T>
        where T : Entity<T>, new()
    {
        /// <summary>
        /// There is one instance per closed generic type, so all repository objects for the same T
        /// share it.
        /// </summary>
        static T t = new T();
        /// <summary>
        /// Calls Entity&lt;T&gt;.Init on every construction, not once per type; all subclasses here
        /// pass null for db.
        /// </summary>
        public Repository(Db db = null)
        {
            Entity<T>.Init(db, null, null);
        }

        #region [ Reading Commands ]
        public virtual T Single(int? id)
        {
            return t.Single(id);
        }

        public virtual T Single(string where = null, params object[] parms)
        {
            return t.Single(where, parms);
        }
        /// <summary>
        /// A call with a single string argument binds here rather than to the where-clause
        /// overload, because C# prefers the candidate that needs no default arguments. Passing
        /// parms by name, as the subclasses do, selects the other overload.
        /// </summary>
        public virtual IEnumerable<T> All(string ids)
        {
            return t.All(ids);
        }

        public virtual IEnumerable<T> All(string where = null, string orderBy = null, int top = 0, params object[] parms)
        {
            return t.All(where, orderBy, top, parms);
        }

        public virtual IEnumerable<T> Paged(out int totalRows, string where = null, string orderBy = null, int page = 0, int pageSize = 20, params object[] parms)
        {
            return t.Paged(out totalRows, where, orderBy, page, pageSize, parms);
        }
        #endregion

        #region [ Writing Commands ]
        /// <summary>
        /// The parameter t hides the static field, so the caller's entity inserts itself and the
        /// shared instance is not involved. Update and Delete below follow the same rule.
        /// </summary>
        public virtual int Insert(T t)
        {
            return t.Insert();
        }

        public virtual void Update(T t)
        {
            t.Update();
        }

        public virtual void Delete(T t)
        {
            t.Delete();
        }
        #endregion

        #region [ Other Aggregate Commands ]
        /// <summary>
        /// Aggregates, raw queries and commands run on the shared instance. Column names,
        /// operations, where text and SQL are passed on as given, and values travel separately in
        /// parms.
        /// </summary>
        public virtual object Scalar(string operation, string column, string where = null, params object[] parms)
        {
            return t.Scalar(operation, column, where, parms);
        }

        public virtual int Count(string where = null, params object[] parms)
        {
            return t.Count(where, parms);
        }

        public virtual object Max(string column = null, string where = null, params object[] parms)
        {
            return t.Max(column, where, parms);
        }

        public virtual object Min(string column = null, string where = null, params object[] parms)
        {
            return t.Min(column, where, parms);
        }

        public virtual object Sum(string column, string where = null, params object[] parms)
        {
            return t.Sum(column, where, parms);
        }
        public virtual IEnumerable<T> Query(string sql, params object[] parms)
        {
            return t.Query(sql, parms);
        }

        public virtual void Execute(string sql, params object[] parms)
        {
            t.Execute(sql, parms);
        }
        #endregion
    }
    #endregion

    #region [ Unit Of Work ]
    /// <summary>
    /// Groups writes into one transaction on the Db it is given. The caller builds it, calls
    /// Insert, Update or Delete, calls Complete, then disposes it, normally with using.
    /// </summary>
    public class UnitOfWork : IDisposable
    {
        protected Db db { get; set; }
        public UnitOfWork(Db db)
        {
            this.db = db;
            // The transaction begins here, so any write made through this object after
            // construction joins it.
            db.BeginTransaction();
        }

        public virtual void Insert<T>(T entity) where T : Entity<T>, new()
        {
            // Passing db makes the entity write through this object's Db, inside the transaction
            // begun in the constructor.
            entity.TransactedInsert(db);
        }

        public virtual void Update<T>(T entity) where T : Entity<T>, new()
        {
            entity.TransactedUpdate(db);
        }

        public virtual void Delete<T>(T entity) where T : Entity<T>, new()
        {
            entity.TransactedDelete(db);
        }

        /// <summary>
        /// Ends the transaction through db.EndTransaction; the later Dispose calls
        /// db.RollbackTransaction whether or not this ran.
        /// </summary>
        public void Complete()
        {
            db.EndTransaction();
        }
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        /// <summary>
        /// With disposing true, hands the transaction to db.RollbackTransaction, so writes from a
        /// using block left without Complete, for example after an exception, go to that rollback.
        /// The Db object itself is not disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                //owned object dispose
                db.RollbackTransaction();
            }
        }
    }
    #endregion

    /// <summary>
    /// Wrapper around TransactionScope; Complete commits it, and leaving a using block without
    /// Complete rolls it back.
    /// </summary>
    public class UnitOfWorkDistributed : IDisposable
    {
        protected TransactionScope scope;
        public UnitOfWorkDistributed()
        {

        }

        public virtual void Complete()
        {
            if (this.scope != null)
            {
                scope.Complete();
                scope.Dispose();
            }
            // Setting it to null makes a second Complete, and the Dispose after it, do nothing.
            this.scope = null;
        }

        /// <summary>
        /// Dispose without an earlier Complete disposes the scope uncompleted, which
        /// TransactionScope treats as a rollback.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.scope != null)
            {
                scope.Dispose();
            }
            this.scope = null;
        }
    }
}

/*
 * Serves lookup data and tree views built from NDContext tables, using one static MemoryCache.
 * Several getters load a table into the cache for 24 hours, while others query on every read. The
 * tree getters turn flat rows linked by a parent id into TreeNode hierarchies. The rendering
 * methods take a node from those trees, most often from PhongBanTree_V1, and concatenate HTML list
 * items carrying AngularJS ng-click hooks. KiemTraQuyen checks PhanQuyen rows for a user email or
 * group names and is used by MenuTreePermission. Every cached load runs under the shared locker,
 * and Clear removes entries so the next read reloads from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using QUADARIO.Security;
using PSC;
using PSC.UseFul;

namespace QUADARIO.Security
{
    public class SecurityCache
    {
        /// <summary>
        /// One named MemoryCache shared by all cached members. Entries are looked up by the string
        /// keys below and cast with as, so an entry of another type under the same key reads as
        /// null.
        /// </summary>
        private static ObjectCache cache = new MemoryCache("QUADARIO.Security");
        /// <summary>
        /// Guards every load-and-Add block below. A C# lock is reentrant for the same thread, so
        /// CapTiepNhan can read PhongBans, which may take this lock again, without blocking itself.
        /// </summary>
        private static object locker = new object();

       

        #region keys
        /// <summary>
        /// Cache key names. Several serve a single getter; others are shared, as noted at those
        /// fields.
        /// </summary>
        private static readonly string PhongBanKey = "PhongBanKey";
        private static readonly string NhomLamViecKey = "NhomLamViecKey";
        private static readonly string NguoiDungsKey = "NguoiDungKey";
        private static readonly string DonViHanhChinhKey = "DonViHanhChinhKey";
        private static readonly string MenusKey = "Menu";

        private static readonly string PhanQuyenKey = "PhanQuyenKey";
        private static readonly string PhongBanTheoNguoiDungKey = "PhongBanTheoNguoiDungKey";
        private static readonly string PhongBanDicKey = "PhongBanDicKey";
        public static readonly string NhanVienKey = "NhanVienKey";

        private static readonly string CapTiepNhanKey = "CapTiepNhanKey";
        private static readonly string ChucVuKey = "ChucVuKey";
        private static readonly string NhomQuyenKey = "NhomQuyenKey";
        /// <summary>
        /// Shared by PhanMemTree, which stores a tree, and PhanMems, which reads a dictionary. Each
        /// one's as-cast yields null when the other's value sits under this key.
        /// </summary>
        public static readonly string PhanMemKey = "PhanMemKey";
        /// <summary>
        /// Also used by DonViHanhChinhTreeRendered for its HTML string. When a string sits under
        /// this key, DonViHanhChinhTree's cast to TreeNode gives null and the tree is built again.
        /// </summary>
        public static readonly string DonViHanhChinhTreeKey = "DonViHanhChinhTreeKey";
        public static readonly string PhongBanTreeKey = "PhongBanTreeKey";
        /// <summary>
        /// Holds the same text as PhongBanTreeKey, so both fields name one cache entry.
        /// PhongBanTree and DonViPhongBanTree read that same entry.
        /// </summary>
        public static readonly string PhongBanTreeKey_V1 = "PhongBanTreeKey";
        private static object PhongBanTree_V1Locker = new object();
        public static readonly string PhongBanTreeKey_V2 = "PhongBanTreeKey2";
        /// <summary>
        /// Key under which both PhongBanTreeRendered and PhongBanCapTiepNhanTreeRendered add their
        /// rendered HTML.
        /// </summary>
        public static readonly string PhongBanTreeRendered_V1 = "PhongBanTreeRendered_V1";
        public static readonly string PhongBanTreeCapTiepNhanKey = "PhongBanTreeCapTiepNhanKey";
        public static readonly string ListPhongBansKey = "ListPhongBans";


        /// <summary>
        /// Removes every entry one key at a time, including rendered strings. Each cached getter
        /// then reloads from NDContext on its next read.
        /// </summary>
        public static void Clear()
        {
            foreach (var o in cache)
                cache.Remove(o.Key);
        }

        /// <summary>
        /// Drops a single entry by key. MemoryCache.Remove returns null and does nothing when the
        /// key is absent.
        /// </summary>
        public static void Clear(string key)
        {
            cache.Remove(key);
        }

        /// <summary>
        /// Stores a value with an absolute expiry. ObjectCache.Add does not overwrite: when the key
        /// already holds an entry, it returns false and keeps the old value. Callers that Add on
        /// every call therefore leave the first stored value in place until it expires.
        /// DateTime.Now.AddHours(24) converts to DateTimeOffset with the local offset, which gives
        /// a fixed lifetime that reads do not extend.
        /// </summary>
        private static void Add(string key, object value, DateTimeOffset expiration, CacheItemPriority priority = CacheItemPriority.Default)
        {
            CacheItemPolicy policy = new CacheItemPolicy();
            policy.AbsoluteExpiration = expiration;
            policy.Priority = priority;
            CacheItem ci = new CacheItem(key, value);
            cache.Add(ci, policy);
        }

        /// <summary>
        /// Wraps a value for HTML output. Convert.ToString turns null into an empty string,
        /// WebUtility.HtmlEncode escapes markup characters, and ng-non-bindable keeps AngularJS
        /// from compiling the text. Example: A&lt;b&gt; becomes &lt;span
        /// ng-non-bindable&gt;A&amp;lt;b&amp;gt;&lt;/span&gt;.
        /// </summary>
        private static string HtmlTen(object value)
        {
            return "<span ng-non-bindable>" + WebUtility.HtmlEncode(Convert.ToString(value)) + "</span>";
        }
        #endregion

        /// <summary>
        /// Cache-aside read. It returns the cached list when present; otherwise it loads every
        /// PhongBan ordered by Ten under the lock and stores the list for 24 hours. While the entry
        /// lives, every caller gets the same list instance, so changes made to it are seen by later
        /// readers.
        /// </summary>
        public static List<PhongBan> PhongBans
        {
            get
            {
                var res = cache[PhongBanKey] as List<PhongBan>;
                if (res == null)
                    lock (locker)
                    {
                        res = NDContext.PhongBans.All(orderBy: "Ten").ToList();
                        Add(PhongBanKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                return res;
            }
        }
        /// <summary>
        /// Same pattern as PhongBans, but the rows are keyed by Id and kept under their own entry.
        /// ToDictionary throws ArgumentException if two rows share an Id.
        /// </summary>
        public static Dictionary<int?, PhongBan> DicPhongBans
        {
            get
            {
                var res = cache[PhongBanDicKey] as Dictionary<int?, PhongBan>;
                if (res == null)
                    lock (locker)
                    {
                        res = NDContext.PhongBans.All(orderBy: "Ten").ToDictionary(a => a.Id);
                        Add(PhongBanDicKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                return res;
            }
        }

        /// <summary>
        /// Caches whatever NDContext.NhanViens.All() returns, stored as an IEnumerable without
        /// ToList, for 24 hours.
        /// </summary>
        public static IEnumerable<NhanVien> NhanViens
        {
            get
            {
                var res = cache[NhanVienKey] as IEnumerable<NhanVien>;
                if (res == null)
                    lock (locker)
                    {
                        res = NDContext.NhanViens.All();
                        Add(NhanVienKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                return res;
            }
        }

        /// <summary>
        /// Loads DonViHanhChinh rows ordered by ThuTu once per expiry, using the same cache-aside
        /// pattern as PhongBans.
        /// </summary>
        public static List<DonViHanhChinh> DonViHanhChinhs
        {
            get
            {
                var res = cache[DonViHanhChinhKey] as List<DonViHanhChinh>;
                if (res == null)
                    lock (locker)
                    {
                        res = NDContext.DonViHanhChinhs.All(orderBy: "ThuTu").ToList();
                        Add(DonViHanhChinhKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                return res;
            }
        }

        /// <summary>
        /// Builds a cached selection list with two parts. It holds PhongBan rows whose CapTiepNhan
        /// is 1, 2 or 5, sorted by ThuTu, followed by two built-in entries: Id -1 with CapTiepNhan
        /// 3 and Id -2 with CapTiepNhan 4.
        /// </summary>
        public static List<PhongBan> CapTiepNhan
        {
            get
            {


                var res = cache[CapTiepNhanKey] as List<PhongBan>;
                if (res == null)
                {
                    res = new List<PhongBan>();
                    lock (locker)
                    {
                        // Rows are gathered in the group order 1, 2, 5 and then reordered by
                        // ThuTu. OrderBy is stable, so rows with equal ThuTu keep that group
                        // order. Example: a group-5 row and a group-1 row, both with ThuTu 3, end
                        // with the group-1 row first.
                        var CapTinhs = PhongBans.Where(t => t.CapTiepNhan == 1);
                        res.AddRange(CapTinhs);
                        var CapHuyens = PhongBans.Where(t => t.CapTiepNhan == 2);
                        res.AddRange(CapHuyens);
                        var TrungTams = PhongBans.Where(t => t.CapTiepNhan == 5);
                        res.AddRange(TrungTams);
                        res = res.OrderBy(t => t.ThuTu).ToList();

                        // These entries are added after the sort, so the two negative-Id entries
                        // always sit at the end of the list.
                        PhongBan CapHuyen = new PhongBan();
                        CapHuyen.Id = -1;
                        CapHuyen.CapTiepNhan = 3;
                        CapHuyen.Ten = "Cấp Huyện";
                        res.Add(CapHuyen);

                        PhongBan CapXa = new PhongBan();
                        CapXa.Id = -2;
                        CapXa.CapTiepNhan = 4;
                        CapXa.Ten = "Cấp Xã";
                        res.Add(CapXa);

                        Add(CapTiepNhanKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// NhomLamViecs, ChucVus and NhomQuyens are not cached. Every read queries NDContext and
        /// returns a new list ordered by Ten.
        /// </summary>
        public static List<NhomLamViec> NhomLamViecs
        {
            get
            {
                var res = NDContext.NhomLamViecs.All(orderBy: "Ten").ToList();
                return res;
            }
        }

        public static List<ChucVu> ChucVus
        {
            get
            {
                var res = NDContext.ChucVus.All(orderBy: "Ten").ToList();
                return res;
            }
        }

        public static List<NhomQuyen> NhomQuyens
        {
            get
            {
                var res = NDContext.NhomQuyens.All(orderBy: "Ten").ToList();
                return res;
            }
        }

        public static Dictionary<string, IEnumerable<PhongBan>> LayDanhSachPhongBanTheoNguoiDung
        {
            get
            {
                // The dictionary is keyed by user email. Two users with the same email keep only
                // the last one written, and users without an email are left out.
                var res = cache[PhongBanTheoNguoiDungKey] as Dictionary<string, IEnumerable<PhongBan>>;
                if (res == null)
                {
                    res = new Dictionary<string, IEnumerable<PhongBan>>();
                    lock (locker)
                    {
                        // LayDanhSachPhongBanTheoNguoiDung runs once per user with an email,
                        // inside the loop while the lock is held. Build time therefore grows with
                        // the number of users.
                        var users = NDContext.NguoiDungs.All();
                        foreach (var user in users)
                        {
                            if (!user.Email.IsNullOrEmpty())
                                res[user.Email] = NDContext.PhongBans.LayDanhSachPhongBanTheoNguoiDung(user.Id);
                        }
                        Add(PhongBanTheoNguoiDungKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                }
                return res;
            }
        }
        /// <summary>
        /// Not cached. Each read loads all NguoiDung rows, newest first by CreatedOn, and keys them
        /// by Id; ToDictionary throws ArgumentException on a duplicate Id.
        /// </summary>
        public static Dictionary<int?, NguoiDung> NguoiDungs
        {
            get
            {
                var dicNguoiDung = NDContext.NguoiDungs.All(orderBy: "CreatedOn DESC").ToDictionary(a => a.Id); 


                 return dicNguoiDung;
                
            }
        }

        /// <summary>
        /// Cached list of every PhanQuyen row. KiemTraQuyen filters this list in memory rather than
        /// querying.
        /// </summary>
        public static IEnumerable<PhanQuyen> PhanQuyens
        {
            get
            {
                var res = cache[PhanQuyenKey] as IEnumerable<PhanQuyen>;
                if (res == null)
                    lock (locker)
                    {
                        res = NDContext.PhanQuyens.All();
                        Add(PhanQuyenKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                return res;
            }
        }
        /// <summary>
        /// Returns true when a permission row for the object id and function id allows either the
        /// signed-in user or one of their groups. User rows match LoaiDoiTuongSuDung NguoiDung with
        /// TenDoiTuongSuDung equal to the email. Group rows match NhomQuyen with TenDoiTuongSuDung
        /// among the group names. String comparisons are ordinal and case-sensitive. Example: a row
        /// with Menu_5, ChucNangId 1, NguoiDung, the user's email and ChoPhep true returns true
        /// before groups are examined.
        /// </summary>
        public static bool KiemTraQuyen(string doiTuongDuocPhanQuyen, int? chucNangId, String emailNguoiDangNhap, List<NhomQuyen> NhomQuyenCuaNguoiDangNhap)
        {
            var queryPermissions = PhanQuyens.Where(t => t.DoiTuongDuocPhanQuyenId == doiTuongDuocPhanQuyen && t.ChucNangId == chucNangId);
            // Because && short-circuits, ChoPhep.Value is read only for rows that pass the earlier
            // conditions. Such a row with a null ChoPhep throws InvalidOperationException.
            var countUserPermissions = queryPermissions.Where(t => t.LoaiDoiTuongSuDung == "NguoiDung" && t.TenDoiTuongSuDung == emailNguoiDangNhap && t.ChoPhep.Value).Count();
            if (countUserPermissions > 0) return true;
            // Reached only when no user row grants access. A null group list makes Select throw
            // ArgumentNullException; an empty list ends in false.
            var danhSachTenNhomQuyen = NhomQuyenCuaNguoiDangNhap.Select(t => t.Ten);
            var countGroupPermissions = queryPermissions.Where(t => t.LoaiDoiTuongSuDung == "NhomQuyen" && danhSachTenNhomQuyen.Contains(t.TenDoiTuongSuDung) && t.ChoPhep.Value).Count();
            if (countGroupPermissions > 0) return true;
            return false;
        }

        /// <summary>
        /// Rebuilds the menu tree from the Menus table on every read. The rows become TreeNodes and
        /// are linked under their MenuChaId parents. The result is the node whose Menu Id is 60, or
        /// null when no such row remains at the top level.
        /// </summary>
        public static TreeNode<Menu> MenuTree
        {
            get
            {
                var res = cache[MenusKey] as TreeNode<Menu>;
                // The whole build holds locker, so a cache miss in any other getter waits until
                // the build finishes.
                lock (locker)
                {
                    res = new TreeNode<Menu>(new Menu() { Id = 60, Ten = "Root" });
                    List<Menu> nodes = NDContext.Menus.All(orderBy: "[MenuChaId], [ThuTu]").ToList();
                    var listMenus = nodes.Select(x => new TreeNode<Menu>(x)).ToList();
                    // Linking pass. For each entry, FindIndex finds the first remaining top-level
                    // entry whose subtree holds a node with the parent id. The node is added under
                    // that parent and removed from the list, and i-- keeps the index on the entry
                    // that shifted into slot i. Whole subtrees move with their node, so one pass
                    // links rows in any order. Example: with rows C(3, parent 2), B(2, parent 1)
                    // and A(1, no parent), C goes under B, then B under A, leaving only A.
                    for (int i = 0; i < listMenus.Count; i++)
                    {
                        TreeNode<Menu> node = listMenus[i];
                        var parentIndex = listMenus.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.MenuChaId) != null);
                        if (parentIndex != -1)
                        {
                            TreeNode<Menu> parentNode = listMenus[parentIndex].FindNode(n => n.Data.Id == node.Data.MenuChaId);
                            parentNode.AddChild(node);
                            listMenus.RemoveAt(i);
                            i--;
                        }
                    }
                    // Rows whose parent is absent stay in listMenus, but only the entry with Id 60
                    // is returned. Menus under any other top-level row are therefore not in the
                    // result.
                    res = listMenus.Find(x => x.Data.Id == 60);
                    Add(MenusKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                }
                return res;
            }
        }

        /// <summary>
        /// Builds the menu tree like MenuTree, calling KiemTraQuyen with Menu_ plus the Id and
        /// ChucNangId 1 for every row. A row is linked only when its parent's DuongDan is null or
        /// empty. Otherwise the row stays at the top of listMenus and is not part of the returned
        /// Id-60 subtree.
        /// </summary>
        public static TreeNode<Menu> MenuTreePermission(string emailNguoiDangNhap, List<NhomQuyen> nhomQuyenCuaNguoiDangNhap)
        {
            var res = cache[MenusKey] as TreeNode<Menu>;
            lock (locker)
            {

                res = new TreeNode<Menu>(new Menu() { Id = 60, Ten = "Root" });
                List<Menu> nodes = NDContext.Menus.All(orderBy: "[MenuChaId], [ThuTu]").ToList();
                var listMenus = nodes.Select(x => new TreeNode<Menu>(x)).ToList();
                for (int i = 0; i < listMenus.Count; i++)
                {
                    TreeNode<Menu> node = listMenus[i];
                    var parentIndex = listMenus.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.MenuChaId) != null);
                    var coPhanQuyen = KiemTraQuyen("Menu_" + node.Data.Id, 1, emailNguoiDangNhap, nhomQuyenCuaNguoiDangNhap);
                    if (parentIndex != -1)
                    {
                        TreeNode<Menu> parentNode = listMenus[parentIndex].FindNode(n => n.Data.Id == node.Data.MenuChaId);
                        if (parentNode.Data.DuongDan == "" || parentNode.Data.DuongDan == null)
                        {
                            // An becomes true if the user or a group holds the permission;
                            // otherwise it keeps its stored value, and a null An throws
                            // InvalidOperationException. Example: a stored An of false plus a
                            // permission row for Menu_7 gives An true for row 7. Rows left
                            // unlinked keep their stored An.
                            node.Data.An = coPhanQuyen || node.Data.An.Value;
                            parentNode.AddChild(node);
                            listMenus.RemoveAt(i);
                            i--;
                        }
                    }
                }
                res = listMenus.Find(x => x.Data.Id == 60);
                Add(MenusKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
            }
            return res;
        }

        public static TreeNode<PhanMem> PhanMemTree(int? parentId)
        {
            var res = cache[PhanMemKey] as TreeNode<PhanMem>;
            lock (locker)
            {
                var nodes = NDContext.PhanMems.All("AppId=@0", null, 0, parentId).ToList();
                var parent = nodes.Where(t => t.ParentId == null).SingleOrDefault();
                res = new TreeNode<PhanMem>(new PhanMem() { Id = parent.Id, Ten = parent.Ten });
                var listMenu = nodes.Select(x => new TreeNode<PhanMem>(x)).ToList();
                for (int i = 0; i < listMenu.Count; i++)
                {
                    TreeNode<PhanMem> node = listMenu[i];
                    var parentIndex = listMenu.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.ParentId) != null);
                    if (parentIndex != -1)
                    {
                        TreeNode<PhanMem> parentNode = listMenu[parentIndex].FindNode(n => n.Data.Id == node.Data.ParentId);
                        parentNode.AddChild(node);
                        listMenu.RemoveAt(i);
                        i--;
                    }
                }
                res = listMenu.Find(x => x.Data.Id == parent.Id);
                Add(PhanMemKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
            }
            return res;
        }

        /// <summary>
        /// Dictionary of every PhanMem by Id, loaded in Ten order. See PhanMemKey for the key it
        /// shares with PhanMemTree.
        /// </summary>
        public static Dictionary<int?, PhanMem> PhanMems
        {
            get
            {
                var res = cache[PhanMemKey] as Dictionary<int?, PhanMem>;
                if (res == null)
                    lock (locker)
                    {
                        res = NDContext.PhanMems.All(orderBy: "Ten").ToDictionary(t => t.Id);
                        Add(PhanMemKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                return res;
            }
        }

        /// <summary>
        /// Cached tree of DonViHanhChinh rows linked by ChaId under the row named Root. When the
        /// lookup for Root yields null, a Root row is inserted first, so reading this property can
        /// write to the database.
        /// </summary>
        public static TreeNode<DonViHanhChinh> DonViHanhChinhTree
        {
            get
            {
                var res = cache[DonViHanhChinhTreeKey] as TreeNode<DonViHanhChinh>;
                if (res == null)
                    lock (locker)
                    {
                        var donviHanhChinh = NDContext.DonViHanhChinhs.Single(@"Ten = 'Root'");
                        if (donviHanhChinh == null)
                        {
                            donviHanhChinh = new DonViHanhChinh() { Ten = "Root" };
                            donviHanhChinh.Insert();
                        }
                        res = new TreeNode<DonViHanhChinh>(donviHanhChinh);
                        List<DonViHanhChinh> nodes = NDContext.DonViHanhChinhs.All(orderBy: "[ChaId], [ThuTu]").ToList();
                        var listnode = nodes.Select(x => new TreeNode<DonViHanhChinh>(x)).ToList();
                        for (int i = 0; i < listnode.Count; i++)
                        {
                            TreeNode<DonViHanhChinh> node = listnode[i];
                            var parentIndex = listnode.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.ChaId) != null);
                            if (parentIndex != -1)
                            {
                                TreeNode<DonViHanhChinh> parentNode = listnode[parentIndex].FindNode(x => x.Data.Id == node.Data.ChaId);
                                // When FindNode on the parent already finds a node with this Id,
                                // the child is not added a second time. Either way, the entry
                                // leaves the top-level list.
                                if (parentNode.FindNode(x => x.Data.Id == node.Data.Id) == null)
                                {
                                    parentNode.AddChild(node);
                                }
                                listnode.RemoveAt(i);
                                i--;
                            }
                        }
                        // Returns the entry with Root's Id. DonViHanhChinh rows that cannot be
                        // reached from Root are left out of the result.
                        res = listnode.Find(x => x.Data.Id == donviHanhChinh.Id);
                        Add(DonViHanhChinhTreeKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                return res;
            }
        }

        /// <summary>
        /// Cached PhongBan hierarchy by PhongBanParentId, rooted at the row with no
        /// PhongBanParentId and linked as in MenuTree. PhongBanTreeRendered,
        /// PhongBanTreeRenderByParent and DanhSachDonViTreeRenderByParent clear this key, so the
        /// next read rebuilds the tree.
        /// </summary>
        public static TreeNode<PhongBan> PhongBanTree
        {
            get
            {
                var res = cache[PhongBanTreeKey] as TreeNode<PhongBan>;
                if (res == null)
                    lock (locker)
                    {
                        var phongBan = NDContext.PhongBans.Single(@"PhongBanParentId is null");
                        res = new TreeNode<PhongBan>(phongBan);
                        List<PhongBan> nodes = NDContext.PhongBans.All(orderBy: "[PhongBanParentId], [ThuTu]").ToList();
                        var listnode = nodes.Select(x => new TreeNode<PhongBan>(x)).ToList();
                        for (int i = 0; i < listnode.Count; i++)
                        {
                            TreeNode<PhongBan> node = listnode[i];
                            var parentIndex = listnode.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.PhongBanParentId) != null);
                            if (parentIndex != -1)
                            {
                                TreeNode<PhongBan> parentNode = listnode[parentIndex].FindNode(n => n.Data.Id == node.Data.PhongBanParentId);
                                parentNode.AddChild(node);
                                listnode.RemoveAt(i);
                                i--;
                            }
                        }
                        res = listnode.Find(x => x.Data.Id == phongBan.Id);
                        Add(PhongBanTreeKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                return res;
            }
        }




        /// <summary>
        /// Uncached PhongBan tree: each access runs both queries and links a fresh set of nodes.
        /// Methods that mention PhongBanTree_V1 twice therefore build it twice. The root must have
        /// both PhongBanParentId and PhongBanTheoNhomParentId null. Within each parent, rows are
        /// processed in ThuTu then Ten order.
        /// </summary>
        public static TreeNode<PhongBan> PhongBanTree_V1
        {
            get
            {
                var phongBan = NDContext.PhongBans.Single(@"PhongBanParentId is null and PhongBanTheoNhomParentId is null");
                var res = new TreeNode<PhongBan>(phongBan);
                List<PhongBan> nodes = NDContext.PhongBans.All(orderBy: " [PhongBanParentId], [ThuTu], [Ten]").ToList();
                var listnode = nodes.Select(x => new TreeNode<PhongBan>(x)).ToList();
                for (int i = 0; i < listnode.Count; i++)
                {
                    TreeNode<PhongBan> node = listnode[i];
                    var parentIndex = listnode.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.PhongBanParentId) != null);
                    if (parentIndex != -1)
                    {
                        TreeNode<PhongBan> parentNode = listnode[parentIndex].FindNode(n => n.Data.Id == node.Data.PhongBanParentId);
                        parentNode.AddChild(node);
                        listnode.RemoveAt(i);
                        i--;
                    }
                }
                res = listnode.Find(x => x.Data.Id == phongBan.Id);
                return res;
            }
        }
        /// <summary>
        /// Links PhongBan rows the same way as PhongBanTree_V1, but only rows whose Id appears as a
        /// PhongBanId in NhanVien. A staffed row whose parent has no staff stays at the top level
        /// and is left out. If the root itself has no NhanVien row, it is not in the list and Find
        /// returns null. Example: with root 1 unstaffed and row 5 staffed under 1, the result is
        /// null.
        /// </summary>
        public static TreeNode<PhongBan> PhongBanTreeNotGetUser
        {
            get
            {
                var phongBan = NDContext.PhongBans.Single(@"PhongBanParentId is null and PhongBanTheoNhomParentId is null");
                var res = new TreeNode<PhongBan>(phongBan);


                var sql_PhongCoUser = @"select * from PhongBan
                                where Id in (select distinct PhongBanId from NhanVien)
                                order by [PhongBanParentId], [ThuTu], [Ten]";
                List<PhongBan> nodes = NDContext.PhongBans.Query(sql_PhongCoUser).ToList();
                var listnode = nodes.Select(x => new TreeNode<PhongBan>(x)).ToList();
                for (int i = 0; i < listnode.Count; i++)
                {
                    TreeNode<PhongBan> node = listnode[i];
                    var parentIndex = listnode.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.PhongBanParentId) != null);
                    if (parentIndex != -1)
                    {
                        TreeNode<PhongBan> parentNode = listnode[parentIndex].FindNode(n => n.Data.Id == node.Data.PhongBanParentId);
                        parentNode.AddChild(node);
                        listnode.RemoveAt(i);
                        i--;
                    }
                }
                res = listnode.Find(x => x.Data.Id == phongBan.Id);

                return res;
            }
        }
        /// <summary>
        /// Second hierarchy, over PhongBanTheoNhomParentId. A row goes under the row with that Id,
        /// or under the root when its PhongBanParentId equals the root's. The root is chosen with a
        /// null PhongBanParentId, and null == null is true for nullable ints, so the second rule
        /// matches rows whose PhongBanParentId is also null.
        /// </summary>
        public static TreeNode<PhongBan> PhongBanTree_V2
        {
            get
            {
                var phongBan = NDContext.PhongBans.Single(@"PhongBanParentId is null and PhongBanTheoNhomParentId is null");
                var res = new TreeNode<PhongBan>(phongBan);
                List<PhongBan> nodes = NDContext.PhongBans.All(orderBy: " [PhongBanTheoNhomParentId], [ThuTu], [Ten]").ToList();
                var listnode = nodes.Select(x => new TreeNode<PhongBan>(x)).ToList();
                for (int i = 0; i < listnode.Count; i++)
                {
                    TreeNode<PhongBan> node = listnode[i];
                    // The root itself stays where it is; it would match itself below.
                    if (node.Data.Id == phongBan.Id)
                        continue;
                    // FindIndex takes the first top-level entry that holds a node meeting either
                    // rule, and FindNode then picks the matching node inside it. Example: with
                    // root 1, row 5 with both parent fields null goes under the root. Row 6, with
                    // PhongBanParentId 2 and PhongBanTheoNhomParentId 5, goes under row 5, since
                    // the root's null PhongBanParentId does not equal 2.
                    var parentIndex = listnode.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.PhongBanTheoNhomParentId || (x.Data.Id == phongBan.Id && x.Data.PhongBanParentId == node.Data.PhongBanParentId)) != null);
                    if (parentIndex != -1)
                    {
                        TreeNode<PhongBan> parentNode = listnode[parentIndex].FindNode(n => n.Data.Id == node.Data.PhongBanTheoNhomParentId
                        || (n.Data.Id == phongBan.Id && n.Data.PhongBanParentId == node.Data.PhongBanParentId));
                        parentNode.AddChild(node);
                        listnode.RemoveAt(i);
                        i--;
                    }
                }
                res = listnode.Find(x => x.Data.Id == phongBan.Id);
                return res;
            }
        }
        /// <summary>
        /// Clears the two cached tree keys, then renders from the uncached V1 or V2 tree. An expand
        /// of null or cap uses PhongBanParentId links; any other value uses
        /// PhongBanTheoNhomParentId. Without phongbanId, rendering starts at the first node lacking
        /// the matching parent id; otherwise it starts at the node with that Id. The string is
        /// added under PhongBanTreeRendered_V1 and returned.
        /// </summary>
        public static string PhongBanTreeRendered(int? phongbanId, string expand = null)
        {
            Clear(PhongBanTreeKey);
            Clear(PhongBanTreeKey_V2);
            var res = cache[PhongBanTreeRendered_V1] as string;
            if (!phongbanId.HasValue)
            {
                if (expand == null || expand == "cap")
                    res = PhongBanTree_V1.FindNode(t => !t.Data.PhongBanParentId.HasValue).Render(t => t.Id, p => p.Ten, x => x.PhongBanParentId, y => y.Loai, i => i.ThuTu);
                else
                    res = PhongBanTree_V2.FindNode(t => !t.Data.PhongBanTheoNhomParentId.HasValue).Render(t => t.Id, p => p.Ten, x => x.PhongBanTheoNhomParentId, y => y.Loai, i => i.ThuTu);

            }
            else
            {
                if (expand == null || expand == "cap")
                    res = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanId).Render(t => t.Id, p => p.Ten, x => x.PhongBanParentId, y => y.Loai, i => i.ThuTu);
                else
                    res = PhongBanTree_V2.FindNode(t => t.Data.Id == phongbanId).Render(t => t.Id, p => p.Ten, x => x.PhongBanTheoNhomParentId, y => y.Loai, i => i.ThuTu);
            }
            Add(PhongBanTreeRendered_V1, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
            return res;
        }

        /// <summary>
        /// Renders the subtree of phongbanId from PhongBanTree_V1 with Render2. The result is added
        /// under the same key PhongBanTreeRendered uses, and the returned string is always freshly
        /// rendered.
        /// </summary>
        public static string PhongBanCapTiepNhanTreeRendered(int? phongbanId)
        {
            var res = cache[PhongBanTreeRendered_V1] as string;
            res = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanId).Render2(t => t.Id, p => p.Ten, x => x.PhongBanParentId, y => y.Loai, i => i.ThuTu);

            Add(PhongBanTreeRendered_V1, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
            return res;
        }
        /// <summary>
        /// Emits one li per direct child of phongbanParentId. A child with children gets a label, a
        /// checkbox calling _lblClickExpand with its Id, and an empty ol whose id is its Id. A leaf
        /// gets class file. An expand of cap walks PhongBanTree_V1. Any other value, null included,
        /// walks PhongBanTree_V2 and keeps only children with a PhongBanTheoNhomParentId.
        /// </summary>
        public static string PhongBanTreeRenderByParent(int? phongbanParentId, string expand = null)
        {
            Clear(PhongBanTreeKey);
            Clear(PhongBanTreeKey_V2);
            // The action labels are the Dich texts of BanDich rows for the language with
            // KichHoat=1, keyed by the TuKhoa values Them, Sua, Xoa and XemNguoiDung. These four
            // lookups run on every call.
            var ngonNgu = NDContext.NgonNgus.Single(@"KichHoat=1");
            var themDV = NDContext.BanDichs.Single(@"NgonNguId=@0 and TuKhoa = 'Them'", ngonNgu.Id).Dich;
            var suaDV = NDContext.BanDichs.Single(@"NgonNguId=@0 and TuKhoa = 'Sua'", ngonNgu.Id).Dich;
            var xoaDV = NDContext.BanDichs.Single(@"NgonNguId=@0 and TuKhoa = 'Xoa'", ngonNgu.Id).Dich;
            var xemND = NDContext.BanDichs.Single(@"NgonNguId=@0 and TuKhoa = 'XemNguoiDung'", ngonNgu.Id).Dich;

            IEnumerable<TreeNode<PhongBan>> ds;
            if (expand == "cap")
            {
                if (!phongbanParentId.HasValue)
                    ds = PhongBanTree_V1.FindNode(t => !t.Data.PhongBanParentId.HasValue && !t.Data.PhongBanTheoNhomParentId.HasValue).Children;
                else
                    ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children;
            }
            else
            {
                if (!phongbanParentId.HasValue)
                    ds = PhongBanTree_V2.FindNode(t => !t.Data.PhongBanParentId.HasValue && !t.Data.PhongBanTheoNhomParentId.HasValue).Children.Where(t => t.Data.PhongBanTheoNhomParentId.HasValue);
                else
                    ds = PhongBanTree_V2.FindNode(t => t.Data.Id == phongbanParentId).Children.Where(t => t.Data.PhongBanTheoNhomParentId.HasValue);
            }
            string str = "";
            foreach (var c in ds)
            {
                if (!c.IsLeaf)
                {
                    str += "<li>";
                    // A non-leaf child with Id 1 gets a pre-checked checkbox and only its encoded
                    // name: no ThuTu prefix and no action links.
                    if (c.Data.Id == 1)
                    {
                        str = str + @"<label for= 'subfolder" + c.Data.Id + @"'>" + HtmlTen(c.Data.Ten) + @"</label>
                 <input ng-click='_lblClickExpand(" + c.Data.Id + ")' type = 'checkbox' checked='checked' id='subfolder" + c.Data.Id + @"' />";
                    }
                    else
                    {
                        // Example: ThuTu 2, Ten X, Id 9 and Loai donvi give a label starting
                        // 2.<span ng-non-bindable>X</span>. It is followed by
                        // _aClickThemDonVi(9,'donvi'), _aClickSuaDonVi(9,'donvi'),
                        // _aClickXoaDonVi(9), and a ui-sref to app.quanlynhanvien with phongBanId
                        // 9.
                        str = str + @"<label for= 'subfolder" + c.Data.Id + @"'>" + c.Data.ThuTu + "." + HtmlTen(c.Data.Ten) + " <a ng-click = _aClickThemDonVi(" + c.Data.Id + ",'" + c.Data.Loai + "') > " + themDV + " </a> | <a ng-click = _aClickSuaDonVi(" + c.Data.Id + ",'" + c.Data.Loai + "') > " + suaDV + " </a> | <a ng-click = '_aClickXoaDonVi(" + c.Data.Id + ")' > " + xoaDV + " </a> |<a ui-sref='app.quanlynhanvien({ phongBanId: " + c.Data.Id + "})' target='_blank'>" + xemND + "</a></label><input ng-click='_lblClickExpand(" + c.Data.Id + ")' type = 'checkbox' id='subfolder" + c.Data.Id + "' />";
                    }
                    str += @"<ol id='" + c.Data.Id + "'>";
                    str += "</ol>";
                    str += "</li>";
                }
                else
                {
                    str += "<li class='file";
                    // Only a true IsNotUse adds the notuse class; null and false do not.
                    if (c.Data.IsNotUse.HasValue && c.Data.IsNotUse.Value)
                        str += " notuse";
                    str = str + @"'><label>" + c.Data.ThuTu + "." + HtmlTen(c.Data.Ten) + " <a ng-click = _aClickThemDonVi(" + c.Data.Id + ",'" + c.Data.Loai + "') > " + themDV + " </a> | <a ng-click = _aClickSuaDonVi(" + c.Data.Id + ",'" + c.Data.Loai + "') > " + suaDV + " </a> | <a ng-click = '_aClickXoaDonVi(" + c.Data.Id + ")' > " + xoaDV + " </a> |<a ui-sref='app.quanlynhanvien({ phongBanId: " + c.Data.Id + "})' target='_blank'>" + xemND + " </a></label>";

                    str += "</li>";
                }
            }
            return str;
        }

        /// <summary>
        /// Same list-item layout over PhongBanTree_V1 children, but with no add, edit or delete
        /// links. A _aClickXemHoSo link appears only on children whose CapTiepNhan is set, except a
        /// non-leaf with Id 1.
        /// </summary>
        public static string PhongBanCapTiepNhanTreeRenderByParent(int? phongbanParentId)
        {

            var ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children;

            string str = "";
            foreach (var c in ds)
            {
                if (!c.IsLeaf)
                {
                    str += "<li>";
                    if (c.Data.Id == 1)
                    {
                        str = str + @"<label for= 'subfolder" + c.Data.Id + @"'>" + HtmlTen(c.Data.Ten) + @"</label>
                 <input ng-click='_lblClickExpand(" + c.Data.Id + ")' type = 'checkbox' checked='checked' id='subfolder" + c.Data.Id + @"' />";
                    }
                    else
                    {
                        str = str + @"<label for= 'subfolder" + c.Data.Id + @"'>" + c.Data.ThuTu + "." + HtmlTen(c.Data.Ten) + (c.Data.CapTiepNhan == null ? "" : " | <a ng-click = _aClickXemHoSo(" + c.Data.Id + ") > Xem hồ sơ </a> ") + "</label><input ng-click='_lblClickExpand(" + c.Data.Id + ")' type = 'checkbox' id='subfolder" + c.Data.Id + "' />";
                    }
                    str += @"<ol id='" + c.Data.Id + "'>";
                    str += "</ol>";
                    str += "</li>";
                }
                else
                {
                    str += "<li class='file'>";
                    str = str + @"<label>" + c.Data.ThuTu + "." + HtmlTen(c.Data.Ten) + (c.Data.CapTiepNhan == null ? "" : " | <a ng-click = _aClickXemHoSo(" + c.Data.Id + ") > Xem hồ sơ </a> ");

                    str += "</label></li>";
                }
            }
            return str;
        }
        /// <summary>
        /// Clears PhongBanTreeKey, then lists the children of phongbanParentId from
        /// PhongBanTree_V1. When no node has that Id, it lists the children of the row with both
        /// parent fields null instead. Every child except a non-leaf with Id 1 gets a
        /// _aClickXemKhachHang link. When the node is found, PhongBanTree_V1 is built three times.
        /// </summary>
        public static string DanhSachDonViTreeRenderByParent(int? phongbanParentId)
        {
            Clear(PhongBanTreeKey);
            var node = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId);
            List<TreeNode<PhongBan>> dsThuoc = null;
            if (node != null)
                dsThuoc = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children;
            else
            {
                dsThuoc = PhongBanTree_V1.FindNode(t => !t.Data.PhongBanParentId.HasValue && !t.Data.PhongBanTheoNhomParentId.HasValue).Children;
            }
            string str = "";

            foreach (var c in dsThuoc)
            {
                if (!c.IsLeaf)
                {
                    str += "<li>";
                    if (c.Data.Id == 1)
                    {
                        str = str + @"<label for= 'subfolder" + c.Data.Id + @"'>" + HtmlTen(c.Data.Ten) + @"</label>
                 <input ng-click='_lblClickExpand(" + c.Data.Id + ")' type = 'checkbox' checked='checked' id='subfolder" + c.Data.Id + @"' />";
                    }
                    else
                    {
                        str = str + @"<label for= 'subfolder" + c.Data.Id + @"'>" + c.Data.ThuTu + "." + HtmlTen(c.Data.Ten) + " | <a ng-click = _aClickXemKhachHang(" + c.Data.Id + ")>Xem chi tiết </a></label>" +
                   "<input ng-click='_lblClickExpand(" + c.Data.Id + ")' type = 'checkbox' id='subfolder" + c.Data.Id + "' />";
                    }
                    str += @"<ol id='" + c.Data.Id + "'>";
                    str += "</ol>";
                    str += "</li>";
                }
                else
                {
                    str += "<li class='file'>";
                    str = str + @"<label>" + c.Data.ThuTu + "." + HtmlTen(c.Data.Ten) + " | <a ng-click = _aClickXemKhachHang(" + c.Data.Id + ")>Xem chi tiết </a></label>";

                    str += "</li>";
                }
            }
            return str;
        }

        /// <summary>
        /// Renders the DonViHanhChinh subtree under donviId using ChaId and Cap, and adds the
        /// string under DonViHanhChinhTreeKey. See that key for how the string interacts with the
        /// cached tree.
        /// </summary>
        public static string DonViHanhChinhTreeRendered(int? donviId)
        {
            var res = cache[DonViHanhChinhTreeKey] as string;
            res = DonViHanhChinhTree.FindNode(t => t.Data.Id == donviId).Render(t => t.Id, p => p.Ten, x => x.ChaId, y => y.Cap, i => i.ThuTu);
            Add(DonViHanhChinhTreeKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);

            return res;
        }

        /// <summary>
        /// Lists the children of donviParentId in DonViHanhChinhTree as li items. Each child gets a
        /// _aClickXemHoSo link, except a non-leaf with Id 1.
        /// </summary>
        public static string DanhSachDonViHanhChinhTreeRenderByParent(int? donviParentId)
        {
            var ds = DonViHanhChinhTree.FindNode(t => t.Data.Id == donviParentId).Children;
            string str = "";
            foreach (var c in ds)
            {
                if (!c.IsLeaf)
                {
                    str += "<li>";
                    if (c.Data.Id == 1)
                    {
                        str = str + @"<label for= 'subfolder" + c.Data.Id + @"'>" + HtmlTen(c.Data.Ten) + @"</label>
                 <input ng-click='_lblClickExpand(" + c.Data.Id + ")' type = 'checkbox' checked='checked' id='subfolder" + c.Data.Id + @"' />";
                    }
                    else
                    {
                        str = str + @"<label for= 'subfolder" + c.Data.Id + @"'>" + c.Data.ThuTu + "." + HtmlTen(c.Data.Ten) + " | <a ng-click = _aClickXemHoSo(" + c.Data.Id + ")>Xem hồ sơ </a></label>" +
                   "<input ng-click='_lblClickExpand(" + c.Data.Id + ")' type = 'checkbox' id='subfolder" + c.Data.Id + "' />";
                    }
                    str += @"<ol id='" + c.Data.Id + "'>";
                    str += "</ol>";
                    str += "</li>";
                }
                else
                {
                    str += "<li class='file'><label>";
                    str = str + c.Data.ThuTu + "." + HtmlTen(c.Data.Ten) + " | <a ng-click = _aClickXemHoSo(" + c.Data.Id + ")>Xem hồ sơ </a></label>";

                    str += "</li>";
                }
            }
            return str;
        }
        /// <summary>
        /// Lists only children whose Loai is donvi, without ThuTu prefixes or action links;
        /// children of any other Loai produce nothing. Unlike the other renderers, leaves here also
        /// get a _lblClickExpand checkbox.
        /// </summary>
        public static string PhongBanTreeRenderByParentDonVi(int? phongbanParentId)
        {
            var ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children;
            string str = "";
            foreach (var c in ds)
            {
                if (c.Data.Loai == "donvi")
                {
                    if (!c.IsLeaf)
                    {
                        str += "<li>";
                        if (c.Data.Id == 1)
                        {
                            str = str + @"<label for= 'subfolder" + c.Data.Id + @"'>" + HtmlTen(c.Data.Ten) + @"</label>
                 <input ng-click='_lblClickExpand(" + c.Data.Id + ")' type = 'checkbox' checked='checked' id='subfolder" + c.Data.Id + @"' />";
                        }
                        else
                        {
                            str = str + @"<label for= 'subfolder" + c.Data.Id + @"'>" + HtmlTen(c.Data.Ten) + @"</label><input ng-click='_lblClickExpand(" + c.Data.Id + ")' type = 'checkbox' id='subfolder" + c.Data.Id + "' />";
                        }
                        str += @"<ol id='" + c.Data.Id + "'>";
                        str += "</ol>";
                        str += "</li>";
                    }
                    else
                    {
                        str += "<li class='file'>";
                        str = str + @"<label>" + HtmlTen(c.Data.Ten) + "</label><input ng-click='_lblClickExpand(" + c.Data.Id + ")' type = 'checkbox' id='subfolder" + c.Data.Id + "' />";

                        str += "</li>";
                    }
                }
            }
            return str;
        }
        /// <summary>
        /// Lists the non-donvi children of phongbanParentId that are not marked IsNotUse. It then
        /// lists the NguoiDung rows behind the NhanVien records of phongbanParentId itself.
        /// Department items come first and user items after, each in the order the queries return
        /// them.
        /// </summary>
        public static string PhongBanTreeAndUserRenderByParentDonVi(int? phongbanParentId)
        {
            var ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children.Where(t => t.Data.Loai != "donvi" && (!t.Data.IsNotUse.HasValue || !t.Data.IsNotUse.Value));
            var dsnv = NDContext.NhanViens.All("PhongBanId=@0", null, 0, phongbanParentId).ToList();
            string str = "";
            foreach (var c in ds)
            {
                if (c.Data.Loai != "donvi")
                {

                    var linkPhongBan = "<a ng-click=\"_lblClickChose('donvi', " + c.Data.Id + ")\">" + HtmlTen(c.Data.Ten) + "</a>";
                    if (!c.IsLeaf)
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i>" + linkPhongBan;
                        str += "<a class=\"clsaExpand\" ng-click=\"_lblClickExpand(" + c.Data.Id + ")\"><i class=\"fa fa-caret-square-o-down\" aria-hidden=\"true\"></i></a>";
                        str += "</li>";
                    }
                    else
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i>" + linkPhongBan + "</li>";
                    }
                }
            }
            // Builds an Id In(...) filter from the NguoiDungId values of that department's
            // NhanVien rows, then loads those users.
            var dsnd = "Id In(" + dsnv.CommaSeparate(t => t.NguoiDungId) + ")";
            var listNguoiDung = NDContext.NguoiDungs.All(dsnd).ToList();
            foreach (var c in listNguoiDung)
            {
                // The display name is TenDayDu when it is not null; otherwise HoVaTenDem and Ten
                // are joined with no separator, and a null part adds nothing. Example: HoVaTenDem
                // X and Ten Y with no TenDayDu show XY.
                var linkNguoiDung = "<a ng-click=\"_lblClickChose('nguoidung', " + c.Id + ")\">" + HtmlTen(c.TenDayDu != null ? c.TenDayDu : (c.HoVaTenDem + c.Ten)) + "</a>";
                    str += "<li id=\"idNhanVien" + c.Id + "\" class=\"liItem liNhanVien\"><i class=\"fa fa-user\" aria-hidden=\"true\"></i>" + linkNguoiDung + "</li>";
            }


            return str;
        }
        /// <summary>
        /// Same output as PhongBanTreeAndUserRenderByParentDonVi, with checkboxes added. A parent
        /// row's checkbox takes the text of its Check value as ng-model. Leaf rows and users get
        /// checkboxes with class CheckPhongBanId and id CheckPhongBan plus the Id, calling
        /// _checkBoxPhongBanClick or _checkBoxClickChose.
        /// </summary>
        public static string PhongBanTreeAndUserRenderByParentDonViNew(int? phongbanParentId)
        {
            var ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children.Where(t => t.Data.Loai != "donvi" && (!t.Data.IsNotUse.HasValue || !t.Data.IsNotUse.Value));
            var dsnv = NDContext.NhanViens.All("PhongBanId=@0", null, 0, phongbanParentId).ToList();
            string str = "";
            foreach (var c in ds)
            {
                if (c.Data.Loai != "donvi")
                {

                    var linkPhongBan = "<a ng-click=\"_lblClickChose('donvi', " + c.Data.Id + ")\">" + HtmlTen(c.Data.Ten) + "</a>";
                    if (!c.IsLeaf)
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i> <input type=\"checkbox\" ng-model=\"" + c.Data.Check + "\"  />" + linkPhongBan;
                        str += "<a class=\"clsaExpand\" ng-click=\"_lblClickExpand(" + c.Data.Id + ")\"><i class=\"fa fa-caret-square-o-down\" aria-hidden=\"true\"></i></a>";
                        str += "</li>";
                    }
                    else
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i> <input class=\"CheckPhongBanId\" id=\"CheckPhongBan" + c.Data.Id + "\"   ng-click=\"_checkBoxPhongBanClick('donvi', " + c.Data.Id + ")\"   type =\"checkbox\" />" + linkPhongBan + "</li>";
                    }
                }
            }
            var dsnd = "Id In(" + dsnv.CommaSeparate(t => t.NguoiDungId) + ")";
            var listNguoiDung = NDContext.NguoiDungs.All(dsnd).ToList();
            foreach (var c in listNguoiDung)
            {
                var linkNguoiDung = "<a ng-click=\"_lblClickChose('nguoidung', " + c.Id + ")\">" + HtmlTen(c.TenDayDu != null ? c.TenDayDu : (c.HoVaTenDem + c.Ten)) + "</a>";
                str += "<li id=\"idNhanVien" + c.Id + "\" class=\"liItem liNhanVien\"><i class=\"fa fa-user\" aria-hidden=\"true\"></i> <input class=\"CheckPhongBanId\" id=\"CheckPhongBan" + c.Id + "\"   ng-click=\"_checkBoxClickChose('nguoidung', " + c.Id + ")\"   type =\"checkbox\" />" + linkNguoiDung + "</li>";
            }


            return str;
        }
        /// <summary>
        /// Takes its users from one SQL join: users with a NhanVien row in phongbanParentId,
        /// DonViId equal to donViId and KhongChoDangNhap not 1, ordered by Ten. ISNULL counts a
        /// null KhongChoDangNhap as 0, so those users are listed.
        /// </summary>
        public static string PhongBanTreeAndUserRenderByParentDonViALTEZA(int? phongbanParentId, int? pNgLogin, int? donViId)
        {
            var ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children.Where(t => t.Data.Loai != "donvi" && (!t.Data.IsNotUse.HasValue || !t.Data.IsNotUse.Value));

            // DISTINCT spans the Id, the names and nv.ThuTu. A user with two NhanVien rows in this
            // department with different ThuTu values therefore appears twice.
            var dsnv = @"
                        SELECT distinct nd.Id, nd.HoVaTenDem, nd.Ten, nd.TenDayDu, nv.ThuTu as ThuTu FROM NguoiDung nd
	                    join NhanVien nv on nv.NguoiDungId = nd.Id
	                    WHERE nv.PhongBanId = @0 and ISNULL(nd.KhongChoDangNhap,0)<>1 and nd.DonViId=@1
                        ORDER BY nd.Ten";
            // Parameters bind by position: @0 is phongbanParentId and @1 is donViId.
            var dsnvquery = NDContext.Query(dsnv, phongbanParentId, donViId).ToList();
            string str = "";
            foreach (var c in ds)
            {
                if (c.Data.Loai != "donvi")
                {
                    // The child whose Id equals pNgLogin gets class='spNameIn' on its span; every
                    // other child gets a bare class attribute.
                    var linkPhongBan = "<a ng-click=\"_lblClickChose('donvi', " + c.Data.Id + ")\"> <span class" + (c.Data.Id == pNgLogin ? "='spNameIn'" : "") + ">" + HtmlTen(c.Data.Ten) + "</span></a>";
                    if (!c.IsLeaf)
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i> <input type=\"checkbox\" ng-model=\"" + c.Data.Check + "\"  />" + linkPhongBan;
                        str += "<a class=\"clsaExpand\" ng-click=\"_lblClickExpand(" + c.Data.Id + ")\"><i class=\"fa fa-caret-square-o-down\" aria-hidden=\"true\"></i></a>";
                        str += "</li>";
                    }
                    else
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i> <input class=\"CheckPhongBanId\" id=\"CheckPhongBan" + c.Data.Id + "\"   ng-click=\"_checkBoxPhongBanClick('donvi', " + c.Data.Id + ")\"   type =\"checkbox\" />" + linkPhongBan + "</li>";
                    }
                }
            }
            foreach (var c in dsnvquery)
            {
                var linkNguoiDung = "<a ng-click=\"_lblClickChose('nguoidung', " + c.Id + ")\">" + HtmlTen(c.TenDayDu != null ? c.TenDayDu : (c.HoVaTenDem + c.Ten)) + "</a>";
                str += "<li id=\"idNhanVien" + c.Id + "\" class=\"liItem liNhanVien\"><i class=\"fa fa-user\" aria-hidden=\"true\"></i> <input class=\"CheckPhongBanId\" id=\"CheckPhongBan" + c.Id + "\"   ng-click=\"_checkBoxClickChose('nguoidung', " + c.Id + ")\"   type =\"checkbox\" />" + linkNguoiDung + "</li>";
            }
            return str;
        }
        /// <summary>
        /// Same as the three-argument overload, except that a non-empty phongbanIds narrows the
        /// listed departments; users are not narrowed by it. In that case the first ds is replaced
        /// and PhongBanTree_V1 is built a second time.
        /// </summary>
        public static string PhongBanTreeAndUserRenderByParentDonViALTEZA(int? phongbanParentId, string phongbanIds, int? pNgLogin, int? donViId)
        {
            var ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children.Where(t => t.Data.Loai != "donvi" && (!t.Data.IsNotUse.HasValue || !t.Data.IsNotUse.Value));

            var dsnv = @"
                        SELECT distinct nd.Id, nd.HoVaTenDem, nd.Ten, nd.TenDayDu, nv.ThuTu as ThuTu FROM NguoiDung nd
	                    join NhanVien nv on nv.NguoiDungId = nd.Id
	                    WHERE nv.PhongBanId = @0 and ISNULL(nd.KhongChoDangNhap,0)<>1 and nd.DonViId=@1
                        ORDER BY nd.Ten";
            var dsnvquery = NDContext.Query(dsnv, phongbanParentId, donViId).ToList();
            // When a list of ids is given, it narrows the children to those whose id is in that
            // comma-separated list.
            if (!String.IsNullOrEmpty(phongbanIds))
            {
                // Each listed id is trimmed and compared as text with Id.ToString(). Example: "4,
                // 7" keeps children 4 and 7, while "07" matches no child. The split runs again for
                // every child tested.
                ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children.Where(t => t.Data.Loai != "donvi" && (!t.Data.IsNotUse.HasValue || !t.Data.IsNotUse.Value) && phongbanIds.Split(',').Select(x => x.Trim()).Contains(t.Data.Id.ToString()));
            }
            string str = "";
            foreach (var c in ds)
            {
                if (c.Data.Loai != "donvi")
                {
                    var linkPhongBan = "<a ng-click=\"_lblClickChose('donvi', " + c.Data.Id + ")\"> <span class" + (c.Data.Id == pNgLogin ? "='spNameIn'" : "") + ">" + HtmlTen(c.Data.Ten) + "</span></a>";
                    if (!c.IsLeaf)
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i> <input type=\"checkbox\" ng-model=\"" + c.Data.Check + "\"  />" + linkPhongBan;
                        str += "<a class=\"clsaExpand\" ng-click=\"_lblClickExpand(" + c.Data.Id + ")\"><i class=\"fa fa-caret-square-o-down\" aria-hidden=\"true\"></i></a>";
                        str += "</li>";
                    }
                    else
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i> <input class=\"CheckPhongBanId\" id=\"CheckPhongBan" + c.Data.Id + "\"   ng-click=\"_checkBoxPhongBanClick('donvi', " + c.Data.Id + ")\"   type =\"checkbox\" />" + linkPhongBan + "</li>";
                    }
                }
            }
            foreach (var c in dsnvquery)
            {
                var linkNguoiDung = "<a ng-click=\"_lblClickChose('nguoidung', " + c.Id + ")\">" + HtmlTen(c.TenDayDu != null ? c.TenDayDu : (c.HoVaTenDem + c.Ten)) + "</a>";
                str += "<li id=\"idNhanVien" + c.Id + "\" class=\"liItem liNhanVien\"><i class=\"fa fa-user\" aria-hidden=\"true\"></i> <input class=\"CheckPhongBanId\" id=\"CheckPhongBan" + c.Id + "\"   ng-click=\"_checkBoxClickChose('nguoidung', " + c.Id + ")\"   type =\"checkbox\" />" + linkNguoiDung + "</li>";
            }


            return str;
        }
        /// <summary>
        /// Starts with a leading item whose checkbox calls _checkBoxAllPhongBanClick(). It then
        /// lists the non-donvi, in-use children of phongbanParentId that have staff whose NguoiDung
        /// has ThuocDonViId equal to DonViIdNguoiDanhNhap. Parent rows expand through
        /// _lblClickExpandPhong, and every department checkbox calls _checkBoxPhongBanClick. No
        /// user items are emitted.
        /// </summary>
        public static string PhongBanTreeRenderByParentDonViALTEZA(int? phongbanParentId, int? pNgLogin, int? DonViIdNguoiDanhNhap)
        {
            var ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children.Where(t => t.Data.Loai != "donvi" && (!t.Data.IsNotUse.HasValue || !t.Data.IsNotUse.Value));
            var query = @" select distinct PhongBanId from NhanVien nv join NguoiDung nd on nd.Id=nv.NguoiDungId
                                where ThuocDonViId=@0";
            // The query's @0 binds to DonViIdNguoiDanhNhap, and its distinct PhongBanId values
            // become the id list that children are matched against as text.
            var dsPhongBanCoNguoi = NDContext.Query(query, DonViIdNguoiDanhNhap).ToList();

            if (dsPhongBanCoNguoi != null)
            {
                // Children are kept only when their id is in the comma-joined list of staff
                // departments.
                ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children.Where(t => t.Data.Loai != "donvi" && (!t.Data.IsNotUse.HasValue || !t.Data.IsNotUse.Value) && dsPhongBanCoNguoi.CommaSeparateString(x => x.PhongBanId).Split(',').Select(x => x.Trim()).Contains(t.Data.Id.ToString()));
            }
            string str = "<li id=\"idPhongBan" + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i> <input class=\"CheckPhongBanId\" id=\"CheckPhongBan" +
                 "\" ng-click=\"_checkBoxAllPhongBanClick()\" type =\"checkbox\" /> Tất cả </li>";
            foreach (var c in ds)
            {
                if (c.Data.Loai != "donvi")
                {
                    var linkPhongBan = "<a ng-click=\"_lblClickChose('donvi', " + c.Data.Id + ")\">" + "  <span class" + (c.Data.Id == pNgLogin ? "='spNameIn'" : "") + ">" + HtmlTen(c.Data.Ten) + "</span></a>";
                    if (!c.IsLeaf)
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i> <input class=\"CheckPhongBanId\" id=\"CheckPhongBan" + c.Data.Id + "\"   ng-click=\"_checkBoxPhongBanClick('donvi', " + c.Data.Id + ")\" type=\"checkbox\"/>" + linkPhongBan;
                        str += "<a class=\"clsaExpand\" ng-click=\"_lblClickExpandPhong(" + c.Data.Id + ")\"><i class=\"fa fa-caret-square-o-down\" aria-hidden=\"true\"></i></a>";
                        str += "</li>";
                    }
                    else
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i> <input class=\"CheckPhongBanId\" id=\"CheckPhongBan" + c.Data.Id + "\"   ng-click=\"_checkBoxPhongBanClick('donvi', " + c.Data.Id + ")\"   type =\"checkbox\" />" + linkPhongBan + "</li>";
                    }
                }
            }
            return str;
        }
        /// <summary>
        /// Applies the same staff filter. When phongbanIds is non-empty, the result is replaced
        /// with the children of phongbanParentId in PhongBanTreeNotGetUser whose ids are listed, so
        /// the unit filter no longer applies. Unlike the three-argument overload, no leading
        /// select-all item is written.
        /// </summary>
        public static string PhongBanTreeRenderByParentDonViALTEZA(int? phongbanParentId, string phongbanIds, int? pNgLogin, int? DonViIdNguoiDanhNhap)
        {
            var ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children.Where(t => t.Data.Loai != "donvi" && (!t.Data.IsNotUse.HasValue || !t.Data.IsNotUse.Value));
            var query = @" select distinct PhongBanId from NhanVien nv join NguoiDung nd on nd.Id=nv.NguoiDungId
                                where ThuocDonViId=@0";
            var dsPhongBanCoNguoi = NDContext.Query(query, DonViIdNguoiDanhNhap).ToList();

            if (dsPhongBanCoNguoi != null)
            {
                ds = PhongBanTree_V1.FindNode(t => t.Data.Id == phongbanParentId).Children.Where(t => t.Data.Loai != "donvi" && (!t.Data.IsNotUse.HasValue || !t.Data.IsNotUse.Value) && dsPhongBanCoNguoi.CommaSeparateString(x => x.PhongBanId).Split(',').Select(x => x.Trim()).Contains(t.Data.Id.ToString()));
            }
            if (!String.IsNullOrEmpty(phongbanIds))
            {
                ds = PhongBanTreeNotGetUser.FindNode(t => t.Data.Id == phongbanParentId).Children.Where(t => t.Data.Loai != "donvi" && (!t.Data.IsNotUse.HasValue || !t.Data.IsNotUse.Value) && phongbanIds.Split(',').Select(x => x.Trim()).Contains(t.Data.Id.ToString()));
            }
            string str = "";
            foreach (var c in ds)
            {
                if (c.Data.Loai != "donvi")
                {
                    var linkPhongBan = "<a ng-click=\"_lblClickChose('donvi', " + c.Data.Id + ")\"> <span class" + (c.Data.Id == pNgLogin ? "='spNameIn'" : "") + ">" + HtmlTen(c.Data.Ten) + "</span></a>";
                    if (!c.IsLeaf)
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i> <input class=\"CheckPhongBanId\" id=\"CheckPhongBan" + c.Data.Id + "\"   ng-click=\"_checkBoxPhongBanClick('donvi', " + c.Data.Id + ")\" type=\"checkbox\"  />" + linkPhongBan;
                        str += "<a class=\"clsaExpand\" ng-click=\"_lblClickExpandPhong(" + c.Data.Id + ")\"><i class=\"fa fa-caret-square-o-down\" aria-hidden=\"true\"></i></a>";
                        str += "</li>";
                    }
                    else
                    {
                        str += "<li id=\"idPhongBan" + c.Data.Id + "\" class=\"liItem liPhongBan\"><i class=\"fa fa-building\" aria-hidden=\"true\"></i> <input class=\"CheckPhongBanId\" id=\"CheckPhongBan" + c.Data.Id + "\"   ng-click=\"_checkBoxPhongBanClick('donvi', " + c.Data.Id + ")\"   type =\"checkbox\" />" + linkPhongBan + "</li>";
                    }
                }
            }


            return str;
        }
        /// <summary>
        /// Same build as PhongBanTree, stored under the same PhongBanTreeKey. After a clear or
        /// expiry, whichever of the two reads first fills the entry, and the other then returns it.
        /// </summary>
        public static TreeNode<PhongBan> DonViPhongBanTree
        {
            get
            {
                var res = cache[PhongBanTreeKey] as TreeNode<PhongBan>;
                if (res == null)
                    lock (locker)
                    {
                        var phongBan = NDContext.PhongBans.Single(@"PhongBanParentId is null");
                        res = new TreeNode<PhongBan>(phongBan);
                        List<PhongBan> nodes = NDContext.PhongBans.All(orderBy: "[PhongBanParentId], [ThuTu]").ToList();
                        var listnode = nodes.Select(x => new TreeNode<PhongBan>(x)).ToList();
                        for (int i = 0; i < listnode.Count; i++)
                        {
                            TreeNode<PhongBan> node = listnode[i];
                            var parentIndex = listnode.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.PhongBanParentId) != null);
                            if (parentIndex != -1)
                            {
                                TreeNode<PhongBan> parentNode = listnode[parentIndex].FindNode(n => n.Data.Id == node.Data.PhongBanParentId);
                                parentNode.AddChild(node);
                                listnode.RemoveAt(i);
                                i--;
                            }
                        }
                        res = listnode.Find(x => x.Data.Id == phongBan.Id);
                        Add(PhongBanTreeKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                return res;
            }
        }

        public static TreeNode<PhongBan> DonViTreeCuaMotNguoi(int? nguoiDungId)
        {
            // The first department returned for the user is looked up in the whole department
            // tree. When the user has none, a node with null data is returned.
            var phongBanRoot = NDContext.PhongBans.LayDanhSachPhongBanTheoNguoiDung(nguoiDungId).FirstOrDefault();
            if (phongBanRoot == null)
                return new TreeNode<PhongBan>(phongBanRoot);
            // FindNode runs on the cached PhongBanTree, so the returned node belongs to that
            // shared tree object.
            return PhongBanTree.FindNode(x => x.Data.Id == phongBanRoot.Id);
        }
        /// <summary>
        /// Cached tree over rows with Loai donvi and a CapTiepNhan value, linked by
        /// PhongBanParentId. The root row is loaded only for its Id. The result is the first
        /// top-level entry whose PhongBanParentId equals that Id. Example: rows 10 and 11, both
        /// under root 1, give the subtree of 10, the earlier by ThuTu, and drop 11. If the root
        /// itself meets the filter, both link under it and Find returns null.
        /// </summary>
        public static TreeNode<PhongBan> PhongBanTreeCapTiepNhan
        {
            get
            {
                var res = cache[PhongBanTreeCapTiepNhanKey] as TreeNode<PhongBan>;
                if (res == null)
                    lock (locker)
                    {
                        var phongBan = NDContext.PhongBans.Single(@"PhongBanParentId is null");
                        res = new TreeNode<PhongBan>(phongBan);
                        List<PhongBan> nodes = NDContext.PhongBans.All("Loai='donvi' and CapTiepNhan is not null", orderBy: "[PhongBanParentId], [ThuTu]").ToList();
                        var listnode = nodes.Select(x => new TreeNode<PhongBan>(x)).ToList();
                        for (int i = 0; i < listnode.Count; i++)
                        {
                            TreeNode<PhongBan> node = listnode[i];
                            var parentIndex = listnode.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.PhongBanParentId) != null);
                            if (parentIndex != -1)
                            {
                                TreeNode<PhongBan> parentNode = listnode[parentIndex].FindNode(n => n.Data.Id == node.Data.PhongBanParentId);
                                parentNode.AddChild(node);
                                listnode.RemoveAt(i);
                                i--;
                            }
                        }
                        res = listnode.Find(x => x.Data.PhongBanParentId == phongBan.Id);
                        Add(PhongBanTreeCapTiepNhanKey, res, DateTime.Now.AddHours(24), CacheItemPriority.Default);
                    }
                return res;
            }
        }


        /// <summary>
        /// Not cached: each read returns the PhongBan rows whose Loai is phongban, ordered by Ten.
        /// </summary>
        public static List<PhongBan> ListPhongBans
        {
            get
            {

                var phongBan = NDContext.PhongBans.All("Loai='phongban'", orderBy: "Ten").ToList();


                return phongBan;
            }
        }
    }
}

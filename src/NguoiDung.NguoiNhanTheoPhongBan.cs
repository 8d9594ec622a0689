/*
 * Searches people, departments, units and work groups for a recipient picker and returns them as
 * DropdownDataSelect rows. The one static method chooses a set of SQL queries by the exact value
 * of type. It runs each query through NDContext.Query, binding the phrase-quoted keyword to @0 for
 * full-text CONTAINS. It maps every returned row to a DropdownDataSelect whose Loai marks what
 * kind of entity it is. Several branches run two or three queries and append their results in
 * turn, so the list comes out grouped by query. Without a keyword only "lanhdao" returns rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using PSC.UseFul;
using Microsoft.SqlServer.Server;
using System.Collections.Concurrent;
namespace QUADARIO.Security
{
    public partial class NguoiDung : Entity<NguoiDung>
    {
        #region Methods

        #endregion

        /// <summary>
        /// Builds a new list on each call. Type matching is exact and case-sensitive. With a
        /// keyword, any type not listed falls to the final else, which returns users followed by
        /// 'phongban' departments. With a null or empty keyword, every type except "lanhdao"
        /// returns an empty list. pbId and dvId are appended to the SQL as integer literals taken
        /// from int values.
        /// </summary>
        public static IEnumerable<DropdownDataSelect> LayDanhSachNguoiNhan(string EmailNguoiDangNhap = "", string keyword = "", string type = "", int? pbId = null, int? dvId = null)
        {
            // The single accumulator for every branch. Rows keep the order in which the queries
            // add them, so people appear before departments where both are fetched.
            List<DropdownDataSelect> dataSource = new List<DropdownDataSelect>();

            // A null or empty keyword skips the whole type switch, leaving only the "lanhdao"
            // check below.
            if (!string.IsNullOrEmpty(keyword))
            {
                // Wrapping the keyword in double quotes makes SQL Server full-text CONTAINS treat
                // it as one phrase, so "Nguyen Van" must match that word sequence rather than
                // being parsed as separate terms or operators. A double quote inside the keyword
                // is doubled, so it stays within the phrase.
                keyword = "\"" + keyword.Replace("\"", "\"\"") + "\"";
                // "nd": up to 10 active users whose full name or email matches. The department
                // comes through NhanVien and the unit through nd.DonViId, and both are rows of
                // PhongBan. Inner joins drop any user who lacks a NhanVien row, a department or a
                // unit.
                if (type == "nd")
                {
                    var query = @"select top 10 nd.Id ,pb.Id as PhongBanId,dv.Id as DonViId, dv.Ten as TenDonVi,nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    // The user must have a null Loai, and a null KhongChoDangNhap counts as 0
                    // (login allowed). CONTAINS over the column list (TenDayDu, nd.Email) matches
                    // either column. With pbId = 5 and dvId = 2 the filter ends in " AND pb.Id =5
                    // AND dv.Id =2".
                    var whereStr = "nd.Loai is NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 AND Contains ((TenDayDu,nd.Email),@0)" + (pbId != null ? " AND pb.Id =" + pbId.Value.ToString() : "") + (dvId != null ? " AND dv.Id =" + dvId.Value.ToString() : "");



                    // The user filter is parenthesised before the IsNotUse test so that the
                    // department must also be in use. The keyword is passed positionally and fills
                    // @0.
                    var result = NDContext.Query(query + " Where (" + whereStr + ") and ISNULL(pb.IsNotUse,0)=0", keyword);
                    foreach (var item in result)
                    {
                        DropdownDataSelect nd = new DropdownDataSelect();
                        nd.NguoiDungId = item.Id;
                        // The display name is the middle part plus the given name, e.g. "Nguyen
                        // Van" + " " + "An" gives "Nguyen Van An". A null part concatenates as
                        // empty, leaving a stray space.
                        nd.Ten = item.HoVaTenDem + " " + item.Ten;
                        nd.Email = item.Email;
                        nd.UrlImg = item.Photo;
                        // A fixed "nguoidung" marks a person row. Department rows instead carry
                        // PhongBan.Loai.
                        nd.Loai = "nguoidung";
                        nd.PhongBanId = item.PhongBanId;
                        nd.TenPB = item.TenPhongBan;
                        nd.DonViId = item.DonViId;
                        nd.TenDonVi = item.TenDonVi;

                        dataSource.Add(nd);
                    }
                }
                else if (type == "nd-all") {
                    // "nd-all" uses the same joins and user filters as "nd" but has no TOP and no
                    // CONTAINS, and Query gets no keyword. It therefore returns every active user
                    // in scope, though it is only reached when the keyword is non-empty.
                    var query = @"select nd.Id ,pb.Id as PhongBanId,dv.Id as DonViId, dv.Ten as TenDonVi,nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    var whereStr = "nd.Loai is NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0" + (pbId != null ? " AND pb.Id =" + pbId.Value.ToString() : "") + (dvId != null ? " AND dv.Id =" + dvId.Value.ToString() : "") ;
                    var result = NDContext.Query(query + " Where (" + whereStr + ") and ISNULL(pb.IsNotUse,0)=0");
                    foreach (var item in result)
                    {
                        DropdownDataSelect nd = new DropdownDataSelect();
                        nd.NguoiDungId = item.Id;
                        nd.Ten = item.HoVaTenDem + " " + item.Ten;
                        nd.Email = item.Email;
                        nd.UrlImg = item.Photo;
                        nd.Loai = "nguoidung";
                        nd.PhongBanId = item.PhongBanId;
                        nd.TenPB = item.TenPhongBan;
                        nd.DonViId = item.DonViId;
                        nd.TenDonVi = item.TenDonVi;

                        dataSource.Add(nd);
                    }
                }

                else if (type == "pb")
                {
                    // "pb": up to 10 departments matched by name, each with its parent as dv. The
                    // inner join on PhongBanParentId leaves out entries that have no parent.
                    var query = @"select top 10 pb.Id,pb.Ten, dv.Id dvId, dv.Ten TenDonVi, pb.Loai from PhongBan pb inner join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    var whereStr = " Contains(pb.Ten ,@0)";
                    var dvIdList = "";
                    if (dvId != null)
                    {
                        // Looks up the unit dvId in the cached PhongBanTree_V1, projects Id and
                        // Ten from the node's list, and joins the ids with CommaSeparate for an IN
                        // filter.
                        var data = SecurityCache.PhongBanTree_V1.FindNode(t => t.Data.Id == dvId).GetList(t => t.Id, t => t.Ten);
                        dvIdList = data.CommaSeparate(t => t.Id);
                        // When CommaSeparate yields the two-quote string, no IN clause is added
                        // and departments from every unit can match.
                        if (dvIdList != "''")
                            whereStr = whereStr + " AND dv.Id IN (" + dvIdList + ")";
                    }
                    var result = NDContext.Query(query + " Where (" + whereStr + ") and ISNULL(pb.IsNotUse,0)=0", keyword);
                    foreach (var item in result)
                    {
                        DropdownDataSelect nd = new DropdownDataSelect();
                        
                        // Loai comes from the PhongBan row itself, so callers can tell the kinds
                        // of entry apart.
                        nd.Loai = item.Loai;
                        nd.PhongBanId = item.Id;
                        nd.TenPB = item.Ten;
                        nd.DonViId = item.dvId;
                        nd.TenDonVi = item.TenDonVi;
                        dataSource.Add(nd);
                    }
                }
                else if (type == "dvpblt")
                {
                    // "dvpblt": up to 10 entries that are either units ('donvi') or departments
                    // with IsNhanHSLienThong = 1. dvId and pbId are not applied here.
                    var query = @"select top 10 pb.Id,pb.Ten,pb.Loai, dv.Id dvId, dv.Ten TenDonVi from PhongBan pb inner join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    var whereStr = " Contains(pb.Ten ,@0)";

                    // The inner parentheses make the type OR bind before the AND with CONTAINS, so
                    // the name match applies to both kinds.
                    var result = NDContext.Query(query + " Where ((pb.Loai='donvi' or (pb.Loai='phongban' and ISNULL(pb.IsNhanHSLienThong,0)=1)) and " + whereStr + ") and ISNULL(pb.IsNotUse,0)=0", keyword);
                    foreach (var item in result)
                    {
                        DropdownDataSelect nd = new DropdownDataSelect();

                        nd.PhongBanId = item.Id;
                        nd.TenPB = item.Ten;
                        nd.Loai = item.Loai;
                        nd.DonViId = item.dvId;
                        nd.TenDonVi = item.TenDonVi;
                        dataSource.Add(nd);
                    }
                }
                else if (type == "dv")
                {
                    // "dv": up to 10 units matched by name, read straight from PhongBan with no
                    // join. dvId narrows the result to that one unit.
                    var query = @"select top 10 dv.Id dvId, dv.Loai , dv.Ten TenDonVi from PhongBan dv";
                    var whereStr = "Contains(dv.Ten ,@0)";
                    if (dvId != null)
                        whereStr = "Contains(dv.Ten ,@0) And dv.Id =" + dvId.ToString();
                    var result = NDContext.Query(query + " Where (dv.loai='donvi' and " + whereStr + ") and ISNULL(dv.IsNotUse,0)=0", keyword);
                    foreach (var item in result)
                    {
                        DropdownDataSelect nd = new DropdownDataSelect();
                        nd.Loai = item.Loai;
                        nd.DonViId = item.dvId;
                        nd.TenDonVi = item.TenDonVi;
                        dataSource.Add(nd);
                    }
                }

                else if (type == "dvpb")
                {
                    // "dvpb": up to 10 departments of any type except 'nhom'. The left join keeps
                    // entries without a parent, with null dvId and TenDonVi. Loai is read from the
                    // parent row dv, so it is null for those entries.
                    var query = @"select top 10 pb.Id, pb.Ten, dv.Loai , dv.Id dvId, dv.Ten TenDonVi from PhongBan pb
                                left join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    // With dvId given, "dv.Id = n" fails when dv is null, so entries without a
                    // parent are then excluded.
                    var whereStr = "Contains(pb.Ten,@0)" + (dvId != null ? " AND dv.Id =" + dvId.Value.ToString() : "");



                    // `pb.Loai != 'nhom'` is also not true when pb.Loai is NULL in SQL, so entries
                    // with no type are filtered out too.
                    var result = NDContext.Query(query + " Where (pb.Loai != 'nhom' and " + whereStr + ") and ISNULL(pb.IsNotUse,0)=0", keyword);
                    foreach (var item in result)
                    {
                        DropdownDataSelect nd = new DropdownDataSelect();
                        nd.Loai = item.Loai;
                        nd.PhongBanId = item.Id;
                        nd.TenPB = item.Ten;
                        nd.DonViId = item.dvId;
                        nd.TenDonVi = item.TenDonVi;
                        dataSource.Add(nd);
                    }
                }

                else if (type == "dvpbNhom")
                {
                    // "dvpbNhom": up to 10 entries that are either of type 'nhom' or roots in both
                    // hierarchies, meaning both PhongBanParentId and PhongBanTheoNhomParentId are
                    // null. As in "dvpb", Loai comes from the parent.
                    var query = @"select top 10 pb.Id,pb.Ten,dv.Loai , dv.Id dvId, dv.Ten TenDonVi from PhongBan pb
                                left join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    var whereStr = "Contains(pb.Ten,@0)" + (dvId != null ? " AND dv.Id =" + dvId.Value.ToString() : "");



                    // whereStr is repeated inside each OR arm so that the keyword, and dvId when
                    // given, constrain both kinds of entry. Roots have a null dv, so a dvId filter
                    // leaves only 'nhom' entries.
                    var result = NDContext.Query(query + " Where ((pb.Loai = 'nhom' and " + whereStr + ") or (pb.PhongBanParentId is null and pb.PhongBanTheoNhomParentId is null and " + whereStr + ")) and ISNULL(pb.IsNotUse,0)=0 ", keyword);
                    foreach (var item in result)
                    {
                        DropdownDataSelect nd = new DropdownDataSelect();
                        nd.Loai = item.Loai;
                        nd.PhongBanId = item.Id;
                        nd.TenPB = item.Ten;
                        nd.DonViId = item.dvId;
                        nd.TenDonVi = item.TenDonVi;
                        dataSource.Add(nd);
                    }
                }


                else if (type == "ndpbdv")
                {
                    // "ndpbdv": users matched on TenDayDu only (not email) with no row cap,
                    // followed by departments that have a parent.
                    var query = @"select nd.Id ,pb.Id as PhongBanId, dv.Id as DonViId, dv.Ten as TenDonVi, nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    var whereStr = "nd.Loai IS NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 and Contains (TenDayDu,@0)" + (pbId != null ? " AND pb.Id =" + pbId.Value.ToString() : "") + (dvId != null ? " AND dv.Id =" + dvId.Value.ToString() : "");



                    // The query expression is deferred, so the database call happens when AddRange
                    // enumerates it, which keeps users ahead of the second query's rows.
                    var result = from item in NDContext.Query(query + " Where (" + whereStr + ") and ISNULL(pb.IsNotUse,0)=0", keyword)
                                 select new DropdownDataSelect { Loai = "nguoidung", NguoiDungId = item.Id, Ten = item.HoVaTenDem + " " + item.Ten, Email = item.Email, UrlImg = item.Photo, PhongBanId = item.PhongBanId, TenPB = item.TenPhongBan, DonViId = item.DonViId, TenDonVi = item.TenDonVi };

                    dataSource.AddRange(result);

                    // The inner join to the parent drops departments without one. Unlike the final
                    // else, any Loai is accepted.
                    var query2 = @"select pb.Id,pb.Ten, pb.Loai , dv.Id dvId, dv.Ten TenDonVi from PhongBan pb
                                join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    var whereStr2 = "Contains( pb.Ten,@0)" + (dvId != null ? " AND dv.Id =" + dvId.Value.ToString() : "");


                    var result2 = from item in NDContext.Query(query2 + " Where (" + whereStr2 + ") and ISNULL(pb.IsNotUse,0)=0", keyword)
                                  select new DropdownDataSelect { Loai = item.Loai, PhongBanId = item.Id, TenPB = item.Ten, DonViId = item.dvId, TenDonVi = item.TenDonVi };

                    dataSource.AddRange(result2);


                }

                else if (type == "ndnhom")
                {
                    // "ndnhom": matching users, then matching work groups from NhomLamViec.
                    var query = @"select nd.Id ,pb.Id as PhongBanId, dv.Id as DonViId, dv.Ten as TenDonVi, nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    var whereStr = "nd.Loai IS NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 and Contains (TenDayDu,@0)" + (pbId != null ? " AND pb.Id =" + pbId.Value.ToString() : "") + (dvId != null ? " AND dv.Id =" + dvId.Value.ToString() : "");



                    var result = from item in NDContext.Query(query + " Where (" + whereStr + ") and ISNULL(pb.IsNotUse,0)=0", keyword)
                                 select new DropdownDataSelect { Loai = "nguoidung", NguoiDungId = item.Id, Ten = item.HoVaTenDem + " " + item.Ten, Email = item.Email, UrlImg = item.Photo, PhongBanId = item.PhongBanId, TenPB = item.TenPhongBan, DonViId = item.DonViId, TenDonVi = item.TenDonVi };

                    dataSource.AddRange(result);

                    // Group rows fill only Loai "nhom", NhomId and TenNhom. dvId is matched
                    // against the group's ThuocDonViId, and no IsNotUse filter applies to groups.
                    var query2 = @"select * from NhomLamViec nhom";
                    var whereStr2 = "Contains( nhom.Ten,@0)" + (dvId != null ? " AND nhom.ThuocDonViId =" + dvId.Value.ToString() : "");


                    var result2 = from item in NDContext.Query(query2 + " Where (" + whereStr2 + ")", keyword)
                                  select new DropdownDataSelect { Loai = "nhom", NhomId = item.Id, TenNhom = item.Ten };

                    dataSource.AddRange(result2);


                }

                else if (type == "nhomndphong")
                {
                    // "nhomndphong": groups first, then departments, then users. For each group
                    // the subquery joins up to five member names with commas into TenShow. TOP 5
                    // has no ORDER BY, so which five appear is not fixed, and STRING_AGG yields
                    // NULL for a group with no members. WITH(NOLOCK) reads without taking shared
                    // locks.
                    var query = @"SELECT nhom.Id, nhom.Ten,
                                        (
                                            SELECT STRING_AGG(nd_sub.TenDayDu, ',') 
                                            FROM (
                                                SELECT TOP 5 nd.TenDayDu
                                                FROM NguoiDungThamGiaNhom ndtgn with(nolock)
                                                JOIN NguoiDung nd with(nolock) ON nd.Id = ndtgn.NguoiDungId
                                                WHERE ndtgn.NhomLamViecId = nhom.Id
                                            ) AS nd_sub
                                        ) AS TenShow
                                    FROM NhomLamViec nhom with(nolock) ";
                    // Unlike the other group query, this filter is not wrapped in parentheses,
                    // which works because it contains only ANDs.
                    var whereStr = "Contains(nhom.Ten,@0)" + (dvId != null ? " AND nhom.ThuocDonViId =" + dvId.Value.ToString() : "");

                    //Lấy nhóm trước lên trên
                    var result = from item in NDContext.Query(query + " Where " + whereStr, keyword)
                                 select new DropdownDataSelect { Loai = "nhom", NhomId = item.Id, TenNhom = item.Ten, Ten = item.TenShow };

                    dataSource.AddRange(result);

                    var query2 = @"select * from PhongBan pb";
                    // Here dvId is compared directly with PhongBanParentId, so only departments
                    // whose immediate parent is that unit match. The rows get no DonViId or
                    // TenDonVi.
                    var whereStr2 = "Contains(pb.Ten,@0) and pb.Loai='phongban'" + (dvId != null ? " AND pb.PhongBanParentId =" + dvId.Value.ToString() : "");


                    var result2 = from item in NDContext.Query(query2 + " Where (" + whereStr2 + ") and ISNULL(pb.IsNotUse,0)=0", keyword)
                                  select new DropdownDataSelect { Loai = item.Loai, PhongBanId = item.Id, TenPB = item.Ten };

                    dataSource.AddRange(result2);

                    var queryNd = @"select nd.Id ,pb.Id as PhongBanId, dv.Id as DonViId, dv.Ten as TenDonVi, nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    // Same user filter as the default branch, matching TenDayDu only and narrowed
                    // by pbId and dvId.
                    var whereStrNd = "nd.Loai IS NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 and Contains (TenDayDu,@0)" + (pbId != null ? " AND pb.Id =" + pbId.Value.ToString() : "") + (dvId != null ? " AND dv.Id =" + dvId.Value.ToString() : "");



                    var resultNd = from item in NDContext.Query(queryNd + " Where (" + whereStrNd + ") and ISNULL(pb.IsNotUse,0)=0", keyword)
                                 select new DropdownDataSelect { Loai = "nguoidung", NguoiDungId = item.Id, Ten = item.HoVaTenDem + " " + item.Ten, Email = item.Email, UrlImg = item.Photo, PhongBanId = item.PhongBanId, TenPB = item.TenPhongBan, DonViId = item.DonViId, TenDonVi = item.TenDonVi };

                    dataSource.AddRange(resultNd);
                }


                else
                {
                    // Default for any other type: matching active users without a row cap.
                    var query = @"select nd.Id ,pb.Id as PhongBanId, dv.Id as DonViId, dv.Ten as TenDonVi, nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    var whereStr = "nd.Loai IS NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 and Contains (TenDayDu,@0)" + (pbId != null ? " AND pb.Id =" + pbId.Value.ToString() : "") + (dvId != null ? " AND dv.Id =" + dvId.Value.ToString() : "");



                    var result = from item in NDContext.Query(query + " Where (" + whereStr + ") and ISNULL(pb.IsNotUse,0)=0", keyword)
                                 select new DropdownDataSelect { Loai = "nguoidung", NguoiDungId = item.Id, Ten = item.HoVaTenDem + " " + item.Ten, Email = item.Email, UrlImg = item.Photo, PhongBanId = item.PhongBanId, TenPB = item.TenPhongBan, DonViId = item.DonViId, TenDonVi = item.TenDonVi };

                    dataSource.AddRange(result);


                    var query2 = @"select pb.Id,pb.Ten, pb.Loai , dv.Id dvId, dv.Ten TenDonVi from PhongBan pb
                                join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    // Only 'phongban' entries that have a parent are added after the users.
                    var whereStr2 = "Contains( pb.Ten,@0) and  pb.Loai='phongban'" + (dvId != null ? " AND dv.Id =" + dvId.Value.ToString() : "");


                    var result2 = from item in NDContext.Query(query2 + " Where (" + whereStr2 + ") and ISNULL(pb.IsNotUse,0)=0", keyword)
                                  select new DropdownDataSelect { Loai = item.Loai, PhongBanId = item.Id, TenPB = item.Ten, DonViId = item.dvId, TenDonVi = item.TenDonVi };

                    dataSource.AddRange(result2);
                }
            }
            else if (type == "lanhdao") {
                // "lanhdao" needs no keyword: up to 10 active users who belong to permission group
                // 13. The extra join to NguoiDungThuocNhomQuyen can repeat a user once per
                // matching membership row.
                var query = @"select top 10 nd.Id, nq.NhomQuyenId ,pb.Id as PhongBanId,dv.Id as DonViId, dv.Ten as TenDonVi,nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join NguoiDungThuocNhomQuyen nq on nd.Id = nq.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                // pbId and dvId narrow the result exactly as in the keyword branches.
                var whereStr = "nd.Loai is NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 AND nq.NhomQuyenId = 13" + (pbId != null ? " AND pb.Id =" + pbId.Value.ToString() : "") + (dvId != null ? " AND dv.Id =" + dvId.Value.ToString() : "");

                var result = NDContext.Query(query + " Where (" + whereStr + ") and ISNULL(pb.IsNotUse,0)=0");
                foreach (var item in result)
                {
                    DropdownDataSelect nd = new DropdownDataSelect();
                    nd.NguoiDungId = item.Id;
                    nd.Ten = item.HoVaTenDem + " " + item.Ten;
                    nd.Email = item.Email;
                    nd.UrlImg = item.Photo;
                    nd.Loai = "nguoidung";
                    nd.PhongBanId = item.PhongBanId;
                    nd.TenPB = item.TenPhongBan;
                    nd.DonViId = item.DonViId;
                    nd.TenDonVi = item.TenDonVi;

                    dataSource.Add(nd);
                }
            }

            // The list is returned as IEnumerable. Every path reaches here, and with no match the
            // list is empty rather than null.
            return dataSource;
        }

    }
}

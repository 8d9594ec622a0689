/*
 * Builds the recipient suggestions for a picker: users, departments, units and working groups
 * found by a full-text search on their names, filtered by department ids and a unit id. The type
 * argument picks one branch, and each branch runs one or more SQL queries through NDContext.Query
 * and maps every row to a DropdownDataSelect. The Loai field of each result tells the caller which
 * kind of record it is, and mixed branches append users, departments and groups to one list in a
 * fixed order. Without a keyword only the "lanhdao" type returns rows. The cached department tree
 * is used only to widen the "pb" search to a unit's subtree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using QUADARIO;
using Newtonsoft.Json;
using PSC;
using PSC.UseFul;

namespace QUADARIO.Security
{
    public partial class NguoiDung
    {
        /// <summary>
        /// Returns a list that is never null and may be empty. The type argument picks the query,
        /// pbIds limits user results to departments, and dvId limits results to one unit. A type
        /// with no matching branch falls to the default user and department search when a keyword
        /// is given, and returns nothing when it is not.
        /// </summary>
        public static IEnumerable<DropdownDataSelect> LayDanhSachNguoiNhan(string EmailNguoiDangNhap="", string keyword = "", string type = "",string pbIds = null, int? dvId = null)
        {
            // Every branch appends to this one list, so in mixed branches the order of the
            // AddRange calls is the order the caller sees.
            List<DropdownDataSelect> datas = new List<DropdownDataSelect>();
            if (!string.IsNullOrEmpty(pbIds))
            {
                // Keeps only tokens made entirely of digits, after trimming spaces and single
                // quotes, because the result is pasted into an IN list. For example " 12,
                // '34',abc," becomes "12,34".
                pbIds = string.Join(",", pbIds.Split(',').Select(x => x.Trim().Trim('\'')).Where(x => x.Length > 0 && x.All(char.IsDigit)));
                // If no token survives, "NULL" is used so that "pb.Id in (NULL)" matches no row.
                // Without this, a filter made only of bad tokens would produce an empty IN list,
                // which is invalid SQL.
                if (pbIds == "")
                    pbIds = "NULL";
            }
            // All branches except "lanhdao" need a keyword. The keyword is passed to each query as
            // parameter @0, never pasted into the SQL text.
            if (!string.IsNullOrEmpty(keyword))
            {
                // Wrapping the keyword in double quotes makes CONTAINS treat it as one phrase, so
                // spaces and words like AND or OR in user input are not parsed as full-text
                // operators. Example: nguyen van becomes "nguyen van". A double quote inside the
                // keyword is doubled, so it stays within the phrase.
                keyword = string.Format("\"{0}\"", keyword.Replace("\"", "\"\""));
                // Returns at most 10 people whose TenDayDu matches the phrase. Users with a
                // non-null Loai, users blocked from login, and users whose department has IsNotUse
                // set are all excluded.
                if (type == "nd")
                {
                    var sqlNguoiDung = @"select top 10 nd.Id ,pb.Id as PhongBanId,dv.Id as DonViId, dv.Ten as TenDonVi,nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    // dvId is an int, so its text is always numeric. pbIds has already been
                    // reduced to digits and commas, or to "NULL".
                    var where = "nd.Loai is NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 AND Contains (TenDayDu,@0)" + (!string.IsNullOrEmpty(pbIds) ? " AND pb.Id in (" + pbIds + ")" : "") + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                    // The dynamic rows expose the column aliases of the SELECT, so renaming an
                    // alias in the SQL breaks the item.X reads below.
                    var query = NDContext.Query(sqlNguoiDung + " Where (" + where + ") and ISNULL(pb.IsNotUse,0)=0", keyword);
                    foreach (var item in query)
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = "nguoidung";
                        data.NguoiDungId = item.Id;
                        // The display name joins the middle-and-family part and the given name
                        // with one space.
                        data.Ten = item.HoVaTenDem + " " + item.Ten;
                        data.Email = item.Email;
                        data.UrlImg = item.Photo;
                        data.PhongBanId = item.PhongBanId;
                        data.DonViId = item.DonViId;
                        data.TenPB = item.TenPhongBan;
                        data.TenDonVi = item.TenDonVi;
                        datas.Add(data);
                    }
                }
                else if (type == "nd-all")
                {
                    // Same joins and filters as "nd", but there is no TOP limit and no CONTAINS
                    // condition. A non-empty keyword only routes control here and does not narrow
                    // the result.
                    var sqlNguoiDung = @"select nd.Id ,pb.Id as PhongBanId,dv.Id as DonViId, dv.Ten as TenDonVi,nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    var where = "nd.Loai is NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0" + (!string.IsNullOrEmpty(pbIds) ? " AND pb.Id in (" + pbIds + ")" : "") + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                    // Called without parameters because this SQL text has no @0 placeholder.
                    var query = NDContext.Query(sqlNguoiDung + " Where (" + where + ") and ISNULL(pb.IsNotUse,0)=0");
                    foreach (var item in query)
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = "nguoidung";
                        data.NguoiDungId = item.Id;
                        data.Ten = item.HoVaTenDem + " " + item.Ten;
                        data.Email = item.Email;
                        data.UrlImg = item.Photo;
                        data.PhongBanId = item.PhongBanId;
                        data.DonViId = item.DonViId;
                        data.TenPB = item.TenPhongBan;
                        data.TenDonVi = item.TenDonVi;
                        datas.Add(data);
                    }
                }
                else if (type == "pb")
                {
                    // The inner join to the parent drops departments that have no
                    // PhongBanParentId, so top-level nodes never appear here.
                    var sqlPhongBan = @"select top 10 pb.Id,pb.Ten, dv.Id dvId, dv.Ten TenDonVi, pb.Loai from PhongBan pb inner join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    var where = " Contains(pb.Ten ,@0)";
                    string ids = "";
                    if (dvId.HasValue)
                    {
                        // Looks up the node for dvId in the cached department tree and collects id
                        // and name pairs from it, so the search covers that unit's part of the
                        // tree rather than its direct children only.
                        var data = SecurityCache.PhongBanTree_V1.FindNode(t => t.Data.Id == dvId).GetList(t => t.Id, t => t.Ten);
                        ids = data.CommaSeparate(t => t.Id);
                        // The check against "''" is how this code recognises an empty list from
                        // CommaSeparate. In that case no IN clause is added and the search is not
                        // limited to the unit.
                        if (ids != "''")
                            where += " AND dv.Id IN (" + ids + ")";
                    }
                    var query = NDContext.Query(sqlPhongBan + " Where (" + where + ") and ISNULL(pb.IsNotUse,0)=0", keyword);
                    // When a unit is given and nothing matches, the unit itself becomes the only
                    // suggestion. Count() reads the query before the foreach below would.
                    if (query.Count() == 0 && dvId.HasValue)
                    {
                        // Single(dvId) loads the unit by key. The same record fills both the
                        // department and the unit fields, so the caller sees the unit as its own
                        // department.
                        var item = NDContext.PhongBans.Single(dvId);
                        var data = new DropdownDataSelect();
                        data.Loai = item.Loai;
                        data.PhongBanId = item.Id;
                        data.TenPB = item.Ten;
                        data.DonViId = item.Id;
                        data.TenDonVi = item.Ten;
                        datas.Add(data);
                    }
                    else
                    {
                        // Here DonViId and TenDonVi come from the parent row (dv), not from the
                        // matched department.
                        foreach (var item in query)
                        {
                            var data = new DropdownDataSelect();
                            data.Loai = item.Loai;
                            data.PhongBanId = item.Id;
                            data.TenPB = item.Ten;
                            data.DonViId = item.dvId;
                            data.TenDonVi = item.TenDonVi;
                            datas.Add(data);
                        }
                    }
                }
                else if (type == "dvpblt")
                {
                    // pbIds and dvId are ignored here. Only the name phrase and the type rules
                    // below limit the rows, capped at 10.
                    var sqlPhongBan = @"select top 10 pb.Id,pb.Ten,pb.Loai, dv.Id dvId, dv.Ten TenDonVi from PhongBan pb inner join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    var where = " Contains(pb.Ten ,@0)";
                    // Matches units (Loai 'donvi'), and departments (Loai 'phongban') only when
                    // IsNhanHSLienThong is 1. Inactive rows (IsNotUse) are excluded in both cases.
                    var query = NDContext.Query(sqlPhongBan + " Where ((pb.Loai='donvi' or (pb.Loai='phongban' and ISNULL(pb.IsNhanHSLienThong,0)=1)) and " + where + ") and ISNULL(pb.IsNotUse,0)=0", keyword);
                    foreach (var item in query)
                    {
                        var data = new DropdownDataSelect();
                        data.PhongBanId = item.Id;
                        data.Loai = item.Loai;
                        data.TenPB = item.Ten;
                        data.DonViId = item.dvId;
                        data.TenDonVi = item.TenDonVi;
                        datas.Add(data);
                    }
                }
                else if (type == "dv")
                {
                    // Reads units straight from PhongBan with no join. The rows fill only Loai,
                    // DonViId and TenDonVi.
                    var sqlPhongBan = @"select top 10 dv.Id dvId, dv.Loai , dv.Ten TenDonVi from PhongBan dv";
                    var where = "Contains(dv.Ten ,@0)";
                    // With a unit id, the result is that unit at most, and only if its name also
                    // matches the phrase.
                    if (dvId.HasValue)
                        where = "Contains(dv.Ten ,@0) And dv.Id =" + dvId.ToString();
                    var query = NDContext.Query(sqlPhongBan + " Where (dv.loai='donvi' and " + where + ") and ISNULL(dv.IsNotUse,0)=0", keyword);
                    foreach (var item in query)
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = item.Loai;
                        data.DonViId = item.dvId;
                        data.TenDonVi = item.TenDonVi;
                        datas.Add(data);
                    }
                }
                else if (type == "dvpb")
                {
                    // The left join keeps rows that have no parent, with null dv values. Loai here
                    // is the parent's type, not the row's own.
                    var sqlPhongBan = @"select top 10 pb.Id, pb.Ten, dv.Loai , dv.Id dvId, dv.Ten TenDonVi from PhongBan pb
                                left join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    // Filtering on dv.Id in WHERE also removes the parentless rows that the left
                    // join kept, whenever dvId is given.
                    var where = "Contains(pb.Ten,@0)" + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                    // Groups (Loai 'nhom') are excluded here; the "dvpbNhom" branch returns them
                    // instead.
                    var query = NDContext.Query(sqlPhongBan + " Where (pb.Loai != 'nhom' and " + where + ") and ISNULL(pb.IsNotUse,0)=0", keyword);
                    foreach (var item in query)
                    {
                        var data = new DropdownDataSelect();
                        data.PhongBanId = item.Id;
                        data.Loai = item.Loai;
                        data.TenPB = item.Ten;
                        data.DonViId = item.dvId;
                        data.TenDonVi = item.TenDonVi;
                        datas.Add(data);
                    }
                }
                else if (type == "dvpbNhom")
                {
                    var sqlPhongBan = @"select top 10 pb.Id,pb.Ten,dv.Loai , dv.Id dvId, dv.Ten TenDonVi from PhongBan pb
                                left join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    var where = "Contains(pb.Ten,@0)" + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                    // The same where text goes into both alternatives: groups, or root rows with
                    // neither parent column set. For a root row dv is null, so with a dvId only
                    // groups under that unit can match.
                    var query = NDContext.Query(sqlPhongBan + " Where ((pb.Loai = 'nhom' and " + where + ") or (pb.PhongBanParentId is null and pb.PhongBanTheoNhomParentId is null and " + where + ")) and ISNULL(pb.IsNotUse,0)=0 ", keyword);
                    foreach (var item in query)
                    {
                        var data = new DropdownDataSelect();
                        data.PhongBanId = item.Id;
                        data.Loai = item.Loai;
                        data.TenPB = item.Ten;
                        data.DonViId = item.dvId;
                        data.TenDonVi = item.TenDonVi;
                        datas.Add(data);
                    }
                }
                else if (type == "ndpbdv")
                {
                    // Users first, with no TOP limit. The departments from the second query are
                    // appended after them.
                    var sqlNguoiDung = @"select nd.Id ,pb.Id as PhongBanId, dv.Id as DonViId, dv.Ten as TenDonVi, nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    var where = "nd.Loai IS NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 and Contains (TenDayDu,@0)" + (!string.IsNullOrEmpty(pbIds) ? " AND pb.Id in (" + pbIds + ")" : "") + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                    // Select is lazy, so the query and the mapping run when AddRange enumerates
                    // the result.
                    var dsNguoiDung = NDContext.Query(sqlNguoiDung + " Where (" + where + ") and ISNULL(pb.IsNotUse,0)=0", keyword).Select(item =>
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = "nguoidung";
                        data.NguoiDungId = item.Id;
                        data.Ten = item.HoVaTenDem + " " + item.Ten;
                        data.Email = item.Email;
                        data.UrlImg = item.Photo;
                        data.PhongBanId = item.PhongBanId;
                        data.DonViId = item.DonViId;
                        data.TenPB = item.TenPhongBan;
                        data.TenDonVi = item.TenDonVi;
                        return data;
                    });

                    datas.AddRange(dsNguoiDung);
                    // Inner join to the parent unit, with no Loai filter, so any non-root node
                    // whose name matches is returned.
                    var sqlPhongBan = @"select pb.Id,pb.Ten, pb.Loai , dv.Id dvId, dv.Ten TenDonVi from PhongBan pb
                                join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    var wherePhongBan = "Contains( pb.Ten,@0)" + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                    var dsPhongBan = NDContext.Query(sqlPhongBan + " Where (" + wherePhongBan + ") and ISNULL(pb.IsNotUse,0)=0", keyword).Select(item =>
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = item.Loai;
                        data.PhongBanId = item.Id;
                        data.TenPB = item.Ten;
                        data.DonViId = item.dvId;
                        data.TenDonVi = item.TenDonVi;
                        return data;
                    });

                    datas.AddRange(dsPhongBan);
                }
                else if (type == "ndnhom")
                {
                    // Users first, then working groups from NhomLamViec. The user part repeats the
                    // filters of the default branch.
                    var sqlNguoiDung = @"select nd.Id ,pb.Id as PhongBanId, dv.Id as DonViId, dv.Ten as TenDonVi, nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    var where = "nd.Loai IS NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 and Contains (TenDayDu,@0)" + (!string.IsNullOrEmpty(pbIds) ? " AND pb.Id in (" + pbIds + ")" : "") + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                    var dsNguoiDung = NDContext.Query(sqlNguoiDung + " Where (" + where + ") and ISNULL(pb.IsNotUse,0)=0", keyword).Select(item =>
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = "nguoidung";
                        data.NguoiDungId = item.Id;
                        data.Ten = item.HoVaTenDem + " " + item.Ten;
                        data.Email = item.Email;
                        data.UrlImg = item.Photo;
                        data.PhongBanId = item.PhongBanId;
                        data.DonViId = item.DonViId;
                        data.TenPB = item.TenPhongBan;
                        data.TenDonVi = item.TenDonVi;
                        return data;
                    });

                    datas.AddRange(dsNguoiDung);

                    var sqlNhom = @"select * from NhomLamViec nhom";
                    // Groups are tied to a unit through ThuocDonViId, not through PhongBan. No
                    // IsNotUse filter is applied to them.
                    var whereNhom = "Contains( nhom.Ten,@0)" + (dvId.HasValue ? " AND nhom.ThuocDonViId =" + dvId.Value.ToString() : "");
                    var dsNhom = NDContext.Query(sqlNhom + " Where (" + whereNhom + ")", keyword).Select(item =>
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = "nhom";
                        data.NhomId = item.Id;
                        data.TenNhom = item.Ten;
                        return data;
                    });

                    datas.AddRange(dsNhom);
                }
                else if (type == "nhomndphong")
                {
                    // TenShow joins the TenDayDu of up to five members with commas. With no ORDER
                    // BY, which five are chosen is not fixed. A group with no members gets NULL
                    // from STRING_AGG. The nolock hints let these reads see uncommitted rows.
                    var sqlNhom = @"SELECT nhom.Id, nhom.Ten,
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
                    // This where text is appended without brackets, so any condition added to it
                    // must keep that in mind.
                    var where = "Contains(nhom.Ten,@0)" + (dvId.HasValue ? " AND nhom.ThuocDonViId =" + dvId.Value.ToString() : "");
                    var dsNhom = NDContext.Query(sqlNhom + " Where " + where, keyword).Select(item =>
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = "nhom";
                        data.NhomId = item.Id;
                        data.TenNhom = item.Ten;
                        // For groups, Ten carries the member preview rather than a person's name,
                        // while TenNhom holds the group name.
                        data.Ten = item.TenShow;
                        return data;
                    });

                    datas.AddRange(dsNhom);

                    var sqlPhongBan = @"select * from PhongBan pb";
                    // Only departments of type 'phongban' whose direct parent is dvId are
                    // returned; deeper levels of the tree are not searched.
                    var wherePhongBan = "Contains(pb.Ten,@0) and pb.Loai='phongban'" + (dvId.HasValue ? " AND pb.PhongBanParentId =" + dvId.Value.ToString() : "");
                    var dsPhongBan = NDContext.Query(sqlPhongBan + " Where (" + wherePhongBan + ") and ISNULL(pb.IsNotUse,0)=0", keyword).Select(item =>
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = item.Loai;
                        data.PhongBanId = item.Id;
                        data.TenPB = item.Ten;
                        return data;
                    });

                    datas.AddRange(dsPhongBan);

                    var sqlNguoiDung = @"select nd.Id ,pb.Id as PhongBanId, dv.Id as DonViId, dv.Ten as TenDonVi, nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    // Unlike the other user queries, pbIds is not applied here, so only the unit
                    // filter narrows users. The result order is groups, then departments, then
                    // users.
                    var whereNguoiDung = "nd.Loai IS NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 and Contains (TenDayDu,@0)" + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                    var dsNguoiDung = NDContext.Query(sqlNguoiDung + " Where (" + whereNguoiDung + ") and ISNULL(pb.IsNotUse,0)=0", keyword).Select(item =>
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = "nguoidung";
                        data.NguoiDungId = item.Id;
                        data.Ten = item.HoVaTenDem + " " + item.Ten;
                        data.Email = item.Email;
                        data.UrlImg = item.Photo;
                        data.PhongBanId = item.PhongBanId;
                        data.DonViId = item.DonViId;
                        data.TenPB = item.TenPhongBan;
                        data.TenDonVi = item.TenDonVi;
                        return data;
                    });

                    datas.AddRange(dsNguoiDung);
                }
                else
                {
                    // Default for any other type value, including an empty one: matching users,
                    // then matching departments.
                    var sqlNguoiDung = @"select nd.Id ,pb.Id as PhongBanId, dv.Id as DonViId, dv.Ten as TenDonVi, nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    var whereNguoiDung = "nd.Loai IS NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 and Contains (TenDayDu,@0)" + (!string.IsNullOrEmpty(pbIds) ? " AND pb.Id in (" + pbIds + ")" : "") + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                    var dsNguoiDung = NDContext.Query(sqlNguoiDung + " Where (" + whereNguoiDung + ") and ISNULL(pb.IsNotUse,0)=0", keyword).Select(item =>
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = "nguoidung";
                        data.NguoiDungId = item.Id;
                        data.Ten = item.HoVaTenDem + " " + item.Ten;
                        data.Email = item.Email;
                        data.UrlImg = item.Photo;
                        data.PhongBanId = item.PhongBanId;
                        data.DonViId = item.DonViId;
                        data.TenPB = item.TenPhongBan;
                        data.TenDonVi = item.TenDonVi;
                        return data;
                    });

                    datas.AddRange(dsNguoiDung);

                    var sqlPhongBan = @"select pb.Id,pb.Ten, pb.Loai , dv.Id dvId, dv.Ten TenDonVi from PhongBan pb
                                join PhongBan dv on dv.Id = pb.PhongBanParentId";
                    // Unlike "ndpbdv", this branch keeps only rows of type 'phongban', so units
                    // and groups are left out.
                    var wherePhongBan = "Contains( pb.Ten,@0)  and pb.Loai='phongban'" + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                    var dsPhongBan = NDContext.Query(sqlPhongBan + " Where (" + wherePhongBan + ") and ISNULL(pb.IsNotUse,0)=0", keyword).Select(item =>
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = item.Loai;
                        data.PhongBanId = item.Id;
                        data.TenPB = item.Ten;
                        data.DonViId = item.dvId;
                        data.TenDonVi = item.TenDonVi;
                        return data;
                    });

                    datas.AddRange(dsPhongBan);
                }
            }
            else
            {
                // The only case served without a keyword. Any other type with an empty keyword
                // returns the empty list.
                if (type == "lanhdao")
                {
                    var sqlNguoiDung = @"select top 10 nd.Id, nq.NhomQuyenId ,pb.Id as PhongBanId,dv.Id as DonViId, dv.Ten as TenDonVi,nd.Email,nd.Photo,nd.HoVaTenDem, nd.Ten, pb.Ten as TenPhongBan from NguoiDung nd
                    join NhanVien nv on nd.Id = nv.NguoiDungId
                    join NguoiDungThuocNhomQuyen nq on nd.Id = nq.NguoiDungId
                    join PhongBan pb on pb.Id=nv.PhongBanId
                    join PhongBan dv on dv.Id = nd.DonViId";
                    // Selects at most 10 active users who belong to permission group 13, with the
                    // same department and unit filters as the user searches. No name matching is
                    // done.
                    var where = "nd.Loai is NULL AND ISNULL(nd.KhongChoDangNhap,0) = 0 AND nq.NhomQuyenId = 13" + (!string.IsNullOrEmpty(pbIds) ? " AND pb.Id in (" + pbIds + ")" : "") + (dvId.HasValue ? " AND dv.Id =" + dvId.Value.ToString() : "");
                    var query = NDContext.Query(sqlNguoiDung + " Where (" + where + ") and ISNULL(pb.IsNotUse,0)=0");
                    foreach (var item in query)
                    {
                        var data = new DropdownDataSelect();
                        data.Loai = "nguoidung";
                        data.NguoiDungId = item.Id;
                        data.Ten = item.HoVaTenDem + " " + item.Ten;
                        data.Email = item.Email;
                        data.UrlImg = item.Photo;
                        data.PhongBanId = item.PhongBanId;
                        data.DonViId = item.DonViId;
                        data.TenPB = item.TenPhongBan;
                        data.TenDonVi = item.TenDonVi;
                        datas.Add(data);
                    }
                }
            }
            // Contains whatever the chosen branch appended. It is empty for an unmatched keyword,
            // or for a missing keyword with any type other than "lanhdao".
            return datas;
        }
    }
}

/*
 * Finds the ChucVu rows linked to a user through NhanVien records, and writes ChucVu changes,
 * clearing the "ChucVuKey" security cache after each write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using PSC.UseFul;

namespace QUADARIO.Security
{
    public class ChucVu : Entity<ChucVu>
    {
        /// <summary>
        /// Runs two queries: NhanVien rows filtered by NguoiDungId, then ChucVu rows whose Id is
        /// among those rows' ChucVuId values, so a user holding ChucVuIds 3 and 7 gets those two
        /// ChucVu rows.
        /// </summary>
        public static IEnumerable<ChucVu> LayDanhSachChucVuNguoiDung(int? nguoiDungId)
        {
            IEnumerable<NhanVien> dsnhanvien = NDContext.NhanViens.All("NguoiDungId=@0",null,0, nguoiDungId);
            // Ids are joined into the SQL text; with no employee records CommaSeparate gives '',
            // and the In clause matches no row.
            string dschucvu = dsnhanvien.CommaSeparate(t => t.ChucVuId);
            IEnumerable<ChucVu> dsChucVu = NDContext.ChucVus.All("Id In (" + dschucvu + ")", null, 0, new object[] { });
            return dsChucVu;
        }

        /// <summary>
        /// Each write uses its own NDUnitOfWork and clears the cache only after Complete returns,
        /// so if Complete throws, the cache is not cleared.
        /// </summary>
        public override int Insert()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {

                unitOfWork.Insert(this);
                unitOfWork.Complete();
                SecurityCache.Clear("ChucVuKey");
                // Id.Value throws if Id is still null after Complete.
                return Id.Value;
            }
        }

        public override void Update()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                unitOfWork.Update(this);
                unitOfWork.Complete();

                SecurityCache.Clear("ChucVuKey");
            }
        }

        public override void Delete()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                unitOfWork.Delete(this);
                unitOfWork.Complete();

                SecurityCache.Clear("ChucVuKey");
            }
        }

        public ChucVu()
        {
        }

        public ChucVu(bool defaults) : base(defaults)
        {

        }

        public int? Id { get; set; }

        public string Ten { get; set; }

        public int? ThuocDonViId { get; set; }
        public Guid? HRMOid { get; set; }
    }
}

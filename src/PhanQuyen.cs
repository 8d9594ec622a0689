/*
 * Permission entity that ties a subject, given by id, name and type, and a target id to a function
 * with its controller and action. ChoPhep is a nullable allow flag.
 */
using System.Collections.Generic;
using System.Linq;

namespace QUADARIO.Security
{
    public class PhanQuyen : Entity<PhanQuyen>
    {
        #region Properties

        public int? Id { get; set; }
        public int? DoiTuongSuDungId { get; set; }
        public string TenDoiTuongSuDung { get; set; }
        public string LoaiDoiTuongSuDung { get; set; }
        public string DoiTuongDuocPhanQuyenId { get; set; }
        public int? ChucNangId { get; set; }
        public string TenChucNang { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public bool? ChoPhep { get; set; }
        #endregion

        #region Functions
        #region -- Phân quyền theo ND.Luc --
        public IEnumerable<PhanQuyen> GetPhanQuyenTheoDoiThuongVaChucnang(string doiTuongDuocPhanQuyen, int? chucNangId)
        {
            // Queries through NDContext with positional parameters, so @0 takes
            // doiTuongDuocPhanQuyen and @1 takes chucNangId. The method reads no state of the
            // instance it is called on.
            return NDContext.PhanQuyens.All("DoiTuongDuocPhanQuyenId = @0 AND  ChucNangId = @1", null, 0, doiTuongDuocPhanQuyen, chucNangId);
        }
        #endregion
        #endregion

        #region Start
        public PhanQuyen() { }
        public PhanQuyen(bool defaults) : base(defaults) { }
        #endregion
    }
}

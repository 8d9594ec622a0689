/*
 * Entity row linking a user id to a working-group id. The row's own Id and both links are nullable
 * and unchecked here.
 */
namespace QUADARIO.Security
{
    public class NguoiDungThamGiaNhom : Entity<NguoiDungThamGiaNhom>
    {
        #region Start
        public NguoiDungThamGiaNhom() { }
        public NguoiDungThamGiaNhom(bool defaults) : base(defaults) { }
        #endregion

        #region Properties

        public int? Id { get; set; }
        public int? NguoiDungId { get; set; }
        public int? NhomLamViecId { get; set; }

        #endregion
    }
}

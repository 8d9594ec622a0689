/*
 * Entity pairing a DonViId with an AppId; both keys are nullable, as is Id.
 */
namespace QUADARIO.Security
{
    public class DonViPhanMem : Entity<DonViPhanMem>
    {
        public DonViPhanMem() : base() { }
        public DonViPhanMem(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
        public int? DonViId { get; set; }
        public int? AppId { get; set; }
    }
}

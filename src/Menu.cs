/*
 * Holds a menu entry that can form a tree, with MenuChaId naming a parent Id and DanhSachMenuCons
 * holding child entries.
 */
using PSC.UseFul;
using System.Collections.Generic;

namespace QUADARIO.Security
{
    public class Menu : Entity<Menu>
    {

        public Menu()
        {
        }

        public Menu(bool defaults) : base(defaults)
        {

        }

        public int? Id { get; set; }

        public string Ten { get; set; }

        public string DuongDan { get; set; }

        public bool? An { get; set; }

        public int? MenuChaId { get; set; }

        public int? ThuTu { get; set; }

        public string TenIcon { get; set; }

        public string Href { get; set; }

        /// <summary>
        /// Neither constructor creates this list, so it stays null until a caller sets it.
        /// </summary>
        public List<Menu> DanhSachMenuCons { get; set; }
    }
}

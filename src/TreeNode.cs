/*
 * Generic tree node that holds a Data item, its Parent and its Children. It enumerates its subtree
 * in pre-order and turns subtrees into HTML list markup or into PhongBan, Menu, DonViHanhChinh or
 * PhanMem objects. AddChild keeps Children and Elements in step; Elements is a flat list kept on
 * the node and on every ancestor, and FindNode searches it. Trees built by assigning Children
 * directly, as Helpers.GenerateTree does, leave Parent null and Elements holding only the node
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace QUADARIO.Security
{
    /// <summary>
    /// Enumerating a node yields the node and then every descendant, depth-first in pre-order.
    /// </summary>
    public class TreeNode<T> : IEnumerable<TreeNode<T>>
    {

        public T Data { get; set; }
        public TreeNode<T> Parent { get; set; }


        /// <summary>
        /// Children must not be null: IsLeaf and every recursive method read it without a check.
        /// </summary>
        public List<TreeNode<T>> Children { get; set; }

        public bool IsLeaf
        {
            get { return Children.Count == 0; }
        }

        /// <summary>
        /// Elements starts with the node itself. This lets FindNode match this node, and lets
        /// AddChild copy a whole subtree's entries into the new parent.
        /// </summary>
        public TreeNode(T data)
        {
            this.Data = data;
            this.Children = new List<TreeNode<T>>();
            this.Elements = new List<TreeNode<T>>();
            this.Elements.Add(this);
        }

        public TreeNode<T> AddChild(T child)
        {
            return AddChild(new TreeNode<T>(child));
        }

        /// <summary>
        /// Attaches a built node with what already hangs under it: it and its Elements are
        /// registered here and in every ancestor.
        /// </summary>
        public TreeNode<T> AddChild(TreeNode<T> childNode)
        {
            childNode.Parent = this;
            this.Children.Add(childNode);
            // Each entry of the child's Elements goes into this node and every ancestor. With R
            // holding A, adding B under A gives A.Elements [A,B] and R.Elements [R,A,B]. Attaching
            // the same node twice adds it twice.
            foreach (var node in childNode.Elements)
                RegisterChildForSearch(node);
            return childNode;
        }

        /// <summary>
        /// Only AddChild updates this list, so FindNode does not see nodes placed by editing
        /// Children directly.
        /// </summary>
        public List<TreeNode<T>> Elements { get; set; }

        private void RegisterChildForSearch(TreeNode<T> node)
        {
            Elements.Add(node);
            if (Parent != null)
                Parent.RegisterChildForSearch(node);
        }

        /// <summary>
        /// Returns the first registered match, this node included, or null when none matches.
        /// </summary>
        public TreeNode<T> FindNode(Func<TreeNode<T>, bool> predicate)
        {
            return Elements.FirstOrDefault(predicate);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Each level wraps the child's own enumerator, so a node at depth d passes up through d
        /// nested iterators.
        /// </summary>
        public IEnumerator<TreeNode<T>> GetEnumerator()
        {
            yield return this;
            foreach (var directChild in this.Children)
            {
                foreach (var anyChild in directChild)
                    yield return anyChild;
            }
        }

        /// <summary>
        /// Builds markup for this node alone. Every call asks NDContext for the KichHoat=1 language
        /// and four BanDich labels, so each rendered node repeats those five lookups.
        /// </summary>
        public string Render(Func<T, int?> getId, Func<T, string> getName, Func<T, int?> getParentId, Func<T, string> getLoai, Func<T, int?> getThuTu)
        {
            var ngonngu = NDContext.NgonNgus.Single("KichHoat=1");
            string themmoi = NDContext.BanDichs.Single("NgonNguId=@0 and TuKhoa = 'Them'", ngonngu.Id).Dich;
            string sua = NDContext.BanDichs.Single("NgonNguId=@0 and TuKhoa = 'Sua'", ngonngu.Id).Dich;
            string xoa = NDContext.BanDichs.Single("NgonNguId=@0 and TuKhoa = 'Xoa'", ngonngu.Id).Dich;
            string xemnguoidung = NDContext.BanDichs.Single("NgonNguId=@0 and TuKhoa = 'XemNguoiDung'", ngonngu.Id).Dich;
            string s = "";

            // Folder markup is used for a node with children and for any node without a Parent. A
            // childless node that has a Parent renders as a file.
            if (IsLeaf == false || (this.Parent == null && this.Children.Count() == 0))
            {
                s += "<li>";
                // A null parent id marks the top unit. Its label has no ThuTu prefix and no delete
                // or view link, and its checkbox starts checked.
                if (getParentId(Data) == null)
                {
                    s += "<label for= 'subfolder" + getId(Data) + "'>" + HttpUtility.HtmlEncode(getName(Data)) + " <a ng-click = _aClickThemDonVi(" + getId(Data) + ",'" + getLoai(Data) + "') > " + themmoi + " </a> | <a ng-click = _aClickSuaDonVi(" + getId(Data) + ",'" + getLoai(Data) + "') > " + sua + " </a> </label>" +
                    "<input ng-click='_lblClickExpand(" + getId(Data) + ")' type = 'checkbox' checked='checked'  id='subfolder" + getId(Data) + "' />";
                }
                else
                {
                    // Label text is ThuTu, a dot and the HTML-encoded name. ThuTu 2 and name A&B
                    // give 2.A&amp;B; a null ThuTu gives .A&amp;B.
                    s += "<label for= 'subfolder" + getId(Data) + "'>" + getThuTu(Data) + "." + HttpUtility.HtmlEncode(getName(Data)) + " <a ng-click = _aClickThemDonVi(" + getId(Data) + ",'" + getLoai(Data) + "') > " + themmoi + " </a> | <a ng-click = _aClickSuaDonVi(" + getId(Data) + ",'" + getLoai(Data) + "') > " + sua + " </a> | <a ng-click = '_aClickXoaDonVi(" + getId(Data) + ")' > " + xoa + " </a> |" +
                        "<a ui-sref='app.quanlynhanvien({ phongBanId: " + getId(Data) + "})'>" + xemnguoidung + " </a></label>" + "<input ng-click='_lblClickExpand(" + getId(Data) + ")' type = 'checkbox' id='subfolder" + getId(Data) + "' />";
                }
                // The ol is written empty, carrying the node's id; this method does not render
                // children into it.
                s += "<ol id='" + getId(Data) + "'>";

                s += "</ol>";
                s += "</li>";
            }
            else
            {
                s = s + "<li class='file'><label>" + getThuTu(Data) + "." + HttpUtility.HtmlEncode(getName(Data)) + " <a ng-click = _aClickThemDonVi(" + getId(Data) + ",'" + getLoai(Data) + "') > " + themmoi + " </a> | <a ng-click = _aClickSuaDonVi(" + getId(Data) + ",'" + getLoai(Data) + "') > " + sua + " </a> | <a ng-click = '_aClickXoaDonVi(" + getId(Data) + ")' > " + xoa + " </a> |" +
                        "<a ui-sref='app.quanlynhanvien({ phongBanId: " + getId(Data) + "})'>" + xemnguoidung + " </a></label>";
                s += "</li>";
            }
            return s;
        }
        /// <summary>
        /// Same folder and file shapes as Render, but with no label lookups or links. Unlike
        /// Render, a childless node without a Parent takes the file branch.
        /// </summary>
        public string Render2(Func<T, int?> getId, Func<T, string> getName, Func<T, int?> getParentId, Func<T, string> getLoai, Func<T, int?> getThuTu )
        {
            string s = "";

            if (IsLeaf == false)
            {
                s += "<li>";
                // A null id from getId compares unequal to 1, so that node gets the
                // ThuTu-prefixed, unchecked form.
                if (getId(Data) == 1)
                {
                    s += "<label for= 'subfolder" + getId(Data) + "'>"  + HttpUtility.HtmlEncode(getName(Data))  + "</label>" +
                    "<input ng-click='_lblClickExpand(" + getId(Data) + ")' type = 'checkbox' checked='checked'  id='subfolder" + getId(Data) + "' />";
                }
                else
                {
                    s += "<label for= 'subfolder" + getId(Data) + "'>" + getThuTu(Data) + "." + HttpUtility.HtmlEncode(getName(Data)) +  "</label>" + "<input ng-click='_lblClickExpand(" + getId(Data) + ")' type = 'checkbox' id='subfolder" + getId(Data) + "' />";
                }
                s += "<ol id='" + getId(Data) + "'>";

                s += "</ol>";
                s += "</li>";
            }
            else
            {
                s = s + "<li class='file'><label>" + getThuTu(Data) + "." + HttpUtility.HtmlEncode(getName(Data))  + "</label>";
                s += "</li>";
            }
            return s;
        }



        /// <summary>
        /// Renders the whole subtree as nested dd-list markup. A node named Root writes no li of
        /// its own. Root with children A and B gives one dd-list ol holding the items for A and B.
        /// </summary>
        public string Render(Func<T, int?> getId, Func<T, string> getName)
        {
            string s = "";
            if (getName(Data) != "Root")
                s = s + "<li class='dd-item' data-id='" + getId(Data) + "'><div class='dd-handle'>" + HttpUtility.HtmlEncode(getName(Data)) + "</div>";

            if (IsLeaf == false)
            {
                s += "<ol class='dd-list'>";

                foreach (TreeNode<T> child in this.Children)
                    s += child.Render(getId, getName);
                s += "</ol>";
            }
            if (getName(Data) != "Root")
                s += "</li>";
            return s;
        }
        /// <summary>
        /// Lists this node first, then each ancestor up the Parent chain to the root. A node from
        /// Helpers.GenerateTree has no Parent, so the list holds only that node. getId must not
        /// return null, because Value would throw.
        /// </summary>
        public List<PhongBan> RenderList(Func<T, int?> getId, Func<T, string> getName, Func<T, int?> getParent)
        {
            List<PhongBan> danhsachphongban = new List<PhongBan>();
            var phongban = new PhongBan()
            {
                Id = getId(Data).Value,
                Ten = getName(Data),
                PhongBanParentId = getParent(Data)
            };
            danhsachphongban.Add(phongban);
            if (Parent != null)
            {
                danhsachphongban.AddRange(Parent.RenderList(getId, getName, getParent));
            }
            return danhsachphongban;
        }

        /// <summary>
        /// Collects the ids of this node and all descendants in pre-order; A with children B and C
        /// gives A, B, C. Only Id is filled.
        /// </summary>
        public List<PhongBan> GetListDelete(Func<T, int?> getId)
        {

            List<PhongBan> danhsachphongban = new List<PhongBan>();
            var phongban = new PhongBan()
            {
                Id = getId(Data).Value,
            };
            danhsachphongban.Add(phongban);
            if (IsLeaf == false)
            {
                foreach (TreeNode<T> child in this.Children)
                    danhsachphongban.AddRange(child.GetListDelete(getId));
            }
            return danhsachphongban;

        }

        public List<PhongBan> GetList(Func<T, int?> getId, Func<T, string> getName)
        {

            List<PhongBan> danhsachphongban = new List<PhongBan>();
            var phongban = new PhongBan()
            {
                Id = getId(Data).Value,
                Ten = getName(Data)
            };
            danhsachphongban.Add(phongban);
            if (IsLeaf == false)
            {
                foreach (TreeNode<T> child in this.Children)
                    danhsachphongban.AddRange(child.GetList(getId, getName));
            }
            return danhsachphongban;

        }

        
        /// <summary>
        /// Builds a Menu tree that mirrors this subtree. DanhSachMenuCons is always a new list,
        /// empty for leaves, and keeps the order of Children.
        /// </summary>
        public Menu RenderList(Func<T, int?> getId, Func<T, string> getName, Func<T, string> getDuongDan, Func<T, bool?> getAnHien, Func<T, int?> getMenuCha, Func<T, int?> getThuTu, Func<T, string> getTenIcon)
        {
            Menu menu = new Menu();
            menu.Id = getId(Data).Value;
            menu.Ten = getName(Data);
            menu.DuongDan = getDuongDan(Data);
            menu.An = getAnHien(Data);
            menu.MenuChaId = getMenuCha(Data);
            menu.ThuTu = getThuTu(Data);
            menu.TenIcon = getTenIcon(Data);
            menu.DanhSachMenuCons = new List<Menu>();

            if (IsLeaf == false)
            {
                foreach (TreeNode<T> child in this.Children)
                    menu.DanhSachMenuCons.Add(child.RenderList(getId, getName, getDuongDan, getAnHien, getMenuCha, getThuTu, getTenIcon));
            }
            return menu;

        }


        /// <summary>
        /// The factory picks which PhongBan stands for each node. That object's DanhSachPhongBan is
        /// replaced by a new list, so a factory that returns an existing object drops that object's
        /// earlier list.
        /// </summary>
        public PhongBan RenderPhongBanList( Func<T, PhongBan> phongban)
        {
            var pb = phongban(Data);
            pb.DanhSachPhongBan = new List<PhongBan>();
            if (IsLeaf == false)
            {
                foreach (TreeNode<T> child in this.Children)
                    pb.DanhSachPhongBan.Add(child.RenderPhongBanList(phongban));
            }
            return pb;
        }

        /// <summary>
        /// Works like RenderPhongBanList, replacing DanhSachDonViHanhChinh on whatever object the
        /// factory returns.
        /// </summary>
        public DonViHanhChinh RenderDonViHanhChinhList(Func<T, DonViHanhChinh> donvihanhchinh)
        {
            var dvhc = donvihanhchinh(Data);
            dvhc.DanhSachDonViHanhChinh = new List<DonViHanhChinh>();
            if (IsLeaf == false)
            {
                foreach (TreeNode<T> child in this.Children)
                    dvhc.DanhSachDonViHanhChinh.Add(child.RenderDonViHanhChinhList(donvihanhchinh));
            }
            return dvhc;
        }

        /// <summary>
        /// Appends child results to the new PhanMem's children collection; this method does not
        /// create that collection.
        /// </summary>
        public PhanMem RenderPhanMem(Func<T, int?> getId, Func<T, string> getName, Func<T, string> getMoTa, Func<T, string> getLoai, Func<T, int?> getCapCha)
        {
            var phanmem = new PhanMem();
            phanmem.Id = getId(Data).Value;
            phanmem.Ten = getName(Data);
            phanmem.MoTa = getMoTa(Data);
            phanmem.Loai = getLoai(Data);
            phanmem.ParentId = getCapCha(Data);
            if (IsLeaf == false)
            {
                foreach (TreeNode<T> child in this.Children)
                    phanmem.children.Add(child.RenderPhanMem(getId, getName, getMoTa, getLoai, getCapCha));
            }
            return phanmem;
        }
    }
}

/*
 * Turns a flat collection into a forest of TreeNode objects by matching each item's parent id to
 * another item's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUADARIO.Security
{
    public static class Helpers
    {
        public static IEnumerable<TreeNode<T>> GenerateTree<T, K>(
   this IEnumerable<T> collection,
   Func<T, K> id_selector,
   Func<T, K> parent_id_selector,
   K root_id = default(K))
        {
            // Items whose parent id equals root_id become roots; e.g. (1,null),(2,1),(3,1) with
            // the default root_id give node 1 with children 2 and 3.
            foreach (var c in collection.Where(c => EqualityComparer<K>.Default.Equals(parent_id_selector(c), root_id)))
            {
                // Children is assigned directly, so Parent stays null and Elements holds only the
                // node itself.
                yield return new TreeNode<T>(c)
                {
                    Data = c,
                    Children = collection.GenerateTree(id_selector, parent_id_selector, id_selector(c)).ToList()
                };
            }
        }


    }
}

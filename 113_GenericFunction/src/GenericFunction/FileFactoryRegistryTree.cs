/*
 * Extension methods that link or unlink functions implementing ServerEditorRegistryTree by setting
 * LinkedPartner. DetachBookmark keeps only such functions from both sequences, pairs them in order
 * and links each pair both ways. JoinAspect clears the partner of each such function.
 * UnregisterEditor is the shared filter.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.GenericFunctionLib
{
    public static class FileFactoryRegistryTree
    {
        /// <summary>
        /// Link two FileFunctions of the same type.
        /// </summary>
        /// <param name="leftSide">The Left Side Function</param>
        /// <param name="rightSide">The Right Side Function</param>
        public static void DetachBookmark(this IEnumerable<PathInfoRegistryTree> leftSide, IEnumerable<PathInfoRegistryTree> rightSide)
        {
            var list2 = leftSide.UnregisterEditor();
            var list3 = rightSide.UnregisterEditor();

            // Zip stops at the shorter filtered sequence, so surplus functions on either side keep
            // their current partner. Pairing goes by position after filtering: the second
            // qualifying left function links to the second qualifying right one.
            foreach (var pair in list2.Zip(list3, InsertPane))
            {
                ((ServerEditorRegistryTree)pair.left).LinkedPartner = pair.right;
                ((ServerEditorRegistryTree)pair.right).LinkedPartner = pair.left;
            }
        }

        public static void JoinAspect(this IEnumerable<PathInfoRegistryTree> functions)
        {
            foreach (var function in functions.UnregisterEditor())
            {
                ((ServerEditorRegistryTree)function).LinkedPartner = null;
            }
        }

        /// <summary>
        /// Where is lazy, so the type test runs again each time the result is enumerated.
        /// </summary>
        public static IEnumerable<PathInfoRegistryTree> UnregisterEditor(this IEnumerable<PathInfoRegistryTree> functions)
        {
            return functions.Where(LoadControl);
        }

        private static XmlFileServiceRegistryTree<PathInfoRegistryTree, PathInfoRegistryTree> InsertPane(PathInfoRegistryTree left, PathInfoRegistryTree right)
        {
            return new XmlFileServiceRegistryTree<PathInfoRegistryTree, PathInfoRegistryTree>(left, right);
        }
        private static bool LoadControl(PathInfoRegistryTree function)
        {
            return function is ServerEditorRegistryTree;
        }
    }
}

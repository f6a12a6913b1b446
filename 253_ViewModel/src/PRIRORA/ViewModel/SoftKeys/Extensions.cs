using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.SoftKeys
{
    /// <summary>
    /// Some methods for easier manipulation of SoftKeyMenuItems
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Updates the context display of all <see cref="SoftKeyFunctionMenuNode"/>s that reside in the tree with the given root and that
        /// have a matching regular, including the root of the tree.
        /// </summary>
        /// <param name="branch">The <see cref="SoftKeyFunctionMenuNode"/> whose tree should be updated</param>
        /// <param name="regular">The regular of the <see cref="SoftKeyFunctionMenuNode"/>s to update </param>
        /// <param name="pathName">The path name to prefix the display name with</param>
        public static void UpdatePathSelectContextDisplay(this SoftKeyFunctionMenuNode branch, int regular, string pathName)
        {
            var item = branch.Item;
            if (item.Regular == regular)
            {
                // The path name is prefixed to the item's own display name, e.g. "Vox" and "EQ"
                // give "Vox: EQ".
                item.ContextDisplay = pathName + ": " + item.DisplayName;
            }
            foreach (SoftKeyFunctionMenuNode child in branch.ReadOnlyChildren)
            {
                child.UpdatePathSelectContextDisplay(regular, pathName);
            }
        }

        /// <summary>
        /// Updates the context display of all <see cref="SoftKeyFunctionMenuNode"/>s that reside in the tree with the given root and that
        /// have a matching regular, including the root of the tree.
        /// </summary>
        /// <param name="branch">The <see cref="SoftKeyFunctionMenuNode"/> whose tree should be updated</param>
        /// <param name="regular">The regular of the <see cref="SoftKeyFunctionMenuNode"/>s to update </param>
        /// <param name="displayName">The new context display</param>
        public static void UpdatePathSelectDisplayName(this SoftKeyFunctionMenuNode branch, int regular, string displayName)
        {
            var item = branch.Item;
            if (item.Regular == regular)
            {
                // Unlike UpdatePathSelectContextDisplay, the whole context display is replaced,
                // not prefixed.
                item.ContextDisplay = displayName;
            }
            foreach (SoftKeyFunctionMenuNode child in branch.ReadOnlyChildren)
            {
                child.UpdatePathSelectDisplayName(regular, displayName);
            }
        }

        /// <summary>
        /// Updates the display name of every <see cref="SoftKeyFunctionMenuNode"/> that directly holds a child with a matching
        /// <see cref="AssignerRegularity"/> and regular.
        /// </summary>
        /// <param name="branch">The <see cref="SoftKeyFunctionMenuNode"/> whose tree should be updated</param>
        /// <param name="regularity">The <see cref="AssignerRegularity"/> of the <see cref="SoftKeyFunctionMenuNode"/>s to look for </param>
        /// <param name="regular">The regular of the <see cref="SoftKeyFunctionMenuNode"/>s to look for </param>
        /// <param name="displayName">The new display name</param>
        /// <returns><c>true</c> if <paramref name="branch"/> itself matches; otherwise <c>false</c>.</returns>
        public static bool UpdateInputSelectDisplayName(this SoftKeyFunctionMenuNode branch, 
            AssignerRegularity regularity, int regular, string displayName)
        {
            var item = branch.Item;
            // A match reports true to its parent and is not relabelled itself; only the parent
            // that directly holds it takes the new name.
            if (item.Regularity == regularity && item.Regular == regular)
            {
                return true;
            }
            foreach (SoftKeyFunctionMenuNode child in branch.ReadOnlyChildren)
            {
                if (child.UpdateInputSelectDisplayName(regularity, regular, displayName))
                {
                    // The parent, which is the per-path menu, takes the new name; deeper ancestors
                    // are not renamed because the recursive call returns false for them.
                    branch.Item.DisplayName = displayName;
                }
            }
            return false;
        }
    }
}

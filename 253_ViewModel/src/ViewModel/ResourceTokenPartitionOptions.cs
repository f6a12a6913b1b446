using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Contains and manages the menu system for turning status messages on and off.
    /// </summary>
    internal sealed class ResourceTokenPartitionOptions : FileAttributePartitionOptions
    {
        private MenuListNode statusFunctionsBranch;

        private readonly object statusFunctionsLock = new object();

        /// <summary>
        /// Provides your status functions branch.
        /// </summary>
        public MenuListNode StatusFunctionsBranch
        {
            get
            {
                // The lock keeps two threads reading at once from both finding the branch null and
                // each building a separate menu.
                lock (statusFunctionsLock)
                {
                    // The branch is built on first read and then reused, so later reads return the
                    // same node and its single child is never added twice.
                    if (statusFunctionsBranch == null)
                    {
                        CreateStatusFunctionsMenu();
                    }
                    return statusFunctionsBranch;
                }
            }
        }

        /// <summary>
        /// Creates the status functions menu.
        /// </summary>
        private void CreateStatusFunctionsMenu()
        {
            if (statusFunctionsBranch == null)
            {
                // The branch is assigned before children are added, so the null check here and in
                // the getter only guards creation, not completeness.
                statusFunctionsBranch = DisposeAssembly("Status Messages");

                // Create a SoftKeyFunctionMenuItem...These cannot be used directly in the menu system.  Instead, they
                // must be added as children of a FunctionMenuListNode.
                SoftKeyFunctionMenuItem errStatusMenuItem = new SoftKeyFunctionMenuItem("Error Status",
                    "StatusBarListenerOutput", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here, false, null, null,
                    "Error Status Bar Message");

                // Create a FunctionMenuListNode using the SoftKeyFunctionMenuItem.
                FunctionMenuListNode errStatusMenuNode = new FunctionMenuListNode(errStatusMenuItem);
                // The soft key item only reaches the menu through this wrapping node.
                statusFunctionsBranch.AddChild(errStatusMenuNode);
            }
        }
    }
}

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Publishes the status message menu items.
    /// </summary>
    internal sealed class PartitionTokenBookmarkConverter : ContextFactoryBookmarkConverter
    {
        private readonly object syncLock = new object();
        private MenuListNode statusFunctionsBranch;

        /// <summary>
        /// Construct a new status messages menu model.  Primary use is to publish status message items.
        /// </summary>
        public PartitionTokenBookmarkConverter()
        {
        }

        /// <summary>
        /// Gets the menu list node all the status items are connected to.  The branch is created on first access.
        /// </summary>
        /// <value>The status functions branch.</value>
        public MenuListNode StatusFunctionsBranch
        {
            get
            {
                // The lock makes concurrent first reads build the branch only once, so every
                // caller gets the same node.
                lock (this.syncLock)
                {
                    if (this.statusFunctionsBranch == null)
                        this.PublishStatusFunctions();

                    return this.statusFunctionsBranch;
                }
            }
        }

        #region Publish

        /// <summary>
        /// Publish the tree configuration items.
        /// </summary>
        private void PublishStatusFunctions()
        {
            // This repeats the getter's null check, so a second call never publishes the branch or
            // adds the item twice.
            if (this.statusFunctionsBranch == null)
            {
                statusFunctionsBranch = PublishAssembly("Status Messages");

                var item = new SoftKeyFunctionMenuItem(
                    "Error Status",
                    AssignerQueueIds.StatusBarListenerOutput,
                    AssignerRegularity.Discrete,
                    0,
                    0,
                    AssignerFunctionLocation.Upr,
                    false,
                    helpPopup : "Error Status Bar Message"
                );
                // The item is added to the branch only after the field is set. Because of the
                // lock, other readers still never see the branch without its item.
                statusFunctionsBranch.AddChild(new FunctionMenuListNode(item));
            }
        }

        #endregion Publish
    }
}

namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Enables workspace to follow the screen in the controller GUI.
    /// </summary>
    public class PageRegistryTree : TemplateStackRegistryTree
    {
        /// <summary>
        /// Screen follow starts off.
        /// </summary>
        private static readonly BoolValueEventArgs addressHandle = BoolValueEventArgs.False;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The header path.</param>
        /// <param name="cancelInitialized">The header function group.</param>
        /// <param name="parentVersion">The header function logical part of the location.</param>
        /// <param name="childUrl">The header function physical part of the location.</param>
        public PageRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl)
                    : base(PageRegistryTree.addressHandle)
        {
            // The key is labelled "ScrF", "ScrFlw" or "Screen Follow" depending on space.
            this.PrintFunction(
                new ControlTypeRegistryTree(urlList, cancelInitialized, parentVersion, childUrl, new string[] { "ScrF", "ScrFlw", "Screen Follow" }, this),
                new ClientStreamRegistryTree(this, GenericStorageProjectItemType.ExperimentalXboardObsolete),
                new ToolboxOptionsRegistryTree(this));
        }

        /// <summary>
        /// Update the hardware based on the current workspace/screen follow state.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}

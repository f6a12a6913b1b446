namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Assigner function for a transmitter section that appears in a window.
    /// </summary>
    public class MemoryResolverRegistryTree : ToolboxTableRegistryTree
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryResolverRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The header path.</param>
        /// <param name="cancelInitialized">The header function group.</param>
        /// <param name="parentVersion">The header function logical part of the location.</param>
        /// <param name="childUrl">The header function physical part of the location.</param>
        /// <param name="userDataID">The user data ID.</param>
        /// <param name="categoryID">The category ID.</param>
        public MemoryResolverRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, RealValueEventArgs userDataID, string categoryID = null)
            : base(userDataID, 0d, 100d)
        {
            // Same layout as the vectorscope function but labelled "DBrt"; note the group and
            // logical location arguments come in a different order from that class.
            this.PrintFunction(
                new ComponentEditorRegistryTree(urlList, cancelInitialized, parentVersion, childUrl, DisplayAs.Vectorscope, new[] { "DBrt" }, this, Logarithmic: false),
                new ClientStreamRegistryTree(this, GenericStorageProjectItemType.ExperimentalXboardObsolete),
                new ToolboxOptionsRegistryTree(this)
                );

            // A legend is added only when a category is given; null and empty are both skipped.
            if (!string.IsNullOrEmpty(categoryID))
            {
                this.GenericAssignerFunction.AddLegend(categoryID);
            }
        }

        /// <inheritdoc/>
        protected override void UpdateHardware()
        {
        }
    }
}

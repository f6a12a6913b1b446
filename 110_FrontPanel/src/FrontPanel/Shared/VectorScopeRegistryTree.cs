namespace FrontPanel.Shared
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Assigner function for a vectorscope section that appears in a window.
    /// </summary>
    public class VectorScopeRegistryTree : ToolboxTableRegistryTree
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VectorScopeRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The header path.</param>
        /// <param name="cancelInitialized">The header function group.</param>
        /// <param name="parentVersion">The header function logical part of the location.</param>
        /// <param name="childUrl">The header function physical part of the location.</param>
        /// <param name="userDataID">The user data ID.</param>
        /// <param name="categoryID">The category ID.</param>
        public VectorScopeRegistryTree(string urlList, int cancelInitialized, AssignerRegularity parentVersion, int childUrl, RealValueEventArgs userDataID, string categoryID = null)
            : base(userDataID, 0d, 100d)
        {
            // The three parts make up the function: the header control shown as a vectorscope with
            // the short name "Cont" on a linear scale, then the storage and options parts; all are
            // given this instance as owner.
            this.PrintFunction(
                new ComponentEditorRegistryTree(urlList, parentVersion, cancelInitialized, childUrl, DisplayAs.Vectorscope, new[] { "Cont" }, this, Logarithmic: false),
                new TextFileStackRegistryTree(this),
                new ToolboxOptionsRegistryTree(this)
                );

            // A null or empty category adds no legend.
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

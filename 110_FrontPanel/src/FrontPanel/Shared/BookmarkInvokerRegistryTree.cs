namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;

    /// <summary>
    /// Specify System Type name assigner function.
    /// </summary>
    public class BookmarkInvokerRegistryTree : ReferenceContextRegistryTree<PhysicalModel>, IPhysicalModelStore
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkInvokerRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The header path.</param>
        /// <param name="cancelInitialized">The header function group.</param>
        /// <param name="parentVersion">The header function logical part of the location.</param>
        /// <param name="childUrl">The header function physical part of the location.</param>
        /// <param name="userDataID">The user data ID.</param>
        public BookmarkInvokerRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, EnumValueEventArgs<PhysicalModel> userDataID)
            : base(userDataID, null)
        {
            // Kept so it can be told to allocate its reference once all parts are added.
            TextFileStackRegistryTree d;
            this.PrintFunction(
                new ResourceTreeRegistryTree<PhysicalModel>(urlList, cancelInitialized, parentVersion, childUrl, new string[] { "PMdl", "PhysModel" }, this, DisplayAs.EnumNameTableDisplayLastOption),
                d = new TextFileStackRegistryTree(this),
                new ToolboxOptionsRegistryTree(this));

            // Must run after the function is built, as the part needs its owner fully set up.
            d.AllocateReference();
        }

        /// <summary>
        /// Gets or sets the current physical model.
        /// </summary>
        public PhysicalModel CurPhysicalModel
        {
            get
            {
                // Reads the current value held by the base function.
                return base.DisconnectReference.EnumValue;
            }

            set
            {
                // Setting pushes the new model as a value.
                base.ProcessForm(new EnumValueEventArgs<PhysicalModel>(value), false);
            }
        }

        /// <inheritdoc/>
        protected override void UpdateHardware()
        {
        }
    }
}

namespace LiveStageBox
{
    using System.Linq;
    using PRIRORA.BulkIO;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.IODevice.StageBox;
    using PRIRORA.RouterCard;
    using IOCard;
    using PRIRORA.IODevice;

    /// <summary>
    /// Generic 32 channel stage box driver.
    /// </summary>
    [DeviceClassification("Live I/O D 32.32", true)]
    internal sealed class BookmarkEventArgs : AssistantCollection
    {
        /// <summary>
        /// Universal card identifier for a 32+32 Channel Live I/O Stage Box.
        /// </summary>
        public static readonly Configuration currentUri
            = new Configuration(
                // Two RENSAVIA cards
                new[] { ImageToken.nameLength, ImageToken.nameLength });

        /// <summary>
        /// Used to access peripheral device I/O.
        /// </summary>
        private GroupProvider bulkDeviceIO;

        /// <summary>
        /// Initialises a new instance of the <see cref="BookmarkEventArgs"/> class. 
        /// </summary>
        /// <param name="chain">View of whole chain.</param>
        /// <param name="index">ZBI.</param>
        internal BookmarkEventArgs(PaneTable chain, ushort index)
            : base(chain, index, currentUri)
        {
            // Called from the constructor after the base has created the interpreter and hooked
            // its events.
            base.DisposeOptions();
        }

        /// <summary>
        /// Gets a save file struct that represents the driver's current state.
        /// </summary>
        public override DeviceSettings Settings
        {
            get
            {
                // Create a new state structure.
                var settings = new D3232Settings();

                // Copy common members to the save file struct.
                this.OpenDatabase(settings);

                // Populate channel values in structure based on internal protocol object state.
                settings.RensaviaInputs = IOCard.SelectionContext.FreeNode(RegisterSymbol).ToArray();

                // Populate channel values in structure based on internal protocol object state.
                settings.RensaviaOutputs = IOCard.SelectionContext.FormatIcon(RegisterSymbol).ToArray();

                return settings;
            }
        }

        /// <summary>
        /// This stays null until BuildAndRegisterIO has run.
        /// </summary>
        protected override GroupProvider BulkDeviceIO
        {
            get { return this.bulkDeviceIO; }
        }

        /// <summary>
        /// Register I/O with an I/O Net <see cref="Host"/>.
        /// </summary>
        /// <param name="netHost">The <see cref="Host"/>
        /// in which to create the device I/O.</param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Call the base class implementation.
            base.BuildAndRegisterIO(netHost);

            // Create the intermediate sub host.
            var subHost = this.SplitToolbar(netHost);

            // Create the device I/O.
            this.bulkDeviceIO = new GroupProvider(
                subHost,
                16, 
                16,
                Signals.Rensavia,
                2);
            // The group is added to the device collection before its enumerators are handed to the
            // interpreter for RENSAVIA binding.
            this.SearchDirectory(this.bulkDeviceIO);

            // Build the RENSAVIA I/O of the interpreter.
            this.RegisterSymbol.BuildRensaviaIO(
                this.bulkDeviceIO.IncreasePane.GetEnumerator(), 
                this.bulkDeviceIO.DisconnectBookmark.GetEnumerator());
        }
    }
}

namespace LiveStageBox
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using PRIRORA.BulkIO;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RouterCard;
    using PRIRORA.RouterCard.Midi;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.SettingsViewer;
    using PRIRORA.TalbeVik.IO;
    using IOCard;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using Utils;

    /// <summary>
    /// Base class for all live stage box driver variants.
    /// </summary>
    internal abstract class AssistantCollection :
        BulkIODeviceDriver,
        BuilderDesigner,
        NodeList,
        EmulatorToken,
        IHostsRouterCard,
        TextFileResolver
    {
        #region Protected fields

        /// <summary>
        /// Used to trace any information coming from a stage box.
        /// </summary>
        internal static readonly SeverityTraceSource reasonLength =
            new SeverityTraceSource("StageBox", true);

        #endregion

        #region Private fields

        private readonly Card041 card;
        private bool hidden = false;
        private PluginSerializer readerWriter;
        private ushort indexInChain;
        private static readonly
            Dictionary<BookmarkScope, string> bulkIONames
            = new Dictionary<BookmarkScope, string>
                  {
                      { BookmarkScope.childHandler, "Audio" },
                      { BookmarkScope.sessionPosition, "GPIO" },
                      { BookmarkScope.idInstance, "MIDI" }
                  };

        #endregion

        /// <summary>
        /// The construction order matters: ReaderWriter must exist before Card041 is created,
        /// because the interpreter receives this instance.
        /// </summary>
        protected AssistantCollection(
            PaneTable chain, ushort index, Configuration configuration)
            : base(chain)
        {
            // Set the <see cref="IndexInChain"/> to what was given in construction.
            this.IndexInChain = index;

            // Initialise the <see cref="ReaderWriter"/>
            this.ReaderWriter = new PluginSerializer(this);

            // Create the interpreter for this stage box.
            this.card = new Card041(this, configuration, 0);

            // Connect handlers for events from the interpreter.
            this.card.SignalFlowsChanged += this.HandleSignalFlowsChanged;
            ((IconList)this.card).previousData += this.HandleValuesChanged;
            // The three handlers are attached after the interpreter is fully built and before the
            // first copy of its signal flows.
            this.card.FirmwareVersionsChanged += this.HandleFirmwareVersionsChanged;

            // Copy in the devices collection to be packaged
            this.DeployDockingPane = this.card.SignalFlows;
        }

        /// <summary>
        /// Specifies the bulk IO name suffices.
        /// </summary>
        public enum BookmarkScope
        {
            /// <summary>
            /// The audio devices.
            /// </summary>
            childHandler = 1,

            /// <summary>
            /// The GPIO devices.
            /// </summary>
            sessionPosition = 2,

            /// <summary>
            /// The MIDI devices.
            /// </summary>
            idInstance = 3
        }

        /// <summary>
        /// Gets the first <see cref="IODevice"/> ID number that this <see cref="BulkIODeviceDriver"/> has. 
        /// </summary>
        /// <value>The index in the chain.</value>
        public override ushort AllocatePath
        {
            get { return this.IndexInChain; }
        }

        /// <summary>
        /// Gets this <see cref="AssistantCollection"/>
        /// interpreter for the <see cref="CommunicationsProtocol"/>.
        /// </summary>
        public Card041 RegisterSymbol
        {
            get { return this.card; }
        }

        /// <summary>
        /// Gets <see cref="Card041"/> for the <see cref="IHostsRouterCard"/> interface.
        /// </summary>
        public Card041 RouterCard
        {
            get { return this.RegisterSymbol; }
        }

        /// <summary>
        /// Gets or sets the instance of <see cref="PluginSerializer"/> 
        /// provided by this <see cref="AssistantCollection"/>.
        /// </summary>
        /// <value>A <see cref="PluginSerializer"/> for the applet to access memory directly.</value>
        public PluginSerializer ReaderWriter
        {
            get
            {
                return this.readerWriter;
            }

            private set
            {
                this.readerWriter = value;
            }
        }

        /// <summary>
        /// Gets the minimum number of bytes that need to be available to read to allow the applet to provide emulation.
        /// </summary>
        /// <value>1024 bytes.</value>
        public uint OrderMemory
        {
            // 0x0400 is 1024 bytes, measured from ChangeForm; both CleanDirectory and
            // RegisterConfig use this bound, so changing it moves the accepted window for both.
            get { return 0x0400; }
        }

        /// <summary>
        /// Gets the address byte offset of 0x0000 (bank 0, address 0) in the <see cref="NodeList"/> 
        /// given to this <see cref="AssistantCollection"/>.
        /// </summary>
        public uint ChangeForm
        {
            // Every bounds check and the read in UnregisterAction are relative to this offset, so
            // a non-zero value shifts them all together.
            get { return 0; }
        }

        /// <summary>
        /// Gets the media <see cref="Encoding"/> for the <see cref="NodeList"/>.
        /// </summary>
        public Encoding EditQueue
        {
            get { return Encoding.Unicode; }
        }

        /// <summary>
        /// Gets internal <see cref="NodeList"/> of records for audio router cards.
        /// </summary>
        public Window UncheckDrive
        {
            get
            {
                var host = this.FreeView;
                return host == null
                           ? null
                           : host.FindDockingPane.RebuildStore<ConnectorPair>().MemoryController;
            }
        }

        /// <summary>
        /// Gets an <see cref="IODevice"/> that can instantly deliver the media used by the data store of this <see cref="AssistantCollection"/>.
        /// </summary>
        TextFileResolver NodeList.SaveDrive
        {
            get { return this; }
        }

        /// <summary>
        /// Gets the operating level setting for this card.
        /// </summary>
        public IRealValueSetting OperatingLevelSetting
        {
            get
            {
                var plugin = this.PublishPlugin;
                return plugin == null
                    ? null
                    : plugin.Services.RebuildStore<IRealValueSetting>();
            }
        }

        /// <summary>
        /// Gets a <see cref="Trace"/> that is attached to the <see cref="IODevice"/>.
        /// </summary>
        public sealed override SeverityTraceSource Trace
        {
            get { return reasonLength; }
        }

        /// <summary>
        /// Gets the <see cref="CommunicationsProtocol"/> used by this <see cref="IODevice"/>.
        /// </summary>
        public override CommunicationsProtocol CommunicationsProtocol
        {
            get { return MadiCommunicationsProtocol.Instance; }
        }

        /// <summary>
        /// Gets the name of the <see cref="BulkIODeviceDriver"/>.
        /// </summary>
        protected override string BulkIOName
        {
            // The audio name is the BulkIOName, which also names sub host 1 in SplitToolbar.
            get { return bulkIONames[AssistantCollection.BookmarkScope.childHandler]; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether hide.
        /// </summary>
        bool TextFileResolver.HideDeployment
        {
            get
            {
                return this.hidden;
            }

            set
            {
                // Setting the same value does nothing, so names are not recalculated needlessly.
                if (this.hidden == value)
                {
                    return;
                }

                this.hidden = value;

                // A custom name is kept as is; only generated names depend on the hidden state.
                if (!this.HasCustomName)
                {
                    // Recalculate names.
                    this.EnableFunction = this.SelectOutline;
                }
            }
        }

        /// <summary>
        /// Gets the zero-based index number of this <see cref="AssistantCollection"/>
        /// in the chain given to its constructor.
        /// </summary>
        public ushort IndexInChain
        {
            get
            {
                return this.indexInChain;
            }

            private set
            {
                this.indexInChain = value;
            }
        }

        /// <summary>
        /// Tidies up the device driver and any other devices it uses.
        /// </summary>
        /// <param name="disposing">Dispose if <c>true</c>, else finalise.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The interpreter is only disposed on explicit disposal; on finalisation it is
                // left to its own finaliser.
                if (disposing)
                {
                    ((PluginOptions)this.card).Dispose();
                }
            }
            finally
            {
                // The base is disposed even if disposing the interpreter throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Returns a value indicating whether some memory is of interest
        /// to the <see cref="IODevice"/>.
        /// </summary>
        /// <param name="address">A byte address in memory.</param>
        /// <returns><c>true</c> if the given address
        /// falls within the range this <see cref="IODevice"/> requested;
        /// otherwise, <c>false</c>.</returns>
        bool BuilderDesigner.CleanDirectory(uint address)
        {
            // Half-open range: with ChangeForm 0 and OrderMemory 0x0400, addresses 0 to 1023 match
            // and 1024 does not.
            return (address >= this.ChangeForm) && (address < (this.ChangeForm + this.OrderMemory));
        }

        /// <summary>
        /// Handles the <see cref="AssistantCollection"/>'s
        /// I/O Net <see cref="Host"/> being replaced by another Host device.
        /// </summary>
        protected override void HandleEnvironmentChanged()
        {
            // Call the base class implementation.
            base.HandleEnvironmentChanged();

            // Trace method entry.
            this.Trace.TraceEvent(
                TraceEventType.Start,
                0,
                "HandleEnvironmentChanged \"{0}\"",
                this);

            try
            {
                this.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "HandleEnvironmentChanged \"{0}\" updating I/O Net Host",
                    this);

                // Update the interpreter's I/O Net host address.
                var host = this.HideControl;
                var nameInMemory = this.RegisterSymbol.NameInMemory;
                // With no name record in memory the new host is not applied to it at all.
                if (nameInMemory != null)
                {
                    nameInMemory.EditView = host;
                    // The default-name fallback is only installed when there is a host; clearing
                    // the host leaves any earlier fallback in place.
                    if (host != null)
                    {
                        nameInMemory.Fallback = new IconContext.ToolboxService(this.GetDefaultName);
                    }
                }
            }
            finally
            {
                // Trace method exit.
                this.Trace.TraceEvent(
                    TraceEventType.Stop,
                    0,
                    "HandleEnvironmentChanged \"{0}\"",
                    this);
            }
        }

        /// <summary>
        /// Creates and sets the bulk I/O sub host.
        /// </summary>
        /// <param name="netHost">The <see cref="Host"/> of this <see cref="AssistantCollection"/>.</param>
        /// <returns>The <see cref="SubHost"/>, also available from the bulk I/O sub host after this method returns successfully.</returns>
        protected SubHost SplitToolbar(Host netHost)
        {
            // Sub host number 1 is the audio block; GPIO uses 2 and MIDI 3, matching the
            // BookmarkScope values.
            return this.BulkIOSubHost = new SubHost(netHost, 1, this.BulkIOName);
        }

        /// <summary>
        /// Register I/O with an I/O Net <see cref="Host"/>.
        /// </summary>
        /// <param name="netHost">The <see cref="Host"/>
        /// in which to create the device I/O.</param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Audio is registered by the base first, then GPIO, then MIDI, so the sub hosts are
            // created in the order 1, 2, 3.
            base.BuildAndRegisterIO(netHost);

            this.BuildAndRegisterGpioIO(netHost);

            this.BuildAndRegisterMidiIO(netHost);
        }

        private void BuildAndRegisterGpioIO(Host netHost)
        {
            // Create the intermediate sub host.
            var subHost = new SubHost(netHost, 2, bulkIONames[BookmarkScope.sessionPosition]);

            // Create the GPIO I/O.
            var gpioDriver = this.card.BuildGpiIO(subHost, this.PublishPlugin);

            // Add the GPIO devices to the collection.
            this.SearchDirectory(gpioDriver.DeviceIOCollection);

            // Register child devices.
            gpioDriver.RegisterRoutableIO(this.PublishPlugin);
        }

        private void BuildAndRegisterMidiIO(Host netHost)
        {
            var subHost = new SubHost(netHost, 3, bulkIONames[BookmarkScope.idInstance]);
            // Unlike the GPIO path this dereferences PublishPlugin and FreeView without a null
            // check, so both must be set when I/O is built.
            var midiController = this.PublishPlugin.Services.RebuildStore<IHasMidiControllers>().GetMidiController(this.FreeView.Id);

            // AllocatePath is IndexInChain, so the MIDI I/O is keyed to this box's position in the
            // chain.
            var midiDriver = this.card.BuildMidiIO(subHost, this.PublishPlugin, midiController, this.AllocatePath);

            // Add the MIDI devices to the collection.
            this.SearchDirectory(midiDriver.DeviceIOCollection);

            // Register child devices.
            midiDriver.RegisterRoutableIO(this.PublishPlugin);
        }

        /// <summary>
        /// Allow the <see cref="AssistantCollection"/> to inspect some memory.
        /// </summary>
        /// <param name="memoryWindow">A window into memory for
        /// the <see cref="AssistantCollection"/> to inspect.</param>
        /// <returns><c>true</c> if the memory could be inspected; <c>false</c> otherwise.</returns>
        /// <remarks>This method is for use by the card service.</remarks>
        /// <exception cref="ArgumentException">Data source is not within range of this stage box.</exception>
        public bool RegisterConfig(DriveContext memoryWindow)
        {
            // Calculate the supposed offset between the address window
            // and the expected address of the card in the rack.
            uint offset = memoryWindow.RebuildStore - this.ChangeForm;
            // The subtraction is unsigned, so a window below ChangeForm wraps to a huge offset and
            // fails this one test just as a window past the end does. With ChangeForm 0 and
            // OrderMemory 1024, offsets 0 to 1023 are accepted.
            if (offset >= this.OrderMemory)
            {
                // Memory window is not within range.
                throw new ArgumentException(
                    "Memory window is not within range of this stage box", 
                    "memoryWindow");
            }

            // Assume the IsOnline state hasn't changed.
            bool wasOnline = ((IconList)this.RegisterSymbol).ChangeComponent;

            // Convert the raw data to the protocol objects.
            if (!this.RegisterSymbol.HandleMemoryChanged(memoryWindow, offset))
                return false;

            // Check if the actual card state changed.
            if (!wasOnline && ((IconList)this.RegisterSymbol).ChangeComponent)
            {
                // Notify that something changed.
                this.ChangeServer = true;
            }

            return true;
        }

        /// <summary>
        /// Send a command to the hardware to update a bit.
        /// </summary>
        /// <param name="bitIndex">Bit index.</param>
        /// <param name="value">The value to set the bit to.</param>
        /// <returns><c>true</c> if successful; otherwise, <c>false</c>.</returns>
        public override bool AllocateStub(int bitIndex, object value)
        {
            // When CleanReference returns true the method returns at once, without sending a
            // command or calling the base class.
            if (SelectionContext.CleanReference(this.RegisterSymbol, bitIndex, value))
            {
                return true;
            }

            // Send a command to set the value to the device.
            SelectionContext.CleanTeltanex(this.RegisterSymbol, bitIndex, value);

            // Call the base class implementation.
            if (!base.AllocateStub(bitIndex, value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read the <see cref="VersionData"/> for this <see cref="IODevice"/>.
        /// </summary>
        /// <param name="versionData">Populated with the description and version.</param>
        /// <returns><c>true</c> if versions are fully determined for the device; otherwise, <c>false</c>.</returns>
        public override bool AddSolution(out VersionData[] versionData)
        {
            // Get the host object.
            var host = this.FreeView;
            // Both early returns leave versionData null and report the versions as undetermined.
            if (host == null)
            {
                // No connected host.
                versionData = default(VersionData[]);
                return false;
            }

            // Get the LiveGW object.
            var liveGw = this.PublishPlugin;
            if (liveGw == null)
            {
                // There must be no live interface on this host, e.g. it is a bodge box.
                versionData = default(VersionData[]);
                return false;
            }

            var versionDataBuilder = liveGw.Services.RebuildStore<IBuildsFirmwareVersionData>();
            int hostId = host.Id;
            // The host id is shown one-based: host id 0 gives "(MADI 1) " followed by the device
            // name.
            var boardName = "(MADI " + (hostId + 1) + ") " + this.IncreaseCommand.Name;
            // Capacity 3 fits the box's own entry plus two hosted cards; more cards only grow the
            // list.
            var versions =
                new List<VersionData>(3) 
                    {
                        versionDataBuilder.Get041VersionData(
                            new VersionedComponentInfo(
                                boardName,
                                this.RegisterSymbol.FirmwareVersion,
                                hostId,
                                this.AllocatePath,
                                false))
                    };

            // The box's own firmware entry always comes first, followed by one entry per hosted
            // card that is present.
            versions.AddRange(this.GetHostedCardVersionData(versionDataBuilder, boardName));
            versionData = versions.ToArray();

            this.Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Read firmware versions {0}",
                new object[] 
                {
                    PaneTokenPaneSite.DetachMenu(versionData.Select(FormatVersion), false) 
                });

            return true;
        }

        /// <summary>
        /// Gets an enumerator of the device's component version data.
        /// </summary>
        /// <param name="versionDataBuilder">Card 041 version data provider.</param>
        /// <param name="boardName">Board name.</param>
        /// <returns>A resumable version data collection object.</returns>
        private IEnumerable<VersionData> GetHostedCardVersionData(IBuildsFirmwareVersionData versionDataBuilder, string boardName)
        {
            var host = this.FreeView;
            if (host == null)
            {
                yield break;
            }

            int hostId = host.Id;
            DeploymentLoader[] hostedCards = this.RegisterSymbol.HostedIOCards;
            // The loop index, not a count of non-null cards, is passed to the builders, so empty
            // slots keep their slot numbers.
            for (int index = 0; index < hostedCards.Length; index++)
            {
                DeploymentLoader hostedCard = hostedCards[index];
                if (hostedCard == null)
                {
                    continue;
                }

                var componentInfo = new VersionedComponentInfo(boardName, hostedCard.FirmwareVersion, hostId, this.AllocatePath, false);
                PaneConverter variant = hostedCard.IOCardConfiguration.Exit;
                switch (variant)
                {
                    case PaneConverter.idInstance:
                        yield return versionDataBuilder.Get023VersionData(componentInfo, index);
                        break;

                    case PaneConverter.nameHandle:
                        yield return versionDataBuilder.Get053VersionData(componentInfo, index);
                        break;

                    // Any hosted card variant other than the two handled throws while versions are
                    // being enumerated, which also aborts AddSolution.
                    default:
                        throw new NotSupportedException("I/O card variant " + variant);
                }
            }
        }

        /// <summary>
        /// Hardware interactions are unavailable? Clear my flags.
        /// </summary>
        protected sealed override void UnregisterAction()
        {
            // This device physically can be IsOnline if its parent host device is connected.
            if (!this.ChangeToolbar)
            {
                this.QuoteAction = false;

                this.Trace.TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "{0} RefreshIsOnline: offline because host is offline", 
                    this);
            }
            else if (!((IconList)this.RegisterSymbol).ChangeComponent)
            {
                this.QuoteAction = false;

                this.Trace.TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "{0} RefreshIsOnline: offline because router card is offline", 
                    this);
            }
            else
            {
                var memory = this.ReaderWriter.FindDockingPane(this.ChangeForm, this.OrderMemory);
                if (!this.RegisterSymbol.ConfirmIsInMemory(memory))
                {
                    this.QuoteAction = false;

                    this.Trace.TraceEvent(
                        TraceEventType.Information, 
                        0, 
                        "{0} RefreshIsOnline: offline because detected router card configuration is invalid", 
                        this);
                }
                else
                {
                    this.QuoteAction = true;

                    this.Trace.TraceEvent(
                        TraceEventType.Information, 
                        0, 
                        "{0} RefreshIsOnline: device is online", 
                        this);
                }
            }
        }

        /// <summary>
        /// Handles the RouterCard's SignalFlowsChanged event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        private void HandleSignalFlowsChanged(object sender, EventArgs e)
        {
            // Copy in the devices collection to be packaged
            this.DeployDockingPane = this.card.SignalFlows;
        }

        /// <summary>
        /// Called when the interpreter notifies that some values changed.
        /// </summary>
        /// <param name="sender">The <see cref="Card041"/> object.</param>
        /// <param name="e">An empty argument.</param>
        private void HandleValuesChanged(object sender, EventArgs e)
        {
            // The device state may have changed.
            this.UnregisterAction();
        }

        /// <summary>
        /// Called when the interpreter notifies that the card's firmware versions changed.
        /// </summary>
        /// <param name="sender">The <see cref="Card041"/> object.</param>
        /// <param name="e">An empty argument.</param>
        private void HandleFirmwareVersionsChanged(object sender, EventArgs e)
        {
            this.RegisterBitmap();
        }

        private string GetDefaultName()
        {
            return this.SelectOutline;
        }

        /// <summary>
        /// Select function for firmware versions.
        /// </summary>
        /// <param name="version">Raw data.</param>
        /// <returns>Name and version string.</returns>
        private static string FormatVersion(VersionData version)
        {
            return string.Format("{0}: {1}", version.Name, version.CurrentVersion);
        }
    }
}

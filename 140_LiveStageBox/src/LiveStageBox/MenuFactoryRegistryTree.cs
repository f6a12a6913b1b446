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
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    /// <summary>
    /// Abstract device driver base for all LiveStageBox devices
    /// </summary>
    abstract class MenuFactoryRegistryTree : BulkIODeviceDriver,
                                           IHostsRouterCard, IODevice.Memory.ViewTypeRegistryTree,
                                           IODevice.Memory.PartitionSerializerRegistryTree, IODevice.Memory.ActivityTokenRegistryTree,
                                           IODevice.AddinStreamRegistryTree
    {
        /// <summary>
        /// Enumeration of IDs for sub hosted I/O
        /// </summary>
        public enum ToolboxServiceRegistryTree : int
        {
            /// <summary>
            /// Values double as sub host IDs when building SubHost instances and as keys into
            /// SubHostNames, so each one must stay unique and keep an entry in that map.
            /// </summary>
            urlList = 1, // Audio
            cancelInitialized = 2, // GPIO
            parentVersion = 3, // MIDI
        }

        /// <summary>
        /// Single point of control for the stage box's router card and associated I/O on the card
        /// </summary>
        /// <remarks>
        /// Provides implementations of all members of the sub systems needed to integrate the Card041
        /// firmware driver with common device driver functionality
        /// </remarks>
        private readonly Card041 routerCard;
        
        /// <summary>
        /// Backing field for the explicit SplitQueue property, whose setter also refreshes the
        /// cached name.
        /// </summary>
        private bool splitQueue;

        /// <summary>
        /// Associative memory that carries references to all memory windows
        /// </summary>
        private IODevice.Memory.VectorRegistryTree readerWriter;
        
        private UInt16 indexInChain;

        /// <summary>
        /// Creates a new instance of MenuFactoryRegistryTree
        /// </summary>
        /// <param name="madi"></param>
        /// <param name="index"></param>
        /// <param name="configuration"></param>
        protected MenuFactoryRegistryTree(IODevice.ActionCollectionRegistryTree madi, UInt16 index,
                                     Configuration configuration)
            : base(madi)
        {
            // IndexInChain is set before the router card is created because the Card041
            // constructor receives this driver and may read its index.
            IndexInChain = index;
            ReaderWriter = new IODevice.Memory.VectorRegistryTree(this);
            routerCard = new Card041(this, configuration, 0);
            // Handlers are attached in the constructor and are only detached when the router card
            // is disposed in Dispose, so the card and this driver live and die together.
            EditAssistantAndTestStream.SignalFlowsChanged +=
                HandleSignalFlowsChanged;
            ((IODevice.EmulatorServiceRegistryTree)EditAssistantAndTestStream).previousPathAndcancelInitialized +=
                HandleOnlineStateChanged;
            EditAssistantAndTestStream.FirmwareVersionsChanged +=
                HandleFirmwareVersionsChanged;
            // Seeds the stream list right away, because HandleSignalFlowsChanged only fires on
            // later changes.
            InsertStreamAndTestStream = EditAssistantAndTestStream.SignalFlows;
        }
        #region AudioCard members

        /// <summary>
        /// Gets the hardware sensor index on the host
        /// </summary>
        public override UInt16 IndexOnHost
        {
            get { return IndexInChain; }
        }
        #endregion

        #region AddinStreamRegistryTree members

        /// <summary>
        /// Gets the next hardware sensor index in the chain of audio card (I/O cards and Router cards)
        /// </summary>
        public ushort IndexInChain
        {
            get { return indexInChain; }
            private set { indexInChain = value; }
        }
        #endregion
        #region DriverBase members

        /// <summary>
        /// Gets the tracing channel for any device driver;
        /// </summary>
        public sealed override SeverityTraceSource Trace
        {
            get { return userDataMapAndcancelInitialized; }
        }

        /// <summary>
        /// Disposes the stage box driver
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the router card is disposed here, and only on explicit disposal. The base
                // Dispose runs in finally, so it still happens if the card throws.
                if (disposing) ((IODevice.DriveOptionsRegistryTree)EditAssistantAndTestStream).Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region IViewTypeRegistryTree (Memory window) members

        /// <summary>
        /// Gets the window size the stage box data
        /// </summary>
        public uint HideBookmark
        {
            // The stage box data occupies 1024 words starting at IncreaseDockingPane. With base 0,
            // addresses 0 through 1023 are in range.
            get { return 1024; }
        }

        /// <summary>
        /// Gets the memory base offset for the stage box data
        /// </summary>
        public uint IncreaseDockingPane
        {
            get { return 0; }
        }

        /// <summary>
        /// Indicates if the supplied address is from the stage box's window range
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        bool IODevice.Memory.ViewTypeRegistryTree.EnableEmulator(uint address)
        {
            // The upper bound is exclusive. Address 1024 already belongs to whatever follows the
            // window.
            return (address >= IncreaseDockingPane
                    && address < (IncreaseDockingPane + HideBookmark));
        }

        /// <summary>
        /// Passes a changed memory window on to the router card
        /// </summary>
        /// <param name="memoryWindow"></param>
        /// <returns></returns>
        public bool CloneCommand(IODevice.Memory.PageDictionaryRegistryTree memoryWindow)
        {
            // The subtraction is unsigned, so an address below the base wraps to a huge value.
            // That value fails the range check below instead of giving a negative offset.
            uint offset = memoryWindow.InsertPane - IncreaseDockingPane;
            if (offset >= HideBookmark)
            {
                throw new ArgumentException("Memory window is not within range of this stage box", "memoryWindow");
            }

            // The online state is sampled before the update so that an offline to online
            // transition caused by this write can be detected.
            bool wasOnline = ((IODevice.EmulatorServiceRegistryTree)EditAssistantAndTestStream).HideGroup;
            if (!EditAssistantAndTestStream.HandleMemoryChanged(memoryWindow, offset)) return false;

            // A memory change that brings the card online sets LoadMemoryAndTestStream. A window
            // that was already online, or that stays offline, leaves it untouched.
            if (!wasOnline && ((IODevice.EmulatorServiceRegistryTree)EditAssistantAndTestStream).HideGroup)
                LoadMemoryAndTestStream = true;
            return true;
        }
        #endregion

        #region IODriver (AspectPublisher device) members

        /// <summary>
        /// Gets the encoding used with this device
        /// </summary>
        public Encoding UncheckImage
        {
            get { return Encoding.Unicode; }
        }

        /// <summary>
        /// Gets a reference to the I/O Net communications protocol for MADI
        /// </summary>
        public override CommunicationsProtocol CommunicationsProtocol
        {
            get { return PRIRORA.Madi.MadiCommunicationsProtocol.Instance; }
        }

        /// <summary>
        /// Gets the name of the MADI I/O
        /// </summary>
        protected override string BulkIOName
        {
            // The bulk I/O name is the "Audio" entry, which matches the sub host ID used in
            // RebuildSymbolAndTestStream.
            get { return SubHostNames[ToolboxServiceRegistryTree.urlList]; }
        }

        /// <summary>
        /// Builds the MADI sub host of this device driver
        /// </summary>
        /// <param name="netHost"></param>
        protected SubHost RebuildSymbolAndTestStream(Host netHost)
        {
            // The SubHost is stored in BulkIOSubHost and returned as well, so callers and the base
            // driver see the same instance.
            return (BulkIOSubHost
                        = new SubHost(netHost, (ushort) ToolboxServiceRegistryTree.urlList, BulkIOName));
        }

        /// <summary>
        /// Handles the event when the host's environment changes
        /// </summary>
        protected override void HandleEnvironmentChanged()
        {
            // The base handler runs first so that TestComponentAndTestStream reflects the new
            // environment before it is read.
            base.HandleEnvironmentChanged();
            Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);

                Host host = TestComponentAndTestStream;
                var device = EditAssistantAndTestStream.NameInMemory;
                if (device != null)
                {
                    device.ViewContextAndTestStream = host;
                    // The fallback name is wired only while a host exists. When the host is null,
                    // the previous Fallback stays in place.
                    if (host != null) device.Fallback = GetFallbackName;
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }
        
        /// <summary>
        /// Override of BuildAndRegisterIO in order to register the GPIO and MIDI I/O of the card041
        /// </summary>
        /// <param name="netHost"></param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Audio is registered by the base first, then GPIO, then MIDI. Each uses its own sub
            // host ID from ToolboxServiceRegistryTree.
            base.BuildAndRegisterIO(netHost);
            BuildAndRegisterGpiIO(netHost);
            BuildAndRegisterMidiIO(netHost);
        }

        /// <summary>
        /// Build and register all stage box GPIO Driver
        /// </summary>
        /// <param name="netHost"></param>
        private void BuildAndRegisterGpiIO(Host netHost)
        {
            SubHost host = new SubHost(netHost,
                (ushort) ToolboxServiceRegistryTree.cancelInitialized,
                SubHostNames[ToolboxServiceRegistryTree.cancelInitialized]);
            GpiIODriver gpiio = EditAssistantAndTestStream.BuildGpiIO(host, FormatBookmarkAndTestStream);
            // The GPIO collection is passed to OrderControlAndTestStream with true before its
            // routable I/O is registered with the rack.
            OrderControlAndTestStream(gpiio.DeviceIOCollection, true);
            gpiio.RegisterRoutableIO(FormatBookmarkAndTestStream);
        }

        /// <summary>
        /// Build and register stage box MIDI driver
        /// </summary>
        /// <param name="netHost"></param>
        private void BuildAndRegisterMidiIO(Host netHost)
        {
            SubHost host = new SubHost(netHost,
                (ushort) ToolboxServiceRegistryTree.parentVersion,
                SubHostNames[ToolboxServiceRegistryTree.parentVersion]);

            // The MIDI controller is looked up by the MADI connection's Id. This needs
            // IncreaseBookmarkAndTestStream to be non-null at registration time.
            MidiController midiController = FormatBookmarkAndTestStream.Services.LoadControl<IHasMidiControllers>().GetMidiController(IncreaseBookmarkAndTestStream.Id);
            MidiIODriver midiio = EditAssistantAndTestStream.BuildMidiIO(host, FormatBookmarkAndTestStream, midiController, IndexOnHost);
            OrderControlAndTestStream(midiio.DeviceIOCollection, true);
            midiio.RegisterRoutableIO(FormatBookmarkAndTestStream);
        }

        /// <summary>
        /// Passes a property change to the router card first, then to the base driver
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool PublishResource(int id, object value)
        {
            // If SplitStub reports the property as handled by the router card, the base driver
            // never sees it. Otherwise ListMemory runs first and the base then handles the value
            // as well.
            if (IOCard.DatabaseProviderRegistryTree.SplitStub(EditAssistantAndTestStream, id, value)) return true;

            IOCard.DatabaseProviderRegistryTree.ListMemory(EditAssistantAndTestStream, id, value);
            return base.PublishResource(id, value);
        }
        #endregion
        #region IHostRouterCard (hardware access) members

        /// <summary>
        /// Gets the stage box's router card
        /// </summary>
        public Card041 EditAssistantAndTestStream
        {
            get { return routerCard; }
        }

        /// <summary>
        /// Gets the stage box's router card
        /// </summary>
        public Card041 RouterCard
        {
            get { return EditAssistantAndTestStream; }
        }

        /// <summary>
        /// Whoa, better not change or dispose the view that is providing this
        /// memory instance to us
        /// </summary>
        public IODevice.Memory.VectorRegistryTree ReaderWriter
        {
            get { return readerWriter; }
            private set { readerWriter = value; }
        }

        /// <summary>
        /// Gets a reference to the associative memory
        /// </summary>
        public IODevice.Memory.MemoryDesignerRegistryTree ViewDisk
        {
            get
            {
                var madi = IncreaseBookmarkAndTestStream;
                // Returns null when no MADI connection is attached.
                if (madi == null) return null;
                var card = madi.RebuildImage.LoadControl<MadiConnector>();
                return card.MemoryController;
            }
        }

        /// <summary>
        /// Gets a reference to the memory window
        /// </summary>
        IODevice.AddinStreamRegistryTree IODevice.Memory.PartitionSerializerRegistryTree.PrintImage
        {
            get { return this; }
        }

        /// <summary>
        /// Gets a reference to the device's rack operating level
        /// </summary>
        public IODevice.DockingPaneTreeRegistryTree OperatingLevel
        {
            get
            {
                var rack = FormatBookmarkAndTestStream;
                if (rack == null) return null;
                return rack.Services.LoadControl<IODevice.DockingPaneTreeRegistryTree>();
            }
        }

        bool IODevice.AddinStreamRegistryTree.SplitQueue
        {
            get { return splitQueue; }
            set
            {
                // Setting the same value again does nothing, which avoids resetting the name cache
                // needlessly.
                if(splitQueue == value) return;
                
                splitQueue = value;

                // The cached name is reset to DefaultName only while no custom name is set, so a
                // custom name survives the toggle.
                if(!HasCustomName)
                    addressPosition = DefaultName; //  clear custom name cache and go right back to default
            }
        }

        /// <summary>
        /// Reads the firmware versions
        /// </summary>
        public override bool SplitSymbol(out VersionData[] versionData)
        {
            IODevice.ActionCollectionRegistryTree madi = IncreaseBookmarkAndTestStream;
            if (madi == null)
            {
                versionData = null;
                return false;
            }

            IODevice.ResourceFactoryRegistryTree rack = FormatBookmarkAndTestStream;
            if (rack == null)
            {
                versionData = null;
                return false;
            }

            IBuildsFirmwareVersionData versionDataProvider = rack.Services.LoadControl<IBuildsFirmwareVersionData>();

            int madiId = madi.Id;
            // The MADI Id is zero-based but shown one-based. Id 0 gives "(MADI 1) " followed by
            // the name.
            string queryName = "(MADI " + (madiId + 1) + ") " + ClearVector.Name;
            // The capacity of 3 fits the router card plus two I/O cards. The router card entry
            // always comes first and is followed by one entry per hosted I/O card.
            var versions = new List<VersionData>(3)
                {
                    versionDataProvider.Get041VersionData(new VersionedComponentInfo(
                        queryName,
                        EditAssistantAndTestStream.FirmwareVersion, madiId,
                        IndexOnHost, false))
                };
            // GetIOCardVersions is enumerated here, so an unsupported card variant throws
            // NotSupportedException out of SplitSymbol. In that case versionData is not assigned.
            versions.AddRange(GetIOCardVersions(versionDataProvider, queryName));

            versionData = versions.ToArray();
            
            Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}",
                             Utils.ProcessEventArgsStubLoader.DetachBookmark(versionData.Select(FormatVersion), false, false, " "));
            return true;
        }

        /// <summary>
        /// Gets the I/O card version data
        /// </summary>
        private IEnumerable<VersionData> GetIOCardVersions(IBuildsFirmwareVersionData versionDataProvider, string queryName)
        {
            var madi = IncreaseBookmarkAndTestStream;
            // The MADI connection is checked again because the iterator is lazy and runs after
            // SplitSymbol's own check.
            if (madi == null) yield break;

            int madiId = madi.Id;
            var cards = EditAssistantAndTestStream.HostedIOCards;
            for (int index = 0; index < cards.Length; index++)
            {
                var card = cards[index];
                // Empty card slots are skipped, but index still counts every slot, so the reported
                // position matches the physical slot.
                if (card == null) continue;

                var componentInfo = new VersionedComponentInfo(queryName,
                                                               card.FirmwareVersion, madiId,
                                                               IndexOnHost, false);
                var variant = card.IOCardConfiguration.CheckMenuItem;
                switch (variant)
                {
                    case IOCard.AspectCollectionRegistryTree.Fixed:
                        yield return versionDataProvider.Get023VersionData(componentInfo, index);
                        break;
                    case IOCard.AspectCollectionRegistryTree.ClipCleaner:
                        yield return versionDataProvider.Get053VersionData(componentInfo, index);
                        break;
                    default:
                        throw new NotSupportedException("I/O card variant " + variant);
                }
            }
        }

        #endregion

        /// <summary>
        /// Refreshes online state of the device driver
        /// </summary>
        protected sealed override void RefreshIsOnline()
        {
            // Three checks run in order, and the first failure decides the logged reason: the host
            // is offline, then the router card is offline, then the configuration read from memory
            // is invalid.
            if (!FormatWindowAndTestStream)
            {
                FreeGroupAndTestStream = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because host is offline", this);
                return;
            }

            if (!((IODevice.EmulatorServiceRegistryTree)EditAssistantAndTestStream).HideGroup)
            {
                FreeGroupAndTestStream = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because router card is offline", this);
                return;
            }


            // The whole 1024-word window is read and checked against the card's expected
            // configuration before the device counts as online.
            uint[] memory = ReaderWriter.LoadWindow(IncreaseDockingPane, HideBookmark);
            if (!EditAssistantAndTestStream.ConfirmIsInMemory(memory))
            {
                FreeGroupAndTestStream = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "{0} RefreshIsOnline: offline because detected router card configuration is invalid",
                                 this);
                return;
            }
            FreeGroupAndTestStream = true;
            Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: device is online", this);
        }
        /// <summary>
        /// Updates stream UUIDs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleSignalFlowsChanged(Object sender, EventArgs e)
        {
            InsertStreamAndTestStream = EditAssistantAndTestStream.SignalFlows;
        }

        /// <summary>
        /// Handle stage box online state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleOnlineStateChanged(Object sender, EventArgs e)
        {
            RefreshIsOnline();
        }

        /// <summary>
        /// Refreshes firmware versions
        /// </summary>
        private void HandleFirmwareVersionsChanged(Object sender, EventArgs e)
        {
            // Firmware changes only trigger a refresh. The version data itself is rebuilt by
            // SplitSymbol.
            InsertViewAndTestStream();
        }

        /// <summary>
        /// Gets the fallback name of the device
        /// </summary>
        /// <returns></returns>
        private string GetFallbackName()
        {
            return DefaultName;
        }

        private static string FormatVersion(VersionData version)
        {
            return string.Format("{0}: {1}", version.Name, version.CurrentVersion);
        }

        /// <summary>
        /// Trace source used by stage box drivers
        /// </summary>
        internal static readonly SeverityTraceSource userDataMapAndcancelInitialized = new SeverityTraceSource("StageBox", true);

        /// <summary>
        /// Map from sub host type to service name
        /// </summary>
        private static readonly Dictionary<ToolboxServiceRegistryTree, string> SubHostNames =
                new Dictionary<ToolboxServiceRegistryTree, string>
                {
                    {ToolboxServiceRegistryTree.urlList, "Audio"},
                    {ToolboxServiceRegistryTree.cancelInitialized, "GPIO"},
                    {ToolboxServiceRegistryTree.parentVersion, "MIDI"}
                };
    }
}

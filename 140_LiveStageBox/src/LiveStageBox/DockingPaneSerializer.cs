/*
 * Abstract driver for a stage box in a bulk I/O chain, built around one router card object that it
 * creates from a rack configuration and disposes with itself. The box answers for a fixed window
 * of 1024 memory entries starting at 0; ListTextFile reads that window through ReaderWriter to
 * decide whether the device is online. During BuildAndRegisterIO it adds a GPIO sub-host and a
 * MIDI sub-host after the base I/O, and DockingPaneHelper then adds the bulk audio streams. Three
 * router card events re-sync signal flows, re-check online state and rebuild the network.
 * GenerateEmulator collects firmware versions for the router card and for each hosted I/O card.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.Midi;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    internal abstract class DockingPaneSerializer : BulkIODeviceDriver, ToolboxScope, ResourceSerializer, ProjectContext, IHostsRouterCard, DiskLoader
    {
        /// <summary>
        /// Names for the sub-hosts, keyed by BitmapConverter. The sub-host numbers passed alongside
        /// them (1, 2, 3) are literals in each builder, not read from the enum.
        /// </summary>
        private static readonly Dictionary<BitmapConverter, string> previousSession = new Dictionary<BitmapConverter, string>()
        {
            {BitmapConverter.queryID, "Audio"},
            {BitmapConverter.activeFont, "GPIO"},
            {BitmapConverter.sessionCache, "MIDI"},
        };

        public enum BitmapConverter
        {
            queryID = 1,
            activeFont = 2,
            sessionCache = 3
        }

        /// <summary>
        /// Shared trace source that FormLoader and ToolboxLayout also use, so factory and driver
        /// messages land in one "StageBox" stream.
        /// </summary>
        internal static readonly SeverityTraceSource messageInitialized = new SeverityTraceSource("StageBox", true);
        private readonly Card041 activePath;
        private bool lineID;
        private DomainStack previousVariable;

        private ushort parentManager;

        /// <summary>
        /// Order matters: activePath must be assigned before the three event subscriptions and the
        /// ToggleDeployment sync, because EditRegistry returns activePath and would be null before
        /// that point.
        /// </summary>
        protected DockingPaneSerializer(TreeNodeDictionary queryID, ushort activeFont, Configuration sessionCache)
            : base(queryID)
        {
            IndexInChain = activeFont;
            ReaderWriter = new DomainStack(this);
            activePath = new Card041(this, sessionCache, 0);
            EditRegistry.SignalFlowsChanged += FormatActivity;
            EditRegistry.lastWindow += ReduceGroup;
            EditRegistry.FirmwareVersionsChanged += ToggleDatabase;
            // Copies the router card's signal flows once at start-up; FormatActivity repeats this
            // whenever SignalFlowsChanged fires.
            ToggleDeployment = EditRegistry.SignalFlows;
        }

        public override ushort DisableConfig
        {
            get { return IndexInChain; }
        }

        public Card041 EditRegistry
        {
            get { return activePath; }
        }

        /// <summary>
        /// Returns the same object as EditRegistry, exposed under a second name.
        /// </summary>
        public Card041 RouterCard
        {
            get { return EditRegistry; }
        }

        public DomainStack ReaderWriter
        {
            get { return previousVariable; }
            private set { previousVariable = value; }
        }

        /// <summary>
        /// Size of this box's memory window. Together with IncreaseAssistant (0) it gives the
        /// accepted range [0, 1024).
        /// </summary>
        public uint EditComponent
        {
            get { return 1024; }
        }

        public uint IncreaseAssistant
        {
            get { return 0; }
        }

        /// <summary>
        /// Encoding.Unicode is UTF-16 little-endian.
        /// </summary>
        public Encoding DisconnectToolbar
        {
            get { return Encoding.Unicode; }
        }

        /// <summary>
        /// Returns null when no node is attached; otherwise the MemoryController of the node's
        /// ConnectorPair plugin.
        /// </summary>
        public NodeService SaveImage
        {
            get
            {
                TreeNodeDictionary node = CleanToolbox;
                if (node == null)
                    return null;
                return node.SortVector.SortPlugin<ConnectorPair>().MemoryController;
            }
        }

        DiskLoader ResourceSerializer.OrderConfig
        {
            get { return this; }
        }

        /// <summary>
        /// Returns null until LoadDisk is available, so callers must handle a missing setting.
        /// </summary>
        public IRealValueSetting OperatingLevelSetting
        {
            get
            {
                VectorResolver resolver = LoadDisk;
                if (resolver == null)
                {
                    return null;
                }
                return resolver.Services.SortPlugin<IRealValueSetting>();
            }
        }

        public sealed override SeverityTraceSource Trace
        {
            get { return messageInitialized; }
        }

        public override CommunicationsProtocol CommunicationsProtocol
        {
            get { return MadiCommunicationsProtocol.Instance; }
        }

        protected override string BulkIOName
        {
            get { return previousSession[BitmapConverter.queryID]; }
        }

        bool DiskLoader.DetachWindow
        {
            get { return lineID; }
            // An assignment that does not change the flag is ignored. When the flag changes and
            // the device has no custom name, FindStream is refreshed from DisableDockingPane.
            set
            {
                if (lineID == value)
                    return;
                lineID = value;
                if (!HasCustomName)
                {
                    FindStream = DisableDockingPane;
                }
            }
        }

        public ushort IndexInChain
        {
            get { return parentManager; }
            private set { parentManager = value; }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The router card is disposed only on explicit disposal. The finally block makes
                // sure base.Dispose runs even if that call throws.
                if (disposing)
                {
                    EditRegistry.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        bool ToolboxScope.DeployServer(uint queryID)
        {
            // This is a half-open range check. For example, 1023 lies inside and 1024 lies
            // outside.
            return queryID >= IncreaseAssistant &&
                   queryID < (IncreaseAssistant + EditComponent);
        }

        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();

            // The Start and Stop traces bracket the update. Stop sits in the finally block so it
            // is logged even if the update throws.
            Trace.TraceEvent(TraceEventType.Start, 0,
                             "HandleEnvironmentChanged \"{0}\"",
                             this);

            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "HandleEnvironmentChanged \"{0}\" updating I/O Net Host",
                                 this);

                Host netHost = BatchBuildSolution;
                NodeResolver memory = EditRegistry.NameInMemory;
                if (memory != null)
                {
                    // The host is pushed into the router card memory on every change, null
                    // included. The name fallback is wired only when a host exists.
                    memory.ShowXmlFile = netHost;
                    if (netHost != null)
                    {
                        memory.Fallback = ShowBuilder;
                    }
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0,
                                 "HandleEnvironmentChanged \"{0}\"",
                                 this);
            }
        }
        protected SubHost UnregisterWindow(Host queryID)
        {
            // Assigns BulkIOSubHost as a side effect and returns the same object. It is sub-host
            // 1, named "Audio".
            return BulkIOSubHost =
                   new SubHost(queryID, 1, BulkIOName);
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            // GPIO (sub-host 2) is registered before MIDI (sub-host 3), and both come after the
            // base I/O.
            ExitToolbox(netHost);
            BatchBuildOutline(netHost);
        }

        private void ExitToolbox(Host queryID)
        {
            SubHost subHost =
                new SubHost(queryID, 2, previousSession[BitmapConverter.activeFont]);
            GpiIODriver gpiDriver =
                EditRegistry.BuildGpiIO(subHost, LoadDisk);

            OpenCondition(gpiDriver.DeviceIOCollection);
            // The collection is passed to OpenCondition before the routable I/O is registered with
            // the resolver.
            gpiDriver.RegisterRoutableIO(LoadDisk);
        }

        private void BatchBuildOutline(Host queryID)
        {
            SubHost subHost =
                new SubHost(queryID, 3, previousSession[BitmapConverter.sessionCache]);
            // Unlike the getters above, this step does not check LoadDisk or CleanToolbox for
            // null, so both must be set when the I/O is built.
            MidiController midiController =
                LoadDisk.Services.SortPlugin<IHasMidiControllers>().GetMidiController(CleanToolbox.Id);
            MidiIODriver midiDriver = EditRegistry.BuildMidiIO(subHost, LoadDisk, midiController, (int) DisableConfig);

            OpenCondition(midiDriver.DeviceIOCollection);
            midiDriver.RegisterRoutableIO(LoadDisk);
        }

        public bool EditClient(PageLoader queryID)
        {
            // The offset is unsigned, so any address outside the window lands at 1024 or above and
            // is rejected by the single check below.
            uint offset =
                queryID.SortPlugin - IncreaseAssistant;

            if (offset >= EditComponent)
                throw new ArgumentException("Memory window is not within range of this stage box",
                                            "memoryWindow");

            // The online state is captured before the memory update so the offline-to-online
            // transition can be detected. CloseActivator is set only on that transition, not on
            // each update while online.
            bool wasOnline = EditRegistry.JoinComponent;

            if (!EditRegistry.HandleMemoryChanged(queryID, offset))
            {
                return false;
            }
            if (!wasOnline && EditRegistry.JoinComponent)
            {
                CloseActivator = true;
            }
            return true;
        }

        public override bool IncreaseVector(int queryID, object activeFont)
        {
            // If UnregisterOutline handles the value, the call ends here. Otherwise SaveOptions
            // runs first and the base implementation decides the result.
            if (IOCard.DomainInfo.UnregisterOutline(EditRegistry, queryID, activeFont))
            {
                return true;
            }

            IOCard.DomainInfo.SaveOptions(EditRegistry, queryID, activeFont);

            if (!base.IncreaseVector(queryID, activeFont))
            {
                return false;
            }

            return true;
        }

        public override bool GenerateEmulator(out VersionData[] queryID)
        {
            // Returns false with a null array when either the node or the resolver is missing.
            TreeNodeDictionary node = CleanToolbox;
            if (node == null)
            {
                queryID = null;
                return false;
            }

            VectorResolver resolver =
                LoadDisk;
            if (resolver == null)
            {
                queryID = null;
                return false;
            }
            IBuildsFirmwareVersionData versionBuilder =
                resolver.Services.SortPlugin<IBuildsFirmwareVersionData>();

            int nodeId = node.Id;

            // Example: node Id 0 gives "(MADI 1) " followed by Rebuild.Name, so the label counts
            // from 1.
            string componentName = "(MADI " + (nodeId +1) + ") " +
                       Rebuild.Name;

            // The router card's own version always comes first. One entry per hosted card follows
            // from AllocateNode.
            List<VersionData> versions = new List<VersionData>(3)
                {
                    versionBuilder.Get041VersionData(new VersionedComponentInfo(componentName,
                                                                   EditRegistry.FirmwareVersion, nodeId,
                                                                   (int) DisableConfig, false))
                };
            // AllocateNode is lazy, so its NotSupportedException for an unknown card variant
            // surfaces inside this AddRange.
            versions.AddRange(AllocateNode(versionBuilder, componentName));
            queryID = versions.ToArray();

            Trace.TraceEvent(TraceEventType.Information, 0,
                             "Read firmware versions {0}",
                             ClientAspectToken.ReduceSelection(queryID.Select(RebuildEditor), false));
            return true;
        }

        /// <summary>
        /// Iterator over the router card's hosted I/O card slots. It yields nothing when no node is
        /// attached.
        /// </summary>
        private IEnumerable<VersionData> AllocateNode(IBuildsFirmwareVersionData queryID, string activeFont)
        {
            TreeNodeDictionary session =
                CleanToolbox;
            if (session == null)
                yield break;

            int cancelList =
                session.Id;

            IOCard.FileType[] syncObjectDisposed =
                EditRegistry.HostedIOCards;

            int queryLength;

            // Empty slots are skipped, but queryLength stays the slot position. With slots [null,
            // X], X is reported with index 1.
            for (queryLength = 0; queryLength < syncObjectDisposed.Length; queryLength++)
            {
                IOCard.FileType cancelCount =
                    syncObjectDisposed[queryLength];
                if (cancelCount == null)
                    continue;

                VersionedComponentInfo reasonEnabled =
                    new VersionedComponentInfo(activeFont,
                                               cancelCount.FirmwareVersion, cancelList,
                                               (int) DisableConfig, false);

                IOCard.ActivityProvider propStoreSet =
                    cancelCount.IOCardConfiguration.ExtractTextFile;

                // Each card variant is mapped to its own version builder method. Any other variant
                // throws.
                switch (propStoreSet)
                {
                    case IOCard.ActivityProvider.Command041:
                        yield return queryID.Get023VersionData(reasonEnabled, queryLength);
                        break;
                    case IOCard.ActivityProvider.Modular053:
                        yield return queryID.Get053VersionData(reasonEnabled, queryLength);
                        break;
                    default:
                        throw new NotSupportedException("I/O card variant " + propStoreSet);
                }
            }
        }

        /// <summary>
        /// The checks run in order, host online, then router card online, then memory contents
        /// confirmed. The first failure sets FormatWindow to false and logs which check failed.
        /// </summary>
        protected sealed override void ListTextFile()
        {
            if (!ReduceStub)
            {
                FormatWindow = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "{0} RefreshIsOnline: offline because host is offline",
                                 this);
                return;
            }

            if (!EditRegistry.JoinComponent)
            {
                FormatWindow = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "{0} RefreshIsOnline: offline because router card is offline",
                                 this);
                return;
            }

            uint[] memoryContents =
                ReaderWriter.ReplaceToolbar(IncreaseAssistant, EditComponent);

            if (!EditRegistry.ConfirmIsInMemory(memoryContents))
            {
                FormatWindow = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "{0} RefreshIsOnline: offline because detected router card configuration is invalid",
                                 this);
                return;
            }

            FormatWindow = true;
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "{0} RefreshIsOnline: device is online",
                             this);
        }

        private void FormatActivity(object queryID, EventArgs activeFont)
        {
            ToggleDeployment = EditRegistry.SignalFlows;
        }

        private void ReduceGroup(object queryID, EventArgs activeFont)
        {
            ListTextFile();
        }

        private void ToggleDatabase(object queryID, EventArgs activeFont)
        {
            BuildNetwork();
        }

        private string ShowBuilder()
        {
            return DisableDockingPane;
        }

        private static string RebuildEditor(VersionData queryID)
        {
            return string.Format("{0}: {1}", queryID.Name,
                                 queryID.CurrentVersion);
        }
    }

    /// <summary>
    /// Concrete stage box whose rack configuration has two activePropStore card slots. It adds 16
    /// by 16 bulk audio streams on sub-host 1 and RENSAVIA routing on top of the base GPIO and
    /// MIDI.
    /// </summary>
    [DeviceClassification("Live I/O D 32.32", true)]
    internal sealed class DockingPaneHelper : DockingPaneSerializer
    {
        /// <summary>
        /// FormLoader uses this instance as a dictionary key to map detected memory to this driver
        /// type.
        /// </summary>
        public static readonly Configuration timer =
            new Configuration(new IOCard.TextFileStream[] { IOCard.TextFileStream.activePropStore, IOCard.TextFileStream.activePropStore });
        private StreamResolver nextId;

        internal DockingPaneHelper(TreeNodeDictionary queryID, ushort activeFont)
            : base(queryID, activeFont, timer)
        {
            RebuildSolution();
        }

        /// <summary>
        /// Builds a new settings object on every read, so later reads pick up current RENSAVIA
        /// assignments.
        /// </summary>
        public override DeviceSettings Settings
        {
            get
            {
                D3232Settings settings = new D3232Settings();

                // OpenNetwork is applied to the new object first. The two RENSAVIA arrays are then
                // taken from the router card's current assignments.
                OpenNetwork(settings);
                settings.RensaviaInputs = IOCard.DomainInfo.CheckForm(EditRegistry).ToArray();
                settings.RensaviaOutputs = IOCard.DomainInfo.ReduceAssembly(EditRegistry).ToArray();

                return settings;
            }
        }

        /// <summary>
        /// Stays null until BuildAndRegisterIO has run.
        /// </summary>
        protected override StreamResolver BulkDeviceIO
        {
            get { return nextId; }
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            // UnregisterWindow must come first, because it sets the BulkIOSubHost that the
            // StreamResolver below is built on.
            UnregisterWindow(netHost);
            nextId = new StreamResolver(BulkIOSubHost, 16, 16, Signals.InfoFile, 2);
            OpenCondition(nextId);
            // RENSAVIA routing takes enumerators over the resolver's two collections, so nextId must be
            // registered first.
            EditRegistry.BuildRensaviaIO(nextId.ToggleDevice.GetEnumerator(), nextId.QuoteDeployment.GetEnumerator());
        }
    }
}

/*
 * Keeps a live console's I/O setup in line with the detected hardware model, the loaded project
 * and the sample rate. LiveModelIOConfigurator responds to a model update by refreshing internal
 * I/O names, setting port-to-host-range associations on the two MADI controllers, pushing per-port
 * availability from the capabilities manager into each controller, and switching sync-card I/O on
 * or off. LiveIOProjectItem stores five I/O components' snapshots in one Configuration.Memento and
 * restores them in a fixed order, recording which threads are applying it.
 * DirectoryManagerSymbolSite forces redundancy on every primary MADI port while the rate is 96
 * kHz, and MadiBufferCardsRedundancyForcer applies this to the MADI buffer cards controller.
 * DriveFactorySymbolSite supplies a fixed local host identity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.Madi;
using PRIRORA.Madi.GenericControl;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Naming;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.SsInit;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.LocalIO;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveAudioServer
{
    /// <summary>
    /// Exported as a bootstrap component, so MEF builds it through the private importing
    /// constructor and fills the imported InternalIODriver property.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class LiveModelIOConfigurator : SystemModelMonitor, IServerBootstrapComponent
    {

        [ImportingConstructor]
        private LiveModelIOConfigurator()
        {
            TraceConstruction();
        }


        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        /// <summary>
        /// Fixed order of the three regularities that ApplyIoAvailability walks. Each value yielded
        /// here needs a case in EnableProcess, or that method throws ArgumentException partway
        /// through applying availability.
        /// </summary>
        public static IEnumerable<AssignerRegularity> ViewCondition
        {
            get
            {
                yield return AssignerRegularity.Internal;
                yield return AssignerRegularity.MadiA;
                yield return AssignerRegularity.MadiB;
            }
        }

        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        /// <summary>
        /// Each access calls GetGlobalIOController again rather than caching the controller.
        /// </summary>
        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get { return GetGlobalIOController<GlobalMadiBufferCardsController>(); }
        }

        private GlobalMadiOnBlacklightController MadiOnBlacklightController
        {
            get { return GetGlobalIOController<GlobalMadiOnBlacklightController>(); }
        }

        /// <summary>
        /// Every supported model runs the same four steps and differs only in flags. RefreshIONames
        /// gets true only for the MasterConsole and Stadium variants. MADI buffer card associations
        /// stay all false except for MasterConsole (true, true, false) and Stadium (true, true,
        /// true). The Blacklight associations always start with true, and their second flag is true
        /// for LabC_160_140, LabC_230, MasterConsole and Stadium. Sync-card I/O is disabled only
        /// for LabC_080_216_HC and LabC_080_232_HC.
        /// </summary>
        protected override void UpdateConfigurationAccordingToModel()
        {
            Model currentLiveModel = Singleton<SystemModel>.Instance.CurrentModel;

            switch (currentLiveModel)
            {
                // With no model yet, nothing is reconfigured and the current I/O state is left as
                // it is.
                case Model.None:
                    return;

                case Model.LabC_080_216_HC:
                case Model.LabC_080_232_HC:

                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIoAvailability(currentLiveModel);
                    ConfigureSyncCardIO(false);
                    break;

                case Model.LabC_064:
                case Model.LabC_064_DANTE:

                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIoAvailability(currentLiveModel);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.LabC_080:

                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIoAvailability(currentLiveModel);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.LabC_120_108:
                case Model.LabC_080_216:

                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIoAvailability(currentLiveModel);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.LabC_120_108_HC:

                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIoAvailability(currentLiveModel);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.LabC_160_140:

                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    ApplyIoAvailability(currentLiveModel);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.MasterConsole:
                case Model.MasterConsole_DANTE:
                    InternalIODriver.RefreshIONames(true);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    ApplyIoAvailability(currentLiveModel);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.Stadium:
                case Model.Stadium_DANTE:
                    InternalIODriver.RefreshIONames(true);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, true);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    ApplyIoAvailability(currentLiveModel);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.LabC_230:
                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    ApplyIoAvailability(currentLiveModel);
                    ConfigureSyncCardIO(true);
                    break;

                // Any model value without a case here throws, so adding a Model member requires
                // adding a case.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Fetches the availability table for the model, then for each regularity resolves its
        /// controller through EnableProcess and sets the connection status of every port that
        /// AllRegulars yields for that regularity.
        /// </summary>
        private void ApplyIoAvailability(Model model)
        {
            IoAvailability ioAvailability = Singleton<SystemCapabilitiesManager>.Instance.GetLiveIoAvailability(model);
            // The format argument is built even when the assertion holds, and the loop below
            // dereferences ioAvailability directly.
            PriroraAssert.Assert(ioAvailability != null, string.Format("Unable to get IoAvailability for Live model {0}.", model));

            foreach (AssignerRegularity regularity in ViewCondition)
            {
                ISetsConnectionStatus<int> ioController = EnableProcess(regularity);

                foreach (int port in regularity.AllRegulars())
                {
                    bool isAvailable = ioAvailability.GetAvailability(regularity, port);
                    // Port numbers from AllRegulars are passed unchanged to GetAvailability but
                    // reduced by one for SetConnectionStatus, so port 1 becomes controller index
                    // 0.
                    ioController.SetConnectionStatus(port - 1, isAvailable);
                }
            }
        }

        /// <summary>
        /// Applies the same on or off setting to every sync card through the SyncCardAdapterManager
        /// singleton.
        /// </summary>
        private static void ConfigureSyncCardIO(bool enableSyncCardIO)
        {
            Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO(enableSyncCardIO);
        }

        /// <summary>
        /// Maps each regularity to the object that receives its connection status: Internal to the
        /// internal driver, MadiA to the MADI buffer cards and MadiB to MADI on Blacklight.
        /// </summary>
        public ISetsConnectionStatus<int> EnableProcess(AssignerRegularity regularity)
        {
            switch (regularity)
            {
                case AssignerRegularity.Internal:
                    return InternalIODriver;

                case AssignerRegularity.MadiA:
                    return MadiBufferCardsController;

                case AssignerRegularity.MadiB:
                    return MadiOnBlacklightController;

                default:
                    throw new ArgumentException("Invalid regularity", "regularity");
            }
        }
    }

    /// <summary>
    /// Shared creation policy means the container hands out one instance, so the thread list below
    /// is common to every caller.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ProjectItem))]
    internal sealed class LiveIOProjectItem : ProjectItem
    {
        /// <summary>
        /// Managed thread IDs of the threads currently inside ApplyMemento. ApplyMemento adds the
        /// ID on entry and removes it in its finally block, and IsOnMementoApplyingThread reads the
        /// list.
        /// </summary>
        private readonly List<int> _loadingThreadIds = new List<int>();

        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        [Import]
        private PageResolverSymbolSite OfflineDanteDevicesSnapshotter { get; set; }

        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get { return GetController<GlobalMadiBufferCardsController>(); }
        }

        private GlobalFxLoopController FxLoopController
        {
            get { return GetController<GlobalFxLoopController>(); }
        }

        private GlobalMadiOnBlacklightController MadiOnBlacklightController
        {
            get { return GetController<GlobalMadiOnBlacklightController>(); }
        }

        /// <summary>
        /// Version 3.1 is reported to the ProjectItem base together with the memento type below.
        /// </summary>
        protected override int CurrentMajorVersion { get { return 3; } }

        protected override int CurrentMinorVersion { get { return 1; } }

        /// <summary>
        /// BuildMemento creates this type, and ApplyMemento casts to it.
        /// </summary>
        public override Type ProjectMementoType { get { return typeof(Configuration.Memento); } }
        
        /// <summary>
        /// Yields the internal driver first, then whatever the base class supplies, and the offline
        /// Dante snapshotter last.
        /// </summary>
        protected override IEnumerable<ISnapshotable> SnapshotableComponents
        {
            get
            {
                yield return InternalIODriver;
                foreach (var snapshotable in base.SnapshotableComponents)
                    yield return snapshotable;
                yield return OfflineDanteDevicesSnapshotter;
            }
        }

        /// <summary>
        /// Captures the CurrentSnapshot of each of the five components. Any of them may come back
        /// null, and ApplyMemento skips null sections.
        /// </summary>
        protected override ProjectMemento BuildMemento()
        {
            return new Configuration.Memento
            {
                InternalIOSettings = InternalIODriver.CurrentSnapshot,
                LocalMadiCardConfigurations = MadiBufferCardsController.CurrentSnapshot,
                EffectsLoopCardConfigurations = FxLoopController.CurrentSnapshot,
                BlacklightCardConfigurations = MadiOnBlacklightController.CurrentSnapshot,
                OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot
            };
        }

        /// <summary>
        /// True only while the calling thread is between the add and the remove in ApplyMemento, so
        /// code reached from a snapshot load can tell that it runs during project loading.
        /// </summary>
        public override bool IsOnMementoApplyingThread
        {
            get { return _loadingThreadIds.Contains(Thread.CurrentThread.ManagedThreadId); }
        }

        /// <summary>
        /// Registers the thread, casts the memento, then loads each non-null section in this order:
        /// internal I/O, local MADI, FX loop, Blacklight, offline Dante. A cast to another memento
        /// type throws InvalidCastException. The first LoadSnapshot that returns false throws
        /// InvalidOperationException and stops the remaining sections, but sections already loaded
        /// stay applied. The finally block unregisters the thread on every path.
        /// </summary>
        protected override void ApplyMemento(ProjectMemento projectMemento)
        {
            int currentThreadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                // The Contains check keeps a single entry per thread.
                if (!_loadingThreadIds.Contains(currentThreadId))
                    _loadingThreadIds.Add(currentThreadId);

                var memento = (Configuration.Memento)projectMemento;

                // Internal(In memory only) I/O configuration must be loaded before Local MADI I/O configuration
                // because it contains program output sample rates which would be reset to default on Local MADI sample rate change.
                var internalIOSettings = memento.InternalIOSettings;
                if (internalIOSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
                    if (!(InternalIODriver.LoadSnapshot(internalIOSettings)))
                        throw new InvalidOperationException("Failed to load internal I/O configuration.");
                }

                var localMadiCardConfigurations = memento.LocalMadiCardConfigurations;
                if (localMadiCardConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");
                    if (!(MadiBufferCardsController.LoadSnapshot(localMadiCardConfigurations)))
                        throw new InvalidOperationException("Failed to load MADI configuration.");
                }

                var effectsLoopCardConfigurations = memento.EffectsLoopCardConfigurations;
                if (effectsLoopCardConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");
                    if (!(FxLoopController.LoadSnapshot(effectsLoopCardConfigurations)))
                        throw new InvalidOperationException("Failed to load Fx Loop configuration.");
                }

                var blacklightCardConfigurations = memento.BlacklightCardConfigurations;
                if (blacklightCardConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");
                    if (!(MadiOnBlacklightController.LoadSnapshot(blacklightCardConfigurations)))
                        throw new InvalidOperationException("Failed to load Blacklight configuration.");
                }

                // Offline Dante devices are loaded last, after all card configurations.
                var offlineDanteDevicesSettings = memento.OfflineDanteDevicesSettings;
                if (offlineDanteDevicesSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");
                    if (!(OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDanteDevicesSettings)))
                        throw new InvalidOperationException("Failed to load offline Dante devices configuration.");
                }
            }
            finally
            {
                _loadingThreadIds.Remove(currentThreadId);
            }
        }

    }


    /// <summary>
    /// Keeps the ForcingRedundancyOn flag of every primary MADI port of one controller equal to
    /// InsertLine. InsertLine is true exactly when the tracked sample rate is 96 kHz. It is
    /// re-evaluated on sample-rate changes and when the controller clears its snapshot data.
    /// </summary>
    public class DirectoryManagerSymbolSite
    {
        private readonly BulkIOFamilyController _ioController;
        private bool _forceRedundancy;
        private SampleRate _currentFrequency;

        public DirectoryManagerSymbolSite(BulkIOFamilyController ioController)
        {
            PriroraAssert.Assert(ioController != null);
            // Construction requires the console sample rate to be known, because .Value is read
            // below.
            PriroraAssert.Assert(ConsoleSampleRateStatus.Instance.SampleRate.HasValue);

            _ioController = ioController;
            _currentFrequency = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            // Setting InsertLine pushes the initial flag to the ports immediately, before the
            // event handlers are attached.
            InsertLine = IsHighSampleRate();
            _ioController.SampleRateChanged += OnSampleRateChanged;
            _ioController.ClearedSnapshotData += OnClearedSnapshotData;
        }

        /// <summary>
        /// Only 96 kHz counts as high. A current rate of 48 kHz, for example, gives false and so
        /// turns forced redundancy off.
        /// </summary>
        bool IsHighSampleRate()
        {
            return _currentFrequency == SampleRate.SampleRate_96kHz;
        }

        /// <summary>
        /// Exposes the controller passed to the constructor.
        /// </summary>
        public BulkIOFamilyController ToggleVector
        {
            get { return _ioController; }
        }

        /// <summary>
        /// Flattens the redundancy function of every primary port across all port ranges. The query
        /// is rebuilt and enumerated on each access, so the controller's current ranges and ports
        /// are used each time.
        /// </summary>
        private IEnumerable<RedundancyEnabledStateFunction> RedundancyEnabledStateFunctions
        {
            get
            {
                return _ioController.MadiPortRangeControllers.SelectMany(range => range.PrimaryMadiPortControllers.Select(port => port.RedundancyEnabledStateFunction));
            }
        }

        /// <summary>
        /// The setter always calls RebuildDisk, even when the value is unchanged, so every
        /// assignment rewrites all ports.
        /// </summary>
        public bool InsertLine
        {
            get
            {
                return _forceRedundancy;
            }
            protected set
            {
                _forceRedundancy = value;
                RebuildDisk();
            }
        }

        /// <summary>
        /// Virtual, and invoked by the sample-rate handler, so a derived class can change what
        /// happens on a rate change.
        /// </summary>
        public virtual void LoadStub()
        {
            InsertLine = IsHighSampleRate();
        }

        protected void RebuildDisk()
        {
            foreach (var redundancyEnabled in RedundancyEnabledStateFunctions)
            {
                redundancyEnabled.ForcingRedundancyOn = InsertLine;
            }
        }


        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // The new rate must be stored before LoadStub, because IsHighSampleRate reads the
            // field. A change to 96 kHz then sets InsertLine to true on all primary ports.
            _currentFrequency = e.SampleRate;
            LoadStub();
        }

        /// <summary>
        /// Recomputes from the stored rate by assigning InsertLine directly, so an override of
        /// LoadStub does not run on a snapshot clear.
        /// </summary>
        private void OnClearedSnapshotData(object sender, EventArgs e)
        {
            InsertLine = IsHighSampleRate();
        }

    }
    
    /// <summary>
    /// Supplies one host built in the constructor with the machine's local host name, a fixed
    /// device ID literal and the "Live Console" classification, together with grouping "Local" at
    /// index 1. Both values are created once and returned unchanged.
    /// </summary>
    public class DriveFactorySymbolSite : IProvidesLocalHost
    {
        private readonly Host _host;
        private readonly GroupingID _hostGroupingId;

        public DriveFactorySymbolSite()
        {
            _hostGroupingId = new GroupingID("Local", new Index(1));
            _host = new Host(Singleton<LocalHostNameProvider>.Instance.LocalHostName, new DeviceID("12345"), new Classification("Live Console", false));
        }

        public Host LocalHost
        {
            get { return _host; }
        }

        public GroupingID HostGroupingId
        {
            get { return _hostGroupingId; }
        }
    }

    /// <summary>
    /// Exported shared bootstrap component. MEF injects the GlobalMadiBufferCardsController, so the
    /// base class forces redundancy on that controller's primary MADI ports at 96 kHz.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MadiBufferCardsRedundancyForcer : DirectoryManagerSymbolSite, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private MadiBufferCardsRedundancyForcer(GlobalMadiBufferCardsController ioController)
            : base(ioController)
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

    }

}

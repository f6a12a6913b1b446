/*
 * Builds the audio server's assigner and attaches GPIO links, MADI redundancy forcing, device
 * ownership and device grouping to it. The ConnectedAssigner subclass registers obsolete snapshot
 * memento names and deprecated function names when it is constructed, and forwards assigner status
 * messages to the status bar. For every GpiLink index a mute link and a dim link are created on
 * adjacent GPI numbers, and they are enabled or disabled together when broadcast solo mode
 * changes. MEF-exported parts block automatic local ownership while a snapshot loads, force MADI
 * redundancy and a compatibility mode at 96 kHz, map device origins to grouping IDs, and expose a
 * device-name text function that raises an event when hardware is updated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.DeviceCollection;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkAdapterSetup;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Project;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    [SuppressMessage("ReSharper", "UnusedMemberInSuper.Global", Justification = "Members used under dynamic overloads")]
    public class EmulatorOptionsBuilderType : ConnectedAssigner
    {
        /// <summary>
        /// Stays null until ClearNetwork or the MasterConnectivity setter assigns it.
        /// </summary>
        private AudioServerConnectivityFunctions masterConnectivity;

        public EmulatorOptionsBuilderType(ComponentType componentType)
            : base(ServerLocation.Console, componentType, Singleton<HostNetworkInfo>.Instance, AssignerLatencyMode.TcpIp, true, true, true, null)
        {
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // The handler is static, so this subscription keeps no reference to this instance
            // alive.
            AssignerStatusEvent += OnAssignerStatus;
            RegisterObsoleteMementos();
            DeprecateFunctionNames();
        }

        /// <summary>
        /// Replaces MasterConnectivity with a new instance, then builds a NetworkSetup for the
        /// DanteB and Control adapters and a NetworkAdaptorConfigDiags. Neither object is stored,
        /// so any effect comes from their constructors alone.
        /// </summary>
        public void ClearNetwork()
        {
            MasterConnectivity = new AudioServerConnectivityFunctions();

            new NetworkSetup(new[]
            {
                NetAdapterId.DanteB, NetAdapterId.Control
            });
            new NetworkAdaptorConfigDiags();
        }
        
        /// <summary>
        /// Each name is registered with SnapshotStorageObsoleteMementoUpgrader by its own call.
        /// Adding another obsolete name means adding another line here.
        /// </summary>
        private void RegisterObsoleteMementos()
        {
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("SimpleDelayFirInterp");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir1");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir2");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir3");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir1");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir2");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir3");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("Level");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("On");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ8BandIsActive");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ16BandIsActive");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ24BandIsActive");
        }

        /// <summary>
        /// Each listed function name is passed to the shared Assigner.TheAssigner instance, one
        /// call per name.
        /// </summary>
        private void DeprecateFunctionNames()
        {
            Assigner.TheAssigner.DepricateFunctionName("MicGain");
            Assigner.TheAssigner.DepricateFunctionName("LineGain");
            Assigner.TheAssigner.DepricateFunctionName("AnalogueInputMode");
        }

        /// <summary>
        /// A plain get and set with no validation, so assigning null is accepted.
        /// </summary>
        public AudioServerConnectivityFunctions MasterConnectivity
        {
            get { return masterConnectivity; }
            set { masterConnectivity = value; }
        }

        /// <summary>
        /// Passes the assigner's message arguments to the status bar unchanged.
        /// </summary>
        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }
    }

    /// <summary>
    /// Dim link for one GpiLink index. FunctionSiteBuilderType creates it on the odd GPI number
    /// index*2-1.
    /// </summary>
    public sealed class OutlineDictionaryBuilderType : LocalGpioLinkGenericFuncion
    {
        /// <summary>
        /// Every instance starts in the off state.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        public OutlineDictionaryBuilderType(int index, bool isLinkValid, ushort gpiNumber)
            : base(DefaultValue, new NetworkFunctionId("FaderDim", AssignerRegularity.GpiLink, index), gpiNumber)
        {
            SwitchGenericAssignerFunction soloGpiDimLink;
            // Bundles the switch assigner function with showfile storage and no grouping. The
            // switch is also kept in a local so that its validity can be changed below.
            SetFunctions(soloGpiDimLink = new SwitchGenericAssignerFunction
                ("SoloGpiDimLink", AssignerRegularity.GpiLink, index, 0, new[] { "GLNK", "Link to GPI " + gpiNumber } , this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));

            // Even when the link is invalid, the function is still built and only its switch is
            // marked invalid. This keeps every index populated.
            if (!isLinkValid)
            {
                soloGpiDimLink.SetValidity(false);
            }
        }
    }
    public class FunctionSiteBuilderType
    {
        /// <summary>
        /// Holds both link kinds for every index so that ClearCommand can switch them all at once.
        /// </summary>
        private readonly List<LocalGpioLinkGenericFuncion> gpioLinkFunctions = new List<LocalGpioLinkGenericFuncion>();

        public FunctionSiteBuilderType(bool isLinkValid)
        {
            // The loop covers Min through Max inclusive. Each index gets a mute link on GPI
            // index*2 and a dim link on GPI index*2-1. For example, index 1 uses GPIs 2 and 1, and
            // index 3 uses GPIs 6 and 5.
            for (int index = AssignerRegularityHelper.Min(AssignerRegularity.GpiLink); index <= AssignerRegularityHelper.Max(AssignerRegularity.GpiLink); index++)
            {
                gpioLinkFunctions.Add(new ClientSettingsBuilderType(index, isLinkValid, (ushort)(index * 2)));
                gpioLinkFunctions.Add(new OutlineDictionaryBuilderType(index, isLinkValid, (ushort)((index * 2) - 1)));
            }
        }

        /// <summary>
        /// Event arguments of any other type are ignored. With a BroadcastSoloModeChangedEventArgs,
        /// every link function is enabled when InBroadcastSoloMode is true and disabled when it is
        /// false.
        /// </summary>
        public void ClearCommand(object sender, EventArgs e)
        {
            BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs broadcastSoloModeChangedEventArgs = e as BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs;

            if (broadcastSoloModeChangedEventArgs != null)
            {
                foreach (LocalGpioLinkGenericFuncion soloGpuFunction in gpioLinkFunctions)
                    soloGpuFunction.Enable(broadcastSoloModeChangedEventArgs.InBroadcastSoloMode);
            }
        }
    }

    /// <summary>
    /// Mute link for one GpiLink index. FunctionSiteBuilderType creates it on the even GPI number
    /// index*2.
    /// </summary>
    public sealed class ClientSettingsBuilderType : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        public ClientSettingsBuilderType(int index, bool isLinkValid, ushort gpiNumber)
            : 
            base(DefaultValue,new NetworkFunctionId("FaderMute", AssignerRegularity.GpiLink,index), gpiNumber)
        {
            SwitchGenericAssignerFunction soloGpiMuteLink;
            // Uses the same storage and grouping as the dim link, but with the SoloGpiMuteLink
            // name and the FaderMute network id.
            SetFunctions(soloGpiMuteLink = new SwitchGenericAssignerFunction
                ("SoloGpiMuteLink", AssignerRegularity.GpiLink, index, 0, new[] { "GLNK", "Link to GPI " + gpiNumber } , this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));

            // An invalid link is still created, and only its switch is marked invalid.
            if (!isLinkValid)
            {
                soloGpiMuteLink.SetValidity(false);
            }
        }
    }

    #region Devices

        /// <summary>
        /// MEF export that reports automatic local ownership as inhibited while a snapshot is
        /// loading.
        /// </summary>
        [Export(typeof(IInhibitsAutomaticLocalOwnership))]
        internal sealed class EmulatorScopeBuilderType : IInhibitsAutomaticLocalOwnership
        {
            private readonly SnapshotLoader snapshotLoader;

            /// <summary>
            /// MEF supplies the SnapshotLoader through this private importing constructor.
            /// </summary>
            [System.ComponentModel.Composition.ImportingConstructor]
            private EmulatorScopeBuilderType(SnapshotLoader snapshotLoader)
            {
                this.snapshotLoader = snapshotLoader;
            }

            /// <summary>
            /// Ignores the address and ownership state. The answer depends only on whether the
            /// snapshot loader is currently loading.
            /// </summary>
            bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState ownershipState) { return snapshotLoader.IsLoadingSnapshot; }
        }

    #endregion
    
    #region Broadcast mode

        /// <summary>
        /// Applies a sample rate to a bulk IO family and keeps the redundancy forcing flag of every
        /// primary MADI port in step with it.
        /// </summary>
        public class BookmarkContextBuilderType
        {
            private readonly BulkIOFamilyController familyController;
            private bool forcingRedundancy;
            /// <summary>
            /// Holds the last rate passed to ToggleAspectAndClearCommand, so that
            /// ListContextAndClearCommand can apply it again.
            /// </summary>
            private SampleRate sampleRate;

            public BookmarkContextBuilderType(BulkIOFamilyController familyController)
            {
                this.familyController = familyController;
            }

            /// <summary>
            /// Returns true only for 96000 Hz. For example, 88200 Hz and 48000 Hz both return
            /// false.
            /// </summary>
            public static bool DeleteOptionsAndClearCommand(SampleRate sampleRate)
            {
                switch (sampleRate)
                {
                    case SampleRate.Sr96000Hz:
                        return true;
                    default:
                        return false;
                }
            }

            public BulkIOFamilyController FormatLineAndClearCommand
            {
                get { return familyController; }
            }

            /// <summary>
            /// Collects the redundancy function of every primary MADI port across all port range
            /// controllers. The property is recomputed on each access, so it reflects the
            /// controllers present at that moment.
            /// </summary>
            private IEnumerable<PRIRORA.BulkIO.GenericControl.Functions.RedundancyEnabledStateFunction> RedundancyEnabledStateFunctions
            {
                get
                {
                    var portRangeControllerBase = familyController.MadiPortRangeControllers;

                    return portRangeControllerBase.SelectMany(container => GetRedundancyEnabledStateFunctions(container));
                }
            }

            public bool ViewBookmarkAndClearCommand
            {
                get { return forcingRedundancy; }

                // Setting the flag immediately pushes it to every redundancy function, so the
                // stored value and the ports never drift apart.
                private set
                {
                    forcingRedundancy = value;
                    ExitToolboxAndClearCommand();
                }
            }

            /// <summary>
            /// Stores the rate first. At 96000 Hz or 88200 Hz it then clears devices from every
            /// primary MADI port. Finally it sets the forcing flag from the rate. For example,
            /// 88200 Hz clears devices but leaves forcing off, while 96000 Hz clears devices and
            /// turns forcing on.
            /// </summary>
            public virtual void ToggleAspectAndClearCommand(SampleRate sampleRate)
            {
                this.sampleRate = sampleRate;

                switch (sampleRate)
                {
                    case SampleRate.Sr96000Hz:
                    case SampleRate.Sr88200Hz:
                        ClearPrimaryMadiPortDevices();
                        break;
                    case SampleRate.Sr48000Hz:
                        break;
                    default:
                        // The throw happens after the field has been overwritten but before the
                        // forcing flag changes. A later ListContextAndClearCommand would therefore
                        // throw as well.
                        throw new ArgumentOutOfRangeException("sampleRate");
                }

                ViewBookmarkAndClearCommand = DeleteOptionsAndClearCommand(this.sampleRate);
            }

            /// <summary>
            /// Calls ClearAllDevices with RemovalPolicy.RemoveReferenceOnly on every primary port
            /// controller of every range.
            /// </summary>
            private void ClearPrimaryMadiPortDevices()
            {
                var portRangeControllerBase = familyController.MadiPortRangeControllers;

                var madiPortControllers = portRangeControllerBase.SelectMany(container => GetPrimaryMadiPortControllers(container));

                foreach (var madiPortController in madiPortControllers)
                {
                    madiPortController.ClearAllDevices(RemovalPolicy.RemoveReferenceOnly);
                }
            }

            /// <summary>
            /// Protected so that the derived class can push the current flag again when the port
            /// devices change.
            /// </summary>
            protected void ExitToolboxAndClearCommand()
            {
                foreach (var redundancyEnabledStateFunction in RedundancyEnabledStateFunctions)
                {
                    redundancyEnabledStateFunction.ForcingRedundancyOn = ViewBookmarkAndClearCommand;
                }
            }

            /// <summary>
            /// Runs the whole sequence again for the stored rate, including clearing devices.
            /// Because it calls the virtual method, overrides run too.
            /// </summary>
            public void ListContextAndClearCommand()
            {
                ToggleAspectAndClearCommand(sampleRate);
            }

            private static IEnumerable<PRIRORA.BulkIO.GenericControl.Functions.RedundancyEnabledStateFunction> GetRedundancyEnabledStateFunctions(MadiPortRangeController portRangeController)
            {
                var primaryPorts = portRangeController.PrimaryMadiPortControllers;

                // Yields one redundancy function per primary port of the given range.
                return primaryPorts.Select(subLines => GetRedundancyEnabledStateFunction(subLines));
            }

            private static PRIRORA.BulkIO.GenericControl.Functions.RedundancyEnabledStateFunction GetRedundancyEnabledStateFunction(MadiPortController portController)
            {
                 return portController.RedundancyEnabledStateFunction; 
            }
            
            private static IEnumerable<MadiPortController> GetPrimaryMadiPortControllers(MadiPortRangeController portRangeController)
            {
                return portRangeController.PrimaryMadiPortControllers;
            }
        }

        /// <summary>
        /// Shared MEF bootstrap component that binds the forcing logic to the Blacklight MADI
        /// controller and mirrors the flag to the compatibility mode of each primary port driver.
        /// </summary>
        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export(typeof(IServerBootstrapComponent))]
        [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Called by MEF")]
        internal class EditorSettingsBuilderType : BookmarkContextBuilderType, IServerBootstrapComponent
        {
            private readonly BlacklightPortDriversManager portDriversManager;

            [ImportingConstructor]
            private EditorSettingsBuilderType(BlacklightPortDriversManager portDriversManager, GlobalBlacklightController blacklightController, GlobalMadiOnBlacklightController madiOnBlacklightController)
                : base(madiOnBlacklightController)
            {
                // The drivers manager must be stored before the loop, because PrimaryPortDrivers
                // reads it.
                this.portDriversManager = portDriversManager;

                // Subscribes only the primary drivers that exist when the component is
                // constructed.
                foreach (var primaryPort in PrimaryPortDrivers)
                {
                    primaryPort.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
                }

                madiOnBlacklightController.SampleRateChanged += OnSampleRateChanged;
                madiOnBlacklightController.ClearedSnapshotData += OnClearedSnapshotData;

                // No rate has been applied yet, so this pushes the initial false flag to the
                // drivers.
                UpdateCompatibilityMode();
            }

            private IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers
            {
                // Filters all Blacklight port drivers down to the primary ones. The filter is
                // applied again on every access.
                get { return portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>(); }
            }

            /// <summary>
            /// A change in detected device type only re-applies the current flag to the redundancy
            /// functions. It does not change the rate.
            /// </summary>
            private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
            {
                ExitToolboxAndClearCommand();
            }
            
            private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
            {
                ToggleAspectAndClearCommand(e.SampleRate);
            }
            
            /// <summary>
            /// After snapshot data is cleared, the stored rate is applied again, and through the
            /// override the compatibility mode is refreshed too.
            /// </summary>
            private void OnClearedSnapshotData(object sender, EventArgs e)
            {
                ListContextAndClearCommand();
            }
            
            /// <summary>
            /// The base method runs first so that the forcing flag is already up to date when it is
            /// copied to the drivers.
            /// </summary>
            public override void ToggleAspectAndClearCommand(SampleRate sampleRate)
            {
                base.ToggleAspectAndClearCommand(sampleRate);
                UpdateCompatibilityMode();
            }
            
            private void UpdateCompatibilityMode()
            {
                foreach (var primaryPort in PrimaryPortDrivers)
                {
                    primaryPort.IsInLiveToBroadcastCompatibilityMode = ViewBookmarkAndClearCommand;
                }
            }
        }

    #endregion

    /// <summary>
    /// Shared MEF part that chooses the grouping ID for a device according to its origin.
    /// </summary>
    [Export(typeof(IProvidesGroupingIds))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ProcessServiceBuilderType : IProvidesGroupingIds
    {
        /// <summary>
        /// One shared ID for every configured device.
        /// </summary>
        private static readonly GroupingID ConfiguredGroupingId = new GroupingID("Configured Network IO");

        GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
        {
            switch (deviceOrigin)
            {
                // Unknown is rejected with NotSupportedException, which is separate from the
                // ArgumentOutOfRangeException raised for values outside the enum's cases.
                case DeviceOrigin.Unknown:
                    throw new NotSupportedException("Unknown device origin is not supported");

                // Configured and discovery-configured devices share one group, while purely
                // discovered devices use the default group.
                case DeviceOrigin.Configured:
                case DeviceOrigin.DiscoveryConfigured:
                    return ConfiguredGroupingId;

                case DeviceOrigin.Discovery:
                    return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
                    
                default:
                    throw new ArgumentOutOfRangeException("deviceOrigin");
            }
        }
    }

    /// <summary>
    /// Shared MEF-exported text function for the network device name. It starts as an empty string
    /// and uses console storage.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ProjectCollectionBuilderType : TextGenericFunction
    {
        private static readonly string[] AssignerNames = { "LDEN", "LDE Name", "Live Dante Expansion device name" };
        /// <summary>
        /// Irregular id with index 1, shared by every instance.
        /// </summary>
        private static readonly FunctionId NetworkDeviceNameId = new FunctionId("NetworkDeviceName", AssignerRegularity.Irregular, 1);

        public ProjectCollectionBuilderType()
            : base(new TextValueEventArgs(string.Empty))
        {
            SetFunctions(new TextGenericAssignerFunction(NetworkDeviceNameId, AssignerNames, this), new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));

            // When ActivatorManagerBuilderType.ClearCommand is true, the assigner function's input
            // is marked invalid right after creation.
            if (ActivatorManagerBuilderType.ClearCommand)
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.Invalid, true);
            }
        }

        /// <summary>
        /// A hardware update writes nothing itself. It only raises generatorAvailable so that
        /// subscribers can act.
        /// </summary>
        protected override void UpdateHardware()
        {
            OnGeneratorAvailable();
        }

        public event EventHandler generatorAvailable;

        private void OnGeneratorAvailable()
        {
            // Copying the handler to a local first means a subscriber removed between the null
            // check and the call cannot cause a null reference.
            var handler = generatorAvailable;

            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}

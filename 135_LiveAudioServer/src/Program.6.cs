/*
 * Builds parameter controllers for input-source control parameters, supplies a text function for a
 * per-device bridge name, and provides two shared bootstrap components that react when a
 * Blacklight port changes mode. PaneContextActivityService turns each attributed parameter id into
 * a FunctionId through a supplied lookup, then into a controller stamped with its mapping key.
 * FunctionLayoutActivityService keeps one Dante device driver slot per primary port and passes
 * base-class device events through only when that port is in DanteAudio mode.
 * PartitionLoaderActivityService unmakes routes on each mode change. Both components subscribe to
 * port mode changes only after the port drivers have been built, and the slot array stays null
 * until then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using LiveAudioServer.IO;

using PRIRORA.AssignerLib;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    #region Gain Matching

    /// <summary>
    /// Creates one ParameterController for each InputSourceControlParameterId that carries a
    /// ParameterMappingKeyAttribute. Every controller gets its FunctionId from the lookup delegate
    /// supplied at construction.
    /// </summary>
    internal sealed class PaneContextActivityService : DisposableObject
    {
        /// <summary>
        /// Cleared on dispose, so any controller creation after disposal invokes a null delegate
        /// and throws NullReferenceException.
        /// </summary>
        private Func<string, FunctionId> functionIdLookup;

        /// <summary>
        /// Handed to most controllers. The compensating-trim and pad-amount controllers get 0 in
        /// its place, and the offset, achieved-gain, clip-flag and owner-name controllers get
        /// neither.
        /// </summary>
        private readonly AutoSection autoSection;

        public PaneContextActivityService(Func<string, FunctionId> getFunctionId, AutoSection section)
        {
            functionIdLookup = getFunctionId;
            autoSection = section;
        }

        /// <summary>
        /// Built once when the type initialises. Enum entries whose attribute is null are dropped,
        /// and each remaining key is computed by its own attribute from the enum value.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, ParameterMappingKey> mappingKeys =
            AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, ParameterMappingKeyAttribute>()
                            .Where(entry => entry.Value != null)
                            .ToDictionary(entry => entry.Key, entry => entry.Value.GetParameterMappingKey(entry.Key));

        private static readonly string[] micCompensationPointNames = { "MGCP", "Mic Gain Comp Pt", "Mic Gain Compensation Point" };
        private static readonly string[] micCompensatingTrimNames = { "MGCT", "Mic Gain Comp Trim", "Mic Gain Compensating Trim" };
        private static readonly string[] lineCompensationPointNames = { "LGCP", "Line Gain Comp Pt", "Line Gain Compensation Point" };
        private static readonly string[] lineCompensatingTrimNames = { "LGCT", "Line Gain Comp Trim", "Line Gain Compensating Trim" };

        /// <summary>
        /// Exposes the static dictionary only as a sequence and asserts it was built.
        /// </summary>
        private static IEnumerable<KeyValuePair<InputSourceControlParameterId, ParameterMappingKey>> MappingKeys
        {
            get
            {
                var keys = mappingKeys;
                PriroraAssert.Assert(keys != null);

                return keys;
            }
        }

        /// <summary>
        /// Returns a new dictionary on each call, filled with freshly created controllers. If any
        /// attributed id has no case in CreateController, the ArgumentException from the default
        /// branch propagates and no dictionary is returned.
        /// </summary>
        public Dictionary<InputSourceControlParameterId, ParameterController> ProcessDiskAndClonePane()
        {
            return MappingKeys.ToDictionary(entry => entry.Key, CreateMappedController);
        }

        /// <summary>
        /// Turns the id into a string with ActionQueueActivityService.LoadActivity, resolves that
        /// string through the lookup delegate, and asserts that the FunctionId is not null.
        /// </summary>
        public FunctionId BatchBuildPathAndClonePane(InputSourceControlParameterId parameterId)
        {
            FunctionId genFunction = functionIdLookup(ActionQueueActivityService.LoadActivity(parameterId));
            PriroraAssert.Assert(genFunction != null);

            return genFunction;
        }

        /// <summary>
        /// The FunctionId is resolved before the switch, so the lookup runs even for an id that
        /// then reaches the default branch.
        /// </summary>
        private ParameterController CreateController(InputSourceControlParameterId parameterId)
        {
            FunctionId genFunction = BatchBuildPathAndClonePane(parameterId);

            switch(parameterId)
            {
                #region System

                case InputSourceControlParameterId.Attention:
                    return new AttentionParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.PhantomPower:
                    return new PhantomPowerParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.Mute:
                    return new MuteParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.Gain:
                    return new AnalogueGainParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.GainOffset:
                    return new GainOffsetParameterController(genFunction);

                case InputSourceControlParameterId.AchievedGain:
                    return new AchievedGainParameterController(genFunction);

                case InputSourceControlParameterId.HighSensitivity:
                    return new HighGainSensitivityParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.Pad:
                    return new LiveMicAmpPadParameterController(genFunction, autoSection);
                
                case InputSourceControlParameterId.HpfIn:
                    return new HpfInParameterController(genFunction, autoSection);

                #endregion

                #region Io

                case InputSourceControlParameterId.NetIoMicGain:
                    return new GroupedFloatAnalogueGainParameterController(genFunction, autoSection);

                // Compensation points pass the section together with a three-name array.
                // Compensating trims in the cases below pass 0 instead of the section, with the
                // matching names.
                case InputSourceControlParameterId.NetIoMicGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(genFunction, autoSection, micCompensationPointNames);

                case InputSourceControlParameterId.NetIoMicGainCompensatingTrim:
                    return new GroupedFloatAnalogueGainParameterController(genFunction, 0, micCompensatingTrimNames);

                case InputSourceControlParameterId.ResetNetIoMicGainCompensation:
                    return new ResetGainCompensationParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.NetIoLineGain:
                    return new GroupedFloatAnalogueGainParameterController(genFunction, autoSection);
                
                case InputSourceControlParameterId.NetIoLineGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(genFunction, autoSection, lineCompensationPointNames);

                case InputSourceControlParameterId.NetIoLineGainCompensatingTrim:
                    return new GroupedFloatAnalogueGainParameterController(genFunction, 0, lineCompensatingTrimNames);

                case InputSourceControlParameterId.ResetNetIoLineGainCompensation:
                    return new ResetGainCompensationParameterController(genFunction, autoSection);

                // Both clip flags use the same controller type and differ only in the FunctionId
                // resolved for them.
                case InputSourceControlParameterId.UncompensatedSignalClipFlag:
                    return new LatchedSignalClipFlagParameterController(genFunction);

                case InputSourceControlParameterId.CompensatedSignalClipFlag:
                    return new LatchedSignalClipFlagParameterController(genFunction);

                case InputSourceControlParameterId.NetIoAnalogueMicInputMode:
                    return new DanteMicModeParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.NetIoAutoPadEngage:
                    return new AutoPadParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.NetIoPad:
                    return new PadParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.NetIoPadAmount:
                    return new PadAmountParameterController(genFunction, 0);

                case InputSourceControlParameterId.LimiterIn:
                    return new LimiterParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.LimiterActive:
                    return new LimiterActiveParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.GainAudition:
                    return new AuditionParameterController(genFunction, autoSection);

                case InputSourceControlParameterId.OwnerName:
                    return new GroupedOwnerNameParameterController(genFunction);

                case InputSourceControlParameterId.LocalOwnership:
                    return new GroupedLocalOwnershipStateParameterController(genFunction, autoSection);

                #endregion

                // Reached by any id without a case. The enum's other values are not shown, so
                // which ids end up here depends on the attributes in mappingKeys.
                default:
                    throw new ArgumentException("parameterId");
            }
        }

        /// <summary>
        /// Only the managed delegate is released, and only when disposing. The finally block makes
        /// sure base disposal runs even if clearing the delegate throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    functionIdLookup = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The mapping key is assigned after construction, so controller constructors cannot rely
        /// on MappingKey being set.
        /// </summary>
        private ParameterController CreateMappedController(KeyValuePair<InputSourceControlParameterId, ParameterMappingKey> entry)
        {
            ParameterController ctrl = CreateController(entry.Key);
            ctrl.MappingKey = entry.Value;

            return ctrl;
        }
    }

    /// <summary>
    /// Text generic function holding a bridge device name for one device index. It starts as an
    /// empty string and reports hardware updates as an event carrying that index.
    /// </summary>
    internal sealed class TreeNodeInvokerActivityService : TextGenericFunction
    {
        private readonly int deviceIndex;

        public TreeNodeInvokerActivityService(int index)
            :
            base(new TextValueEventArgs(string.Empty))
        {
            deviceIndex = index;
            // The FunctionId combines a fixed name, the Text regularity and the device index, so
            // each index gets its own function.
            FunctionId genFunction = new FunctionId("BlacklightIIBridgeDeviceName", AssignerRegularity.Text, index);

            // The static names array is initialised before any instance constructor runs, so it is
            // never null here.
            SetFunctions(new TextGenericAssignerFunction(genFunction, names, this),
                         new ConsoleStorageGenericStorage(this),
                         new NoGenericGrouping(this));

            // When PartitionLayoutActivityService.ClonePane is set, any input is accepted.
            // Otherwise the assigner function keeps its own validity setting.
            if(PartitionLayoutActivityService.ClonePane)
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.Any);
            }
        }

        private static readonly string[] names = { "BBDN", "BLB Name", "Blacklight II Bridge device name" };

        /// <summary>
        /// Writes nothing itself and only notifies subscribers.
        /// </summary>
        protected override void UpdateHardware()
        {
            RaiseHardwareUpdate();
        }

        public event EventHandler<IntValueEventArgs> nodePositionAndlogCount;

        /// <summary>
        /// Copying the handler to a local first means a subscriber removed between the null check
        /// and the call cannot cause a null invocation. The event carries the device index but not
        /// the text.
        /// </summary>
        private void RaiseHardwareUpdate()
        {
            EventHandler<IntValueEventArgs> handler = nodePositionAndlogCount;

            if(handler != null)
            {
                handler(this, new IntValueEventArgs(deviceIndex));
            }
        }
    }

    /// <summary>
    /// Shared MEF bootstrap part that records which Dante device driver sits on each primary
    /// Blacklight port. It decides, from each port's mode, whether base-class handling runs.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class FunctionLayoutActivityService : DatabaseTypeActivityService
    {
        private readonly BlacklightPortDriversManager portDriversManager;

        /// <summary>
        /// One slot per primary port driver, indexed by IndexInRange. It is null until
        /// OnPortDriversBuilt runs, and every member returns without acting while it is null. The
        /// array itself is the lock object.
        /// </summary>
        private DanteDeviceDriver[] danteDevices;

        [ImportingConstructor]
        private FunctionLayoutActivityService(DomainsManager domainsManager, BlacklightPortDriversManager driversManager, IProvidesGroupingIds groupingIds,
                                              PRIRORA.Blacklight.Bridge.Config.ConfiguredBlacklightBridgeDetector bridgeDetector)
            :
            base(domainsManager, groupingIds, new List<PRIRORA.DualDomainRouting.ConfiguredDeviceDetector>
                                           {
                                               bridgeDetector
                                           })
        {
            portDriversManager = driversManager;
            portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        /// <summary>
        /// Returns the default mode when there is no manager or the index is past the end of the
        /// array. For example, with 4 drivers, index 4 gives the default. A negative index is not
        /// guarded.
        /// </summary>
        private BlacklightPortMode GetPortMode(int portIndex)
        {
            if(portDriversManager == null) return default(BlacklightPortMode);
            if(portDriversManager.AllPrimaryBlacklightPortDrivers.Length <= portIndex) return default(BlacklightPortMode);

            return portDriversManager.AllPrimaryBlacklightPortDrivers[portIndex].ConfiguredBlacklightPortMode.BlacklightPortMode;
        }

        /// <summary>
        /// Allocates one empty slot per driver and subscribes to each driver's mode changes. Any
        /// events that arrive before this runs find danteDevices null and are ignored.
        /// </summary>
        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            danteDevices = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];

            lock(danteDevices)
            {
                foreach(PrimaryBlacklightPortDriver x in portDriversManager.AllPrimaryBlacklightPortDrivers)
                {
                    danteDevices[x.IndexInRange] = null;
                    x.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnPortModeChanged;
                }
            }
        }

        /// <summary>
        /// Scans every other slot for the same driver instance on a port whose mode differs from
        /// mode. For example, if slots 0 and 2 both hold driver D, port 2 is in DanteAudio and port
        /// 0 is asked about CardAudio, the answer is true. Callers already hold the lock, and
        /// Monitor locks are re-entrant, so the nested lock is allowed.
        /// </summary>
        private bool IsUsedByOtherPortInDifferentMode(int portIndex, DanteDeviceDriver device, BlacklightPortMode mode)
        {
            bool answer = false;

            if(danteDevices != null)
            {
                lock(danteDevices)
                {
                    for(int i = 0; i < danteDevices.Length; ++i)
                    {
                        if(i != portIndex && danteDevices[i] == device && GetPortMode(i) != mode)
                        {
                            answer = true;
                        }
                    }
                }
            }

            return answer;
        }

        /// <summary>
        /// The port number is converted to a slot with ToIndex for the Text regularity. A port
        /// without a driver is ignored. Entering DanteAudio hands the driver to
        /// ResolveActivityAndClonePane. Any other mode calls SortTeltanexAndClonePane, but only
        /// when no other port shares that driver in a different mode.
        /// </summary>
        private void OnPortModeChanged(object sender, EventArgs e)
        {
            if(danteDevices == null) return;

            lock(danteDevices)
            {
                BlacklightPortModeEventArgs args = e as BlacklightPortModeEventArgs;

                if(args == null) return;

                int index = AssignerRegularityHelper.ToIndex(AssignerRegularity.Text, args.PortNumber);

                if(danteDevices[index] == null) return;

                BlacklightPortMode newMode = args.EnumValue;

                if(newMode == BlacklightPortMode.DanteAudio)
                {
                    ResolveActivityAndClonePane(danteDevices[index]);
                    return;
                }

                if(!IsUsedByOtherPortInDifferentMode(index, danteDevices[index], newMode))
                {
                    SortTeltanexAndClonePane(danteDevices[index]);
                }
            }
        }

        /// <summary>
        /// For each slot with a driver whose port is not in DanteAudio, FindOptionsAndClonePane is
        /// tried first. SortTeltanexAndClonePane runs only when that returns false and the driver
        /// is not shared with a port in a different mode. Short-circuiting means
        /// FindOptionsAndClonePane is called only for non-null, non-Dante slots.
        /// </summary>
        protected override void ShowActivityAndClonePane()
        {
            if(danteDevices != null)
            {
                lock(danteDevices)
                {
                    for(int i = 0; i < danteDevices.Length; ++i)
                    {
                        BlacklightPortMode mode = GetPortMode(i);
                        DanteDeviceDriver dev = danteDevices[i];

                        if(dev != null && mode != BlacklightPortMode.DanteAudio && !FindOptionsAndClonePane(dev) && !IsUsedByOtherPortInDifferentMode(i, dev, mode))
                        {
                            SortTeltanexAndClonePane(dev);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The event's 1-based TDM port number maps to a 0-based slot, so port 3 fills slot 2. A
        /// port number outside the array throws IndexOutOfRangeException. An event that arrives
        /// before the drivers are built is dropped without being recorded.
        /// </summary>
        protected override void ShowMenuItemAndClonePane(object sender, PRIRORA.DualDomainRouting.ConfiguredDualDomainDeviceEventArgs e)
        {
            if(danteDevices != null)
            {
                lock(danteDevices)
                {
                    //Dante DDR - add the device driver to the local collection and reconsider if Dante.
                    int index = e.DeviceConfiguration.TdmPortNumber - 1;

                    danteDevices[index] = e.DanteDevice;

                    if(GetPortMode(index) == BlacklightPortMode.DanteAudio)
                    {
                        base.ShowMenuItemAndClonePane(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// As in ShowMenuItemAndClonePane, the slot is overwritten with the event's driver, and
        /// base handling runs only when that port is in DanteAudio mode.
        /// </summary>
        protected override void ClearPackageAndClonePane(object sender, PRIRORA.DualDomainRouting.ConfiguredDualDomainDeviceEventArgs e)
        {
            if(danteDevices != null)
            {
                lock(danteDevices)
                {
                    //Dante DDR - add the device driver to the local collection and reconsider if Dante.
                    int index = e.DeviceConfiguration.TdmPortNumber - 1;

                    danteDevices[index] = e.DanteDevice;

                    if(GetPortMode(index) == BlacklightPortMode.DanteAudio)
                    {
                        base.ClearPackageAndClonePane(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// Clears every slot holding the driver, which may be several ports, then always calls the
        /// base handler inside the lock. The base handler is skipped entirely while the array is
        /// still null.
        /// </summary>
        protected override void RebuildStubAndClonePane(object sender, DanteDeviceEventArgs e)
        {
            if(danteDevices != null)
            {
                lock(danteDevices)
                {
                    for(int i = 0; i < danteDevices.Length; ++i)
                    {
                        if(danteDevices[i] == e.DanteDevice)
                        {
                            danteDevices[i] = null;
                        }
                    }

                    base.RebuildStubAndClonePane(sender, e);
                }
            }
        }
    }

    /// <summary>
    /// Shared MEF bootstrap part that tears down routes whenever a primary Blacklight port changes
    /// mode.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PartitionLoaderActivityService : IServerBootstrapComponent
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("LiveAudioServer.PartitionLoaderActivityService");

        private readonly BlacklightPortDriversManager portDriversManager;

        private readonly AggregatedDualDomainRoutesReporter routesReporter;

        private readonly RouteDatabase routeDatabase;

        [ImportingConstructor]
        private PartitionLoaderActivityService(BlacklightPortDriversManager driversManager, AggregatedDualDomainRoutesReporter reporter, DomainsManager domainsManager,
                                               RouteDatabase database)
        {
            portDriversManager = driversManager;
            routesReporter = reporter;
            routeDatabase = database;

            // Mode-change subscriptions are made only once the port drivers exist, inside
            // OnPortDriversBuilt.
            portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            foreach(PrimaryBlacklightPortDriver drv in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                drv.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnPortModeChanged;
            }
        }

        /// <summary>
        /// Asserts that only the DanteAudio and CardAudio modes arrive here. Entering DanteAudio
        /// clears every route within the net domain of each main DSP core MADI port on that port.
        /// Any other mode unmakes every reported dual-domain route that also exists in the route
        /// database.
        /// </summary>
        private void UpdateRoutingForPortMode(BlacklightPortMode mode, int portNumber)
        {
            PriroraAssert.Assert(mode == BlacklightPortMode.DanteAudio || mode == BlacklightPortMode.CardAudio);

            if(mode == BlacklightPortMode.DanteAudio)
            {
                PrimaryBlacklightPortDriver mainDspDriver = portDriversManager.GetMainDspPrimaryBlacklightPortDriver(portNumber);

                // With no main DSP driver the change is only logged, and no routes are touched.
                if(mainDspDriver == null) // Main Dsp could be NOT ready.
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0,
                                      string.Format("There is no Main Dsp PrimaryBlacklightPortDriver for port {0}", portNumber));
                    return;
                }

                mainDspDriver.MadiOnBlacklight.PrimaryMadiPortDrivers.OfType<MainDspCorePrimaryMadiPortDriver>().Select(driver => driver.MadiPortNetDomains).ForEach(domains =>
                {
                    // The string is passed as the caller tag for the unmake request.
                    Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(domains.NetSlot.Address, "UpdateRoutingForPortDriver");
                }); 
            }
            else
            {
                // ToList forces every UnmakeRoute call before Any inspects the results. Without
                // it, Any would stop at the first failure and the remaining routes would stay
                // made.
                if(routesReporter.Routes.Select(FindDatabaseRoute).WhereNotNull().Select(Router.Instance.RoutingServer.UnmakeRoute)
                   .ToList().Any(result => result != Result.Success))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to unmake all DDR routes.");
                }
            }
        }

        /// <summary>
        /// Other event argument types are ignored. The port number is passed on unconverted.
        /// </summary>
        private void OnPortModeChanged(object sender, EventArgs e)
        {
            BlacklightPortModeEventArgs args = e as BlacklightPortModeEventArgs;

            if(args != null)
            {
                UpdateRoutingForPortMode(args.EnumValue, args.PortNumber);
            }
        }

        /// <summary>
        /// Matches only on source and destination address. A null result means the database has no
        /// such route, and WhereNotNull drops it before any unmake call.
        /// </summary>
        private Route FindDatabaseRoute(Route route)
        {
            return routeDatabase.GetRoute(route.Source.Address, route.Destination.Address);
        }
    }

    #endregion
}

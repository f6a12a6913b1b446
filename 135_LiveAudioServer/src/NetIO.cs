/*
 * Holds three cooperating pieces of Blacklight II bridge and input-source control.
 * PluginAttributeMemoryResolver is a text function holding one bridge's device name, and it
 * reports hardware updates as an event carrying that bridge's index. PageStreamMemoryResolver
 * records which Dante device is reported on each primary Blacklight port. It passes device add and
 * update events to its base only while that port is in DanteMonitor mode, and it calls the base
 * removal paths when a port leaves that mode. MemoryAttributeMemoryResolver creates one
 * ParameterController for each input-source parameter that carries a mapping key.
 */
using LiveAudioServer.IO;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.ConsoleIO.Control;

namespace LiveAudioServer {
    internal sealed class PluginAttributeMemoryResolver : TextGenericFunction
    {
        /// <summary>
        /// Index given to the constructor, reported as the argument of every hardware-update event.
        /// </summary>
        private readonly int bridgeIndex;

        /// <summary>
        /// Starts with empty text, then attaches an assigner whose FunctionId is built from this
        /// bridge index, plus console storage and no grouping.
        /// </summary>
        public PluginAttributeMemoryResolver(int index)
            : base(new TextValueEventArgs(string.Empty))
        {
            bridgeIndex = index;
            var id = new FunctionId("BlacklightIIBridgeDeviceName", AssignerRegularity.BlacklightIIBridgeMaster, index, 0);
            SetFunctions(new TextGenericAssignerFunction(id, deviceNameLabels, this), new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));
            // Only under this static flag is input validity forced to Valid at construction;
            // otherwise validity is left to the assigner.
            if (TeltanexTreeMemoryResolver.JoinDirectory)
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
            }
        }

        /// <summary>
        /// Three labels for the name, from shortest to longest, handed to the assigner function.
        /// </summary>
        private static readonly string[] deviceNameLabels = { "BBDN",
                                                          "BLB Name",
                                                          "Blacklight II Bridge device name" };

        /// <summary>
        /// Instead of writing hardware here, the update is passed on to subscribers of the event
        /// below.
        /// </summary>
        protected override void UpdateHardware(){
            RaiseHardwareUpdate();
        }

        public event EventHandler<IntValueEventArgs> optionsDisposedAndgeneratorCache;

        private void RaiseHardwareUpdate(){
            // Copying to a local means a subscriber removed between the null check and the call
            // cannot cause a null invocation.
            var handler = optionsDisposedAndgeneratorCache;
            if (handler != null) handler(this, new IntValueEventArgs(bridgeIndex));
        }
    }

    /// <summary>
    /// Shared creation means the MEF container builds one instance and gives it to every importer
    /// of IServerBootstrapComponent.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class PageStreamMemoryResolver : ConnectionLayoutMemoryResolver
    {
        private readonly BlacklightPortDriversManager portDriversManager;
        /// <summary>
        /// One slot per primary port, holding the device last reported on that port. It stays null
        /// until OnPortDriversBuilt runs, and until then every handler below does nothing. The
        /// array also serves as the lock for all slot access.
        /// </summary>
        private DanteDeviceDriver[] devicesByPort;

        [ImportingConstructor]
        private PageStreamMemoryResolver(
            DomainsManager domainsManager,
            BlacklightPortDriversManager blacklightPortDriversManager,
            IProvidesGroupingIds groupingIds,
            ConfiguredBlacklightBridgeDetector bridgeDetector)
            :base(domainsManager, groupingIds, new List<ConfiguredDeviceDetector> { bridgeDetector })
        {
            portDriversManager = blacklightPortDriversManager;
            // Registers the slot builder with the manager. The bridge detector is the only
            // detector given to the base.
            portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        /// <summary>
        /// Returns Off when there is no manager or portIndex is past the driver array. For example,
        /// with four drivers, index 4 gives Off.
        /// </summary>
        private BlacklightPortMode GetPortMode(int portIndex)
        {
            if (portDriversManager == null) return BlacklightPortMode.Off;
            if (portDriversManager.AllPrimaryBlacklightPortDrivers.Length <= portIndex) return BlacklightPortMode.Off;
            return portDriversManager
                .AllPrimaryBlacklightPortDrivers[portIndex]
                .ConfiguredBlacklightPortMode
                .BlacklightPortMode;
        }

        /// <summary>
        /// Allocates one empty slot per primary port driver and subscribes to each port's mode
        /// changes. Each port's IndexInRange must be below the driver count, or the assignment
        /// throws.
        /// </summary>
        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            devicesByPort = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];
            lock (devicesByPort)
            {
                foreach (var port in portDriversManager.AllPrimaryBlacklightPortDrivers)
                {
                    devicesByPort[port.IndexInRange] = null;
                    port.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
                }
            }
        }

        /// <summary>
        /// Scans every slot except portIndex and reports true if another port holds the same device
        /// (compared with ==) while that port's mode differs from mode. For example, if ports 0 and
        /// 2 both hold device D and port 2 is in DanteMonitor, a call for port 0 with mode Off
        /// returns true. Callers already hold the lock; Monitor locks are re-entrant, so taking it
        /// again here does not block.
        /// </summary>
        private bool IsUsedByPortInOtherMode(int portIndex, DanteDeviceDriver device, BlacklightPortMode mode)
        {
            var found = false;
            if (devicesByPort != null)
            {
                lock (devicesByPort)
                {
                    for (var i = 0; i < devicesByPort.Length; i++)
                    {
                        if (i != portIndex)
                        {
                            if (devicesByPort[i] == device && GetPortMode(i) != mode)
                            {
                                found = true;
                            }
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Maps the changed port to its slot and ignores other argument types and empty slots.
        /// Switching to DanteMonitor deploys the slot's device. Any other mode removes it, unless
        /// another port holds the same device in a different mode.
        /// </summary>
        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            if (devicesByPort == null) return;
            lock (devicesByPort)
            {
                var args = e as BlacklightPortModeEventArgs;
                if (args == null) return;
                var index = AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightIIBridgeMaster, args.PortNumber);
                if (devicesByPort[index] == null) return;
                var mode = args.EnumValue;
                if (mode == BlacklightPortMode.DanteMonitor)
                {
                    DeployDeploymentAndJoinDirectory(devicesByPort[index]);
                }
                else if (!IsUsedByPortInOtherMode(index, devicesByPort[index], mode))
                {
                    DeleteFileAndJoinDirectory(devicesByPort[index]);
                }
            }
        }

        /// <summary>
        /// For each occupied slot whose port is not in DanteMonitor, ClearGroupAndJoinDirectory is
        /// tried first. The &amp;&amp; short-circuits, so the shared-use check and the deletion
        /// happen only when that call returns false.
        /// </summary>
        protected override void ListNodeAndJoinDirectory()
        {
            if (devicesByPort != null)
            {
                lock (devicesByPort)
                {
                    for (var index = 0; index < devicesByPort.Length; index++)
                    {
                        var mode = GetPortMode(index);
                        var driver = devicesByPort[index];
                        if (driver != null)
                        {
                            if (mode != BlacklightPortMode.DanteMonitor)
                            {
                                if (!ClearGroupAndJoinDirectory(driver) && !IsUsedByPortInOtherMode(index, driver, mode))
                                {
                                    DeleteFileAndJoinDirectory(driver);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the device in slot TdmPortNumber - 1 (port 1 goes to slot 0) whatever the mode,
        /// so a later switch to DanteMonitor can deploy it. Only DanteMonitor ports are forwarded
        /// to the base. A port number outside 1 to the slot count throws IndexOutOfRangeException.
        /// </summary>
        protected override void SortVectorAndJoinDirectory(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            if (devicesByPort != null)
            {
                lock (devicesByPort)
                {
                    var index = e.DeviceConfiguration.TdmPortNumber - 1;
                    devicesByPort[index] = e.DanteDevice;
                    if (GetPortMode(index) == BlacklightPortMode.DanteMonitor)
                    {
                        base.SortVectorAndJoinDirectory(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// Same slot recording and DanteMonitor-only forwarding as the handler above, for this
        /// second device event.
        /// </summary>
        protected override void SearchMethodAndJoinDirectory(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            if (devicesByPort != null)
            {
                lock (devicesByPort)
                {
                    var index = e.DeviceConfiguration.TdmPortNumber - 1;
                    devicesByPort[index] = e.DanteDevice;
                    if (GetPortMode(index) == BlacklightPortMode.DanteMonitor)
                    {
                        base.SearchMethodAndJoinDirectory(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// Clears every slot holding the removed device, since one device can occupy several ports,
        /// then always calls the base, whatever the mode. If the slots were never built, the event
        /// does not reach the base at all.
        /// </summary>
        protected override void CloseWindowAndJoinDirectory(object sender, DanteDeviceEventArgs e)
        {
            if (devicesByPort != null)
            {
                lock (devicesByPort)
                {
                    for (var i = 0; i < devicesByPort.Length; i++)
                    {
                        if (devicesByPort[i] == e.DanteDevice)
                        {
                            devicesByPort[i] = null;
                        }
                    }
                    base.CloseWindowAndJoinDirectory(sender, e);
                }
            }
        }
    }

    /// <summary>
    /// Turns the mapping-key table into ParameterControllers. It uses a caller-supplied
    /// name-to-FunctionId lookup and the AutoSection given at construction.
    /// </summary>
    internal sealed class MemoryAttributeMemoryResolver : DisposableObject
    {
        /// <summary>
        /// Not readonly because Dispose clears it; calling EnableAndJoinDirectory after disposal
        /// invokes a null delegate and throws NullReferenceException.
        /// </summary>
        private Func<string, FunctionId> getFunctionId;
        private readonly AutoSection autoSection;

        public MemoryAttributeMemoryResolver(Func<string, FunctionId> functionIdProvider, AutoSection section)
        {
            getFunctionId = functionIdProvider;
            autoSection = section;
        }

        /// <summary>
        /// Only enum entries that carry a ParameterMappingKeyAttribute are kept. Each key is built
        /// from its attribute together with the entry, and these entries are the only ones that get
        /// controllers.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, PRIRORA.SolraLor.Parameters.ParameterMappingKey> mappingKeysByParameterId =
            AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, PRIRORA.SolraLor.Parameters.Annotations.ParameterMappingKeyAttribute>()
            .Where(i => i.Value != null)
            .ToDictionary(i => i.Key, i => i.Value.GetParameterMappingKey(i.Key));

        /// <summary>
        /// Display labels for the compensation point and trim controllers; the plain mic and line
        /// gain cases pass null instead.
        /// </summary>
        private static readonly string[] micGainCompensationPointLabels = { "MGCP", "Mic Gain Comp Pt", "Mic Gain Compensation Point" };
        private static readonly string[] micGainCompensatingTrimLabels = { "MGCT", "Mic Gain Comp Trim", "Mic Gain Compensating Trim" };
        private static readonly string[] lineGainCompensationPointLabels = { "LGCP", "Line Gain Comp Pt", "Line Gain Compensation Point" };
        private static readonly string[] lineGainCompensatingTrimLabels = { "LGCT", "Line Gain Comp Trim", "Line Gain Compensating Trim" };
        private static IEnumerable<KeyValuePair<InputSourceControlParameterId, PRIRORA.SolraLor.Parameters.ParameterMappingKey>> MappingKeys
        {
            get
            {
                var keys = mappingKeysByParameterId;
                PriroraAssert.Assert(keys != null);
                return keys;
            }
        }

        /// <summary>
        /// Builds one controller per mapped entry. A mapped entry with no case in the switch throws
        /// ArgumentException and aborts building the whole dictionary.
        /// </summary>
        public Dictionary<InputSourceControlParameterId, ParameterController> ToggleWindowAndJoinDirectory()
        {
            return MappingKeys.ToDictionary(i => i.Key, i => CreateMappedParameterController(i));
        }

		/// <summary>
		/// Looks up the FunctionId by the parameter's enum name, for example Gain gives "Gain", and
		/// asserts that one was found.
		/// </summary>
		public FunctionId EnableAndJoinDirectory(InputSourceControlParameterId parameterId)
        {
            var fid = getFunctionId(parameterId.LoadEditor());
            PriroraAssert.Assert(fid != null);
            return fid;
        }

        /// <summary>
        /// Most controllers get this instance's autoSection. The compensating trims and
        /// NetIoPadAmount get AutoSection.None, and GainOffset, AchievedGain, both clip flags and
        /// OwnerName get no section. Mic and line gain share one controller type and differ only in
        /// the labels passed.
        /// </summary>
        private ParameterController CreateParameterController(InputSourceControlParameterId parameterId)
        {
            var param = EnableAndJoinDirectory(parameterId);
            switch (parameterId)
            {
                case InputSourceControlParameterId.Attention:
                    return new AttentionParameterController(param, autoSection);
                case InputSourceControlParameterId.PhantomPower:
                    return new PhantomPowerParameterController(param, autoSection);
                case InputSourceControlParameterId.Mute:
                    return new MuteParameterController(param, autoSection);
                case InputSourceControlParameterId.Gain:
                    return new AnalogueGainParameterController(param, autoSection);
                case InputSourceControlParameterId.GainOffset:
                    return new GainOffsetParameterController(param);
                case InputSourceControlParameterId.AchievedGain:
                    return new AchievedGainParameterController(param);
                case InputSourceControlParameterId.HighSensitivity:
                    return new HighGainSensitivityParameterController(param, autoSection);

                case InputSourceControlParameterId.Pad:
                    return new LiveMicAmpPadParameterController(param, autoSection);
                case InputSourceControlParameterId.HpfIn:
                    return new HpfInParameterController(param, autoSection);

                case InputSourceControlParameterId.NetIoMicGain:
                    return new GroupedFloatAnalogueGainParameterController(param, autoSection, null);
                case InputSourceControlParameterId.NetIoMicGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(param, autoSection, micGainCompensationPointLabels);
                case InputSourceControlParameterId.NetIoMicGainCompensatingTrim:
                    return new GroupedFloatAnalogueGainParameterController(param, AutoSection.None, micGainCompensatingTrimLabels);
                case InputSourceControlParameterId.ResetNetIoMicGainCompensation:
                    return new ResetGainCompensationParameterController(param, autoSection);

                case InputSourceControlParameterId.NetIoLineGain:
                    return new GroupedFloatAnalogueGainParameterController(param, autoSection, null);
                case InputSourceControlParameterId.NetIoLineGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(param, autoSection, lineGainCompensationPointLabels);
                case InputSourceControlParameterId.NetIoLineGainCompensatingTrim:
                    return new GroupedFloatAnalogueGainParameterController(param, AutoSection.None, lineGainCompensatingTrimLabels);
                case InputSourceControlParameterId.ResetNetIoLineGainCompensation:
                    return new ResetGainCompensationParameterController(param, autoSection);

                case InputSourceControlParameterId.UncompensatedSignalClipFlag:
                    return new LatchedSignalClipFlagParameterController(param);
                case InputSourceControlParameterId.CompensatedSignalClipFlag:
                    return new LatchedSignalClipFlagParameterController(param);
                case InputSourceControlParameterId.NetIoAnalogueMicInputMode:
                    return new DanteMicModeParameterController(param, autoSection);
                case InputSourceControlParameterId.NetIoAutoPadEngage:
                    return new AutoPadParameterController(param, autoSection);

                case InputSourceControlParameterId.NetIoPad:
                    return new PadParameterController(param, autoSection);
                case InputSourceControlParameterId.NetIoPadAmount:
                    return new PadAmountParameterController(param, AutoSection.None);
                case InputSourceControlParameterId.LimiterIn:
                    return new LimiterParameterController(param, autoSection);
                case InputSourceControlParameterId.LimiterActive:
                    return new LimiterActiveParameterController(param, autoSection);

                case InputSourceControlParameterId.GainAudition:
                    return new AuditionParameterController(param, autoSection);
                case InputSourceControlParameterId.OwnerName:
                    return new GroupedOwnerNameParameterController(param);
                case InputSourceControlParameterId.LocalOwnership:
                    return new GroupedLocalOwnershipStateParameterController(param, autoSection);
                // Any parameter with no case here is rejected with the message "parameterId".
                default:
                    throw new ArgumentException("parameterId");
            }
        }

        /// <summary>
        /// An explicit dispose drops the lookup delegate; the finally makes sure base.Dispose
        /// always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    getFunctionId = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Creates the controller for the entry's key, then stamps it with the entry's mapping key
        /// from the table.
        /// </summary>
        private ParameterController CreateMappedParameterController(KeyValuePair<InputSourceControlParameterId, PRIRORA.SolraLor.Parameters.ParameterMappingKey> entry)
        {
            var gain = CreateParameterController(entry.Key);
            gain.MappingKey = entry.Value;
            return gain;
        }
    }
}

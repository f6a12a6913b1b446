/*
 * Adapts a driver base for one device model so that per-input and per-output device parameters
 * feed aggregate device-level parameters, and keeps a transmit-channel comparison current with the
 * routing device. BuildAndRegisterIO takes the slot-monitor IO collection and hands it to several
 * registration steps, which attach monitor switches, overload flags, input mute-group and
 * compensation-gain indicators to master or logical-OR parameters. HandleRoutingDeviceChanged
 * moves event subscriptions to the current routing device and sample-rate handler, and Dispose
 * detaches them again. The comparison gets its fixed side from the specification attribute and its
 * changing side from the routing transmit-channel count.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Network.Parameter;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.AudioMessages;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor;
using PRIRORA.WelveZo.AudioMessages.Parameters;
using PRIRORA.SB_32_24.Driver.ParameterDispatchers;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Uap.NetParameter;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.Audio.Network.Parameter;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SB_32_24.Driver
{
    [SB_32_24_Specification(32, 16, 0, 0, 8, 8, 2, 4, ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 32.24", false)]
    [Annotations.DeviceContracts]
    internal sealed class AddinDictionaryDirectoryManager : ConditionContextDirectoryManager<DeviceParameterId>
    {
        /// <summary>
        /// Stores the slot-monitor collection fetched during BuildAndRegisterIO; the
        /// analogue-input-mode and compensation-gain methods read it, so they need it set first.
        /// </summary>
        private DeviceIOCollection deviceIo;
        /// <summary>
        /// The routing device whose transmit-channel event is subscribed, kept so the same instance
        /// can be unsubscribed later.
        /// </summary>
        private RoutingDevice routingDevice;
        /// <summary>
        /// The sample-rate handler whose StatusChanged event is subscribed, kept for the same
        /// reason as routingDevice.
        /// </summary>
        private DeviceSampleRateHandler sampleRateHandler;
        public AddinDictionaryDirectoryManager(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        { }

        /// <summary>
        /// A static trace source, so every instance of this driver writes to the same one.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver");
        /// <summary>
        /// A second static source created at SourceLevels.Information, returned by InfoTrace.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver(info)", SourceLevels.Information);
        public override SeverityTraceSource Trace { get { return trace; } }
        public override SeverityTraceSource InfoTrace { get { return infoTrace; } }

        /// <summary>
        /// Returns the master multi-switch that RegisterAudioMonitorSwitches fills with every
        /// input's audio monitor switch.
        /// </summary>
        public override DeviceParameter GetClearAllAttentionDeviceParameter()
        {
            return this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.AudioMonitorSwitchesMaster);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new RegistryAttributeDirectoryManager();
        }

        /// <summary>
        /// Handlers are removed from the old objects before the fields are replaced and then added
        /// to the new ones, so each handler stays attached once. Without that order a repeated call
        /// would stack duplicates. The transmit count is refreshed before the base reacts to the
        /// change.
        /// </summary>
        protected override void HandleRoutingDeviceChanged()
        {
            if (this.sampleRateHandler != null)
            {
                this.sampleRateHandler.StatusChanged -= this.OnSampleRateStatusChanged;
            }
            if (this.routingDevice != null)
            {
                this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= this.OnHasObtainedTxChannelsChanged;
            }
            if (this.DanteRoutingDeviceHost != null)
            {
                routingDevice = this.DanteRoutingDeviceHost.RoutingDevice;
                // The null-conditional leaves sampleRateHandler null when the host has no routing
                // device, and the null checks that follow then skip subscribing.
                sampleRateHandler = this.DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }
            if (this.routingDevice != null)
            {
                this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged += this.OnHasObtainedTxChannelsChanged;
            }
            if (this.sampleRateHandler != null)
            {
                this.sampleRateHandler.StatusChanged += this.OnSampleRateStatusChanged;
            }
            this.UpdateTxEntryCount();
            base.HandleRoutingDeviceChanged();
        }

        /// <summary>
        /// Fires when the routing device's set of obtained transmit channels changes, so the
        /// comparison's first operand follows that count.
        /// </summary>
        private void OnHasObtainedTxChannelsChanged(object sender, EventArgs e)
        {
            this.UpdateTxEntryCount();
        }
        private void OnSampleRateStatusChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Sets the first operand of the transmit-entry comparison to the number of transmit
        /// channels in routing. It is skipped when the parameter or DanteRoutingDeviceHost is
        /// missing.
        /// </summary>
        private void UpdateTxEntryCount()
        {
            ComparisonDeviceParameter comparisonParameter = this.GetDeviceParameter<ComparisonDeviceParameter>
                (DeviceParameterId.RoutingTableTxEntryNumberParameterId);
            if (comparisonParameter != null && this.DanteRoutingDeviceHost != null)
            {
                // Count() goes over the whole AllChannels sequence each call. With 39 channels the
                // operand becomes 39.
                comparisonParameter.SetObjectOne(this.DanteRoutingDeviceHost.RoutingDevice.DeviceTxChannels.AllChannels.Count());
            }
        }

        /// <summary>
        /// The base build runs first, then deviceIo is fetched from the slot monitor. The steps
        /// after it depend on it, and RegisterAnalogueInputModeHandlers asserts it is not null.
        /// SetUpTxEntryComparison supplies the comparison's second operand, and UpdateTxEntryCount
        /// supplies the first.
        /// </summary>
        protected override void BuildAndRegisterIO(PRIRORA.SolraLor.Domains.Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            this.deviceIo = this.GetDeviceIOCollection(SubHostId.SlotMonitor);
            this.UnregisterDiskAndReplaceDomain(this.deviceIo);
            this.RegisterAudioMonitorSwitches(this.deviceIo);
            this.RegisterAnalogueInputModeHandlers();
            this.PrintTextFileAndReplaceDomain(this.deviceIo);
            TeltanexCollectionDirectoryManager.ReplaceDomain(this, DomainId.RensaviaInput);
            TeltanexCollectionDirectoryManager.ReplaceDomain(this, DomainId.RensaviaOutput);
            this.SetUpTxEntryComparison();
            this.RegisterMeterSwitchHandlers();
        }

        protected override LocalOwnershipStateDeviceParameter UpdateOutlineAndReplaceDomain()
        {
            return this.GetDeviceParameter<LocalOwnershipStateDeviceParameter>(DeviceParameterId.LocalChassisOwnershipState);
        }

        public void UnregisterDiskAndReplaceDomain(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);

            // With the as cast the value is null, not an exception, when the stored parameter is
            // not an IntDeviceParameter. Every input then gets the same single instance.
            IntDeviceParameter audioMonitorInputGroupNumberParameter = this.ParametersById[DeviceParameterId.AudioMonitorInputMuteGroupParameterId] as IntDeviceParameter;
            // Cast throws InvalidCastException if any input is not a MemoryTreeDirectoryManager.
            foreach (MemoryTreeDirectoryManager input in ioCollection.Inputs.Cast<MemoryTreeDirectoryManager>())
            {
                input.ViewViewAndReplaceDomain(audioMonitorInputGroupNumberParameter);
            }
        }

        private void RegisterAudioMonitorSwitches(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);

            // One switch per input; Flatten merges the per-input results into the single array
            // used by both registrations below.
            BoolDeviceParameter<bool>[] audioMonitorSwitches = Enumerables.Flatten
                (
                    ioCollection.Inputs.Cast<MemoryTreeDirectoryManager>().Select
                        (e => e.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.AudioMonitorSwitchParameterId))
                ).ToArray<BoolDeviceParameter<bool>>();
            // The same switch array goes to the master multi-switch state and to the logical-OR
            // parameter, so both aggregate exactly the same switches.
            this.GetDeviceParameter<MultiSwitchStateDeviceParameter>
                (DeviceParameterId.AudioMonitorSwitchesMaster).RegisterSwitchParameters
                (audioMonitorSwitches);
            this.GetDeviceParameter<LogicalOrDeviceParameter>
                (DeviceParameterId.OrAudioMonitorSwitches).RegisterSwitchParameters
                (audioMonitorSwitches);
        }

        private void RegisterAnalogueInputModeHandlers()
        {
            PriroraAssert.Assert(this.deviceIo != null);
            // Runs once before any mode event, so the indicator set matches the inputs' starting
            // modes.
            this.UpdateCompensationGainIndicators();
            // Register for value-changed event for each analogue input mode
            foreach (AnalogueInputModeDeviceParameter analogueInputModeParameter in Enumerables.Flatten
                (deviceIo.Inputs.Cast<MemoryTreeDirectoryManager>().Select
                    (e => e.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputModeParameterId))).ToArray())
            {
                // Each mode change rebuilds the whole indicator registration via
                // OnAnalogueInputModeUpdated.
                analogueInputModeParameter.ValueUpdated +=
                    new EventHandler<ParameterValueUpdatedEventArgs<AnalogueInputMode>>(this.OnAnalogueInputModeUpdated);
            }
        }

        private void OnAnalogueInputModeUpdated(object sender, EventArgs e)
        {
            this.UpdateCompensationGainIndicators();
        }

        private void UpdateCompensationGainIndicators()
        {
            ResetGainCompensationDeviceParameter[] compensationParameters = Enumerables.Flatten
                (deviceIo.Inputs.Cast<MemoryTreeDirectoryManager>().Select(e => e.IncreaseBuilderAndReplaceDomain)
                ).ToArray();

            MultiSwitchStateDeviceParameter micNotLineCompensationGainAppliedIndicatorsParameter =
                this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.OrMicNotLineCompensationGainAppliedSwitches);
            // Clearing first makes repeated calls, one per mode change, replace the registered set
            // instead of adding duplicates.
            micNotLineCompensationGainAppliedIndicatorsParameter.DeregisterAllSwitchParameters();
            // Array covariance lets the derived-type array pass as the base switch type without
            // copying.
            BoolDeviceParameter<bool>[] micNotLineCompensationGainAppliedIndicators = compensationParameters;
            micNotLineCompensationGainAppliedIndicatorsParameter.RegisterSwitchParameters
                (micNotLineCompensationGainAppliedIndicators);
        }

        private void RegisterMeterSwitchHandlers()
        {
            DeviceIOCollection meterIo = this.GetDeviceIOCollection(SubHostId.MeterMonitor);
            if (meterIo != null)
            {
                // Selects every switch parameter in the meter-monitor collection and subscribes to
                // each. When that collection is null, nothing is subscribed.
                Enumerables.Flatten
                    (
                        meterIo.Inputs.Cast<ChannelSwitchInput>().Select
                            (e => e.GetDeviceParameter<SwitchDeviceParameter>(ChannelSwitchInputParameterId.SwitchParameterId))
                    ).ForEach(this.AddMeterSwitchHandler);
            }
        }
        private void UnregisterMeterSwitchHandlers()
        {
            DeviceIOCollection meterIo = this.GetDeviceIOCollection(SubHostId.MeterMonitor);
            if (meterIo != null)
            {
                // Uses the same selection as RegisterMeterSwitchHandlers, so the handlers added
                // there are the ones removed here.
                Enumerables.Flatten
                    (
                        meterIo.Inputs.Cast<ChannelSwitchInput>().Select
                            (e => e.GetDeviceParameter<SwitchDeviceParameter>(ChannelSwitchInputParameterId.SwitchParameterId))
                    ).ForEach(this.RemoveMeterSwitchHandler);
            }
        }

        private void OnMeterSwitchUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            // The routing channel mapping is refreshed before metered components are reported as
            // updated, so listeners see the new mapping.
            this.RefreshRoutingDeviceChannelMapping();
            this.OnMeteredComponentsUpdated();
        }

        /// <summary>
        /// The comparison is true when routing has fewer transmit channels than the box has inputs.
        /// For example, with 32 audio inputs and 8 RENSAVIA inputs, 39 transmit channels compares true
        /// and 40 compares false. Values that are not int always compare false.
        /// </summary>
        private void SetUpTxEntryComparison()
        {
            ComparisonDeviceParameter comparisonParameter =
                this.GetDeviceParameter<ComparisonDeviceParameter>(DeviceParameterId.RoutingTableTxEntryNumberParameterId);
            // Operands are boxed objects, so the lambda type-checks both before it compares them.
            comparisonParameter.SetComparisonFunction
                ((first, second) => first is int && second is int && (int)first < (int)second);
            ushort audioInputCount = SB_32_24_SpecificationAttribute.GetValue(this, e => e.AudioInputCount);
            ushort rensaviaInputCount = SB_32_24_SpecificationAttribute.GetValue(this, e => e.RensaviaInputCount);
            // The sum of two ushort values is promoted to int, which satisfies the int check in
            // the comparison function.
            comparisonParameter.SetObjectTwo(audioInputCount + rensaviaInputCount);
        }

        public void PrintTextFileAndReplaceDomain(DeviceIOCollection ioCollection)
        {
            // Inputs may contribute several overload flags each, through SelectMany, and outputs
            // one each. All of them go into one array for a single OR parameter.
            BoolDeviceParameter<bool>[] overloadFlags = Enumerables.Flatten<BoolDeviceParameter<bool>>
                (
                    ioCollection.Inputs.Cast<MemoryTreeDirectoryManager>().SelectMany(e => e.ReduceFormAndReplaceDomain),
                    ioCollection.Outputs.Cast<XmlFileTreeDirectoryManager>().Select(e => e.SignalOverloadFlagParameter)
                ).ToArray<BoolDeviceParameter<bool>>();
            this.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.OrSignalOverloadFlagsParameter).RegisterSwitchParameters(overloadFlags);
        }

        /// <summary>
        /// Subscriptions are dropped only on explicit disposal. The finally block runs base.Dispose
        /// even if an unsubscription throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (this.sampleRateHandler != null)
                    {
                        this.sampleRateHandler.StatusChanged -= this.OnSampleRateStatusChanged;
                        // Clearing the field keeps a second Dispose call from unsubscribing again.
                        this.sampleRateHandler = null;
                    }
                    if (this.routingDevice != null)
                    {
                        this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= this.OnHasObtainedTxChannelsChanged;
                        this.routingDevice = null;
                    }
                    this.UnregisterMeterSwitchHandlers();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void AddMeterSwitchHandler(BoolDeviceParameter<bool> switchParameter)
        {
            switchParameter.ValueUpdated += this.OnMeterSwitchUpdated;
        }
        private void RemoveMeterSwitchHandler(BoolDeviceParameter<bool> switchParameter)
        {
            switchParameter.ValueUpdated -= this.OnMeterSwitchUpdated;
        }

        /// <summary>
        /// A factory class that builds a new instance of the enclosing driver for each host and
        /// index passed to CreateDevice.
        /// </summary>
        internal sealed class ServerScopeDirectoryManager : DeploymentCollectionDirectoryManager<AddinDictionaryDirectoryManager>
        {
            internal ServerScopeDirectoryManager(SB_32_24_A_DeviceClassification classification)
                : base(classification)
            {
            }
            protected override PRIRORA.IODevice.DeviceDriverBase CreateDevice(PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost)
            {
                return new AddinDictionaryDirectoryManager(host, indexOnHost);
            }
        }
    }
}

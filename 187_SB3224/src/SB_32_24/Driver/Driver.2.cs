/*
 * Defines two device drivers, one for the "SB 32.24" classification and one for "SB 32.24 B", each
 * with a nested factory exported through MEF that builds it for a host and index. During
 * BuildAndRegisterIO, the first driver wires the per-input parameters of its analogue IO into
 * device-level aggregates: digital gain, squelch, gain-compensation resets and clip flags. It also
 * follows the host's routing device, so that the transmit channel count feeds a comparison against
 * the specified input count, and it reacts to GPIO channel switches. The B driver only passes
 * digital gain to its analogue inputs. Both drivers return their ownership parameter from
 * ReduceVectorAndClonePane.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_32_24.Driver
{
    [DeviceContracts]
    [SB_32_24_Specification(32, 16, 0, 0, 8, 8, 2, 4, ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 32.24", false)]
    sealed class ConnectionLoaderActivityService : ConfigSettingsActivityService<DeviceParameterId>
    {
        /// <summary>
        /// Set in BuildAndRegisterIO and read with a null-forgiving operator by the input-mode
        /// methods, so those methods must run only after it is set.
        /// </summary>
        private DeviceIOCollection? analogueIo;
        /// <summary>
        /// The current routing device and its sample-rate handler are kept so
        /// HandleRoutingDeviceChanged and Dispose can detach from exactly the objects they were
        /// attached to.
        /// </summary>
        private RoutingDevice? routingDevice;
        private DeviceSampleRateHandler? sampleRateHandler;

        public ConnectionLoaderActivityService(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
            : base(host, indexOnHost, resources)
        {
        }

        /// <summary>
        /// Each driver has its own pair of trace sources, and the info source is created at
        /// Information level.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver");
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver(info)", SourceLevels.Information);
        public override SeverityTraceSource Trace => trace;
        public override SeverityTraceSource InfoTrace => infoTrace;

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new StreamAttributeActivityService(Resources);
        }

        /// <summary>
        /// Detaches from the previous routing device before taking the new one, so a replaced
        /// device stops calling into this driver. If the host is null, the old references stay and
        /// are re-subscribed. The channel count is refreshed before the base handler runs.
        /// </summary>
        protected override void HandleRoutingDeviceChanged()
        {
            if (sampleRateHandler != null)
            {
                sampleRateHandler.LatestStatusChanged -= OnSampleRateStatusChanged;
            }
            if (routingDevice != null)
            {
                routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= OnTxChannelsChanged;
            }

            if (DanteRoutingDeviceHost != null)
            {
                routingDevice = DanteRoutingDeviceHost.RoutingDevice;
                sampleRateHandler = DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }

            if (routingDevice != null)
            {
                routingDevice.DeviceTxChannels.HasObtainedChannelsChanged += OnTxChannelsChanged;
            }
            if (sampleRateHandler != null)
            {
                sampleRateHandler.LatestStatusChanged += OnSampleRateStatusChanged;
            }

            UpdateTxChannelCount();
            base.HandleRoutingDeviceChanged();
        }

        private void OnTxChannelsChanged(object? sender, EventArgs e)
        {
            UpdateTxChannelCount();
        }

        private void OnSampleRateStatusChanged(object? sender, EventArgs e)
        {
        }

        private void UpdateTxChannelCount()
        {
            ComparisonDeviceParameter? comparisonParameter = GetDeviceParameter<ComparisonDeviceParameter>(DeviceParameterId.ChannelCountComparison);
            // Runs from HandleRoutingDeviceChanged even when DanteRoutingDeviceHost is null, so
            // the tracked routing device is used and the count is skipped when none exists yet.
            // The count fed here is the left operand of the comparison set up in
            // SetupChannelCountComparison.
            if (routingDevice != null)
            {
                // Count() enumerates AllChannels on each update, so the value reflects the channel
                // set at the time of the event.
                comparisonParameter?.SetObjectOne(routingDevice.DeviceTxChannels.AllChannels.Count());
            }
        }

        /// <summary>
        /// Order matters: analogueIo must be assigned before the helpers that read it. The
        /// comparison is configured after the base class has built the parameters it looks up.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            analogueIo = GetDeviceIOCollection(SubHostId.AnalogueIo);

            CleanMemoryAndClonePane(analogueIo);

            RegisterSquelchSwitches(analogueIo);
            RegisterInputModeHandlers();

            ReplaceToolboxAndClonePane(analogueIo);

            PluginTokenActivityService.ClonePane(this, DomainId.Monitoring);

            SetupChannelCountComparison();
            SubscribeChannelSwitches();
        }

        protected override LocalOwnershipStateDeviceParameter ReduceVectorAndClonePane()
        {
            return GetDeviceParameter<LocalOwnershipStateDeviceParameter>(DeviceParameterId.Ownership);
        }

        /// <summary>
        /// The "as" cast yields null when the DigitalGain entry is not an IntDeviceParameter, and
        /// that null is then passed to each input. Cast throws InvalidCastException if any input is
        /// of another type.
        /// </summary>
        public void CleanMemoryAndClonePane(DeviceIOCollection collection)
        {
            IntDeviceParameter? digitalGain = ParametersById[DeviceParameterId.DigitalGain] as IntDeviceParameter;
            foreach (ControlManagerActivityService input in collection.Inputs.Cast<ControlManagerActivityService>())
            {
                input.DetachMenuAndClonePane(digitalGain);
            }
        }

        private void RegisterSquelchSwitches(DeviceIOCollection collection)
        {
            // The query is materialised once with ToArray so that both aggregates below receive
            // the same squelch switches, one per analogue input.
            BoolDeviceParameter<bool>[] squelchSwitches = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
            {
                collection.Inputs.Cast<ControlManagerActivityService>()
                    .Select(analogueInput => analogueInput.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Squelch))
            }).ToArray();

            GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.SquelchMultiSwitchState)
                .RegisterSwitchParameters(squelchSwitches);

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.SquelchLogicalOr)
                .RegisterSwitchParameters(squelchSwitches);
        }

        /// <summary>
        /// Registers the reset set once now, then again whenever any input's mode changes, because
        /// the set of reset parameters can depend on the input modes.
        /// </summary>
        private void RegisterInputModeHandlers()
        {
            RegisterGainCompensationResets();

            foreach (AnalogueInputModeDeviceParameter inputModeParameter in Enumerables.Flatten(new IEnumerable<AnalogueInputModeDeviceParameter>[]
                {
                    analogueIo!.Inputs.Cast<ControlManagerActivityService>()
                        .Select(analogueInput => analogueInput.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.InputMode))
                }).ToArray())
            {
                inputModeParameter.ValueUpdated += OnInputModeUpdated;
            }
        }

        private void OnInputModeUpdated(object? sender, EventArgs e)
        {
            RegisterGainCompensationResets();
        }

        /// <summary>
        /// Clearing the SquelchChannels aggregate before registering keeps repeated calls from
        /// adding the same resets twice. The assignment to a BoolDeviceParameter&lt;bool&gt; array
        /// relies on array covariance, so every element must be a BoolDeviceParameter&lt;bool&gt;.
        /// </summary>
        private void RegisterGainCompensationResets()
        {
            ResetGainCompensationDeviceParameter[] gainCompensationResets = Enumerables.Flatten(new IEnumerable<ResetGainCompensationDeviceParameter>[]
            {
                analogueIo!.Inputs.Cast<ControlManagerActivityService>()
                    .Select(analogueInput => analogueInput.EnablePartitionAndClonePane)
            }).ToArray();

            MultiSwitchStateDeviceParameter squelchChannels = 
                GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.SquelchChannels);

            squelchChannels.DeregisterAllSwitchParameters();
            BoolDeviceParameter<bool>[] inputSwitchParameters = gainCompensationResets;
            squelchChannels.RegisterSwitchParameters(inputSwitchParameters);
        }

        /// <summary>
        /// The GPIO collection can be absent, in which case nothing is subscribed. Each input
        /// contributes its Switch parameter, and each update refreshes the channel mapping and the
        /// metered components.
        /// </summary>
        private void SubscribeChannelSwitches()
        {
            DeviceIOCollection? channelSwitchIo = GetDeviceIOCollection(SubHostId.GpioInput);
            if (channelSwitchIo != null)
            {
                Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
                {
                    channelSwitchIo.Inputs.Cast<ChannelSwitchInput>()
                        .Select(channelSwitch => channelSwitch.GetDeviceParameter<SwitchDeviceParameter>(ChannelSwitchInputParameterId.Switch))
                }).ForEach(SubscribeChannelSwitch);
            }
        }

        /// <summary>
        /// Mirrors SubscribeChannelSwitches with the same lookup, so Dispose removes exactly the
        /// handlers that were added.
        /// </summary>
        private void UnsubscribeChannelSwitches()
        {
            DeviceIOCollection? channelSwitchIo = GetDeviceIOCollection(SubHostId.GpioInput);
            if (channelSwitchIo != null)
            {
                Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
                {
                    channelSwitchIo.Inputs.Cast<ChannelSwitchInput>()
                        .Select(channelSwitch => channelSwitch.GetDeviceParameter<SwitchDeviceParameter>(ChannelSwitchInputParameterId.Switch))
                }).ForEach(UnsubscribeChannelSwitch);
            }
        }

        private void OnChannelSwitchUpdated(object? sender, ParameterValueEventArgs<bool> e)
        {
            RefreshRoutingDeviceChannelMapping();
            OnMeteredComponentsUpdated();
        }

        private void SetupChannelCountComparison()
        {
            ComparisonDeviceParameter comparisonParameter = GetDeviceParameter<ComparisonDeviceParameter>(DeviceParameterId.ChannelCountComparison);
            // Returns true only when both operands are ints and the transmit count is below the
            // limit. Before any count has been set, or for non-int values, it returns false. For
            // example, 24 against 32 gives true and 32 against 32 gives false.
            comparisonParameter.SetComparisonFunction((first, second) => first is int count && second is int limit && count < limit);

            // Both values are read from the SB_32_24_Specification attribute on this class, so
            // changing the attribute changes the expected channel count.
            ushort audioInputCount = SB_32_24_SpecificationAttribute.GetValue(this, attribute => attribute.AudioInputCount);
            ushort rensaviaInputCount = SB_32_24_SpecificationAttribute.GetValue(this, attribute => attribute.RensaviaInputCount);

            // The right operand is the specified audio inputs plus RENSAVIA inputs; for variant A's
            // attribute values that is 32 + 0 = 32 transmit channels expected.
            comparisonParameter.SetObjectTwo(audioInputCount + rensaviaInputCount);
        }

        /// <summary>
        /// Combines every clip flag of each analogue input with the overload flag of each analogue
        /// output into one AnalogueClip OR, which is true while any of them is set.
        /// </summary>
        public void ReplaceToolboxAndClonePane(DeviceIOCollection collection)
        {
            BoolDeviceParameter<bool>[] clipFlags = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
            {
                collection.Inputs.Cast<ControlManagerActivityService>().SelectMany(analogueInput => analogueInput.CloneOutlineAndClonePane),
                collection.Outputs.Cast<MenuServiceActivityService>().Select(analogueOutput => analogueOutput.SignalOverloadFlagParameter)
            }).ToArray();

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnalogueClip).RegisterSwitchParameters(clipFlags);
        }

        #region IDisposable Support

        /// <summary>
        /// The try/finally makes base.Dispose run even if detaching a handler throws. The fields
        /// are cleared so later calls skip the detach steps.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (sampleRateHandler != null)
                    {
                        sampleRateHandler.LatestStatusChanged -= OnSampleRateStatusChanged;
                        sampleRateHandler = null;
                    }
                    if (routingDevice != null)
                    {
                        routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= OnTxChannelsChanged;
                        routingDevice = null;
                    }
                    UnsubscribeChannelSwitches();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        /// <summary>
        /// MEF finds this factory through the DeviceDriverFactory export and supplies the
        /// classification through the importing constructor.
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        sealed class DriverFactory : FunctionTypeActivityService<ConnectionLoaderActivityService>
        {
            [ImportingConstructor]
            private DriverFactory(SB_32_24_A_DeviceClassification deviceClassification)
                : base(deviceClassification)
            {
            }

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                // containerInstance comes from the factory base and is passed as the driver's
                // ResourceImporter.
                return new ConnectionLoaderActivityService(host, indexOnHost, containerInstance);
            }
        }

        private void SubscribeChannelSwitch(BoolDeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ValueUpdated += OnChannelSwitchUpdated;
        }

        private void UnsubscribeChannelSwitch(BoolDeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ValueUpdated -= OnChannelSwitchUpdated;
        }
    }

    /// <summary>
    /// This specification declares 32 in its first argument and zero in all the others. The B
    /// driver uses the CompensatedDeviceParameterId set for every parameter lookup.
    /// </summary>
    [DeviceContracts]
    [SB_32_24_Specification(32, 0, 0, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 32.24 B", false)]
    sealed class DockingPaneScopeActivityService : ConfigSettingsActivityService<CompensatedDeviceParameterId>
    {
        public DockingPaneScopeActivityService(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
            : base(host, indexOnHost, resources)
        {
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver");
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver(info)", SourceLevels.Information);
        public override SeverityTraceSource Trace => trace;
        public override SeverityTraceSource InfoTrace => infoTrace;

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new DirectorySetActivityService(Resources);
        }

        /// <summary>
        /// Unlike the first driver, the B driver dereferences the analogue IO collection without a
        /// null check, so the base build must always produce it.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            DeviceIOCollection analogueIo = GetDeviceIOCollection(SubHostId.AnalogueIo);
            
            CleanMemoryAndClonePane(analogueIo);
        }

        protected override LocalOwnershipStateDeviceParameter ReduceVectorAndClonePane()
        {
            return GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.Ownership);
        }

        /// <summary>
        /// Same flow as the first driver's method, but the inputs are cast to
        /// GroupQueueActivityService, and any input of another type throws InvalidCastException.
        /// </summary>
        public void CleanMemoryAndClonePane(DeviceIOCollection collection)
        {
            IntDeviceParameter? digitalGain = ParametersById[CompensatedDeviceParameterId.DigitalGain] as IntDeviceParameter;
            foreach (GroupQueueActivityService input in collection.Inputs.Cast<GroupQueueActivityService>())
            {
                input.DetachMenuAndClonePane(digitalGain);
            }
        }

        public void ReplaceToolboxAndClonePane(DeviceIOCollection collection)
        {
            BoolDeviceParameter<bool>[] clipFlags =
                collection.Inputs.Cast<GroupQueueActivityService>().SelectMany(analogueInput => analogueInput.CloneOutlineAndClonePane).ToArray();

            GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.AnalogueClip).RegisterSwitchParameters(clipFlags);
        }

        /// <summary>
        /// Exported under the same DeviceDriverFactory contract as the other factory. The two are
        /// told apart by the classification type each one imports.
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        sealed class DriverFactory : FunctionTypeActivityService<DockingPaneScopeActivityService>
        {
            [ImportingConstructor]
            private DriverFactory(SB_32_24_B_DeviceClassification deviceClassification)
                : base(deviceClassification)
            {
            }

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new DockingPaneScopeActivityService(host, indexOnHost, containerInstance);
            }
        }
    }
}

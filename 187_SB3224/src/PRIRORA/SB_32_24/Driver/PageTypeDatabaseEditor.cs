using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SolraLor.Parameters;
using SB_32_24.Driver;

namespace PRIRORA.SB_32_24.Driver
{
    /// <summary>
	/// A basic implementation of SB_32_24 driver. 
	/// </summary>
	[DeviceContracts]
	[DeviceClassification("SB 32.24", false)]
	[SB_32_24_Specification(32, 16, 0, 0, 8, 8, 2, 4, ImplementsRenraTroProtocol = true)]
	internal sealed class SB_32_24_A_DeviceDriver : SB_32_24_DeviceDriverBase<DeviceParameterId>
    {
        /// <summary>
        /// The audio IO collection.
        /// </summary>
        private DeviceIOCollection audioIO;

        /// <summary>
        /// The routing device.
        /// </summary>
        private RoutingDevice routingDevice;

        /// <summary>
        /// The routing device sample rate handler.
        /// </summary>
        private DeviceSampleRateHandler sampleRateHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="SB_32_24_A_DeviceDriver"/> class.
        /// </summary>
        /// <param name="host">The host provider this driver is associated with.</param>
        /// <param name="indexOnHost">The index of the application in the IO model.</param>
        public SB_32_24_A_DeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        #region Basic driver info and link establishment. 
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly SeverityTraceSource log =
            new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver");

        /// <summary>
        /// The informational log.
        /// </summary>
        private static readonly SeverityTraceSource infoLog =
            new SeverityTraceSource(
                "SB_32_24.Driver.SB_32_24_A_DeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Gets the main trace source for driver.
        /// </summary>
        /// <value>The trace.</value>
        public override SeverityTraceSource Trace
        {
            get
            {
                return log;
            }
        }

        /// <summary>
        /// Gets the informational trace source for driver.
        /// </summary>
        /// <value>The info trace.</value>
        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return infoLog;
            }
        }

        /// <summary>
        /// Gets the audio device IO builder.
        /// </summary>
        /// <returns>AudioDeviceIOBuilder.</returns>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new AnalogueIOBuilder();
        }

        /// <summary>
        /// Handles event then RoutingDeviceChanged.
        /// </summary>
        protected override void HandleRoutingDeviceChanged()
        {
            // Both old subscriptions are removed before the fields are replaced, so a previous
            // routing device does not keep calling into this driver after a change.
            if (this.sampleRateHandler != null)
            {
                this.sampleRateHandler.StatusChanged -= HandleSampleRateStatusChanged;
            }

            if (this.routingDevice != null)
            {
                this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -=
                    HandleTxChannelsChanged;
            }

            // When the host is null the fields keep their previous values, and the handlers
            // detached above are attached to the same objects again below.
            if (this.DanteRoutingDeviceHost != null)
            {
                this.routingDevice = this.DanteRoutingDeviceHost.RoutingDevice;
                this.sampleRateHandler = this.DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }

            if (this.routingDevice != null)
            {
                this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged +=
                    HandleTxChannelsChanged;
            }

            if (this.sampleRateHandler != null)
            {
                this.sampleRateHandler.StatusChanged += HandleSampleRateStatusChanged;
            }

            // The count is refreshed immediately because the new device may already hold channels
            // before any change event fires.
            RefreshTxChannelsCount();

            // The base handler runs last, after this driver's subscriptions and count already
            // reflect the new routing device.
            base.HandleRoutingDeviceChanged();
        }
        
        /// <summary>
        /// Handles event of tx channel status change to refresh dante channel count parameter with new value.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleTxChannelsChanged(object sender, EventArgs e)
        {
            RefreshTxChannelsCount();
        }

        /// <summary>
        /// Handles event of sample rate status change.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleSampleRateStatusChanged(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Refreshes the routing device number of channels.
        /// </summary>
        private void RefreshTxChannelsCount()
        {
            var fileParameter =
                this.GetDeviceParameter<ComparisonDeviceParameter>(
                    DeviceParameterId.ChannelSwitchesEnabled);
            // Skipped while there is no routing host or routing device, as when the device has
            // left the network.
            if (fileParameter != null && this.DanteRoutingDeviceHost != null && this.DanteRoutingDeviceHost.RoutingDevice != null)
            {
                fileParameter.SetObjectOne(
                    this.DanteRoutingDeviceHost.RoutingDevice.DeviceTxChannels.AllChannels
                        .Count());
            }
        }

        /// <summary>
        /// Create and register set of audio IO
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base must build and register the IO first, since every step below looks up
            // collections and parameters it creates.
            base.BuildAndRegisterIO(netHost);

            this.audioIO =
                this.GetDeviceIOCollection(SubHostId.Audio);
            // The steps below run in this order: inputs get the device-level parameter before
            // their switch, mode and overload parameters are collected, and the comparison
            // function is set before the limit.
            this.ConfigureInputsGainCompensation(this.audioIO);
            this.InitializeSwitchParameters(this.audioIO);
            this.AttachToAnalogueInputModeChanges();
            this.BuildLogicalOrParameters(this.audioIO);
            ViewScopeDatabaseEditor.RegisterOwnershipMacroContexts(this, DomainId.AnalogueInputChannel);
            ViewScopeDatabaseEditor.RegisterOwnershipMacroContexts(this, DomainId.DigitalInputChannel);
            this.InitializeTxChannelsCountParameter();
            this.AttachChannelSwitchHandlers();
        }

        /// <summary>
        /// Gets the ownership state parameter.
        /// </summary>
        /// <returns>LocalOwnershipStateDeviceParameter.</returns>
        protected override LocalOwnershipStateDeviceParameter
            GetLocalOwnershipStateParameter()
        {
            return GetDeviceParameter<LocalOwnershipStateDeviceParameter>(DeviceParameterId.LocalOwnership);
        }

        /// <summary>
        /// Hands the device-level int parameter to each audio input.
        /// </summary>
        /// <param name="audioIO">The audio IO.</param>
        public void ConfigureInputsGainCompensation(DeviceIOCollection audioIO)
        {
            PriroraAssert.Assert(audioIO != null);
            // The as-cast leaves this null if the parameter is absent or of another type, and that
            // null is passed on to every input.
            var operatingLevel =
                this.ParametersById[DeviceParameterId.OperatingLevel]
                    as IntDeviceParameter;
            // The cast throws if any input is not of this channel type, so the audio sub-host must
            // hold only these inputs.
            foreach (AnalogueInputChannelDriver m in audioIO.Inputs.Cast<AnalogueInputChannelDriver>())
            {
                m.ConfigureGainCompensation(operatingLevel);
            }
        }

        /// <summary>
        /// Registers the inputs' switch parameters with the multi-switch state and logical-or parameters.
        /// </summary>
        /// <param name="audioIO">The audio IO.</param>
        private void InitializeSwitchParameters(DeviceIOCollection audioIO)
        {
            PriroraAssert.Assert(audioIO != null);
            // The same flattened mute switches feed both the presence-mode state and the
            // logical-or mute, so both track identical inputs.
            BoolDeviceParameter<bool>[] attachParameters =
                Enumerables.Flatten<BoolDeviceParameter<bool>>(
                    from AnalogueInputChannelDriver ai in audioIO.Inputs
                    select ai.GetDeviceParameter<SwitchDeviceParameter>(
                        AnalogueInputParameterId.Attention))
                .ToArray();
            this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(
                 DeviceParameterId.AttentionClearAll).RegisterSwitchParameters(attachParameters);
            this.GetDeviceParameter<LogicalOrDeviceParameter>(
                DeviceParameterId.AnyAttentionEngaged)
                .RegisterSwitchParameters(attachParameters);
        }

        /// <summary>
        /// Attaches to analogue input mode change.
        /// </summary>
        private void AttachToAnalogueInputModeChanges()
        {
            PriroraAssert.Assert(this.audioIO != null);
            // Runs once before subscribing so the reset gain parameters are registered even if no
            // mode change ever happens.
            RefreshResetGainCompensationParameters();

            foreach (var aim
                in Enumerables.Flatten<AnalogueInputModeDeviceParameter>(
                    from AnalogueInputChannelDriver argument in this.audioIO.Inputs
                    select argument.GetDeviceParameter<AnalogueInputModeDeviceParameter>(
                        AnalogueInputParameterId.Mode))
                .ToArray())
            {
                aim.ValueUpdated += HandleAnalogueInputModeUpdated;
            }
        }

        /// <summary>
        /// Refreshes the reset gain compensation parameters on analogue input mode change.
        /// </summary>
        /// <param name="sender">Event's sender.</param>
        /// <param name="e">Event's arguments.</param>
        private void HandleAnalogueInputModeUpdated(object sender, EventArgs e)
        {
            RefreshResetGainCompensationParameters();
        }

        /// <summary>
        /// Re-registers the inputs' reset gain compensation parameters.
        /// </summary>
        private void RefreshResetGainCompensationParameters()
        {
            var resetGainCompensationParameters =
                Enumerables.Flatten<ResetGainCompensationDeviceParameter>(
                    from AnalogueInputChannelDriver ai in this.audioIO.Inputs
                    select ai.BuildMenuItemAndExtractControl)
                .ToArray();

            MultiSwitchStateDeviceParameter allResetGainCompensationParameter =
                this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(
                    DeviceParameterId.RecalibrateAll);
            // Deregistering everything first makes each refresh a full replacement, so inputs
            // whose parameter changed with the mode are not registered twice or left stale.
            allResetGainCompensationParameter.DeregisterAllSwitchParameters();
            allResetGainCompensationParameter.RegisterSwitchParameters(resetGainCompensationParameters);
        }

        /// <summary>
        /// Attaches event handler to all channel switch parameters.
        /// </summary>
        private void AttachChannelSwitchHandlers()
        {
            DeviceIOCollection channelSwitchesDeviceIO = this
                .GetDeviceIOCollection(SubHostId.ChannelSwitch);

            if (channelSwitchesDeviceIO != null)
            {
                Enumerables.Flatten<BoolDeviceParameter<bool>>(
                    from ChannelSwitchInput switchInput in channelSwitchesDeviceIO.Inputs
                    select switchInput.GetDeviceParameter<SwitchDeviceParameter>(
                        ChannelSwitchInputParameterId.SrcInput))
                    .ForEach(this.AttachChannelSwitchHandler);
            }
        }

        /// <summary>
        /// Detaches event handler from all channel switch parameters.
        /// </summary>
        private void DetachChannelSwitchHandlers()
        {
            DeviceIOCollection channelSwitchesDeviceIO = this
                .GetDeviceIOCollection(SubHostId.ChannelSwitch);

            if (channelSwitchesDeviceIO != null)
            {
                Enumerables.Flatten<BoolDeviceParameter<bool>>(
                    from ChannelSwitchInput switchInput in channelSwitchesDeviceIO.Inputs
                    select switchInput.GetDeviceParameter<SwitchDeviceParameter>(
                        ChannelSwitchInputParameterId.SrcInput))
                    .ForEach(this.DetachChannelSwitchHandler);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources and disposes of the managed resources used.
        /// </summary>
        /// <param name="disposing"><value>True</value> to release both managed and
        /// unmanaged resources; <value>False</value> to release only unmanaged
        /// resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Each field is nulled after detaching, so a second dispose skips the
                    // unsubscribe.
                    if (this.sampleRateHandler != null)
                    {
                        this.sampleRateHandler.StatusChanged -= HandleSampleRateStatusChanged;
                        this.sampleRateHandler = null;
                    }

                    if (this.routingDevice != null)
                    {
                        this.routingDevice.DeviceTxChannels.
                            HasObtainedChannelsChanged -= HandleTxChannelsChanged;
                        this.routingDevice = null;
                    }

                    // Channel switch handlers are found again through the channel-switch
                    // collection, so the collection must still exist here to be detached.
                    this.DetachChannelSwitchHandlers();
                }
            }
            finally
            {
                // The base dispose runs in finally so it still happens if detaching throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Handles channel switch parameter addition.
        /// </summary>
        /// <param name="switchParameter">Channel switch parameter.</param>
        private void AttachChannelSwitchHandler(BoolDeviceParameter<bool> switchParameter)
        {
            switchParameter.ValueUpdated +=
                this.HandleChannelSwitchUpdated;
        }

        /// <summary>
        /// Handles channel switch parameter removal.
        /// </summary>
        /// <param name="switchParameter">Channel switch parameter.</param>
        private void DetachChannelSwitchHandler(BoolDeviceParameter<bool> switchParameter)
        {
            switchParameter.ValueUpdated -=
                this.HandleChannelSwitchUpdated;
        }

        /// <summary>
        /// Handles channel switch parameter update.
        /// </summary>
        /// <param name="sender">Event's sender.</param>
        /// <param name="e">Event's arguments.</param>
        private void HandleChannelSwitchUpdated(
            object sender,
            ParameterValueEventArgs<bool> e)
        {
            // A channel switch change alters which channels are routed, so the mapping is
            // refreshed before listeners of metered components are notified.
            this.RefreshRoutingDeviceChannelMapping();
            this.OnMeteredComponentsUpdated();
        }

        /// <summary>
        /// Initializes channel count related parameters.
        /// </summary>
        private void InitializeTxChannelsCountParameter()
        {
            var allTxChannelsCountParameter =
                this.GetDeviceParameter<ComparisonDeviceParameter>(
                    DeviceParameterId.ChannelSwitchesEnabled);
            // The check holds only when both values are ints and the first is strictly lower; any
            // non-int value, including one not yet set, makes it false.
            allTxChannelsCountParameter.SetComparisonFunction(
                delegate(object value1, object value2)
                {
                    return value1 is int && value2 is int && (int)value1 < (int)value2;
                });
            ushort audioChannelsCount =
                SB_32_24_SpecificationAttribute.GetValue(
                this, attribute => attribute.AudioInputCount);
            ushort rensaviaChannelsCount =
                SB_32_24_SpecificationAttribute.GetValue(
                this, attribute => attribute.RensaviaInputCount);
            // The limit is the audio plus RENSAVIA input count from the specification attribute, here
            // 32 + 8 = 40 transmit channels.
            allTxChannelsCountParameter.SetObjectTwo(
                audioChannelsCount + rensaviaChannelsCount);
        }

        /// <summary>
        /// Registers the inputs' parameters and the outputs' signal overload flags with the logical-or parameter.
        /// </summary>
        /// <param name="audioIO">The audio IO.</param>
        public void BuildLogicalOrParameters(DeviceIOCollection audioIO)
        {
            // Inputs' grouped parameters and outputs' overload flags are merged into one set so a
            // single logical-or reflects any of them.
            BoolDeviceParameter<bool>[] expandLogicalInputParameters =
                Enumerables.Flatten<BoolDeviceParameter<bool>>(
                    audioIO.Inputs.Cast<AnalogueInputChannelDriver>()
                        .SelectMany(ai => ai.OverloadFlagParameters),
                    from AnalogueOutputChannelDriver ao in audioIO.Outputs
                    select ao.SignalOverloadFlagParameter)
                 .ToArray();

            this.GetDeviceParameter<LogicalOrDeviceParameter>(
                    DeviceParameterId.AnySignalClipped)
                .RegisterSwitchParameters(expandLogicalInputParameters);
        }

        /// <summary>
        /// Factory creating the SB_32_24 device driver.
        /// </summary>
        internal sealed class Factory : DeviceDriverFactoryBase<SB_32_24_A_DeviceDriver>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Factory"/> class.
            /// </summary>
            /// <param name="classification">Device classification.</param>
            internal Factory(
                SB_32_24_A_DeviceClassification classification)
                : base(classification)
            {
            }

            /// <summary>
            /// Create an instance of the device driver with given index on its host.
            /// </summary>
            /// <param name="host">The host provider.</param>
            /// <param name="indexOnHost">The index of this driver instance on the host.</param>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                // Each call creates a new driver for the given host slot.
                return new SB_32_24_A_DeviceDriver(host, indexOnHost);
            }
        }
    }
}

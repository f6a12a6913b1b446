namespace SB_32_24.Driver
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.SB_32_24;
    using PRIRORA.SB_32_24.Annotations;
    using PRIRORA.SB_32_24.Driver;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// SB_32_24_A Device Driver.
    /// </summary>
    [DeviceContracts]
    [SB_32_24_Specification(32, 16, 0, 0, 8, 8, 2, 4, ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 32.24", false)]
    internal sealed class ComponentAttributeMemoryResolver : ControlOptionsMemoryResolver<DeviceParameterId>
    {
        /// <summary>
        /// Trace source.
        /// </summary>
        private static readonly SeverityTraceSource DriverTrace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver");

        /// <summary>
        /// Trace source for information.
        /// </summary>
        private static readonly SeverityTraceSource Info = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// The analogue input device IO.
        /// </summary>
        private DeviceIOCollection analogueInputDeviceIO;

        /// <summary>
        /// The Routing device for which the channel count has been applied.
        /// </summary>
        private RoutingDevice appliedRoutingDevice;

        /// <summary>
        /// The Sample Rate handler for which change notifications are hooked.
        /// </summary>
        private DeviceSampleRateHandler appliedSampleRateHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentAttributeMemoryResolver"/> class.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="indexOnHost">The device index on the host.</param>
        /// <param name="deviceResources">The resources.</param>
        public ComponentAttributeMemoryResolver(IHostsDevices host, ushort indexOnHost, ResourceImporter deviceResources)
            : base(host, indexOnHost, deviceResources)
        {
        }

        /// <summary>
        /// Gets the <c>trace</c> object.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return DriverTrace; }
        }

        /// <summary>
        /// Gets the <c>info</c> object.
        /// </summary>
        public override SeverityTraceSource InfoTrace
        {
            get { return Info; }
        }

        /// <summary>
        /// Gets the audio device builder
        /// </summary>
        /// <returns>SB_32_24_AudioDeviceIOBuilder</returns>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new AddinListMemoryResolver(this.Resources);
        }

        /// <summary>
        /// Handles DanteRoutingDeviceHost.RoutingDeviceChanged event.
        /// </summary>
        protected override void HandleRoutingDeviceChanged()
        {
            // Handlers from the previous routing device and sample rate handler are detached
            // first, so a device swap never leaves the old objects calling into this driver or the
            // same handler attached twice.
            if (this.appliedSampleRateHandler != null)
            {
                // ReSharper disable once DelegateSubtraction
                this.appliedSampleRateHandler.LatestStatusChanged -= this.RefreshSlaveChannelCounts;
            }

            if (this.appliedRoutingDevice != null)
            {
                (this.appliedRoutingDevice.DeviceTxChannels).HasObtainedChannelsChanged -= this.HandleTxChannelChange;
            }

            // When DanteRoutingDeviceHost is null the previously applied device and handler are
            // kept, so the same objects are re-subscribed below after being unsubscribed above.
            if (this.DanteRoutingDeviceHost != null)
            {
                this.appliedRoutingDevice = this.DanteRoutingDeviceHost.RoutingDevice;
                this.appliedSampleRateHandler = this.appliedRoutingDevice != null ? this.appliedRoutingDevice.SampleRateHandler : null;
            }

            if (this.appliedRoutingDevice != null)
            {
                (this.appliedRoutingDevice.DeviceTxChannels).HasObtainedChannelsChanged += this.HandleTxChannelChange;
            }

            if (this.appliedSampleRateHandler != null)
            {
                this.appliedSampleRateHandler.LatestStatusChanged += this.RefreshSlaveChannelCounts;
            }

            // The count is refreshed straight away because a new routing device may already have
            // obtained its transmit channels before the handler was attached.
            this.RefreshTxChannelCount();
            // The base handler runs last, after this class has rewired its own subscriptions.
            base.HandleRoutingDeviceChanged();
        }

        /// <summary>
        /// Handles the HasObtainedChannelsChanged event from DeviceTxChannels.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The data associated with the event.</param>
        private void HandleTxChannelChange(object sender, EventArgs e)
        {
            this.RefreshTxChannelCount();
        }

        /// <summary>
        /// Handles the LatestStatusChanged event from the DeviceSampleRateHandler.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The data associated with the event.</param>
        private void RefreshSlaveChannelCounts(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the number of subscribed tx channels.
        /// </summary>
        private void RefreshTxChannelCount()
        {
            // This parameter is keyed by InputChannelCount; object one holds the transmit channel
            // count and object two holds the unit's input count.
            ComparisonDeviceParameter outputChannelCountParameter = this.GetDeviceParameter<ComparisonDeviceParameter>(DeviceParameterId.InputChannelCount);
            // Before BuildAndRegisterIO has run the parameter may not be registered yet, so a null
            // result skips the update.
            if (outputChannelCountParameter != null && this.DanteRoutingDeviceHost != null && this.DanteRoutingDeviceHost.RoutingDevice != null)
            {
                // Number of defined tx channels.
                outputChannelCountParameter.SetObjectOne(this.DanteRoutingDeviceHost.RoutingDevice.DeviceTxChannels.AllChannels.Count());
            }
        }

        /// <summary>
        /// Builds and registers IO for the device.
        /// </summary>
        /// <param name="netHost">The network host.</param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base class builds the IO collections that every step below reads, so it must run
            // first.
            base.BuildAndRegisterIO(netHost);

            this.analogueInputDeviceIO = this.GetDeviceIOCollection(SubHostId.AnalogueInputGainControlAndStatus);

            // The steps below depend on analogueInputDeviceIO, which is assigned on the previous
            // line.
            this.RegisterCompensationGainParameters(this.analogueInputDeviceIO);
            // Each input's GainCompDisable switch feeds both the multi-switch state and the
            // logical-or "all" parameter, so the device-wide controls follow every channel.
            this.HandleGainCompChange(this.analogueInputDeviceIO);
            this.RegisterGainCompDisableHandlers();
            this.RegisterCompensationDelayParameters(this.analogueInputDeviceIO);

            // Joining the control directory comes after the per-channel parameters are linked, so
            // the joined set already includes them.
            MethodConverterMemoryResolver.JoinDirectory<ComponentAttributeMemoryResolver>(this, DomainId.Control);

            // The comparison function and input count are set before defined-input handlers are
            // attached, since those handlers refresh the channel mapping.
            this.InitializeChannelCountComparison();
            this.HandleDefinedInputsChanged();
        }

        /// <inheritdoc/>
        protected override LocalOwnershipStateDeviceParameter BatchBuildBitmapAndJoinDirectory()
        {
            return this.GetDeviceParameter<LocalOwnershipStateDeviceParameter>(DeviceParameterId.MeteringEnable);
        }

        /// <summary>
        /// Registers compensation gain parameters for handling analogue input mode change.
        /// </summary>
        /// <param name="analogueDeviceIO">Analogue Device IO</param>
        public void RegisterCompensationGainParameters(DeviceIOCollection analogueDeviceIO)
        {
            // A failed cast or an absent entry gives null here, and every input is then given
            // null.
            var allChannels = this.ParametersById[DeviceParameterId.CompensationGainAll] as IntDeviceParameter;

            foreach (var input in analogueDeviceIO.Inputs.Cast<OutlineSetMemoryResolver>())
            {
                input.OrderAssemblyAndJoinDirectory(allChannels);
            }
        }

        private void HandleGainCompChange(DeviceIOCollection analogueDeviceIO)
        {
            // One GainCompDisable switch is collected per analogue input; the same array is
            // registered with both device-wide parameters.
            SwitchDeviceParameter[] gainCompSwitchParams = Enumerables.Flatten(
                analogueDeviceIO.Inputs.Cast<OutlineSetMemoryResolver>().Select(input => input.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.GainCompDisable))).ToArray();

            this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.GainCompEnable).RegisterSwitchParameters(gainCompSwitchParams);
            this.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.GainCompEnableAll).RegisterSwitchParameters(gainCompSwitchParams);
        }

        private void RegisterGainCompDisableHandlers()
        {
            // Registering starts by rebuilding the multi-switch list, so the device-wide
            // GainCompDisable control is linked as soon as IO is built.
            this.UnregisterGainCompDisableHandlers();

            var switchParams = Enumerables.Flatten(
                this.analogueInputDeviceIO.Inputs.Cast<OutlineSetMemoryResolver>().Select(input => input.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputMode))).ToArray();
            // Any analogue input mode change rebuilds the GainCompDisable list, because the
            // per-input parameters it collects can differ with the mode.
            switchParams.ForEach(param => param.ValueUpdated += this.OnAnalogueInputModeValueUpdated);
        }

        private void OnAnalogueInputModeValueUpdated(object sender, EventArgs e)
        {
            this.UnregisterGainCompDisableHandlers();
        }

        private void UnregisterGainCompDisableHandlers()
        {
            var gainCompDisableParams = Enumerables.Flatten(
                this.analogueInputDeviceIO.Inputs.Cast<OutlineSetMemoryResolver>().Select(input => input.RegisterAssemblyAndJoinDirectory)).ToArray();

            var multiSwitchParam = this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.GainCompDisable);
            // All parameters are deregistered before the current set is registered, so repeated
            // mode changes never add duplicates.
            multiSwitchParam.DeregisterAllSwitchParameters();
            multiSwitchParam.RegisterSwitchParameters(gainCompDisableParams);
        }

        /// <summary>
        /// With no channel-switch collection on the unit, no handlers are attached.
        /// </summary>
        private void HandleDefinedInputsChanged()
        {
            var channelSwitchInputs = this.GetDeviceIOCollection(SubHostId.ChannelSwitch);
            if (channelSwitchInputs != null)
            {
                Enumerables.Flatten(
                    channelSwitchInputs.Inputs.Cast<ChannelSwitchInput>().Select(input => input.GetDeviceParameter<SwitchDeviceParameter>(ChannelSwitchInputParameterId.DefinedState)))
                    .ForEach(this.RegisterDefinedParameterHandler);
            }
        }

        private void UnregisterDefinedInputs()
        {
            // The lookup repeats the one used when registering, so exactly the handlers that were
            // added are removed.
            var channelSwitchInputs = this.GetDeviceIOCollection(SubHostId.ChannelSwitch);
            if (channelSwitchInputs != null)
            {
                Enumerables.Flatten(
                    channelSwitchInputs.Inputs.Cast<ChannelSwitchInput>().Select(input => input.GetDeviceParameter<SwitchDeviceParameter>(ChannelSwitchInputParameterId.DefinedState)))
                    .ForEach(this.UnregisterDefinedParameterHandler);
            }
        }

        private void OnDefineInputModeValueUpdated(object sender, EventArgs e)
        {
            // A change to a channel's defined state updates the routing channel mapping first,
            // then the metered components.
            this.RefreshRoutingDeviceChannelMapping();
            this.OnMeteredComponentsUpdated();
        }

        private void RegisterDefinedParameterHandler(BoolDeviceParameter<bool> switchParam)
        {
            switchParam.ValueUpdated += this.OnDefineInputModeValueUpdated;
        }

        private void UnregisterDefinedParameterHandler(BoolDeviceParameter<bool> switchParam)
        {
            switchParam.ValueUpdated -= this.OnDefineInputModeValueUpdated;
        }

        private void InitializeChannelCountComparison()
        {
            ComparisonDeviceParameter inputChannelCountParameter = this.GetDeviceParameter<ComparisonDeviceParameter>(DeviceParameterId.InputChannelCount);
            // The comparison is true only when both values are int and the transmit count is below
            // the input count, for example 24 defined transmit channels against 32 inputs. A value
            // that is not an int, such as one not set yet, makes it false.
            inputChannelCountParameter.SetComparisonFunction((x, y) => x is int && y is int && (int)x < (int)y);
            ushort channelCount = SB_32_24_SpecificationAttribute.GetValue(this, desc => desc.AudioInputCount);
            ushort rensaviaChannelCount = SB_32_24_SpecificationAttribute.GetValue(this, desc => desc.RensaviaInputCount);
            // The input count is the analogue inputs plus the RENSAVIA inputs taken from the
            // specification attribute.
            inputChannelCountParameter.SetObjectTwo(channelCount + rensaviaChannelCount);
        }

        /// <summary>
        /// Registers compensation delay parameters for calculation.
        /// </summary>
        /// <param name="analogueDeviceIO">Analogue Device IO</param>
        public void RegisterCompensationDelayParameters(DeviceIOCollection analogueDeviceIO)
        {
            // Per-input delay overload flags and each output's signal overload flag are merged, so
            // an overload on any input or output sets the device-wide DelayOverload.
            var allParameters = Enumerables.Flatten<BoolDeviceParameter<bool>>(
                analogueDeviceIO.Inputs.Cast<OutlineSetMemoryResolver>().SelectMany(input => input.GenerateResourceAndJoinDirectory),
                analogueDeviceIO.Outputs.Cast<FormLayoutMemoryResolver>().Select(output => output.SignalOverloadFlagParameter)).ToArray();

            // Registers parameters to update total compensation delay overload.
            this.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.DelayOverload).RegisterSwitchParameters(allParameters);
        }

        /// <summary>
        /// Releases the managed and unmanaged resources associated with this object and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">FALSE if unmanaged resources only should be released.</param>
        protected override void Dispose(bool disposing)
        {
            // The base Dispose runs in finally, so it still runs if unsubscribing throws.
            try
            {
                if (disposing)
                {
                    // Fields are cleared after detaching, so a second Dispose does not detach the
                    // handlers again.
                    if (this.appliedSampleRateHandler != null)
                    {
                        // ReSharper disable once DelegateSubtraction
                        this.appliedSampleRateHandler.LatestStatusChanged -= this.RefreshSlaveChannelCounts;
                        this.appliedSampleRateHandler = null;
                    }

                    if (this.appliedRoutingDevice != null)
                    {
                        (this.appliedRoutingDevice.DeviceTxChannels).HasObtainedChannelsChanged -= this.HandleTxChannelChange;
                        this.appliedRoutingDevice = null;
                    }

                    // The defined-state handlers are detached here, because they were attached to
                    // parameters the driver does not own.
                    this.UnregisterDefinedInputs();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// A Factory which produces 32.24 devices
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class PageHelperMemoryResolver : QueueTableMemoryResolver<ComponentAttributeMemoryResolver>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PageHelperMemoryResolver"/> class.
            /// </summary>
            /// <param name="metadata">The metadata.</param>
            [ImportingConstructor]
            private PageHelperMemoryResolver(SB_32_24_A_DeviceClassification metadata)
                : base(metadata)
            {
            }

            /// <summary>
            /// Creates device based on the metadata
            /// </summary>
            /// <param name="host">The host.</param>
            /// <param name="indexOnHost">The device index on the host.</param>
            /// <returns>SB_32_24.Driver.SB_32_24_A_DeviceDriver</returns>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                // The factory is exported through MEF and builds one driver for each device index
                // on the host.
                return new ComponentAttributeMemoryResolver(host, indexOnHost, urlInstance);
            }
        }
    }
}

namespace PRIRORA.SB_32_24.Driver
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.SB_32_24.Annotations;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Device driver for the SB 32.24 A device
    /// </summary>
    [SB_32_24_Specification(
        DanteAudioInputCount: 32,
        DanteAudioOutputCount: 16,
        ControlDataInputCount: 0,
        ControlDataOutputCount: 0,
        AudioInputCount: 8,
        AudioOutputCount: 8,
        RensaviaInputCount: 2,
        RensaviaOutputCount: 4,
        ImplementsRenraTroProtocol = true
    )]
    [DeviceContracts]
    [DeviceClassification(
        "SB 32.24",
        supportsClassicAudio: false
    )]
    internal sealed class SB_32_24_A_DeviceDriver : FileListGroupAttribute<DeviceParameterId>
    {
        /// <summary>
        /// The analogue inputs of the device.
        /// </summary>
        private DeviceIOCollection analogueInputs;

        /// <summary>
        /// The routing device currently associated with the device.
        /// </summary>
        private RoutingDevice routingDevice;

        /// <summary>
        /// The sample rate handler of the current routing device.
        /// </summary>
        private DeviceSampleRateHandler routingDeviceStatusHandler;

        /// <summary>
        /// Provides the entry point for SB_32_24_A_DeviceDriver instances
        /// </summary>
        /// <param name="host">
        /// The device host  that will encloses this device driver
        /// </param>
        /// <param name="indexOnHost">
        /// The index of the device driver on the host
        /// </param>
        public SB_32_24_A_DeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        /// <summary>
        /// Provides a level-based trace log identified by "SB_32_24.Driver.SB_32_24_A_DeviceDriver" source name.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver");

        /// <summary>
        /// Provides a level-based info log identified by "SB_32_24.Driver.SB_32_24_A_DeviceDriver(info)" source name.
        /// </summary>
        private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Gets the Trace source.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return SB_32_24_A_DeviceDriver.TraceSource; }
        }

        /// <summary>
        /// Gets the InfoTrace source.
        /// </summary>
        public override SeverityTraceSource InfoTrace
        {
            get { return SB_32_24_A_DeviceDriver.InfoTraceSource; }
        }

        /// <summary>
        /// Gets the audio device IO builder for the driver
        /// </summary>
        /// <returns>The AudioDeviceIOBuilder.</returns>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new TemplateFactoryGroupAttribute();
        }

        /// <summary>
        /// Event handler that is called when the RoutingDevice associated with the Device has changed
        /// </summary>
        protected override void HandleRoutingDeviceChanged()
        {
            // Detach from the previous handler before replacing it, otherwise a stale sample rate
            // handler would keep calling into this driver.
            if (this.routingDeviceStatusHandler != null)
            {
                this.routingDeviceStatusHandler.StatusChanged -= this.SampleRateStatusChanged;
            }

            // The old routing device is unsubscribed first so that TxChannelsChanged is never
            // attached twice or left on a device that is no longer associated.
            if (this.routingDevice != null)
            {
                this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= this.TxChannelsChanged;
            }

            // When there is no routing device host, the previous routing device and handler are
            // kept and resubscribed below, so the subscription count stays at one.
            if (this.DanteRoutingDeviceHost != null)
            {
                this.routingDevice = this.DanteRoutingDeviceHost.RoutingDevice;
                this.routingDeviceStatusHandler = this.DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }

            if (this.routingDevice != null)
            {
                this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged += this.TxChannelsChanged;
            }

            if (this.routingDeviceStatusHandler != null)
            {
                this.routingDeviceStatusHandler.StatusChanged += this.SampleRateStatusChanged;
            }

            // The input count is refreshed here because the new routing device may expose a
            // different number of transmit channels; this runs before the base handler.
            this.SetNumberOfAudioInputsParameter();
            base.HandleRoutingDeviceChanged();
        }

        /// <summary>
        /// Event handler that is called when the RoutingDevice's TX channels have changed
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void TxChannelsChanged(object sender, EventArgs e)
        {
            // Re-reads the transmit channel count so the input comparison stays current as
            // channels are obtained or released.
            this.SetNumberOfAudioInputsParameter(); 
        }

        /// <summary>
        /// Event handler that is called when the status of the device's sample rate handler has changed
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void SampleRateStatusChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sets the number of device inputs.
        /// </summary>
        private void SetNumberOfAudioInputsParameter()
        {
            // The parameter may be absent before the IO has been built; in that case nothing is
            // set.
            ComparisonDeviceParameter deviceParameter = this.GetDeviceParameter<ComparisonDeviceParameter>(DeviceParameterId.NumberOfAudioDeviceInputs);
           
            // Nothing is set while the host has no routing device either.
            if (deviceParameter != null && this.DanteRoutingDeviceHost != null && this.DanteRoutingDeviceHost.RoutingDevice != null)
                deviceParameter.SetObjectOne(this.DanteRoutingDeviceHost.RoutingDevice.DeviceTxChannels.AllChannels.Count());
        }

        /// <summary>
        /// Akin to a constructor, this method is called internally to create the data structures that model the device IO.
        /// </summary>
        /// <param name="netHost">
        /// The net host.
        /// </param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base build must run first, since the collections and parameters fetched below
            // are created by it.
            base.BuildAndRegisterIO(netHost);
            // The analogue inputs are kept in a field because UpdateStaticConnectionFlags reads
            // them again on every input mode change.
            this.analogueInputs = this.GetDeviceIOCollection(SubHostId.SlotA);
            this.SplitControlAndAttachConnection(this.analogueInputs);
            // Connection flags are linked before the static flags and overload flags, and the
            // comparison is initialised before channel switch handlers are attached, so a switch
            // change can never refresh routing against an unconfigured input count.
            this.ConnectAnalogueInputsToConnectedFlags(this.analogueInputs);
            this.ConnectAnalogueInputModesToStaticConnectionFlags();
            this.ProcessVectorAndClearServer(this.analogueInputs);
            FileSiteGroupAttribute.ClearServer(this, DomainId.Default);
            this.InitialiseNumberOfAudioInputsComparison();
            // These subscriptions are undone in Dispose through DisconnectChannelSwitchHandlers.
            this.ConnectChannelSwitchHandlers();
        }

        /// <summary>
        /// Supplies the local ownership state parameter of this device to the base class.
        /// </summary>
        protected override LocalOwnershipStateDeviceParameter DisposeConditionAndClearServer()
        {
            return this.GetDeviceParameter<LocalOwnershipStateDeviceParameter>(DeviceParameterId.LocalOwnershipState);
        }

        /// <summary>
        /// Associates the drive level selection parameter with each analogue input.
        /// </summary>
        /// <param name="analogueInputs">
        /// The analogue input device collection.
        /// </param>
        public void SplitControlAndAttachConnection(DeviceIOCollection analogueInputs)
        {
            PriroraAssert.Assert(analogueInputs != null);

            // The cast yields null if the parameter is not an IntDeviceParameter; the null is then
            // passed to every input unchanged.
            var driveLevelSelection = this.ParametersById[DeviceParameterId.DriveLevelSelection] as IntDeviceParameter;

            foreach (ActivatorResolverGroupAttribute input in analogueInputs.Inputs.Cast<ActivatorResolverGroupAttribute>())
            {
                input.SelectPathAndClearServer(driveLevelSelection);
            }
        }

        /// <summary>
        /// Registers the connected state flag of each analogue input with the device's combined
        /// connection flags.
        /// </summary>
        /// <param name="analogueInputs">
        /// The <see cref="DeviceIOCollection"/> instance containing the analogue inputs on the device
        /// </param>
        private void ConnectAnalogueInputsToConnectedFlags(DeviceIOCollection analogueInputs)
        {
            PriroraAssert.Assert(analogueInputs != null);

            // The same connected state flags feed both the multi switch parameter and the clipping
            // status OR, so each input contributes one flag to each.
            var connectedStates = analogueInputs.Inputs
                .Cast<ActivatorResolverGroupAttribute>()
                .Select(a => a.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.ConnectedState))
                .ToArray<BoolDeviceParameter<bool>>();

            this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.UnusedMultiSwitchOne).RegisterSwitchParameters(connectedStates);
            
            this.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.ClippingStatus).RegisterSwitchParameters(connectedStates);
        }

        /// <summary>
        /// Updates the static connection flags now and whenever the mode of an analogue input changes.
        /// </summary>
        private void ConnectAnalogueInputModesToStaticConnectionFlags()
        {
            // The field must already be set by BuildAndRegisterIO before this runs.
            PriroraAssert.Assert(this.analogueInputs != null);

            // The flags are set once immediately so they are correct before any mode change fires.
            this.UpdateStaticConnectionFlags();
            foreach (var inputMode in this.analogueInputs.Inputs.Cast<ActivatorResolverGroupAttribute>().Select(a => a.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputMode)).ToArray())
            {
                // These handlers are never detached in Dispose, unlike the channel switch
                // handlers.
                inputMode.ValueUpdated += this.AnalogueInputModeUpdated;
            }
        }

        /// <summary>
        /// Event Handler that is called when the mode of an analogue input is changed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The event data.</param>
        private void AnalogueInputModeUpdated(object sender, EventArgs e)
        {
            this.UpdateStaticConnectionFlags();
        }

        /// <summary>
        /// Re-registers the static connection state of every analogue input with the multi switch parameter.
        /// </summary>
        private void UpdateStaticConnectionFlags()
        {
            // Every input is re-collected on each call because a mode change can alter which
            // static connection parameter an input exposes.
            ResetGainCompensationDeviceParameter[] connectedInputStates = this.analogueInputs.Inputs
                .Cast<ActivatorResolverGroupAttribute>()
                .Select(a => a.FreeQueueAndClearServer)
                .ToArray();

            var multiSwitchStateDeviceParameter = this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.UnusedMultiSwitchTwo);

            // De-register everything, as there is currently no way to deregister a single switch parameter
            multiSwitchStateDeviceParameter.DeregisterAllSwitchParameters();

            // Array covariance lets the derived parameter array be passed as the base parameter
            // array without copying.
            BoolDeviceParameter<bool>[] connectedInputStatesParameter = connectedInputStates;
            multiSwitchStateDeviceParameter.RegisterSwitchParameters(connectedInputStatesParameter);
        }

        /// <summary>
        /// Subscribes to the switch state of each channel switch input.
        /// </summary>
        private void ConnectChannelSwitchHandlers()
        {
            // The polarity collection may not exist, in which case no channel switches are
            // subscribed.
            DeviceIOCollection polarity = this.GetDeviceIOCollection(SubHostId.Polarity);

            if (polarity != null)
            {
                polarity.Inputs.Cast<ChannelSwitchInput>()
                    .Select(a => a.GetDeviceParameter<SwitchDeviceParameter>(ChannelSwitchInputParameterId.SwitchState))
                    .ForEach(this.RegisterChannelSwitchHandler);
            }
        }

        /// <summary>
        /// Unsubscribes from the switch state of each channel switch input.
        /// </summary>
        private void DisconnectChannelSwitchHandlers()
        {
            // Must resolve the same collection as ConnectChannelSwitchHandlers so that exactly the
            // same handlers are removed.
            DeviceIOCollection polarity = this.GetDeviceIOCollection(SubHostId.Polarity);
            
            if (polarity != null)
            {
                polarity.Inputs.Cast<ChannelSwitchInput>()
                    .Select(a => a.GetDeviceParameter<SwitchDeviceParameter>(ChannelSwitchInputParameterId.SwitchState))
                    .ForEach(this.DeregisterChannelSwitchHandler);
            }
        }

        private void RegisterChannelSwitchHandler(BoolDeviceParameter<bool> deviceParm)
        {
            deviceParm.ValueUpdated += this.ChannelSwitchStateChanged;
        }

        private void DeregisterChannelSwitchHandler(BoolDeviceParameter<bool> deviceParm)
        {
            deviceParm.ValueUpdated -= this.ChannelSwitchStateChanged;
        }

        /// <summary>
        /// Event Handler invoked when the switch state of a channel switch input has changed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The event data.</param>
        private void ChannelSwitchStateChanged(object sender, ParameterValueEventArgs<bool> e)
        {
            // Routing is remapped before metered components are announced, so listeners see the
            // updated mapping.
            this.RefreshRoutingDeviceChannelMapping();
            this.OnMeteredComponentsUpdated();
        }

        /// <summary>
        /// Configures the number of audio inputs parameter to compare against the sum of the
        /// analogue and RENSAVIA input counts of the device.
        /// </summary>
        private void InitialiseNumberOfAudioInputsComparison()
        {
            ComparisonDeviceParameter numberOfAudioInputs = this.GetDeviceParameter<ComparisonDeviceParameter>(DeviceParameterId.NumberOfAudioDeviceInputs);
            // The comparison is true only when both values are ints and the first is strictly
            // smaller; any other type yields false.
            numberOfAudioInputs.SetComparisonFunction((first, second) => first is int && second is int && (int)first < (int)second);

            ushort maxDeviceAudioInputs = SB_32_24_SpecificationAttribute.GetValue(this, spec => spec.AudioInputCount);
            ushort maxDeviceRensaviaInputs = SB_32_24_SpecificationAttribute.GetValue(this, spec => spec.RensaviaInputCount);
            // The maximum is the analogue plus RENSAVIA input count from the specification attribute,
            // for example 8 + 2 = 10 for this device.
            numberOfAudioInputs.SetObjectTwo(maxDeviceAudioInputs + maxDeviceRensaviaInputs);
        }

        /// <summary>
        /// Registers the latching flags of the inputs and the signal overload flags of the outputs
        /// with the logical OR parameter.
        /// </summary>
        /// <param name="analogueInputs">
        /// The <see cref="DeviceIOCollection"/> instance containing the inputs and outputs on the device.
        /// </param>
        public void ProcessVectorAndClearServer(DeviceIOCollection analogueInputs)
        {
            // Each input can contribute several latching flags while each output contributes
            // exactly one overload flag, and all of them feed one OR value.
            var switchStateParameters = analogueInputs.Inputs
                .Cast<ActivatorResolverGroupAttribute>()
                .SelectMany(a => a.ClearNodeAndClearServer)
                .Concat<BoolDeviceParameter<bool>>(analogueInputs.Outputs
                            .Cast<FormSetGroupAttribute>()
                            .Select(a => a.SignalOverloadFlagParameter))
                .ToArray();

            this.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.UnusedLogicalOrOne).RegisterSwitchParameters(switchStateParameters);
        }

        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure base disposal runs even if unsubscribing throws.
            try
            {
                if (disposing)
                {
                    // Fields are cleared after unsubscribing so a second Dispose call does nothing
                    // here.
                    if (this.routingDeviceStatusHandler != null)
                    {
                        this.routingDeviceStatusHandler.StatusChanged -= this.SampleRateStatusChanged;
                        this.routingDeviceStatusHandler = null;
                    }

                    if (this.routingDevice != null)
                    {
                        this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= this.TxChannelsChanged;
                        this.routingDevice = null;
                    }

                    this.DisconnectChannelSwitchHandlers();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Creates instances of <see cref="SB_32_24_A_DeviceDriver"/>
        /// </summary>
        internal sealed class DeviceFactory : BookmarkInvokerGroupAttribute<SB_32_24_A_DeviceDriver>
        {
            /// <summary>
            /// Constructed with the classification of the A unit, which ties this factory to that
            /// device type.
            /// </summary>
            internal DeviceFactory(SB_32_24_A_DeviceClassification classification) : base(classification)
            {
            }

            /// <summary>
            /// Each call creates a new driver instance for the given host slot.
            /// </summary>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new SB_32_24_A_DeviceDriver(host, indexOnHost);
            }
        }
    }
}

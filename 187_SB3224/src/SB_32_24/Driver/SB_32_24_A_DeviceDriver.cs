using System;
using System.Linq;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Full stagebox variant: 32 analogue inputs, 16 outputs and no RENSAVIA. The audio input and RENSAVIA
    /// input counts here set the threshold for the transmit channel count comparison, giving 32 + 0
    /// = 32.
    /// </summary>
    [SB_32_24_Specification(
        audioInputCount: 32,
        audioOutputCount: 16,
        rensaviaInputCount: 0,
        rensaviaOutputCount: 0,
        maxInputsPerInputChannel: 8,
        maxOutputsPerOutputChannel: 8,
        sendPorts: 2,
        receivePorts: 4,
        ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 32.24", false)]
    [DeviceContracts]
    internal sealed class SB_32_24_A_DeviceDriver : SB_32_24_DeviceDriverBase<DeviceParameterId>
    {
        /// <summary>
        /// Set in BuildAndRegisterIO. RefreshResetGainCompensationParameters reads it on every
        /// analogue input mode change, so it must be assigned before any of those handlers are
        /// hooked up.
        /// </summary>
        private DeviceIOCollection inputChannelIOCollection;
        private RoutingDevice routingDevice;
        private DeviceSampleRateHandler sampleRateHandler;

        #region Implementation of DeviceDriverBase

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource( "SB_32_24.Driver.SB_32_24_A_DeviceDriver" );
        private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource( "SB_32_24.Driver.SB_32_24_A_DeviceDriver(info)", SourceLevels.Information );

        public override SeverityTraceSource Trace => TraceSource;
        public override SeverityTraceSource InfoTrace => InfoTraceSource;

        #endregion

        /// <summary>
        /// Create a <see cref="SB_32_24_A_DeviceDriver"/> with the specified parent URI.
        /// Specify the index of the new device on the parent. Device indices are zero based.
        /// </summary>
        /// <param name="parentUri">Containing URI of new device.</param>
        /// <param name="indexOnHost">Index of new device.</param>
        public SB_32_24_A_DeviceDriver( IHostsDevices parentUri, ushort indexOnHost ) : base( parentUri, indexOnHost )
        {
        }

        #region Implementation of SB_32_24_DeviceDriverBase<DeviceParameterId>

        /// <summary>
        /// Provides the correct "Clear All Attention" device parameter for this device driver.
        /// </summary>
        /// <returns></returns>
        public override DeviceParameter GetClearAllAttentionDeviceParameter()
        {
            return GetDeviceParameter<MultiSwitchStateDeviceParameter>( DeviceParameterId.ClearAllFlagsSwitch );
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new SB_32_24_A_DeviceDriver_AudioDeviceIOBuilder( );
        }

        /// <summary>
        /// Hook up routing status events to keep the channel count comparison parameter up to date.
        /// </summary>
        protected override void HandleRoutingDeviceChanged()
        {
            // Unsubscribe from the previous routing device and sample rate handler before
            // switching to the new host's ones. Without this, a host change would leave the old
            // handlers attached, and this driver would get duplicate or stale notifications.
            if( sampleRateHandler != null )
                sampleRateHandler.StatusChanged -= OnSampleRateStatusChanged;
            if( routingDevice != null ) routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= OnRoutingStateChanged;

            // If the host is null, the previous routingDevice and sampleRateHandler are kept and
            // subscribed again. That matches the unsubscribe above, so the handler count stays at
            // one.
            if( DanteRoutingDeviceHost != null )
            {
                routingDevice = DanteRoutingDeviceHost.RoutingDevice;
                sampleRateHandler = DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }

            if( routingDevice != null )
                routingDevice.DeviceTxChannels.HasObtainedChannelsChanged += OnRoutingStateChanged;
            if( sampleRateHandler != null )
                sampleRateHandler.StatusChanged += OnSampleRateStatusChanged;
            // Seeds the comparison straight away, so its value does not wait for the first
            // HasObtainedChannelsChanged event.
            UpdateChannelSignalAttentionParameter();

            // The base handler runs last, after this driver's subscriptions and comparison value
            // are in place.
            base.HandleRoutingDeviceChanged( );
        }

        private void OnRoutingStateChanged( object sender, EventArgs e )
        {
            UpdateChannelSignalAttentionParameter();
        }

        private void OnSampleRateStatusChanged( object sender, EventArgs e )
        {
        }

        /// <summary>
        /// Reads DanteRoutingDeviceHost directly rather than the cached routingDevice. It is also
        /// called when the host or its routing device is null, and then sets nothing.
        /// </summary>
        private void UpdateChannelSignalAttentionParameter()
        {
            // The parameter is looked up again on each update, and nothing happens when it does
            // not exist. Object one is the transmit channel count; object two is the input count
            // set in BuildChannelCountComparisonDeviceParameter.
            ComparisonDeviceParameter attentionParameter = GetDeviceParameter<ComparisonDeviceParameter>( DeviceParameterId.NumberOfTxChannelsLessThanInputsComparison );
            if( attentionParameter != null && DanteRoutingDeviceHost != null && DanteRoutingDeviceHost.RoutingDevice != null )
                attentionParameter.SetObjectOne( DanteRoutingDeviceHost.RoutingDevice.DeviceTxChannels.AllChannels.Count( ) );
        }

        protected override void BuildAndRegisterIO( Host netHost )
        {
            // The base call must come first: it builds the IO collections that
            // GetDeviceIOCollection reads below.
            base.BuildAndRegisterIO( netHost );

            // Stored in the field as well, so that later mode change handlers can rebuild the
            // reset gain compensation registration.
            inputChannelIOCollection = GetDeviceIOCollection( (SubHostId)SB_32_24_SubHostId.InputChannelIOCollection );

            BuildLogicalOrParametersForInputChannelSelect( inputChannelIOCollection );
            BuildLogicalOrParametersForInputChannelSelectAttention( inputChannelIOCollection );

            BuildResetGainCompensationParameters( );

            BuildSignalAttentionParameters( inputChannelIOCollection );

            // Ownership parameters are built for both the Tempest domain and the Live domain.
            OwnershipDomainBuilder.BuildDomainParameters<SB_32_24_A_DeviceDriver>( this, DomainId.Tempest );
            OwnershipDomainBuilder.BuildDomainParameters<SB_32_24_A_DeviceDriver>( this, DomainId.Live );

            // The comparison function and object two are set here. Object one is set from the
            // routing events, and those can arrive before or after this call.
            BuildChannelCountComparisonDeviceParameter();

            // Channel switch subscriptions are added last, once every parameter that their handler
            // refreshes already exists.
            AddInputChannelSelectParameterEvents();
        }

        /// <summary>
        /// Provides the correct "Local Ownership State" device parameter for this device driver.
        /// </summary>
        /// <returns></returns>
        protected override LocalOwnershipStateDeviceParameter GetLocalOwnershipStateDeviceParameter()
        {
            return GetDeviceParameter<LocalOwnershipStateDeviceParameter>( DeviceParameterId.LocalOwnershipState );
        }

        #endregion

        #region Private section

        /// <summary>
        /// Creates and registers <see cref="LogicalOrDeviceParameter"/>'s for the "Input Channel Select" parameters on each input channel.
        /// </summary>
        /// <param name="inputChannelIOCollection"></param>
        public void BuildLogicalOrParametersForInputChannelSelect( DeviceIOCollection inputChannelIOCollection )
        {
            // Ensure the needed parameters are there.
            PriroraAssert.Assert( inputChannelIOCollection != null );

            // Locate the device specific control parameter to prepare for registering the device specific parameters.
            IntDeviceParameter setBasedOnNumberOfInputChannels = ParametersById[DeviceParameterId.NumberOfInputChannels] as IntDeviceParameter;

            // Each input channel gets logical-or select parameters whose set size follows the
            // NumberOfInputChannels parameter. The as cast gives null if that parameter is not an
            // IntDeviceParameter.
            foreach( InputChannel inputChannel in inputChannelIOCollection.Inputs.Cast<InputChannel>( ) )
                inputChannel.CreateLogicalOrSelectParametersWithSetSize( setBasedOnNumberOfInputChannels );
        }

        /// <summary>
        /// Registers the attention switch of each input with the 'Clear All Flags' switch and the 'Input Channel Attention' logical or.
        /// </summary>
        /// <param name="inputChannelIOCollection"></param>
        private void BuildLogicalOrParametersForInputChannelSelectAttention( DeviceIOCollection inputChannelIOCollection )
        {
            // Ensure the needed parameters exist.
            PriroraAssert.Assert( inputChannelIOCollection != null );

            // Collect the attention switch of every input channel.
            BoolDeviceParameter<bool>[] inputChannelAttentionParameters = inputChannelIOCollection.Inputs.Cast<InputChannel>( ).Select( input => input.GetDeviceParameter<SwitchDeviceParameter>( AnalogueInputParameterId.InputChannelAttention ) ).ToArray<BoolDeviceParameter<bool>>( );

            // The same array of per-input attention switches feeds both the clear-all switch and
            // the attention summary. Clearing all flags then also resets the summary.
            GetDeviceParameter<MultiSwitchStateDeviceParameter>( DeviceParameterId.ClearAllFlagsSwitch ).RegisterSwitchParameters( inputChannelAttentionParameters );
            GetDeviceParameter<LogicalOrDeviceParameter>( DeviceParameterId.InputChannelAttention ).RegisterSwitchParameters( inputChannelAttentionParameters );
        }

        /// <summary>
        /// Registers the 'Reset Gain Compensation' parameters and refreshes them whenever an analogue input mode changes.
        /// </summary>
        private void BuildResetGainCompensationParameters()
        {
            // Ensure the needed parameters exist.
            PriroraAssert.Assert( inputChannelIOCollection != null );

            // Registers once before the handlers are attached, so the switch is filled even if no
            // mode ever changes.
            RefreshResetGainCompensationParameters();

            // ToArray forces the lookup of each mode parameter now, so each one is subscribed
            // exactly once.
            foreach( AnalogueInputModeDeviceParameter analogueInputMode in inputChannelIOCollection.Inputs.Cast<InputChannel>( ).Select( input => input.GetDeviceParameter<AnalogueInputModeDeviceParameter>( AnalogueInputParameterId.AnalogueInputModeSwitch ) ).ToArray( ) )
                analogueInputMode.ValueUpdated += OnAnyAnalogueInputModeUpdated;
        }

        private void OnAnyAnalogueInputModeUpdated( object sender, EventArgs e )
        {
            RefreshResetGainCompensationParameters();
        }

        /// <summary>
        /// Called again on every mode change because an input's ResetGainCompensationParameter may
        /// differ by mode. Deregistering everything first stops old and new parameters building up
        /// on the switch.
        /// </summary>
        private void RefreshResetGainCompensationParameters()
        {
            BoolDeviceParameter<bool>[] resetGainCompensationParameters = inputChannelIOCollection.Inputs.Cast<InputChannel>( ).Select( input => input.ResetGainCompensationParameter ).ToArray<BoolDeviceParameter<bool>>( );

            MultiSwitchStateDeviceParameter resetAllGainCompensationSwitch = GetDeviceParameter<MultiSwitchStateDeviceParameter>( DeviceParameterId.ResetAllGainCompensationSwitch );
            resetAllGainCompensationSwitch.DeregisterAllSwitchParameters();
            resetAllGainCompensationSwitch.RegisterSwitchParameters( resetGainCompensationParameters );
        }

        /// <summary>
        /// Creates and registers a LogicalOrDeviceParameter for the signal flags of all inputs and the overload flags of all outputs.
        /// </summary>
        /// <param name="inputChannelIOCollection"></param>
        public void BuildSignalAttentionParameters( DeviceIOCollection inputChannelIOCollection )
        {
            // Summary covering every input's signal flags plus each output's overload flag. With
            // 32 inputs and 16 outputs this is 32 times the flags per input, plus 16.
            BoolDeviceParameter<bool>[] signalAttentionParameters = inputChannelIOCollection.Inputs.Cast<InputChannel>( ).SelectMany( input => input.SignalFlagParameters )
                .Concat<BoolDeviceParameter<bool>>( inputChannelIOCollection.Outputs.Cast<AnalogueOutputDeviceIO>( ).Select( output => output.SignalOverloadFlagParameter ) ).ToArray( );

            GetDeviceParameter<LogicalOrDeviceParameter>( DeviceParameterId.SignalAttention ).RegisterSwitchParameters( signalAttentionParameters );
        }

        private void BuildChannelCountComparisonDeviceParameter()
        {
            // Flags when fewer transmit channels are available than the device has inputs.
            ComparisonDeviceParameter channelCountComparison = GetDeviceParameter<ComparisonDeviceParameter>( DeviceParameterId.NumberOfTxChannelsLessThanInputsComparison );
            // Only true when both sides are ints and one is less than two. A missing or non-int
            // value counts as false. For example, 16 transmit channels against 32 inputs raises
            // the flag, while 32 against 32 does not.
            channelCountComparison.SetComparisonFunction( ( x, y ) => x is int && y is int && (int) x < (int) y );

            ushort audioInputCount = SB_32_24_SpecificationAttribute.GetValue( this, attribute => attribute.AudioInputCount );
            ushort rensaviaInputCount = SB_32_24_SpecificationAttribute.GetValue( this, attribute => attribute.RensaviaInputCount );

            // The sum of two ushort values is an int. That matters, because the comparison
            // function only accepts ints.
            channelCountComparison.SetObjectTwo( audioInputCount + rensaviaInputCount );
        }

        private void AddInputChannelSelectParameterEvents()
        {
            DeviceIOCollection channelSwitchIOCollection = GetDeviceIOCollection( (SubHostId)SB_32_24_SubHostId.ChannelSwitchIOCollection );
            // Skipped when the collection is absent, so a device without channel switches builds
            // without error.
            if( channelSwitchIOCollection != null )
            {
                channelSwitchIOCollection.Inputs.Cast<ChannelSwitchInput>( ).Select( input => input.GetDeviceParameter<SwitchDeviceParameter>( ChannelSwitchInputParameterId.ChannelSwitch ) ).ForEach<BoolDeviceParameter<bool>>( SubscribeChannelSwitchParameter );
            }
        }

        /// <summary>
        /// Mirrors AddInputChannelSelectParameterEvents, so that Dispose detaches the same handlers
        /// that build attached.
        /// </summary>
        private void RemoveInputChannelSelectParameterEvents()
        {
            DeviceIOCollection channelSwitchIOCollection = GetDeviceIOCollection( (SubHostId)SB_32_24_SubHostId.ChannelSwitchIOCollection );
            if( channelSwitchIOCollection != null )
            {
                channelSwitchIOCollection.Inputs.Cast<ChannelSwitchInput>( ).Select( input => input.GetDeviceParameter<SwitchDeviceParameter>( ChannelSwitchInputParameterId.ChannelSwitch ) ).ForEach<BoolDeviceParameter<bool>>( UnsubscribeChannelSwitchParameter );
            }
        }

        private void OnUpdateInputChannelSelectAttentionReceived( object sender, ParameterValueEventArgs<bool> e )
        {
            // Refresh the channel mapping when a channel switch changes.
            RefreshRoutingDeviceChannelMapping( );
            // The channel mapping is refreshed before metered components are signalled, so
            // anything reacting to the signal sees the new mapping.
            OnMeteredComponentsUpdated();
        }

        /// <summary>
        /// When this device is going off-line, remove the event associations to this driver.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose( bool disposing )
        {
            // The base dispose runs even if removing a handler throws.
            try
            {
                // Event handlers are managed references, so they are only removed on an explicit
                // dispose.
                if( disposing )
                {
                    if( sampleRateHandler != null )
                    {
                        sampleRateHandler.StatusChanged -= OnSampleRateStatusChanged;
                        sampleRateHandler = null;
                    }
                    if( routingDevice != null )
                    {
                        routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= OnRoutingStateChanged;
                        routingDevice = null;
                    }

                    RemoveInputChannelSelectParameterEvents();
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }

        private void SubscribeChannelSwitchParameter( BoolDeviceParameter<bool> parameter )
        {
            parameter.ValueUpdated += OnUpdateInputChannelSelectAttentionReceived;
        }

        private void UnsubscribeChannelSwitchParameter( BoolDeviceParameter<bool> parameter )
        {
            parameter.ValueUpdated -= OnUpdateInputChannelSelectAttentionReceived;
        }

        #endregion

        #region Attendant classes

        /// <summary>
        /// Support class for the <see cref="DeviceClassification"/> descriptor.
        /// </summary>
        internal sealed class DeviceActivator : SB_32_24_DeviceActivator<SB_32_24_A_DeviceDriver>
        {
            internal DeviceActivator( SB_32_24_A_DeviceClassification parentUri ) : base( parentUri )
            {
            }

            protected override DeviceDriverBase CreateDevice( IHostsDevices host, ushort indexOnHost )
            {
                return new SB_32_24_A_DeviceDriver( host, indexOnHost );
            }
        }

        #endregion
    }
}

using System;
using System.Globalization;
using System.Linq;

using SolteRen.Browsing;

using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using AnalogueInputParameterId = PRIRORA.SB_32_24.AnalogueInputParameterId;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Driver for one analogue input channel; it names itself from its Dante browsing channel and
    /// owns gain handlers, a mic mode handler and a local ownership enforcer that are released on
    /// dispose.
    /// </summary>
    internal sealed class AnalogueInputChannelDriver :
        AudioChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Trace source for the analogue input channel driver class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "SB_32_24.Driver.AnalogueInputChannelDriver");

        /// <summary>
        /// Returns an array containing an input driver for each channel on the device.
        /// </summary>
        /// <param name="builderProvider">A provider for parameter builders.</param>
        /// <param name="slot">The ID of the device slot.</param>
        /// <param name="channelCount">The number of channels of this type to return.</param>
        /// <returns>An analogue input driver for each channel.</returns>
        public static AnalogueInputChannelDriver[] BuildChannels(
            ResourceImporter builderProvider, Slot slot, ushort channelCount)
        {
            // Channels are numbered from 1, so a count of 32 yields drivers 1 to 32; a count of
            // zero yields an empty array.
            return Enumerable.Range(1, channelCount).Select(
                channelNumber => new AnalogueInputChannelDriver(
                    slot, channelNumber, builderProvider.ParameterRangeBuilder)).ToArray();
        }

        /// <summary>
        /// Channel provided for browsing. This is updated by the browser as Dante network changes
        /// are discovered.
        /// </summary>
        private Channel browsingChannel;

        /// <summary>
        /// Handler for the fader gain and trim enable parameters.
        /// </summary>
        private readonly DirectoryServiceConditionInfo faderGainHandler;

        /// <summary>
        /// Handler for the digi gain and trim enable parameters.
        /// </summary>
        private readonly DirectoryServiceConditionInfo digiGainHandler;

        /// <summary>
        /// The MicMode handler for this class.
        /// </summary>
        private readonly IDisposable micModeHandler;

        /// <summary>
        /// Handler for the pad gain parameter.
        /// </summary>
        private readonly ConfigCollectionConditionInfo padGainHandler;

        /// <summary>
        /// Handler for the trim gain parameter.
        /// </summary>
        private readonly ConfigCollectionConditionInfo trimGainHandler;

        /// <summary>
        /// The local ownership enforcement strategy for this class.
        /// </summary>
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="slot">The ID of the device slot.</param>
        /// <param name="channelNumber">The channel number.</param>
        /// <param name="parameterRangeBuilder">The parameter builder to be used.</param>
        private AnalogueInputChannelDriver(Slot slot, int channelNumber,
            ParameterRangeBuilder parameterRangeBuilder)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.Input), parameterRangeBuilder)
        {
            // The fader and digi handlers are each given the trim enable parameter as well as
            // their own gain, so both see trim enable changes.
            this.faderGainHandler = new DirectoryServiceConditionInfo(this.FaderGainParameter,
                this.TrimEnableParameter);
            this.digiGainHandler = new DirectoryServiceConditionInfo(this.DigiGainParameter,
                this.TrimEnableParameter);
            // Only this field and the ownership enforcer are disposed in Dispose; the gain
            // handlers are not.
            this.micModeHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            this.padGainHandler = new ConfigCollectionConditionInfo(this.PadGainParameter);
            this.trimGainHandler = new ConfigCollectionConditionInfo(this.TrimGainParameter);
            // Built before RefreshName so ownership is in place by the time the name parameter is
            // first written.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            // Runs with no browsing channel yet, so the first name is the channel number until the
            // browser assigns a channel.
            this.RefreshName();
        }

        /// <summary>
        /// Stores the browsing channel that this channel driver corresponds to (this connection
        /// may not remain accurate if Dante network characteristics change due to Tx/Rx channel
        /// renames and different interplay).
        /// </summary>
        Channel ITransmittedChannel.BrowsingChannel
        {
            get
            {
                return this.browsingChannel;
            }
            set
            {
                // The field must be stored before RefreshName, because GenerateName reads it.
                this.browsingChannel = value;
                this.RefreshName();
            }
        }

        /// <summary>
        /// The context that determines which domains this object must acquire ownership in in order to
        /// use the device.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            // The cast to the non-generic enforcer exposes its ownership context; the enforcer is
            // the single source of ownership for this channel.
            get { return ((LocalOwnershipEnforcer)this.ownershipEnforcer).OwnershipContext; }
        }

        /// <summary>
        /// Gets the name of the channel parameter.
        /// </summary>
        private StringDeviceParameter ChannelNameParameter
        {
            get
            {
                return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.ChannelName);
            }
        }

        /// <summary>
        /// Gets the fader gain.
        /// </summary>
        internal GainDeviceParameter FaderGainParameter
        {
            get { return this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.FaderGain); }
        }

        /// <summary>
        /// Gets the digi gain.
        /// </summary>
        private CompensatedGainDeviceParameter DigiGainParameter
        {
            get { return this.GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.DigiGain); }
        }

        /// <summary>
        /// Gets the trim enable parameter.
        /// </summary>
        private SwitchDeviceParameter TrimEnableParameter
        {
            get { return this.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.TrimEnable); }
        }

        /// <summary>
        /// Gets the pad gain parameter.
        /// </summary>
        internal GainDeviceParameter PadGainParameter
        {
            get
            {
                return this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.PadGain);
            }
        }

        /// <summary>
        /// Gets the trim gain parameter.
        /// </summary>
        private CompensatedGainDeviceParameter TrimGainParameter
        {
            get { return this.GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.TrimGain); }
        }

        /// <summary>
        /// Gets the gain compensation reset parameter. If in mic mode, this forces gain compensation reset.
        /// Otherwise, it installs the compensation for the current gain (as though gain has changed).
        /// </summary>
        public ResetGainCompensationDeviceParameter ResetGainCompensationParameter
        {
            get
            {
                // Any mode other than line level selects the compensation reset parameter; line
                // level selects the plain gain reset parameter.
                if (this.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputMode).Value
                    != AnalogueInputMode.LineLevel)
                {
                    return this.GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                        AnalogueInputParameterId.ResetGainCompensationAnalogueInput);
                }
                else
                {
                    return this.GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                        AnalogueInputParameterId.ResetGainAnalogueInput);
                }
            }
        }

        /// <summary>
        /// This method triggers a refresh of the name of the channel.
        /// </summary>
        public void RefreshName()
        {
            StringDeviceParameter channelNameParameter
                = this.ChannelNameParameter;

            // The name parameter may be absent, in which case the name is computed nowhere and
            // nothing is written.
            if (channelNameParameter != null)
            {
                channelNameParameter.ProcessNativeValue(
                    this.GenerateName());
            }
        }

        /// <summary>
        /// This method generates the name of the channel.
        /// </summary>
        /// <returns>The name of the channel derived from the router.</returns>
        private String GenerateName()
        {
            // This is done to handle the fact that the name can be null in cases where
            // no channel is connected. We default back to the numerical representation.
            return DanteDeviceIO.GenerateNameFromChannel(this.browsingChannel)
                ?? this.Number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Passes the given integer parameter on to each of the gain handlers.
        /// </summary>
        /// <param name="parameter">Int parameter type to set.</param>
        public void UpdateFromParameter(IntParameter parameter)
        {
            // Every handler receives the same parameter, in a fixed order: fader, digi, pad, then
            // trim.
            this.faderGainHandler.SortFileAndDisconnectNetwork(parameter);
            this.digiGainHandler.SortFileAndDisconnectNetwork(parameter);
            this.padGainHandler.SortFileAndDisconnectNetwork(parameter);
            this.trimGainHandler.SortFileAndDisconnectNetwork(parameter);
        }

        /// <summary>
        /// Returns the severity trace source for the AnalogueInputChannelDriver class.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                return traceSource;
            }
        }

        /// <summary>
        /// Returns the domain ID for the analogue input driver.
        /// </summary>
        public override DomainId? OwnershipDomainId
        {
            // Shares the analogue IO ownership domain with the compensated input driver.
            get { return DomainId.AnalogueIO; }
        }

        /// <summary>
        /// Cleans up managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">If true cleans up managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally ensures the base class is disposed even if releasing a handler or the
            // enforcer throws.
            try
            {
                if (disposing)
                {
                    this.micModeHandler.Dispose();
                    this.ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using SolteRen.Browsing;

using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using CompensatedAnalogueInputParameterId = PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId;

namespace SB_32_24.Driver
{
    /// <summary>
    /// A driver for an input channel which can be compensated.
    /// </summary>
    internal sealed class CompensatedInputChannelDriver :
        AudioChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel
    {
        /// <summary>
        /// Trace object.
        /// </summary>
        private static readonly SeverityTraceSource traceSource
            = new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Build all compensated channels.
        /// </summary>
        /// <param name="builderProvider">Parameter builder provider.</param>
        /// <param name="slot">Slot id.</param>
        /// <param name="channelCount">Total number of channels to create.</param>
        /// <returns>The channels.</returns>
        public static CompensatedInputChannelDriver[] BuildChannels(
            ResourceImporter builderProvider, Slot slot, ushort channelCount)
        {
            return Enumerable.Range(1, channelCount).Select(
                channelNumber => new CompensatedInputChannelDriver(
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
        /// Handler for the pad gain parameter.
        /// </summary>
        private readonly ConfigCollectionConditionInfo padGainHandler;

        /// <summary>
        /// Handler for the trim gain parameter.
        /// </summary>
        private readonly ConfigCollectionConditionInfo trimGainHandler;

        /// <summary>
        /// Offset applied when determining the channel number. Set by the device.
        /// </summary>
        private uint compensatedChannelsOffset;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="slot">The ID of the device slot.</param>
        /// <param name="channelNumber">The channel number.</param>
        /// <param name="parameterRangeBuilder">The parameter builder to be used.</param>
        private CompensatedInputChannelDriver(
            Slot slot, int channelNumber, ParameterRangeBuilder parameterRangeBuilder)
            : base(new CompensatedAudioChannelDomainsBuilder(slot, channelNumber,
            1, IoStyle.Input), parameterRangeBuilder)
        {
            // As on the plain analogue input, both the fader and digi handlers also watch trim
            // enable.
            this.faderGainHandler = new DirectoryServiceConditionInfo(this.FaderGainParameter,
                this.TrimEnableParameter);
            this.digiGainHandler = new DirectoryServiceConditionInfo(this.DigiGainParameter,
                this.TrimEnableParameter);
            this.padGainHandler = new ConfigCollectionConditionInfo(this.PadGainParameter);
            this.trimGainHandler = new ConfigCollectionConditionInfo(this.TrimGainParameter);
            // The first name uses the channel number with the " (Comp)" suffix until a browsing
            // channel is set.
            this.RefreshName();
        }

        /// <summary>
        /// Set by the device after construction; it is not applied until
        /// RenraTroComponentsChannelNumber is read.
        /// </summary>
        public uint CompensatedChannelsOffset
        {
            get
            {
                return this.compensatedChannelsOffset;
            }

            set
            {
                this.compensatedChannelsOffset = value;
            }
        }

        /// <summary>
        /// Gets the channel number including the offset.
        /// </summary>
        public override ushort RenraTroComponentsChannelNumber
        {
            get
            {
                // The sum is truncated to 16 bits; for example a base number of 3 with an offset
                // of 32 gives 35.
                return (ushort)(base.RenraTroComponentsChannelNumber + this.CompensatedChannelsOffset);
            }
        }

        /// <summary>
        /// Gets the name of the channel parameter.
        /// </summary>
        private StringDeviceParameter ChannelNameParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.ChannelName); }
        }

        /// <summary>
        /// Gets the fader gain.
        /// </summary>
        internal GainDeviceParameter FaderGainParameter
        {
            get { return this.GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.FaderGain); }
        }

        /// <summary>
        /// Gets the digi gain.
        /// </summary>
        private CompensatedGainDeviceParameter DigiGainParameter
        {
            get { return this.GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.DigiGain); }
        }

        /// <summary>
        /// Gets the trim enable parameter.
        /// </summary>
        private SwitchDeviceParameter TrimEnableParameter
        {
            get { return this.GetDeviceParameter<SwitchDeviceParameter>(CompensatedAnalogueInputParameterId.TrimEnable); }
        }

        /// <summary>
        /// Gets the pad gain parameter.
        /// </summary>
        internal GainDeviceParameter PadGainParameter
        {
            get { return this.GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.PadGain); }
        }

        /// <summary>
        /// Gets the trim gain parameter.
        /// </summary>
        private CompensatedGainDeviceParameter TrimGainParameter
        {
            get { return this.GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.TrimGain); }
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
                // Stored before RefreshName because GenerateName reads this field.
                this.browsingChannel = value;
                this.RefreshName();
            }
        }

        /// <summary>
        /// This method triggers a refresh of the channel name.
        /// </summary>
        public void RefreshName()
        {
            StringDeviceParameter channelNameParameter = this.ChannelNameParameter;
            if (channelNameParameter != null)
            {
                channelNameParameter.ProcessNativeValue(this.GenerateName());
            }
        }

        /// <summary>
        /// This method generates the name of the channel.
        /// </summary>
        /// <returns>The name of the channel derived from the router, with " (Comp)" appended.
        /// </returns>
        private string GenerateName()
        {
            StringBuilder channelName = new StringBuilder();
            // Falls back to the channel number when no browsing name is available, so a channel 5
            // with no browsing channel is named "5 (Comp)".
            channelName.Append(
                DanteDeviceIO.GenerateNameFromChannel(this.browsingChannel)
                ?? this.Number.ToString(CultureInfo.InvariantCulture));
            channelName.Append(" (Comp)");
            return channelName.ToString();
        }

        /// <summary>
        /// Passes the given integer parameter on to each of the gain handlers.
        /// </summary>
        /// <param name="parameter">Int parameter type to set.</param>
        public void UpdateFromParameter(IntParameter parameter)
        {
            // Each handler is given the same parameter, in order fader, digi, pad, trim.
            this.faderGainHandler.SortFileAndDisconnectNetwork(parameter);
            this.digiGainHandler.SortFileAndDisconnectNetwork(parameter);
            this.padGainHandler.SortFileAndDisconnectNetwork(parameter);
            this.trimGainHandler.SortFileAndDisconnectNetwork(parameter);
        }

        /// <summary>
        /// Returns the domain ID for this driver.
        /// </summary>
        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.AnalogueIO; }
        }

        /// <summary>
        /// Enumerates control flag parameters in the order from the highest processing level to the
        /// lowest.
        /// </summary>
        public IEnumerable<LatchingFlagDeviceParameter> ControlFlagParameters
        {
            // Yields exactly one flag, the compensation reset flag.
            get
            {
                // The processing order is set in the CompensatedInput manifest. Since there's
                // only one processing order, this is hard coded in here.
                yield return this.GetDeviceParameter<LatchingFlagDeviceParameter>(
                    CompensatedAnalogueInputParameterId.ResetGainCompensationAnalogueInput);
            }
        }

        /// <summary>
        /// Returns the trace for this driver class.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                return traceSource;
            }
        }
    }
}

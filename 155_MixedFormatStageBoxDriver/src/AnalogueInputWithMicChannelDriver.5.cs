/*
 * Drives one analogue microphone input channel. Create builds one driver per channel number from
 * first onward and hands each one the whole resource importer, so the constructor can take both
 * the parameter range builder and the thread context provider. Construction links the mic gain
 * parameter to a gain handler, lets the MicNormAt_minus_30dB switch parameter modify the channel
 * gain range, attaches a mic mode handler, turns on local ownership enforcement and sets the first
 * name. Disposal releases the mode handler and then the enforcer, before the base channel.
 */
using System;
using System.Linq;
using System.Globalization;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueInputWithMicChannelDriver: AudioChannel<AnalogueInputWithMicParameterId>, ITransmittedChannel, IOwnable
    {
        public static AnalogueInputWithMicChannelDriver[] Create(ResourceImporter provider, Slot slot, ushort count, ushort first = 1)
        {
            // Numbers run from first to first + count - 1: first 9 with count 8 gives channels 9
            // to 16, and a count of 0 yields an empty array.
            return Enumerable.Range(first, count).Select(x => new AnalogueInputWithMicChannelDriver(slot, x, provider)).ToArray();
        }

        private AnalogueInputWithMicChannelDriver(Slot slot, int number, ResourceImporter provider)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Input), provider.ParameterRangeBuilder)
        {
            // This handler, unlike the line gain one, receives the importer's thread context
            // provider.
            this.micGainHandler = new GainAdjustmentHandler(this.MicGainParameter,
                MicGain.ConfigureMicGainRange, provider.ThreadContextProvider);

            // The switch parameter is paired with the value -30 as a channel-level modifier; no
            // device-level modifier is given here, because that one is set separately through
            // SetDeviceGainRangeModifier.
            this.micGainHandler.ConfigureChannelGainRangeModifiers(this.MicNormAtMinus30Parameter,
                                                                   -30f, null);


            // The field is held only as IDisposable, so the class's only use of it is to dispose
            // it.
            this.micModeHandler = new MicModeAutoReadOnlyHandler<AnalogueInputWithMicParameterId>(this);

            // NOTE: Analogue inputs do not have any features that require vendor-specific ownership.
            // A LocalOwnershipEnforcer is applied to these inputs for the following:
            //   1. However ownership is supported via Device Control v4, and we want the audio channel to enforce that
            //      the controller owns the device before parameters are updateable
            //   2. In the future, if this does change, then we already support DeviceControl v4 so the hypothetical new
            //      requirement will not break everything.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            RefreshName();
        }

        private SolteRen.Browsing.Channel browsingChannel;
        private readonly GainAdjustmentHandler micGainHandler;
        private readonly IDisposable micModeHandler;
        private readonly LocalOwnershipEnforcer<AnalogueInputWithMicParameterId> ownershipEnforcer;

        SolteRen.Browsing.Channel ITransmittedChannel.BrowsingChannel
        {
            get { return browsingChannel; }

            set
            {
                // BuildName reads this field, so it must be stored before the refresh.
                browsingChannel = value;
                RefreshName();
            }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.ownershipEnforcer.OwnershipContext; }
        }

        private StringDeviceParameter ChannelNameParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.ChannelName); }
        }

		internal GainDeviceParameter MicGainParameter
		{
			get { return this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithMicParameterId.MicGain); }
		}

		private SwitchDeviceParameter MicNormAtMinus30Parameter
		{
			get { return this.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputWithMicParameterId.MicNormAt_minus_30dB); }
		}

		public void RefreshName()
        {
            var txt_path = ChannelNameParameter;
            if (txt_path != null)
            {
                txt_path.ProcessNativeValue(BuildName());
            }
        }

        /// <summary>
        /// Takes the name derived from the browsing channel; if that is null, the name falls back
        /// to the channel number in invariant culture, so channel 5 becomes "5".
        /// </summary>
        private string BuildName()
        {
            var name = GenerateNameFromChannel(browsingChannel);
            if (name == null)
            {
                name = this.Number.ToString(CultureInfo.InvariantCulture);
            }
            return name;
        }

        /// <summary>
        /// Leaves the first modifier argument null and supplies only the device-level integer
        /// parameter.
        /// </summary>
        public void SetDeviceGainRangeModifier(IntDeviceParameter gainModifier)
        {
            micGainHandler.ConfigureDeviceGainRangeModifiers(null, gainModifier);
        }

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.Audio; }
        }

        /// <summary>
        /// The mode handler is released before the enforcer; base disposal runs in finally, even if
        /// either release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");
    }
}

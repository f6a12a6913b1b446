/*
 * Drives one analogue input channel with line gain. Create builds one driver per channel number,
 * starting at first, and gives each a single input domain on the slot. The constructor links the
 * line gain parameter to a gain adjustment handler, sets up local ownership enforcement and writes
 * an initial name into the channel name parameter. After that, assigning a browsing channel or
 * calling RefreshName rewrites the name, and SetDeviceGainRangeModifier lets a device-level
 * integer parameter adjust the line gain range.
 */
using System.Linq;
using System.Globalization;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueInputWithLineGainChannelDriver: AudioChannel<AnalogueInputWithLineGainParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Numbers run from first to first + count - 1, so first 1 and count 4 give channels 1 to
        /// 4, and a count of 0 gives an empty array. Both arguments are ushort, so the range always
        /// stays within int limits.
        /// </summary>
        public static AnalogueInputWithLineGainChannelDriver[] Create(ResourceImporter provider, Slot slot, ushort count, ushort first = 1)
        {
            return Enumerable.Range(first, count).Select(x => new AnalogueInputWithLineGainChannelDriver(slot, x, provider.ParameterRangeBuilder)).ToArray();
        }

        private AnalogueInputWithLineGainChannelDriver(Slot slot, int number, ParameterRangeBuilder parmRangeBuilder)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Input), parmRangeBuilder)
        {
            // The handler reads the line gain parameter as it stands once the base constructor has
            // finished, so that parameter must already be resolvable here; no thread context
            // provider is passed.
            this.lineGainHandler = new GainAdjustmentHandler(
                this.LineGainParameter, LineGain.ConfigureLineGainRange, null);

            // NOTE: Analogue inputs do not have any features that require vendor-specific ownership.
            // A LocalOwnershipEnforcer is applied to these inputs for the following:
            //   1. However ownership is supported via Device Control v4, and we want the audio channel to enforce that
            //      the controller owns the device before parameters are updateable
            //   2. In the future, if this does change, then we already support DeviceControl v4 so the hypothetical new
            //      requirement will not break everything.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            // This runs last, after the gain handler and the ownership enforcer exist; at this
            // point the browsing channel field is still null.
            RefreshName();
        }

        private SolteRen.Browsing.Channel browsingChannel;
        private readonly GainAdjustmentHandler lineGainHandler;
        private readonly LocalOwnershipEnforcer<AnalogueInputWithLineGainParameterId> ownershipEnforcer;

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
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.ChannelName); }
        }

		internal GainDeviceParameter LineGainParameter
		{
			get { return this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithLineGainParameterId.LineGain); }
		}

		/// <summary>
		/// Does nothing when the channel has no channel name parameter.
		/// </summary>
		public void RefreshName()
        {
            var txt_path = ChannelNameParameter;
            if (txt_path != null)
            {
                txt_path.ProcessNativeValue(BuildName());
            }
        }

        /// <summary>
        /// Takes the name derived from the browsing channel; if that comes back null, the name
        /// falls back to the channel number in invariant culture, so channel 12 is named "12" in
        /// any locale.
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
        /// Supplies only the device-level modifier; the first modifier argument is left null.
        /// </summary>
        public void SetDeviceGainRangeModifier(IntDeviceParameter gainModifier)
        {
            lineGainHandler.ConfigureDeviceGainRangeModifiers(null, gainModifier);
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
        /// Only the ownership enforcer is released here; base disposal sits in finally, so it still
        /// runs if that release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");
     }
}

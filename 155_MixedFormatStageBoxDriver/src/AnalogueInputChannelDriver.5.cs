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
    /// <summary>
    /// Audio input channel of a slot that takes its name from the routed network source and
    /// requires local ownership before its parameters change.
    /// </summary>
    internal sealed class AnalogueInputChannelDriver : AudioChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Numbers run from first to first + count - 1; for example first 3 and count 4 give
        /// channels 3, 4, 5 and 6. A count of zero gives an empty array.
        /// </summary>
        public static AnalogueInputChannelDriver[] Create(ResourceImporter provider, Slot slot, ushort count, ushort first = 1)
        {
            return Enumerable.Range(first, count).Select(x => new AnalogueInputChannelDriver(slot, x, provider.ParameterRangeBuilder)).ToArray();
        }
        private AnalogueInputChannelDriver(Slot slot, int number, ParameterRangeBuilder parmRangeBuilder)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Input), parmRangeBuilder)
        {
            // NOTE: Analogue inputs do not have any features that require vendor-specific ownership.
            // A LocalOwnershipEnforcer is applied to these inputs for the following:
            //   1. However ownership is supported via Device Control v4, and we want the audio channel to enforce that
            //      the controller owns the device before parameters are updateable
            //   2. In the future, if this does change, then we already support DeviceControl v4 so the hypothetical new
            //      requirement will not break everything.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            // Runs after the enforcer is set, so the name parameter holds a value from
            // construction on; with no browsing channel yet, the name is the channel number.
            RefreshName();
        }

        private SolteRen.Browsing.Channel browsingChannel;
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        SolteRen.Browsing.Channel ITransmittedChannel.BrowsingChannel
        {
            get { return browsingChannel; }

            set
            {
                // The field is set before the refresh because BuildName reads it.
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
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.ChannelName); }
        }

        /// <summary>
        /// Does nothing when the channel has no name parameter.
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
        /// Falls back to the channel number, formatted with the invariant culture, when no name
        /// comes from the browsing channel, including when it is null.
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

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.Audio; }
        }

        /// <summary>
        /// The finally block makes sure the base is disposed even if disposing the enforcer throws.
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
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputChannelDriver");
    }
}

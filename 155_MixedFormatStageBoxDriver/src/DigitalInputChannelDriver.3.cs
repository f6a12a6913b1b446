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
    /// RENSAVIA input channel built in pairs; its number is a mono channel number worked out from the
    /// network component, and ownership uses the control domain.
    /// </summary>
    internal sealed class DigitalInputChannelDriver : AudioChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// One domain slice per pair, so a count of 8 gives slices 1 to 4 and 8 channels. An odd
        /// count drops the last channel, since 7 / 2 is 3.
        /// </summary>
        public static DigitalInputChannelDriver[] Create(ResourceImporter provider, Slot slot, ushort count)
        {
            return Enumerable.Range(1, count / 2)
                .SelectMany(domSliceNumber =>
                {
                    var domainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)domSliceNumber, IoStyle.Input, 1);
                    return RensaviaAudioHelpers.NumbersInPair.Select(
                        chanNum => new DigitalInputChannelDriver(domainsProvider.GetDomainsProvider(chanNum), provider.ParameterRangeBuilder));
                })
                .ToArray();
        }

        private DigitalInputChannelDriver(IProvidesChannelDomains domainsProvider, ParameterRangeBuilder parmRangeBuilder)
            : base(domainsProvider, parmRangeBuilder)
        {
            // Reads the first network component, so the base must have built at least one. This
            // value replaces Number, and BuildName uses it as the fallback name.
            this.monoChannelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO, NetComponents.First());

            // Analogue/RENSAVIA 3 inputs do not have any features that require vendor-specific ownership.
            // A LocalOwnershipEnforcer is applied to these inputs for the following:
            //   1. However ownership is supported via Device Control v4, and we want the audio channel to enforce that
            //      the controller owns the device before parameters are updateable
            //   2. In the future, if this does change, then we already support DeviceControl v4 so the hypothetical new
            //      requirement will not break everything.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            RefreshName();
        }

        private SolteRen.Browsing.Channel browsingChannel;
        private readonly ushort monoChannelNumber;
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;

        SolteRen.Browsing.Channel ITransmittedChannel.BrowsingChannel
        {
            get { return browsingChannel; }

            set
            {
                browsingChannel = value;
                RefreshName();
            }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.ownershipEnforcer.OwnershipContext; }
        }

        /// <summary>
        /// Reports the mono number rather than the position within the pair.
        /// </summary>
        public override ushort Number
        {
            get { return monoChannelNumber; }
        }

        private StringDeviceParameter ChannelNameParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.ChannelName); }
        }

        /// <summary>
        /// Skips the update when there is no name parameter.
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
        /// With no name from the browsing channel, the mono channel number is the name.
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

        /// <summary>
        /// Sealed so this RENSAVIA input keeps the control domain for ownership, unlike the analogue
        /// inputs, which use audio.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId
        {
            get { return DomainId.Control; }
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalInputChannelDriver");
    }
}

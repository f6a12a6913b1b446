/*
 * Supplies the shared behaviour of transmitted input channels. Each is built as a single-channel
 * transmit domain, keeps its name parameter in step with its assigned browsing channel, and always
 * reports the metering ownership domain.
 */
using System.Globalization;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using SolteRen.Browsing;

namespace PRIRORA.DanteStageBox.Driver
{
    abstract class InputChannelDriver<TParameterId> : AudioChannel<TParameterId>, ITransmittedChannel
        where TParameterId : struct
    {
        Channel browsingChannel;
        protected abstract StringDeviceParameter NameParameter { get; }
        protected InputChannelDriver(Slot slot, int number, ParameterRangeBuilder rangeBuilder)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Transmit), rangeBuilder)
        {
        }
        
        Channel ITransmittedChannel.BrowsingChannel
        {
            get { return browsingChannel; }
            // Assigning a browsing channel immediately rewrites the name parameter, so the name
            // follows whatever channel is set.
            set
            {
                browsingChannel = value;
                RefreshName();
            }
        }

        public void RefreshName()
        {
            StringDeviceParameter nameParameter = NameParameter;
            // A subclass may return no name parameter, and renaming is then skipped.
            if (nameParameter == null) return;

            nameParameter.ProcessNativeValue(GenerateChannelName());
        }

        string GenerateChannelName()
        {
            string name = DanteDeviceIO.GenerateNameFromChannel(browsingChannel);
            // Falls back to the channel number in invariant culture, so channel 7 is named "7".
            return name ?? Number.ToString(CultureInfo.InvariantCulture);
        }
        
        public sealed override DomainId? OwnershipDomainId => DomainId.Metering;
    }
}

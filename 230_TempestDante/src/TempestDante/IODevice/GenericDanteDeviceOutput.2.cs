/*
 * Builds the output-side channel objects for a device slot, each numbered from 1 and optionally
 * tied to a routing transmit channel. Each object keeps its pushed name in step with an attached
 * browsing channel. Assigning BrowsingChannel stores the value and at once pushes a name generated
 * from it. RefreshName repeats that push from the stored value without changing it.
 */
using System;
using System.Linq;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Channel = SolteRen.Browsing.Channel;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// The tempest audio processor's output connection.
    /// These (PRIRORA.DanteDotNet.Routing.TxChannel)s are the connections you're looking for.
    /// </summary>
    internal sealed class GenericDanteDeviceOutput : DanteDeviceIO, ITransmittedChannel
    {
        private GenericDanteDeviceOutput(Slot slot, int channelNumber, TxChannel routingChannel = null)
            : base(new DeviceIODomainsBuilder(slot, channelNumber, 1, RoutingAssignerArgs.IoStyle.Output, Signals.Audio, 1u))
        {
            this.RoutingChannel = routingChannel;
        }

        public static GenericDanteDeviceOutput[] Create(Slot slot, int channelCount)
        {
            // A count of 2 gives channels 1 and 2, and a count of zero gives an empty array.
            return Enumerable.Range(1, channelCount).Select((int channelNumber) => new GenericDanteDeviceOutput(slot, channelNumber, null)).ToArray();
        }

        public static GenericDanteDeviceOutput[] Create(Slot slot, DeviceTxChannels channels)
        {
            // The zero-based index is shifted by one, so the first transmit channel becomes
            // channel 1 and the order is kept.
            return channels.AllChannels.Select((TxChannel channel, int index) => new GenericDanteDeviceOutput(slot, index + 1, channel)).ToArray();
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }

        public Channel BrowsingChannel
        {
            get
            {
                return this.browsingChannel;
            }
            set
            {
                this.browsingChannel = value;
                // The field must be stored first because RefreshName reads it. Reversing these two
                // steps would push a name built from the previous channel.
                this.RefreshName();
            }
        }

        public void RefreshName()
        {
            this.PushComponentName(DanteDeviceIO.GenerateNameFromChannel(this.browsingChannel));
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.IODevice.GenericDanteDeviceOutput", true);

        private Channel browsingChannel;
    }
}

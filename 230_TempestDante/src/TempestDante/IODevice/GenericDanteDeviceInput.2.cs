/*
 * Builds the input-side channel objects for a device slot, each numbered from 1 and optionally
 * tied to a routing receive channel. One factory works from a bare count and the other from an
 * existing receive-channel set. All instances report through one shared trace source.
 */
using System;
using System.Linq;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class GenericDanteDeviceInput : DanteDeviceIO
    {
        private GenericDanteDeviceInput(Slot slot, int channelNumber, RxChannel routingChannel = null)
            : base(new DeviceIODomainsBuilder(slot, channelNumber, 1, RoutingAssignerArgs.IoStyle.Input, Signals.Audio, 1u))
        {
            this.RoutingChannel = routingChannel;
        }

        /// <summary>
        /// Channel numbers run 1..channelCount, so a count of 3 gives channels 1, 2 and 3. A count
        /// of zero gives an empty array, and a negative count makes Enumerable.Range throw.
        /// </summary>
        public static GenericDanteDeviceInput[] Create(Slot slot, int channelCount)
        {
            return Enumerable.Range(1, channelCount).Select((int channelNumber) => new GenericDanteDeviceInput(slot, channelNumber, null)).ToArray();
        }

        public static GenericDanteDeviceInput[] Create(Slot slot, DeviceRxChannels channels)
        {
            // Select's index is zero-based, so the first entry in AllChannels becomes channel 1,
            // and the input order is kept.
            return channels.AllChannels.Select((RxChannel channel, int index) => new GenericDanteDeviceInput(slot, index + 1, channel)).ToArray();
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.IODevice.GenericDanteDeviceInput", true);
    }
}

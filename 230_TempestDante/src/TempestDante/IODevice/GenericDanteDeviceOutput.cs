/*
 * Builds single-channel analog hybrid outputs for a slot, either as a plain numbered run or as one
 * per transmit channel of a device, storing the matching TxChannel as each output's routing
 * channel. Numbers start at 1, and every instance reports through one shared trace source.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class GenericDanteDeviceOutput : DanteDeviceIO, ITransmittedChannel
    {
        private GenericDanteDeviceOutput(Slot slot, int number, TxChannel? tx = null)
            : base(
                  new DeviceIODomainsBuilder(
                      slot,
                      number,
                      channelCount: 1,
                      ioStyle: PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.HybridOutput,
                      signals: PRIRORA.SolraLor.Signals.Analog))
        {
            RoutingChannel = tx;
        }

        private static readonly SeverityTraceSource Source = new(
            "TempestDante.IODevice.GenericDanteDeviceOutput");

        /// <summary>
        /// Outputs made here have no routing channel; a count of zero yields an empty array, and a
        /// negative count makes Enumerable.Range throw.
        /// </summary>
        public static GenericDanteDeviceOutput[] Create(Slot slot, int maxChannelCount) =>
            Enumerable
                .Range(1, maxChannelCount)
                .Select(number => new GenericDanteDeviceOutput(slot, number))
                .ToArray();

        public static GenericDanteDeviceOutput[] Create(
            Slot slot,
            DeviceTxChannels routingChannels)
        {
            // These checks run before the LINQ chain, which reads AllChannels and would throw
            // NullReferenceException on a null argument.
            PriroraAssert.Assert(slot != null, "slot != null");
            PriroraAssert.Assert(routingChannels != null, "routingChannels != null");

            // Index i is zero-based, so the first transmit channel becomes output 1 and the fifth
            // becomes output 5.
            GenericDanteDeviceOutput[] result = routingChannels
                .AllChannels
                .Select((route, i) => new GenericDanteDeviceOutput(slot, i + 1, route))
                .ToArray();
            PriroraAssert.Assert(result != null, "result != null");

            return result;
        }

        public override SeverityTraceSource Trace => Source;

        /// <summary>
        /// The body is empty, so calling RefreshName through ITransmittedChannel changes nothing.
        /// </summary>
        public void RefreshName()
        {
        }
    }
}

/*
 * Builds single-channel analog sensor inputs for a slot, either as a plain numbered run or as one
 * per receive channel of a device, keeping the matching RxChannel as each input's routing channel.
 * Both factories number inputs from 1, and all instances report through one shared trace source.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class GenericDanteDeviceInput : DanteDeviceIO
    {
        private GenericDanteDeviceInput(Slot slot, int number, RxChannel? rx = null)
            : base(
                  new DeviceIODomainsBuilder(
                      slot,
                      number,
                      channelCount: 1,
                      ioStyle: PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.SensorInput,
                      signals: PRIRORA.SolraLor.Signals.Analog))
        {
            RoutingChannel = rx;
        }

        private static readonly SeverityTraceSource Source = new(
            "TempestDante.IODevice.GenericDanteDeviceInput");

        /// <summary>
        /// Inputs made here carry no routing channel; a count of zero gives an empty array, and a
        /// negative count makes Enumerable.Range throw ArgumentOutOfRangeException.
        /// </summary>
        public static GenericDanteDeviceInput[] Create(Slot slot, int maxChannelCount) =>
            Enumerable
                .Range(1, maxChannelCount)
                .Select(number => new GenericDanteDeviceInput(slot, number))
                .ToArray();

        /// <summary>
        /// The Select index is zero-based, so it is shifted by one: the third receive channel
        /// becomes input number 3.
        /// </summary>
        public static GenericDanteDeviceInput[] Create(
            Slot slot,
            DeviceRxChannels routingChannels) =>
            routingChannels
                .AllChannels
                .Select((route, i) => new GenericDanteDeviceInput(slot, i + 1, route))
                .ToArray();

        public override SeverityTraceSource Trace => Source;
    }
}

/*
 * Output counterpart of the input channel class, optionally wrapping a receive routing channel
 * whose Name supplies the user name and whose NameChanged event triggers a refresh of the
 * displayed name. The default name is not overridden, so it is always the channel number. Without
 * a routing channel the name is empty, leaving only that number displayed. BuildRange numbers
 * unrouted channels from a given start, or routed ones from 1 in AllChannels order.
 */
using System;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using SolteRen;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Class describing a Tempest Dante device's non-routable audio output channel.
    /// </summary>
    public sealed class GenericDanteDeviceAudioOutputChannel : GenericDanteDeviceAudioChannel
    {
        #region Private Constructors
        private GenericDanteDeviceAudioOutputChannel([NotNull] Slot slot, int number, RxChannel routingChannel = null)
            : base(new DeviceIODomainsBuilder(slot, number, 1, IoStyle.Output, SolraLor.Signals.Audio, 1u, null, null), routingChannel: routingChannel) { }
        #endregion
        [NotNull]
        private static readonly SeverityTraceSource traceSource = new("TempestDante.IODevice.GenericDanteDeviceAudioOutputChannel");

        [NotNull]
        public static GenericDanteDeviceAudioOutputChannel[] BuildRange([NotNull] Slot slot, ushort firstIoNumber, int count)
        {
            return Enumerable.Range(firstIoNumber, count)
                .Select(number => new GenericDanteDeviceAudioOutputChannel(slot, number)).ToArray();
        }

        public static GenericDanteDeviceAudioOutputChannel[] BuildRange([NotNull] Slot slot, [NotNull] DeviceRxChannels routingChannels)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            PriroraAssert.Assert(routingChannels != null, "routingChannels != null");
            // Adds 1 to Select's zero-based index so the first routing channel becomes channel 1.
            var result = routingChannels.AllChannels.Select((routingChannel, number)
                    => new GenericDanteDeviceAudioOutputChannel(slot, number + 1, routingChannel))
                .ToArray();
            PriroraAssert.Assert(result != null, "result != null");
            return result;
        }

        protected override string ParameterNamePrefix => "Tempest.AudioOutput.";

        [NotNull, CollectionAccess(CollectionAccessType.Read)]
        public override SeverityTraceSource Trace => traceSource;

        /// <summary>
        /// Raised by the routing channel, and recomputes the displayed name.
        /// </summary>
        private void HandleRoutingChannelNameChanged([CanBeNull] object sender, EventArgs e) => ((INamed)this).RefreshName();

        /// <summary>
        /// With Number 2 and a receive channel named "Mon L", RefreshName shows "2: Mon L"; if that
        /// name is "2" or empty, it shows "2".
        /// </summary>
        protected override string GenerateName()
        {
            return RoutingChannel is RxChannel inputChannel
                ? inputChannel.Name
                : base.GenerateName();
        }

        /// <summary>
        /// Subscribes only for an RxChannel; the unsubscribe below uses the same test, so the pair
        /// matches while RoutingChannel is unchanged.
        /// </summary>
        protected override void RegisterForNameChanges()
        {
            if (RoutingChannel is RxChannel inputChannel)
            {
                inputChannel.NameChanged += HandleRoutingChannelNameChanged;
            }
        }

        protected override void UnregisterForNameChanges()
        {
            if (RoutingChannel is RxChannel inputChannel)
            {
                inputChannel.NameChanged -= HandleRoutingChannelNameChanged;
            }
        }
    }
}

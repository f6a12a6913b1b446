/*
 * Input channel that may wrap a transmit routing channel and take its default and user names from
 * it, refreshing the displayed name whenever that channel raises NameChanged. One BuildRange
 * overload numbers unrouted channels consecutively from a given start. The other builds one
 * channel per routing channel, numbered from 1 in the order of AllChannels. Without a routing
 * channel the name falls back to the default name, so only the number is shown.
 */
using System;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using SolteRen;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;
using DeviceParameter = PRIRORA.IODevice.Parameter.DeviceParameter;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Class describing a Tempest Dante device's non-routable audio input channel.
    /// </summary>
    public sealed class GenericDanteDeviceAudioInputChannel : GenericDanteDeviceAudioChannel, ITransmittedChannel
    {
        #region Private Constructors
        private GenericDanteDeviceAudioInputChannel([NotNull] Slot slot, int number, TxChannel routingChannel = null)
            : base(new DeviceIODomainsBuilder(slot, number, 1, IoStyle.Input, SolraLor.Signals.Audio, 1u, null, null), routingChannel: routingChannel) { }
        #endregion
        [NotNull]
        private static readonly SeverityTraceSource traceSource = new("TempestDante.IODevice.GenericDanteDeviceAudioInputChannel");

        [NotNull]
        public static GenericDanteDeviceAudioInputChannel[] BuildRange([NotNull] Slot slot, ushort firstIoNumber, int count)
        {
            // Enumerable.Range yields count consecutive numbers from firstIoNumber, for example 5,
            // 6 and 7 for start 5 and count 3; a count of zero gives an empty array and a negative
            // count throws.
            return Enumerable.Range(firstIoNumber, count)
                .Select(number => new GenericDanteDeviceAudioInputChannel(slot, number)).ToArray();
        }

        public static GenericDanteDeviceAudioInputChannel[] BuildRange([NotNull] Slot slot, [NotNull] DeviceTxChannels routingChannels)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            PriroraAssert.Assert(routingChannels != null, "routingChannels != null");
            // Select's index is zero-based, so adding 1 numbers three routing channels 1, 2 and 3.
            var result = routingChannels.AllChannels.Select((routingChannel, number)
                    => new GenericDanteDeviceAudioInputChannel(slot, number + 1, routingChannel))
                .ToArray();
            PriroraAssert.Assert(result != null, "result != null");
            return result;
        }
        protected override string ParameterNamePrefix => "Tempest.AudioInput.";

        [NotNull]
        [CollectionAccess(CollectionAccessType.Read)]
        public override SeverityTraceSource Trace => traceSource;

        void ITransmittedChannel.RefreshDefaultName()
        {
        }

        #region Overrides of GenericDanteDeviceAudioChannel
        /// <summary>
        /// Rebuilds the displayed name from the routing channel's current names.
        /// </summary>
        private void HandleRoutingChannelNameChanged([CanBeNull] object sender, EventArgs e) => ((INamed)this).RefreshName();

        protected override string GenerateDefaultName()
        {
            return RoutingChannel is TxChannel outputChannel
                ? outputChannel.DefaultName
                : base.GenerateDefaultName();
        }

        /// <summary>
        /// Falling back to the default name rather than an empty string has the same effect in
        /// RefreshName: the default name is shown alone.
        /// </summary>
        protected override string GenerateName()
        {
            return RoutingChannel is TxChannel outputChannel
                ? outputChannel.Name
                : GenerateDefaultName();
        }

        /// <summary>
        /// Subscribes only when the wrapped channel is a TxChannel, so an unrouted channel has no
        /// handler to detach later.
        /// </summary>
        protected override void RegisterForNameChanges()
        {
            if (RoutingChannel is TxChannel outputChannel)
            {
                outputChannel.NameChanged += HandleRoutingChannelNameChanged;
            }
        }

        protected override void UnregisterForNameChanges()
        {
            if (RoutingChannel is TxChannel outputChannel)
            {
                outputChannel.NameChanged -= HandleRoutingChannelNameChanged;
            }
        }
        #endregion
    }
}

/*
 * Wraps a transmit channel as a Dante audio source, with the route name fixed to "Output" and the
 * routing point fixed to device outputs.
 */
using System;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class TxChannelAudioSource : IDanteAudioSource
    {
        private readonly TxChannel txChannel;

        public TxChannelAudioSource(TxChannel txChannel)
        {
            this.txChannel = txChannel;
        }

        public TxChannel TxChannel => txChannel;

        /// <summary>
        /// The constructor does not check its argument, so a null channel fails here or in ToString
        /// with a NullReferenceException, not at construction.
        /// </summary>
        public int Index => TxChannel.Index;

        public string RouteName => "Output";

        public RoutingAssignerArgs.RoutingPoint RoutingPoint => RoutingAssignerArgs.RoutingPoint.DeviceOutputs;

        public override string ToString()
        {
            return string.Format("{0} [{1}]", base.ToString(), TxChannel.DebugName);
        }
    }
}

/*
 * Wraps a receive channel as a Dante audio destination, with the route name fixed to "Input" and
 * the routing point fixed to device inputs.
 */
using System;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class RxChannelAudioDest : IDanteAudioDest
    {
        private readonly RxChannel rxChannel;

        public RxChannelAudioDest(RxChannel rxChannel)
        {
            this.rxChannel = rxChannel;
        }

        public RxChannel RxChannel => rxChannel;
        
        /// <summary>
        /// The constructor does not check its argument, so a null channel fails here or in ToString
        /// with a NullReferenceException, not at construction.
        /// </summary>
        public int Index => RxChannel.Index;

        public string RouteName => "Input";

        public RoutingAssignerArgs.RoutingPoint RoutingPoint => RoutingAssignerArgs.RoutingPoint.DeviceInputs;

        public override string ToString()
        {
            return string.Format("{0} [{1}]", base.ToString(), RxChannel.DebugName);
        }
    }
}

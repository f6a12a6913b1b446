/*
 * Wraps a receive channel as a routing destination, exposing the channel, a fixed route name, the
 * Destination routing point and the channel's index.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using DanteNetRouting = PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class RxChannelAudioDest : IDanteAudioDest
    {
        /// <summary>
        /// The channel is stored as given, and Index and ToString read through it on every call.
        /// </summary>
        private readonly DanteNetRouting::RxChannel rxChannel;

        public RxChannelAudioDest(DanteNetRouting::RxChannel rxChannel)
        {
            this.rxChannel = rxChannel;
        }

        #region IDanteAudioDest Members

        public RxChannel RxChannel
        {
            get { return rxChannel; }
        }

        #endregion

        #region IRoutable Members

        public string RouteName
        {
            get { return "Input"; }
        }

        public RoutingPoint RoutingPoint
        {
            get { return RoutingPoint.Destination; }
        }

        public override string ToString()
        {
            // base.ToString() returns the full type name, so the result reads
            // "PRIRORA.TempestDante.IODevice.Routing.RxChannelAudioDest [debug name]".
            return string.Format("{0} [{1}]", base.ToString(), RxChannel.DebugName);
        }

        #endregion

        #region IIndexed<int> Members

        public int Index
        {
            // The index is the channel's own index, not a position in any list kept here.
            get { return RxChannel.Index; }
        }

        #endregion
    }
}

/*
 * Wraps a transmit channel as a routing source, exposing the channel, a fixed route name, the
 * Source routing point and the channel's index.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using DanteNetRouting = PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class TxChannelAudioSource : IDanteAudioSource
    {
        /// <summary>
        /// The channel is stored as given, and Index and ToString read through it on every call.
        /// </summary>
        private readonly DanteNetRouting::TxChannel txChannel;

        public TxChannelAudioSource(DanteNetRouting::TxChannel txChannel)
        {
            this.txChannel = txChannel;
        }

        #region IDanteAudioSource Members

        public TxChannel TxChannel
        {
            get { return txChannel; }
        }

        #endregion

        #region IRoutable Members

        public string RouteName
        {
            get { return "Output"; }
        }

        public RoutingPoint RoutingPoint
        {
            get { return RoutingPoint.Source; }
        }

        public override string ToString()
        {
            // base.ToString() returns the full type name, so the result reads
            // "PRIRORA.TempestDante.IODevice.Routing.TxChannelAudioSource [debug name]".
            return string.Format("{0} [{1}]", base.ToString(), TxChannel.DebugName);
        }

        #endregion

        #region IIndexed<int> Members

        public int Index
        {
            // The index is the channel's own index, not a position in any list kept here.
            get { return TxChannel.Index; }
        }

        #endregion
    }
}

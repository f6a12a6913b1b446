/*
 * Wraps a Dante transmit channel so it can act as an audio source for routing. It passes on the
 * channel's index and debug name, and always reports the fixed route name "Output" and the
 * transmit-label routing point. Its only state is the channel stored by the constructor, which is
 * not null-checked.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class VectorTypeMethodTree : IDanteAudioSource
    {
        private readonly TxChannel txChannel;

        public VectorTypeMethodTree(TxChannel txChannel)
        {
            this.txChannel = txChannel;
        }

        public TxChannel TxChannel
        {
            get { return txChannel; }
        }

        public int Index
        {
            get { return TxChannel.Index; }
        }

        public string RouteName
        {
            get { return "Output"; }
        }

        public RoutingAssignerArgs.RoutingPoint RoutingPoint
        {
            get { return RoutingAssignerArgs.RoutingPoint.TxLabelSelected; }
        }

        public override string ToString()
        {
            // Puts the channel's debug name in brackets after the default object text, which is
            // the type name.
            return string.Format("{0} [{1}]", base.ToString(), TxChannel.DebugName);
        }
    }
}

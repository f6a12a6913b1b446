/*
 * Wraps one TxChannel as an IDanteAudioSource: the index is read from the wrapped channel on each
 * access, while the route name "Output" and the Source routing point are the same for every
 * instance.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class ComponentInvokerBuilderType : IDanteAudioSource
    {
        private readonly TxChannel activeNodeAndrootName;

        public ComponentInvokerBuilderType(TxChannel parentName)
        {
            this.activeNodeAndrootName = parentName;
        }

        public TxChannel TxChannel
        {
            get { return activeNodeAndrootName; }
        }

        public int Index
        {
            get { return TxChannel.Index; }
        }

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
            // base.ToString() is Object's, so the result is the full type name followed by the
            // channel's DebugName in brackets.
            return string.Format("{0} [{1}]", base.ToString(), TxChannel.DebugName);
        }
    }
}

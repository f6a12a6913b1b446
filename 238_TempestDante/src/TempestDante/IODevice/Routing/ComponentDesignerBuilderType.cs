/*
 * Wraps one RxChannel as an IDanteAudioDest: the index is read from the wrapped channel on each
 * access, while the route name "Input" and the Sink routing point are the same for every instance.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class ComponentDesignerBuilderType : IDanteAudioDest
    {
        private readonly RxChannel childHandlerAndrootName;

        public ComponentDesignerBuilderType(RxChannel parentName)
        {
            this.childHandlerAndrootName = parentName;
        }

        public RxChannel RxChannel
        {
            get { return childHandlerAndrootName; }
        }

        public int Index
        {
            get { return RxChannel.Index; }
        }

        public string RouteName
        {
            get { return "Input"; }
        }

        public RoutingPoint RoutingPoint
        {
            get { return RoutingPoint.Sink; }
        }

        public override string ToString()
        {
            // base.ToString() is Object's, so the result is the full type name followed by the
            // channel's DebugName in brackets.
            return string.Format("{0} [{1}]", base.ToString(), RxChannel.DebugName);
        }
    }
}

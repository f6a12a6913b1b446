/*
 * Wraps a Dante receive channel so it can act as an audio destination for routing. It passes on
 * the channel's index and debug name, and always reports the fixed route name "Input" and the
 * receive-label routing point. Its only state is the channel stored by the constructor, which is
 * not null-checked.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class ComponentSettingsMethodTree : IDanteAudioDest
    {
        private readonly RxChannel rxChannel;

        public ComponentSettingsMethodTree(RxChannel rxChannel)
        {
            this.rxChannel = rxChannel;
        }

        public RxChannel RxChannel
        {
            get { return rxChannel; }
        }

        public int Index
        {
            get { return RxChannel.Index; }
        }

        public string RouteName
        {
            get { return "Input"; }
        }

        public RoutingAssignerArgs.RoutingPoint RoutingPoint
        {
            get { return RoutingAssignerArgs.RoutingPoint.RxLabelSelected; }
        }

        public override string ToString()
        {
            // Puts the channel's debug name in brackets after the default object text, which is
            // the type name.
            return string.Format("{0} [{1}]", base.ToString(), RxChannel.DebugName);
        }
    }
}

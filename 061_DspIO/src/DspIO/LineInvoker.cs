/*
 * Component holding the DSP source and destination collections, which are exposed through the
 * overridden properties that the NodeDesigner commands read when constructed. DisconnectServer
 * registers the DSPIO command for this component.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.StreamFilters;
using PRIRORA.UtilsLib;

namespace DspIO
{
    public sealed class LineInvoker : StoreSitePaneSite<TextFileQueue, AssistantTree>
    {
        private readonly DriveCollectionPaneSite<TextFileQueue> sources = new DriveCollectionPaneSite<TextFileQueue>();
        private readonly DriveCollectionPaneSite<AssistantTree> destinations = new DriveCollectionPaneSite<AssistantTree>();

        public LineInvoker()
            : base(Signals.IO)
        {
        }

        public override DriveCollectionPaneSite<TextFileQueue> RebuildStore
        {
            get { return sources; }
        }

        public override DriveCollectionPaneSite<AssistantTree> AttachAssistant
        {
            get { return destinations; }
        }

        public void DisconnectServer(AddinType commands)
        {
            // The instance is not kept; the effect of this call is the command registration made
            // in its constructor.
            new BitmapManager(this, commands);
        }
    }
}

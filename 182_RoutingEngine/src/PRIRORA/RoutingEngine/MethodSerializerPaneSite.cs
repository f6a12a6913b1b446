using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using System.Linq;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    /// A path action that streams <see cref="InternalStream"/>s between neighboring nodes.
    /// </summary>
    /// <remarks>
    /// Each stream is established individually as data arrives from the source.
    /// </remarks>
    internal sealed class MethodSerializerPaneSite : ServerEditorPaneSite {
        /// <summary>
        /// Create a new <see cref="MethodSerializerPaneSite"/> corresponding to the specified <paramref name="childHandler"/>.
        /// </summary>
        public MethodSerializerPaneSite(TeltanexAttributePaneSite childHandler, PRIRORA.RoutingEngine.Route.PackageFactoryPaneSite sessionPosition)
            : base(childHandler, sessionPosition) {
            ChangeMethod();
            }

        /// <summary>
        /// Configure the stream path between its source and destination.
        /// </summary>
        protected override bool AttachAssistant() {
            XmlFileTablePaneSite sourceNode;
            if ((sourceNode = DisableNode(AttachContext.Source.HostID)) == null) {
                State = SymbolFactoryPaneSite.nameHandle;
                return false;
            }

            // An existing stream for this signal, source and destination is tried first. Only a
            // node of the DirectoryType kind can allocate a new one.
            InternalStream stream = sourceNode.ToggleConnection(AttachContext.Signal, AttachContext.Source, AttachContext.Destination);
            if (stream == null) {
                var routeSource = sourceNode as DirectoryTypePaneSite;
                if (routeSource == null) {
                    // The firstVersion state marks a source node that has no existing stream and
                    // cannot allocate one.
                    State = SymbolFactoryPaneSite.firstVersion;
                    return false;
                }

                stream = routeSource.FormatIcon(DisconnectServer.ChangeProject, AttachContext.Signal, AttachContext.Source, AttachContext.Destination);
                if (stream == null) {
                    State = SymbolFactoryPaneSite.idInitialized;
                    return false;
                }
            }

            CloseConfig.RebuildStore(stream);
            State = SymbolFactoryPaneSite.currentOptions;
            return true;
        }
    }
}

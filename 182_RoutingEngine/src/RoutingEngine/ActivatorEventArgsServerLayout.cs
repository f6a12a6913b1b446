/*
 * Resolves the source node of a connection and returns a selection token for it, recording the
 * outcome in the inherited Result on every return. AllocateXmlFile first accepts any token that
 * VectorInfoServerLayout.QuoteReference yields for the source node, Path and connection. Failing
 * that, the source must be a PathSiteServerLayout, and AllocateOnPathSite reserves through its
 * CloseFunction: with a registry slot for non-virtual connections, or without one otherwise. A
 * null return always comes with a non-Ok Result, and a token always comes with Ok, so callers read
 * Result to learn why a call failed.
 */
namespace PRIRORA.RoutingEngine {
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    
    internal sealed class ActivatorEventArgsServerLayout : DomainLayoutServerLayout {

        /// <summary>
        /// Both arguments go straight to the base, which keeps them as StreamingContext and Path
        /// for the node lookups and reservations below.
        /// </summary>
        public ActivatorEventArgsServerLayout(global::PRIRORA.RoutingEngine.TemplateListServerLayout routingEngine, global::PRIRORA.RoutingEngine.Route.ConditionSetServerLayout routePath) : 
                base(routingEngine, routePath) {
        }
        
        /// <summary>
        /// pairedConnection is used only when it is passed on to the registry lookup in
        /// AllocateOnPathSite.
        /// </summary>
        public global::PRIRORA.RoutingEngine.SelectionTokenServerLayout AllocateXmlFile(global::PRIRORA.SolraLor.Connections.Connection connection, global::PRIRORA.SolraLor.Connections.Connection pairedConnection = null) {
            // An unknown source host ends the call with UnknownNode before any token lookup is
            // tried.
            global::PRIRORA.RoutingEngine.DeploymentEditorServerLayout sourceNode = ConnectContext(connection.FromTerminal.HostID);
            if ((sourceNode == null)) {
                Result = PRIRORA.RoutingEngine.Result.UnknownNode;
                return null;
            }
            global::PRIRORA.RoutingEngine.SelectionTokenServerLayout token = global::PRIRORA.RoutingEngine.VectorInfoServerLayout.QuoteReference(sourceNode, Path, connection);
            if ((token != null)) {
                Result = PRIRORA.RoutingEngine.Result.Ok;
                return token;
            }
            // Only a source of type PathSiteServerLayout can reserve a new token; any other node
            // kind gives NoStream.
            global::PRIRORA.RoutingEngine.PathSiteServerLayout pathSite = sourceNode as PathSiteServerLayout;
            if ((pathSite == null)) {
                Result = PRIRORA.RoutingEngine.Result.NoStream;
                return null;
            }
            return AllocateOnPathSite(pathSite, connection, pairedConnection);
        }
        
        private global::PRIRORA.RoutingEngine.SelectionTokenServerLayout AllocateOnPathSite(global::PRIRORA.RoutingEngine.PathSiteServerLayout pathSite, global::PRIRORA.SolraLor.Connections.Connection connection, global::PRIRORA.SolraLor.Connections.Connection pairedConnection) {
            global::PRIRORA.RoutingEngine.SelectionTokenServerLayout token = null;
            // The destination is resolved even for virtual connections, so an unknown destination
            // fails with UnknownNode before either reservation path is tried.
            global::PRIRORA.RoutingEngine.DeploymentEditorServerLayout destinationNode = ConnectContext(connection.ToTerminal.HostID);
            if ((destinationNode == null)) {
                Result = PRIRORA.RoutingEngine.Result.UnknownNode;
                return null;
            }
            // For non-virtual connections a registry entry at the destination fixes the receive
            // slot, and the path is reserved on that slot. Result is written on this path as on
            // the others.
            if ((connection.IsVirtual != true)) {
                // A null registry entry is not an error here; control drops through to the
                // slotless reservation below.
                global::PRIRORA.RoutingEngine.RegistryServerLayout registry = VectorInfoServerLayout.UncheckMethod(destinationNode, Path, connection, pairedConnection);
                if ((registry != null)) {
                    short slotNumber = registry.Rx.SlotNumber;
                    token = pathSite.CloseFunction.PrintStub(ToggleTemplate, Path, connection, slotNumber);
                    Result = ((token == null) ? PRIRORA.RoutingEngine.Result.InsufficientResources : PRIRORA.RoutingEngine.Result.Ok);
                    return token;
                }
            }
            // Reached by virtual connections and by non-virtual ones with no registry entry; an
            // AssemblyTableServerLayout destination is then refused with NoStream.
            if ((destinationNode is global::PRIRORA.RoutingEngine.AssemblyTableServerLayout)) {
                Result = PRIRORA.RoutingEngine.Result.NoStream;
                return null;
            }
            // The slotless reservation passes the local host ID (ToggleTemplate) and Path but no
            // slot number; a null token means InsufficientResources.
            token = pathSite.CloseFunction.DisconnectAspect(ToggleTemplate, Path, connection);
            if ((token == null)) {
                Result = PRIRORA.RoutingEngine.Result.InsufficientResources;
                return null;
            }
            Result = PRIRORA.RoutingEngine.Result.Ok;
            return token;
        }
    }
}

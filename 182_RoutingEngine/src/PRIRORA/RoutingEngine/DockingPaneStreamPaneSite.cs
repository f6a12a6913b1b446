/*
 * Sets up a route's streams hop by hop over external connection chains between the route's source
 * and destination hosts. The chains are fetched once, sorted shortest first, and tried in turn
 * until one succeeds. Each chain is turned into connections and walked: the first connection opens
 * the stream at the source side, each pair of neighbouring connections is joined through the node
 * between them, and the last connection ends at the destination. Each hop stores its stream with
 * CloseConfig before the next hop reads a slot from CloseConfig. Each failure sets its own State
 * value and returns false.
 */
using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor.Connections;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    /// A path action that statically streams <see cref="TransportStream"/>s over external links.
    /// </summary>
    /// <remarks>
    /// The streams are established between the source node and the selected destination node before the route is established.
    /// When the route is deconfigured, the streams are closed.
    /// </remarks> 
    internal sealed class DockingPaneStreamPaneSite : ServerEditorPaneSite {
        /// <summary>
        /// Create a new <see cref="DockingPaneStreamPaneSite"/> corresponding to the specified <paramref name="childHandler"/>.
        /// </summary>
        public DockingPaneStreamPaneSite(TeltanexAttributePaneSite childHandler, PRIRORA.RoutingEngine.Route.PackageFactoryPaneSite sessionPosition)
            : base(childHandler, sessionPosition) {
            ChangeMethod();
            }

        /// <summary>
        /// Configure the stream path between its source and destination.
        /// </summary>
        protected override bool AttachAssistant() {
            // A null result from the connection provider is raised as an exception here rather
            // than reported as a failed configuration.
            var pendingCaptionHandle = CleanTextFile();

            // OrderBy is stable, so chains are tried shortest first and chains of equal length
            // keep the provider's order; for lengths 3, 1, 2 the attempts go 1, 2, 3.
            var availableCaptionActions = pendingCaptionHandle.OrderBy(IncreasePane);

            // Any stops at the first chain whose walk returns true, so no later chain is tried
            // after a success; the warning is traced only when every chain fails.
            if (!availableCaptionActions.Any(UnregisterProcess)) {
                DisconnectServer.dataMap.TraceEvent(TraceEventType.Warning, 0, "StartStreaming(): failed");
                return false;
            }

            DisconnectServer.dataMap.TraceEvent(TraceEventType.Verbose, 0, "StartStreaming(): succeeded");
            return true;
        }

        IEnumerable<List<ConnectionID>> CleanTextFile() {
            var connectionChains = DisconnectServer.SelectAction.GetConnectionChains(AttachContext.Source.HostID, AttachContext.Destination.HostID, AttachContext.Signal);
            if (connectionChains == null) {
                throw new ApplicationException("Got null connection chains for external path");
            }
            // ToArray fixes the chains into an array, so the sort and the Any loop work on one
            // snapshot instead of enumerating the provider's sequence again.
            return connectionChains.ToArray();
        }

        /// <summary>
        /// Walks one chain. The IDs are mapped to connections, and the result must be non-empty and
        /// pass SymbolOptionsPaneSite.RebuildNode before any stream is created.
        /// </summary>
        bool UnregisterProcess(IEnumerable<ConnectionID> childHandler) {
            var connections = (from id in childHandler
                               select DisconnectServer.SelectAction.GetConnection(id)).ToArray();
            if (connections.Length == 0 || !SymbolOptionsPaneSite.RebuildNode(connections, DisconnectServer.dataMap)) {
                State = SymbolFactoryPaneSite.syncObjectCount;
                return false;
            }
            // The first connection goes through Exit, each connection but the last is joined to
            // its successor by ToggleConnection, and the last goes through UncheckAddin; one
            // connection runs Exit then UncheckAddin on itself, three run Exit(c0), Toggle(c0,c1),
            // Toggle(c1,c2), UncheckAddin(c2).
            for (int i = 0; i < connections.Length; ++i) {
                Connection connection = connections[i];
                if (i == 0) {
                    if (!Exit(connection))
                        return false;
                }
                if (i < (connections.Length - 1)) {
                    Connection nextConnection = connections[i + 1];
                    if (!ToggleConnection(connection, nextConnection)) {
                        return false;
                    }
                }
                else {
                    if (!UncheckAddin(connection)) {
                        return false;
                    }
                }
            }
            // Each step sets State before returning true, so this repeats the outcome of the last
            // step.
            return State == SymbolFactoryPaneSite.currentOptions;
        }

        /// <summary>
        /// Opens the first hop from the node at the connection's FromTerminal host. A
        /// DatabaseManagerPaneSite there yields the stream directly, while a DirectoryTypePaneSite
        /// needs the node at the far end to choose how to build it. A missing node or any other
        /// type sets nameHandle.
        /// </summary>
        private bool Exit(Connection childHandler) {
            XmlFileTablePaneSite sink;
            if ((sink = DisableNode(childHandler.FromTerminal.HostID)) == null) {
                State = SymbolFactoryPaneSite.nameHandle;
                return false;
            }
            OriginStream stream;
            if (sink is DatabaseManagerPaneSite) {
                stream = (sink as DatabaseManagerPaneSite).UncheckAddin(AttachContext.Source, childHandler);
                if (stream == null) {
                    State = SymbolFactoryPaneSite.handlerSet;
                    return false;
                }
            }
            else if (sink is DirectoryTypePaneSite) {
                var routeSink = sink as DirectoryTypePaneSite;
                XmlFileTablePaneSite nextNode;
                if ((nextNode = DisableNode(childHandler.ToTerminal.HostID)) == null) {
                    State = SymbolFactoryPaneSite.nameHandle;
                    return false;
                }

                short nextPort;
                // A far-end DatabaseManagerPaneSite must own a terminal that matches both the
                // route's destination and this connection's receiving port; that terminal's RxSlot
                // is passed on.
                if (nextNode is DatabaseManagerPaneSite) {
                    var terminal = (nextNode as DatabaseManagerPaneSite).UnregisterProcess.FirstOrDefault(
                        t => (t.Destination == AttachContext.Destination) &&
                             (t.RxPort == childHandler.ToTerminal.Port)
                        );
                    if (terminal == null) {
                        State = SymbolFactoryPaneSite.handlerSet;
                        return false;
                    }
                    nextPort = terminal.RxSlot;

                    stream = routeSink.ChangeNetwork(DisconnectServer.ChangeProject, AttachContext.Signal, 
                        AttachContext.Source, AttachContext.Destination, 
                        childHandler, nextPort);
                }
                else if (nextNode is DirectoryTypePaneSite) {
                    // Between two directory nodes, a stream returned by UncheckAddin is reused
                    // when it is not null; NavigateActivator creates one only otherwise.
                    stream = routeSink.UncheckAddin(AttachContext.Source, childHandler) 
                           ?? routeSink.NavigateActivator(DisconnectServer.ChangeProject, AttachContext.Signal, 
                                   AttachContext.Source, childHandler);
                }
                else {
                    State = SymbolFactoryPaneSite.nameHandle;
                    return false;
                }
                if (stream == null) {
                    State = SymbolFactoryPaneSite.idInitialized;
                    return false;
                }
            }
            else {
                State = SymbolFactoryPaneSite.nameHandle;
                return false;
            }

            // The stream is stored before the next hop runs, and the next hop reads its slot from
            // CloseConfig.AttachAssistant.
            CloseConfig.RebuildStore(stream);
            State = SymbolFactoryPaneSite.currentOptions;
            return true;
        }

        /// <summary>
        /// Joins two neighbouring connections through the node at the first one's ToTerminal host,
        /// which must be a DirectoryTypePaneSite. A DatabaseManagerPaneSite in that position throws
        /// NotSupportedException instead of setting a State value.
        /// </summary>
        private bool ToggleConnection(Connection childHandler, Connection sessionPosition) {
            var fromHostID = childHandler.ToTerminal.HostID;
            XmlFileTablePaneSite fromNode;
            if ((fromNode = DisableNode(fromHostID)) == null) {
                State = SymbolFactoryPaneSite.nameHandle;
                return false;
            }
            if (fromNode is DatabaseManagerPaneSite) {
                throw new NotSupportedException("Routing does not support statically-streaming 'through' nodes.");
            }

            XmlFileTablePaneSite toNode;
            if (!(fromNode is DirectoryTypePaneSite)) {
                State = SymbolFactoryPaneSite.nameHandle;
                return false;
            }
            var throughNode = fromNode as DirectoryTypePaneSite;

            if ((toNode = DisableNode(sessionPosition.ToTerminal.HostID)) == null) {
                State = SymbolFactoryPaneSite.nameHandle;
                return false;
            }

            var sourceID = DisconnectServer.ChangeProject;
            // The transmit slot comes from CloseConfig after the previous hop has stored its
            // stream.
            var txSlot = CloseConfig.AttachAssistant();

            short rxSlot;
            ThroughStream stream;
            // Uses the same terminal match as Exit, here against the second connection's receiving
            // port.
            if (toNode is DatabaseManagerPaneSite) {
                var terminal = (toNode as DatabaseManagerPaneSite).UnregisterProcess.FirstOrDefault(
                    t => (t.Destination == AttachContext.Destination) &&
                         (t.RxPort == sessionPosition.ToTerminal.Port)
                    );
                if (terminal == null) {
                    State = SymbolFactoryPaneSite.handlerSet;
                    return false;
                }
                rxSlot = terminal.RxSlot;

                stream = throughNode.CleanTeltanex(sourceID, AttachContext.Signal, AttachContext.Source, AttachContext.Destination, 
                    childHandler, txSlot, sessionPosition, rxSlot);
                if (stream == null) {
                    State = SymbolFactoryPaneSite.idInitialized;
                    return false;
                }
            }
            else if (toNode is DirectoryTypePaneSite) {
                // An existing through stream found by IncreasePane is reused; HideMemory creates
                // one only when that returns null.
                stream = throughNode.IncreasePane(AttachContext.Source, childHandler, txSlot, sessionPosition) 
                      ?? throughNode.HideMemory(sourceID, AttachContext.Signal, AttachContext.Source, childHandler, txSlot,
                                               sessionPosition);
                if (stream == null) {
                    State = SymbolFactoryPaneSite.idInitialized;
                    return false;
                }
            }
            else {
                State = SymbolFactoryPaneSite.nameHandle;
                return false;
            }

            CloseConfig.RebuildStore(stream);
            State = SymbolFactoryPaneSite.currentOptions;
            return true;
        }

        /// <summary>
        /// Ends the chain at the node for the connection's NetID.To host, not its ToTerminal host.
        /// </summary>
        private bool UncheckAddin(Connection childHandler) {
            XmlFileTablePaneSite finalNode;
            if ((finalNode = DisableNode(childHandler.NetID.To.HostID)) == null) {
                State = SymbolFactoryPaneSite.nameHandle;
                return false;
            }

            var rxSlot = CloseConfig.AttachAssistant();
            TerminalStream stream;
            // A failure at a DatabaseManagerPaneSite is reported as activeOptions. A node of
            // neither type gets a null stream and is reported as idInitialized.
            if (finalNode is DatabaseManagerPaneSite) {
                stream = (finalNode as DatabaseManagerPaneSite).DisconnectBookmark(AttachContext.Destination, childHandler, rxSlot);
                if (stream == null) {
                    State = SymbolFactoryPaneSite.activeOptions;
                    return false;
                }
            }
            else {
                var routeSink = finalNode as DirectoryTypePaneSite;
                stream = (routeSink != null) ? routeSink.CleanReference(
                    DisconnectServer.ChangeProject, AttachContext.Signal, AttachContext.Source, 
                    AttachContext.Destination, childHandler, rxSlot) : null;
                if (stream == null) {
                    State = SymbolFactoryPaneSite.idInitialized;
                    return false;
                }
            }

            CloseConfig.RebuildStore(stream);
            State = SymbolFactoryPaneSite.currentOptions;
            return true;
        }

        /// <summary>
        /// Sort key for the chains: their number of connections.
        /// </summary>
        private static int IncreasePane(List<ConnectionID> childHandler) {
            return childHandler.Count;
        }
    }
}

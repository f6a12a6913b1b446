/*
 * Extension queries over a node's four stream collections (RebuildImage, ResolveDockingPane,
 * CheckMenuItem and HideMethod) that find an existing stream to reuse or a free one to claim.
 * CheckMenuItem holds relay streams, which have both an Rx and a Tx end. The single-stream lookups
 * return the first match or null, except the receiver branch of NavigateSolution, which falls back
 * to ExtractBuilder. A stream counts as free when UpdateOptionsAndTestStream is null; SortForm
 * instead uses UsageCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine
{
    public static class RegistrySettingsRegistryTree
    {
        /// <summary>
        /// Passes all four collections to FileTypeStubLoader.ConnectWindow and materializes the
        /// result with ToArray.
        /// </summary>
        internal static IEnumerable<DeviceStreamRegistryTree> JoinAspect(this TemplateSetRegistryTree node)
        {
            return FileTypeStubLoader
               .ConnectWindow<DeviceStreamRegistryTree>(new IEnumerable<DeviceStreamRegistryTree>[] {node.RebuildImage, node.ResolveDockingPane, node.CheckMenuItem,
                                                node.HideMethod, }).ToArray();
        }

        /// <summary>
        /// Uses the two collections whose streams expose a Tx end (see QuoteOptions and
        /// DisconnectDialog); LoadWindow reads their Tx slots for Sink connections.
        /// </summary>
        internal static IEnumerable<TreeNodeLoaderRegistryTree> UnregisterEditor(
            this TemplateSetRegistryTree node)
        {
            return FileTypeStubLoader.ConnectWindow<TreeNodeLoaderRegistryTree>(new IEnumerable<TreeNodeLoaderRegistryTree>[] {
                                                                        node.ResolveDockingPane, node.CheckMenuItem, });
        }

        /// <summary>
        /// The Rx-end counterpart: receivers and relays, whose Rx slots LoadWindow reads for Source
        /// connections.
        /// </summary>
        internal static IEnumerable<DatabaseEditorRegistryTree> InsertPane(this TemplateSetRegistryTree node)
        {
            return FileTypeStubLoader.ConnectWindow<DatabaseEditorRegistryTree>(new IEnumerable<DatabaseEditorRegistryTree>[] {
                                                                     node.HideMethod, node.CheckMenuItem, });
        }

        /// <summary>
        /// Exact match on signal, source and destination; returns null when no stream in
        /// RebuildImage has all three.
        /// </summary>
        internal static PRIRORA.RoutingEngine.Streams.InternalStream LoadControl(this TemplateSetRegistryTree node, 
                                                     PRIRORA.RoutingEngine.Route.ActivatorHelperRegistryTree route)
        {
            return node.RebuildImage.FirstOrDefault(
                stream =>
                stream.Signal == route.Signal &&
                stream.Source == route.Source &&
                stream.Destination == route.Destination);
        }

        /// <summary>
        /// Destination is not compared, so any stream with the route's signal and source that
        /// leaves from connection.FromTerminal is returned, whatever the route's destination.
        /// </summary>
        internal static TeltanexTypeRegistryTree QuoteOptions(this TemplateSetRegistryTree node, 
                                                PRIRORA.RoutingEngine.Route.ActivatorHelperRegistryTree route, 
                                                Connection connection)
        {
            return node.ResolveDockingPane.FirstOrDefault(
                stream =>
                stream.Signal == route.Signal
                && stream.Source == route.Source
                && stream.Tx.Terminal.Equals(connection.FromTerminal));
        }

        /// <summary>
        /// With next, looks for a free relay that takes connection in and sends next out, and
        /// returns null if there is none. Without next, looks for a free receiver for the route's
        /// destination at connection.ToTerminal; failing that, it returns whatever ExtractBuilder
        /// yields for that destination and terminal.
        /// </summary>
        public static DatabaseEditorRegistryTree NavigateSolution(this TemplateSetRegistryTree node, 
                                             PRIRORA.RoutingEngine.Route.ActivatorHelperRegistryTree route, 
                                             Connection connection, 
                                             Connection next = null)
        {
            bool IsFreeReceiver(ConditionListRegistryTree stream)
            {
                return ((DatabaseEditorRegistryTree)stream).UpdateOptionsAndTestStream == null
                    && stream.Signal == route.Signal
                    && stream.Rx.Address == route.Destination
                    && stream.Rx.Terminal.Equals(connection.ToTerminal);
            }

            // Reached only on the branch where next is non-null.
            bool IsFreeRelay(WindowSetRegistryTree stream)
            {
                return ((DatabaseEditorRegistryTree)stream).UpdateOptionsAndTestStream == null
                    && stream.Signal == route.Signal
                    && stream.Rx.Terminal.Equals(connection.ToTerminal)
                    && stream.Tx.Terminal.Equals(next.FromTerminal);
            }

            if (next != null)
            {
                return node.CheckMenuItem.FirstOrDefault(IsFreeRelay);
            }
            else
            {
                var receiver = node.HideMethod.FirstOrDefault(IsFreeReceiver);
                if (receiver == null)
                {
                   receiver = node.ExtractBuilder(route.Destination, connection.ToTerminal);
                }
                return receiver;
            }
        }

        /// <summary>
        /// A relay counts as bound to sender when its UpdateOptionsAndTestStream equals sender; its
        /// Tx terminal must also be where connection leaves.
        /// </summary>
        internal static WindowSetRegistryTree SplitStore(this TemplateSetRegistryTree node,
                                                  TreeNodeLoaderRegistryTree sender,
                                                  Connection connection)
        {
            bool IsBoundToSender(WindowSetRegistryTree stream)
            {
                return sender.Equals(((DatabaseEditorRegistryTree)stream).UpdateOptionsAndTestStream)
                    && stream.Tx.Terminal.Equals(connection.FromTerminal);
            }
            return node.CheckMenuItem.FirstOrDefault(IsBoundToSender);
        }

        /// <summary>
        /// Unlike SplitStore, this wants an unbound relay and does not check the signal; the
        /// filters compose lazily and run once, in FirstOrDefault.
        /// </summary>
        public static WindowSetRegistryTree DisconnectDialog(this TemplateSetRegistryTree node,
                                               Connection incoming, short slot,
                                               Connection outgoing)
        {
            var streams =
                    node.CheckMenuItem.Where(
                        stream => stream.Rx.Terminal.Equals(incoming.ToTerminal)
                                && stream.Tx.Terminal.Equals(outgoing.FromTerminal)
                                && ((DatabaseEditorRegistryTree)stream).UpdateOptionsAndTestStream == null);

            // A virtual connection accepts a relay on any Rx slot; for a real one, slot 3 matches
            // only a relay whose Rx slot is 3.
            if (!incoming.IsVirtual)
            {
                streams = streams.Where(stream => stream.Rx.SlotNumber == slot);
            }

            return streams.FirstOrDefault();
        }

        /// <summary>
        /// Here a stream is free when UsageCount is 0, not when its binding is null. Matching is by
        /// signal, destination and Rx terminal, plus the Rx slot for non-virtual connections.
        /// </summary>
        internal static ConditionListRegistryTree SortForm(this TemplateSetRegistryTree node, 
                                        PRIRORA.RoutingEngine.Route.ActivatorHelperRegistryTree route, 
                                        Connection connection, short slot)
        {
            bool MatchesRoute(ConditionListRegistryTree stream) => stream.Signal == route.Signal
                                    && stream.Destination == route.Destination
                                    && stream.Rx.Terminal.Equals(connection.ToTerminal);

            var streams =
                    node.HideMethod.
                    Where(MatchesRoute);

            if (!connection.IsVirtual)
            {
                streams = streams.Where(stream => stream.Rx.SlotNumber == slot);
            }

            return streams.FirstOrDefault(stream => stream.UsageCount == 0);
        }

        /// <summary>
        /// Collects slot numbers of streams on the connection's port: Tx slots of Tx-side streams
        /// for a Sink, Rx slots of Rx-side streams for a Source. Only Port is compared, not the
        /// whole terminal, and duplicates are kept. Any other SignalFlows value returns null, not
        /// an empty array.
        /// </summary>
        public static short[] LoadWindow(this TemplateSetRegistryTree node, 
                                     Connection connection)
        {
            switch (connection.SignalFlows)
            {
                case SignalFlows.Sink:
                    short GetTxSlot(TreeNodeLoaderRegistryTree stream) => stream.Tx.SlotNumber;

                    return node.UnregisterEditor()
                        .Where(stream =>
                                stream.Tx.Terminal.Port == connection.FromTerminal.Port)
                        .Select(GetTxSlot)
                        .ToArray();

                case SignalFlows.Source:
                    short GetRxSlot(DatabaseEditorRegistryTree stream) => stream.Rx.SlotNumber;

                    return node.InsertPane()
                        .Where(stream =>
                                stream.Rx.Terminal.Port == connection.ToTerminal.Port)
                        .Select(GetRxSlot)
                        .ToArray();
                default:
                    return null;
            }
        }
    }
}

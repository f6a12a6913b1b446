using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Address = PRIRORA.SolraLor.Address;
using Host = PRIRORA.SolraLor.Domains.Host;
using HostID = PRIRORA.SolraLor.HostID;
using ISumsSignals = PRIRORA.SolraLor.ISumsSignals;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;
using InternalStream = PRIRORA.RoutingEngine.Streams.InternalStream;
using Result = PRIRORA.RoutingEngine.Result;

using Terminal = PRIRORA.SolraLor.Connections.Terminal;
using Signals = PRIRORA.SolraLor.Signals;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// The routing domain contains information about SolraLor streams associated with a particular host.
    /// </summary>
    public abstract class TemplateSetRegistryTree
    {
        private readonly Host host;
        private readonly QueueConverterRegistryTree factory;

        internal TemplateSetRegistryTree(Host host, QueueConverterRegistryTree factory)
        {
            this.host = host;
            this.factory = factory;
        }

        /// <summary>
        /// SeverityTraceSource for routing.
        /// </summary>
        public static readonly SeverityTraceSource factoryModalTraceSource = new SeverityTraceSource("Routing.Streams.StreamingNode", true);

        /// <summary>
        /// The HostID of the routing domain.
        /// </summary>
        public HostID QuoteSymbol { get { return host.Address.HostID; } }

        /// <summary>
        /// A list of all InternalStreams belonging to this domain.
        /// </summary>
        public IEnumerable<InternalStream> RebuildImage { get { return internalStreams; } }

        /// <summary>
        /// A list of all <see cref="TeltanexTypeRegistryTree"/> streams belonging to this domain.
        /// </summary>
        public IEnumerable<TeltanexTypeRegistryTree> ResolveDockingPane { get { return publisherStreams; } }

        /// <summary>
        /// A list of all <see cref="WindowSetRegistryTree"/> streams belonging to this domain.
        /// </summary>
        public IEnumerable<WindowSetRegistryTree> CheckMenuItem { get { return subscriberStreams; } }

        /// <summary>
        /// A list of all output nodes belonging to this domain.
        /// </summary>
        public IEnumerable<ConditionListRegistryTree> HideMethod { get { return trapNodes; } }

        /// <summary>
        /// Checks whether the specified stream must be kept in this domain when it is no longer in use.
        /// </summary>
        /// <param name="DeviceStreamRegistryTree">The stream to check.</param>
        /// <returns>True if the stream is kept, false if it is removed when no longer in use.</returns>
        protected abstract bool LoadWindow(DeviceStreamRegistryTree DeviceStreamRegistryTree);

        /// <summary>
        /// Search the output nodes for the first one with a queue that receives from the specified source and tap.
        /// If fewer output nodes share its destination and signal than the destination sums, a new output node
        /// is created and added.
        /// </summary>
        /// <param name="source">The source address to search for.</param>
        /// <param name="tap">The tap to search for.</param>
        /// <returns>The new output node, or <see langword="null"/> if there is no match or no node was needed.</returns>
        public ConditionListRegistryTree ExtractBuilder(Address source, Terminal tap)
        {
            // Get all nodes that match the specified source and tap.
            var nodesRegistryTree = from n in trapNodes where (((DatabaseEditorRegistryTree)n).UpdateOptionsAndTestStream != null) && (n.Rx.Address == source) && n.Rx.Terminal.Equals(tap) select n;

            // Only nodes whose queue is still attached are matched; a node whose last use cleared
            // its queue is skipped, so an idle node is never taken as the template for a new one.
            ConditionListRegistryTree nodeRegistryTree = nodesRegistryTree.FirstOrDefault();

            if (nodeRegistryTree == null)
                return null;

            // If the destination is not an ISumsSignals, the limit is 0 and no node is ever added,
            // because num (at least 0) can never be below 0.
            uint min = GetSumCounts(nodeRegistryTree.Destination);
            int num = GetCommand(nodeRegistryTree.Destination, nodeRegistryTree.Signal);

            ConditionListRegistryTree outputNodeRegistryTree = null;
            // Example: a destination summing 3 signals with 2 nodes already on this signal gets a
            // third node; once 3 exist, null is returned although a match was found.
            if (num < min)
            {
                // Fewer nodes than summed signals.
                outputNodeRegistryTree = new ConditionListRegistryTree(nodeRegistryTree.ServerId, nodeRegistryTree.Signal, nodeRegistryTree.Rx);
                // The new node shares the matched node's ServerId, Signal and Rx, so it counts
                // toward the same destination and signal on the next call.
                trapNodes.Add(outputNodeRegistryTree);
            }
            return outputNodeRegistryTree;
        }

        /// <summary>
        /// Checks whether the specified stream belongs to this domain.
        /// </summary>
        /// <param name="DeviceStreamRegistryTree">The stream to check.</param>
        /// <returns>True if the stream is not null and belongs to this domain.</returns>
        protected bool DisposeDirectory(DeviceStreamRegistryTree DeviceStreamRegistryTree)
        {
            // Null is rejected here, so every caller that checks this first can dereference the
            // stream afterwards.
            return DeviceStreamRegistryTree != null && DeviceStreamRegistryTree.NodeID == QuoteSymbol;
        }

        /// <summary>
        /// Check if the specified stream can be added, and add it if it can.
        /// </summary>
        /// <param name="DeviceStreamRegistryTree">The stream to add.</param>
        /// <returns>The result of adding the stream.</returns>
        protected Result ProcessNetwork(DeviceStreamRegistryTree DeviceStreamRegistryTree)
        {
            if (!DisposeDirectory(DeviceStreamRegistryTree))
                return Result.InvalidStream;

            // The order of the type tests matters if these types derive from one another: a stream
            // is filed under the first type it matches and stays out of the later lists.
            if (DeviceStreamRegistryTree is InternalStream)
                internalStreams.Add(DeviceStreamRegistryTree as InternalStream);
            else if (DeviceStreamRegistryTree is ConditionListRegistryTree)
                trapNodes.Add(DeviceStreamRegistryTree as ConditionListRegistryTree);
            else if (DeviceStreamRegistryTree is TeltanexTypeRegistryTree)
                publisherStreams.Add(DeviceStreamRegistryTree as TeltanexTypeRegistryTree);
            else if (DeviceStreamRegistryTree is WindowSetRegistryTree)
                subscriberStreams.Add(DeviceStreamRegistryTree as WindowSetRegistryTree);
            else
                return Result.NotSupported;
            // Nothing stops the same stream being added twice; whether the list holds duplicates
            // depends on SynchronizedList.
            return Result.Ok;
        }

        /// <summary>
        /// Check if the specified stream can be removed, and remove it if it can.
        /// </summary>
        /// <param name="DeviceStreamRegistryTree">The stream to remove.</param>
        /// <returns>The result of removing the stream.</returns>
        protected Result QuoteDisk(DeviceStreamRegistryTree DeviceStreamRegistryTree)
        {
            if (!DisposeDirectory(DeviceStreamRegistryTree))
                return Result.InvalidStream;

            // Removal uses the same type order as adding, so a stream is looked up in the same
            // list it was filed in.
            if (DeviceStreamRegistryTree is InternalStream)
                internalStreams.Remove(DeviceStreamRegistryTree as InternalStream);
            else if (DeviceStreamRegistryTree is ConditionListRegistryTree)
                trapNodes.Remove(DeviceStreamRegistryTree as ConditionListRegistryTree);
            else if (DeviceStreamRegistryTree is TeltanexTypeRegistryTree)
                publisherStreams.Remove(DeviceStreamRegistryTree as TeltanexTypeRegistryTree);
            else if (DeviceStreamRegistryTree is WindowSetRegistryTree)
                subscriberStreams.Remove(DeviceStreamRegistryTree as WindowSetRegistryTree);
            else
                return Result.NotSupported;
            return Result.Ok;
        }

        private readonly PRIRORA.SolraLor.SynchronizedList<InternalStream> internalStreams = new PRIRORA.SolraLor.SynchronizedList<InternalStream>();
        private readonly PRIRORA.SolraLor.SynchronizedList<TeltanexTypeRegistryTree> publisherStreams = new PRIRORA.SolraLor.SynchronizedList<TeltanexTypeRegistryTree>();
        private readonly PRIRORA.SolraLor.SynchronizedList<WindowSetRegistryTree> subscriberStreams = new PRIRORA.SolraLor.SynchronizedList<WindowSetRegistryTree>();
        private readonly PRIRORA.SolraLor.SynchronizedList<ConditionListRegistryTree> trapNodes = new PRIRORA.SolraLor.SynchronizedList<ConditionListRegistryTree>();

        /// <summary>
        /// Increments the usage count of the specified stream and starts it if it was not in use.
        /// If the stream did not belong to this domain, or could not be used, an error code is returned.
        /// </summary>
        /// <param name="DeviceStreamRegistryTree">The stream to use.</param>
        /// <param name="illustrationType">The input stream to attach to the stream, if any.</param>
        /// <returns>The result of using the stream.</returns>
        internal Result SelectMenu(DeviceStreamRegistryTree DeviceStreamRegistryTree, DeviceStreamRegistryTree illustrationType = null)
        {
            // A null stream or one from another host returns InvalidStream before any usage count
            // changes.
            if (!DisposeDirectory(DeviceStreamRegistryTree))
                return Result.InvalidStream;

            try
            {
                // The input is attached before the usage count is raised, because the attach only
                // happens while the count is still 0, that is, on first use.
                ChangingLayoutManager(DeviceStreamRegistryTree, illustrationType);

                // Increment the usage count (also opens the receiver and subscribes the stream, if needed).
                if (!DeviceStreamRegistryTree.UpdatePackageAndTestStream())
                    return Result.InvalidStream;

                // If the usage count goes from 0 to 1, the stream was not used or had failed before,
                // so start it now (should always happen for an explicitly added stream, except if
                // the stream was already in use and was added again to increment usage; this is
                // useful for error streams).
                if (DeviceStreamRegistryTree.UsageCount == 1)
                {
                    // Start is sent only on the 0 to 1 step; later uses only raise the count.
                    Result result = factory.DetachBookmark(PaneSetRegistryTree.Start, DeviceStreamRegistryTree);
                    if (result != Result.Ok)
                    {
                        // The start failure is logged, and the usage count taken above is given
                        // back so the stream returns to 0 and is not left marked as in use.
                        factoryModalTraceSource.TraceEvent(TraceEventType.Error, 0, "IncrementStreamUsage encountered problem starting stream {0}: {1}", DeviceStreamRegistryTree, result);

                        // Stream start failed.  Close subscriber to release resources.
                        DeviceStreamRegistryTree.ExitOutlineAndTestStream();
                        // After a failed start the count is back at 0, so the finally block also
                        // detaches the input queue.
                        return result;
                    }
                }

                return Result.Ok;
            }
            finally
            {
                // Need to remove the queue in all cases if the usage count is zero.
                var pane = DeviceStreamRegistryTree as DatabaseEditorRegistryTree;
                // This runs on every exit, including exceptions and the InvalidStream return, so
                // an input attached for a use that never took hold is always cleared.
                if (pane != null && DeviceStreamRegistryTree.UsageCount == 0)
                    pane.UpdateOptionsAndTestStream = null;
            }
        }

        internal Result DisposeTemplate(DeviceStreamRegistryTree DeviceStreamRegistryTree)
        {
            // Decrementing follows the same ownership check as incrementing, so counts only change
            // for streams of this host.
            if (!DisposeDirectory(DeviceStreamRegistryTree))
                return Result.InvalidStream;

            // Decrement the usage count (also closes the receiver and unsubscribes this stream, if needed).
            if (!DeviceStreamRegistryTree.ExitOutlineAndTestStream())
                return Result.InvalidStream;

            // If the usage count goes from 1 to 0, the stream is no longer in use, so the stream must be
            // stopped now.
            if (DeviceStreamRegistryTree.UsageCount == 0)
            {
                // Stop is sent only on the 1 to 0 step. A failed stop is only logged, and the
                // stream is still treated as stopped and cleaned up.
                Result result = factory.DetachBookmark(PaneSetRegistryTree.Stop, DeviceStreamRegistryTree);

                if (result != Result.Ok)
                    factoryModalTraceSource.TraceEvent(TraceEventType.Error, 0, "DecrementStreamUsage encountered problem stopping stream {0}: {1}", DeviceStreamRegistryTree, result);

                // Stop publishing and remove the queue.
                var pane = DeviceStreamRegistryTree as DatabaseEditorRegistryTree;
                // The queue is cleared here as well, which makes the node matchable again only
                // once it is reused with a new input.
                if (pane != null)
                    pane.UpdateOptionsAndTestStream = null;

                // Remove autodeleted stream.
                if (!LoadWindow(DeviceStreamRegistryTree))
                    QuoteDisk(DeviceStreamRegistryTree);
            }

            // Ok is returned even when stopping failed, because the usage count has already been
            // lowered.
            return Result.Ok;
        }

        private static void ChangingLayoutManager(DeviceStreamRegistryTree DeviceStreamRegistryTree, DeviceStreamRegistryTree illustrationType)
        {
            // With no input given, the stream keeps whatever input it already has.
            if (illustrationType == null)
                return;
            var inputStream = illustrationType as TreeNodeLoaderRegistryTree;
            var pub = DeviceStreamRegistryTree as DatabaseEditorRegistryTree;
            // On later uses the existing input is kept and the new one is ignored. A stream that
            // is not a DatabaseEditorRegistryTree would throw here on first use, and the same
            // happens if the input is not a TreeNodeLoaderRegistryTree.
            if (DeviceStreamRegistryTree.UsageCount == 0)
                pub.UpdateOptionsAndTestStream = inputStream;
        }

        private uint GetSumCounts(Address source)
        {
            uint num = 0;
            // The host is asked for the element at this address; only elements that sum signals
            // give a nonzero limit.
            var signals = host.Get(source) as ISumsSignals;
            if (signals != null)
                num = signals.SummingCount;
            return num;
        }

        private int GetCommand(Address destination, Signals signals)
        {
            // Counts existing nodes of any state, including idle ones with no queue.
            return trapNodes.Count(n => (n.Destination == destination) && (n.Signal == signals));
        }
    }
}

/*
 * Models routes through a streaming network and the steps that obtain streams along them.
 * ActivatorStreamMethodTree wraps the ordered connection IDs of one route and resolves them
 * against the network manager and the node registry. When the route visits exactly three hosts, it
 * also records the middle host's dynamic node. PageTreeMethodTree's extensions collect those
 * middle nodes and move routes through preferred nodes to the front. AssistantTreeMethodTree and
 * DatabaseMethodTree share their base class's context, signal specifier and Result; each looks up
 * nodes, tries to get a stream, and leaves the outcome in Result. MethodEventArgsMethodTree, a
 * shared MEF export, maps a connection's classification title to a protocol and passes resource
 * allocation to that protocol's allocator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Holds one route as connection IDs in travel order; the first connection's From terminal and
    /// the last one's To terminal are the route's two ends.
    /// </summary>
    internal sealed class ActivatorStreamMethodTree : DisposableObject
    {
        private IStreamingContext streamingContext;
        private readonly ConnectionID[] routeConnections;
        private readonly HostID[] visitedHosts;
        private DynamicStreamingNode dynamicThroughNode;

        public ActivatorStreamMethodTree([JetBrains.Annotations.NotNull] IStreamingContext context, ConnectionID[] connectionIds)
        {
            streamingContext = context;
            routeConnections = connectionIds;
            // The visited hosts are computed once here, so later properties work from this
            // snapshot rather than re-deriving it from the connections.
            visitedHosts = connectionIds.VisitedHosts().ToArray();

            // Only a three-host route has a single intermediate host, for example hosts A, B, C
            // give index 1, which is B. The node is kept only if it is a DynamicStreamingNode; for
            // any other node type or host count DynamicThroughNode stays null.
            if (visitedHosts.Length == 3)
            {
                DynamicThroughNode = context.Nodes.Get(visitedHosts[1]) as DynamicStreamingNode;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so callers share the same instance the route uses.
        /// </summary>
        public ConnectionID[] FindStreamAndPublishLine => routeConnections;


        public Connection[] DeployAssemblyAndPublishLine
        {
            get
            {
                var connections = streamingContext.NetManager.Connections;
                // Each access resolves every ID again through the network manager's connection
                // list, so the result reflects current connections and keeps the route's order.
                return routeConnections.Select(connections.GetConnection).ToArray();
            }
        }

        /// <summary>
        /// Indexes the first and last elements, so an empty connection array makes these two
        /// properties throw IndexOutOfRangeException.
        /// </summary>
        public Terminal JoinPackageAndPublishLine => routeConnections[0].From;

        public Terminal JoinSelectionAndPublishLine => routeConnections[routeConnections.Length - 1].To;

        /// <summary>
        /// Rebuilds the connection array on every read, then checks that all of those connections
        /// are online, passing the context's trace along.
        /// </summary>
        public bool AttachTreeNodeAndPublishLine => DeployAssemblyAndPublishLine.AllAreOnline(streamingContext.Trace);

        public bool PublishDriveAndPublishLine
        {
            get
            {
                Registry<HostID, StreamingNode> nodes = streamingContext.Nodes;
                // True only when every visited host has a registered node; All returns true for an
                // empty host list.
                return visitedHosts.Select(nodes.Get).All(node => node != null);
            }
        }

        [CanBeNull]
        public DynamicStreamingNode DynamicThroughNode
        {
            get => dynamicThroughNode;
            private set => dynamicThroughNode = value;
        }

        /// <summary>
        /// Joins each connection's decorated string, terminals included, with ", " between entries.
        /// </summary>
        public override string ToString() => routeConnections.Select(ToDisplayString).AsString(false, false, ", ");

        protected override void Dispose(bool canDisposeManagedResources)
        {
            // Clears the context and through-node references; members that read streamingContext
            // can no longer be used after this runs. The finally block makes sure the base
            // disposal runs even if clearing throws.
            try
            {
                if (canDisposeManagedResources)
                {
                    DynamicThroughNode = null;
                    streamingContext = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        [CanBeNull]
        private string ToDisplayString(ConnectionID connectionId) => connectionId.ToDecoratedString(streamingContext.NetManager, DecoratedStringFlags.IncludeTerminals);
    }

    internal static class PageTreeMethodTree
    {
        /// <summary>
        /// Takes each route's through node and removes duplicates, so several routes through the
        /// same middle node yield it once; routes without a through node contribute a null entry.
        /// </summary>
        public static DynamicStreamingNode[] PublishLine(this IEnumerable<ActivatorStreamMethodTree> routes) => routes.Select(route => route.DynamicThroughNode).Distinct().ToArray();

        public static IEnumerable<ActivatorStreamMethodTree> RebuildServer(this IEnumerable<ActivatorStreamMethodTree> routes, HashSet<DynamicStreamingNode> preferredNodes)
        {
            // Splits routes by whether their through node is in preferredNodes, and the grouping
            // runs immediately when the method is called. Each group is copied to an array, so
            // enumerating the result later does not regroup the routes.
            var grouped = routes.GroupBy(route => preferredNodes.Contains(route.DynamicThroughNode)).ToDictionary(group => group.Key, group => group.ToArray().AsEnumerable());
            // Emits the preferred group first, then the rest, keeping the input order within each
            // group; a missing group adds nothing. Example: R1 not preferred, R2 and R3 preferred,
            // gives R2, R3, R1.
            return new[] {true, false}.SelectMany(key => grouped.TryGetValueOrDefault(key, Enumerable.Empty<ActivatorStreamMethodTree>()));
        }
    }


    /// <summary>
    /// Base for stream lookups: derived methods record their outcome in Result, which keeps the
    /// value from the last call until another call overwrites it.
    /// </summary>
    internal abstract class BitmapEventArgsMethodTree : DisposableObject
    {
        protected BitmapEventArgsMethodTree([JetBrains.Annotations.NotNull] IStreamingContext context, [JetBrains.Annotations.NotNull] ISpecifiesStreamedSignal signalSpecifier)
        {
            StreamingContext = context;
            SignalSpecifier = signalSpecifier;
        }

        public Result Result { get; protected set; }

        protected IStreamingContext StreamingContext { get; private set; }

        [JetBrains.Annotations.NotNull]
        protected ISpecifiesStreamedSignal SignalSpecifier { get; private set; }

        /// <summary>
        /// This is the local host's ID, which a dynamic node's stream builder receives when it
        /// creates a terminal stream.
        /// </summary>
        protected HostID ToggleTemplateAndPublishLine => StreamingContext.NetManager.LocalId;

        [CanBeNull]
        protected StreamingNode AddConditionAndPublishLine(HostID hostId)
        {
            // Returns null for a host with no registered node; callers turn that into
            // Result.UnknownNode.
            return StreamingContext.Nodes.Get(hostId);
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    StreamingContext = null;
                    SignalSpecifier = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }

    /// <summary>
    /// Only carries the context and signal specifier; both have public setters and are cleared on
    /// disposal.
    /// </summary>
    internal sealed class PaneResolverMethodTree : DisposableObject
    {
        public PaneResolverMethodTree([JetBrains.Annotations.NotNull] IStreamingContext context, [JetBrains.Annotations.NotNull] ISpecifiesStreamedSignal signalSpecifier)
        {
            Context = context;
            StreamedSignalSpecifier = signalSpecifier;
        }

        [JetBrains.Annotations.NotNull]
        public IStreamingContext Context { get; set; }

        [JetBrains.Annotations.NotNull]
        public ISpecifiesStreamedSignal StreamedSignalSpecifier { get; set; }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    Context = null;
                    StreamedSignalSpecifier = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }

    internal class AssistantTreeMethodTree : BitmapEventArgsMethodTree
    {
        private ConnectionLayoutMethodTree connectionLayout;

        public AssistantTreeMethodTree([JetBrains.Annotations.NotNull] IStreamingContext context, [JetBrains.Annotations.NotNull] ISpecifiesStreamedSignal signalSpecifier, [JetBrains.Annotations.NotNull] ConnectionLayoutMethodTree layout) : base(context, signalSpecifier)
        {
            connectionLayout = layout;
        }

        [CanBeNull]
        public TerminalStream TestGroupAndPublishLine([JetBrains.Annotations.NotNull] Connection connection)
        {
            var node = AddConditionAndPublishLine(connection.ToTerminal.HostID);

            if (node == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // The layout's CheckDatabase must implement IStreamsOut; otherwise the as-cast yields
            // null and reading Tx throws. Its transmit slot number is passed to both stream
            // requests below.
            var slotNumber = (connectionLayout.CheckDatabase as IStreamsOut).Tx.SlotNumber;
            var stream = node.OrderToolbar(SignalSpecifier, connection, slotNumber);

            if (stream != null)
            {
                Result = Result.Ok;
                return stream;
            }

            if (node is StaticStreamingNode)
            {
                Result = Result.NoStream;
                return null;
            }

            // A node that is neither static nor dynamic leaves stream null here, so the method
            // ends with InsufficientResources.
            if (node is DynamicStreamingNode dynamicNode)
            {
                stream = dynamicNode.StreamBuilder.DisconnectBitmap(ToggleTemplateAndPublishLine, SignalSpecifier, connection, slotNumber);
            }

            if (stream == null)
            {
                Result = Result.InsufficientResources;
            }
            else
            {
                Result = Result.Ok;
            }

            return stream;
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    connectionLayout = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }

    internal class DatabaseMethodTree : BitmapEventArgsMethodTree
    {
        private ConnectionLayoutMethodTree connectionLayout;

        public DatabaseMethodTree([JetBrains.Annotations.NotNull] IStreamingContext context, [JetBrains.Annotations.NotNull] ISpecifiesStreamedSignal signalSpecifier, [JetBrains.Annotations.NotNull] ConnectionLayoutMethodTree layout) : base(context, signalSpecifier)
        {
            PriroraAssert.Assert(context != null);
            PriroraAssert.Assert(signalSpecifier != null);
            PriroraAssert.Assert(layout != null);
            connectionLayout = layout;
        }

        [CanBeNull]
        private StreamingNode GetJunctionNode([JetBrains.Annotations.NotNull] Connection incoming, [JetBrains.Annotations.NotNull] Connection outgoing)
        {
            PriroraAssert.Assert(incoming != null);
            PriroraAssert.Assert(outgoing != null);
            var hostId = incoming.ToTerminal.HostID;

            if (hostId != outgoing.FromTerminal.HostID)
            {
                throw new ArgumentException("Invalid combination of connections");
            }

            return AddConditionAndPublishLine(hostId);
        }

        [CanBeNull]
        public ThroughStream SelectBookmarkAndPublishLine([JetBrains.Annotations.NotNull] Connection incoming, [JetBrains.Annotations.NotNull] Connection outgoing)
        {
            PriroraAssert.Assert(incoming != null);
            PriroraAssert.Assert(outgoing != null);

            var junctionNode = GetJunctionNode(incoming, outgoing);

            if (junctionNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            var nextNode = AddConditionAndPublishLine(outgoing.ToTerminal.HostID);

            if (nextNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            if (nextNode is StaticStreamingNode)
            {
                Result = Result.NotSupported;
                return null;
            }

            if (!(junctionNode is DynamicStreamingNode dynamicNode))
            {
                Result = Result.NoStream;
                return null;
            }

            // The layout's CheckDatabase is expected to be an OriginStream, and its Tx slot number
            // is the one handed to the dynamic node.
            var originStream = connectionLayout.CheckDatabase as OriginStream;
            PriroraAssert.Assert(originStream != null);
            var slotNumber = originStream.Tx.SlotNumber;
            // An already allocated through stream for this origin stream and outgoing connection
            // is reused first, so a second one is only requested when none exists.
            var throughStream = junctionNode.ThroughStreams.FirstAllocated(originStream, outgoing);

            if (throughStream == null)
            {
                throughStream = dynamicNode.OrderMenu(incoming, slotNumber, outgoing, originStream, SignalSpecifier);
            }

            if (throughStream == null)
            {
                Result = Result.InsufficientResources;
            }

            return throughStream;
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    connectionLayout = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }

    /// <summary>
    /// The Shared creation policy makes the MEF container give the same instance to every importer.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MethodEventArgsMethodTree
    {
        private readonly CommunicationsProtocolRegistry protocolRegistry;
        private readonly StreamingResourceAllocatorRegistry allocatorRegistry;

        /// <summary>
        /// MEF calls this private constructor and supplies the allocator registry, while the
        /// protocol registry comes from its singleton instance.
        /// </summary>
        [ImportingConstructor]
        private MethodEventArgsMethodTree([Import] StreamingResourceAllocatorRegistry allocatorRegistry)
        {
            protocolRegistry = Singleton<CommunicationsProtocolRegistry>.Instance;
            this.allocatorRegistry = allocatorRegistry;
        }

        [JetBrains.Annotations.NotNull]
        public CommunicationsProtocol RebuildServer([JetBrains.Annotations.NotNull] Connection connection)
        {
            PriroraAssert.Assert(connection != null);

            var protocol = protocolRegistry.GetProtocol(connection.Classification.Title);

            if (protocol == null)
            {
                throw new ArgumentException("Connection is of a classification for which there is no known protocol.", "connection");
            }

            return protocol;
        }

        /// <summary>
        /// The protocol comes from the specification's Tx connection, and an unknown protocol
        /// throws rather than returning false. False means no allocator is registered for that
        /// protocol or the origin-stream allocation failed; the &amp;&amp; stops the call when
        /// there is no allocator.
        /// </summary>
        public bool CheckDatabase([JetBrains.Annotations.NotNull] StreamingResourceSpecification specification, Address address)
        {
            PriroraAssert.Assert(specification != null);
            var protocol = RebuildServer(specification.TxConnection);
            var allocator = allocatorRegistry.GetResourceAllocator(protocol);
            return allocator != null && allocator.AllocateForOriginStream(specification, address);
        }

        /// <summary>
        /// Resolves the protocol and allocator the same way as CheckDatabase, then asks for a
        /// through-stream allocation fed by source.
        /// </summary>
        public bool SelectDockingPane([JetBrains.Annotations.NotNull] StreamingResourceSpecification specification, [JetBrains.Annotations.NotNull] IStreamsOut source, [JetBrains.Annotations.NotNull] Connection connection)
        {
            PriroraAssert.Assert(specification != null);
            PriroraAssert.Assert(source != null);
            var protocol = RebuildServer(specification.TxConnection);
            var allocator = allocatorRegistry.GetResourceAllocator(protocol);
            return allocator != null && allocator.AllocateForThroughStream(specification, source);
        }
    }
}

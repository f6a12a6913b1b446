/*
 * Collects the candidate chains of connections for one streamed signal and hands them out in the
 * order they should be tried. The constructor asks the connection manager for chains between the
 * signal's source and destination hosts, wraps each in a PageTypeActivityService and keeps only
 * the usable ones. CopyTeltanexAndClonePane yields static chains (those with no dynamic through
 * node) shortest first, then the dynamic chains left after the context's node nominators pick
 * through nodes. The instance owns the wrapped chains and disposes them, and editorScope must stay
 * alive while it is used, since tracing and node descriptions read its context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class DomainLayoutActivityService : DisposableObject
    {
        private EditorScopeActivityService editorScope;
        /// <summary>
        /// Holds both static chains and chains with a dynamic through node; it is null only after
        /// Dispose.
        /// </summary>
        private PageTypeActivityService[] SG_DynamicChainInternalNodes;
        private TraceSource trace
        {
            get
            {
                return editorScope.Context.Trace;
            }
        }

        public DomainLayoutActivityService(EditorScopeActivityService editorScope)
        {
            this.editorScope = editorScope;
            // Throws ApplicationException when the connection manager returns null, so a
            // constructed instance always has an array, possibly empty.
            var connectionChains = GetConnectionChains(this.editorScope);

            {
                // Chains whose CleanContextAndClonePane is false are disposed and dropped here, so
                // later enumerations never see them.
                this.SG_DynamicChainInternalNodes = connectionChains
                    .Select(c => new PageTypeActivityService(this.editorScope.Context, c))
                    .Where(c =>
                    {
                        if (c.CleanContextAndClonePane)
                        {
                            return true;
                        }
                        c.Dispose();
                        return false;
                    })
                    .ToArray();
            }

        }

        private static IEnumerable<ConnectionID[]> GetConnectionChains(EditorScopeActivityService editorScope)
        {
            var connMgr = editorScope.Context.NetManager.Connections;
            var sigSpec = editorScope.StreamedSignalSpecifier;
            // Each returned chain is an array of ConnectionID leading from the signal's source
            // host to its destination host.
            var connectionChains = connMgr.GetConnectionChains(sigSpec.Source.HostID,
                sigSpec.Destination.HostID, sigSpec.Signal, 2);

            if (connectionChains == null)
            {
                throw new ApplicationException("Got null connection chains for external path");
            }

            return connectionChains;
        }

        /// <summary>
        /// Return all static and nominated dynamic chains of connections.
        /// </summary>
        public IEnumerable<PageTypeActivityService> CopyTeltanexAndClonePane
        {
            get
            {
                // Static chains come before dynamic ones. StaticChains is an iterator and runs
                // only when enumerated, but the NominatedDynamicChains getter is not, so node
                // nomination and its trace happen as soon as this property is read.
                return Enumerables.Flatten(
                    this.StaticChains,
                    this.NominatedDynamicChains);
            }
        }

        private IEnumerable<PageTypeActivityService> StaticChains
        {
            get
            {
                Debug.Assert(this.SG_DynamicChainInternalNodes != null);
                // Ordering by PrintComponentAndClonePane.Length puts shorter chains first: chains
                // of lengths 3, 1 and 2 are yielded as 1, 2, 3. OrderBy is stable, so chains of
                // equal length keep their array order.
                foreach (var enabled in this.SG_DynamicChainInternalNodes.Where(c => c.DynamicThroughNode == null)
                        .OrderBy(c => c.PrintComponentAndClonePane.Length))
                {
                    // The lambda defers building the message until the trace switch allows Verbose
                    // output.
                    this.TraceLazily(TraceEventType.Verbose,
                        () => string.Concat("Nominating static chain ", enabled));

                    yield return enabled;
                }
            }
        }

        private IEnumerable<PageTypeActivityService> NominatedDynamicChains
        {
            get
            {
                Debug.Assert(this.SG_DynamicChainInternalNodes != null);
                // ToArray takes one snapshot, so BuildMemory and ClonePane both work on the same
                // chains in the same order.
                var connectedChains =
                    this.SG_DynamicChainInternalNodes.Where(c => c.DynamicThroughNode != null)
                    .OrderByDescending(c => c.UncheckActivityAndClonePane).ToArray();

                // The nodes gathered from the dynamic chains are offered to the nominators, and
                // the nominated set is handed to ClonePane together with the chains.
                var nominatedNodes = NominateThroughNodes(ControlTypeActivityService.BuildMemory(connectedChains));

                this.TraceLazily(TraceEventType.Verbose, () => string.Format(
                    "Nominated dynamic nodes: {0}.", this.DescribeNodes(nominatedNodes)));

                return ControlTypeActivityService.ClonePane(connectedChains, nominatedNodes);
            }
        }

        private HashSet<DynamicStreamingNode> NominateThroughNodes(DynamicStreamingNode[] dynamicStreamingNodesCreated)
        {
            // Every nominator in the context is asked once with the same nodes and signal
            // specifier; null answers are dropped, and a node named by several nominators appears
            // once in the set.
            return new HashSet<DynamicStreamingNode>
                (this.editorScope.Context.NodeNominators
                .Select(y => y.NominateThroughNode(dynamicStreamingNodesCreated, this.editorScope.StreamedSignalSpecifier))
                .WhereNotNull()
                .Distinct());
        }

        private void TraceLazily(TraceEventType type, Func<string> message)
        {
            // Checking the switch first avoids running the message factory, and so DescribeNodes,
            // when this event type is filtered out.
            if (this.trace.Switch.ShouldTrace(type))
            {
                this.trace.TraceEvent(type, 0, message());
            }
        }

        private string DescribeNodes(ICollection<DynamicStreamingNode> nominatedNodes)
        {
            // An empty set is written as "none"; otherwise each node's decorated local ID is
            // joined with ", ".
            return nominatedNodes.Count <= 0
                ? "none"
                : nominatedNodes
                    .Select(DescribeNode)
                    .AsString(false, false, ", ");
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // After the chains are disposed the field is set to null, so a second Dispose
                    // skips them; base.Dispose runs in finally even if a chain's disposal throws.
                    this.editorScope = null;

                    var connectionChains = this.SG_DynamicChainInternalNodes;
                    if (connectionChains != null)
                    {
                        connectionChains.DisposeAll();
                        this.SG_DynamicChainInternalNodes = null;
                    }
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        private string DescribeNode(DynamicStreamingNode dynamicStreamingNodesCreated)
        {
            // Reads the network manager through editorScope, so this only works before Dispose
            // clears that field.
            return dynamicStreamingNodesCreated.LocalID.ToDecoratedString(this.editorScope.Context.NetManager,
                DecoratedStringFlags.NoParentheses);
        }
    }
}

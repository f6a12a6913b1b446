/*
 * Builds the candidate connection chains for an externally streamed signal and orders them for
 * trial. The constructor asks the net manager for chains between the source and destination hosts
 * and wraps each chain. FreeClientAndAttachConnection then yields static chains first, followed by
 * dynamic chains limited to the nodes picked by the context's nominators. The instance owns the
 * kept chains and disposes them in Dispose, so callers must finish enumerating first.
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
    // Nominates any dynamically streamed signal node on the routing path.
    internal sealed class EmulatorContextGroupAttribute : DisposableObject
    {
        /// <summary>
        /// Passed as the connection-type argument to every GetConnectionChains lookup made here.
        /// </summary>
        private const ushort ExternalConnectionType = 2;

        private PaneEditorGroupAttribute routingContext;
        private DirectoryGroupAttribute[] chains;

        public EmulatorContextGroupAttribute(PaneEditorGroupAttribute context)
        {
            var connectionChains = GetConnectionChains(context);
            this.routingContext = context;
            // Only chains whose JoinTemplateAndAttachConnection is true are kept, the others are
            // disposed; an empty array yields no candidates rather than failing.
            this.chains = connectionChains
                .Select(chain => new DirectoryGroupAttribute(context.Context, chain))
                .Where(chain =>
                {
                    if (chain.JoinTemplateAndAttachConnection)
                        return true;
                    chain.Dispose();
                    return false;
                })
                .ToArray();
        }

        private static IEnumerable<ConnectionID[]> GetConnectionChains(PaneEditorGroupAttribute context)
        {
            var connections = context.Context.NetManager.Connections;
            var specifier = context.StreamedSignalSpecifier;
            var result = connections.GetConnectionChains(specifier.Source.HostID, specifier.Destination.HostID, specifier.Signal, ExternalConnectionType);
            // A null result is an error and throws, whereas an empty result is allowed and simply
            // produces no chains.
            if (result == null)
                throw new ApplicationException("Got null connection chains for external path");
            return result;
        }

        private TraceSource Trace { get { return this.routingContext.Context.Trace; } }

        /// <summary>
        /// DynamicChains is evaluated as an argument, so nomination and its trace run as soon as
        /// this property is read, while static chains are yielded lazily.
        /// </summary>
        public IEnumerable<DirectoryGroupAttribute> FreeClientAndAttachConnection
        {
            get
            {
                return Enumerables.Flatten(this.StaticChains, this.DynamicChains);
            }
        }

        // Returns externally described chains without dynamic nodes, shortest first.
        private IEnumerable<DirectoryGroupAttribute> StaticChains
        {
            get
            {
                // Sorted by InsertAndAttachConnection length ascending. OrderBy is stable, so
                // chains of equal length keep their constructor order.
                var staticChains = this.chains
                    .Where(chain => chain.DynamicThroughNode == null)
                    .OrderBy(chain => chain.InsertAndAttachConnection.Length);
                foreach (var chain in staticChains)
                {
                    // TraceLazy builds the message only when the trace switch accepts Verbose.
                    this.TraceLazy(TraceEventType.Verbose, () => string.Concat("Nominating static chain ", chain));
                    yield return chain;
                }
            }
        }

        // Returns chains with dynamic nodes, restricted to the nominated nodes.
        private IEnumerable<DirectoryGroupAttribute> DynamicChains
        {
            get
            {
                // Sorted by ListEmulatorAndAttachConnection descending and materialised once, so
                // the same array is handed to both CloseActivator and ClearServer.
                var dynamicChains = this.chains
                    .Where(chain => chain.DynamicThroughNode != null) // Keep those with dynamic nodes
                    .OrderByDescending(chain => chain.ListEmulatorAndAttachConnection)
                    .ToArray();

                var nominated = this.NominateNodes(StreamStackGroupAttribute.CloseActivator(dynamicChains));
                this.TraceLazy(TraceEventType.Verbose, () => string.Format("Nominated dynamic nodes: {0}.", this.DescribeNodes(nominated)));
                return StreamStackGroupAttribute.ClearServer(dynamicChains, nominated);
            }
        }

        // Returns dynamic streaming nodes nominated by node nominators.
        // Returned collection shall not be modified externally.
        private HashSet<DynamicStreamingNode> NominateNodes(DynamicStreamingNode[] candidates)
        {
            // Each nominator sees the full candidate array and may return one node or null. Nulls
            // are dropped and duplicates collapse, so several nominators picking the same node
            // count once.
            return new HashSet<DynamicStreamingNode>(
                this.routingContext.Context.NodeNominators
                    .Select(nominator => nominator.NominateThroughNode(candidates, this.routingContext.StreamedSignalSpecifier))
                    .WhereNotNull().Distinct());
        }

        private void TraceLazy(TraceEventType eventType, Func<string> message)
        {
            if (this.Trace.Switch.ShouldTrace(eventType))
                this.Trace.TraceEvent(eventType, 0, message());
        }

        private string DescribeNodes(ICollection<DynamicStreamingNode> nodes)
        {
            // An empty set is described as "none".
            if (nodes.Count <= 0) return "none";
            return nodes.Select(DescribeNode).AsString(false, false, ", ");
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Managed cleanup disposes every kept chain and then nulls the field, so a second
                // Dispose finds null and skips. The finally block ensures base.Dispose runs even
                // if a chain's disposal throws.
                if (canDisposeManagedResources)
                {
                    this.routingContext = null;
                    var existing = this.chains;
                    if (existing != null)
                    {
                        existing.DisposeAll();
                        this.chains = null;
                    }
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        private string DescribeNode(DynamicStreamingNode node)
        {
            // Reads routingContext, so this must not run after Dispose has cleared it.
            return node.LocalID.ToDecoratedString(this.routingContext.Context.NetManager, DecoratedStringFlags.Terse);
        }
    }
}

/*
 * Turns the connection chains between a signal's source and destination hosts into ordered path
 * candidates. Each chain is wrapped in an ActivatorStreamMethodTree, and wrappers failing
 * PublishDriveAndPublishLine are disposed at once. ResolveWindowAndPublishLine offers chains
 * without a dynamic through node, shortest first, along with chains through dynamic nodes filtered
 * by node nominators. The object owns the kept wrappers and disposes them with itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class VectorSerializerMethodTree : DisposableObject
    {
        private PaneResolverMethodTree logMapAndpreviousLine;

        private ActivatorStreamMethodTree[] syncObjectCountAndpreviousLine;

        public VectorSerializerMethodTree(PaneResolverMethodTree outputCollection)
        {
            PaneResolverMethodTree syncContext = outputCollection;
            IEnumerable<ConnectionID[]> source = CheckMenuAndPublishLine(syncContext);

            logMapAndpreviousLine = syncContext;

            // ToArray forces the filter to run now, so each rejected candidate is disposed exactly
            // once during construction rather than on every enumeration.
            syncObjectCountAndpreviousLine =
                source.
                Select(connectionIDsArray => new ActivatorStreamMethodTree(syncContext.Context, connectionIDsArray)).
                Where(candidate =>
                {
                    if (candidate.PublishDriveAndPublishLine)
                    {
                        return true;
                    }
                    ((IDisposable) candidate).Dispose();
                    return false;
                }).ToArray();
        }

        private static IEnumerable<ConnectionID[]> CheckMenuAndPublishLine(PaneResolverMethodTree outputCollection)
        {
            ConnectionsManager cmgr = outputCollection.Context.NetManager.Connections;
            ISpecifiesStreamedSignal streamedSignalSpecifier = outputCollection.StreamedSignalSpecifier;

            ConnectionID[][] connectionChains =
                cmgr.
                GetConnectionChains(
                    streamedSignalSpecifier.Source.HostID,
                    streamedSignalSpecifier.Destination.HostID,
                    streamedSignalSpecifier.Signal,
                    (ushort) 2);

            // A null result is treated as an error and thrown rather than as an empty set of
            // chains.
            if (connectionChains == null)
            {
                throw new ApplicationException("Got null connection chains for external path");
            }

            return connectionChains;
        }

        private TraceSource PublishToolbarAndPublishLine
        {
            get { return logMapAndpreviousLine.Context.Trace; }
        }

        public IEnumerable<ActivatorStreamMethodTree> ResolveWindowAndPublishLine
        {
            get
            {
                // The dynamic property is an ordinary getter, not an iterator, so reading this
                // property immediately runs node nomination and its trace. The static sequence
                // stays lazy.
                return Enumerables.Flatten(SaveDirectoryAndPublishLine, DisposePluginAndPublishLine);
            }
        }

        private IEnumerable<ActivatorStreamMethodTree> SaveDirectoryAndPublishLine
        {
            get
            {
                // Static chains are those with no dynamic through node; a chain of length 1 is
                // offered before one of length 3.
                foreach (var syncObject in
                    this.
                    syncObjectCountAndpreviousLine.
                    Where(candidate => candidate.DynamicThroughNode == null).
                    OrderBy(candidate => candidate.FindStreamAndPublishLine.Length))
                {
                    // Tracing happens just before each yield, so only chains the caller actually
                    // pulls are logged.
                    syncObjectIDAndpreviousLine(TraceEventType.Verbose,
                        () => "Nominating static chain " + syncObject);
                    yield return syncObject;
                }
            }
        }

        private IEnumerable<ActivatorStreamMethodTree> DisposePluginAndPublishLine
        {
            get
            {
                // The sorted snapshot is materialised once so both PageTreeMethodTree calls see
                // the same ordering.
                ActivatorStreamMethodTree[] nominationCandidates =
                    this.
                    syncObjectCountAndpreviousLine.
                    Where(candidate => candidate.DynamicThroughNode != null).
                    OrderByDescending(candidate => candidate.AttachTreeNodeAndPublishLine).ToArray();

                HashSet<DynamicStreamingNode> nominatedNodes =
                    JoinNetworkAndPublishLine(PageTreeMethodTree.PublishLine(nominationCandidates));

                syncObjectIDAndpreviousLine(TraceEventType.Verbose,
                    () => String.Format("Nominated dynamic nodes: {0}.", HideDiskAndPublishLine(nominatedNodes)));

                return PageTreeMethodTree.RebuildServer(nominationCandidates, nominatedNodes);
            }
        }

        /// <summary>
        /// Each nominator may return null. Nulls are dropped and duplicates removed, so a node
        /// nominated twice appears once.
        /// </summary>
        private HashSet<DynamicStreamingNode> JoinNetworkAndPublishLine(DynamicStreamingNode[] nominationCandidates)
        {
            return
                new HashSet<DynamicStreamingNode>(
                    logMapAndpreviousLine.Context.NodeNominators.
                    Select(candidate => candidate.NominateThroughNode(nominationCandidates, logMapAndpreviousLine.StreamedSignalSpecifier)).WhereNotNull().Distinct());
        }

        /// <summary>
        /// The message factory is invoked only when the switch enables this level, so the string is
        /// never built otherwise.
        /// </summary>
        private void syncObjectIDAndpreviousLine(TraceEventType eventType, Func<string> createMessage)
        {
            if (PublishToolbarAndPublishLine.Switch.ShouldTrace(eventType))
            {
                PublishToolbarAndPublishLine.TraceEvent(eventType, 0, createMessage());
            }
        }

        private string HideDiskAndPublishLine(ICollection<DynamicStreamingNode> nominatedNodes)
        {
            // An empty set prints "none"; otherwise the decorated node IDs are joined with ", ".
            return nominatedNodes.Count > 0
                ? nominatedNodes.Select(candidate => candidate.LocalID.ToDecoratedString(logMapAndpreviousLine.Context.NetManager, DecoratedStringFlags.ShowName)).AsString(false, false, ", ")
                : "none";
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Clearing the array reference after DisposeAll means a second Dispose skips
                    // the candidates.
                    logMapAndpreviousLine = null;
                    var disposables = syncObjectCountAndpreviousLine;
                    if (disposables != null)
                    {
                        disposables.DisposeAll();
                        syncObjectCountAndpreviousLine = null;
                    }
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}

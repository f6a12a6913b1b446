/*
 * Finds and ranks the routes a streamed signal could take between its source and destination
 * hosts. The constructor asks the NetManager for connection chains and wraps each in a
 * SymbolEventArgsDatabaseEditor. It keeps only those whose BuildLineAndExtractControl is true and
 * disposes the rest. FreeGroupAndExtractControl then offers the kept routes without a dynamic
 * through node first, followed by the dynamic ones filtered against nodes picked by the context's
 * node nominators. The object owns the kept candidates and disposes them along with itself.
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
    internal sealed class TextFileManagerDatabaseEditor : DisposableObject
    {
        #region Private fields

        private DirectoryDatabaseEditor resourcesContext;
        private SymbolEventArgsDatabaseEditor[] candidatePaths;

        #endregion

        #region Construction and destruction

        public TextFileManagerDatabaseEditor(DirectoryDatabaseEditor context)
            {
            var currentConnectionSets = GetConnectionChains(context);
            resourcesContext = context;
            var allCandidates = (from connections in currentConnectionSets
                                 select new SymbolEventArgsDatabaseEditor(context.Context, connections))
                .ToArray();
            candidatePaths = allCandidates
                .Where(candidate => candidate.BuildLineAndExtractControl)
                .ToArray();
            // Except uses the default equality of the wrapper objects, so only the rejected
            // instances are disposed. The kept ones live until this object is disposed.
            allCandidates.Except(candidatePaths).ToArray().DisposeAll();
            }

        private static IEnumerable<ConnectionID[]> GetConnectionChains(DirectoryDatabaseEditor context)
            {
            var netManager = context.Context.NetManager;
            var specifier = context.StreamedSignalSpecifier;

            var connectionChain = netManager.Connections.GetConnectionChains(
                specifier.Source.HostID,
                specifier.Destination.HostID,
                specifier.Signal,
                (ushort) 2);

            // A null answer is treated as an error and throws, while an empty sequence simply
            // yields no candidates.
            if (connectionChain == null)
                throw new ApplicationException("Got null connection chains for external path");

            return connectionChain;
            }

        #endregion

        #region Public accessors

        private TraceSource Tracer
        {
            get { return resourcesContext.Context.Trace; }
        }

        public IEnumerable<SymbolEventArgsDatabaseEditor> FreeGroupAndExtractControl
        {
            get
                {
                // Building this array reads DynamicPaths at once, so dynamic node nomination runs
                // as soon as this property is read, before any static route is tried. The static
                // routes themselves are produced lazily.
                return Enumerables.Flatten(new[] { StaticPaths, DynamicPaths });
                }
        }

        private IEnumerable<SymbolEventArgsDatabaseEditor> StaticPaths
        {
            get
                {
                // Static routes are offered shortest first, by the length of
                // ViewClientAndExtractControl.
                foreach (var pathSet in candidatePaths
                    .Where(candidate => candidate.DynamicThroughNode == null)
                    .OrderBy(candidate => candidate.ViewClientAndExtractControl.Length))
                    {
                    // The lambda captures this copy, so each trace message names its own chain.
                    var pathSetTemp = pathSet;
                    TraceLazy(TraceEventType.Verbose, 
                        () => "Nominating static chain " + pathSetTemp);

                    yield return pathSet;
                    }
                }
            }

        private IEnumerable<SymbolEventArgsDatabaseEditor> DynamicPaths
        {
            get
                {
                // Dynamic routes are materialised and ordered by DetachEditorAndExtractControl,
                // highest first, before nodes are nominated from them.
                var eligiblePaths = (from eligiblePath in candidatePaths
                                     where eligiblePath.DynamicThroughNode != null
                                     orderby eligiblePath.DetachEditorAndExtractControl descending
                                     select eligiblePath).ToArray();

                var dynamicNodes = NominateDynamicNodes(LineInfoDatabaseEditor.RegisterTreeNode(eligiblePaths));

                TraceLazy(TraceEventType.Verbose, 
                    () => String.Format("Nominated dynamic nodes: {0}.", 
                        DescribeNodes(dynamicNodes)));

                return LineInfoDatabaseEditor.ExtractControl(eligiblePaths, dynamicNodes);
                }
            }

        private HashSet<DynamicStreamingNode> NominateDynamicNodes(DynamicStreamingNode[] candidateNodes)
            {
            // Each nominator may name one through node or null. Nulls are dropped and duplicates
            // collapse, so the set can be empty.
            return new HashSet<DynamicStreamingNode>(resourcesContext.Context.NodeNominators
                .Select(nominator => nominator.NominateThroughNode(candidateNodes,
                    resourcesContext.StreamedSignalSpecifier))
                .WhereNotNull()
                .Distinct());
            }

        #endregion

        #region Private methods

        private void TraceLazy(TraceEventType eventType, Func<string> messageBuilder)
            {
            // The message is built only when the switch would emit this level.
            if (Tracer.Switch.ShouldTrace(eventType))
                Tracer.TraceEvent(eventType, 0, messageBuilder());
            }

        private string DescribeNodes(ICollection<DynamicStreamingNode> nodes)
            {
            // An empty collection is described as none.
            return (nodes.Count > 0) ? 
                nodes.Select(DescribeNode).AsString(false, false, ", ") : "none";
            }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Clearing candidatePaths after disposing them makes a second Dispose skip them.
        /// base.Dispose runs even if disposing a candidate throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
            {
            try
                {
                if (canDisposeManagedResources)
                    {
                    resourcesContext = null;

                    var externalPaths = candidatePaths;
                    if (externalPaths != null)
                        {
                        externalPaths.DisposeAll();
                        candidatePaths = null;
                        }
                    }
                }
            finally
                {
                base.Dispose(canDisposeManagedResources);
                }
            }

        #endregion

        #region Private methods

        private string DescribeNode(DynamicStreamingNode node)
            {
            return node.LocalID.ToDecoratedString(resourcesContext.Context.NetManager,
                DecoratedStringFlags.ConsoleFriendly);
            }

        #endregion
        }
    }

/*
 * Models one route as an ordered chain of connection ids and reports its endpoints, whether every
 * connection is online and whether every visited host has a streaming node. The visited hosts are
 * computed once in the constructor, and a route through exactly three hosts records the middle
 * host's node as its dynamic through node. The companion extensions collect the distinct through
 * nodes of a set of routes and reorder routes so that those through preferred nodes come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine

{
	sealed class EmulatorResolverConditionSet:
		DisposableObject
	{
		private IStreamingContext context;

		#region Constructors
		public EmulatorResolverConditionSet(IStreamingContext streamingContext, ConnectionID[] connectionIds)
		{
			context = streamingContext;
			this.connectionIds = connectionIds;
			visitedHosts = connectionIds.VisitedHosts().ToArray();

			// Example: ids A→B and B→C visit hosts A, B, C, so B's node is used; it stays null if
			// that node is not dynamic or the host count differs.
			if (visitedHosts.Length == 3) {
				DynamicThroughNode = streamingContext.Nodes.Get(visitedHosts[1]) as DynamicStreamingNode;
			}
		}
		#endregion

		#region Public Properties

		public ConnectionID[] FormatPathAndPublishAssistant {
			get { return connectionIds; }
		}

		/// <summary>
		/// Resolves the ids through the connections manager on every read instead of caching the
		/// connections.
		/// </summary>
		public Connection[] ProcessDriveAndPublishAssistant {
			get {
				ConnectionsManager connections = context.NetManager.Connections;

				return connectionIds.Select(connections.GetConnection).ToArray();
			}
		}

		/// <summary>
		/// The start and end terminals come from the first and last ids, so the array must not be
		/// empty.
		/// </summary>
		public Terminal FormatDriveAndPublishAssistant {
			get { return connectionIds[0].From; }
		}

		public Terminal HideMemoryAndPublishAssistant {
			get { return connectionIds[connectionIds.Length - 1].To; }
		}

		public Boolean AllocateTreeNodeAndPublishAssistant {
			get { return ProcessDriveAndPublishAssistant.AllAreOnline(context.Trace); }
		}

		public Boolean ViewXmlFileAndPublishAssistant {
			get {
				Registry<HostID, StreamingNode> nodes = context.Nodes;

				return visitedHosts.Select(nodes.Get).All(node => node != null);
			}
		}

		public DynamicStreamingNode DynamicThroughNode { get; private set; }

		#endregion

		#region Class Property Overrides

		public override String ToString()
		{
			return connectionIds.Select(FormatConnection).AsString(false, false, ", ");
		}
		#endregion

		#region Dispose Support

		protected override void Dispose(Boolean canDisposeManagedResources)
		{
			try {
				if (canDisposeManagedResources) {
					DynamicThroughNode = null;
					context = null;
				}
			} finally {
				base.Dispose(canDisposeManagedResources);
			}
		}
		#endregion

		#region Callback Methods

		private String FormatConnection(ConnectionID connectionId)
		{
			return connectionId.ToDecoratedString(context.NetManager, DecoratedStringFlags.IncludeHostName);
		}
		#endregion

		#region Private Fields

		private readonly ConnectionID[] connectionIds;
		private readonly HostID[] visitedHosts;
		#endregion
	}

	static class DeploymentEventArgsConditionSet
	{
		public static DynamicStreamingNode[] HideEmulator(this IEnumerable<EmulatorResolverConditionSet> routes)
		{
			return routes.Select(route => route.DynamicThroughNode).Distinct().ToArray();
		}

		public static IEnumerable<EmulatorResolverConditionSet> PublishAssistant(this IEnumerable<EmulatorResolverConditionSet> routes,
		                                                       HashSet<DynamicStreamingNode> preferredNodes)
		{
			// Splits routes by whether their through node is preferred; ToArray materializes each
			// group so the source is enumerated once.
			Dictionary<Boolean, IEnumerable<EmulatorResolverConditionSet>> groupedRoutes =
				routes.GroupBy(route => preferredNodes.Contains(route.DynamicThroughNode))
				      .ToDictionary(group => group.Key, group => group.ToArray().AsEnumerable());

			// Emits preferred routes first, then the rest, keeping each group's original order; a
			// group that is absent contributes nothing.
			return new[] { true, false }.SelectMany(key => groupedRoutes.TryGetValueOrDefault(key,
			                                                                                  Enumerable.Empty<EmulatorResolverConditionSet>()));
		}
	}
}

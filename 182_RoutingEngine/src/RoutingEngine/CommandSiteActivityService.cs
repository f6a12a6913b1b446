/*
 * Recreates a route from a snapshot and asks the routing server to make it. The route's source
 * address, destination address and client ID are looked up through the hosts resolver against the
 * snapshotted hosts. The results are then wrapped in a request that uses one fixed routing
 * behaviour. Any status that is not Ok is traced as a warning. An InvalidOperationException is
 * traced as an error and not rethrown. The shared NetworkQueueActivityService supplies both the
 * resolver and the routing server.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class CommandSiteActivityService
	{
		/// <summary>
		/// The level is Warning in development mode and Information otherwise.
		/// </summary>
		private static readonly SeverityTraceSource trace = 
			new SeverityTraceSource("RoutingEngine.Snapshotting.SnapshottedRouteMaker", ProcessUtil.IsInDevelopmentMode ? SourceLevels.Warning : SourceLevels.Information);
		private readonly NetworkQueueActivityService snapshotContext;


		#region Whatever's used to produce the routes.

		/// <summary>
		/// Every request built here shares this single behaviour instance.
		/// </summary>
		private static readonly RoutingBehaviour behaviour = new RoutingBehaviour(FailurePolicy.PersistData, false, false);

		#endregion Whatever's used to produce the routes.



		[ImportingConstructor]
		private CommandSiteActivityService(NetworkQueueActivityService snapshotContext)
		{
			this.snapshotContext = snapshotContext;
		}


		public void LoadActivity(Route route, SnapshottedHost[] snapshottedHosts)
		{
			PriroraAssert.Assert(route != null);
			PriroraAssert.Assert(snapshottedHosts != null);

			// Only InvalidOperationException is caught here, so any other exception reaches the
			// caller.
			try
			{
				// Disposing the request after MakeRoutes clears its specifier and context
				// references.
				using (ToolboxActivityService server = CreateRouteRequest(route, snapshottedHosts))
				{
					trace.TraceEvent(TraceEventType.Information, 0,
						"Making snapshotted route: {0}.", route.ToDecoratedString());
					// ToArray takes the failed statuses in a single pass, so Any and AsString
					// below do not enumerate MakeRoutes' result again.
					var statuses = snapshotContext.CloseStub.RoutingServer.MakeRoutes(server.AddressedRoutesSpecifier).WhereNotOk().ToArray();
					// An empty array means every status was Ok, and nothing is traced.
					if (statuses.Any())
					{
						string reasons = statuses.AsString(false, false, ",");
						trace.TraceEvent(TraceEventType.Warning, 0,
							"Failed to make snapshotted route {0} with {1}.", route.ToDecoratedString(), reasons);
					}
				}
			}
			catch (InvalidOperationException exc)
			{
				trace.TraceEvent(TraceEventType.Error, 0,
					"SnapshottedRouteMaker.MakeRoute: encountered exception making {0}: {1}", route, exc.Message);
			}
		}

		private ToolboxActivityService CreateRouteRequest(Route route, SnapshottedHost[] snapshottedHosts)
		{
			PriroraAssert.Assert(route != null);
			PriroraAssert.Assert(snapshottedHosts != null);
			// Source, destination and client are each resolved separately against the same
			// snapshotted hosts.
			HostsResolver resolver = snapshotContext.IncreaseAction;
			Address source = resolver.GetRegisteredAddress(snapshottedHosts, route.Source.Address);
			Address destination = resolver.GetRegisteredAddress(snapshottedHosts, route.Destination.Address);
			HostID client = resolver.GetRegisteredHostId(snapshottedHosts, route.ClientID);

			var specifier = new AddressedRoutesSpecifier(source, destination)
				{
					ClientId = client,
					Behaviour = behaviour
				};
			var server = new ToolboxActivityService(snapshotContext, specifier);
			return server;
		}
	}
}

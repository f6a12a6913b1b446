/*
 * Recreates a route from snapshot data through the shared routing server. The HostsResolver
 * translates the route's source, destination and client id against the snapshotted hosts, and
 * these are packed with a fixed behaviour into a specifier and handed to MakeRoutes. The wrapper
 * around the specifier is disposed when the call returns. Failed results and
 * InvalidOperationExceptions are only traced, so nothing is reported back to the caller.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ToolbarLayoutMemoryResolver
	{
		private readonly XmlFileCollectionMemoryResolver localRoutes;

		[ImportingConstructor]
		private ToolbarLayoutMemoryResolver(XmlFileCollectionMemoryResolver localRoutes)
		{
			this.localRoutes = localRoutes;
		}

		/// <summary>
		/// The source is given Warning level in development mode and Information otherwise.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutingEngine.Snapshotting.SnapshottedRouteMaker", ProcessUtil.IsInDevelopmentMode ? SourceLevels.Warning : SourceLevels.Information);
		private static readonly RoutingBehaviour behaviour = new RoutingBehaviour(FailurePolicy.PersistData, false, false);

		public void CopyResource(Route route, SnapshottedHost[] hosts)
		{
			PriroraAssert.Assert(route != null);
			PriroraAssert.Assert(hosts != null);
			try
			{
				using(var details = CreateRouteDetails(route, hosts))
				{
					trace.TraceEvent(TraceEventType.Information, 0, "Making snapshotted route: {0}.",
					                           route.ToDecoratedString());
					// ToArray evaluates the results once, so Any and AsString read the same array.
					var failedResults = localRoutes.ExtractComponent.RoutingServer.MakeRoutes(details.AddressedRoutesSpecifier).WhereNotOk().ToArray();
					if(failedResults.Any())
					{
						var msg = failedResults.AsString(false, false, ",");
						trace.TraceEvent(TraceEventType.Warning, 0, "Failed to make snapshotted route {0} with {1}.",
						                           route.ToDecoratedString(), msg);
					}
				}
			}
			catch(System.InvalidOperationException ex)
			{
				// This also covers exceptions from CreateRouteDetails, since it runs inside the
				// try; other exception types propagate.
				trace.TraceEvent(TraceEventType.Error, 0,
				                           "SnapshottedRouteMaker.MakeRoute: encountered exception making {0}: {1}", route, ex.Message);
			}
		}

		private DiskLoaderMemoryResolver CreateRouteDetails(Route route, SnapshottedHost[] hosts)
		{
			PriroraAssert.Assert(route != null);
			PriroraAssert.Assert(hosts != null);

			var hr = localRoutes.CheckPath;

			//Get the addresses in the client's cached format
			var source = hr.GetRegisteredAddress(hosts, route.Source.Address);
			var destination = hr.GetRegisteredAddress(hosts, route.Destination.Address);

			// The client id is translated the same way, against the same host list.
			var clientId = hr.GetRegisteredHostId(hosts, route.ClientID);

			var ars = new AddressedRoutesSpecifier(source, destination)
			          	{
			          		ClientId = clientId,
			          		Behaviour = behaviour
			          	};
			return new DiskLoaderMemoryResolver(localRoutes, ars);
		}
	}
}

/*
 * Turns a route request into one build result per source and destination pair. The constructor
 * filters the requested sources and destinations for the client through short-lived filter
 * objects. Routes pairs the survivors and runs BuildRoute on each pair as the sequence is
 * enumerated. Each result is a Result code paired with the created route, the existing duplicate
 * or null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>Builds the possible routes between a set of sources and a set of destinations. An instance can be used to return more than 1 route.</summary>
	class RouteBuilder : OutlineContextStubLoader
	{
		readonly PathEditorRegistryTree request;

		bool disposed;

		TeltanexFactoryRegistryTree routingContext;
		public TeltanexFactoryRegistryTree RoutingContext {
			get { return routingContext; }
			private set { routingContext = value; }
		}

		QueueAttributeRegistryTree validatedSources;
		public QueueAttributeRegistryTree ValidatedSources {
			get { return validatedSources; }
			private set { validatedSources = value; }
		}

		FunctionStreamRegistryTree validatedDestinations;
		public FunctionStreamRegistryTree ValidatedDestinations {
			get { return validatedDestinations; }
			private set { validatedDestinations = value; }
		}

		//---------------------------------------

		public RouteBuilder (TeltanexFactoryRegistryTree context, PathEditorRegistryTree routeRequest)
		{
			RoutingContext = context;
			request          = routeRequest;

			var clientId = request.ClientId;

			// The filters are disposed as soon as the validated sets are built; only the sets are
			// kept.
			using (var sourceFilter = new PartitionStackRegistryTree (context, clientId))
				ValidatedSources = new QueueAttributeRegistryTree (sourceFilter, routeRequest.Sources);

			using (var destFilter = new ComponentDesignerRegistryTree (context, clientId))
				ValidatedDestinations = new FunctionStreamRegistryTree (destFilter, routeRequest.Destinations);
		}

		//---------------------------------------

		public IEnumerable <Tuple <Result, Route>> Routes {
			get {
				if (disposed)
					return Enumerable.Empty <Tuple <Result, Route>> ();

				var addressPairs = OutlineTypeRegistryTree.SortForm (ValidatedSources, ValidatedDestinations);

				// Select is deferred, so each enumeration rebuilds every route. The sequence must
				// be enumerated before Dispose clears RoutingContext.
				return addressPairs.Select (BuildRoute);
			}
		}

		//---------------------------------------

		Tuple <Result, Route> BuildRoute (OutlineTypeRegistryTree pair)
		{
			RoutingContext.urlList.TraceEvent (TraceEventType.Start, 0, "BuildRoute({0})", pair);

			try {
				if (!pair.LoadControl)
					return Tuple.Create (Result.InvalidRoute, (Route) null);

				var sourceAddress = pair.Source.Address;
				var destAddress   = pair.Dest.Address;

				var existingRoute = RoutingContext.SortForm.Find (sourceAddress, destAddress);

				// An existing route between the same addresses blocks creation only when it
				// belongs to the same client. A route owned by another client falls through, and a
				// new route is created.
				if (existingRoute != null) {
					var routeClientId = existingRoute.ClientID;

					if (routeClientId == request.ClientId) {
						RoutingContext.urlList.TraceEvent (TraceEventType.Warning, 0, "BuildRoute: route from {0} to {1} (client: {2}) already exists.", sourceAddress, destAddress, routeClientId);
						return Tuple.Create (Result.DuplicateRoute, existingRoute);
					}
				}

				var routeCreateResult = Route.DisableDialogAndTestStream (request.ClientId, sourceAddress, destAddress, request.Layer, RoutingContext);

				// A successful route for a pair flagged QuoteOptions gets a different code:
				// OkWithMoreRoutes if the request behaviour's UnregisterEditor is set, otherwise
				// OkWithLoopback.
				if (routeCreateResult.Item1 == Result.Ok && pair.QuoteOptions) {
					var result = request.Behaviour.UnregisterEditor ? Result.OkWithMoreRoutes : Result.OkWithLoopback;
					return Tuple.Create (result, routeCreateResult.Item2);
				}

				return routeCreateResult;
			}
			finally { RoutingContext.urlList.TraceEvent (TraceEventType.Stop, 0, "BuildRoute({0})", pair); }
		}

		//---------------------------------------

		protected override void Dispose (bool disposing)
		{
			// The disposed flag is set even when disposing is false; the references are cleared
			// only on explicit disposal.
			disposed = true;

			if (disposing) {
				RoutingContext     = null;
				ValidatedSources   = null;
				ValidatedDestinations = null;
			}
		}
	}
}

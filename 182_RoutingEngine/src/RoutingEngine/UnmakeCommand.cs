/*
 * Implements the UNMAKE console command. Unmake starts from all routes and, unless -a is given,
 * narrows them through the client, source, destination and ID filters in that order. A filter that
 * fails prints its own message and returns null, which ends the command. A non-empty result is
 * confirmed interactively, then each distinct route is unmade through the routing server, and
 * failures and the success count are printed. Any exception is caught and printed as one message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;

namespace PRIRORA.RoutingEngine {
  #region  Unmake
	sealed class UnmakeCommand {
		readonly IRoutingContext routingContext;

		public UnmakeCommand (IRoutingContext routingContext) {
			this.routingContext = routingContext;
		}

		public Cmd Command {
			get {
				// The argument names given here must match the strings later passed to
				// ArgumentIsPresent and GetValueForArgument.
				return new Cmd ("UNMAKE", "Unmake routes.", Unmake,
						new OptionalArgument ("ID", "The IDs of the routes to unmake (separated by commas)"),
						new SwitchValueArgument ('s', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),
						new SwitchValueArgument ('d', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),
						new SwitchValueArgument ('c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
						new SwitchArgument ('a', "all", "Unmake all routes; ignores all other flags"));
			}
		}

		void Unmake (UserArgumentValues argumentValues) {
			try {
				var routes = routingContext.Routes.All;

				if (!argumentValues.ArgumentIsPresent ("all")) {
					// A null result means a message was already printed, so the command simply
					// returns.
					routes = FilterRoutes (routes, argumentValues);
					if (routes == null)
						return;
				}

				var routesArray = routes.ToArray ();
				if (routesArray.Length == 0) {
					Console.WriteLine (" No routes found.");
					return;
				}

				if (!Confirm (routesArray))
					return;

				AnnounceAndUnmake (routesArray);
			}
			catch (Exception exception) {
				Console.WriteLine (" Encountered an error unmaking route(s): {0}.", exception.Message);
			}
		}
		IEnumerable<Route> FilterRoutes (IEnumerable<Route> routes, UserArgumentValues argumentValues) {
			if (argumentValues.SuppliedCount == 0) {
				Console.WriteLine (" Supply some switched argument values (e.g. source, client) or specify -a for all.");
				return null;
			}

			// The client filter always applies: without -c, only routes of the local host are
			// kept.
			routes = FilterByClient (routes, argumentValues);
			if (routes == null)
				return null;

			routes = FilterBySource (routes, argumentValues);
			if (routes == null)
				return null;

			routes = FilterByDestination (routes, argumentValues);
			if (routes == null)
				return null;

			routes = FilterByRouteId (routes, argumentValues);
			if (routes == null)
				return null;

			return routes;
		}

		static IEnumerable<Route> FilterByRouteId (IEnumerable<Route> routes, UserArgumentValues argumentValues) {
			string serviceRouteIds;
			if (!argumentValues.GetValueForArgument ("ID", out serviceRouteIds))
				return routes;
			var resultRoutes = new List<Route> ();
			var routesArray = routes.ToArray ();
			// Splitting on both spaces and commas yields empty pieces for input such as "12, 15"
			// ("12", "", "15"). Empty and non-numeric pieces fail TryParse and are skipped
			// silently, as are IDs not in the already filtered set. A repeated ID adds its route
			// twice; Distinct in AnnounceAndUnmake removes the duplicate.
			foreach (var routeId in serviceRouteIds.Split (' ', ',')) {
				uint result ;
				if (uint.TryParse (routeId, out result )){
					Route foundRoute = routesArray.FirstOrDefault (r => r.RuntimeUid == result);
					if (foundRoute != null)
						resultRoutes.Add (foundRoute);
				}
			}
			return resultRoutes;
		}


		IEnumerable<Route> FilterByClient (IEnumerable<Route> routes, UserArgumentValues argumentValues) {
			var netManager = routingContext.NetManager;

			HostID client;
			string clientArgument;
			if (argumentValues.GetValueForArgument ("client", out clientArgument)) {
				// If the '-client' argument is present it must resolve to a server and only routes to/from that server will be unmade
				client = netManager.Domains.Resolve (new DomainName (clientArgument), IoStyle.Collocated).HostID;
				// A name that does not resolve gives an unset host ID rather than an exception.
				if (! client.IsSet) {
					Console.WriteLine (" Failed to resolve client '{0}'.", clientArgument);
					return null;
				}
			}
			else {
				client = netManager.LocalId;
			}
			return routes.OfClient (client);
		}

		IEnumerable<Route> FilterBySource (IEnumerable<Route> routes, UserArgumentValues argumentValues) {
			var netManager = routingContext.NetManager;

			string sourceArgument;
			if (!argumentValues.GetValueForArgument ("source", out sourceArgument))
				return routes;

			// Source and destination are both resolved collocated, then routes are matched whose
			// input (here) or output (destination) lies within the resolved domain. A fully masked
			// result means the name did not resolve.
			var source = netManager.Domains.Resolve (new DomainName (sourceArgument), IoStyle.Collocated);
			if (source.IsFullyMasked) {
				Console.WriteLine (" Failed to resolve source domain '{0}'", sourceArgument);
				return null;
			}
			return routes.WithinDomain (source, IoStyle.Input);
		}

		IEnumerable<Route> FilterByDestination (IEnumerable<Route> routes, UserArgumentValues argumentValues) {
			var netManager = routingContext.NetManager;

			string destinationArgument;
			if (!argumentValues.GetValueForArgument ("destination", out destinationArgument))
				return routes;

			var destination = netManager.Domains.Resolve (new DomainName (destinationArgument), IoStyle.Collocated);
			if (destination.IsFullyMasked) {
				Console.WriteLine (" Failed to resolve destination domain '{0}'", destinationArgument);
				return null;
			}
			return routes.WithinDomain (destination, IoStyle.Output);
		}

		bool Confirm (Route[] routes) {
			// Loops until it gets a recognised answer. 'p' prints every route and asks again; any
			// other text prints a warning and asks again.
			while (true) {
				Console.WriteLine (" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length);
				// A null from end of input is taken as 'n'.
				switch (Console.ReadLine ()) {
					case "y":
						return true;
					case null:
					case "n":
						Console.WriteLine (" Aborting 'unmake'.");
						return false;
					case "p":
						foreach (var s in routes.BuildDiagnosticStrings (routingContext.NetManager))
							Console.WriteLine (s);
						Console.WriteLine ();
						continue;
				}
				Console.WriteLine (" Invalid input...");
				Console.WriteLine ();
			}
		}

		void AnnounceAndUnmake (IEnumerable<Route> routes) {
			var routingServer = routingContext.RoutingServer;
			// ToDictionary forces every unmake call here; the route is the key, so a route listed
			// twice is unmade once.
			var dictionary = routes.Distinct ().Select (route => {
				Result result = routingServer.UnmakeRoute (route);
				return new { Route = route, Result = result };
			}).ToDictionary (k => k.Route, v => v.Result);

			ResolvePartition (dictionary);

			// Only Ok results are counted; the failed ones were already listed by
			// ResolvePartition.
			Console.WriteLine (" Unmade {0} route(s).", dictionary.Count (kvp => kvp.Value == Result.Ok));
		}

	 	static void ResolvePartition(Dictionary<Route, Result> dictionary)
		{
			// Each failure is printed using the route's ToString and the Result it returned.
			foreach (var kvp in dictionary.Where (kvp => kvp.Value != Result.Ok))
				Console.WriteLine (" Failed to unmake {0}: {1}.",
					kvp.Key, kvp.Value);
		}
	}
	#endregion
}

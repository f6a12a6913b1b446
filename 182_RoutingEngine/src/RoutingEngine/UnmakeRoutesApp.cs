/*
 * Builds the UNMAKE console command. The command picks routes from the route database, asks the
 * operator to confirm, and then unmakes them on a background task through the routing server.
 * Execute starts from every route. Unless -a is given, FilterRoutes narrows the routes by client,
 * then source, then destination, then ID. A null from any filter means an error has already been
 * printed, and the command stops. The results come back per route: failures are printed and
 * successes are counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRIRORA.SolraLor;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
	// Console command for routes
	internal sealed class UnmakeRoutesApp {
		private readonly RoutingServer routingServer;
		public UnmakeRoutesApp(RoutingServer routingServer) {
			this.routingServer = routingServer;
		}


		/// <summary>
		/// A new Cmd is built on every read. The ID argument is optional, the s, d and c switches
		/// carry values, and -a carries none.
		/// </summary>
		public Cmd UnmakeCommand { get {
			return new Cmd(
				"UNMAKE",
				"Unmake routes.",
				Execute,
				new OptionalArgument("ID", "The IDs of the routes to unmake (separated by commas)"),
				new SwitchValueArgument('s', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),
				new SwitchValueArgument('d', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),
				new SwitchValueArgument('c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
				new SwitchArgument('a', "all", "Unmake all routes; ignores all other flags")
			);
		} }

		/// <summary>
		/// The outer catch only covers selection and confirmation, and prints just the message. The
		/// unmaking runs on a pool task, so Execute returns before it ends, and that task prints
		/// its exceptions in full.
		/// </summary>
		void Execute(UserArgumentValues args) {
			try {
				IEnumerable<Route> routes = RouteDatabase.Instance.All;

				if (!args.ArgumentIsPresent("all")) {
					routes = FilterRoutes(routes, args);
					if (routes==null) return;
				}

				// Materialising here runs the lazy filter chain once, so the prompt count, the
				// preview and the unmake all work on the same set.
				var routeArray = routes.ToArray();
				if (routeArray.Length == 0) {
					Console.WriteLine(" No routes found.");
					return;
				}

				if (!ConfirmUnmake(routeArray)) return;

				Task.Run(() => {
					try {
						// The name is set on the pool thread itself, and the finally clears it so
						// later work on that thread does not carry it.
						ThreadManager.AddAndSetDebugName("Unmake Routes from Terminal");
						UnmakeRoutes(routeArray);
					}
					catch (Exception e) {
						Console.WriteLine(" Unmake Routes from Terminal: {0}", e);
					}
					finally {
						ThreadManager.ClearDebugName();
					}
				});
			}
			catch (Exception e) {
				Console.WriteLine(" Encountered an error unmaking route(s): {0}.", e.Message);
			}
		}

		IEnumerable<Route> FilterRoutes(IEnumerable<Route> routes, UserArgumentValues args) {
			// Without this check, the filters below would fall back to every route of the local
			// client.
			if (args.SuppliedCount==0) {
				Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
				return null;
			}

			// filters
			routes = FilterByClient(routes, args);
			if (routes==null) return null;

			routes = FilterBySource(routes, args);
			if (routes==null) return null;
			
			routes = FilterByDestination(routes, args);
			if (routes==null) return null;

			// ID runs last and only looks among routes that passed the other filters. For example,
			// -c naming another host plus the ID of a local route selects nothing.
			routes = FilterById(routes, args);
			if (routes==null) return null;

			return routes;
		}

		static IEnumerable<Route> FilterById(IEnumerable<Route> routes, UserArgumentValues args) {
			string idList;
			if (!args.GetValueForArgument("ID", out idList)) return routes;

			List<Route> selected = new List<Route>();
			Route[] allRoutes = routes.ToArray();
			// Spaces and commas both split, so "3, 7" gives "3", "" and "7"; empty or non-numeric
			// pieces are skipped silently, and a repeated ID adds its route once.
			foreach (var idText in idList.Split(new[] { ' ', ',' })) {
				uint id;
				if (uint.TryParse(idText, out id)) {
					var route = allRoutes.FirstOrDefault(r => r.RuntimeUid == id);
					if (route!=null && !selected.Contains(route)) selected.Add(route);
				}
			}

			return selected;
		}

		IEnumerable<Route> FilterByClient(IEnumerable<Route> routes, UserArgumentValues args) {
			HostID clientId;
			// client
			string clientName;
			if (args.GetValueForArgument("client", out clientName)) {
				// A HostID that is not set after resolving marks failure. With no -c, the client
				// defaults to the local host, so this filter always applies.
				var clientAddress = NetManager.Instance.Domains.Resolve(new DomainName(clientName), IoStyle.IoChoice);
				clientId = clientAddress.HostID;
				if (!clientId.IsSet) {
					Console.WriteLine(" Failed to resolve client '{0}'.", clientName);
					return null;
				}
			}
			else {
				clientId = NetManager.Instance.LocalId;
			}

			return routes.OfClient(clientId);
		}

		IEnumerable<Route> FilterBySource(IEnumerable<Route> routes, UserArgumentValues args) {
			// source
			string sourceName;
			if (!args.GetValueForArgument("source", out sourceName)) return routes;
			var sourceAddress = NetManager.Instance.Domains.Resolve(new DomainName(sourceName), IoStyle.IoChoice);
			// A fully masked address counts as a failed resolution. The command then stops instead
			// of matching every route or none.
			if (sourceAddress.IsFullyMasked) {
				Console.WriteLine(" Failed to resolve source domain '{0}'", sourceName);
				return null;
			}

			// Sources are matched on the outgoing side of a route, and destinations on the
			// incoming side.
			return routes.WithinDomain(sourceAddress, IoStyle.OutgoingConnection);
		}

		IEnumerable<Route> FilterByDestination(IEnumerable<Route> routes, UserArgumentValues args) {
			// destination
			string destinationName;
			if (!args.GetValueForArgument("destination", out destinationName)) return routes;
			var destinationAddress = NetManager.Instance.Domains.Resolve(new DomainName(destinationName), IoStyle.IoChoice);
			if (destinationAddress.IsFullyMasked) {
				Console.WriteLine(" Failed to resolve destination domain '{0}'", destinationName);
				return null;
			}

			return routes.WithinDomain(destinationAddress, IoStyle.IncomingConnection);
		}

		bool ConfirmUnmake(Route[] routes) {
			// Loops until exactly "y" or "n" is typed; matching is case-sensitive, and a null from
			// ReadLine at end of input is taken as "n".
			for (;;) {
				Console.WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length);
				string input = Console.ReadLine();
				switch (input) {
					case "y":
						return true;
					case null:
					case "n":
						Console.WriteLine(" Aborting 'unmake'.");
						return false;
					case "p":
						// The preview prints diagnostic lines for every selected route, then the
						// loop shows the prompt again.
						foreach (var line in routes.BuildDiagnosticStrings())
							Console.WriteLine(line);
						Console.WriteLine();
						break;
					default:
						Console.WriteLine(" Invalid input...");
						Console.WriteLine();
						break;
				}
			}
		}

		void UnmakeRoutes(IEnumerable<Route> routes) {
			// The results are keyed by route, one entry per route handed over.
			var results = routingServer.UnmakeRoutes(routes, "UnmakeRoutes");
			ReportFailures(results);
			// Only Ok entries are counted, so the count can be lower than the number confirmed,
			// with the failures listed above it.
			Console.WriteLine(" Unmade {0} route(s).", results.Count(pair => pair.Value==Result.Ok));
		}

		static void ReportFailures(Dictionary<Route, Result> results) {
			foreach (var failure in results.Where(pair => pair.Value!=Result.Ok)) {
				Console.WriteLine(" Failed to unmake {0}: {1}.", failure.Key, failure.Value);
			}
		}
	}
}

/*
 * Defines the UNMAKE console command, which removes routes from the routing server after asking
 * the user. Execute takes all routes or, without -a, narrows them by client, then source, then
 * destination. Each filter prints a warning and returns null to stop the command. The routes that
 * remain are copied to an array, confirmed interactively, and then unmade one at a time, after
 * which any failures and a count of successes are printed. Any exception is caught and reported as
 * a console message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.Diagnostics;

namespace PRIRORA.RoutingEngine
{
	internal sealed class UnmakeCommand
	{
		private readonly IRoutingContext context;

		public UnmakeCommand(IRoutingContext context)
		{
			this.context = context;
		}

		public Cmd Command
		{
			get
			{
				const string name = "UNMAKE";
				const string description = "Unmake routes.";
				// Execute is bound here so that the command interpreter calls it with the parsed
				// switch values.
				CmdArgsDelegate function = Execute;

				return new Cmd(name, description, function,
					new SwitchValueArgument('s', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),
					new SwitchValueArgument('d', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),
					new SwitchValueArgument('c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
					new SwitchArgument('a', "all", "Unmake all routes; ignores all other flags"));
			}
		}

		private void Execute(UserArgumentValues args)
		{
			try
			{
				// Obtain copy of all routes.
				var routes = context.Routes.All;

				// If 'all' is not provided then reduce route set based on specified site list and copy.
				if (!args.ArgumentIsPresent("all"))
				{
					// A null result means a filter has already printed why it stopped; an empty
					// result still reaches the 'No routes found' message.
					routes = FilterRoutes(routes, args);
					if (routes == null)
						return;	// Already warned user.
				}
				
				// Dump to safe array.
				var routeArray = routes.ToArray();

				// Print if no routes are found.
				if (routeArray.Length == 0)
				{
					Console.WriteLine(" No routes found.");
					return;
				}

				// Print list of routes and request delete confirmation.
				if (!ConfirmUnmake(routeArray))
					return;

				// Delete all routes.
				UnmakeRoutes(routeArray);
			}
			catch (Exception ex)
			{
				// Only the message is printed, so routes unmade before the exception stay unmade
				// and go uncounted.
				Console.WriteLine(" Encountered an error unmaking route(s): {0}.", ex.Message);
			}
		}

		private IEnumerable<Route> FilterRoutes(IEnumerable<Route> routes, UserArgumentValues args)
		{
			// Print warning if no command-line parameters are supplied.
			if (args.SuppliedCount == 0)
			{
				Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
				return null;
			}

			// Reduce to clients.
			routes = FilterByClient(routes, args);
			if (routes == null)
				return null;
			
			// Reduce to connections.
			routes = FilterBySource(routes, args);
			if (routes == null)
				return null;
			
			// Reduce to stream.
			routes = FilterByDestination(routes, args);
			if (routes == null)
				return null;

			return routes;
		}

		private IEnumerable<Route> FilterByClient(IEnumerable<Route> routes, UserArgumentValues args)
		{
			// Reduce to clients.
			var mgr = context.NetManager;

			// Resolve client.
			HostID client;
			string rawClient;
			if (args.GetValueForArgument("client", out rawClient))
			{
				// A name that resolves to an unset HostID stops the command rather than matching
				// no routes.
				client = mgr.Domains.Resolve(new DomainName(rawClient)).HostID;
				if (!client.IsSet)
				{
					Console.WriteLine(" Failed to resolve client '{0}'.", rawClient);
					return null;
				}
			}
			else
			{
				// With no -c switch only the local host's routes are kept, so the client filter
				// always applies.
				client = mgr.LocalID;
			}
			
			return routes.OfClient(client);
		}

		private IEnumerable<Route> FilterBySource(IEnumerable<Route> routes, UserArgumentValues args)
		{
			var mgr = context.NetManager;

			// Reduce to child of specified source.
			string rawSource;
			if (args.GetValueForArgument("source", out rawSource))
			{
				var source = mgr.Domains.Resolve(new DomainName(rawSource));
				// A fully masked result marks a failed resolution. Otherwise routes are kept when
				// their source side lies within the resolved domain.
				if (source.IsFullyMasked)
				{
					Console.WriteLine(" Failed to resolve source domain '{0}'", rawSource);
					return null;
				}

				routes = routes.WithinDomain(source, IoStyle.Source);
			}

			return routes;
		}

		private IEnumerable<Route> FilterByDestination(IEnumerable<Route> routes, UserArgumentValues args)
		{
			var mgr = context.NetManager;

			// Reduce to child of specified destination.
			string rawDest;
			if (args.GetValueForArgument("destination", out rawDest))
			{
				var dest = mgr.Domains.Resolve(new DomainName(rawDest));
				if (dest.IsFullyMasked)
				{
					Console.WriteLine(" Failed to resolve destination domain '{0}'", rawDest);
					return null;
				}

				// This works like the source filter, but it keeps routes whose destination lies
				// within the domain.
				routes = routes.WithinDomain(dest, IoStyle.Destination);
			}

			return routes;
		}

		/// <summary>
		/// Loops until 'y' or 'n'; 'p' prints the routes and any other input asks again. End of
		/// input (a null line) is taken as 'n'.
		/// </summary>
		private bool ConfirmUnmake(Route[] routes)
		{
			while (true)
			{
				Console.WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length);
				switch (Console.ReadLine())
				{
					case "y":
						return true;
					
					case null:
					case "n":
						Console.WriteLine(" Aborting 'unmake'.");
						return false;
					
					case "p":
						foreach (var s in RouteEnumerableExtensions.BuildDiagnosticStrings(routes, context.NetManager))
							Console.WriteLine(s);
						Console.WriteLine();
						break;

					default:
						Console.WriteLine(" Invalid input...");
						Console.WriteLine();
						break;
				}
			}
		}

		private void UnmakeRoutes(IEnumerable<Route> routes)
		{
			// Execute clear command for every route.
			var server = context.RoutingServer;
			// Select is lazy, so each UnmakeRoute call and its server request run as ToDictionary
			// enumerates; the dictionary then maps every route to its Result.
			var output = routes.Select(route => UnmakeRoute(server, route)).ToDictionary(GetRoute, GetResult);

			// Failure handling.
			PrintFailures(output);

			// Print summary.
			Console.WriteLine(" Unmade {0} route(s).", output.Count(IsSuccess));
		}

		private static void PrintFailures(Dictionary<Route, Result> results)
		{
			foreach (var failure in results.Where(IsFailure))
				Console.WriteLine(" Failed to unmake {0}: {1}.", failure.Key, failure.Value);
		}

		/// <summary>
		/// Unmakes one route, logs the result to the router trace at Information level, and pairs
		/// route and result for the dictionary built in UnmakeRoutes.
		/// </summary>
		private static BuilderStackBuilderType<Route, Result> UnmakeRoute(RoutingServer server, Route route)
		{
			var result = server.UnmakeRoute(route);
			RoutingEngine.Router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Unmake route {0}: {1}", route, result);
			return new BuilderStackBuilderType<Route, Result>(route, result);
		}

		private static Route GetRoute(BuilderStackBuilderType<Route, Result> pair)
		{
			return pair.Route;
		}

		private static Result GetResult(BuilderStackBuilderType<Route, Result> pair)
		{
			return pair.Result;
		}

		/// <summary>
		/// Only Result.Ok counts as success; PrintFailures prints every other value as a failure.
		/// </summary>
		private static bool IsSuccess(KeyValuePair<Route, Result> entry)
		{
			return entry.Value == Result.Ok;
		}

		private static bool IsFailure(KeyValuePair<Route, Result> entry)
		{
			return entry.Value != Result.Ok;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>Command group containing the LIST command.</summary>
    internal sealed class EditorEventArgsEditorSerializer
    {
		#region Serialized constants

		private const string ClientArgument = "client";
		private const string SourceArgument = "source";
		private const string DestinationArgument = "destination";
		private const string IdArgument = "id";
		private const string LocalClientArgument = "localClient";
		private const string VerboseArgument = "verbose";
		
		#endregion

		/// <summary>Provides shared instances of options for presenting a list of routes.</summary>
		private readonly ToolbarOptionsEditorSerializer listPresenter;

		/// <summary>Provides a shared instance for the route detail presenter.</summary>
		private readonly PartitionInfoEditorSerializer detailPresenter;

        /// <summary>Creates an EditorEventArgsEditorSerializer for a generator instance.</summary>
        /// <param name="router">The router to generate command INPUT-OUTPUT.</param>
        public EditorEventArgsEditorSerializer(Router router)
		{
			listPresenter = new ToolbarOptionsEditorSerializer();
			detailPresenter = new PartitionInfoEditorSerializer(router);
		}

        /// <summary>
        /// Shared instances of enum switch arguments helpers.
        /// </summary>
        private static readonly EnumSwitchArgumentsHelper<Route.Activity> activitySwitches =
	        new EnumSwitchArgumentsHelper<Route.Activity>((IDictionary<char, Route.Activity>)
		        new Dictionary<char, Route.Activity>
		        {
			        {'a', Route.Activity.Active},
			        {'u', Route.Activity.Uninitialised},
			        {'p', Route.Activity.Suspended},
			        {'t', Route.Activity.Deactivated}
		        });

	    /// <summary>
	    /// Generates the arguments for a command endpoint processor.
	    /// </summary>
	    /// <returns>An enumerable collection of command line arguments.</returns>
	    public static IEnumerable<Argument> CloseBookmark()
	    {
		    yield return
			    new OptionalArgument(IdArgument,
									 "Runtime ID of any particular route to display.");
		    yield return
			    new SwitchArgument('v', VerboseArgument,
							"Show verbose information for results.");
		    yield return new SwitchArgument('l', LocalClientArgument,
										string.Format("Filter by routes for which the local host is the client; trumps \"{0}\".",
													  ClientArgument));
		    yield return new SwitchValueArgument('c', ClientArgument,
										"Filter by routing client (Host ID OR Host name).");
		    yield return new SwitchValueArgument('s', SourceArgument,
										"Filter by source domain ('host[.subhost.slot.io.component]').");
		    yield return new SwitchValueArgument('d', DestinationArgument,
										"Filter by destination domain ('host[.subhost.slot.io.component]').");
		    // One switch per activity status is generated from the character map above, for
		    // example 'a' for Active and 't' for Deactivated.
		    foreach (SwitchArgument item in activitySwitches.BuildArguments(status =>
				    string.Format("Filter by activity status {0}.", (object) status)))
			    yield return item;
		}

        /// <summary>Processes a cmdline command for listing routes in the system.</summary>
        public Cmd OrderTreeNode
        {
	        get
	        {
		        return new Cmd("LiSt", "Display details of routes.",
							   ListRoutes, CloseBookmark().ToArray());
	        }
        }

        /// <summary>Lists routes in the system depending on user's arguments.</summary>
        /// <param name="arguments">The computed/computable arguments of the command.</param>
        private void ListRoutes(UserArgumentValues arguments)
		{
			try
			{
				var idMatcher = new IdMatcher();
				// Routes are sorted by RuntimeUid so the listing comes out in ascending order. The
				// query stays lazy until it is materialised below.
				IEnumerable<Route> routes = RouteDatabase.Instance.All
													  .OrderBy(
														   route => route.RuntimeUid)
													  .AsEnumerable();
				var verbose = arguments.ArgumentIsPresent(VerboseArgument);

				// Id
				if (arguments.GetInt32ValueForArgument(IdArgument, out idMatcher.Id))
				{
					if (idMatcher.Id < 0)
					{
						Console.WriteLine("Invalid ID; enter a value greater than or " +
										  "equal to 0.");
						return;
					}

					// The first route in UID order with that ID is taken as the single result.
					Route match = routes.FirstOrDefault(idMatcher.Matches);
					if (match == null)
					{
						Console.WriteLine("No route with ID {0}.", idMatcher.Id);
						return;
					}

					routes = new[] {match};
				}
				// Local client, client, source, destination and activity.
				else if (!ApplyFilters(arguments, ref routes))
				{
					return;
				}

				// Materialising once runs the deferred filter chain a single time, so count and
				// display see the same snapshot.
				var found = routes.ToArray();
				var count = found.Length;
				if (count == 0)
				{
					Console.WriteLine("No routes found.");
					return;
				}

				Console.WriteLine("{0} route(s) found.", count);
				Console.WriteLine();

				if (verbose)
				{
					DisplayRoutesVerbose(found);
				}
				else
				{
					DisplayRoutes(found);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Encountered an error showing routes: {0}", ex.Message);
			}
		}

        /// <summary>
        /// Load a list of Routes from the RouteDatabase, given filters
        /// </summary>
        /// <param name="arguments">User specified options</param>
        /// <param name="routes">Filtered list of Routes to be loaded</param>
        /// <returns>Success</returns>
        private bool ApplyFilters(UserArgumentValues arguments, ref IEnumerable<Route> routes)
		{
			// Short-circuit order matters: a client that cannot be resolved stops before the
			// source and destination are resolved, so only the first failing filter prints its
			// message. The activity filter cannot fail, so it runs last and outside this check.
			if (!FilterByClient(arguments, ref routes) || !FilterBySource(arguments, ref routes) || !FilterByDestination(arguments, ref routes))
			{
				return false;
			}

			FilterByActivity(arguments, ref routes);
			return true;
		}

        /// <summary>
        /// Filter routes for which local client is another host
        /// </summary>
        /// <param name="arguments">User specified options</param>
        /// <param name="routes">Filtered list of Routes to be loaded</param>
        /// <returns>Success</returns>
        private bool FilterByClient(UserArgumentValues arguments, ref IEnumerable<Route> routes)
		{
			// The local-client switch takes precedence; when it is present the client value is
			// never read or resolved.
			if (arguments.ArgumentIsPresent(LocalClientArgument))
			{
				Console.WriteLine("Filtering by local client.");
				routes = routes.OfClient(NetManager.Instance.LocalId);
				return true;
			}

			if (!arguments.GetValueForArgument(ClientArgument, out var client))
			{
				return true;
			}

			var address = NetManager.Instance.Domains.Resolve(client);
			// A fully masked address means the name did not resolve. The command stops rather than
			// listing routes unfiltered.
			if (address.IsFullyMasked)
			{
				Console.WriteLine("Failed to resolve a client from \"{0}\".", client);
				return false;
			}

			Console.WriteLine("Filtering by client {0}.", client);
			routes = routes.OfClient(address.HostID);
			return true;
		}

        /// <summary>
        /// Filter routes by a Domain name source node
        /// </summary>
        /// <param name="arguments">User specified options</param>
        /// <param name="routes">Filtered list of Routes to be loaded</param>
        /// <returns>Success</returns>
        private bool FilterBySource(UserArgumentValues arguments, ref IEnumerable<Route> routes)
		{
			if (!arguments.GetValueForArgument(SourceArgument, out var source))
			{
				return true;
			}

			var domain = new DomainName(source);
			// The source name is resolved preferring an output, but routes are then matched within
			// that domain for any I/O direction.
			var address = NetManager.Instance.Domains.Resolve(domain, NetworkTypes.RoutingAssignerArgs.IoStyle.PreferOutput);
			if (address.IsFullyMasked)
			{
				Console.WriteLine("Failed to resolve a source from \"{0}\".", source);
				return false;
			}

			Console.WriteLine("Filtering by source domain {0}.", domain);
			routes = routes.WithinDomain(address, NetworkTypes.RoutingAssignerArgs.IoStyle.Any);
			return true;
		}

		/// <summary>
		/// Filter routes by a Domain name destination node
		/// </summary>
		/// <param name="arguments">User specified options</param>
		/// <param name="routes">Filtered list of Routes to be loaded</param>
		/// <returns>Success</returns>
		private bool FilterByDestination(UserArgumentValues arguments, ref IEnumerable<Route> routes)
		{
			if (!arguments.GetValueForArgument(DestinationArgument, out var destination))
			{
				return true;
			}

			var domain = new DomainName(destination);
			// The destination is resolved with the same output preference as the source, but
			// matching is restricted to input endpoints.
			var address = NetManager.Instance.Domains.Resolve(domain, NetworkTypes.RoutingAssignerArgs.IoStyle.PreferOutput);
			if (address.IsFullyMasked)
			{
				Console.WriteLine("Failed to resolve a destination domain from \"{0}\".", destination);
				return false;
			}

			Console.WriteLine("Filtering by destination domain {0}.", domain);
			routes = routes.WithinDomain(address, NetworkTypes.RoutingAssignerArgs.IoStyle.Input);
			return true;
		}

		/// <summary>
		/// Filter routes by routing activity status and only show those specified by user input.
		/// </summary>
		/// <param name="arguments">User specified options</param>
		/// <param name="routes">Filtered list of Routes to be loaded</param>
		private void FilterByActivity(UserArgumentValues arguments, ref IEnumerable<Route> routes)
		{
			var activityMatcher = new ActivityMatcher();
			activityMatcher.Statuses = activitySwitches.GetPresentEnumEntries(arguments);
			// With no activity switches given, routes are not filtered by status at all, rather
			// than filtered to none.
			if (activityMatcher.Statuses.Length == 0)
			{
				return;
			}

			Console.WriteLine("Filtering by activity status(es) {0}.",
							  activityMatcher.Statuses.AsString(false, false, " "));
			// Several status switches combine as OR: a route matching any one selected status is
			// kept.
			routes = routes.Where(activityMatcher.Matches);
		}

		/// <summary>
		/// Display a list of routes.
		/// </summary>
		/// <param name="routes">Routes to display</param>
		private void DisplayRoutes(IEnumerable<Route> routes)
		{
			listPresenter.LoadMenu(routes);
		}

		/// <summary>
		/// Display a list of routes with detailed information.
		/// </summary>
		/// <param name="routes">Routes to be more detailed with.</param>
		private void DisplayRoutesVerbose(IEnumerable<Route> routes)
		{
			foreach (Route route in routes)
			{
				listPresenter.UncheckStream(route);
				// Uninitialised routes print only their list row; stream details are shown for
				// every other status.
				if (route.ActivityStatus != Route.Activity.Uninitialised)
				{
					Console.WriteLine("Streams for UID {0}:", route.RuntimeUid);
					detailPresenter.DisconnectPage(route.BuildActivatorAndReplaceBuilder);
				}

				Console.WriteLine();
			}
		}
		
		private sealed class IdMatcher
		{
			public int Id;

			internal bool Matches(Route route)
			{
				// RuntimeUid is cast to int before comparing with the entered ID.
				return (int)route.RuntimeUid == Id;
			}
		}

		private sealed class ActivityMatcher
		{
			public Route.Activity[] Statuses;

			internal bool Matches(Route route)
			{
				return Statuses.Contains(route.ActivityStatus);
			}
		}
    }
}

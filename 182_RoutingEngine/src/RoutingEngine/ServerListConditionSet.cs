/*
 * Implements a console command that lists the routes held by the routing context. OrderActivity
 * supplies the command's arguments and ListRoutes handles it. The handler sorts every route by
 * timestamp, then either picks one route by runtime ID or narrows the sequence through the client,
 * source, destination and activity filters, each of which reassigns the same sequence through a
 * ref parameter. The result goes to one of two helper condition sets built from the shared
 * context, and all messages go to the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
	internal sealed class ServerListConditionSet
	{
		/// <summary>
		/// Each name is used both to declare an argument in OrderActivity and to read its value in
		/// the handler, so both uses must stay identical.
		/// </summary>
		private const string ClientArg = "client";
		private const string SourceArg = "source";
		private const string DestinationArg = "destination";
		private const string IdArg = "id";
		private const string LocalClientArg = "localClient";
		private const string VerboseArg = "verbose";

		private readonly IRoutingContext context;
		private readonly NetManager netManager;

		private readonly ConditionTreeConditionSet routeTable;
		private readonly TemplateManagerConditionSet streamTable;

		/// <summary>
		/// The context passed in is shared with both helper condition sets, so all of them work on
		/// the same routes and network manager.
		/// </summary>
		public ServerListConditionSet(IRoutingContext context)
		{
			this.context = context;
			netManager = context.NetManager;

			routeTable = new ConditionTreeConditionSet(this.context);
			streamTable = new TemplateManagerConditionSet(this.context);
		}

		/// <summary>
		/// Maps each switch character to an activity status. BuildArguments turns these into
		/// command switches, and GetPresentEnumEntries later reads back the statuses the user gave.
		/// </summary>
		private static readonly EnumSwitchArgumentsHelper<Route.Activity> activitySwitches = new EnumSwitchArgumentsHelper<Route.Activity>(
			new Dictionary<char, Route.Activity>
			{
				{ 'a', Route.Activity.Active },
				{ 'u', Route.Activity.Uninitialised },
				{ 'p', Route.Activity.Suspended },
				{ 't', Route.Activity.Deactivated }
			} );

		public static IEnumerable<Argument> OrderActivity()
		{
			yield return new OptionalArgument(IdArg, "Runtime ID of any particular route to display.");

			yield return new SwitchArgument('v', VerboseArg, "Show verbose information for results.");

			// FilterByClient checks this switch first, so any client value is ignored when both
			// are given.
			yield return new SwitchArgument('l', LocalClientArg, "Filter by routes for which the local host is the client; trumps \"{0}\".", ClientArg);

			yield return new SwitchValueArgument('c', ClientArg, "Filter by routing client (Host ID OR Host name).");
			yield return new SwitchValueArgument('s', SourceArg, "Filter by source domain ('host[.subhost.slot.io.component]').");
			yield return new SwitchValueArgument('d', DestinationArg, "Filter by destination domain ('host[.subhost.slot.io.component]').");

			foreach ( var arg in activitySwitches.BuildArguments(activity => $"Filter by activity status {activity}.") )
			{
				yield return arg;
			}
		}

		public Cmd ClosePage
		{
			get
			{
				// A fresh argument array is built each time this property is read.
				return new Cmd("LiSt", "Display details of routes.", this.ListRoutes, OrderActivity().ToArray());
			}
		}

		private void ListRoutes(UserArgumentValues args)
		{
			try
			{
				// The timestamp order sets the output order. It also decides which route
				// FirstOrDefault returns if two routes share the same ID after the int cast.
				var routes = context.Routes.All.OrderBy(r => r.Timestamp).AsEnumerable();

				bool verboseInfo = args.ArgumentIsPresent(VerboseArg);
				// When an ID is given, every filter argument is ignored.
				bool singleRoute = args.GetInt32ValueForArgument(IdArg, out int singleRouteId);
				if ( singleRoute )
				{
					if ( singleRouteId < 0 )
					{
						Console.WriteLine("Invalid ID; enter a value greater than or equal to 0.");
						return;
					}

					// For example, "5" matches the first route whose RuntimeUid cast to int equals
					// 5.
					var route = routes.FirstOrDefault(r => (int)r.RuntimeUid == singleRouteId);
					if ( route == null )
					{
						Console.WriteLine("No route with ID {0}.", singleRouteId);
						return;
					}

					routes = new[] { route };
				}
				else
				{
					// A false result means a client, source or destination value failed to
					// resolve, and its message has already been printed.
					if ( !ApplyFilters(args, ref routes) )
					{
						return;
					}
				}
				// The sequence is materialised once, so the count and the printed routes come from
				// the same set.
				var resultantRoutes = routes.ToArray();

				int routeCount = resultantRoutes.Length;
				if ( routeCount == 0 )
				{
					Console.WriteLine("No routes found.");
					return;
				}

				Console.WriteLine("{0} route(s) found.", routeCount);
				Console.WriteLine();

				if ( verboseInfo )
				{
					PrintVerbose(resultantRoutes);
				}
				else
				{
					PrintSummary(resultantRoutes);
				}
			}
			catch ( Exception exc )
			{
				// Any exception from the query or the printing is reduced to its message and not
				// rethrown.
				Console.WriteLine("Encountered an error showing routes: {0}", exc.Message);
			}
		}

		private bool ApplyFilters(UserArgumentValues args, ref IEnumerable<Route> routes)
		{
			// Short-circuit order: if the client fails to resolve, source and destination are
			// never checked. The activity filter cannot fail, so it runs last.
			if ( !FilterByClient(args, ref routes) || !FilterBySource(args, ref routes) || !FilterByDestination(args, ref routes) )
			{
				return false;
			}

			FilterByActivity(args, ref routes);
			return true;
		}

		private bool FilterByClient(UserArgumentValues args, ref IEnumerable<Route> routes)
		{
			if ( args.ArgumentIsPresent(LocalClientArg) )
			{
				Console.WriteLine("Filtering by local client.");
				routes = routes.OfClient(context.NetManager.LocalId);

				return true;
			}

			if ( !args.GetValueForArgument(ClientArg, out string value) )
			{
				return true;
			}

			var clientAddress = netManager.Domains.Resolve(value);
			// A fully masked address is treated as a failed resolve.
			if ( clientAddress.IsFullyMasked )
			{
				Console.WriteLine("Failed to resolve a client from \"{0}\".", value);
				return false;
			}

			Console.WriteLine("Filtering by client {0}.", value);
			routes = routes.OfClient(clientAddress.HostID);
			return true;
		}

		private bool FilterBySource(UserArgumentValues args, ref IEnumerable<Route> routes)
		{
			if ( !args.GetValueForArgument(SourceArg, out string value) )
			{
				return true;
			}

			var sourceDomain = new DomainName(value);
			var sourceAddress = netManager.Domains.Resolve(sourceDomain, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
			if ( sourceAddress.IsFullyMasked )
			{
				Console.WriteLine("Failed to resolve a source from \"{0}\".", value);
				return false;
			}

			Console.WriteLine("Filtering by source domain {0}.", sourceDomain);
			// Source matching uses the source mask style on the resolved address.
			routes = routes.WithinDomain(sourceAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.SourceMask);
			return true;
		}

		private bool FilterByDestination(UserArgumentValues args, ref IEnumerable<Route> routes)
		{
			if ( !args.GetValueForArgument(DestinationArg, out string value) )
			{
				return true;
			}

			var destinationDomain = new DomainName(value);
			var destinationAddress = netManager.Domains.Resolve(destinationDomain, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
			if ( destinationAddress.IsFullyMasked )
			{
				Console.WriteLine("Failed to resolve a destination domain from \"{0}\".", value);
				return false;
			}

			Console.WriteLine("Filtering by destination domain {0}.", destinationDomain);
			// Destination matching applies the destination mask style to the resolved address.
			routes = routes.WithinDomain(destinationAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.DestinationMask);
			return true;
		}

		private void FilterByActivity(UserArgumentValues args, ref IEnumerable<Route> routes)
		{
			var statuses = activitySwitches.GetPresentEnumEntries(args);
			// With no activity switches present, the routes stay unfiltered rather than being
			// emptied.
			if ( statuses.Length == 0 )
			{
				return;
			}

			Console.WriteLine("Filtering by activity status(es) {0}.", statuses.AsString(false, false, " "));
			// Several statuses combine as alternatives. For example, -a -p keeps routes that are
			// either Active or Suspended.
			routes = routes.Where(r => statuses.Contains(r.ActivityStatus));
		}

		private void PrintSummary(IEnumerable<Route> routes)
		{
			routeTable.AttachDialog(routes);
		}

		private void PrintVerbose(IEnumerable<Route> routes)
		{
			foreach ( var route in routes )
			{
				// Each route goes through the route table one at a time, unlike the summary path,
				// which passes the whole set in one call.
				routeTable.DeleteStore(route);
				// Uninitialised routes get no stream section, only the route-table call and the
				// trailing blank line.
				if ( route.ActivityStatus != Route.Activity.Uninitialised )
				{
					Console.WriteLine("Streams for UID {0}:", route.RuntimeUid);
					streamTable.InsertBuilder(route.FreePaneAndPublishAssistant);
				}

				Console.WriteLine();
			}
		}
	}
}

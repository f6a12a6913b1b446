/*
 * Builds the console command that lists routes and runs it on each invocation. The handler takes
 * every route from the routing context, ordered by timestamp, and then either picks one route by
 * runtime ID or narrows the sequence through the client, source, destination and activity filters
 * in turn. Each filter only wraps the lazy sequence, so the filtering runs when it is turned into
 * an array. A resolution failure prints a message and stops the command. Display goes to one of
 * two formatter objects that are built once in the constructor and reused by every invocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Represents the \b LIST command, which lists routes.
	/// </summary>
	internal sealed class ControlSiteConditionInfo
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="ControlSiteConditionInfo"/> class.
		/// </summary>
		/// <param name="routingContext">Routing context</param>
		public ControlSiteConditionInfo(IRoutingContext routingContext)
		{
			m_RoutingContext = routingContext;
			m_NetManager = routingContext.NetManager;
			m_RouteFormatter = new RegistryStreamConditionInfo(m_RoutingContext);
			m_StreamFormatter = new TeltanexQueueConditionInfo(m_RoutingContext);
		}

		/// <summary>
		/// Gets the command.
		/// </summary>
		/// <value>The command.</value>
		public Cmd ListBuilder
		{
			// The argument list comes from GenerateContext on every read, so each Cmd gets a new
			// set of argument objects, including the activity switches.
			get { return new Cmd("LiSt", "Display details of routes.", InvokeCommand, GenerateContext().ToArray()); }
		}

		/// <summary>
		///   Runs command for listing routes.
		/// </summary>
		/// <param name = "argValues">Arguments for listing routes.</param>
		private void InvokeCommand(UserArgumentValues argValues)
		{
			try
			{
				// Ordering here fixes the print order and decides which route FirstOrDefault picks
				// when several share an ID.
				IEnumerable<Route> lRoutes = m_RoutingContext.Routes.All.OrderBy(a => a.Timestamp).AsEnumerable();

				Boolean lVerbose = argValues.ArgumentIsPresent(VerboseArgName);

				// If RUNTIME UID provided, get that specific route. Otherwise work with the args which filter the result down.
				Int32 lId;
				// An ID bypasses every other filter: with an ID given, the client, source,
				// destination and activity switches are ignored.
				if (argValues.GetInt32ValueForArgument(IdArgName, out lId))
				{
					if (lId < 0)
					{
						Console.WriteLine("Invalid ID; enter a value greater than or equal to 0.");
						return;
					}

					// RuntimeUid is cast to Int32 before comparing, and because of the timestamp
					// ordering the earliest matching route wins.
					Route lRoute = lRoutes.FirstOrDefault(a => (Int32) a.RuntimeUid == lId);

					if (lRoute == null)
					{
						Console.WriteLine("No route with ID {0}.", lId);
						return;
					}

					// The one-element array replaces the query, so later steps treat the ID case
					// like a filtered result.
					lRoutes = new[] {lRoute};
				}
				else if (!FilterRoutes(argValues, ref lRoutes))
					return;

				// The deferred filters run here. Any exception they raise, or the display raises,
				// is caught below and only its message is printed.
				Route[] lRoutesArray = lRoutes.ToArray();
				Int32 lCount = lRoutesArray.Length;

				if (lCount == 0)
				{
					Console.WriteLine("No routes found.");
					return;
				}

				Console.WriteLine("{0} route(s) found.", lCount);
				Console.WriteLine();

				if (lVerbose)
					ShowVerbose(lRoutesArray);
				else
					ShowSimple(lRoutesArray);
			}
			catch (Exception ex)
			{
				// Catching Exception keeps the interpreter running but drops the stack trace and
				// the exception type.
				Console.WriteLine("Encountered an error showing routes: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Gets the filtered routes.
		/// </summary>
		/// <param name="argValues">Arguments values.</param>
		/// <param name="routes">The routes.</param>
		/// <returns>Whether filtering succeeded.</returns>
		private Boolean FilterRoutes(UserArgumentValues argValues, ref IEnumerable<Route> routes)
		{
			// Filters run in a fixed order, and the first resolution failure returns false before
			// later filters print their messages.
			if (!FilterByClient(argValues, ref routes))
				return false;

			if (!FilterBySource(argValues, ref routes))
				return false;

			if (!FilterByDestination(argValues, ref routes))
				return false;

			// Activity filtering cannot fail because it needs no name resolution.
			FilterByActivity(argValues, ref routes);

			return true;
		}

		/// <summary>
		/// Filters the routes by client.
		/// </summary>
		/// <param name="argsValues">Arguments values.</param>
		/// <param name="routes">The routes.</param>
		/// <returns>Whether filtering succeeded.</returns>
		private Boolean FilterByClient(UserArgumentValues argsValues, ref IEnumerable<Route> routes)
		{
			String lClientName;

			// Because this is an if/else-if, the local switch wins: with both -l and -c, the
			// client name is never resolved or checked.
			if (argsValues.ArgumentIsPresent(LocalClientArgName))
			{
				Console.WriteLine("Filtering by local client.");
				routes = routes.OfClient(m_RoutingContext.NetManager.LocalID);
			}
			else if (argsValues.GetValueForArgument(ClientArgName, out lClientName))
			{
				// A fully masked address is how resolution reports failure. Only its HostID is
				// used, so the filter matches by host.
				Address lClient = m_NetManager.Domains.Resolve(lClientName);

				if (lClient.IsFullyMasked)
				{
					Console.WriteLine("Failed to resolve a client from \"{0}\".", lClientName);
					return false;
				}

				Console.WriteLine("Filtering by client {0}.", lClientName);
				routes = routes.OfClient(lClient.HostID);
			}

			return true;
		}

		private Boolean FilterBySource(UserArgumentValues argValues, ref IEnumerable<Route> routes)
		{
			String lSourceDomainName;
			if (argValues.GetValueForArgument(SourceArgName, out lSourceDomainName))
			{
				DomainName lSourceDomain = new DomainName(lSourceDomainName);
				// The name is resolved with IoStyle.None, and the source side is applied only when
				// filtering below.
				Address lSourceAddress = m_NetManager.Domains.Resolve(lSourceDomain, IoStyle.None);

				if (lSourceAddress.IsFullyMasked)
				{
					Console.WriteLine("Failed to resolve a source from \"{0}\".", lSourceDomainName);
					return false;
				}

				Console.WriteLine("Filtering by source domain {0}.", lSourceDomain);
				routes = routes.WithinDomain(lSourceAddress, IoStyle.Source);
			}

			return true;
		}

		/// <summary>
		/// Mirrors FilterBySource, but filters on the destination side of each route.
		/// </summary>
		private Boolean FilterByDestination(UserArgumentValues argValues, ref IEnumerable<Route> routes)
		{
			String lDestinationDomainName;
			if (argValues.GetValueForArgument(DestinationArgName, out lDestinationDomainName))
			{
				DomainName lDestinationDomain = new DomainName(lDestinationDomainName);
				Address lDestinationAddress = m_NetManager.Domains.Resolve(lDestinationDomain, IoStyle.None);

				if (lDestinationAddress.IsFullyMasked)
				{
					Console.WriteLine("Failed to resolve a destination domain from \"{0}\".", lDestinationDomainName);
					return false;
				}

				Console.WriteLine("Filtering by destination domain {0}.", lDestinationDomain);
				routes = routes.WithinDomain(lDestinationAddress, IoStyle.Destination);
			}

			return true;
		}

		private void FilterByActivity(UserArgumentValues argValues, ref IEnumerable<Route> routes)
		{
			// Each activity switch present adds its enum value, and none present means no activity
			// filter.
			Route.Activity[] lActivities = s_ActivityArgumentsHelper.GetPresentEnumEntries(argValues);
			if (lActivities.Length == 0)
				return;

			Console.WriteLine("Filtering by activity status(es) {0}.", lActivities.AsString(false, false, " "));

			// Matching is a union: with -a and -p, routes that are Active or Suspended are kept.
			// The lambda captures lActivities and runs lazily at ToArray.
			routes = routes.Where(a => lActivities.Contains(a.ActivityStatus));
		}

		/// <summary>
		/// Shows simple information about routes.
		/// </summary>
		/// <param name="routes">The routes.</param>
		private void ShowSimple(IEnumerable<Route> routes)
		{
			// The simple view hands the whole set to the route formatter in one call, while the
			// verbose view calls it once per route.
			m_RouteFormatter.LoadCondition(routes);
		}

		/// <summary>
		/// Shows verbose information about routes.
		/// </summary>
		/// <param name="routes">The routes.</param>
		private void ShowVerbose(IEnumerable<Route> routes)
		{
			foreach (Route lRoute in routes)
			{
				m_RouteFormatter.ReplaceControl(lRoute);

				// Routes still Uninitialised get only their route details, with no stream section.
				if (lRoute.ActivityStatus != Route.Activity.Uninitialised)
				{
					Console.WriteLine("Streams for UID {0}:", lRoute.RuntimeUid);
					// Streams from every entry of SearchGroupAndDisconnectNetwork are flattened
					// into one sequence for the stream formatter.
					m_StreamFormatter.CheckSelection(lRoute.SearchGroupAndDisconnectNetwork.SelectMany(a => a.Streams));
				}

				// The blank line separates each route's block in the verbose output.
				Console.WriteLine();
			}
		}

		/// <summary>
		/// Generates the CmdInterp arguments context for this command.
		/// </summary>
		/// <returns>Relevant CmdInterp.Argument instances.</returns>
		public static IEnumerable<Argument> GenerateContext()
		{
			yield return new OptionalArgument(IdArgName, "Runtime ID of any particular route to display.");
			yield return new SwitchArgument('v', VerboseArgName, "Show verbose information for results.");
			// The "{0}" in the help text is filled with ClientArgName, so the text names the
			// switch it takes precedence over.
			yield return new SwitchArgument('l', LocalClientArgName, "Filter by routes for which the local host is the client; trumps \"{0}\".", ClientArgName);
			yield return new SwitchValueArgument('c', ClientArgName, "Filter by routing client (Host ID OR Host name).");
			yield return new SwitchValueArgument('s', SourceArgName, "Filter by source domain ('host[.subhost.slot.io.component]').");
			yield return new SwitchValueArgument('d', DestinationArgName, "Filter by destination domain ('host[.subhost.slot.io.component]').");
			// One switch is yielded per dictionary entry, so adding a mapping to
			// s_ActivityArgumentsHelper adds a switch to the command. Its letters a, u, p and t
			// differ from v, l, c, s and d above.
			foreach (SwitchArgument swit in s_ActivityArgumentsHelper.BuildArguments(activity => string.Format("Filter by activity status {0}.", activity)))
				yield return swit;
		}

		/// <summary>
		/// Used to build switch command arguments from enum entries.
		/// </summary>
		private static readonly EnumSwitchArgumentsHelper<Route.Activity> s_ActivityArgumentsHelper = new EnumSwitchArgumentsHelper<Route.Activity>(new Dictionary<Char, Route.Activity>
		                                                                                                                               {
			                                                                                                                               {'a', Route.Activity.Active},
			                                                                                                                               {'u', Route.Activity.Uninitialised},
			                                                                                                                               {'p', Route.Activity.Suspended},
			                                                                                                                               {'t', Route.Activity.Deactivated}
		                                                                                                                               });

		/// <summary>
		/// Names of the command arguments.
		/// </summary>
		private const String ClientArgName = "client",
		                     SourceArgName = "source",
		                     DestinationArgName = "destination",
		                     IdArgName = "id",
		                     LocalClientArgName = "localClient",
		                     VerboseArgName = "verbose";

		/// <summary>
		/// The routing context.
		/// </summary>
		private readonly IRoutingContext m_RoutingContext;
		/// <summary>
		/// NET manager of routing engine.
		/// </summary>
		private readonly NetManager m_NetManager;
		/// <summary>
		/// Formats single routes and route sets for both display modes. It is shared across
		/// invocations because it is built once from the routing context.
		/// </summary>
		private readonly RegistryStreamConditionInfo m_RouteFormatter;
		/// <summary>
		/// Formats the flattened stream list that only the verbose view prints.
		/// </summary>
		private readonly TeltanexQueueConditionInfo m_StreamFormatter;
	}
}

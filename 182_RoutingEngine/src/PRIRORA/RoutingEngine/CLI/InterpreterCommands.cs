/*
 * Two terminal commands for the routing engine share one routing context. MakeRouteCommand turns a
 * source and destination into an addressed route specifier, either by parsing both as addresses or
 * by resolving them as domain names through the context. It then hands the route creation to a
 * background task, so the interpreter returns at once and the result is printed later.
 * ListRoutesCommand takes every route ordered by timestamp and narrows the list to one runtime ID
 * or through a chain of filters. It prints the result as a summary or in verbose form, and each
 * command reports its exceptions on the console instead of letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.CLI
{
	internal sealed class MakeRouteCommand
	{
		private const string SourceValue = "source";

		private const string DestValue      = "destination";

		private const string ClientValue = "client";

		private const string ReplaceValue = "replace";

		private readonly IRoutingContext context;

		public MakeRouteCommand(IRoutingContext context)
		{
			this.context = context;
		}

		/// <summary>
		/// Each read of this property builds a new command definition. Source and destination are
		/// required; the client value and the replace flag are optional switches.
		/// </summary>
		public Cmd Make =>

				new("MAKE", "Make a route between a source and destination.", MakeRoute
						, new MandatoryArgument(
								  SourceValue
								, "Domain name or address of the source ('host.subhost.slot.name[.component]')"
						)
						, new MandatoryArgument(DestValue, "Domain name or address of the destination ('host.subhost.slot.name[.component]')")
						, new SwitchValueArgument('c', ClientValue, "Domain name or host ID of the client of the route (local host if not specified)")
						, new SwitchArgument('r', ReplaceValue, "Whether to replace existing routes automatically if necessary."));

		private void MakeRoute(UserArgumentValues args)
		{
			try
			{
				args.GetValueForArgument(SourceValue, out var source);
				args.GetValueForArgument(DestValue, out var destination);

				// When no client is given, the local host name is used. The client and replace
				// values are read only on the domain-name path below.
				if ( !args.GetValueForArgument(ClientValue, out var client) )
					client = context.NetManager.LocalName;

				var replace = args.ArgumentIsPresent(ReplaceValue);

				AddressedRoutesSpecifier rm;

				// The path is chosen by the source alone. If the source parses as an address, the
				// destination must parse too, with no fall back to name resolution. If the source
				// does not parse, both strings are treated as domain names.
				if ( Address.TryParse(source, out var s) )
				{
					if ( !Address.TryParse(destination, out var d) )
					{
						Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", source, destination, client);
						return;
					}

					rm = new AddressedRoutesSpecifier(s, d);
				}
				else
				{
					// The named specifier always asks for application-layer routes. The replace
					// switch picks between replacing all conflicting routes and replacing none.
					var named = new NamedRoutesSpecifier(new DomainName(source), new DomainName(destination))
					{
						ClientName = new DomainName(client)
					  , Layer      = Layers.Application
					  , ReplaceMode = replace ? ReplaceMode.All : ReplaceMode.None
					};

					var rr = context.ResolveToAddressedRoutesSpecifier(named, out rm);

					// Any result other than Ok stops the command, and the returned result is
					// printed so the cause can be seen.
					if ( rr != Result.Ok )
					{
						Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}", source, destination, client, rr);
						return;
					}
				}

				// The task is discarded, so nothing observes its exceptions; the catch inside the
				// lambda is the only place they are reported. Its output may appear after the next
				// prompt.
				_ = Task.Run(() =>
				{
					try
					{
						// The debug name is cleared in the finally block, so a pooled thread does
						// not keep this label after the work ends, even when MakeRoutes throws.
						ThreadManager.AddAndSetDebugName("Make Routes from Terminal");

						var r = context.RoutingServer.MakeRoutes(rm);

						var rStr = new StringBuilder();

						// The results are joined with ", " and no leading separator. For example,
						// three results A, B and C print as "A, B, C".
						foreach (var result in r)
							rStr.Append(rStr.Length > 0 ? ", " : "").Append(result);

						Console.WriteLine(" Make route between {0} and {1}; returned: {2}", source, destination, rStr);
					}
					catch ( Exception e )
					{
						Console.WriteLine(" Make Routes from Terminal: {0}", e);
					}
					finally
					{
						ThreadManager.ClearDebugName();
					}
				});
			}
			catch ( Exception e )
			{
				Console.WriteLine(" Encountered an error making route: {0}", e.Message);
			}
		}
	}

	internal sealed class ListRoutesCommand
	{
		private const string ClientArg = "client";

		private const string SourceArg = "source";

		private const string DestinationArg = "destination";

		private const string IdArg = "id";

		private const string LocalClientArg = "localClient";

		private const string VerboseArg = "verbose";

		private readonly IRoutingContext context;
		private readonly NetManager      netManager;

		private readonly CommandAttributeMethodTree routePrinter;
		private readonly WindowStreamMethodTree streamPrinter;

		public ListRoutesCommand(IRoutingContext context)
		{
			this.context = context;
			netManager = context.NetManager;

			routePrinter = new(this.context);
			streamPrinter = new(this.context);
		}

		/// <summary>
		/// This map from switch letter to activity state is shared by the argument list and the
		/// activity filter, so the switches and the filter always match.
		/// </summary>
		private static readonly EnumSwitchArgumentsHelper<Route.Activity> ActivitySwitches
				=  new(
						  new Dictionary<char, Route.Activity>
							  {
									  { 'a', Route.Activity.Active }
									, { 'u', Route.Activity.Uninitialised }
									, { 'p', Route.Activity.Suspended }
									, { 't', Route.Activity.Deactivated }
							  }
				   );

		/// <summary>
		/// The arguments are yielded lazily in display order, with the activity switches generated
		/// from the map and appended last.
		/// </summary>
		public static IEnumerable<Argument> BuildListArguments()
		{
			yield return new OptionalArgument(IdArg, "Runtime ID of any particular route to display.");

			yield return new SwitchArgument('v', VerboseArg, "Show verbose information for results.");

			yield return new SwitchArgument(
					  'l'
					, LocalClientArg
					, $"Filter by routes for which the local host is the client; trumps \"{ClientArg}\"."
			);

			yield return new SwitchValueArgument('c', ClientArg, "Filter by routing client (Host ID OR Host name).");

			yield return new SwitchValueArgument('s', SourceArg, "Filter by source domain ('host[.subhost.slot.io.component]').");

			yield return new SwitchValueArgument('d', DestinationArg, "Filter by destination domain ('host[.subhost.slot.io.component]').");

			foreach (var a in ActivitySwitches.BuildArguments(s => $"Filter by activity status {s}.") )
				yield return a;
		}

		public Cmd List => new("LiSt", "Display details of routes.", ListRoutes, BuildListArguments().ToArray());

		private void ListRoutes(UserArgumentValues args)
		{
			try
			{
				// The query stays deferred here. The filters stack onto it, and it runs once at
				// the ToArray call, so the count and the printout use the same snapshot.
				var rr = context.Routes.All.OrderBy(r => r.Timestamp).AsEnumerable();
				var verbose = args.ArgumentIsPresent(VerboseArg);

				// A valid ID takes precedence, and all filter switches are then ignored.
				if ( args.GetInt32ValueForArgument(IdArg, out var id) )
				{
					// Only negative IDs are rejected, as the message says.
					if ( id < 0 )
					{
						Console.WriteLine("Invalid ID; enter a value greater than or equal to 0.");
						return;
					}

					var r = rr.FirstOrDefault(r => r.RuntimeUid == id);

					if ( r == null )
					{
						Console.WriteLine("No route with ID {0}.", id);
						return;
					}

					// The single match is wrapped in an array, so the shared counting and printing
					// code below handles it the same way as a filtered list.
					rr = new[] { r };
				}
				else if ( !ApplyFilters(args, ref rr) )
					return;

				var ro = rr.ToArray();

				var ct = ro.Length;

				if ( ct == 0 )
				{
					Console.WriteLine("No routes found.");

					return;
				}

				Console.WriteLine("{0} route(s) found.", ct);

				Console.WriteLine();

				if ( verbose )
					PrintVerbose(ro);
				else
					PrintSummary(ro);
			}
			catch ( Exception e )
			{
				Console.WriteLine("Encountered an error showing routes: {0}", e.Message);
			}
		}

		/// <summary>
		/// The &amp;&amp; operator short-circuits. The first filter that fails to resolve its input
		/// stops the chain and makes ListRoutes return without printing. The filters run in order:
		/// client, source, destination, activity.
		/// </summary>
		private bool ApplyFilters(UserArgumentValues args, ref IEnumerable<Route> routes)
			=> FilterByClient(args, ref routes) && FilterBySource(args, ref routes)
			   && FilterByDestination(args, ref routes)
				&& FilterByActivity(args, ref routes);

		private bool FilterByClient(UserArgumentValues args, ref IEnumerable<Route> routes)
		{
			// The local-client switch wins over any client value, which is then never resolved.
			if ( args.ArgumentIsPresent(LocalClientArg) )
			{
				Console.WriteLine("Filtering by local client.");

				routes = routes.OfClient(context.NetManager.LocalId);

				return true;
			}

			if ( !args.GetValueForArgument(ClientArg, out var client) )
				return true;

			var c = netManager.Domains.Resolve(client);

			// A fully masked result is treated as a failed resolution.
			if ( c.IsFullyMasked )
			{
				Console.WriteLine("Failed to resolve a client from \"{0}\".", client);
				return false;
			}

			Console.WriteLine("Filtering by client {0}.", client);
			routes = routes.OfClient(c.HostID);

			return true;
		}

		private bool FilterBySource(UserArgumentValues args, ref IEnumerable<Route> routes)
		{
			if ( !args.GetValueForArgument(SourceArg, out var source) )
				return true;

			var d = new DomainName(source);

			// The domain is resolved with no IO style. The Source style is applied only when
			// matching routes, so a route is kept when its source lies within the resolved domain.
			var s = netManager.Domains.Resolve(d, NetworkTypes.RoutingAssignerArgs.IoStyle.None);

			if ( s.IsFullyMasked )
			{
				Console.WriteLine("Failed to resolve a source from \"{0}\".", source);
				return false;
			}

			Console.WriteLine("Filtering by source domain {0}.", d);
			routes = routes.WithinDomain(s, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);

			return true;
		}

		private bool FilterByDestination(UserArgumentValues args, ref IEnumerable<Route> routes)
		{
			if ( !args.GetValueForArgument(DestinationArg, out var destination) )
				return true;

			var d      = new DomainName(destination);
			var client = netManager.Domains.Resolve(d, NetworkTypes.RoutingAssignerArgs.IoStyle.None);

			if ( client.IsFullyMasked )
			{
				Console.WriteLine("Failed to resolve a destination domain from \"{0}\".", destination);
				return false;
			}

			Console.WriteLine("Filtering by destination domain {0}.", d);
			routes = routes.WithinDomain(client, NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);

			return true;
		}

		private bool FilterByActivity(UserArgumentValues args, ref IEnumerable<Route> routes)
		{
			// With no activity switches present, nothing is filtered. With several present, a
			// route is kept if it matches any of them; for example, -a -p keeps both Active and
			// Suspended routes.
			var states = ActivitySwitches.GetPresentEnumEntries(args);

			if ( states.Length == 0 )
				return true;

			Console.WriteLine("Filtering by activity status(es) {0}.", states.AsString(false, false," "));

			routes = routes.Where(r => states.Contains(r.ActivityStatus));

			return true;
		}

		private void PrintSummary(IEnumerable<Route> routes) => routePrinter.CheckDatabase(routes);

		private void PrintVerbose(IEnumerable<Route> routes)
		{
			foreach (var r in routes)
			{
				routePrinter.RebuildServer(r);

				// Streams are listed only for routes that have been initialised. A blank line
				// follows every route either way.
				if ( r.ActivityStatus != Route.Activity.Uninitialised )
				{
					Console.WriteLine("Streams for UID {0}:", r.RuntimeUid);
					streamPrinter.OrderToolbar(r.UncheckConditionAndPublishLine);
				}

				Console.WriteLine();
			}
		}
	}
}

/*
 * Provides a "LiSt" console command that prints routes from the route database: either the single
 * route with a given runtime ID, or the routes left after optional client, source, destination and
 * activity-status filters. ClearStore reads the user arguments, orders routes by runtime UID, and
 * builds the filters as lazy LINQ stages passed along through a ref parameter. Each filter prints
 * what it filters by and can stop the command by returning false. The remaining routes are turned
 * into an array once, then printed as a summary or, in verbose mode, route by route with stream
 * details from a helper built with the router.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using static PRIRORA.RoutingEngine.Route;
using static PRIRORA.RoutingEngine.Route.Activity;
using static PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;


namespace PRIRORA.RoutingEngine
{
	internal sealed class AddinActivityQueue
	{
		/// <summary>
		/// Long argument names; queryHeader and currentKeywords are shadowed by parameters with the
		/// same names, so methods refer to those two through the class name.
		/// </summary>
		const string queryHeader = "client";
		const string currentKeywords = "source";
		const string firstUserData = "destination";
		const string timerMap = "id";
		const string nodeLength = "localClient";
		const string nextReason = "verbose";


		/// <summary>
		/// Maps each single-letter switch to an activity status; it generates one switch argument
		/// per entry and later reports which of those switches the user gave.
		/// </summary>
		static readonly EnumSwitchArgumentsHelper<Activity> parentQuery = new EnumSwitchArgumentsHelper<Activity>(new Dictionary<char, Activity>
		{
			['a'] = Active, ['u'] = Uninitialised, ['p'] = Suspended, ['t'] = Deactivated
		});

		readonly AssistantAttributeActivityQueue previousOutput;
		readonly ConditionDictionaryActivityQueue namesSet;


		/// <summary>
		/// The router is passed only to the helper that prints stream details in verbose mode.
		/// </summary>
		public AddinActivityQueue(Router queryHeader)
		{
			previousOutput = new AssistantAttributeActivityQueue();
			namesSet = new ConditionDictionaryActivityQueue(queryHeader);
		}

		/// <summary>
		/// Yields the argument definitions in order: optional ID, verbose, local client, the three
		/// value filters, then one switch per activity status.
		/// </summary>
		public static IEnumerable<Argument> IncreasePlugin()
		{

			yield return new OptionalArgument(timerMap, $"Runtime ID of any particular route to display.");
			yield return new SwitchArgument('v', nextReason, $"Show verbose information for results.");

			yield return new SwitchArgument('l', nodeLength,
			                               $"Filter by routes for which the local host is the client; trumps \"{queryHeader}\".");

			yield return new SwitchValueArgument('c', queryHeader,
			                                      $"Filter by routing client (Host ID OR Host name).");

			yield return new SwitchValueArgument('s', currentKeywords,
			                                      $"Filter by source domain ('host[.subhost.slot.io.component]').");

			yield return new SwitchValueArgument('d', firstUserData,
			                                      $"Filter by destination domain ('host[.subhost.slot.io.component]').");

			foreach (var v in parentQuery.BuildArguments(a => $"Filter by activity status {a}."))
				yield return v;
		}


		/// <summary>
		/// Builds a new Cmd on each access, enumerating the argument list again, and binds
		/// ClearStore as its handler.
		/// </summary>
		public Cmd ClearView =>
			new Cmd("LiSt", $"Display details of routes.", ClearStore,
			        IncreasePlugin().ToArray());

		/// <summary>
		/// The try covers lookups, filtering and printing, so an exception from any of them becomes
		/// one printed message instead of leaving the handler.
		/// </summary>
		void ClearStore(UserArgumentValues queryHeader)
		{
			try
			{
				var connectionSettingsActivityQueue = new ConnectionSettingsActivityQueue();

				// Ordering by runtime UID gives the listing a stable order; nothing is evaluated
				// until FirstOrDefault or ToArray runs.
				var routes = RouteDatabase.Instance.All
				                          .OrderBy(v => v.RuntimeUid)
				                          .AsEnumerable();

				var verbose = queryHeader.ArgumentIsPresent(nextReason);

				// When an ID is given, the other filters are not applied and the result is that
				// one route. The parsed value goes straight into the field that FindStore compares
				// against.
				if (queryHeader.GetInt32ValueForArgument(timerMap, out connectionSettingsActivityQueue.queryHeader))
				{
					// Only negative IDs are rejected, as the message says.
					if (connectionSettingsActivityQueue.queryHeader < 0)
					{
						Console.WriteLine($"Invalid ID; enter a value greater than or equal to {0}.");
						return;
					}

					var hit = routes.FirstOrDefault(connectionSettingsActivityQueue.FindStore);

					if (hit == null)
					{
						Console.WriteLine($"No route with ID {connectionSettingsActivityQueue.queryHeader}.");
						return;
					}

					// A one-element array lets the single hit share the printing path below.
					routes = new[] {hit};
				}
				else if (!CloneView(queryHeader, ref routes))
					return;


				// Evaluates the lazy filter chain once, so counting and printing do not run the
				// filters again.
				var routeArray = routes.ToArray();
				var numRoutes = routeArray.Length;

				// Reached when valid filters match nothing, for example a resolvable client that
				// owns no routes.
				if (numRoutes == 0)
				{
					Console.WriteLine($"No routes found.");
					return;
				}

				Console.WriteLine($"{numRoutes} route(s) found.");
				Console.WriteLine();

				if (verbose) OpenFile(routeArray);
				else PublishView(routeArray);
			}
			catch (Exception ex)
			{
				Console.WriteLine($"Encountered an error showing routes: {ex.Message}");
			}
		}

		/// <summary>
		/// Applies the client, source and destination filters in that order. The || chain stops at
		/// the first one that returns false, skips the later filters and makes ClearStore return
		/// without printing routes. The activity filter runs last because it cannot fail.
		/// </summary>
		bool CloneView(UserArgumentValues queryHeader, ref IEnumerable<Route> currentKeywords)
		{
			if (!AllocateImage(queryHeader, ref currentKeywords) ||
			    !SelectQueue(queryHeader, ref currentKeywords) ||
			    !DeleteNetwork(queryHeader, ref currentKeywords))
				return false;

			AddAspect(queryHeader, ref currentKeywords);
			return true;
		}

		bool AllocateImage(UserArgumentValues queryHeader, ref IEnumerable<Route> currentKeywords)
		{
			// The local-client switch wins over a client value: when it is present, the client
			// argument is not read.
			if (queryHeader.ArgumentIsPresent(nodeLength))
			{
				Console.WriteLine($"Filtering by local client.");
				currentKeywords = currentKeywords.OfClient(NetManager.Instance.LocalId);
				return true;
			}

			// A missing client argument means no filter, which counts as success.
			if (!queryHeader.GetValueForArgument(AddinActivityQueue.queryHeader, out var clientStr)) return true;

			var addr = NetManager.Instance.Domains.Resolve(clientStr);

			// A fully masked address is treated as a failed resolution.
			if (addr.IsFullyMasked)
			{
				Console.WriteLine($"Failed to resolve a client from \"{clientStr}\".");
				return false;
			}

			Console.WriteLine($"Filtering by client {clientStr}.");
			currentKeywords = currentKeywords.OfClient(addr.HostID);

			return true;
		}

		bool SelectQueue(UserArgumentValues queryHeader, ref IEnumerable<Route> currentKeywords)
		{
			if (!queryHeader.GetValueForArgument(AddinActivityQueue.currentKeywords, out var domainStr)) return true;

			var range = new DomainName(domainStr);

			var addr = NetManager.Instance.Domains.Resolve(range);

			if (addr.IsFullyMasked)
			{
				Console.WriteLine($"Failed to resolve a source from \"{domainStr}\".");
				return false;
			}

			Console.WriteLine($"Filtering by source domain {range}.");
			// The source and destination filters differ only in the argument they read and the
			// domain side passed to WithinDomain.
			currentKeywords = currentKeywords.WithinDomain(addr, Source);

			return true;
		}

		bool DeleteNetwork(UserArgumentValues queryHeader, ref IEnumerable<Route> currentKeywords)
		{
			if (!queryHeader.GetValueForArgument(firstUserData, out var domainStr)) return true;

			var range = new DomainName(domainStr);

			var addr = NetManager.Instance.Domains.Resolve(range);

			if (addr.IsFullyMasked)
			{
				Console.WriteLine($"Failed to resolve a destination domain from \"{domainStr}\".");
				return false;
			}

			Console.WriteLine($"Filtering by destination domain {range}.");
			currentKeywords = currentKeywords.WithinDomain(addr, Destination);

			return true;
		}

		/// <summary>
		/// Collects every activity switch the user gave. With none, the routes stay unfiltered
		/// rather than being filtered down to nothing. With -a and -p, only Active or Suspended
		/// routes pass.
		/// </summary>
		void AddAspect(UserArgumentValues queryHeader, ref IEnumerable<Route> currentKeywords)
		{
			var activityQueueActivityQueue = new EditorSerializerActivityQueue();

			activityQueueActivityQueue.queryHeader = parentQuery.GetPresentEnumEntries(queryHeader);

			if (activityQueueActivityQueue.queryHeader.Length == 0)
				return;

			Console.WriteLine($"Filtering by activity status(es) " +
			                  $"{activityQueueActivityQueue.queryHeader.AsString()}.");

			// The predicate object keeps the status array, so the deferred Where still has it when
			// the chain is evaluated.
			currentKeywords = currentKeywords.Where(activityQueueActivityQueue.FindStore);
		}


		void PublishView(IEnumerable<Route> queryHeader)
		{
			previousOutput.ConnectEmulator(queryHeader);
		}


		/// <summary>
		/// Prints each route's details first and adds stream details only when its status is not
		/// Uninitialised; a blank line separates routes.
		/// </summary>
		void OpenFile(IEnumerable<Route> queryHeader)
		{
			foreach (var instance in queryHeader)
			{
				previousOutput.FreeCondition(instance);

				if (instance.ActivityStatus != Uninitialised)
				{
					Console.WriteLine($"Streams for UID {instance.RuntimeUid}:");

					namesSet.ChangeVector(instance.ToggleReferenceAndFindStore);
				}

				Console.WriteLine();
			}
		}


		/// <summary>
		/// Holds the requested ID so an instance method can serve as the lookup predicate.
		/// </summary>
		sealed class ConnectionSettingsActivityQueue
		{
			internal int queryHeader;

			internal bool FindStore(Route queryHeader) =>
				queryHeader.RuntimeUid == this.queryHeader;
		}


		sealed class EditorSerializerActivityQueue
		{
			internal Activity[] queryHeader;

			internal bool FindStore(Route queryHeader) =>
				this.queryHeader.Contains(queryHeader.ActivityStatus);
		}
	}
}

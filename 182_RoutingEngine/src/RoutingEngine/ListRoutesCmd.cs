/*
 * Implements a console command that prints routes held by the routing context: either one route
 * picked by runtime ID, or the whole set narrowed by client, source domain, destination domain and
 * activity filters. GetArgs declares the arguments, and the Cmd property wraps them with
 * ListRoutes as the handler. ListRoutes builds a lazy query ordered by timestamp and lets each
 * filter method replace it through a ref parameter. It then materialises the query once and hands
 * the array to succinct or verbose printing. When a description cannot be resolved, a filter
 * method prints a message and returns false, which ends the command with no listing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Command that lists routes.
    /// </summary>
    internal sealed class ListRoutesCmd
    {
        /// <summary>
        /// The argument declarations in GetArgs and the lookups in the handler both use these
        /// keywords, so changing one value keeps the two in step.
        /// </summary>
        private const string IdKeyword = "id";
        private const string LocalClientKeyword = "localClient";
        private const string VerboseKeyword = "verbose";
        private const string ClientDescriptionKeyword = "client";
        private const string SourceDescriptionKeyword = "source";
        private const string DestinationDescriptionKeyword = "destination";

        /// <summary>
        /// Maps single-letter switches to activity states. BuildArguments turns each entry into a
        /// switch argument, and GetPresentEnumEntries later reads back which of them the user gave.
        /// </summary>
        private static readonly EnumSwitchArgumentsHelper<Route.Activity> ActivityMap =
            new EnumSwitchArgumentsHelper<Route.Activity>(
                new Dictionary<char, Route.Activity>
                {
                    {'a', Route.Activity.Active},
                    {'u', Route.Activity.Uninitialised},
                    {'p', Route.Activity.Suspended},
                    {'t', Route.Activity.Deactivated}
                });

        private readonly IRoutingContext _context;
        private readonly NetManager _netMgr;
        private readonly ViewSettingsCmd _settingsCmd;
        private readonly EmulatorListCmd _sessionsCmd;

        /// <summary>
        /// Initialises the command instance with the supplied <paramref name="context"/>.
        /// </summary>
        /// <param name="context">
        /// The supporting <see cref="IRoutingContext"/>.
        /// </param>
        public ListRoutesCmd(IRoutingContext context)
        {
            _context = context;
            _netMgr = context.NetManager;
            // Both helper commands share this context. Succinct output and per-route settings come
            // from the settings command, and session lists come from the emulator list command.
            _settingsCmd = new ViewSettingsCmd(_context);
            _sessionsCmd = new EmulatorListCmd(_context);
        }

        /// <summary>
        /// Provides the arguments for the list command
        /// </summary>
        /// <returns>
        /// Enumeration of the arguments.
        /// </returns>
        public static IEnumerable<Argument> GetArgs()
        {
            yield return new OptionalArgument(IdKeyword, "Runtime ID of any particular route to display.");
            yield return new SwitchArgument('v', VerboseKeyword,
                "Show verbose information for results.");
            yield return new SwitchArgument('l', LocalClientKeyword,
                $"Filter by routes for which the local host is the client; trumps \"{ClientDescriptionKeyword}\".");
            yield return new SwitchValueArgument('c', ClientDescriptionKeyword,
                "Filter by routing client (Host ID OR Host name).");
            yield return new SwitchValueArgument('s', SourceDescriptionKeyword,
                "Filter by source domain ('host[.subhost.slot.io.component]').");
            yield return new SwitchValueArgument('d', DestinationDescriptionKeyword,
                "Filter by destination domain ('host[.subhost.slot.io.component]').");

            // One switch per activity entry is added after the fixed arguments, and the formatter
            // supplies each description.
            foreach (var switchArgument in ActivityMap.BuildArguments(r => $"Filter by activity status {r}."))
            {
                yield return switchArgument;
            }
        }

        /// <summary>
        /// Provides the effective command.
        /// </summary>
        public Cmd Cmd => new Cmd("LiSt", "Display details of routes.", ListRoutes, GetArgs().ToArray());

        /// <summary>
        /// Executes the command on the supplied <paramref name="argValues"/>.
        /// </summary>
        /// <param name="argValues">
        /// Argument values presented by the user for the command.
        /// </param>
        private void ListRoutes(UserArgumentValues argValues)
        {
            try
            {
                // Ordering is deferred, and nothing is enumerated until ToArray below. Filter
                // predicates, and any exceptions they throw, therefore run there, still inside the
                // try.
                IEnumerable<Route> routesEnum = _context.Routes.All.OrderBy(r => r.Timestamp);

                int id;

                var verboseOutput = argValues.ArgumentIsPresent(VerboseKeyword);

                // When an ID is given, the filter switches are ignored entirely, because the
                // filtering branch sits in the else. The verbose switch still applies.
                if (argValues.GetInt32ValueForArgument(IdKeyword, out id))
                {
                    // Only negative IDs are rejected, as the message says.
                    if (id < 0)
                    {
                        Console.WriteLine("Invalid ID; enter a value greater than or equal to 0.");
                        return;
                    }

                    // RuntimeUid is cast to int before the comparison, so the match is against its
                    // int value. The first matching route in timestamp order is the one used.
                    var route = routesEnum.FirstOrDefault(r => (int)r.RuntimeUid == id);

                    if (route == null)
                    {
                        Console.WriteLine("No route with ID {0}.",
                            id);

                        return;
                    }

                    // Replacing the query with a one-element array lets the single route go
                    // through the same counting and printing steps as a filtered list.
                    routesEnum = new[] {route};
                }
                else if (!ProcessFilters(argValues, ref routesEnum))
                {
                    // A filter failed and has already printed the reason, so nothing is listed.
                    return;
                }

                var routesRealised = routesEnum.ToArray();

                var numResults = routesRealised.Length;

                if (numResults == 0)
                {
                    Console.WriteLine("No routes found.");
                    return;
                }

                Console.WriteLine("{0} route(s) found.", numResults);
                Console.WriteLine();

                if (verboseOutput)
                {
                    ListRoutesVerbosely(routesRealised);
                }
                else
                {
                    ListRoutesSuccinctly(routesRealised);
                }
            }
            catch (Exception e)
            {
                // Any exception from querying, filtering or printing is reported by its message
                // only and is not rethrown.
                Console.WriteLine("Encountered an error showing routes: {0}",
                    e.Message);
            }
        }


        /// <summary>
        /// Applies the filters in a fixed order: client, source, destination, then activity. Each
        /// one narrows the result of the previous one, so they combine as a logical AND. The first
        /// resolution failure stops the remaining filters from running.
        /// </summary>
        private bool ProcessFilters(UserArgumentValues argValues, ref IEnumerable<Route> routesEnum)
        {
            if (!FilterByDevice(argValues, ref routesEnum))
            {
                return false;
            }

            if (!FilterBySourceDomain(argValues, ref routesEnum))
            {
                return false;
            }

            if (!FilterByDestinationDomain(argValues, ref routesEnum))
            {
                return false;
            }

            ManageActivityFilters(argValues, ref routesEnum);

            return true;
        }


        private bool FilterByDevice(UserArgumentValues argValues, ref IEnumerable<Route> routesEnum)
        {
            // The local-client switch takes precedence, and when it is present the client value is
            // not read at all.
            if (argValues.ArgumentIsPresent(LocalClientKeyword))
            {
                Console.WriteLine("Filtering by local client.");

                routesEnum = routesEnum.OfClient(_context.NetManager.LocalId);
            }
            else
            {
                string description;

                if (argValues.GetValueForArgument(ClientDescriptionKeyword, out description))
                {
                    var client = _netMgr.Domains.Resolve(description);

                    // A fully masked result is treated as a failed resolution.
                    if (client.IsFullyMasked)
                    {
                        Console.WriteLine("Failed to resolve a client from \"{0}\".", description);
                        return false;
                    }

                    Console.WriteLine("Filtering by client {0}.", description);

                    // Only the resolved host ID is used for matching, so a host name and its ID
                    // filter the same way.
                    routesEnum = routesEnum.OfClient(client.HostID);
                }
            }

            return true;
        }


        private bool FilterBySourceDomain(UserArgumentValues argValues, ref IEnumerable<Route> routesEnum)
        {
            string description;

            if (argValues.GetValueForArgument(SourceDescriptionKeyword, out description))
            {
                var domainName = new DomainName(description);

                // The description is resolved with the Unknown IO style, and the Source style is
                // applied only when filtering. The destination filter uses the same resolution
                // call.
                var domainAddress = _netMgr.Domains.Resolve(domainName, NetworkTypes.RoutingAssignerArgs.IoStyle.Unknown);

                if (domainAddress.IsFullyMasked)
                {
                    Console.WriteLine("Failed to resolve a source from \"{0}\".", description);
                    return false;
                }


                Console.WriteLine("Filtering by source domain {0}.", domainName);

                routesEnum = routesEnum.WithinDomain(domainAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
            }

            return true;
        }


        private bool FilterByDestinationDomain(UserArgumentValues argValues, ref IEnumerable<Route> routesEnum)
        {
            string description;

            if (argValues.GetValueForArgument(DestinationDescriptionKeyword, out description))
            {
                var domainName = new DomainName(description);

                // Resolved exactly as in the source filter; only the style passed to WithinDomain
                // differs.
                var domainAddress = _netMgr.Domains.Resolve(domainName, NetworkTypes.RoutingAssignerArgs.IoStyle.Unknown);

                if (domainAddress.IsFullyMasked)
                {
                    Console.WriteLine("Failed to resolve a destination domain from \"{0}\".", description);
                    return false;
                }


                Console.WriteLine("Filtering by destination domain {0}.", domainName);

                routesEnum = routesEnum.WithinDomain(domainAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);
            }

            return true;
        }


        private void ManageActivityFilters(UserArgumentValues argValues, ref IEnumerable<Route> routesEnum)
        {
            // An empty array means no activity switch was given, and every status passes.
            Route.Activity[] activities = ActivityMap.GetPresentEnumEntries(argValues);

            if (activities.Length == 0)
            {
                return;
            }

            Console.WriteLine("Filtering by activity status(es) {0}.",
                activities.AsString(false, false, " "));

            // Several activity switches combine as OR, so a route passes if its status matches any
            // of them. The lambda captures the array and is evaluated when the query is
            // materialised.
            routesEnum = routesEnum.Where(r => activities.Contains(r.ActivityStatus));
        }


        private void ListRoutesSuccinctly(IEnumerable<Route> routes)
        {
            // All routes are handed to the settings command in a single call.
            _settingsCmd.ListSettings(routes);
        }


        private void ListRoutesVerbosely(IEnumerable<Route> routes)
        {
            foreach (var route in routes)
            {
                ShowRoute(route);
            }
        }

        private void ShowRoute(Route route)
        {
            // Verbose output shows the settings view for each route and then adds its sessions.
            _settingsCmd.ShowSettings(route);

            // Streams are listed only when the status is not the enum's zero value. Routes with
            // that status show their settings and a blank line only.
            if (route.ActivityStatus != default(Route.Activity))
            {
                Console.WriteLine("Streams for UID {0}:",
                    route.RuntimeUid);

                _sessionsCmd.ListSessions(route.CloseConditionAndSessions);
            }

            Console.WriteLine();
        }
    }
}

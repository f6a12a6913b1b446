/*
 * Provides the console command "UNMAKE", which removes routes from the routing server. Execute
 * starts from every known route and, unless -a is given, narrows them by client, then source, then
 * destination. Each filter returns null after printing its own error, which ends the command. The
 * user must then confirm interactively, and may preview the routes first. Each selected route is
 * unmade once, and the command prints the failures and a count of successes.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.CmdInterp;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Diagnostics;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using static System.Console;

    internal sealed class DiskResolverConditionInfo
    {
        private readonly PRIRORA.RoutingEngine.IRoutingContext context;

        public DiskResolverConditionInfo(PRIRORA.RoutingEngine.IRoutingContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Expression-bodied, so each read of this property builds a new Cmd object bound to
        /// Execute.
        /// </summary>
        public PRIRORA.CmdInterp.Cmd DisconnectNetwork => new Cmd("UNMAKE", "Unmake routes.", Execute,
            new SwitchValueArgument('s', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),
            new SwitchValueArgument('d', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),
            new SwitchValueArgument('c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
            new SwitchArgument('a', "all", "Unmake all routes; ignores all other flags"));

        /// <summary>
        /// Exceptions are caught and printed as a message, so a failure never escapes the command
        /// interpreter. They include failures from resolving names, unmaking routes or building the
        /// results dictionary.
        /// </summary>
        private void Execute(PRIRORA.CmdInterp.UserArgumentValues arguments)
        {
            try
            {
                IEnumerable<PRIRORA.RoutingEngine.Route> routes = context.Routes.All;
                // With -a the filters are skipped entirely, so any other switches given alongside
                // it have no effect.
                if (!arguments.ArgumentIsPresent("all"))
                {
                    routes = FilterRoutes(routes, arguments);
                    // Null means a filter already printed why it stopped, so the command ends
                    // silently here instead of reporting "No routes found".
                    if (routes == null)
                    {
                        return;
                    }
                }
                // Materialising once means the count, the preview and the unmake pass all see the
                // same set of routes.
                PRIRORA.RoutingEngine.Route[] selected = routes.ToArray();
                if (selected.Length == 0)
                {
                    WriteLine(" No routes found.");
                    return;
                }
                if (!ConfirmUnmake(selected))
                {
                    return;
                }
                UnmakeRoutes(selected);
            }
            catch (Exception ex)
            {
                WriteLine(" Encountered an error unmaking route(s): {0}.", ex.Message);
            }
        }

        private IEnumerable<PRIRORA.RoutingEngine.Route> FilterRoutes(IEnumerable<PRIRORA.RoutingEngine.Route> routes, PRIRORA.CmdInterp.UserArgumentValues arguments)
        {
            // With no switches at all the command refuses. Without this check the client filter
            // would still default to the local host and could unmake all local routes without -a.
            if (arguments.SuppliedCount == 0)
            {
                WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
                return null;
            }
            // The client filter always applies, so supplying only -s or -d still limits the result
            // to one client's routes. For example, "-s hostA" selects the local host's routes
            // within the domain hostA.
            routes = FilterByClient(routes, arguments);
            if (routes == null)
            {
                return null;
            }
            routes = FilterBySource(routes, arguments);
            if (routes == null)
            {
                return null;
            }
            routes = FilterByDestination(routes, arguments);
            if (routes == null)
            {
                return null;
            }
            return routes;
        }

        private IEnumerable<PRIRORA.RoutingEngine.Route> FilterByClient(IEnumerable<PRIRORA.RoutingEngine.Route> routes, PRIRORA.CmdInterp.UserArgumentValues arguments)
        {
            PRIRORA.SolraLor.NetManager netManager = context.NetManager;
            string clientName;
            if (arguments.GetValueForArgument("client", out clientName))
            {
                // An unset HostID is the failure signal here. A client name that resolves to
                // something without a host ID is also rejected.
                PRIRORA.SolraLor.HostID clientId = netManager.Domains.Resolve(new DomainName(clientName), IoStyle.Any).HostID;
                if (!clientId.IsSet)
                {
                    WriteLine(" Failed to resolve client '{0}'.", clientName);
                    return null;
                }
                return routes.OfClient(clientId);
            }
            // Without -c the local host is the client, as the command's help text states.
            return routes.OfClient(netManager.LocalID);
        }

        private IEnumerable<PRIRORA.RoutingEngine.Route> FilterBySource(IEnumerable<PRIRORA.RoutingEngine.Route> routes, PRIRORA.CmdInterp.UserArgumentValues arguments)
        {
            PRIRORA.SolraLor.NetManager netManager = context.NetManager;
            string sourceName;
            if (!arguments.GetValueForArgument("source", out sourceName))
            {
                return routes;
            }
            PRIRORA.SolraLor.Address source = netManager.Domains.Resolve(new DomainName(sourceName), IoStyle.Any);
            // A fully masked address is what Resolve's result is checked against for an unresolved
            // name. It would otherwise match every domain, so it is treated as a failure.
            if (source.IsFullyMasked)
            {
                WriteLine(" Failed to resolve source domain '{0}'", sourceName);
                return null;
            }
            return routes.WithinDomain(source, IoStyle.Source);
        }

        private IEnumerable<PRIRORA.RoutingEngine.Route> FilterByDestination(IEnumerable<PRIRORA.RoutingEngine.Route> routes, PRIRORA.CmdInterp.UserArgumentValues arguments)
        {
            PRIRORA.SolraLor.NetManager netManager = context.NetManager;
            string destinationName;
            if (!arguments.GetValueForArgument("destination", out destinationName))
            {
                return routes;
            }
            PRIRORA.SolraLor.Address destination = netManager.Domains.Resolve(new DomainName(destinationName), IoStyle.Any);
            if (destination.IsFullyMasked)
            {
                WriteLine(" Failed to resolve destination domain '{0}'", destinationName);
                return null;
            }
            return routes.WithinDomain(destination, IoStyle.Destination);
        }

        /// <summary>
        /// Loops until the user answers "y" or "n", or input ends. Matching is exact and
        /// case-sensitive, so "Y" or "yes" gets "Invalid input..." and the question is asked again.
        /// </summary>
        private bool ConfirmUnmake(PRIRORA.RoutingEngine.Route[] routes)
        {
            while (true)
            {
                WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length);
                // ReadLine returns null at end of input. Null is taken as a refusal, so a closed
                // input stream ends the command without unmaking anything.
                string input = ReadLine();
                if (input == null)
                {
                    WriteLine(" Aborting 'unmake'.");
                    return false;
                }
                switch (input)
                {
                    case "y":
                        return true;
                    case "n":
                        WriteLine(" Aborting 'unmake'.");
                        return false;
                    // "p" prints the diagnostic lines for every selected route and then asks
                    // again, so the user can preview as often as needed before deciding.
                    case "p":
                        foreach (string line in routes.BuildDiagnosticStrings(context.NetManager))
                        {
                            WriteLine(line);
                        }
                        WriteLine();
                        continue;
                }
                WriteLine(" Invalid input...");
                WriteLine();
            }
        }

        private void UnmakeRoutes(IEnumerable<PRIRORA.RoutingEngine.Route> routes)
        {
            PRIRORA.RoutingEngine.RoutingServer routingServer = context.RoutingServer;
            // Select is lazy, so the routes are unmade while ToDictionary enumerates them. If two
            // routes compare equal as keys, ToDictionary throws after both were unmade, and
            // Execute's catch reports it.
            Dictionary<PRIRORA.RoutingEngine.Route, PRIRORA.RoutingEngine.Result> results = routes
                .Select(route =>
                {
                    PRIRORA.RoutingEngine.Result result = routingServer.UnmakeRoute(route);
                    PRIRORA.RoutingEngine.Router.Trace.TraceEvent(TraceEventType.Information, 0, "Unmake route {0}: {1}", route, result);
                    return new DeploymentStreamConditionInfo<PRIRORA.RoutingEngine.Route, PRIRORA.RoutingEngine.Result>(route, result);
                })
                .ToDictionary(pair => pair.Route, pair => pair.Result);
            // Failures are printed before the summary. For example, with 5 routes of which 2 fail,
            // two "Failed to unmake" lines appear, then "Unmade 3 route(s)."
            ReportFailures(results);
            WriteLine(" Unmade {0} route(s).", results.Count(pair => pair.Value == PRIRORA.RoutingEngine.Result.Ok));
        }

        private static void ReportFailures(Dictionary<PRIRORA.RoutingEngine.Route, PRIRORA.RoutingEngine.Result> results)
        {
            foreach (KeyValuePair<PRIRORA.RoutingEngine.Route, PRIRORA.RoutingEngine.Result> failure in results.Where(pair => pair.Value != PRIRORA.RoutingEngine.Result.Ok))
            {
                WriteLine(" Failed to unmake {0}: {1}.", failure.Key, failure.Value);
            }
        }
    }
}

/*
 * Defines the UNMAKE console command, which deletes routes. Unmake starts from every route in the
 * context and narrows the set by client, source and destination unless -a is given. It then asks
 * the user to confirm, with an optional preview, and asks the server to remove each selected
 * route. Finally it prints each failure and a count of successes. A filter that cannot resolve its
 * argument prints a message and returns null, which ends the command. Any exception is caught and
 * printed rather than passed up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Holds the context that supplies the route list, the net manager used for name resolution,
    /// and the server that removes routes.
    /// </summary>
    internal sealed class DockingPaneEditorServerLayout
    {
        private readonly TemplateListServerLayout context;

        public DockingPaneEditorServerLayout(TemplateListServerLayout context)
        {
            this.context = context;
        }

        /// <summary>
        /// Each access builds a new command description with the switches s/source, d/destination,
        /// c/client and a/all, and binds it to Unmake.
        /// </summary>
        public PRIRORA.CmdInterp.TreeNodeSerializer DisconnectAspect
        {
            get
            {
                return new PRIRORA.CmdInterp.TreeNodeSerializer("UNMAKE", "Unmake routes.", Unmake,
                                                        new PRIRORA.CmdInterp.BuilderStack[]
                                                            {
                                                                new PRIRORA.CmdInterp.PartitionScope('s', "source",
                                                                                             "Domain of sources or specific source " +
                                                                                             "('host[.subhost.slot.name.component]')",
                                                                                             new object[] {}),
                                                                new PRIRORA.CmdInterp.PartitionScope('d', "destination",
                                                                                             "Domain of destinations or specific destination " +
                                                                                             "('host[.subhost.slot.name.component]')",
                                                                                             new object[] {}),
                                                                new PRIRORA.CmdInterp.PartitionScope('c', "client",
                                                                                             "Client of the route(s) " +
                                                                                             "(LOCALHOST if not specified) " +
                                                                                             "(Host ID OR Host name)",
                                                                                             new object[] {}),
                                                                new PRIRORA.CmdInterp.ProjectTable('a', "all",
                                                                                           "Unmake all routes; ignores " +
                                                                                           "all other flags", new object[] {})
                                                            });
            }
        }

        private void Unmake(PRIRORA.CmdInterp.DriveInfo args)
        {
            try
            {
                IEnumerable<Route> routes = this.context.ExitActivator.SearchStub;

                // With -a the filters are skipped entirely, so any other switches are ignored, as
                // the help text says.
                if (!args.QuoteReference("all"))
                {
                    routes = Filter(routes, args);
                    // A null result means a filter has already printed its reason, so the command
                    // stops without also printing "No routes found".
                    if (routes == null) return;
                }

                // The sequence is materialized once, so the count, the preview and the removal all
                // work on the same routes instead of re-running the lazy filters.
                Route[] selected = routes.ToArray();

                if (selected.Length == 0)
                {
                    Console.WriteLine(" No routes found.");
                    return;
                }

                if (!Confirm(selected)) return;

                UnmakeRoutes(selected);
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Encountered an error unmaking route(s): {0}.", ex.Message);
            }
        }

        private IEnumerable<Route> Filter(IEnumerable<Route> routes, PRIRORA.CmdInterp.DriveInfo args)
        {
            // A value of 0 stops the command with a hint before any filter runs.
            if (args.DisconnectAspect == 0)
            {
                Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
                return null;
            }

            // The client filter always runs, even without -c, in which case only routes of the
            // local host survive. The source and destination filters apply only when their switch
            // is present, and each narrows the previous result.
            routes = FilterByClient(routes, args);
            if (routes == null) return null;

            routes = FilterBySource(routes, args);
            if (routes == null) return null;

            routes = FilterByDestination(routes, args);
            if (routes == null) return null;

            return routes;
        }

        private IEnumerable<Route> FilterByClient(IEnumerable<Route> routes, PRIRORA.CmdInterp.DriveInfo args)
        {
            NetManager netManager = this.context.UncheckMethod;

            string clientArg;
            HostID clientId;
            // When -c is given, its value is resolved as a domain name and the HostID of the
            // result is used. An unset HostID counts as failure; without -c, the local host ID is
            // used.
            if (args.UncheckMethod("client", out clientArg))
            {
                clientId = netManager.Domains.Resolve(new DomainName(clientArg), IoStyle.Any).HostID;
                if (!clientId.IsSet)
                {
                    Console.WriteLine(" Failed to resolve client '{0}'.", clientArg);
                    return null;
                }
            }
            else clientId = netManager.LocalID;

            // Keeps only routes whose ClientID equals the chosen host ID exactly.
            return routes.UncheckMethod(clientId);
        }

        private IEnumerable<Route> FilterBySource(IEnumerable<Route> routes, PRIRORA.CmdInterp.DriveInfo args)
        {
            NetManager netManager = this.context.UncheckMethod;
            string sourceArg;

            if (!args.UncheckMethod("source", out sourceArg)) return routes;

            Address address = netManager.Domains.Resolve(new DomainName(sourceArg), IoStyle.Any);

            // A fully masked address is treated as a failure to resolve the name.
            if (address.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve source domain '{0}'", sourceArg);
                return null;
            }

            // Keeps routes whose source address equals the resolved address or nests under it, so
            // a domain selects every source route beneath it.
            return routes.QuoteReference(address, IoStyle.Source);
        }

        private IEnumerable<Route> FilterByDestination(IEnumerable<Route> routes, PRIRORA.CmdInterp.DriveInfo args)
        {
            NetManager netManager = this.context.UncheckMethod;
            string destinationArg;

            if (!args.UncheckMethod("destination", out destinationArg)) return routes;

            Address address = netManager.Domains.Resolve(new DomainName(destinationArg), IoStyle.Any);

            if (address.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve destination domain '{0}'", destinationArg);
                return null;
            }

            // Same as the source filter, but it matches on each route's destination address.
            return routes.QuoteReference(address, IoStyle.Destination);
        }

        private bool Confirm(Route[] routes)
        {
            // Loops until the answer is exactly "y" or "n"; "p" and other input prompt again. End
            // of input (null) counts as "n".
            for (;;)
            {
                Console.WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...",
                                  routes.Length);

                // Input is compared without trimming or case folding, so "Y" or " y" is reported
                // as invalid and the prompt repeats.
                switch (Console.ReadLine())
                {
                    case "y":
                        return true;
                    case null:
                    case "n":
                        Console.WriteLine(" Aborting 'unmake'.");
                        return false;
                    case "p":
                        // The preview prints the lines produced for the selected routes using the
                        // net manager, then a blank line. The break only leaves the switch, so the
                        // prompt is shown again.
                        foreach (string line in FileInvokerServerLayout.LoadPage(routes, this.context.UncheckMethod))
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

        private void UnmakeRoutes(IEnumerable<Route> routes)
        {
            ServerFactoryServerLayout server = this.context.QuoteReference;

            // Each route is removed through AttachNode and its result is traced. Routes are keyed
            // by route, so a duplicate route in the input makes ToDictionary throw, and the outer
            // catch in Unmake prints that exception.
            Dictionary<Route, Result> results =
                routes.Select(route => {
                    Result result = server.AttachNode(route);

                    ((System.Diagnostics.TraceSource)Router.nextPropStore).TraceEvent(TraceEventType.Information, 0, "Unmake route {0}: {1}",
                        route, result);

                    return new IconProviderServerLayout<Route,Result>(route,result);
                }).ToDictionary(pair => pair.Route,
                                    pair => pair.Result);

            // Failures are printed before the summary; for example, 5 selected routes with 2
            // failures give two failure lines and then "Unmade 3 route(s).".
            ReportFailures(results);

            Console.WriteLine(" Unmade {0} route(s).", results.Count(pair => pair.Value == Result.Ok));
        }

        private static void ReportFailures(Dictionary<Route, Result> results)
        {
            foreach (var pair in results
                .Where(entry => entry.Value != Result.Ok))
                Console.WriteLine(" Failed to unmake {0}: {1}.", pair.Key, pair.Value);
        }
    }
}

/*
 * Supplies the console UNMAKE command, which picks routes from the route table, asks the user to
 * confirm and then unmakes them on a background task. Unless -a is given, Filter narrows the
 * routes by client, source domain, destination domain and IDs, in that order. A filter that cannot
 * resolve its argument prints a message and returns null, which ends the command. Confirm loops on
 * console input until it gets an answer. UnmakeFromTerminal runs the unmaking off the console
 * thread and prints any exception, while UnmakeRoutes reports each failure and the success count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Provides console-oriented routing commands.
    /// </summary>
    sealed class StoreContextDatabaseEditor
    {
        private readonly IRoutingContext context;

        public StoreContextDatabaseEditor(IRoutingContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// A new Cmd is built on each read. It declares the argument names that Unmake and the
        /// filters later query by string: ID, source, destination, client and all.
        /// </summary>
        public Cmd ExtractControl
        {
            get
            {
                return
                    new Cmd(
                        "UNMAKE",
                        "Unmake routes.",
                        Unmake,
                        new Argument[]
                            {
                                new OptionalArgument(
                                    name: "ID",
                                    description:
                                        "The IDs of the routes to unmake (separated by commas)"
                                    ),
                                new SwitchValueArgument(
                                    ch: 's', name: "source",
                                    description:
                                        "Domain of sources or specific source ('host[.subhost.slot.name.component]')"
                                    ),
                                new SwitchValueArgument(
                                    ch: 'd',
                                    name: "destination",
                                    description:
                                        "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"
                                    ),
                                new SwitchValueArgument(
                                    ch: 'c',
                                    name: "client",
                                    description:
                                        "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"
                                    ),
                                new SwitchArgument(
                                    ch: 'a',
                                    name: "all",
                                    description: "Unmake all routes; ignores all other flags"
                                    )
                            }
                        );
            }
        }

        private void Unmake(UserArgumentValues values)
        {
            try
            {
                // With -a the whole route table is used, and every other argument is ignored,
                // client included.
                IEnumerable<Route> routes = context.Routes.All;

                if (!values.ArgumentIsPresent("all"))
                {
                    routes = Filter(routes, values);

                    // Null means a filter has already printed why it failed, so the command ends
                    // without another message.
                    if (routes == null)
                    {
                        return;
                    }
                }

                Route[] selected = routes.ToArray();

                if (selected.Length == 0)
                {
                    Console.WriteLine(" No routes found.");

                    return;
                }

                if (!Confirm(selected))
                {
                    return;
                }

                // The unmaking runs on a thread-pool thread so the console returns at once. The
                // catch below never sees its exceptions; UnmakeFromTerminal handles those.
                Task.Run((() => UnmakeFromTerminal(selected)));
            }

            catch (Exception ex)
            {
                // This covers filtering, confirmation and starting the task, and it prints only
                // the exception message.
                Console.WriteLine(" Encountered an error unmaking route(s): {0}.", ex.Message);
            }
        }

        private IEnumerable<Route> Filter(IEnumerable<Route> routes, UserArgumentValues values)
        {
            // At least one argument must be supplied. Without this check, the command would fall
            // through to the client filter and select every local route.
            if (values.SuppliedCount == 0)
            {
                Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");

                return null;
            }

            // The client filter always applies, and without -c it limits routes to the local host.
            // For example, '-s X' alone only touches the local host's routes whose source lies
            // within X.
            routes = FilterByClient(routes, values);

            if (routes == null)
            {
                return null;
            }

            routes = FilterBySource(routes, values);

            if (routes == null)
            {
                return null;
            }

            routes = FilterByDestination(routes, values);

            if (routes == null)
            {
                return null;
            }

            routes = FilterByIds(routes, values);

            if (routes == null)
            {
                return null;
            }

            return routes;
        }

        private static IEnumerable<Route> FilterByIds(IEnumerable<Route> routes, UserArgumentValues values)
        {
            string idStrings;

            if (!values.GetValueForArgument("ID", out idStrings))
            {
                return routes;
            }

            List<Route> selected = new List<Route>();

            Route[] candidates = routes.ToArray();

            // Splits on spaces and commas and skips any token that is not a valid uint, including
            // the empty tokens that ', ' leaves. Example: '3, 7,x' splits into '3', '', '7' and
            // 'x', so only 3 and 7 are looked up. Unknown IDs are dropped without a message, and a
            // repeated ID adds the same route twice.
            foreach (string s in idStrings.Split(' ', ','))
            {
                uint uid;

                if (!uint.TryParse(s, out uid))
                {
                    continue;
                }

                // Looks only among the routes left by the earlier filters, so an ID whose route
                // belongs to another client is not found.
                Route route = candidates.FirstOrDefault(a => a.RuntimeUid == uid);

                if (route != null)
                {
                    selected.Add(route);
                }
            }

            return selected;
        }

        private IEnumerable<Route> FilterByClient(IEnumerable<Route> routes, UserArgumentValues values)
        {
            NetManager netManager = context.NetManager;

            HostID client;

            string clientStr;

            if (values.GetValueForArgument("client", out clientStr))
            {
                // Accepts a host name or a host ID. An unset HostID in the resolved address is
                // treated as a failed lookup.
                client = netManager.Domains.Resolve(new DomainName(clientStr)).HostID;

                if (!client.IsSet)
                {
                    Console.WriteLine(" Failed to resolve client '{0}'.", clientStr);

                    return null;
                }
            }

            else
            {
                client = netManager.LocalId;
            }

            return routes.OfClient(client);
        }

        private IEnumerable<Route> FilterBySource(IEnumerable<Route> routes, UserArgumentValues values)
        {
            NetManager netManager = context.NetManager;

            string sourceStr;

            if (!values.GetValueForArgument("source", out sourceStr))
            {
                return routes;
            }

            Address sourceAdr = netManager.Domains.Resolve(new DomainName(sourceStr));

            // A fully masked address is treated as a failed resolution and stops the command.
            if (sourceAdr.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve source domain '{0}'", sourceStr);

                return null;
            }

            // Sources are matched with IoStyle.Input, while FilterByDestination uses
            // IoStyle.Output.
            return routes.WithinDomain(sourceAdr, IoStyle.Input);
        }

        private IEnumerable<Route> FilterByDestination(IEnumerable<Route> routes, UserArgumentValues values)
        {
            NetManager netManager = context.NetManager;

            string destinationStr;

            if (!values.GetValueForArgument("destination", out destinationStr))
            {
                return routes;
            }

            Address destinationAdr = netManager.Domains.Resolve(new DomainName(destinationStr));

            if (destinationAdr.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve destination domain '{0}'", destinationStr);

                return null;
            }

            return routes.WithinDomain(destinationAdr, IoStyle.Output);
        }

        private bool Confirm(Route[] routes)
        {
            for (;;)
            {
                Console.WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...",
                                  routes.Length);

                // ReadLine returns null at end of input. Null is treated like "n", so the
                // command is aborted.
                string str = Console.ReadLine();

                // Matching is exact and case-sensitive, so 'Y' or ' y' count as invalid input and
                // the prompt repeats.
                switch (str)
                {
                    case "y":
                        return true;

                    case null:
                    case "n":
                        Console.WriteLine(" Aborting 'unmake'.");

                        return false;

                    case "p":
                        // Preview prints the diagnostic lines for every selected route and then
                        // asks again.
                        foreach (string ms in routes.BuildDiagnosticStrings(context.NetManager))
                        {
                            Console.WriteLine(ms);
                        }

                        Console.WriteLine();

                        continue;

                    default:
                        Console.WriteLine(" Invalid input...");
                        Console.WriteLine();

                        continue;
                }
            }
        }

        private void UnmakeRoutes(IEnumerable<Route> routes)
        {
            RoutingServer routingServer = context.RoutingServer;

            // Every route is unmade before anything is reported. Repeated routes, which repeated
            // IDs can cause, are unmade only once.
            Dictionary<Route, Result> results =
                routes.Distinct().Select(a =>
                              {
                                  Result r = routingServer.UnmakeRoute(a);

                                  return new { Route = a, Result = r };
                              }).ToDictionary(a => a.Route, a => a.Result);

            ReportFailures(results);

            // Only Result.Ok entries are counted, so this number can be lower than the number of
            // routes selected.
            Console.WriteLine(" Unmade {0} route(s).", results.Count(a => a.Value == Result.Ok));
        }

        private static void ReportFailures(Dictionary<Route, Result> results)
        {
            foreach (KeyValuePair<Route, Result> r in
                     results.Where(a => a.Value != Result.Ok))
            {
                Console.WriteLine(" Failed to unmake {0}: {1}.", r.Key, r.Value);
            }
        }

        private void UnmakeFromTerminal(Route[] routes)
        {
            try
            {
                // The debug name is set on the pool thread running the task, and the finally block
                // clears it again even when unmaking throws.
                ThreadManager.AddAndSetDebugName("Unmake Routes from Terminal");

                UnmakeRoutes(routes);
            }

            catch (Exception e)
            {
                // Nothing awaits the task, so any exception from unmaking is printed in full here.
                Console.WriteLine(" Unmake Routes from Terminal: {0}", e);
            }

            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}

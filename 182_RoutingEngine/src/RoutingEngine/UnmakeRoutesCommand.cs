/*
 * Builds the terminal UNMAKE command. When it runs, it narrows the route table by client, source,
 * destination and route ID, or takes every route when -a is given. After a console confirmation,
 * the selected routes are unmade on a background task that prints each failure and a count of
 * successes. Each filter prints its own error and returns null, and that null stops the command.
 * The command object holds only the routing context, from which it reads the route table, the
 * network manager and the routing server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RoutingEngine
{
    internal sealed class UnmakeRoutesCommand
    {
        public UnmakeRoutesCommand( PRIRORA.RoutingEngine.IRoutingContext context )
        {
            this.context = context;
        }

        /// <summary>
        /// A new Cmd is built on each read, with Execute bound as the callback that receives the
        /// parsed arguments.
        /// </summary>
        public Cmd Command
        {
            get
            {
                return new Cmd( 
                    "UNMAKE",
                    "Unmake routes.",
                    Execute,
                    new OptionalArgument( "ID", "The IDs of the routes to unmake (separated by commas)" ),
                    new SwitchValueArgument( 's', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')" ),
                    new SwitchValueArgument( 'd', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')" ),
                    new SwitchValueArgument( 'c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)" ),
                    new SwitchArgument( 'a', "all", "Unmake all routes; ignores all other flags" )
                    );
            }
        }

        private void Execute( UserArgumentValues args )
        {
            try
            {
                IEnumerable<Route> routes = this.context.Routes.All;

                // With -a the filters are skipped, so values given for the other switches and for
                // ID have no effect.
                if (!args.ArgumentIsPresent( "all" ))
                {
                    routes = FilterRoutes( routes, args );
                    // A null from FilterRoutes means an error was already printed.
                    if (routes == null) return;
                }

                // Materializing here fixes the selection before the confirmation prompt and before
                // it is handed to the background task.
                Route[] selected = routes.ToArray();
                if (selected.Length == 0)
                {
                    Console.WriteLine( " No routes found." );
                    return;
                }

                if (!ConfirmUnmake( selected )) return;

                // The unmaking runs on a pool thread and is not awaited, so Execute returns as
                // soon as the task is queued and its output may appear after the terminal prompt
                // returns.
                System.Threading.Tasks.Task.Run( () =>
                    {
                        try
                        {
                            PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName( "Unmake Routes from Terminal" );

                            UnmakeRoutes( selected );
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine( " Unmake Routes from Terminal: {0}", e );
                        }
                        finally
                        {
                            PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
                        }
                    } );
            }
            catch (Exception e)
            {
                Console.WriteLine( " Encountered an error unmaking route(s): {0}.", e.Message );
            }
        }
        private IEnumerable<Route> FilterRoutes( IEnumerable<Route> routes, UserArgumentValues args )
        {
            // This check makes an UNMAKE with no arguments refuse, instead of selecting every
            // route of the local host through the default client filter below.
            if (args.SuppliedCount == 0)
            {
                Console.WriteLine( " Supply some switched argument values (e.g. source, client) or specify -a for all." );
                return null;
            }

            // The filters run in this fixed order, each narrowing the previous result. The client
            // filter always applies, so routes of other clients are selected only when -c names
            // that client.
            routes = FilterByClient( routes, args );
            if (routes == null) return null;

            routes = FilterBySource( routes, args );
            if (routes == null) return null;

            routes = FilterByDestination( routes, args );
            if (routes == null) return null;

            routes = FilterById( routes, args );
            if (routes == null) return null;

            return routes;
        }
        private static IEnumerable<Route> FilterById( IEnumerable<Route> routes, UserArgumentValues args )
        {
            string idList;
            if (!args.GetValueForArgument( "ID", out idList ))
                return routes;

            var result = new List<Route>();
            var candidates = routes.ToArray();
            // Splitting on spaces and commas turns '3, 7,x' into '3', '', '7' and 'x'. The empty
            // entry and 'x' fail to parse and are skipped, so routes 3 and 7 are kept if they
            // survived the earlier filters.
            var ids = idList.Split( ' ', ',' );
            foreach (var idText in ids)
            {
                uint id;
                if (!uint.TryParse( idText, out id )) continue;
                // IDs that match no candidate are ignored silently. The result follows the order
                // of the ID list, and an ID listed twice adds the same route twice.
                var route = candidates.FirstOrDefault( candidate => candidate.RuntimeUid == id );
                if (route != null) result.Add( route );
            }
            return result;
        }
        private IEnumerable<Route> FilterByClient( IEnumerable<Route> routes, UserArgumentValues args )
        {
            var netManager = this.context.NetManager;

            HostID client;
            string clientName;
            if (args.GetValueForArgument( "client", out clientName ))
            {
                // A name that resolves to a domain with an unset HostID is reported, and the
                // command stops.
                client = netManager.Domains.Resolve( new DomainName( clientName ) ).HostID;
                if (!client.IsSet)
                {
                    Console.WriteLine( " Failed to resolve client '{0}'.", clientName );
                    return null;
                }
            }
            else
            {
                client = netManager.LocalId;
            }
            return routes.OfClient( client );
        }
        private IEnumerable<Route> FilterBySource( IEnumerable<Route> routes, UserArgumentValues args )
        {
            var netManager = this.context.NetManager;
            string sourceName;

            if (!args.GetValueForArgument( "source", out sourceName ))
                return routes;

            var source = netManager.Domains.Resolve( new DomainName( sourceName ) );
            // A fully masked result is treated as a failed resolution.
            if (source.IsFullyMasked)
            {
                Console.WriteLine( " Failed to resolve source domain '{0}'", sourceName );
                return null;
            }
            // The same domain filter is used for both ends of a route, told apart only by the
            // IoStyle argument.
            return routes.WithinDomain( source, NetworkTypes.RoutingAssignerArgs.IoStyle.Source );
        }
        private IEnumerable<Route> FilterByDestination( IEnumerable<Route> routes, UserArgumentValues args )
        {
            var netManager = this.context.NetManager;
            string destinationName;
            if (!args.GetValueForArgument( "destination", out destinationName ))
                return routes;

            var destination = netManager.Domains.Resolve( new DomainName( destinationName ) );
            if (destination.IsFullyMasked)
            {
                Console.WriteLine( " Failed to resolve destination domain '{0}'", destinationName );
                return null;
            }
            return routes.WithinDomain( destination, NetworkTypes.RoutingAssignerArgs.IoStyle.Destination );
        }
        private bool ConfirmUnmake( Route[] routes )
        {
            while (true)
            {
                Console.WriteLine( " Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length );

                // ReadLine returns null at end of input, which is taken as "n".
                string input = Console.ReadLine();
                // Input is matched exactly and case-sensitively, so 'Y' or ' y' falls to the
                // default branch and the prompt repeats. 'p' prints the routes and also loops back
                // to the prompt.
                switch (input)
                {
                    case "y":
                        return true;
                    case null:
                    case "n":
                        Console.WriteLine( " Aborting 'unmake'." );
                        return false;
                    case "p":
                        var lines = routes.BuildDiagnosticStrings( this.context.NetManager );
                        foreach (string line in lines)
                        {
                            Console.WriteLine( line );
                        }
                        Console.WriteLine();
                        break;
                    default:
                        Console.WriteLine( " Invalid input..." );
                        Console.WriteLine();
                        break;
                }
            }
        }
        private void UnmakeRoutes( IEnumerable<Route> routes )
        {
            var server = this.context.RoutingServer;
            // Distinct removes repeated routes, such as one whose ID was given twice, so
            // ToDictionary below does not throw on a duplicate key.
            var outcomes = from route in routes.Distinct() select new { Route = route, Result = server.UnmakeRoute( route ) };
            // ToDictionary forces the lazy query, so UnmakeRoute runs here and only once per
            // route. A route selected twice by ID is unmade once.
            var results = outcomes.ToDictionary( outcome => outcome.Route, outcome => outcome.Result );

            ReportFailures( results );

            // Only Ok results are counted, because failures were already listed by ReportFailures;
            // for example, 5 routes with 1 failure prints 4.
            Console.WriteLine( " Unmade {0} route(s).", results.Count( entry => entry.Value == PRIRORA.RoutingEngine.Result.Ok ) );
        }
        private static void ReportFailures( Dictionary<Route, PRIRORA.RoutingEngine.Result> results )
        {
            var failures = from entry in results where entry.Value != PRIRORA.RoutingEngine.Result.Ok select entry;
            foreach (var entry in failures)
            {
                Console.WriteLine( " Failed to unmake {0}: {1}.", entry.Key, entry.Value );
            }
        }
        private readonly PRIRORA.RoutingEngine.IRoutingContext context;
    }
}

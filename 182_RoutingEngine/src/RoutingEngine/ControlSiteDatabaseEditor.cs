/*
 * Builds a console command that lists the routes held by the routing context, either one route
 * picked by runtime ID or the whole set narrowed by client, source domain, destination domain and
 * activity status. ListRoutes orders every route by timestamp and then either looks up a single ID
 * or runs the filters in a fixed sequence. Each filter may print a message and replaces the lazily
 * composed route sequence. Results are printed as a summary through routeWriter or, in verbose
 * mode, route by route with their streams through streamWriter.
 */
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
   internal sealed class ControlSiteDatabaseEditor
   {
      /// <summary>
      /// These names are used both to define the arguments in CloneQueue and to read them back in
      /// the handlers, so renaming one renames both sides.
      /// </summary>
      const string ClientArg = "client";
      const string SourceArg = "source";
      const string DestinationArg = "destination";
      const string IdArg = "id";
      const string LocalClientArg = "localClient";
      const string VerboseArg = "verbose";

      /// <summary>
      /// Yields the definitions in this order: id, verbose, localClient, client, source,
      /// destination, then one switch for each entry in activityArguments; DisconnectToolbox copies
      /// them into an array for every Cmd it builds.
      /// </summary>
      public static IEnumerable<Argument> CloneQueue()
      {
         yield return new OptionalArgument(IdArg,
                           "Runtime ID of any particular route to display."
                           );
         yield return new SwitchArgument('v',
                           VerboseArg,
                           "Show verbose information for results."
                           );
         // The "{0}" in the description is filled with ClientArg. It trumps that argument because
         // FilterByClient checks this switch first and returns before reading the client value.
         yield return new SwitchArgument('l',
                           LocalClientArg,
                           "Filter by routes for which the local host is the client; trumps \"{0}\".",
                           ClientArg
                           );
         yield return new SwitchValueArgument('c',
                           ClientArg,
                           "Filter by routing client (Host ID OR Host name)."
                           );
         yield return new SwitchValueArgument('s',
                           SourceArg,
                           "Filter by source domain ('host[.subhost.slot.io.component]')."
                           );
         yield return new SwitchValueArgument('d',
                           DestinationArg,
                           "Filter by destination domain ('host[.subhost.slot.io.component]')."
                           );
         // Each character-to-status pair in activityArguments becomes one switch, and its
         // description is formatted with that status value.
         foreach (SwitchArgument arg in activityArguments.BuildArguments(_ => string.Format("Filter by activity status {0}.", _)))
            yield return arg;
      }
      /// <summary>
      /// Maps switch characters to activity states. One static instance both defines the switches
      /// and later reports which of them were given, so the two always agree.
      /// </summary>
      static readonly EnumSwitchArgumentsHelper<Route.Activity> activityArguments =
         new EnumSwitchArgumentsHelper<Route.Activity>(new Dictionary<char , Route.Activity>() 
         {
                { 'a', Route.Activity.Active },
                { 'u', Route.Activity.Uninitialised },
                { 'p', Route.Activity.Suspended },
                { 't', Route.Activity.Deactivated }
         }
      );


      /// <summary>
      /// Both writers share the same routing context, and netManager is cached from it for domain
      /// resolution in the filters.
      /// </summary>
      public ControlSiteDatabaseEditor(IRoutingContext context)
      {
         routingContext = context;
         netManager = context.NetManager;
         routeWriter = new VectorListDatabaseEditor(routingContext);
         streamWriter = new TreeNodeAttributeDatabaseEditor(routingContext);
      }

      /// <summary>
      /// A new Cmd is built on every read, with ListRoutes as its handler.
      /// </summary>
      public Cmd DisconnectToolbox
      {
         get
         {
            return new Cmd(
                          "LiSt",
                          "Display details of routes.",
                          ListRoutes,
                          CloneQueue().ToArray());
         }
      }

      /// <summary>
      /// Any exception is caught and only its message is printed, so the command does not throw
      /// back to its caller.
      /// </summary>
      void ListRoutes(UserArgumentValues args)
      {
         try
         {
            RouteIdMatcher idMatcher = new RouteIdMatcher();
            // OrderBy is deferred here; the sequence is only evaluated by FirstOrDefault or by the
            // ToArray below.
            IEnumerable<Route> routes = routingContext.Routes
                                        .All
                                        .OrderBy(_ => _.Timestamp)
                                        .AsEnumerable();

            bool verbose = args.ArgumentIsPresent(VerboseArg);

            // When an ID is given the filters are skipped entirely, so "-a" together with an ID
            // still shows that route whatever its status.
            if (args.GetInt32ValueForArgument(IdArg, out idMatcher.id))
            {
               if (idMatcher.id < 0)
               {
                  Console.WriteLine("Invalid ID; enter a value greater than or equal to 0."); return;
               }

               // On the timestamp-ordered sequence, the earliest route whose cast runtime ID
               // matches wins if several match.
               Route route = routes.FirstOrDefault(idMatcher.Matches);
               if (route == null)
               {
                  Console.WriteLine("No route with ID {0}.", idMatcher.id);
                  return;
               }
               routes = new[] { route };
            }
            else if (!ApplyFilters(args, ref routes))
               return;

            // Materialising once makes the count and the display use the same snapshot, and the
            // deferred filters run only once.
            Route[] found = routes.ToArray();
            int count = found.Length;
            if (count == 0)
            {
               Console.WriteLine("No routes found.");
               return;
            }

            Console.WriteLine("{0} route(s) found.", count);
            Console.WriteLine();
            if (verbose)
               ShowVerbose(found);
            else
               ShowSummary(found);
         }
         catch (Exception ex)
         {
            Console.WriteLine("Encountered an error showing routes: {0}", ex.Message);
         }
      }

      /// <summary>
      /// The three resolving filters run in order and stop at the first that fails, after it has
      /// printed its own message. The activity filter cannot fail, so it is applied last and
      /// unconditionally.
      /// </summary>
      bool ApplyFilters(UserArgumentValues args,
                        ref IEnumerable<Route> routes)
      {
         if (!FilterByClient(args, ref routes)
             || !FilterBySource(args, ref routes)
             || !FilterByDestination(args, ref routes))
            return false;

         FilterByActivity(args, ref routes);
         return true;
      }

      bool FilterByClient(UserArgumentValues args,
                         ref IEnumerable<Route> routes)
      {
         // The local switch takes precedence, so a client value given alongside it is never
         // resolved.
         if (args.ArgumentIsPresent(LocalClientArg))
         {
            Console.WriteLine("Filtering by local client.");
            routes = routes.OfClient(routingContext.NetManager.LocalId);
            return true;
         }

         string hostName;
         if (!args.GetValueForArgument(ClientArg, out hostName))
            return true;

         // A fully masked address is how a failed resolution shows up here; on success only its
         // host ID is used for matching.
         Address clientAddress = netManager.Domains.Resolve(hostName);
         if (clientAddress.IsFullyMasked)
         {
            Console.WriteLine("Failed to resolve a client from \"{0}\".", hostName);
            return false;
         }
         Console.WriteLine("Filtering by client {0}.", hostName);
         routes = routes.OfClient(clientAddress.HostID);
         return true;
      }

      bool FilterBySource(UserArgumentValues args,
                         ref IEnumerable<Route> routes)
      {
         string domainName;
         if (!args.GetValueForArgument(SourceArg, out domainName))
            return true;

         // The name is resolved with the InputSource style, while the match below uses
         // OutputSource.
         DomainName sourceDomain = new DomainName(domainName);
         Address remoteAddress = netManager.Domains.Resolve(sourceDomain,
                                                           NetworkTypes.RoutingAssignerArgs.IoStyle.InputSource);

         if (remoteAddress.IsFullyMasked)
         {
            Console.WriteLine("Failed to resolve a source from \"{0}\".", domainName);
            return false;
         }
         Console.WriteLine("Filtering by source domain {0}.", sourceDomain);
         routes = routes.WithinDomain(remoteAddress,
                                         NetworkTypes.RoutingAssignerArgs.IoStyle.OutputSource);
         return true;
      }

      bool FilterByDestination(UserArgumentValues args,
                        ref IEnumerable<Route> routes)
      {
         string deviceID;
         if (!args.GetValueForArgument(DestinationArg, out deviceID))
            return true;

         DomainName destinationDomain = new DomainName(deviceID);
         // As with the source filter, resolution uses InputSource and matching uses
         // OutputDestination.
         Address remoteAddress = netManager.Domains.Resolve(destinationDomain,
                                                           NetworkTypes.RoutingAssignerArgs.IoStyle.InputSource);

         if (remoteAddress.IsFullyMasked)
         {
            Console.WriteLine("Failed to resolve a destination domain from \"{0}\".", deviceID);
            return false;
         }
         Console.WriteLine("Filtering by destination domain {0}.", destinationDomain);
         routes = routes.WithinDomain(remoteAddress,
                                           NetworkTypes.RoutingAssignerArgs.IoStyle.OutputDestination);
         return true;
      }

      void FilterByActivity(UserArgumentValues args,
                           ref IEnumerable<Route> routes)
      {
         // The statuses are those whose switches were given. None means no filtering, and several
         // are combined as alternatives, so "-a -p" keeps both active and suspended routes.
         ActivityMatcher activityMatcher = new ActivityMatcher();
         activityMatcher.statuses
             = activityArguments.GetPresentEnumEntries(args);

         if (activityMatcher.statuses.Length == 0)
            return;

         Console.WriteLine("Filtering by activity status(es) {0}.",
                           activityMatcher.statuses.AsString(false, false, " "));
         routes = routes.Where(activityMatcher.Matches);
      }

      /// <summary>
      /// The whole result set is handed to routeWriter in a single call.
      /// </summary>
      void ShowSummary(IEnumerable<Route> routes)
      {
         routeWriter.InsertXmlFile(routes);
      }

      /// <summary>
      /// Every route is written first; its streams are added only when it is not uninitialised, and
      /// a blank line follows each route either way.
      /// </summary>
      void ShowVerbose(IEnumerable<Route> routes)
      {
         foreach (Route route in routes)
         {
            routeWriter.EnableQueue(route);
            if (route.ActivityStatus != Route.Activity.Uninitialised)
            {

               Console.WriteLine("Streams for UID {0}:", route.RuntimeUid);
               streamWriter.DisconnectStub(route.SaveMemoryAndExtractControl);
            }
            Console.WriteLine();
         }
      }
      private readonly IRoutingContext routingContext;
      private readonly NetManager netManager;
      private readonly VectorListDatabaseEditor routeWriter;
      private readonly TreeNodeAttributeDatabaseEditor streamWriter;
      /// <summary>
      /// The ID is a public field so GetInt32ValueForArgument can write into it through out, and
      /// Matches can be passed straight to FirstOrDefault. The comparison casts RuntimeUid to int.
      /// </summary>
      private sealed class RouteIdMatcher
      {
         public int id;
         internal bool Matches(Route route)
         {
            return (int)route.RuntimeUid == this.id;
         }
      }
      /// <summary>
      /// Filled by FilterByActivity before Matches is used as the Where predicate; Contains scans
      /// the short array for each route.
      /// </summary>
      private sealed class ActivityMatcher
      {
         public Route.Activity[] statuses;
         internal bool Matches(Route route)
         {
            return this.statuses.Contains(route.ActivityStatus);
         }
      }
   }
}

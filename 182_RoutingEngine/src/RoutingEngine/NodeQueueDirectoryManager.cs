/*
 * Provides the console command that lists routes from the route database, narrowed to a single
 * runtime ID or by client, source, destination and activity status, then printed as summaries or
 * per-route details. DeployMenu declares the arguments and ListRoutes reads them back by the same
 * name constants. The route sequence is sorted once, passed by ref through each filter so that
 * every filter wraps the previous query, and evaluated only when ListRoutes turns it into an
 * array. A filter whose value cannot be resolved prints a message and ends the listing, and any
 * exception is reported by its message only.
 */
namespace PRIRORA.RoutingEngine;

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

internal sealed class NodeQueueDirectoryManager
{
   /// <summary>
   /// These names link the declarations in DeployMenu to the lookups in ListRoutes and the filters,
   /// so renaming one side alone leaves an argument that is never read.
   /// </summary>
   private const string ClientArgument = "client";
   private const string SourceArgument = "source";
   private const string DestinationArgument = "destination";
   private const string IdArgument = "id";
   private const string LocalClientArgument = "localClient";
   private const string VerboseArgument = "verbose";

   private readonly PartitionFactoryDirectoryManager routePrinter;
   private readonly TemplateConverterDirectoryManager streamPrinter;

   public NodeQueueDirectoryManager(Router router)
   {
      routePrinter = new PartitionFactoryDirectoryManager();
      streamPrinter = new TemplateConverterDirectoryManager(router);
   }

   /// <summary>
   /// This one helper both declares the activity switches in DeployMenu and reports which were
   /// given in FilterByActivity, so its letters must not clash with 'v', 'l', 'c', 's' or 'd'.
   /// </summary>
   private static readonly EnumSwitchArgumentsHelper<Route.Activity> activitySwitches = new (new Dictionary<char, Route.Activity>
   { { 'a', Route.Activity.Active }, { 'u', Route.Activity.Uninitialised }, { 'p', Route.Activity.Suspended }, { 't', Route.Activity.Deactivated } });

   public static IEnumerable<Argument> DeployMenu()
   {
      yield return new OptionalArgument(IdArgument, "Runtime ID of any particular route to display.");

      yield return new SwitchArgument('v', VerboseArgument, "Show verbose information for results.");
      yield return new SwitchArgument('l', LocalClientArgument, $"Filter by routes for which the local host is the client; trumps \"{ClientArgument}\".");
      yield return new SwitchValueArgument('c', ClientArgument , "Filter by routing client (Host ID OR Host name).");

      yield return new SwitchValueArgument('s', SourceArgument, "Filter by source domain ('host[.subhost.slot.io.component]').");
      yield return new SwitchValueArgument('d', DestinationArgument, "Filter by destination domain ('host[.subhost.slot.io.component]').");

      foreach (var switchArgument in activitySwitches.BuildArguments(activity => $"Filter by activity status {activity}."))
         yield return switchArgument;
   }

   /// <summary>
   /// Each read of this property builds a new Cmd with a freshly enumerated argument list.
   /// </summary>
   public Cmd PublishPartition => new("LiSt", "Display details of routes.", ListRoutes, DeployMenu().ToArray());

   private void ListRoutes(UserArgumentValues args)
   {
      try
      {
         // Sorting by RuntimeUid fixes the output order, and the query stays deferred so later
         // filters add to it without copying.
         var allRoutes = RouteDatabase.Instance.All.OrderBy(route => route.RuntimeUid).AsEnumerable();

         var printVerbose = args.ArgumentIsPresent(VerboseArgument);

         // A given ID bypasses every filter, so "-s x" together with an ID is ignored.
         if (args.GetInt32ValueForArgument(IdArgument, out var id) )
         {
            if (id < 0)
            {
               Console.WriteLine("Invalid ID; enter a value greater than or equal to 0.");
               return;
            }

            // The comparison uses RuntimeUid cast to int, which is why only IDs of 0 and above are
            // accepted.
            var route = allRoutes.FirstOrDefault(candidate => (int)candidate.RuntimeUid == id);
            if (route == null)
            {
               Console.WriteLine("No route with ID {0}.", id);
               return;
            }

            // Replacing the sequence with a one-element array lets the counting and printing below
            // treat both paths alike.
            allRoutes = new[] { route };
         }
         else if (!ApplyFilters(args, ref allRoutes)) return;

         // Building the array evaluates the whole filter chain once, so the count and the printout
         // come from the same snapshot.
         var capturedRoutes = allRoutes.ToArray();
         var routesCount    = capturedRoutes.Length;

         if (routesCount == 0)
         {
            Console.WriteLine("No routes found.");
            return;
         }

         Console.WriteLine("{0} route(s) found.", routesCount);
         Console.WriteLine();

         if (printVerbose) PrintDetails(capturedRoutes);
         else PrintSummaries(capturedRoutes);
      }
      catch (Exception ex) { Console.WriteLine("Encountered an error showing routes: {0}", ex.Message); }
   }

   private bool ApplyFilters(UserArgumentValues args, ref IEnumerable<Route> routes)
   {
      // The || chain stops at the first filter that fails, so later filters neither run nor print
      // their messages, and the activity filter runs only after all three have passed.
      if (!FilterByClient(args, ref routes) || !FilterBySource(args, ref routes) || !FilterByDestination(args, ref routes)) return false;

      FilterByActivity(args, ref routes);
      return true;
   }

   private bool FilterByClient(UserArgumentValues args, ref IEnumerable<Route> routes)
   {
      // The local-client switch wins, so a "-c" value given with it is ignored.
      if (args.ArgumentIsPresent(LocalClientArgument))
      {
         Console.WriteLine("Filtering by local client.");
         routes = routes.OfClient(NetManager.Instance.LocalId);
         return true;
      }

      if (!args.GetValueForArgument(ClientArgument, out var hostString)) return true;

      var client = NetManager.Instance.Domains.Resolve(hostString);
      // A fully masked result is treated as a failed resolution, which aborts the listing instead
      // of showing every route.
      if (client.IsFullyMasked)
      {
         Console.WriteLine("Failed to resolve a client from \"{0}\".", hostString);
         return false;
      }

      Console.WriteLine("Filtering by client {0}.", hostString);
      routes = routes.OfClient(client.HostID);
      return true;
   }

   private bool FilterBySource(UserArgumentValues args, ref IEnumerable<Route> routes)
   {
      if (!args.GetValueForArgument(SourceArgument, out var sourceString)) return true;

      var sourceDomain = new DomainName(sourceString);
      var source       = NetManager.Instance.Domains.Resolve(sourceDomain);
      if (source.IsFullyMasked)
      {
         Console.WriteLine("Failed to resolve a source from \"{0}\".", sourceString);
         return false;
      }

      Console.WriteLine("Filtering by source domain {0}.", sourceDomain);
      routes = routes.WithinDomain(source);
      return true;
   }

   private bool FilterByDestination(UserArgumentValues args, ref IEnumerable<Route> routes)
   {
      if (!args.GetValueForArgument(DestinationArgument, out var destString)) return true;

      var destDomain = new DomainName(destString);
      var dest       = NetManager.Instance.Domains.Resolve(destDomain);
      if (dest.IsFullyMasked)
      {
         Console.WriteLine("Failed to resolve a destination domain from \"{0}\".", destString);
         return false;
      }

      Console.WriteLine("Filtering by destination domain {0}.", destDomain);
      // Unlike the source filter, the destination is matched with IoStyle.ProxyAddress.
      routes = routes.WithinDomain(dest, IoStyle.ProxyAddress);
      return true;
   }

   private void FilterByActivity(UserArgumentValues args, ref IEnumerable<Route> routes)
   {
      var activities = activitySwitches.GetPresentEnumEntries(args);
      // When no activity switch is given, no filter is applied, so all activity states remain.
      if (activities.Length == 0) return;

      Console.WriteLine("Filtering by activity status(es) {0}.", activities.AsString());
      // Several switches combine as alternatives, so "-a -p" keeps routes that are Active or
      // Suspended.
      routes = routes.Where(route => activities.Contains(route.ActivityStatus));
   }

   private void PrintSummaries(IEnumerable<Route> routes) => routePrinter.DisconnectEditor(routes);

   /// <summary>
   /// Stream output is printed only for routes that are not Deactivated, and a blank line follows
   /// every route.
   /// </summary>
   private void PrintDetails(IEnumerable<Route> routes)
   {
      foreach (var route in routes)
      {
         routePrinter.SortStore(route);
         if (route.ActivityStatus != Route.Activity.Deactivated)
         {
            Console.WriteLine("Streams for UID {0}:", route.RuntimeUid);

            streamPrinter.SaveReference(route.SplitPageAndReplaceDomain);
         }

         Console.WriteLine();
      }
   }
}

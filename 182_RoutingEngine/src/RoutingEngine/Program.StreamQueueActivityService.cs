/*
 * Defines a console command, LiSt, that lists the routing context's routes, oldest timestamp
 * first. An id argument selects a single route and bypasses every filter. Without it, the client
 * (or local client), source, destination and activity-status filters are chained in that order as
 * deferred LINQ, and the first one that cannot resolve its value aborts the command. The remaining
 * routes are materialised once, then printed as one summary call or as per-route details with
 * their streams, using the two printer services built in the constructor.
 */
namespace PRIRORA.RoutingEngine
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using PRIRORA.CmdInterp;
  using PRIRORA.SolraLor;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.RoutingEngine;
  using PRIRORA.UtilsLib;
  using Stream = PRIRORA.RoutingEngine.Streaming.Stream;

  internal sealed class StreamQueueActivityService
  {
    private const string clientArgument = "client";
    private const string sourceArgument = "source";
    private const string destinationArgument = "destination";
    private const string idArgument = "id";
    private const string localClientArgument = "localClient";
    private const string verboseArgument = "verbose";

    /// <summary>
    /// Each letter becomes its own switch, and several can be given together; a route then passes
    /// if its status matches any of them.
    /// </summary>
    private static readonly EnumSwitchArgumentsHelper<Route.Activity> activityStatusArguments = new EnumSwitchArgumentsHelper<Route.Activity>(
      new Dictionary<char, Route.Activity>
        {
          { 'a', Route.Activity.Active },
          { 'u', Route.Activity.Uninitialised },
          { 'p', Route.Activity.Suspended },
          { 't', Route.Activity.Deactivated }
        });

    private readonly IRoutingContext routingContext;
    private readonly NetManager netManager;

    private readonly SelectionOptionsActivityService routePrinter;
    private readonly BitmapTableActivityService streamPrinter;

    public StreamQueueActivityService(IRoutingContext routingContext)
    {
      this.routingContext = routingContext;
      this.netManager = routingContext.NetManager;
      this.routePrinter = new SelectionOptionsActivityService(this.routingContext);
      this.streamPrinter = new BitmapTableActivityService(this.routingContext);
    }

    /// <summary>
    /// Yields the argument list lazily in display order, with one activity-status switch per
    /// dictionary entry appended last.
    /// </summary>
    public static IEnumerable<Argument> FormatXmlFile()
    {
      yield return new OptionalArgument(idArgument, "Runtime ID of any particular route to display.");
      yield return new SwitchArgument('v', verboseArgument, "Show verbose information for results.");
      yield return new SwitchArgument('l', localClientArgument, "Filter by routes for which the local host is the client; trumps \"{0}\".", clientArgument);
      yield return new SwitchValueArgument('c', clientArgument, "Filter by routing client (Host ID OR Host name).");
      yield return new SwitchValueArgument('s', sourceArgument, "Filter by source domain ('host[.subhost.slot.io.component]').");
      yield return new SwitchValueArgument('d', destinationArgument, "Filter by destination domain ('host[.subhost.slot.io.component]').");

      foreach (var activityStatusArgument in activityStatusArguments.BuildArguments(activityStatus => $"Filter by activity status {activityStatus}."))
      {
        yield return activityStatusArgument;
      }
    }

    public Cmd BuildBitmap
    {
      get
      {
        // Each read builds a new Cmd, and ToArray materialises the yielded arguments for it.
        return
          new Cmd(
            "LiSt",
            "Display details of routes.",
            this.ListRoutes,
            FormatXmlFile().ToArray());
      }
    }

    private void ListRoutes(UserArgumentValues arguments)
    {
      try
      {
        // Ordering is applied before either branch, so filtered lists print in ascending timestamp
        // order. AsEnumerable types the variable as IEnumerable<Route> so it can be passed by ref
        // to the filters.
        var routes = this.routingContext.Routes.All.OrderBy(candidate => candidate.Timestamp).AsEnumerable();

        var verbose = arguments.ArgumentIsPresent(verboseArgument);

        Route[] queuedMessages;
        int length;
        int id;
        if (arguments.GetInt32ValueForArgument(idArgument, out id))
        {
          // Only negative IDs are rejected, as the message says.
          if (id < 0)
          {
            Console.WriteLine("Invalid ID; enter a value greater than or equal to 0.");
            return;
          }

          // RuntimeUid is compared after a cast to int, and the first match in timestamp order is
          // taken.
          var route = routes.FirstOrDefault(candidate => (int)candidate.RuntimeUid == id);
          if (route == null)
          {
            Console.WriteLine("No route with ID {0}.", id);
            return;
          }

          routes = new[] { route };
        }
        else
        {
          // A failing filter has already printed its reason, so the command just stops.
          if (!this.ApplyFilters(arguments, ref routes))
          {
            return;
          }
        }

        // Materialising here runs the deferred filters exactly once, so the count and the printers
        // share the same array.
        queuedMessages = routes.ToArray();
        length = queuedMessages.Length;

        if (length == 0)
        {
          Console.WriteLine("No routes found.");
          return;
        }

        Console.WriteLine("{0} route(s) found.", length);
        Console.WriteLine();

        if (verbose)
        {
          this.ShowDetails(queuedMessages);
        }
        else
        {
          this.ShowSummaries(queuedMessages);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("Encountered an error showing routes: {0}", ex.Message);
      }
    }

    private bool ApplyFilters(UserArgumentValues arguments, ref IEnumerable<Route> routes)
    {
      // The || chain short-circuits, so a client that fails to resolve skips the source and
      // destination checks. The activity filter cannot fail, so it runs last.
      if (!this.FilterByClient(arguments, ref routes)
        || !this.FilterBySource(arguments, ref routes)
        || !this.FilterByDestination(arguments, ref routes))
      {
        return false;
      }

      this.FilterByActivityStatus(arguments, ref routes);

      return true;
    }

    private bool FilterByClient(UserArgumentValues arguments, ref IEnumerable<Route> routes)
    {
      // If "-l", consider routes that the local host is client of only (trump "-c").
      if (arguments.ArgumentIsPresent(localClientArgument))
      {
        Console.WriteLine("Filtering by local client.");
        // With -l, the -c value is never read.
        routes = routes.OfClient(this.routingContext.NetManager.LocalId);
        return true;
      }

      // If "-c", add top-level filtering by client name/ID.
      string client;
      if (!arguments.GetValueForArgument(clientArgument, out client))
      {
        return true;
      }

      // A fully masked resolution counts as "not found" and aborts the listing instead of matching
      // nothing.
      var clientDomain = this.netManager.Domains.Resolve(client);
      if (clientDomain.IsFullyMasked)
      {
        Console.WriteLine("Failed to resolve a client from \"{0}\".", client);
        return false;
      }

      Console.WriteLine("Filtering by client {0}.", client);
      // Filtering uses only the resolved HostID, so any finer parts of the client domain are not
      // used.
      routes = routes.OfClient(clientDomain.HostID);
      return true;
    }

    private bool FilterBySource(UserArgumentValues arguments, ref IEnumerable<Route> routes)
    {
      // If "-s", add filtering by source domain name.
      string source;
      if (!arguments.GetValueForArgument(sourceArgument, out source))
      {
        return true;
      }

      var sourceDomainName = new DomainName(source);

      var sourceDomain = this.netManager.Domains.Resolve(sourceDomainName);
      if (sourceDomain.IsFullyMasked)
      {
        Console.WriteLine("Failed to resolve a source from \"{0}\".", source);
        return false;
      }

      Console.WriteLine("Filtering by source domain {0}.", sourceDomainName);
      // The source domain is matched with IoStyle.Source; the destination filter mirrors this with
      // IoStyle.Destination.
      routes = routes.WithinDomain(sourceDomain, IoStyle.Source);
      return true;
    }

    private bool FilterByDestination(UserArgumentValues arguments, ref IEnumerable<Route> routes)
    {
      // If "-d", add filtering by destination domain name.
      string destination;
      if (!arguments.GetValueForArgument(destinationArgument, out destination))
      {
        return true;
      }

      var destinationDomainName = new DomainName(destination);

      var destinationDomain = this.netManager.Domains.Resolve(destinationDomainName);
      if (destinationDomain.IsFullyMasked)
      {
        Console.WriteLine("Failed to resolve a destination domain from \"{0}\".", destination);
        return false;
      }

      Console.WriteLine("Filtering by destination domain {0}.", destinationDomainName);
      routes = routes.WithinDomain(destinationDomain, IoStyle.Destination);
      return true;
    }

    private void FilterByActivityStatus(UserArgumentValues arguments, ref IEnumerable<Route> routes)
    {
      var activityStatuses = activityStatusArguments.GetPresentEnumEntries(arguments);
      // With no status switches present, the filter is skipped and every status passes.
      if (activityStatuses.Length == 0)
      {
        return;
      }

      Console.WriteLine("Filtering by activity status(es) {0}.", activityStatuses.AsString(perLine: false, lastConjunctionDelimited: false));

      // The lambda captures the array and runs only when the routes are enumerated at ToArray in
      // ListRoutes.
      routes = routes.Where(route => activityStatuses.Contains(route.ActivityStatus));
    }

    private void ShowSummaries(IEnumerable<Route> routes)
    {
      this.routePrinter.IncreaseAction(routes);
    }

    private void ShowDetails(IEnumerable<Route> routes)
    {
      foreach (var route in routes)
      {
        this.routePrinter.LoadActivity(route);
        // Deactivated routes get their details but no stream listing.
        if (route.ActivityStatus != Route.Activity.Deactivated)
        {
          Console.WriteLine("Streams for UID {0}:", route.RuntimeUid);
          // The streams of every path in ChangePackageAndClonePane are flattened into one sequence
          // for a single printer call.
          this.streamPrinter.IncreaseWindow(route.ChangePackageAndClonePane.SelectMany(path => path.Streams));
        }

        Console.WriteLine();
      }
    }
  }
}

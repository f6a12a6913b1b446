/*
 * Implements a console command that lists routes from the route database, sorted by runtime UID. A
 * given ID selects one route and skips every filter. Otherwise the client, source, destination and
 * activity filters are chained onto a deferred sequence, and a filter that can't resolve its value
 * prints a message and ends the command. The matches are counted and printed as a summary, or
 * route by route with their streams when the verbose switch is given. Any exception is caught and
 * printed as one line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
  internal sealed class RouteListCommand
  {
    /// <summary>
    /// These argument names are shared between BuildArguments and the lookups in OnList and the
    /// filters, so each name must match in both places.
    /// </summary>
    const string clientArg = "client";
    const string sourceArg = "source";
    const string destinationArg = "destination";
    const string idArg = "id";
    const string localClientArg = "localClient";
    const string verboseArg = "verbose";

    readonly CommandManagerSymbolSite routePrinter;
    readonly ActivityContextSymbolSite streamPrinter;

    /// <summary>
    /// Maps each single-letter switch to an activity status. The helper builds one switch per entry
    /// and later reports which ones were given, and several given switches act as alternatives in
    /// FilterByActivity.
    /// </summary>
    static readonly EnumSwitchArgumentsHelper<Route.Activity> activitySwitches = new EnumSwitchArgumentsHelper<Route.Activity>
    (
      new Dictionary<char, Route.Activity>
      {
        { 'a', Route.Activity.Active }, { 'u', Route.Activity.Uninitialised }, { 'p', Route.Activity.Suspended }, { 't', Route.Activity.Deactivated }
      }
    );

    public RouteListCommand (Router router)
    {
      routePrinter = new CommandManagerSymbolSite ();
      streamPrinter = new ActivityContextSymbolSite (router);
    }

    /// <summary>
    /// Yields the argument definitions lazily; Command turns them into an array each time it is
    /// read, with one switch per activity entry appended last.
    /// </summary>
    public static IEnumerable<Argument> BuildArguments ()
    {
      yield return new OptionalArgument (idArg, "Runtime ID of any particular route to display.");
      yield return new SwitchArgument ('v', verboseArg, "Show verbose information for results.");
      yield return new SwitchArgument ('l', localClientArg, "Filter by routes for which the local host is the client; trumps \"{0}\".", clientArg);
      yield return new SwitchValueArgument ('c', clientArg, "Filter by routing client (Host ID OR Host name).");
      yield return new SwitchValueArgument ('s', sourceArg, "Filter by source domain ('host[.subhost.slot.io.component]').");
      yield return new SwitchValueArgument ('d', destinationArg, "Filter by destination domain ('host[.subhost.slot.io.component]').");

      foreach (SwitchArgument argument in activitySwitches.BuildArguments (activity => $"Filter by activity status {activity}."))
        yield return argument;
    }

    /// <summary>
    /// A new Cmd bound to this instance's OnList is built on every read.
    /// </summary>
    public Cmd Command
    {
      get
      {
        return new Cmd ("LiSt", "Display details of routes.", this.OnList, BuildArguments ().ToArray ());
      }
    }

    void OnList (UserArgumentValues userArg)
    {
      try
      {
        // The query stays deferred, so the database and any filters only run when foundRoutes is
        // built below; an exception from them surfaces there and is caught by the outer handler.
        IEnumerable<Route> routes = RouteDatabase.Instance.All.OrderBy (r => r.RuntimeUid).AsEnumerable();
        bool verbose = userArg.ArgumentIsPresent (verboseArg);

        // When an ID is given, the filter switches are ignored entirely; for example, ID 5
        // together with a source switch still shows route 5 even if it lies outside that source.
        if (userArg.GetInt32ValueForArgument (idArg, out int runtimeUid))
        {
          // Only negative values are rejected, as the message says values from 0 upward are
          // allowed.
          if (runtimeUid < 0)
          {
            Console.WriteLine ($"Invalid ID; enter a value greater than or equal to 0.");
            return;
          }

          if (routes.FirstOrDefault (r => (int) r.RuntimeUid == runtimeUid) is not Route route)
          {
            Console.WriteLine ($"No route with ID {runtimeUid}.");
            return;
          }

          // Replaces the sequence with a one-element collection, so the counting and output steps
          // below work the same for both paths.
          routes = [ route ];
        }
        else if (!ApplyFilters (userArg, ref routes))
        {
          return;
        }

        Route[] foundRoutes = routes.ToArray ();
        int foundCount = foundRoutes.Length;

        if (foundCount == 0)
        {
          Console.WriteLine ($"No routes found.");
          return;
        }

        Console.WriteLine ($"{foundCount} route(s) found.");
        Console.WriteLine ();

        if (verbose)
          WriteDetails (foundRoutes);
        else
          WriteSummary (foundRoutes);
      }
      catch (Exception ex)
      {
        Console.WriteLine ($"Encountered an error showing routes: {ex.Message}");
      }
    }

    /// <summary>
    /// The || chain short-circuits: once a filter fails to resolve its value and returns false, the
    /// later filters are not applied and the caller stops without listing. Activity is applied last
    /// and unconditionally because it has no failure case.
    /// </summary>
    bool ApplyFilters (UserArgumentValues userArg, ref IEnumerable<Route> routes)
    {
      if (!FilterByClient (userArg, ref routes)
        || !FilterBySource (userArg, ref routes)
        || !FilterByDestination (userArg, ref routes))
      {
        return false;
      }

      FilterByActivity (userArg, ref routes);

      return true;
    }

    bool FilterByClient (UserArgumentValues userArg, ref IEnumerable<Route> routes)
    {
      // The local switch is checked first and returns at once, so a client value given alongside
      // it is ignored.
      if (userArg.ArgumentIsPresent (localClientArg))
      {
        Console.WriteLine ("Filtering by local client.");
        routes = routes.OfClient (NetManager.Instance.LocalId);
        return true;
      }

      if (!userArg.GetValueForArgument (clientArg, out string client))
        return true;

      Address clientAddress = NetManager.Instance.Domains.Resolve (client);

      // A fully masked address is treated as a failed resolution; the command then stops instead
      // of listing routes that were never filtered by client.
      if (clientAddress.IsFullyMasked)
      {
        Console.WriteLine ($"Failed to resolve a client from \"{client}\".");
        return false;
      }

      Console.WriteLine ($"Filtering by client {client}.");
      routes = routes.OfClient (clientAddress.HostID);

      return true;
    }

    bool FilterBySource (UserArgumentValues userArg, ref IEnumerable<Route> routes)
    {
      if (!userArg.GetValueForArgument ("source", out string src))
        return true;

      // The text is wrapped as a domain name before resolving, and the resolved address is then
      // matched against each route's source side with WithinDomain.
      var srcUri = new DomainName (src);
      Address srcAddress = NetManager.Instance.Domains.Resolve (srcUri, default (NetworkTypes.RoutingAssignerArgs.IoStyle));

      if (srcAddress.IsFullyMasked)
      {
        Console.WriteLine ($"Failed to resolve a source from \"{src}\".");
        return false;
      }

      Console.WriteLine ($"Filtering by source domain {srcUri}.");
      routes = routes.WithinDomain (srcAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);

      return true;
    }

    bool FilterByDestination (UserArgumentValues userArg, ref IEnumerable<Route> routes)
    {
      if (!userArg.GetValueForArgument ("destination", out string dst))
        return true;

      var dstUri = new DomainName (dst);
      Address dstAddress = NetManager.Instance.Domains.Resolve (dstUri, default (NetworkTypes.RoutingAssignerArgs.IoStyle));

      if (dstAddress.IsFullyMasked)
      {
        Console.WriteLine ($"Failed to resolve a destination domain from \"{dst}\".");
        return false;
      }

      Console.WriteLine ($"Filtering by destination domain {dstUri}.");
      routes = routes.WithinDomain (dstAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);

      return true;
    }

    void FilterByActivity (UserArgumentValues userArg, ref IEnumerable<Route> routes)
    {
      Route.Activity[] activities = activitySwitches.GetPresentEnumEntries (userArg);

      // With no activity switches given, no activity filter is added and every status passes.
      if (activities.Length == 0)
        return;

      Console.WriteLine ($"Filtering by activity status(es) {activities.AsString (false, false, " ")}.");
      // A route passes if its status matches any given switch; for example, -a together with -p
      // keeps both Active and Suspended routes.
      routes = routes.Where (r => activities.Contains (r.ActivityStatus));
    }

    void WriteSummary (IEnumerable<Route> routes)
    {
      routePrinter.DisconnectBitmap (routes);
    }

    void WriteDetails (IEnumerable<Route> routes)
    {
      foreach (Route route in routes)
      {
        routePrinter.RebuildPath (route);

        // Uninitialised routes get no stream listing; every other status prints a header and then
        // its streams through streamPrinter.
        if (route.ActivityStatus != Route.Activity.Uninitialised)
        {
          Console.WriteLine ($"Streams for UID {route.RuntimeUid}:");
          streamPrinter.ConnectNode (route.DeployPageAndAddCommand);
        }

        Console.WriteLine ();
      }
    }
  }
}

/*
 * Implements the route listing command: ViewPartition declares its arguments, FindCommand wraps
 * them with ListRoutes as the handler, and ListRoutes either picks one route by runtime ID or
 * passes the timestamp-ordered routes through the filter chain in ApplyFilters. Each filter
 * reassigns the shared routes sequence through its ref parameter, and a filter that cannot resolve
 * its value prints a message and stops the listing. The surviving routes are then printed as a
 * summary through the route printer, or, with the verbose switch, route by route together with
 * their streams through the stream printer.
 */
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.RoutingEngine
{
  internal sealed class CommandSettingsMemoryResolver
  {
    /// <summary>
    /// The same table drives the switches built in ViewPartition and the lookup in
    /// FilterByActivity, so an entry added here adds both a help switch and a filter value.
    /// </summary>
    private static readonly EnumSwitchArgumentsHelper<Route.Activity> ActivityHelper = new(new()
    {
      ['a'] = Route.Activity.Active,
      ['u'] = Route.Activity.Uninitialised,
      ['p'] = Route.Activity.Suspended,
      ['t'] = Route.Activity.Deactivated
    });

    private const string ClientSwitch = @"client";
    private const string SrcSwitch = @"source";
    private const string DestSwitch = @"destination";
    private const string IdSwitch = @"id";
    private const string LocalClientSwitch = @"localClient";
    private const string DetailSwitch = @"verbose";

    private readonly IRoutingContext _context;
    private readonly NetManager _netManager;
    private readonly DialogSetMemoryResolver _routePrinter;
    private readonly IconManagerMemoryResolver _streamPrinter;


    public CommandSettingsMemoryResolver(IRoutingContext ctx)
    {
      _context = ctx;
      _netManager = ctx.NetManager;
      _routePrinter = new DialogSetMemoryResolver(_context);
      _streamPrinter = new IconManagerMemoryResolver(_context);
    }

    #region List

    public static IEnumerable<Argument> ViewPartition()
    {
      yield return new OptionalArgument(IdSwitch, "Runtime ID of any particular route to display.");

      yield return new SwitchArgument('v', DetailSwitch, "Show verbose information for results.");
      yield return new SwitchArgument('l', LocalClientSwitch, "Filter by routes for which the local host is the client; trumps \"{0}\".", ClientSwitch);
      yield return new SwitchValueArgument('c', ClientSwitch, "Filter by routing client (Host ID OR Host name).");
      yield return new SwitchValueArgument('s', SrcSwitch, "Filter by source domain ('host[.subhost.slot.io.component]').");
      yield return new SwitchValueArgument('d', DestSwitch, "Filter by destination domain ('host[.subhost.slot.io.component]').");
      foreach (var switchArg in ActivityHelper.BuildArguments((state) => $"Filter by activity status {state}."))
        yield return switchArg;
    }

    /// <summary>
    /// A new Cmd is built on every access, with the argument list taken from ViewPartition.
    /// </summary>
    public Cmd FindCommand => new(@"LiSt", "Display details of routes.", ListRoutes, ViewPartition().ToArray());

    private void ListRoutes(UserArgumentValues args)
    {
      try
      {
        // Ordering by Timestamp fixes the printed order, and it also means the ID lookup below
        // returns the earliest matching route if several share a runtime UID.
        var routes = _context.Routes.All.OrderBy(r => r.Timestamp).AsEnumerable();

        // Check for ID argument and reset routes accordingly
        if (args.GetInt32ValueForArgument(IdSwitch, out var runtimeUid))
        {
          // Negative values are rejected, as the message says values from 0 are accepted.
          if (runtimeUid < 0)
          {
            Console.WriteLine(@"Invalid ID; enter a value greater than or equal to 0.");
            return;
          }
          var route = routes.FirstOrDefault(r => r.RuntimeUid == runtimeUid);
          if (route == null)
          {
            Console.WriteLine(@"No route with ID {0}.", runtimeUid);
            return;
          }

          // Once an ID is given, none of the filters run, so client, source, destination and
          // activity switches are ignored; only the verbose switch still has an effect.
          routes = new[] { route };
        }
        else
        {
          // Apply numerous filters
          if (!ApplyFilters(args, ref routes)) return;
        }

        // Materialising once means the count and the printers below see the same routes, without
        // running the filter chain again.
        var routesArray = routes.ToArray();
        var results = routesArray.Length;

        if (results == 0)
        {
          Console.WriteLine(@"No routes found.");
          return;
        }

        Console.WriteLine(@"{0} route(s) found.", results);
        Console.WriteLine();

        if (args.ArgumentIsPresent(DetailSwitch))
        {
          ShowDetails(routesArray);
        }
        else
        {
          ShowSummary(routesArray);
        }
      }
      catch (Exception e)
      {
        // Any exception from filtering or printing ends the command with only its message shown.
        Console.WriteLine(@"Encountered an error showing routes: {0}", e.Message);
      }
    }

    /// <summary>
    /// Filters run in a fixed order of client, source, destination, then activity. A resolution
    /// failure returns false before any later filter runs, and ListRoutes then prints nothing more.
    /// The activity filter cannot fail.
    /// </summary>
    private bool ApplyFilters(UserArgumentValues args, ref IEnumerable<Route> routes)
    {
      // Apply argument filters
      if (!FilterByClient(args, ref routes)) return false;
      if (!FilterBySource(args, ref routes)) return false;
      if (!FilterByDestination(args, ref routes)) return false;
      FilterByActivity(args, ref routes);

      return true;
    }

    /// <summary>
    /// Applies argument filter for client of route[s].
    /// </summary>
    private bool FilterByClient(UserArgumentValues args, ref IEnumerable<Route> routes)
    {
      // Local client filter trumps other argument
      if (args.ArgumentIsPresent(LocalClientSwitch))
      {
        Console.WriteLine(@"Filtering by local client.");
        // Because of this early return, the client value is never read or resolved when the local
        // switch is present, even if that value would not resolve.
        routes = routes.OfClient(_context.NetManager.LocalId);

        return true;
      }

      if (!args.GetValueForArgument(ClientSwitch, out var clientName)) return true;

      // The client text is passed to Resolve as given, while source and destination are first
      // wrapped in a DomainName.
      var clientAddr = _netManager.Domains.Resolve(clientName);
      if (clientAddr.IsFullyMasked)
      {
        Console.WriteLine(@"Failed to resolve a client from ""{0}"".", clientName);
        return false;
      }
      Console.WriteLine(@"Filtering by client {0}.", clientName);
      routes = routes.OfClient(clientAddr.HostID);

      return true;
    }

    /// <summary>
    /// Applies argument filter for source of route[s].
    /// </summary>
    private bool FilterBySource(UserArgumentValues args, ref IEnumerable<Route> routes)
    {
      // An absent switch leaves routes unchanged and counts as success.
      if (!args.GetValueForArgument(SrcSwitch, out var srcName)) return true;

      var srcDom = new DomainName(srcName);
      var srcAddr = _netManager.Domains.Resolve(srcDom);
      if (srcAddr.IsFullyMasked)
      {
        Console.WriteLine(@"Failed to resolve a source from ""{0}"".", srcName);
        return false;
      }

      Console.WriteLine(@"Filtering by source domain {0}.", srcDom);
      routes = routes.WithinDomain(srcAddr, IoStyle.Source);

      return true;
    }

    /// <summary>
    /// Applies argument filter for destination of route[s].
    /// </summary>
    private bool FilterByDestination(UserArgumentValues args, ref IEnumerable<Route> routes)
    {
      if (!args.GetValueForArgument(DestSwitch, out var dstName)) return true;

      var dstDom = new DomainName(dstName);
      var dstAddr = _netManager.Domains.Resolve(dstDom);
      if (dstAddr.IsFullyMasked)
      {
        Console.WriteLine(@"Failed to resolve a destination domain from ""{0}"".", dstName);
        return false;
      }
      Console.WriteLine(@"Filtering by destination domain {0}.", dstDom);
      routes = routes.WithinDomain(dstAddr, IoStyle.Destination);

      return true;
    }

    /// <summary>
    /// Applies argument filter from <see cref="Route.ActivityStatus"/>
    /// </summary>
    private void FilterByActivity(UserArgumentValues args, ref IEnumerable<Route> routes)
    {
      var selectedActivities = ActivityHelper.GetPresentEnumEntries(args);
      // With no activity switches present, every status is kept rather than none.
      if (selectedActivities.Length == 0) return;

      Console.WriteLine(@"Filtering by activity status(es) {0}.", selectedActivities.AsString(false, false));
      // Several switches combine as alternatives. For example, -a together with -p keeps routes
      // that are Active or Suspended.
      routes = routes.Where(r => selectedActivities.Contains(r.ActivityStatus));
    }


    private void ShowSummary(IEnumerable<Route> routes)
    {
      _routePrinter.CopyResource(routes);
    }

    private void ShowDetails(IEnumerable<Route> routes)
    {
      foreach (var route in routes)
      {
        _routePrinter.LoadEditor(route);

        // Uninitialised routes are printed without a streams section.
        if (route.ActivityStatus != Route.Activity.Uninitialised)
        {
          Console.WriteLine(@"Streams for UID {0}:", route.RuntimeUid);
          // Streams from every entry of SaveActionAndJoinDirectory are flattened into one listing
          // per route.
          _streamPrinter.JoinVector(route.SaveActionAndJoinDirectory.SelectMany(p => p.Streams));
        }

        Console.WriteLine();
      }
    }
    #endregion List
  }
}

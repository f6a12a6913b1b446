/*
 * Implements a console command that unmakes routes through the routing server. Unless the all
 * switch is given, routes are narrowed by client, source, destination and then a list of IDs. A
 * value that can't be resolved prints a message and stops the command, and the client defaults to
 * the local host when none is given. After the user confirms, the unmaking runs on a background
 * task, so the command returns at once. The server's per-route results are then reported as
 * failure lines and a count of successes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
  internal sealed class RouteUnmakeCommand
  {
    /// <summary>
    /// The server that performs the unmaking; it is supplied by the caller and used only from the
    /// background task.
    /// </summary>
    readonly RoutingServer server;

    public RouteUnmakeCommand (RoutingServer server)
    {
      this.server = server;
    }

    public Cmd Command
    {
      get
      {
        // The argument array is rebuilt each time Command is read.
        return new Cmd ("UNMAKE", "Unmake routes.", this.OnUnmake,
        [
          new OptionalArgument ("ID", "The IDs of the routes to unmake (separated by commas)"),

          new SwitchValueArgument ('s', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),

          new SwitchValueArgument ('d', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),

          new SwitchValueArgument ('c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),

          new SwitchArgument ('a', "all", "Unmake all routes; ignores all other flags"),
        ]);
      }
    }

    void OnUnmake (UserArgumentValues userArg)
    {
      try
      {
        IEnumerable<Route> foundRoutes = RouteDatabase.Instance.All;

        // The all switch skips FilterRoutes entirely, so neither the local-client default nor any
        // other filter applies.
        if (!userArg.ArgumentIsPresent ("all"))
        {
          foundRoutes = FilterRoutes (foundRoutes, userArg);

          // A null result means a filter has already printed why it stopped, so nothing more is
          // written.
          if (foundRoutes == null)
            return;
        }

        // The routes are materialized here, so the confirmation, the preview and the background
        // task all work on the same fixed set.
        Route[] routes = foundRoutes.ToArray ();

        if (routes.Length == 0)
        {
          Console.WriteLine ($" No routes found.");
          return;
        }

        if (!ConfirmUnmake (routes))
          return;

        // The task is not awaited: OnUnmake returns once it is queued, and the task's own catch
        // prints its exceptions because the outer catch never sees them.
        Task.Run
        (
          () =>
          {
            try
            {
              // The debug name is set for this work and cleared in finally, whether or not
              // unmaking throws.
              ThreadManager.AddAndSetDebugName ("Unmake Routes from Terminal");
              UnmakeRoutes (routes);
            }
            catch (Exception ex)
            {
              Console.WriteLine ($" Unmake Routes from Terminal: {ex}");
            }
            finally
            {
              ThreadManager.ClearDebugName ();
            }
          }
        );
      }
      catch (Exception ex)
      {
        Console.WriteLine ($" Encountered an error unmaking route(s): {ex.Message}.");
      }
    }

    IEnumerable<Route> FilterRoutes (IEnumerable<Route> routes, UserArgumentValues userArg)
    {
      // A count of zero means no argument at all was given. Without this check, the local-client
      // default in FilterByClient would select every route whose client is the local host.
      if (userArg.SuppliedCount == 0)
      {
        Console.WriteLine (" Supply some switched argument values (e.g. source, client) or specify -a for all.");
        return null;
      }

      // Each step returns null after printing why it failed, which ends the chain at that point.
      routes = FilterByClient (routes, userArg);

      if (routes == null)
        return null;

      routes = FilterBySource (routes, userArg);

      if (routes == null)
        return null;

      routes = FilterByDestination (routes, userArg);

      if (routes == null)
        return null;

      routes = FilterById (routes, userArg);

      if (routes == null)
        return null;

      return routes;
    }

    /// <summary>
    /// Keeps only listed IDs that also passed the earlier filters. Tokens that are not numbers, or
    /// IDs with no matching route, are dropped silently; a repeated ID adds its route once.
    /// </summary>
    static IEnumerable<Route> FilterById (IEnumerable<Route> routes, UserArgumentValues userArg)
    {
      if (!userArg.GetValueForArgument ("ID", out string idString))
        return routes;

      List<Route> validatedRoutes = [];
      // The earlier deferred filters are materialized once, so each ID lookup scans an array
      // instead of running them again.
      Route[] validatedArray = routes.ToArray ();

      // Splitting on both separators yields empty tokens for input such as "3, 4", which becomes
      // "3", "" and "4"; the empty token fails to parse and is skipped.
      foreach (string id in idString.Split (' ', ','))
      {
        if (uint.TryParse (id, out uint runtimeUid))
        {
          Route validatedMatch = validatedArray.FirstOrDefault (r => r.RuntimeUid == runtimeUid);

          if (validatedMatch != null)
            validatedRoutes.Add (validatedMatch);
        }
      }

      return validatedRoutes.Distinct ();
    }

    IEnumerable<Route> FilterByClient (IEnumerable<Route> routes, UserArgumentValues userArg)
    {
      HostID clientId;

      if (userArg.GetValueForArgument ("client", out string client))
      {
        // The client text is resolved as a domain name, and resolution counts as failed when no
        // host ID is set, which differs from the IsFullyMasked test used for source and
        // destination.
        clientId = NetManager.Instance.Domains.Resolve (new DomainName (client), default (NetworkTypes.RoutingAssignerArgs.IoStyle)).HostID;

        if (!clientId.IsSet)
        {
          Console.WriteLine ($" Failed to resolve client '{client}'.");
          return null;
        }
      }
      else
      {
        // With no client value the filter still applies, limiting unmaking to routes whose client
        // is the local host.
        clientId = NetManager.Instance.LocalId;
      }

      return routes.OfClient (clientId);
    }

    IEnumerable<Route> FilterBySource (IEnumerable<Route> routes, UserArgumentValues userArg)
    {
      if (!userArg.GetValueForArgument ("source", out string src))
        return routes;

      Address srcAddress = NetManager.Instance.Domains.Resolve (new DomainName (src), default (NetworkTypes.RoutingAssignerArgs.IoStyle));

      // A fully masked address counts as unresolved; returning null stops FilterRoutes and so the
      // whole command.
      if (srcAddress.IsFullyMasked)
      {
        Console.WriteLine ($" Failed to resolve source domain '{src}'");
        return null;
      }

      return routes.WithinDomain (srcAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
    }

    IEnumerable<Route> FilterByDestination (IEnumerable<Route> routes, UserArgumentValues userArg)
    {
      if (!userArg.GetValueForArgument ("destination", out string dst))
        return routes;

      Address dstDomain = NetManager.Instance.Domains.Resolve (new DomainName (dst), default (NetworkTypes.RoutingAssignerArgs.IoStyle));

      if (dstDomain.IsFullyMasked)
      {
        Console.WriteLine ($" Failed to resolve destination domain '{dst}'");
        return null;
      }

      return routes.WithinDomain (dstDomain, NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);
    }

    bool ConfirmUnmake (Route[] routes)
    {
      // Keeps prompting until "y", "n" or end of input. Input is compared exactly, so "Y" or "yes" counts as
      // invalid.
      while (true)
      {
        Console.WriteLine ($" Unmake {routes.Length} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...");

        string response = Console.ReadLine ();

        switch (response)
        {
          case "y":
            return true;
          case null:
          case "n":
            Console.WriteLine (" Aborting 'unmake'.");
            return false;
          case "p":
            // The preview prints diagnostic strings for the selected routes and then loops back to
            // ask again.
            IEnumerable<string> strings = routes.BuildDiagnosticStrings ();

            foreach (string output in strings)
            {
              Console.WriteLine (output);
            }

            Console.WriteLine ();
            continue;
          default:
            Console.WriteLine (" Invalid input...");
            Console.WriteLine ();
            continue;
        }
      }
    }

    void UnmakeRoutes (IEnumerable<Route> routes)
    {
      // Each route maps to its outcome. The failures are printed first, then the number of entries
      // equal to Result.Ok.
      Dictionary<Route, Result> results = server.UnmakeRoutes (routes, "UnmakeRoutes");

      ReportFailures (results);

      Console.WriteLine ($" Unmade {results.Where (r => r.Value == Result.Ok).Count ()} route(s).");
    }

    /// <summary>
    /// Prints one line for each entry whose result is not Ok, showing the route's string form and
    /// the result value.
    /// </summary>
    static void ReportFailures (Dictionary<Route, Result> results)
    {
      foreach (KeyValuePair<Route, Result> result in results.Where (r => r.Value != Result.Ok))
      {
        Console.WriteLine ($" Failed to unmake {result.Key}: {result.Value}.");
      }
    }
  }
}

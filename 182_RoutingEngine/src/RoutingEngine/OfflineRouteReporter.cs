/*
 * Collects external routes that are still uninitialised, grouped under each remote server that is
 * not ready, along with any recorded failure reason, and later turns them into status bar
 * warnings. TrackRoute is called for each route and its creation record and fills the two
 * dictionaries. ReportOfflineRoutes then reports everything collected and clears both, so each
 * batch of tracking should be followed by one report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine {
  internal class OfflineRouteReporter {
    // map from server to offline routes
    private readonly Dictionary<string, HashSet<OfflineRoute>> offlineRoutesByServer;

    // map from offline route to its status description
    private readonly Dictionary<OfflineRoute, string> offlineRouteReasons;

    public OfflineRouteReporter() {
      this.offlineRoutesByServer = new Dictionary<string, HashSet<OfflineRoute>>();
      this.offlineRouteReasons = new Dictionary<OfflineRoute, string>();
    }

    internal void TrackRoute(Route route, RouteCreationRecord record) {
      var source = record.AddressedRoutesSpecifier.Sources.FirstOrDefault();
      var destination = record.AddressedRoutesSpecifier.Destinations.FirstOrDefault();

      // Only the first source and the first destination of the specifier are used; a specifier
      // missing either one is ignored.
      if (source == default(Address) || destination == default(Address)) {
        return;
      }

      // A route is only considered if the database still holds a route for this pair and the route
      // is external.
      if (RouteDatabase.Instance.GetRoute(source, destination) != null && route.IsExternalRoute()) {
        string reason;
        switch (route.ActivityStatus) {
        case Route.Activity.Uninitialised:
          // Each end on a different offline server adds the route to that server's set, so a route
          // can be listed under two servers; null names are skipped.
          foreach (var server in GetOfflineServerNames(source, destination).WhereNotNull()) {
            if (!this.offlineRoutesByServer.ContainsKey(server)) {
              this.offlineRoutesByServer[server] = new HashSet<OfflineRoute>();
            }
            this.offlineRoutesByServer[server].Add(new OfflineRoute(source, destination));
          }

          if (Singleton<RouteFailureReasons>.Instance.TryGetReason(record.AddressedRoutesSpecifier, out reason)) {
            this.offlineRouteReasons[new OfflineRoute(source, destination)] = reason;
          }
          return;
        // An active route that this console does not own is warned about straight away rather than
        // collected.
        case Route.Activity.Active:
          if (!route.IsLocallyOwned()) {
            StatusBar.SendMessage(
                                  new WarningMsgEventArgs($"Route {route.ToDecoratedString()} is not owned by this console"));
          }
          return;
        }
      }
    }

    public void ReportOfflineRoutes() {
      foreach (var server in offlineRoutesByServer) {
        foreach (var offlineRoute in offlineRoutesByServer[server.Key]) {
          if (offlineRouteReasons.TryGetValue(offlineRoute, out var reason)) {
            ReportOfflineRoute(offlineRoute, reason);
            // Removing the reason stops the second loop from reporting it again, so a route listed
            // under a second server gets the plain message there.
            offlineRouteReasons.Remove(offlineRoute);
          } else {
            StatusBar.SendMessage(new WarningMsgEventArgs($"Route offline: {offlineRoute}"));
          }
        }

        StatusBar.SendMessage(
                              new WarningMsgEventArgs("Some routes were not initialised because " + server.Key +
                                                      " is offline"));
      }

      // Any reasons left belong to routes with no offline server found, for example when both ends
      // are local or ready.
      foreach (var entry in offlineRouteReasons) {
        ReportOfflineRoute(entry.Key, entry.Value);
      }

      offlineRoutesByServer.Clear();
      offlineRouteReasons.Clear();
    }

    private static void ReportOfflineRoute(OfflineRoute offlineRoute, string reason) {
      StatusBar.SendMessage(new WarningMsgEventArgs($"Route offline ({reason}): {offlineRoute}"));
    }

    private static IEnumerable<string> GetOfflineServerNames(params Address[] addresses) {
      foreach (var address in addresses) {
        // The local host is never treated as offline, and IsServerOnline is not called for it.
        if (address.HostID.Equals(RouteHelpers.GetLocalHostId()) || IsServerOnline(address.HostID, out var serverName)) {
          continue;
        }

        yield return serverName;
      }
    }

    /// <summary>
    /// The name is set even when the host is online. A host with no known domain counts as offline.
    /// </summary>
    private static bool IsServerOnline(HostID hostId, out string serverName) {
      var hostAddress = new Address(hostId);
      var domainName = NetManager.Instance.Domains.Lookup(hostAddress);
      serverName = domainName.ToString();

      var domain = NetManager.Instance.Domains.GetDomain(hostAddress);
      return domain != null && domain.NetStatus == NetworkStatus.Ready;
    }
  } //OfflineRouteReporter
}

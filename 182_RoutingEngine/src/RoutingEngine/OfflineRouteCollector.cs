using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Convenience class to gather up route failures involving offline endpoints,
	/// so we can provide a useful error message instead of &quot;1 route not added&quot;.
	/// </summary>
	class OfflineRouteCollector
	{
		private readonly Dictionary<string, HashSet<AddressPair>> offlineRoutesByHost;

		/// <summary>
		/// Constructor.
		/// </summary>
		public OfflineRouteCollector()
		{
			offlineRoutesByHost = new Dictionary<string, HashSet<AddressPair>>();
		}

		/// <summary>
		/// If a route between the given endpoints exists, the <see cref="Route"/>
		/// is external, and has <see cref="Route.Activity.Uninitialised"/> state,
		/// add the pair of addresses to a per-host list of uninitialised routes.
		/// </summary>
		/// <param name="route">The <see cref="Route"/> to check.</param>
		/// <param name="creationInfo">Parameters to check against the <see cref="Route"/>'s endpoints.</param>
		internal void CheckRoute(Route route, RouteCreationInfo creationInfo)
		{
			var fromID = creationInfo.AddressedRoutesSpecifier.Sources.FirstOrDefault();
			var toID = creationInfo.AddressedRoutesSpecifier.Destinations.FirstOrDefault();

			// Don't put empty routes in the list
			if (fromID == default(Address) || toID == default(Address))
				return;

			// Only routes that already exist are considered
			if (creationInfo.RoutingContext.Routes.GetRoute(fromID, toID) == null)
				return;

			// Internal routes are never reported, and states other than Uninitialised and Active
			// are ignored.
			if (RouteHelpers.IsExternalRoute(route)) {
				switch (route.ActivityStatus) {
				case Route.Activity.Uninitialised:
					foreach (string netID in GetOfflineHostNames(fromID, toID).WhereNotNull()) {
						if (!this.offlineRoutesByHost.ContainsKey(netID)) {
							this.offlineRoutesByHost[netID] = new HashSet<AddressPair>();
						}
						// A route with both ends offline is listed under each host; the HashSet
						// holds AddressPair by reference, so duplicate pairs are not merged.
						this.offlineRoutesByHost[netID].Add(new AddressPair(fromID, toID));
					}
					break;
				case Route.Activity.Active:
					if (!RouteHelpers.IsLocallyOwned(route))
						StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Route {0} is not owned by this console", route.ToDecoratedString(NetManager.Instance, DecoratedStringFlags.ShowTypes))));
					break;
				}
			}
		}

		/// <summary>
		/// Print a message for each <see cref="Route"/> which was not added or inited owing to
		/// not being able to configure one or more <see cref="Streaming.StreamingNode"/>s, a <see cref="Route"/> the
		/// <see cref="Streaming.StreamingNode"/> belonged to, or both offline.
		/// </summary>
		public void ReportOfflineRoutes()
		{
			// Each host's routes are listed first, followed by one summary line for that host.
			foreach (var pair in offlineRoutesByHost) {
				foreach (AddressPair route in offlineRoutesByHost[pair.Key]) {
					StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Route offline: {0}", route)));
				}
				StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Some routes were not initialised because {0} is offline", pair.Key)));
			}
			// Reset the collection for the next time
			offlineRoutesByHost.Clear();
		}

		/// <summary>
		/// Returns the name of the host of each supplied <see cref="Address"/> that is not
		/// <see cref="NetworkStatus.Online"/>.
		/// </summary>
		/// <remarks>
		/// This function skips <see cref="Address"/>es from <paramref name="addresses"/>
		/// that are local to this console.
		/// </remarks>
		/// <param name="addresses">List of <see cref="Address"/>es to check.</param>
		/// <returns>An enumerator returning the name of each offline remote host.</returns>
		private static IEnumerable<string> GetOfflineHostNames(params Address[] addresses)
		{
			foreach (Address address in addresses) {
				string name;
				HostID hostID = address.HostID;
				// Local endpoints are never reported as offline, whatever their domain status.
				if (!hostID.Equals(RouteHelpers.GetLocalHostId()) && !IsHostOnline(address.HostID, out name))
					yield return name;
			}
		}

		/// <summary>
		/// Convenience function to check if a host is offline and return its name.
		/// </summary>
		/// <remarks>
		/// This function only considers a machine offline if the corresponding domain
		/// is not <see cref="NetworkStatus.Online"/>.
		/// </remarks>
		/// <param name="hostID">The <see cref="HostID"/> of the remote <see cref="Address"/>.</param>
		/// <param name="name">The name of the host.</param>
		/// <returns><c>true</c> if the host is currently online, <c>false</c> otherwise.</returns>
		private static bool IsHostOnline(HostID hostID, out string name)
		{
			var address = new Address(hostID);
			// The name is looked up before the status check, so it is set even when the host is
			// online.
			name = NetManager.Instance.Domains.Lookup(address).ToString();

			var domain = NetManager.Instance.Domains.GetDomain(address);
			// A domain missing from the table counts as offline.
			return domain != null && domain.NetStatus == NetworkStatus.Online;
		}
	}
}

/*
 * Gathers external routes whose setup is waiting on offline hosts, and reports them on the status
 * bar. PublishLine takes the first source and destination of a scope's specifier and skips routes
 * no longer in the routing context. For an uninitialised external route, it records an entry under
 * the domain name of each offline non-local host. For an active external route that is not locally
 * owned, it warns at once. RebuildServer later emits one warning per recorded route plus one per
 * domain, then empties the table, so each call reports only what was gathered since the previous
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	#region NodeLoaderMethodTree Class

	internal class NodeLoaderMethodTree
	{
		/// <summary>
		/// Keyed by domain name. TextFileCollectionMethodTree does not override Equals, so each set
		/// compares entries by reference, and recording the same address pair twice keeps both
		/// entries.
		/// </summary>
		private readonly Dictionary<string, HashSet<TextFileCollectionMethodTree>> _offlineRoutes;

		public NodeLoaderMethodTree()
		{
			_offlineRoutes = new Dictionary<string, HashSet<TextFileCollectionMethodTree>>();
		}

		internal void PublishLine(Route route, AspectScopeMethodTree scope)
		{
			Address sourceAddress = scope.AddressedRoutesSpecifier.Sources.FirstOrDefault();
			Address destAddress = scope.AddressedRoutesSpecifier.Destinations.FirstOrDefault();
			// An empty source or destination list yields default(Address), which ends the call
			// without recording anything.
			if ( sourceAddress == default(Address) || destAddress == default(Address) )
				return;

			if ( scope.RoutingContext.Routes.GetRoute(sourceAddress, destAddress) == null )
				return; // abort if route got removed in the meantime (race condition!)

			if ( route.IsExternalRoute() )
			{
				switch ( route.ActivityStatus )
				{
					case Route.Activity.Uninitialised:
						// Both addresses are checked, and null names are filtered out. For
						// example, if source and destination both sit in the same offline domain,
						// two separate entries are added under that one name.
						foreach ( string hostName in GetOfflineHostNames(sourceAddress, destAddress).WhereNotNull() )
						{
							if ( !_offlineRoutes.ContainsKey(hostName) )
								_offlineRoutes[hostName] = new HashSet<TextFileCollectionMethodTree>();
							_offlineRoutes[hostName].Add(new TextFileCollectionMethodTree(sourceAddress, destAddress));
						}
						break;
					case Route.Activity.Active:
						if ( !route.IsLocallyOwned() )
							StatusBar.SendMessage(new PRIRORA.NetworkTypes.WarningMsgEventArgs("Route "
								+ route.ToDecoratedString(NetManager.Instance, DecoratedStringFlags.ShowHostName) 
								+ " is not owned by this console",
								PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long, default(Guid)));
						break;
				}
			}
		}

		public void RebuildServer()
		{
			foreach ( var kv in _offlineRoutes )
			{
				foreach ( var rt in _offlineRoutes[kv.Key] )
				{
					StatusBar.SendMessage(new PRIRORA.NetworkTypes.WarningMsgEventArgs(
						string.Format("Route offline: {0}", rt),
						PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long, default(Guid)));
				}
				StatusBar.SendMessage(new PRIRORA.NetworkTypes.WarningMsgEventArgs(
					"Some routes were not initialised because " + kv.Key + " is offline",
					PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long, default(Guid)));
			}
			_offlineRoutes.Clear();
		}

		private static IEnumerable<string> GetOfflineHostNames(params Address[] addresses)
		{
			foreach ( var addr in addresses )
			{
				var hostId = addr.HostID;
				// The local host is never reported. domainName is only yielded when
				// IsDomainOffline returned true.
				if ( hostId.Equals(RouteHelpers.GetLocalHostId())
					|| !IsDomainOffline(addr.HostID, out string domainName) )
					continue; // all fine
				yield return domainName;
			}
		}

		private static bool IsDomainOffline(HostID hostId, out string domainName)
		{
			// get the domain and test the state
			Address address = new Address(hostId);
			DomainName name = NetManager.Instance.Domains.Lookup(address);
			// The out name is filled before the status test, so it is set even when the domain is
			// online or unknown.
			domainName = name.ToString();

			PRIRORA.SolraLor.Domains.Domain domain = NetManager.Instance.Domains.GetDomain(address);
			// A domain that GetDomain cannot find counts as online.
			return domain != null && domain.NetStatus == NetworkStatus.Offline;
		}
	}

	#endregion NodeLoaderMethodTree Class
}

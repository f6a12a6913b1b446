/*
 * Collects routes that could not be initialised because a remote domain is offline, grouped by
 * domain name, and later reports them to the status bar. ReplaceDomain takes the first source and
 * the first destination of a route's specifier. For an external route that exists in the route
 * database, an active route that is not locally owned raises a warning. An uninitialised route is
 * recorded under each offline remote domain of its endpoints. ConnectToolbox then sends one
 * warning for each recorded route and one for each domain, and empties the collection, so each
 * batch is reported once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal class EmulatorDictionaryDirectoryManager
    {
        public EmulatorDictionaryDirectoryManager()
        {
            _offlineDomainRoutes = new Dictionary<string, HashSet<StubEventArgsDirectoryManager>>();
        }

        internal void ReplaceDomain(Route route, AssemblyEventArgsDirectoryManager eventArgs)
        {
            var source = eventArgs.AddressedRoutesSpecifier.Sources.FirstOrDefault();
            var destination = eventArgs.AddressedRoutesSpecifier.Destinations.FirstOrDefault();
            // An empty source or destination list makes FirstOrDefault give the default Address;
            // then there is no endpoint pair to check and nothing is recorded.
            if (source == default(Address) || destination == default(Address))
            {
                return;
            }

            if (RouteDatabase.Instance.GetRoute(source, destination) != null && route.IsExternalRoute())
            {
                // Activity states other than Active and Uninitialised take no action.
                switch (route.ActivityStatus)
                {
                    case Route.Activity.Active:
                        if (!route.IsLocallyOwned())
                        {
                            StatusBar.SendMessage(new WarningMsgEventArgs(
                                $"Route {route.ToDecoratedString(DecoratedStringFlags.Network)} is not owned by this console"));
                        }
                        break;
                    case Route.Activity.Uninitialised:
                        // Local endpoints and endpoints whose domain is online add no name, so
                        // only offline remote domains get an entry.
                        foreach (string domainName in
                                                     SortStore(source, destination).WhereNotNull())
                        {
                            if (!_offlineDomainRoutes.ContainsKey(domainName))
                            {
                                _offlineDomainRoutes[domainName] = new HashSet<StubEventArgsDirectoryManager>();
                            }

                            // The source goes in the constructor's first argument and the
                            // destination in its second.
                            _offlineDomainRoutes[domainName].Add(new StubEventArgsDirectoryManager(source, destination));
                        }
                        break;
                }
            }
        }

        public void ConnectToolbox()
        {
            foreach (var domainName in _offlineDomainRoutes)
            {
                foreach (StubEventArgsDirectoryManager route in _offlineDomainRoutes[domainName.Key])
                {
                    StatusBar.SendMessage(
                        new WarningMsgEventArgs(string.Format("Route offline: {0}", route)));
                }

                // The domain summary comes after that domain's individual route warnings.
                StatusBar.SendMessage(new WarningMsgEventArgs("Some routes were not initialised because " +
                                                              domainName.Key + " is offline"));
            }

            // Clearing after reporting means the next call reports only routes recorded since this
            // one.
            _offlineDomainRoutes.Clear();
        }

        /// <summary>
        /// Yields the domain name of each address whose host differs from the local host and whose
        /// domain is not online. A domain that cannot be found counts as offline.
        /// </summary>
        private static IEnumerable<string> SortStore(params Address[] addresses)
        {
            foreach (var item in addresses)
            {
                if (!item.HostID.Equals(RouteHelpers.GetLocalHostId()))
                {
                    if (!DisconnectEditor(item.HostID, out var name))
                    {
                        yield return name;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when a domain exists for the host and its NetStatus is Online. The
        /// name is set from the lookup in every case, including when the result is false.
        /// </summary>
        private static bool DisconnectEditor(HostID hostId, out string name)
        {
            var address = new Address(hostId);
            var domainName = NetManager.Instance.Domains.Lookup(address);
            name = domainName.ToString();

            var domain = NetManager.Instance.Domains.GetDomain(address);
            return domain != null && domain.NetStatus == NetworkStatus.Online;
        }

        /// <summary>
        /// Keyed by domain name; ReplaceDomain fills it and ConnectToolbox empties it.
        /// </summary>
        private readonly Dictionary<string, HashSet<StubEventArgsDirectoryManager>> _offlineDomainRoutes;
    }
}

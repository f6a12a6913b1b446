/*
 * Collects warnings about routes that could not start because a host was offline, and sends them
 * to the status bar in one batch. RecordRouteStatus is called per route attempt. An Active
 * external route that is not owned locally is warned about at once. An Uninitialised one is filed
 * under each offline host's description, and any status text from rebuilding the selection is also
 * stored. SendStatusMessages then sends one message per route, a summary per offline host and any
 * leftover status texts, and it clears both collections so the next batch starts empty.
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
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace PRIRORA.RoutingEngine
{
    internal class StatusMessageGenerator
    {
        public StatusMessageGenerator()
        {
            _statusMessages = new Dictionary<string, HashSet<RouteName>>();
            _messageTemplates = new Dictionary<RouteName, string>();

        }

        internal void RecordRouteStatus(Route route, ConnectionLayoutMakingInformation connectionLayout)
        {
            // Only the first source and first destination are used; if either is missing, the
            // default address comes back and nothing is recorded.
            var source = connectionLayout.AddressedRoutesSpecifier.Sources.FirstOrDefault();
            var destination = connectionLayout.AddressedRoutesSpecifier.Destinations.FirstOrDefault();
            if (source == default(Address) || destination == default(Address))
            {
                return;
            }

            // Nothing is recorded unless the database already holds a route between this source
            // and destination and the route is external.
            bool withinExistingRoute = (RouteDatabase.Instance.GetRoute(source, destination) != null);

            if (withinExistingRoute && route.IsExternalRoute())
            {
                switch (route.ActivityStatus)
                {
                    case Route.Activity.Uninitialised:
                        string status;
                        // Each non-local host among the source and destination that is not online
                        // adds this route to the set under that host's description, so a route can
                        // be listed under two keys.
                        foreach (string offlineSlave in WhereOffline(source, destination).WhereNotNull())
                        {
                            if (!_statusMessages.ContainsKey(offlineSlave))
                            {
                                _statusMessages[offlineSlave] = new HashSet<RouteName>();
                            }
                            _statusMessages[offlineSlave].Add(new RouteName(source, destination));
                        }

                        // The status text is stored only when RebuildSelection returns true, and
                        // it replaces any earlier text for the same route.
                        if (Singleton<ImageManagerDriveConverter>.Instance.RebuildSelection(connectionLayout.AddressedRoutesSpecifier, out status))
                        {
                            _messageTemplates[new RouteName(source, destination)] = status;
                        }

                        break;
                    case Route.Activity.Active:
                        // Other activity states add nothing.
                        if (!route.IsLocallyOwned())
                        {
                            StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Route {0} is not owned by this console", route.ToDecoratedString()), MsgAssignerArgs.StatusMessageDuration.Long));
                        }
                        break;
                }
            }
        }

        public void SendStatusMessages()
        {
            foreach (KeyValuePair<string, HashSet<RouteName>> kvp in _statusMessages)
            {
                foreach (RouteName offlineRoute in _statusMessages[kvp.Key])
                {
                    string status; 
                    // Removing the template here stops the later loop from sending it again. If a
                    // route sits under two hosts, the first host sends the templated message and
                    // the second falls back to the plain "Route offline" text.
                    if (_messageTemplates.TryGetValue(offlineRoute, out status))
                    {
                        SendOfflineMessage(offlineRoute, status);
                        _messageTemplates.Remove(offlineRoute);
                    }
                    else
                    {
                        StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Route offline: {0}", offlineRoute), MsgAssignerArgs.StatusMessageDuration.Long));
                    }

                }
                // One summary follows each host's route messages.
                StatusBar.SendMessage(new WarningMsgEventArgs("Some routes were not initialised because " + kvp.Key + " is offline", MsgAssignerArgs.StatusMessageDuration.Long));
            }
            // The templates still left here belong to routes not filed under any offline host.
            foreach (KeyValuePair<RouteName, string> keyValuePair in _messageTemplates)
            {
                SendOfflineMessage(keyValuePair.Key, keyValuePair.Value);
            }
            _statusMessages.Clear();
            _messageTemplates.Clear();
        }

        private static void SendOfflineMessage(RouteName offlineRoute, string status)
        {
            StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Route offline ({0}): {1}", status, offlineRoute), MsgAssignerArgs.StatusMessageDuration.Long));
        }

        /// <summary>
        /// Lazily yields a description for each address whose host is neither the local host nor
        /// online.
        /// </summary>
        private static IEnumerable<String> WhereOffline(params Address[] addresses)
        {
            foreach (Address address in addresses)
            {
                var hostId = address.HostID;
                string offlineReason;
                if (!hostId.Equals(RouteHelpers.GetLocalHostId()) && !IsOnline(address.HostID, out offlineReason))
                {
                    yield return offlineReason;
                }
            }
        }

        /// <summary>
        /// The out value is always set to the lookup result's string form, even when the host is
        /// online. True is returned only when a domain is found and its status is Online.
        /// </summary>
        private static bool IsOnline(HostID hostId, out string offlineReason)
        {
            var address = new Address(hostId);
            var host = NetManager.Instance.Domains.Lookup(address);
            offlineReason = host.ToString();
            Domain domain = NetManager.Instance.Domains.GetDomain(address);
            return domain != null && domain.NetStatus == NetworkStatus.Online;
        }
        
        /// <summary>
        /// Maps each offline host's description to the routes it stopped; a set, so recording the
        /// same route twice keeps one entry.
        /// </summary>
        private readonly Dictionary<string, HashSet<RouteName>> _statusMessages;
        /// <summary>
        /// Status text from RebuildSelection per route, sent with that route's offline message.
        /// </summary>
        private readonly Dictionary<RouteName, string> _messageTemplates;
    }

}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using System.ServiceModel;

namespace Project
{
    /// <summary>
    /// This stores all the remote clients
    /// </summary>
    internal class ProxyClientCollection
    {
        #region Private Members

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyClientConnections", SourceLevels.Warning);                      //!< The source of trace events for this instance

        /// <summary>
        /// Proxies of any other component type are rejected by AddProxyClient.
        /// </summary>
        private readonly HashSet<ComponentType> clientAssignments = new HashSet<ComponentType>()
        {
            ComponentType.AUDIOSERVER,
            ComponentType.CONFIG,
            ComponentType.TAGSERVER,
            ComponentType.EMULATOR
        };

        /// <summary>
        /// Keyed by the proxy's UniqueId; a second add with the same id replaces the old proxy.
        /// </summary>
        private readonly Dictionary<Guid, ProxyClient> activators = new Dictionary<Guid, ProxyClient>();     //!< The remote clients
        #endregion  // end of Private Members


        public event EventHandler OnProxyClientAdded;
        public event EventHandler OnProxyClientRemoved;
        public event EventHandler OnProxyClientCommsDown;

        /// <summary>
        /// Retrieves the remote client for a callback (which includes the Guid)
        /// </summary>
        /// <param name="siteUid">The Guid for the remote client</param>
        /// <returns>The remote client</returns>
        public ProxyClient GetProxyClientFromGuid(Guid siteUid)
        {
            // A linear search over the values, which returns null when the id is unknown.
            var c = activators.Values.FirstOrDefault(x => x.UniqueId == siteUid);

            trace.TraceEvent(TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", (c != null) ? (c.Details.ToString()) : ("null"));

            return c;

        }   // end of GetProxyClientFromGuid


        /// <summary>
        /// Gets the full list of connected clients
        /// </summary>
        /// <returns>A list of remote clients</returns>
        public List<ProxyClient> GetProxyClientCollection()
        {
            // Leaves out proxies whose comms are not ready or that have no data assignment; use
            // GetAllClientProxies for every proxy.
            return activators.Values.Where(x => x.CommsReady && x.Details.AssignedToData()).ToList();

        }   // end of GetProxyClientCollection

        /// <summary>
        /// Gets all client proxies
        /// </summary>
        public List<ProxyClient> GetAllClientProxies()
        {
            return activators.Values.ToList();
        }


        /// <summary>
        /// Gets the remote clients with the supplied IP address
        /// </summary>
        /// <param name="ipAddress">The IP address to search for</param>
        /// <returns>The remote clients with that IP</returns>
        public List<ProxyClient> ProxyClientsWithIp(string ipAddress)
        {
            return activators.Values.Where(x => x.Details.IpAddress == ipAddress).ToList();

        }   // end of ProxyClientsWithIp


        /// <summary>
        /// Called when we receive notification that the comms with our server (with the passed in channel) is down
        /// </summary>
        /// <param name="chan">communication channel with the server</param>
        public void FireProxyClientCommsDown(IContextChannel chan)
        {
            // Only network proxies own a channel; matching uses reference equality on the channel
            // object.
            var proxyClient = activators.Values.OfType<AssistantTreeMemoryResolver>().FirstOrDefault(pc => (object)pc.JoinVector == chan);
            if (proxyClient != null)
            {
                proxyClient.CancelAnyCurrentRequest();
                CallProxyClientChangeEvent(OnProxyClientCommsDown, proxyClient);
            }
            // Reading chan.SessionId throws if chan is null.
            trace.TraceEvent(TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}", chan.SessionId, (proxyClient != null) ? (proxyClient.Details.ToString()) : ("null (not found)"));
        }   // end of FireProxyClientCommsDown

        /// <summary>
        /// Removes the remote client with the supplied Guid (when disconnected, probably - don't need to send any failure messages)
        /// </summary>
        /// <param name="uniqueId">ID of the client to remove</param>
        public void RemoveProxyClientWithGuid(Guid uniqueId)
        {
            ProxyClient proxyClient;

            if (activators.TryGetValue(uniqueId, out proxyClient))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}", uniqueId, proxyClient.Details);
                // Pending requests are cancelled before the event fires and disposal happens only
                // after listeners have seen the proxy, so handlers may still read it.
                proxyClient.CancelAnyCurrentRequest();
                activators.Remove(uniqueId);
                CallProxyClientChangeEvent(OnProxyClientRemoved, proxyClient);
                proxyClient.Dispose();
            }
            else
            {
                trace.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", uniqueId);
            }
        }   // end of RemoveProxyClientWithGuid

        /// <summary>
        /// Removes all non-local network client proxies
        /// </summary>
        public void RemoveAllNetworkClients()
        {
            // ToList takes a copy, because RemoveProxyClientWithGuid changes the dictionary during
            // the loop.
            List<AssistantTreeMemoryResolver> remoteClients = activators.Values.OfType<AssistantTreeMemoryResolver>().ToList();

            trace.TraceEvent(TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", remoteClients.Count);
            foreach (var client in remoteClients)
            {
                if (!client.Details.IsLocal)
                {
                    RemoveProxyClientWithGuid(client.UniqueId);
                }
            }

        }   // end of RemoveAllNetworkClients

        /// <summary>
        /// Does a Console write of each client proxy object, on-screen display use only
        /// </summary>
        internal void PrintListElements()
        {
            foreach (var proxyClient in GetAllClientProxies())
            {
                Console.WriteLine("{0} {1}", (proxyClient is TreeNodeSerializerMemoryResolver) ? ("AppLocal") : ("Network "), proxyClient.ToString());
            }
        }

        /// <summary>
        /// Add the remote client if it hasn't already been added
        /// </summary>
        /// <param name="newProxyClient">The new remote client</param>
        internal void AddProxyClient(ProxyClient newProxyClient)
        {
            if (!IsClientAssigned(newProxyClient))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet", newProxyClient.Details.Type);
                return;
            }

            // Re-adding the same id disposes the old proxy, and listeners get another
            // OnProxyClientAdded with no remove event in between.
            if (activators.ContainsKey(newProxyClient.UniqueId))
            {
                var oldProxyClient = activators[newProxyClient.UniqueId];
                trace.TraceEvent(TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}", oldProxyClient);
                oldProxyClient.CancelAnyCurrentRequest();
                oldProxyClient.Dispose();
            }
            activators[newProxyClient.UniqueId] = newProxyClient;

            trace.TraceEvent(TraceEventType.Information, 0, "AddProxyClient called with client {0}", newProxyClient.Details);
            CallProxyClientChangeEvent(OnProxyClientAdded, newProxyClient);

        }   // end of AddProxyClient


        #region Private Methods

        /// <summary>
        /// Gets whether the client is of a type this collection deals with
        /// </summary>
        /// <param name="proxyClient">The client to check</param>
        /// <returns>True if the client type is handled</returns>
        private bool IsClientAssigned(ProxyClient proxyClient)
        {
            return clientAssignments.Contains(proxyClient.Details.Type);

        }   // end of IsClientAssigned

        /// <summary>
        /// Sends out notification that the specified ProxyClient has changed (i.e. joined or left)
        /// </summary>
        /// <param name="eventHandler">The EventHandler to call with the args</param>
        /// <param name="proxyClient">The remote client</param>
        private void CallProxyClientChangeEvent(EventHandler eventHandler, ProxyClient proxyClient)
        {
            if (eventHandler == null)
            {
                return;
            }
            foreach (EventHandler handler in eventHandler.GetInvocationList())
            {
                try
                {
                    handler(proxyClient, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    // Handler exceptions are caught per subscriber and traced at Error level, so one
                    // bad subscriber cannot break an add or remove.
                    trace.TraceEvent(TraceEventType.Error, 0, "CallProxyClientChangeEvent threw {0}", e);
                }
            }

        }   // end of CallProxyClientChangeEvent

        #endregion  // end of private methods

    }   // end of class ProxyClientCollection
}

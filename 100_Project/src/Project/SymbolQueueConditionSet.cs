using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Class representing the list of attached ProxyClients.
    /// </summary>
    class SymbolQueueConditionSet
    {
        /// <summary>
        /// Any other component type is rejected by IncreaseConnection with an exception.
        /// </summary>
        readonly HashSet<ComponentType> supportedTypes = new HashSet<ComponentType>
        {
            ComponentType.AUDIO,
            ComponentType.CLIENT,
            ComponentType.DISPLAYELEMENT,
            ComponentType.TIMESYNCCLIENT,
            ComponentType.VIRTUALDISPLAYELEMENT
        };

        /// <summary>
        /// Storage for our attached ProxyClients. key is Guid.
        /// </summary>
        readonly Dictionary<Guid, ProxyClient> connections = 
            new Dictionary<Guid, ProxyClient>();
        /// <summary>
        /// Only network clients (DockingPaneConditionSet) get an entry here; add and remove must
        /// stay paired with the dictionary.
        /// </summary>
        readonly OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback> operationContexts =
            new OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback>(TimeSpan.FromSeconds(45)); 
 
        public event EventHandler activeOutput;

        public event EventHandler childContainer;

        public event EventHandler currentPropStore;


        /// <summary>
        /// The tracing context for this class.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyClientConnections", System.Diagnostics.SourceLevels.Warning);

        /// <summary>
        /// Returns a ProxyClient from its Guid key.
        /// </summary>
        /// <param name="guid">Guid key of the client to return.</param>
        /// <returns>A ProxyClient with the Guid of guid or null if guid is not present.</returns>
        public ProxyClient GenerateProject(Guid guid)
        {
            var guidClientConnectionSearcher = new GuidClientSearcher
            {
                guid = guid
            };

            var result = connections.Values.FirstOrDefault(guidClientConnectionSearcher.Matches);
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}",
                result != null ? result.Details.ToString() : "null");

            return result;
        }

        /// <summary>
        /// Returns the ProxyClients that are ready for communication and assigned to data.
        /// </summary>
        /// <returns>A list of the ready, assigned clients.</returns>
        public List<ProxyClient> ResolveSymbol()
        {
            return connections.Values.Where(client => client.CommsReady &&
                                                      client.Details.AssignedToData()).ToList();
        }

        /// <summary>
        /// Returns all the attached ProxyClients.
        /// </summary>
        /// <returns>A list of all attached clients.</returns>
        public List<ProxyClient> FormatVector()
        {
            return connections.Values.ToList();
        }

        /// <summary>
        /// Returns all the connected clients on a certain network interface.
        /// </summary>
        /// <param name="ipAddress">The IP address of the network interface.</param>
        /// <returns>A list of the clients with that IP address.</returns>
        public List<ProxyClient> SearchProject(string ipAddress)
        {
            var ipClientSearcher = new IpClientSearcher
            {
                ipAddress = ipAddress
            };

            return connections.Values.Where(ipClientSearcher.Matches).ToList();
        }

        /// <summary>
        /// Event handler to react to context channel faulting. 
        /// It tries to work out which ProxyClient is attached, cancels its current request and reports it as down.
        /// </summary>
        /// <param name="channel">Context channel that faulted.</param>
        public void OrderActivity(IContextChannel channel)
        {
            var contextSearcher = new ContextSearcher
            {
                channel = channel
            };

            // Only network clients have a channel. The client stays in the dictionary; it is just
            // reported down through currentPropStore.
            var proxy = connections.Values.OfType<DockingPaneConditionSet>().FirstOrDefault(contextSearcher.Matches);

            if (proxy != null)
            {
                proxy.CancelAnyCurrentRequest();
                RaiseClientEvent(currentPropStore, proxy);
            }

            // contextSearcher.channel is the channel that was passed in; if that is null, reading
            // SessionId throws.
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("FireProxyClientCommsDown chan={0}, proxy={1}",
                contextSearcher.channel.SessionId, proxy != null ? proxy.Details.ToString() : "null (not found)"));
        }

        /// <summary>
        /// Removes a client from the _connections dictionary.
        /// </summary>
        /// <param name="guid">The Guid of the client to remove.</param>
        public void ClosePage(Guid guid)
        {
            ProxyClient client;
            if (connections.TryGetValue(guid, out client))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}",
                    guid, client.Details);

                // Removed before the event is raised and disposed after it, so handlers no longer
                // find it in the list but still get a usable object.
                client.CancelAnyCurrentRequest();
                connections.Remove(guid);
                if (client is DockingPaneConditionSet)
                {
                    operationContexts.RemoveOperationContext(guid);
                }
                RaiseClientEvent(childContainer, client);
                client.Dispose();
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", guid);
            }
        }

        internal void AddXmlFile()
        {
            foreach (var reference in FormatVector())
            {
                Console.WriteLine("{0} {1}", reference is AspectSettingsConditionSet ? "AppLocal" : "Network ", reference.ToString());
            }
        }


        /// <summary>
        /// Removes all the network clients.
        /// </summary>
        public void ViewDialog()
        {
            // Copied to a list first because ClosePage removes entries from the dictionary during
            // the loop.
            var networkClients = connections.Values.OfType<DockingPaneConditionSet>().ToList();
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", networkClients.Count);

            foreach (var client in networkClients)
            {
                // Network-type clients marked local are kept.
                if (!client.Details.IsLocal)
                {
                    ClosePage(client.UniqueId);
                }
            }
        }

 
        /// <summary>
        /// Called by remote clients when they connect to the server.
        /// </summary>
        /// <param name="proxyClient">Client that is connecting.</param>
        internal void IncreaseConnection(ProxyClient proxyClient)
        {
            var guidClientConnectionSearcher = new ClientDetailsSearcher
            {
                client = proxyClient
            };

            if (!IsSupportedType(guidClientConnectionSearcher.client))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet",
                    guidClientConnectionSearcher.client.Details.Type);

                throw new InvalidOperationException("Bad client app component type");
            }

            // A reconnect with the same Guid disposes the old instance, which is then overwritten
            // below without the removed event.
            if (connections.ContainsKey(guidClientConnectionSearcher.client.UniqueId))
            {
                var setValue = connections[guidClientConnectionSearcher.client.UniqueId];
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}",
                    setValue);

                setValue.CancelAnyCurrentRequest();
                setValue.Dispose();
                connections.Remove(guidClientConnectionSearcher.client.UniqueId);
            }


            // A client with the same data index, type and machine name but a different Guid is
            // only warned about; both stay in the list.
            var presentClient = connections.Values.FirstOrDefault(guidClientConnectionSearcher.Matches);

            if (presentClient != null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    $"AddProxyClient: adding a client whose details match existing client {presentClient.Details}");
            }

            connections[guidClientConnectionSearcher.client.UniqueId] = guidClientConnectionSearcher.client;

            if (guidClientConnectionSearcher.client is DockingPaneConditionSet client)
            {
                operationContexts.StoreOperationContext(client.UniqueId, client.CurrentContext);
            }
            
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AddProxyClient called with client {0}",
                guidClientConnectionSearcher.client.Details);
            RaiseClientEvent(activeOutput,guidClientConnectionSearcher.client);
        }

        /// <summary>
        /// Checks if a client is of a supported component type.
        /// </summary>
        /// <param name="client">Client to check</param>
        /// <returns>true / false</returns>
        private bool IsSupportedType(ProxyClient client)
        {
            return supportedTypes.Contains(client.Details.Type);
        }


        /// <summary>
        /// Simple method to determine if an event has handles attached to it and if so
        /// to call them.
        /// </summary>
        /// <param name="handler">The event to raise.</param>
        /// <param name="client">The client passed as the sender.</param>
        private void RaiseClientEvent(EventHandler handler, ProxyClient client)
        {
            try
            {
                // if there are no event handlers for this change then don't
                // bother calling
                handler?.Invoke(client, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                // Handler exceptions are swallowed and logged at Warning level, so a failing
                // subscriber never stops add or remove.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", exception);
            }
        }

        #region Nested Classes
        sealed class GuidClientSearcher
        {
            public Guid guid;
            internal bool Matches(ProxyClient client)
            {
                return client.UniqueId == guid;
            }
        }

        sealed class IpClientSearcher
        {
            public string ipAddress;

            internal bool Matches(ProxyClient client)
            {
                return client.Details.IpAddress == ipAddress;
            }
        }

        sealed class ContextSearcher
        {
            public IContextChannel channel;

            internal bool Matches(DockingPaneConditionSet client)
            {
                return client.GenerateProject == channel;
            }
        }

        sealed class ClientDetailsSearcher
        {
            public ProxyClient client;

            internal bool Matches(ProxyClient other)
            {
                // object.Equals treats two nulls as equal, so clients missing these fields match
                // each other.
                return object.Equals(other.Details.DataIndex, client.Details.DataIndex) &&
                       object.Equals(other.Details.Type, client.Details.Type) &&
                       object.Equals(other.Details.MachineName, client.Details.MachineName);
            }
        }
        #endregion
    }
}

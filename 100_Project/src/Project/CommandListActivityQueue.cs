using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;

using Project;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkServiceManagerLib;

namespace Project
{
    /// <summary>
    /// Handles the coordination of working with multiple remote clients via their <see cref="BookmarkTypeActivityQueue"/>.
    /// </summary>
    /// <remarks>
    /// Maintains a collection of proxy clients, keyed by their unique Guid, and keeps the
    /// operation contexts of web-service clients alive.
    /// </remarks>
    internal class CommandListActivityQueue
    {
        #region Public APIs

        /// <summary>Invoked after addition of a proxy client.</summary>
        public event EventHandler? nodeLength;
        /// <summary>Invoked after removal of a proxy client.</summary>
        public event EventHandler? nextReason;
        /// <summary>Invoked when the channel of a web-service proxy client is disconnected.</summary>
        public event EventHandler? parentQuery;
        #endregion // Public APIs

        #region Properties

        #endregion // Properties

        #region Public methods

        /// <returns>The proxy client with the associated unique Guid.</returns>
        public ProxyClient DeleteStub(Guid uniqueId)
        {
            var proxyClient = proxyClients.Values.FirstOrDefault(pc => pc.UniqueId == uniqueId);
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "GetProxyClientFromGuid returns {0}", proxyClient != null ? proxyClient.Details.ToString() : "null");

            return proxyClient;
        }

        /// <returns>A collection of all available clients.</returns>
        /// <remarks>
        /// A client is only available once its comms are ready and it is assigned to data.
        /// </remarks>
        public List<ProxyClient> ClosePartition()
        {
            // Clients that are connected but not ready, or not assigned to data, are left out.
            return proxyClients.Values.Where(pc => pc.CommsReady && pc.Details.AssignedToData()).ToList();
        }

        /// <returns>All clients; built and available or not, not primed.</returns>
        public List<ProxyClient> IncreasePlugin()
        {
            return proxyClients.Values.ToList();
        }

        /// <returns>A collection of clients with the specified IP address.</returns>
        public List<ProxyClient> ClearView(String ipAddress)
        {
            return proxyClients.Values.Where(pc => pc.Details.IpAddress == ipAddress).ToList();
                
        }

        /// <summary>Invoked when the client channel is disconnected.</summary>
        public void ClearStore(IContextChannel channel)
        {
            var proxyClient  = proxyClients.Values.OfType<BookmarkTypeActivityQueue>().FirstOrDefault(pc => pc.ClearView == channel);
            if ( proxyClient != null )
            {
                proxyClient.CancelAnyCurrentRequest();
                RaiseProxyClientEvent(parentQuery, proxyClient);
            }

            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}",
                channel.SessionId, proxyClient != null ? proxyClient.Details.ToString() : "null (not found)");
        }

        /// <summary>
        /// Cancels the current request, removes the client and its kept-alive context, raises the
        /// removal event, and only then disposes the client, so handlers still see a live object.
        /// Unknown ids are only traced.
        /// </summary>
        public void CloneView(Guid uniqueId)
        {
            if ( proxyClients.TryGetValue(uniqueId, out var pc) )
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}", uniqueId, pc.Details);

                pc.CancelAnyCurrentRequest();
                proxyClients.Remove(uniqueId);

                if ( pc is BookmarkTypeActivityQueue )
                {
                    operationContexts.RemoveOperationContext(uniqueId);
                }

                RaiseProxyClientEvent(nextReason, pc);
                pc.Dispose();
            }

            else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", uniqueId);
            }
        }

        /// <summary>This is purely for developing/debugging - removes all non-local clients.</summary>
        public void AllocateImage()
        {
            // The list is copied first because CloneView removes entries from the dictionary
            // during the loop.
            var ncc = proxyClients.Values.OfType<BookmarkTypeActivityQueue>().ToList();
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "RemoveAllNetworkClients called with {0} remotes", ncc.Count);
            foreach ( var client in ncc )
            {
                if ( !client.Details.IsLocal )
                {
                    CloneView(client.UniqueId);
                }
            }
        }
        #endregion // Public methods

        #region Debugging

        internal void SelectQueue()
        {
            foreach ( var client in IncreasePlugin() )
            {
                System.Console.WriteLine(string.Format("{0} {1}", client is TemplateSetActivityQueue ? "AppLocal" : "Network ", client.ToString()));
            }
        }
        #endregion // Debugging

        #region Adding clients not registered by web interface

        /// <summary>Add a single proxy client, replacing any client with the same unique Guid.</summary>
        /// <param name="client">The proxy client to add.</param>
        internal void DeleteNetwork(ProxyClient client)
        {
            if ( !IsSupportedType(client) )
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet",
                    client.Details.Type);
                throw new InvalidOperationException("Bad client app component type");
            }

            if ( proxyClients.ContainsKey(client.UniqueId) )
            {
                var pc = proxyClients[client.UniqueId];
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "AddProxyClient: refreshing already present client {0}", pc);
                pc.CancelAnyCurrentRequest();
                pc.Dispose();
            }

            var check = proxyClients.Values.FirstOrDefault(pc =>   Equals(pc.Details.DataIndex, client.Details.DataIndex)
                                                                && Equals(pc.Details.Type, client.Details.Type)
                                                                && Equals(pc.Details.MachineName, client.Details.MachineName));
            if ( check != null )
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    $"AddProxyClient: adding a client whose details match existing client {check.Details}");
            }

            proxyClients[client.UniqueId] = client;

            if ( client is BookmarkTypeActivityQueue remote )
            {
                // Stores the callback context with keep-alive, keyed by Guid so CloneView can drop
                // it again.
                operationContexts.StoreOperationContext(remote.UniqueId, remote.CurrentContext);
            }

            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AddProxyClient called with client {0}", client.Details);
            RaiseProxyClientEvent(nodeLength, client);
        }
        #endregion // Adding clients not registered by web interface

        #region Private methods

        private Boolean IsSupportedType(ProxyClient client)
        {
            return supportedTypes.Contains(client.Details.Type);
        }

        /// <summary>
        /// Handler exceptions are swallowed and traced, so one faulty subscriber cannot break
        /// adding or removing a client.
        /// </summary>
        private void RaiseProxyClientEvent(EventHandler? handler, ProxyClient client)
        {
            try
            {
                handler?.Invoke(client, EventArgs.Empty);
            }
            catch (Exception x)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", x);
            }
        }
        #endregion // Private methods

        #region Private data

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProxyClientConnections", System.Diagnostics.SourceLevels.Warning);
        /// <summary>List of all known proxy clients.</summary>
        private readonly Dictionary<Guid, ProxyClient> proxyClients = new Dictionary<Guid, ProxyClient>();
        /// <summary>Component types that can be added as proxy clients.</summary>
        private readonly HashSet<ComponentType> supportedTypes = new HashSet<ComponentType>() { ComponentType.Audio, ComponentType.Network, ComponentType.RouterApp, ComponentType.Viewer, ComponentType.LanDeviceMDSServer, ComponentType.LanDeviceMDSClient };
        /// <summary>
        /// Web-service callback contexts are kept alive with a 45 s interval.
        /// </summary>
        readonly OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback> operationContexts = new OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback>(TimeSpan.FromSeconds(45));
        #endregion // Private data
    }
}

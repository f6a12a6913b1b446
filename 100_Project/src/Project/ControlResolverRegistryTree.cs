using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
	/// <summary>
	/// Class containing local proxy clients added to the system.
	/// </summary>
	internal class ControlResolverRegistryTree
    {
		/// <summary>
		/// Trace source for this class
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProxyClientConnections", SourceLevels.Warning, true, false);

		/// <summary>
		/// The proxy client types that can be added.
		/// </summary>
		private readonly HashSet<ComponentType> supportedTypes = new HashSet<ComponentType>
		{
			ComponentType.AudioServer,
			ComponentType.FrontPanel,
			ComponentType.NetworkParticipant
		};

		/// <summary>
		/// Dictionary of clients present in this machine. Key is Guid, value is proxy.
		/// </summary>
		private readonly Dictionary<Guid, DeviceEventArgsRegistryTree> clients = new Dictionary<Guid, DeviceEventArgsRegistryTree>();

        /// <summary>
        /// Handler called when a proxy client has been added.
        /// </summary>
	    public event EventHandler childUrl;

        /// <summary>
        /// Handler called when a proxy client has been removed.
        /// </summary>
	    public event EventHandler userDataID;

        /// <summary>
        /// Handler called when a proxy client comms has ceased.
        /// </summary>
	    public event EventHandler categoryID;

        /// <summary>
        /// Returns the requested DeviceEventArgs
        /// </summary>
        /// <param name="uniqueId">Proxy client to get from this</param>
        /// <returns>The requested client or null if not found</returns>
        public DeviceEventArgsRegistryTree QuoteOptions(Guid uniqueId)
        {
            // This is a linear scan by UniqueId; it gives the same result as a key lookup when
            // keys match each value's UniqueId, which ResolveDockingPane keeps true.
            var client = clients.Values.FirstOrDefault(proxy => proxy.UniqueId == uniqueId);

            traceSource.TraceEvent(TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", client != null ? client.Details.ToString() : "null");

            return client;
        }

        /// <summary>
        /// Gets all the clients in the collection.
        /// </summary>
        /// <returns>List of DExEventArgs in the collection.</returns>
        public List<DeviceEventArgsRegistryTree> NavigateSolution()
        {
            // Only clients that satisfy LoadControl and whose details pass ConnectWindow are
            // returned; SplitStore returns them all.
            return clients.Values.Where(client => client.LoadControl && client.Details.ConnectWindow()).ToList();
        }

		/// <summary>
		/// Gets all the clients in the collection.
		/// </summary>
		/// <returns>List of DExEventArgs in the collection.</returns>
		public List<DeviceEventArgsRegistryTree> SplitStore()
		{
			return clients.Values.ToList();
		}

        /// <summary>
        /// Gets all the clients with the given ip address.
        /// </summary>
        /// <returns>List of DExEventArgs in the collection.</returns>
        public List<DeviceEventArgsRegistryTree> DisconnectDialog(string ipAddress)
        {
            return clients.Values.Where(client => client.Details.IpAddress == ipAddress).ToList();
        }

        /// <summary>
        /// Removes the proxy client from the collection with the specified comms channel
        /// </summary>
        /// <param name="channel">The channel the client is removed from.</param>
        public void SortForm(IContextChannel channel)
        {
            // Only XmlFileResolverRegistryTree clients can be matched to a channel. Matching is by
            // reference on the channel object.
            var client = clients.Values.OfType<XmlFileResolverRegistryTree>().FirstOrDefault(proxy => proxy.CheckMenuItem == channel);

            if (client != null) //if we find one on the channel, then the comms must've dropped
            {
                // The client is left in the dictionary; only its link is dropped and the
                // comms-down event raised. LoadWindow does the removal.
                client.ResolveDockingPane();
                RaiseClientEvent(categoryID, client);
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}", channel.SessionId, client != null ? client.Details.ToString() : "null (not found)");
        }

        /// <summary>
        /// Removes the proxy client from the collection
        /// </summary>
        /// <param name="uniqueId">The GUID of the client to be removed</param>
        public void LoadWindow(Guid uniqueId)
        {
            if (clients.TryGetValue(uniqueId, out var client))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}", uniqueId, client.Details);

                // The order is: drop the link, remove from the dictionary, raise the removed
                // event, then dispose. Handlers therefore see a client that is no longer listed
                // but is not yet disposed.
                client.ResolveDockingPane();

                clients.Remove(uniqueId);

                RaiseClientEvent(userDataID, client);

                client.Dispose();
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", uniqueId);
            }
        }

		/// <summary>
		/// Removes all network clients from the collection
		/// </summary>
		public void QuoteSymbol()
		{
            // The list is copied first because LoadWindow changes the dictionary during the loop.
            List<XmlFileResolverRegistryTree> remotes = clients.Values.OfType<XmlFileResolverRegistryTree>().ToList();
			
            traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", remotes.Count);

            foreach (var rt in remotes)
			{
                // Local clients among these are kept; only non-local ones are removed.
                if (!rt.Details.IsLocal)
				{
                    LoadWindow(rt.UniqueId);
				}
			}
        }

		/// <summary>
		/// Prints all clients to the console.
		/// </summary>
		internal void RebuildImage()
		{
			foreach (var proxyClientDetailEventArgs in SplitStore())
			{
				Console.WriteLine("{0} {1}", (proxyClientDetailEventArgs is ToolbarDictionaryRegistryTree ? "AppLocal" : "Network "), proxyClientDetailEventArgs.ToString());
			}
		}

		/// <summary>
		/// Adds the proxy client.
		/// </summary>
		/// <param name="pc">the proxy client</param>
		internal void ResolveDockingPane(DeviceEventArgsRegistryTree pc)
		{
			if (!IsSupported(pc))
			{
				// Unsupported types are logged and dropped; no event is raised.
				traceSource.TraceEvent(TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet", pc.Details.Type);
				return;
			}

			if (clients.ContainsKey(pc.UniqueId))
			{
				// The same UniqueId is a refresh: the old proxy is cut off and disposed before the
				// new one replaces it, without a removed event.
				DeviceEventArgsRegistryTree oldpc = clients[pc.UniqueId];
				traceSource.TraceEvent(TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}", oldpc);
				oldpc.ResolveDockingPane();
				oldpc.Dispose();
			}

			clients[pc.UniqueId] = pc;

			traceSource.TraceEvent(TraceEventType.Information, 0, "AddProxyClient called with client {0}", pc.Details);

			// The added event is raised for refreshes as well as for new clients.
			RaiseClientEvent(childUrl, pc);
		}

		/// <summary>
		/// Checks whether the type of the proxy client is supported.
		/// </summary>
		/// <param name="pc">proxy client to check for validity.</param>
		/// <returns>whether valid</returns>
		private bool IsSupported(DeviceEventArgsRegistryTree pc)
		{
			return supportedTypes.Contains(pc.Details.Type);
		}

		/// <summary>
		/// Raises the given event for a proxy client
		/// </summary>
		/// <param name="handler">event to raise</param>
		/// <param name="proxClient">which client is changing</param>
		private void RaiseClientEvent(EventHandler handler, DeviceEventArgsRegistryTree proxClient)
		{
			try
			{
				EventHandler task = handler;

				// The client is passed as sender. Handler exceptions are logged at Warning
				// level and swallowed, so one faulty subscriber cannot break add or remove.
				task?.Invoke(proxClient, EventArgs.Empty);
			}
			catch (Exception ex)
			{
                traceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", ex);
			}
        }
	}
}

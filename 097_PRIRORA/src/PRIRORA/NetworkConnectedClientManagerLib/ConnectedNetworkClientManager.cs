using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkConnectedClientManagerLib
{
    /// <summary>
    /// Tracks all the connected network clients and (in the case of TCP) recycles links when the IP Address changes
    /// to ensure they flow again if the endpoint has changed.
    /// </summary>
    [SuppressMessage(Suppressions.Maintainability, Suppressions.ExcessiveInheritance)]
    internal class ConnectedNetworkClientManager
    {
        #region Singleton

        /// <summary>
        /// Lazy creation makes the first use of Instance, from any thread, build exactly one
        /// manager.
        /// </summary>
        private static readonly Lazy<ConnectedNetworkClientManager> s_lazy = new Lazy<ConnectedNetworkClientManager>();
        public static ConnectedNetworkClientManager Instance => s_lazy.Value;
        #endregion

        #region Trace

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ConnectedNetworkClientManager");
        #endregion

        #region MyRegion

        // Used to make sure IP Address change events are handled before client disconnect events.
        private readonly PcActionQueue m_ipAddressChangeActionQueue = new PcActionQueue("ConnectedNetworkClientManager IP Change Action Queue", s_trace, ThreadPriority.Normal);

        // Keep track of how many active clients we have so we can recycle TCP links when an IP Address occurs
        private readonly List<ConnectedManagedClient> m_clients = new List<ConnectedManagedClient>();
        #endregion

        #region Ctor
        /// <summary>
        /// If the host network provider is not ready yet, registration is retried when it reports
        /// being initialised.
        /// </summary>
        public ConnectedNetworkClientManager()
        {
            // Try to subscribe to the IP Address change notifications
            Singleton<HostNetworkInfo>.Instance.HostProviderInitialised += HostProviderHasBeenInitialised;
            string s;
            if (!Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChanged, out s))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "HostNetwork registration failed.");
            }
            else
            {
                // If we have subscribed then we don't need to subscribe to the initialised event
                Singleton<HostNetworkInfo>.Instance.HostProviderInitialised -= HostProviderHasBeenInitialised;
            }

            // Add some management commands
            AddTerminalCommands();
        }
        #endregion

        #region Client Management
        /// <summary>
        /// Called from every client constructor; clients are never removed by the code shown.
        /// </summary>
        public void AddClient(ConnectedManagedClient managedClient)
        {
            lock (m_clients)
            {
                m_clients.Add(managedClient);
            }
        }

        public void RemoveClient(ConnectedManagedClient managedClient)
        {
            lock (m_clients)
            {
                if (!m_clients.Remove(managedClient))
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "RemoveClient: Could not find client to remove {0}", managedClient);
                }
            }
        }

        /// <summary>
        /// Returns a read-only copy taken under the lock, so later iteration sees a stable list.
        /// </summary>
        private IEnumerable<ConnectedManagedClient> GetClientList()
        {
            lock (m_clients)
            {
                return new List<ConnectedManagedClient>(m_clients).AsReadOnly();
            }
        }

        #endregion

        #region Notifications
        /// <summary>
        /// Queued instead of run inline so all TCP clients are recycled in order on the queue
        /// thread.
        /// </summary>
        private void OnIpAddressChanged(object sender, IpAddressChangeEventArgs e)
        {
            // NOTE: It seems the only way we can reliably reconnect to svchost is to restart the clients
            // when we see an IP address change.
            s_trace.TraceEvent(TraceEventType.Warning, 0,
                                "OnIpAddressChanged: Restarting all TCP clients as IP address changed from {0} to {1}",
                                e.OldIpAddress, e.NewIpAddress);

            // Make sure this happens before clients reconnect to stop them grabbing the old endpoint.
            m_ipAddressChangeActionQueue.EnqueueTask(ReconnectAllTcpClients);
        }

        #endregion

        #region Action

        private void ReconnectAllTcpClients()
        {
            foreach (var client in GetClientList())
            {
                client.RefreshTcpClientConnectionIfIpAddrChange();
            }
        }

        #endregion

        #region Terminal Commands

        private void AddTerminalCommands()
        {
            var cmd = new PRIRORA.CmdInterp.CmdLevel("ConnectedClients", "Connected Network Client Manager - see what connected clients we have.");

            // Show
            cmd.AddCmd(new PRIRORA.CmdInterp.Cmd("Show", "Show information on all the connected clients we have.", ShowCmd));

            // Add 
            Singleton<PRIRORA.CmdInterp.Interp>.Instance.FindOrAddLevel("Network", null).AddCmd(cmd);
        }

        private void ShowCmd()
        {
            Console.WriteLine("Connected clients in use by this application:");
            Console.WriteLine();

            foreach (var ccm in GetClientList())
            {
                ccm.Show("    ");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Late registration path: after succeeding it unhooks itself and handles the change at
        /// once, so a useful address is not missed.
        /// </summary>
        private void HostProviderHasBeenInitialised(object sender, IpAddressChangeEventArgs e)
        {
            // Couldn't subscribe on startup of this application so try again.
            string currentIoAddress;

            if (!Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChanged, out currentIoAddress))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "HostProviderHasBeenInitialised: registration failed.");
                return;

            }
            Singleton<HostNetworkInfo>.Instance.HostProviderInitialised -= HostProviderHasBeenInitialised;

            // Invoke our IP change handler to do some things if we subscribe late with a useful IP address.
            OnIpAddressChanged(sender, e);
        }

        #endregion
    }
}

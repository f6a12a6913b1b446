/*
 * Keeps the list of meter destinations as IP address and port strings and publishes it through a
 * read-only string list assigner function named MeterDestinationsFeed. Each client connection
 * change from the connected assigner's service is mapped to a fixed UDP port by the client's
 * component type and given an address. The entry is then added or removed depending on whether the
 * client is connected. After every update the whole list is sent to displays under the same lock
 * that guards it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using System.Net;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerNetworked;


namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class MeterDestinations
    {
        public const string MeterDestFeedFuncName = "MeterDestinationsFeed";
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MeterDestinations", SourceLevels.Information);
        private readonly ReadonlyStringListAssignerFunction feed;

        // List of meter client strings we send as meter destinations, "IPaddress:Port"
        private readonly List<string> meterClients = new List<string>();


        public MeterDestinations()
        {
            // The cast throws InvalidCastException if the global assigner is not a
            // ConnectedAssigner, so constructing this class requires a connected assigner.
            ConnectedAssigner a = (ConnectedAssigner)Assigner.TheAssigner;
            a.Service.ConnectionChanged += OnClientConnectionChanged;

            // The feed is per console with regular and index 0, and it has no initial value.
            feed = new ReadonlyStringListAssignerFunction(MeterDestFeedFuncName, AssignerRegularity.PerConsole, 0, 0, null);
        }


        // Find the port where the meter client for a given application component type should be directed
        public static int? GetMeterDestUdpPort(ComponentType destinationComponentType)
        {
            // Component types not listed below keep the null port, which makes the connection
            // handler ignore them.
            int? port = null;

            switch (destinationComponentType)
            {
                case ComponentType.FrontPanel:
                    port = 15852;
                    break;
                case ComponentType.OverviewScreen:
                    port = 15853;
                    break;
                case ComponentType.MetersDisplay:
                    port = 15854;
                    break;
                case ComponentType.ControlSurface:
                    port = 15855;
                    break;
                case ComponentType.SmallScreen:
                    port = 15856;
                    break;
                case ComponentType.MeterBridge:
                    port = 15857;
                    break;
                case ComponentType.MeterBridgeScreen2:
                    port = 15859;
                    break;
                case ComponentType.MeterBridgeScreen3:
                    port = 15860;
                    break;
                case ComponentType.MeterBridgeScreen4:
                    port = 15861;
                    break;
                case ComponentType.MeterBridgeScreen5:
                    port = 15862;
                    break;
                case ComponentType.TabletBridge:
                    port = 15858;
                    break;
                case ComponentType.TinyScreen:
                    port = 15864;
                    break;
                case ComponentType.ChannelView1:
                    port = 15865;
                    break;
                case ComponentType.ChannelView2:
                    port = 15866;
                    break;
                case ComponentType.MeterDataManager:
                    port = 15867;
                    break;
            }

            return port;
        }


        private void OnClientConnectionChanged(object sender, ConnectionEventArgs e)
        {
            // Connections of any other type fail the cast and are ignored.
            ClientConnectionData clientConnection = e.Connection as ClientConnectionData;
            if (clientConnection != null)
            {
                int? port = GetMeterDestUdpPort(clientConnection.EndpointType);

                if (port != null)
                {
                    try
                    {
                        // A remote client that reports the loopback address is logged as an error
                        // and skipped, so it is neither added nor removed.
                        if (!clientConnection.IsLocal && clientConnection.EndPointIpAddress == IPAddress.Loopback.ToString())
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "OnClientConnectionChange: non-local connection for {0} reporting EndPointIpAddress as {1} (status {2}).", clientConnection.EndpointType, clientConnection.EndPointIpAddress, clientConnection.ClientStatus);
                        }
                        else
                        {
                            string address = clientConnection.IsLocal ? IPAddress.Loopback.ToString() : clientConnection.EndPointIpAddress;
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Try to add or remove meter client {0} addr {1} port {2}", clientConnection.DiagName(), address, port);
                            UpdateMeterClient(clientConnection, address, port.Value);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while updating is logged here and does not propagate back to
                        // the code that raised the event.
                        traceSource.TraceEvent(TraceEventType.Error, 0, "OnClientConnectionChange, exception {0}", ex);
                    }
                }
            }
        }


        private void UpdateMeterClient(ClientConnectionData client, string ipAddress, int port)
        {
            // The key combines address and port, so two connections with the same address and
            // component type share one entry, and a non-connected event for either one removes it.
            string clientIpAndPort = ipAddress + ":" + port.ToString();

            lock (this.meterClients)
            {
                // Only ConnectedOk adds an entry; every other status counts as a disconnect and
                // removes the entry if it is present.
                if (client.ClientStatus == ClientConnectionStatus.ConnectedOk)
                {
                    // The Contains check keeps the list free of duplicates.
                    if (!this.meterClients.Contains(clientIpAndPort))
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "MeterDestinations.UpdateMeterClient, Adding \"{0}\" to meter clients for {1}.", clientIpAndPort, client.DiagName());
                        this.meterClients.Add(clientIpAndPort);
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "MeterDestinations.UpdateMeterClient, Ignoring request to add \"{0}\" to meter clients for {1} as it's already in the list.", clientIpAndPort, client.DiagName());
                    }
                }
                else
                {
                    if (this.meterClients.Contains(clientIpAndPort))
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "MeterDestinations.UpdateMeterClient, Removing \"{0}\" from meter clients for {1}.", clientIpAndPort, client.DiagName());
                        this.meterClients.Remove(clientIpAndPort);
                    }
                }
                // The full list is republished after every event, even when nothing changed, and
                // the send happens inside the lock, so sends go out one at a time in update order.
                feed.SendToDisplays(new StringListValueEventArgs(this.meterClients));
            }
        }
    }
}

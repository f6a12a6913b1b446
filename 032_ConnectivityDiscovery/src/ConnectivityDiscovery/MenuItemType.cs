/*
 * Keeps a list of "address:port" meter destinations for client components that are connected, and
 * publishes the whole list to displays on every connection change. The constructor subscribes to a
 * connection-change event on the assigner service and creates the list function under the feed
 * name. Each event passes through OnClientConnectionChange, which picks a port from the component
 * type and an address from the client. UpdateMeterClient then adds or removes the destination and
 * republishes the list. The list is shared across event calls and guarded by locking on itself.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Tracks the addresses of connected meter clients.
    /// </summary>
    public class MenuItemType
    {
        /// <summary>
        /// Name under which the destination list is published.
        /// </summary>
        public const string urlList = "MeterDestinationsFeed";

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource(
            "MeterDestinations", SourceLevels.Warning); // "MeterDestinations" DEBUG_CONF

        private static int? GetMeterPort(ComponentType componentType)
        {
            int? port = null;
            switch (componentType)
            {
                case ComponentType.AudioServer:
                    port = 15852;
                    break;
                case ComponentType.AudioCompanion:
                    port = 15853;
                    break;
                case ComponentType.SoundscapeDesktop:
                    port = 15854;
                    break;
                case ComponentType.MeteringClient:
                    port = 15855;
                    break;
                case ComponentType.SoundscapeCentralData:
                    port = 15856;
                    break;
                case ComponentType.XilicaEra4Manager:
                    port = 15857;
                    break;
                case ComponentType.XilicaEmberServer:
                    port = 15858;
                    break;
            }
            return port;
        }

        /// <summary>
        /// Publishes the destination list on change; every update sends the full list, not a
        /// difference.
        /// </summary>
        private readonly ReadonlyStringListAssignerFunction _meterClientsFunction;
        /// <summary>
        /// Holds the destinations and also serves as the lock object, so adds, removes and the send
        /// happen together.
        /// </summary>
        private readonly List<string> _meterClients = new List<string>();

        public MenuItemType()
        {
            Assigner.TheAssigner.Service.variableCollection += OnClientConnectionChange;
            _meterClientsFunction = new ReadonlyStringListAssignerFunction(urlList, AssignerRegularity.OnChange, 0, 0);
        }

        private void OnClientConnectionChange(object sender, ConnectionEventArgs args)
        {
            // Connections that are not ClientConnectionData are ignored, as are types with no
            // meter port.
            var client = args.Connection as ClientConnectionData;
            if (client != null)
            {
                int? port = GetMeterPort(client.EndpointType);
                if (port.HasValue)
                {
                    try
                    {
                        string address;
                        // A remote client that reports the loopback address is logged and dropped,
                        // because its destination would point back at this machine instead of at
                        // the client.
                        if (!client.IsLocal && client.EndPointIpAddress == IPAddress.Loopback.ToString())
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0,
                                "OnClientConnectionChange: non-local connection for {0} reporting EndPointIpAddress as {1} (status {2}).",
                                client.EndpointType, client.EndPointIpAddress, client.ClientStatus);
                            return;
                        }
                        // Local clients always get the loopback address, whatever IP they report.
                        if (client.IsLocal)
                        {
                            address = IPAddress.Loopback.ToString();
                        }
                        else
                        {
                            address = client.EndPointIpAddress;
                        }
                        Trace.TraceEvent(TraceEventType.Verbose, 0,
                            "Try to add or remove meter client {0} addr {1} port {2}", client.DiagName(), address, port);
                        UpdateMeterClient(client, address, port.Value);
                    }
                    catch (System.Exception ex)
                    {
                        // Failures in choosing the address or updating the list are logged here
                        // and not passed back to whoever raised the event.
                        Trace.TraceEvent(TraceEventType.Error, 0,
                            "OnClientConnectionChange, exception {0}", ex);
                    }
                }
            }
        }

        private void UpdateMeterClient(ClientConnectionData client, string address, int port)
        {
            // The destination string is the list key, so duplicates are detected by exact string
            // equality on "address:port".
            string destination = address + ":" + port;
            List<string> syncRoot = _meterClients;
            lock (syncRoot)
            {
                // Only Connected adds an entry; every other status is treated as a removal
                // request.
                if (client.ClientStatus == ClientConnectionStatus.Connected)
                {
                    if (!_meterClients.Contains(destination))
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information,
                            0, "MeterDestinations.UpdateMeterClient, Adding \"{0}\" to meter clients for {1}.", destination,
                            client.DiagName());
                        _meterClients.Add(destination);
                    }
                    else
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information,
                            0,
                            "MeterDestinations.UpdateMeterClient, Ignoring request to add \"{0}\" to meter clients for {1} as it's already in the list.",
                            destination, client.DiagName());
                    }
                }
                else if (_meterClients.Contains(destination))
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information,
                        0, "MeterDestinations.UpdateMeterClient, Removing \"{0}\" from meter clients for {1}.", destination,
                        client.DiagName());
                    _meterClients.Remove(destination);
                }
                // Runs on every call, even after an ignored duplicate add. Because it is inside
                // the lock, displays receive lists in the same order as the updates.
                _meterClientsFunction.SendToDisplays(new StringListValueEventArgs(_meterClients));
            }
        }
    }
}

/*
 * Keeps the list of addresses that should receive meter data and publishes it to displays. Client
 * connection changes from the assigner service are filtered to FrontPanel and FrontPanelSim
 * clients and mapped to an address, which is loopback for local clients. UpdateMeterClient then
 * adds or removes the address and resends the whole list. clientAddresses records which client
 * holds which address, so an address is dropped only once no remaining client uses it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class FunctionTree
    {
        private static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("MeterDestinations", SourceLevels.Warning);

        /// <summary>
        /// Distinct addresses in order of first connection, guarded by locking on this list itself;
        /// the same lock also covers clientAddresses.
        /// </summary>
        private readonly List<string> meterClients = new List<string>();

        /// <summary>
        /// The current address of each connected client; values may repeat when clients share an
        /// address.
        /// </summary>
        private readonly Dictionary<ClientConnectionData, string> clientAddresses = new Dictionary<ClientConnectionData, string>();

        public const string nextPropStore = "MeterDestinationsFeed";

        private readonly ReadonlyStringListAssignerFunction meterDestinationsFunction;

        public FunctionTree()
        {
            Assigner.TheAssigner.Service.lastReason += OnClientConnectionChange;

            meterDestinationsFunction = new ReadonlyStringListAssignerFunction(nextPropStore, AssignerRegularity.Preferred,
                0, 0, null);
        }

        private void OnClientConnectionChange(object sender, ConnectionEventArgs args)
        {
            ClientConnectionData client = args.Connection as ClientConnectionData;

            if (client != null && (client.EndpointType == ComponentType.FrontPanel || client.EndpointType == ComponentType.FrontPanelSim))
            {
                try
                {
                    // Local clients are recorded as loopback text instead of their endpoint
                    // address, so all local front panels share one entry.
                    string address = client.IsLocal ? IPAddress.Loopback.ToString() : client.EndPointIpAddress;

                    trace.TraceEvent(TraceEventType.Verbose, 0, "Try to add or remove meter client {0} addr {1}", client.DiagName(), address);

                    UpdateMeterClient(client, address);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "OnClientConnectionChange, exception {0}", ex);
                }
            }
        }

        private void UpdateMeterClient(ClientConnectionData client, string address)
        {
            lock (meterClients)
            {
                // Only AlreadyConnected adds a client; any other status removes it. Duplicate
                // addresses are kept once, so two clients sharing an address share a single entry,
                // and the last of them to disconnect removes it.
                if (client.ClientStatus == ClientConnectionStatus.AlreadyConnected)
                {
                    // connecting
                    clientAddresses[client] = address;
                    
                    if (!meterClients.Contains(address))
                    {
                        meterClients.Add(address);

                        trace.TraceEvent(TraceEventType.Information, 0,
                            "UpdateMeterClient, Adding {0} to meter clients for {1}", address, client.DiagName());
                    }
                }
                else
                {
                    // disconnecting
                    clientAddresses.Remove(client);

                    // The check uses the address computed for this event, not the address stored
                    // for the client when it connected.
                    if (meterClients.Contains(address) && !clientAddresses.ContainsValue(address))
                    {
                        meterClients.Remove(address);

                        trace.TraceEvent(TraceEventType.Information, 0,
                            "UpdateMeterClient, removing {0} from meter clients for {1}", address, client.DiagName());
                    }
                }

                // The full list is sent after every qualifying change, even when nothing was added
                // or removed, and the send happens while the lock is still held.
                meterDestinationsFunction.SendToDisplays(new StringListValueEventArgs(meterClients));
            }
        }
    }
}

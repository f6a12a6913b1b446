/*
 * Keeps the proxy group in step with client connections reported by the assigner service.
 * Connection events create, refresh, suspend or remove a proxy and its channel, and incoming bulk
 * data is routed to the channel registered under the sender's instance id. Channels live in a
 * dictionary keyed by instance id and guarded by channelLock. Monitor locks are reentrant, so the
 * helpers can take the lock again while OnConnectionChanged holds it. Proxy names come from
 * MakeProxyDetails, which separates one originator from numbered mirrors.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using System.Diagnostics;

namespace Project
{
    class PartitionFactory
    {
        /// <summary>
        /// Passed as the timeout argument to every ControlManager built here.
        /// </summary>
        private const int ProxyTimeout = 60000;
        private const string MirrorSuffix = "Mirror";
        private readonly PRIRORA.AssignerService.AssignerService assignerService;
        private readonly GroupInvoker proxyGroup;

        private readonly object channelLock = new object();
        /// <summary>
        /// Maps a client instance id to its open channel. Each id appears at most once, because
        /// MakeNewCommsChannel refuses duplicates.
        /// </summary>
        private readonly Dictionary<int, AssistantEditor> channels = new Dictionary<int, AssistantEditor>();

        public PartitionFactory(GroupInvoker proxies)
        {
            proxyGroup = proxies;
            assignerService = Assigner.TheAssigner.Service;
            // Subscribes OnConnectionChanged to connection events and OnDirectData to BulkTree
            // data, the type every channel built here uses.
            assignerService.timerHandle += OnConnectionChanged;
            assignerService.ViewLine(DirectDataType.BulkTree, OnDirectData);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RemoteProxyClients", SourceLevels.Warning, true, false);

        private void OnConnectionChanged(object sender, ConnectionEventArgs e)
        {
            try
            {
                ClientConnectionData client;
                // The whole event is handled under channelLock, so connection changes run one at a
                // time and do not overlap with channel lookups in GetChannel.
                lock (channelLock)
                {
                    client = e.Connection as ClientConnectionData;

                    // Only client endpoints are handled; any other connection data returns early.
                    if (client == null || client.EndpointType != ComponentType.Client)
                        return;

                    trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "AssignerServiceOnConnectionChanged with client {0} status={1}",
                        client.DiagName(), client.ClientStatus);

                    // Statuses not listed here leave proxies and channels unchanged.
                    switch (client.ClientStatus)
                    {
                        case ClientConnectionStatus.Connected:
                            CreateOrRefreshProxyClient(client);
                            break;
                        case ClientConnectionStatus.Stopped:
                            SuspendProxyClient(client);
                            break;
                        case ClientConnectionStatus.Disconnected:
                        case ClientConnectionStatus.Faulted:
                            RemoveProxyClient(client);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so an exception never propagates back into the
                // assigner service's event.
                trace.TraceEvent(TraceEventType.Error, 0, "AssignerServiceOnConnectionChanged exception {0}",
                                        ex);
            }
        }

        private void OnDirectData(int instanceId, DirectDataEventArgs data)
        {
            // Data for an instance id with no channel, for example after a suspend, is dropped.
            AssistantEditor channel = GetChannel(instanceId);
            if (channel != null)
                channel.QuoteStub(data);
        }

        private void RemoveProxyClient(ClientConnectionData client)
        {
            AssistantEditor channel = GetChannel(client.InstanceId);

            if (channel != null)
            {
                // The channel is marked closed before RemoveChannel disposes it and drops it from
                // the dictionary.
                channel.ClearPlugin = AspectSerializer.queryID;
                RemoveChannel(client.InstanceId);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClient: no channel for remote client {0}, it may already have been removed.", client.DiagName());
            }

            // SelectIcon runs on the proxy's tag name even when no channel was found; the removal
            // trace is written only when it returns true.
            ProxyClientDetails details = MakeProxyDetails(client);
            if (proxyGroup.SelectIcon(details.TagName))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClient: removed proxy {0}", details);
            }
        }

        /// <summary>
        /// Unlike RemoveProxyClient, this leaves the proxy in the group and only closes and drops
        /// the channel. A later Connected event with the same id therefore takes the rejoin branch
        /// in CreateOrRefreshProxyClient.
        /// </summary>
        private void SuspendProxyClient(ClientConnectionData client)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "SuspendProxyClient called for {0}", client.DiagName());
            AssistantEditor channel = GetChannel(client.InstanceId);

            if (channel != null)
            {
                channel.ClearPlugin = AspectSerializer.queryID;
                RemoveChannel(client.InstanceId);
            }
        }

        private void CreateOrRefreshProxyClient(ClientConnectionData client)
        {
            var proxy = MakeProxyDetails(client);
            // Whether a proxy with this tag name exists, and which id it has, chooses between the
            // restart, rejoin and new-client branches below.
            var currentProxy = proxyGroup.QuoteStub(proxy.TagName);

            AssistantEditor commsChannel;
            if ( currentProxy != null )
            {
                // A different instance id under the same tag name is treated as a restart.
                // SelectIcon is called for the tag name and the old id's channel is removed, then
                // a channel and ControlManager are added for the new id.
                if ( client.InstanceId != currentProxy.InstanceId )
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "CreateOrRefreshProxyClient: restart detected for {0} new id = {1}", currentProxy, client.InstanceId);

                    proxyGroup.SelectIcon(proxy.TagName);
                    this.RemoveChannel(currentProxy.InstanceId);
                    commsChannel = MakeNewCommsChannel(client);
                    proxyGroup.ExtractTextFile( new ControlManager( proxy, commsChannel, PartitionFactory.ProxyTimeout, client.InstanceId));
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "CreateOrRefreshProxyClient: rejoin after fault for {0}", currentProxy);
                    // The suspend disposed the old channel, so a new channel and proxy are built; a
                    // null channel means the id is still registered and the proxy is kept.
                    if ((commsChannel = MakeNewCommsChannel(client)) != null)
                    {
                        proxyGroup.SelectIcon(proxy.TagName);
                        proxyGroup.ExtractTextFile( new ControlManager( proxy, commsChannel, PartitionFactory.ProxyTimeout, client.InstanceId));
                    }
                }
            }
            else
            {
                // A new client gets a proxy only when its channel could be created; for a
                // duplicate id, nothing is added apart from the error trace.
                if ((commsChannel = MakeNewCommsChannel(client)) != null)
                {
                    proxyGroup.ExtractTextFile(new ControlManager(proxy, commsChannel, PartitionFactory.ProxyTimeout, client.InstanceId));
                    trace.TraceEvent(TraceEventType.Information, 0, "CreateOrRefreshProxyClient: added proxy {0}", proxy);
                }
            }
        }

        private ConnectionStack MakeNewCommsChannel(ClientConnectionData client)
        {
            ConnectionStack commsChannel = null;
            lock (channelLock)
            {
                // A duplicate id is traced and null is returned, leaving the registered channel in
                // place; the rejoin and new-client branches then add no proxy.
                if (channels.ContainsKey(client.InstanceId) == true)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "MakeNewCommsChannel: Channel with ID {0} already exists", client.InstanceId);
                }
                else
                {
                    // The name joins machine name and endpoint type with a bar, for example
                    // "Project Client Comms HOST|Client".
                    commsChannel = new ConnectionStack(assignerService, DirectDataType.BulkTree, client.InstanceId, "Project Client Comms " + client.EndpointMachineName + "|" + client.EndpointType);

                    channels.Add(client.InstanceId, commsChannel );
                }
            }
            return commsChannel;
        }

        private bool RemoveChannel(Int32 instanceId)
        {
            bool removed;
            lock (channelLock)
            {
                // The channel is disposed before it leaves the dictionary. Remove returns false
                // for an unknown id, and that value is the method's result.
                if ( channels.ContainsKey(instanceId) )
                    channels[ instanceId ].Dispose();

                removed = channels.Remove( instanceId);
            }
            return removed;
        }

        /// <summary>
        /// Gets communications channel for calling a remote client.
        /// </summary>
        /// <param name="instanceId">proxy client instance id</param>
        /// <returns>communication channel instance</returns>
        private AssistantEditor GetChannel(int instanceId)
        {
            AssistantEditor channel;
            lock (channelLock)
            {
                // An unknown id gives null instead of an exception, which every caller here
                // checks.
                channel = channels.ContainsKey(instanceId)
                                      ? channels[instanceId]
                                      : null;
            }

            return channel;
        }

        private ProxyClientDetails MakeProxyDetails(ClientConnectionData client)
        {
            ClientDetails details = new ClientDetails(client.EndpointType, client.EndpointMachineName, client.EndpointMacAddress, client.EndpointProcessId);

            String proxyId;
            String dataName;
            ClientDataBehaviour clientDataBehaviour;

            // Index 0 is the originator, and its dataName and proxyId are both the endpoint type
            // plus 0. Only Client endpoints get this far, so both are Client0.
            if ( client.Index == 0 )
            {
                // This is the proxy for the real client
                dataName = client.EndpointType + client.Index.ToString();
                proxyId = dataName; 
                clientDataBehaviour = ClientDataBehaviour.DataOriginator;
            }
            else
            {
                // This is a mirror proxy, there is one and only one Originator for each dataName
                dataName = string.Format("{0}{1}", ComponentType.Client, 0);
                // Mirrors share the originator's dataName Client0 and are numbered from zero:
                // Index 1 gives Client0Mirror0, and Index 3 gives Client0Mirror2.
                proxyId = dataName + MirrorSuffix + (client.Index - 1);
                clientDataBehaviour = ClientDataBehaviour.DataMirror;
            }
            return new ProxyClientDetails(details, clientDataBehaviour, proxyId, dataName);
        }
    }
}

using LZ4;

#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerService;

#endregion

namespace Project
{
    internal class VectorTree {
        #region Constants
        /// <summary>
        /// Time limit handed to every proxy this class creates; the unit is whatever ImageQueue
        /// expects.
        /// </summary>
        private const int ProxyClientTimeout = 60000;
        /// <summary>
        /// Middle part of the tag name given to clients with a non-zero Index, so mirror 1 becomes
        /// Client0Mirror0.
        /// </summary>
        private const string MirrorTagName = "Mirror";
        #endregion

        #region Instance data

        /// <summary>
        /// A reference to the networking object
        /// </summary>
        private readonly AssignerService assignerService;
        /// <summary>
        /// A reference to the singleton project object
        /// </summary>
        private readonly ProjectToken project;

        #endregion
        #region Class data

        /// <summary>
        /// A lock to protect the comms channel data structures
        /// </summary>
        private readonly object networkLock = new object();

        #endregion

        /// <summary>
        /// Data channels keyed by client instance id. Every read and write goes through
        /// networkLock, and an entry is disposed when it is removed.
        /// </summary>
        private readonly Dictionary<int, MenuLayout> commsChannels = new Dictionary<int, MenuLayout>();

        /// <summary>
        /// Subscribes to connection changes and to incoming Command data as soon as it is built, so
        /// events can arrive before the constructor returns.
        /// </summary>
        public VectorTree(ProjectToken project) {
            this.project = project;
            assignerService = Assigner.TheAssigner.Service;
            assignerService.handlerDisposed += AssignerServiceOnConnectionChanged;
            assignerService.OpenRegistry(DirectDataType.Command, ClientDataElementHandler);
        }
        #region Trace Source

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RemoteProxyClients", 
                System.Diagnostics.SourceLevels.Warning);

        #endregion
        #region NetworkHandler

        private void AssignerServiceOnConnectionChanged(object sender, ConnectionEventArgs connectionArgs)
        {
            try
            {
                // Connection events are serialized under networkLock. The helpers below take the
                // same lock again, which works because Monitor locks are re-entrant.
                lock (networkLock)
                {
                    // Only client endpoints are handled. Other endpoint types and other status
                    // values are ignored.
                    if (connectionArgs.Connection is ClientConnectionData connection && connection.EndpointType == ComponentType.Client)
                    {
                        traceSource.TraceEvent(TraceEventType.Verbose, 0,
                            "AssignerServiceOnConnectionChanged with client {0} status={1}",
                            connection.DiagName(), connection.ClientStatus);

                        switch (connection.ClientStatus)
                        {
                            case ClientConnectionStatus.Initiated:
                                // normal connection

                                CreateOrRefreshProxyClient(connection);
                                break;

                            case ClientConnectionStatus.Suspended:

                                SuspendProxyClient(connection);
                                break;

                            // Closed and Lost are handled the same way: the channel is released
                            // and the proxy is removed from the project.
                            case ClientConnectionStatus.Closed:
                            case ClientConnectionStatus.Lost:
                                RemoveProxyClient(connection);
                                break;
                        }
                    }

                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged and never rethrown, so one bad event cannot break the
                // handler chain of the assigner service.
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "AssignerServiceOnConnectionChanged exception {0}",
                    exception);
            }
        }
        #endregion
        #region ClientDataElementHandler

        /// <summary>
        /// Pass a <paramref name="dataArgs" /> to the comms channel of the client identified by <paramref name="clientInstanceId" />
        /// </summary>
        /// <param name="clientInstanceId">The id of the client sending the data</param>
        /// <param name="dataArgs">the client data</param>
        private void ClientDataElementHandler(int clientInstanceId, DirectDataEventArgs dataArgs)
        {
            // Data from a client with no channel, for example one that is suspended or removed, is
            // dropped without notice.
            var channel = FindCommsChannel(clientInstanceId);
            channel?.UnregisterProcess(dataArgs);
        }
        #endregion
        #region ClientProxy  housekeeping
        /// <summary>
        ///     Closes the connection to the client with the client data of <paramref name="clientData" /> and removes the associated
        ///     <see cref="ImageQueue" /> if present
        /// </summary>
        /// <param name="clientData"></param>
        private void RemoveProxyClient(ClientConnectionData clientData) {
            MenuLayout commsChannel = FindCommsChannel(clientData.InstanceId);

            if (commsChannel != null)
            {
                // The channel state is changed before disposal, so anything still holding the
                // channel sees it as closed.
                commsChannel.CleanTextFile = ConditionStream.childHandler;
                RemoveCommsChannel(clientData.InstanceId);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, 
                    "RemoveProxyClient: no channel for remote client {0}, it may already have been removed.",
                    clientData.DiagName());
            }

            // The proxy is removed by tag name even when no channel was found, so a repeated
            // Closed or Lost event does not leave a proxy behind.
            var proxyClientData = MakeProxyClientDetails(clientData);

            if (project.ToggleConnection(proxyClientData.TagName))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "RemoveProxyClient: removed proxy {0}",
                    proxyClientData);
            }
        }

        /// <summary>
        /// Suspends the CommsChannel associated with the client of <paramref name="clientData"/>.  Finds and removes the <see cref="MenuLayout"/> by instance id.
        /// </summary>
        /// <param name="clientData"></param>
        private void SuspendProxyClient(ClientConnectionData clientData)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, 
                "SuspendProxyClient called for {0}", clientData.DiagName());

            // Suspending removes the channel but keeps the proxy in the project, so a later
            // Initiated with the same instance id can rejoin it.
            var commsChannel = FindCommsChannel(clientData.InstanceId);
            if (commsChannel != null)
            {
                commsChannel.CleanTextFile = ConditionStream.childHandler;
                RemoveCommsChannel(clientData.InstanceId);
            }
        }

        /// <summary>
        ///     Creates or refreshes the ProxyClient for the client of <paramref name="clientData" />.  If an entry for the
        ///     connected client already exists, update its status to reflect the <see cref="ClientConnectionStatus" />
        ///     current when <paramref name="clientData" /> was captured.  Otherwise add a new entry for the connection.
        /// </summary>
        /// <param name="clientData"></param>
        private void CreateOrRefreshProxyClient(ClientConnectionData clientData)
        {
            var proxyClientData = MakeProxyClientDetails(clientData);

            // The existing proxy is looked up by tag name and not by id. This lets a restarted
            // client, which gets a new instance id, be matched to its old entry.
            var existingClient = project.UnregisterProcess(proxyClientData.TagName);

            MenuLayout commsChannel;
            if (existingClient != null)
            {
                // A different instance id means the same tag now belongs to a new process. The old
                // proxy and its channel are dropped and new ones are built.
                if (clientData.InstanceId != existingClient.InstanceId)
                {
                    // The client has been restarted and assigned a new instance id.
                    traceSource.TraceEvent(TraceEventType.Information, 0, 
                        "CreateOrRefreshProxyClient: restart detected for {0} new id = {1}", existingClient, clientData.InstanceId);

                    project.ToggleConnection(proxyClientData.TagName);
                    RemoveCommsChannel(existingClient.InstanceId);

                    commsChannel = MakeNewCommsChannel(clientData);
                    project.Exit(new ImageQueue(proxyClientData, commsChannel, ProxyClientTimeout, clientData.InstanceId));
                } else {
                    // Same id means the client is rejoining after a suspend. Its old channel was
                    // disposed on suspend, so a new channel and proxy are built for it.
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, 
                        "CreateOrRefreshProxyClient: rejoin after fault for {0}", existingClient);

                    // A null channel means the id is still registered (no suspend came first);
                    // the proxy and its channel are then kept as they are.
                    commsChannel = MakeNewCommsChannel(clientData);
                    if (commsChannel != null)
                    {
                        project.ToggleConnection(proxyClientData.TagName);
                        project.Exit(new ImageQueue(proxyClientData, commsChannel, ProxyClientTimeout, clientData.InstanceId));
                    }
                }
            }
            else
            {
                // new Client
                commsChannel = MakeNewCommsChannel(clientData);

                // A null channel means the id was already registered, so no proxy is added.
                if (commsChannel != null)
                {
                    project.Exit(new ImageQueue(proxyClientData, commsChannel, ProxyClientTimeout, clientData.InstanceId));
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, 
                        "CreateOrRefreshProxyClient: added proxy {0}", proxyClientData);
                }
            }
        }

        /// <summary>
        /// Creates the <see cref="PaneQueue"/> corresponding to the client of <paramref name="clientData"/> 
        /// </summary>
        /// <param name="clientData"></param>
        /// <returns></returns>
        private PaneQueue MakeNewCommsChannel(ClientConnectionData clientData) {
            // Stays null when a channel for the id already exists. Callers must check the result
            // for null.
            var commsChannel = default(PaneQueue);

            lock (networkLock)
            {
                if (commsChannels.ContainsKey(clientData.InstanceId))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "MakeNewCommsChannel: Channel with ID {0} already exists",
                        clientData.InstanceId);
                }
                else
                {
                    var nodes = assignerService;

                    const DirectDataType kind = DirectDataType.Command;
                    var instanceId = clientData.InstanceId;
                    var description = "Project Client Comms " + clientData.EndpointMachineName + @"|" + clientData.EndpointType;

                    commsChannel = new PaneQueue(nodes, kind, instanceId, description);
                    commsChannels.Add(clientData.InstanceId, commsChannel);
                }
            }

            return commsChannel;
        }
        /// <summary>
        /// Removes and disposes the <see cref="MenuLayout"/> instance with Id <paramref name="id"/>.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool RemoveCommsChannel(int id)
        {
            bool bResult;

            lock (networkLock)
            {
                // The channel is disposed before it is removed, so a removed channel is never left
                // open.
                if (commsChannels.ContainsKey(id))
                {
                    commsChannels[id].Dispose();
                }

                bResult = commsChannels.Remove(id);
            }

            return bResult;
        }

        private MenuLayout FindCommsChannel(int id) {
            MenuLayout result;

            lock (networkLock)
            {
                // A missing id gives null, never an exception.
                result = commsChannels.ContainsKey(id) ? commsChannels[id] : null;
            }

            return result;
        }

        /// <summary>
        ///     Convenience method to extract the components of a <see cref="ProxyClientDetails" /> object from a
        ///     <see cref="ClientConnectionData" /> object.
        /// </summary>
        /// <param name="clientData"></param>
        /// <returns></returns>
        private ProxyClientDetails MakeProxyClientDetails(ClientConnectionData clientData)
        {
            var clientDetails = new ClientDetails(clientData.EndpointType, clientData.EndpointMachineName,
                clientData.EndpointMacAddress, clientData.EndpointProcessId);

            // Index 0 is the originating client and takes a tag such as Client0. Index n greater
            // than 0 is a mirror, tagged Client0Mirror(n-1), for example Index 2 gives
            // Client0Mirror1.
            var tagName = clientData.Index == 0
                ? clientData.EndpointType + clientData.Index.ToString()
                : ComponentType.Client + 0.ToString() + MirrorTagName + (clientData.Index - 1);

            // Mirrors share the node name of the originator, Client0.
            var nodeName = clientData.Index == 0 ? tagName : ComponentType.Client + 0.ToString();

            var behaviour = clientData.Index == 0 ? ClientDataBehaviour.DataOriginator : ClientDataBehaviour.DataMirror;

            return new ProxyClientDetails(clientDetails, behaviour, tagName, nodeName);
        }
        #endregion
    }
}

/*
 * Turns connectivity discovery updates into a server list for the front-panel displays and carries
 * out the connection commands those displays send back. Each discovery update replaces the cached
 * connection list. The code then filters it, converts each entry into a display record with its
 * available commands, and sends the records through the list assigner. A returned command runs on
 * a background task under a non-blocking lock. It is matched to a cached connection by IP address,
 * published to PendingServerConnectionChange subscribers, and then applied to
 * NetworkConnectionManager. Authentication messages are forwarded to the displays, and two debug
 * CLI commands print the cached lists.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace PRIRORA.ConnectivityDiscoveryLib
{

    public class RemoteServerConnectivity
    {
        /// <summary>
        /// The connection index is set from the network group before any handler is subscribed. The
        /// command assigner is created without keeping a reference, so OnConnectionCommandReceive
        /// is reached only through its callback.
        /// </summary>
        public RemoteServerConnectivity()
        {
            NetworkConnectionManager.Instance.SetConnectionIndex(NetworkGroupManager.Instance.GetNetworkIndex());
            NetworkAuthenticationClient.Instance.AuthenticationMessageChanged += OnAuthenticationMessageChanged;

            ConnectivityDiscovery.Instance.ConnectionsChanged += OnDiscoveryConnectionChanged;
            new ConnectivityCommandAssignerFunction(cntServerConnectivityCommand, AssignerRegularity.PerConsole, 0, 0, OnConnectionCommandReceive);
            featuredObject = new ConnectivityAssignerFunction(cntServerListInfo, AssignerRegularity.PerConsole, 0, 0);
            PrintPage();
            new TerminalConnectivity();
        }

        private const string cntServerListInfo = "FrontPanelServerList";
        private const string cntServerConnectivityCommand = "FrontPanelConnectivityCommand";

        private static readonly SeverityTraceSource localTrace = new SeverityTraceSource("RemoteServerConnectivity", SourceLevels.Warning, true, false);

        /// <summary>
        /// This list is replaced wholesale on each discovery update and is null until the first one
        /// arrives. The command task reads it to resolve an IP address to connection data.
        /// </summary>
        private List<ServerConnectionData> discoveredConnections;
        /// <summary>
        /// Holds the display records for the filtered subset of discoveredConnections, rebuilt on
        /// each discovery update. It is read only by the CLI listing.
        /// </summary>
        private List<RemoteMachineData> currentEntity;

        /// <summary>
        /// This lock guards command execution in OnConnectionCommandReceive only. The discovery
        /// handler does not take it when it replaces the lists.
        /// </summary>
        private readonly object parse = new object();
        private readonly ConnectivityAssignerFunction featuredObject;

        [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances", Justification = "It's simple")]
        public event EventHandler<ServerConnectionChangeEventArgs> PendingServerConnectionChange;

        /// <summary>
        /// Entries that are not ServerConnectionData are dropped before filtering. For example, 5
        /// endpoints with 4 ServerConnectionData, of which 3 pass IsValidRemoteServerForDisplay,
        /// send 3 records. Fresh lists are assigned instead of mutating the old ones.
        /// </summary>
        private void OnDiscoveryConnectionChanged(object unused, ConnectionListEventArgs connectionListUpdateEventArgs)
        {
            localTrace.TraceEvent(TraceEventType.Information, 0, "OnDiscoveryConnectionChanged called with {0} endpoints", connectionListUpdateEventArgs.ConnectionList.Count);

            discoveredConnections = connectionListUpdateEventArgs.ConnectionList.OfType<ServerConnectionData>().ToList();

            List<ServerConnectionData> displayableConnections = discoveredConnections.Where(ServerDisplayFilter.IsValidRemoteServerForDisplay).ToList();

            currentEntity = new List<RemoteMachineData>();
            foreach (ServerConnectionData dataForGood in displayableConnections)
            {
                currentEntity.Add(ConvertConnectionDataToRemoteMachineData(dataForGood));
            }

            featuredObject.SendToDisplays(new RemoteMachineListValueEventArgs(currentEntity));
        }

        /// <summary>
        /// Subscribers are notified before the command is acted on. When scd is null, they receive
        /// an empty IP address.
        /// </summary>
        public void DoServerConnectionCommand(ServerConnectivityCommand cmd, ServerConnectionData scd = null)
        {
            SeverityTraces.UserActionAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "Connectivity command \"{0}\" actioned from GUI", cmd);

            string ipAddress = scd == null ? "" : scd.EndPointIpAddress;

            var sca = new ServerConnectionChangeEventArgs();
            sca.ServerIpAddress = ipAddress;
            sca.Command = cmd;
            PublishQueue(sca);

            switch (cmd)
            {
                // This is the command attached to the button labelled "Disconnect" on connected
                // servers in ConvertConnectionDataToRemoteMachineData. It clears the machine and
                // surface id.
                case ServerConnectivityCommand.None:
                    EnableAspect();
                    break;

                case ServerConnectivityCommand.ClearOfflineServer:
                    DeleteClient(scd);
                    break;

                // This path re-applies the network index and clears the IP address. It does not
                // clear the surface id.
                case ServerConnectivityCommand.Disconnect:
                    DeleteFunction();
                    break;

                case ServerConnectivityCommand.ConnectToRemote:
                    BuildImage(scd);
                    break;

                default:
                    localTrace.TraceEvent(TraceEventType.Warning, 0, "DoServerConnectionCommand: Can't handle server command {0}", cmd);
                    break;
            }
        }

        /// <summary>
        /// Only RemoteServerCommandData is handled; other command data is traced and ignored. The
        /// work runs on a task, so the assigner callback returns at once.
        /// </summary>
        private void OnConnectionCommandReceive(RemoteMachineCommandValueEventArgs message)
        {
            localTrace.TraceEvent(TraceEventType.Information, 0, "OnConnectionCommandReceive: {0}", message.CommandData);

            var server = message.CommandData as RemoteServerCommandData;
            if (server != null)
            {
                var args = new { serverCommandData = server, thiz = this, message };
                
                Task.Factory.StartNew(() =>
                {
                    // TryEnter has no timeout. A command that arrives while another is still
                    // running is dropped, not queued.
                    bool taken = System.Threading.Monitor.TryEnter(args.thiz.parse);

                    if (taken)
                    {
                        try
                        {
                            // The match is by IP address. If nothing matches, null is passed on:
                            // ClearOfflineServer then skips the removal but still resets, and
                            // ConnectToRemote logs an error.
                            ServerConnectionData actionable = args.thiz.discoveredConnections.FirstOrDefault(x => (x.EndPointIpAddress == args.message.CommandData.MachineIpAddr));
                            args.thiz.DoServerConnectionCommand(args.serverCommandData.ConnectionCommand, actionable);
                        }
                        finally
                        {
                            // Exit is in a finally block, so an exception from the command still
                            // releases the lock for later commands.
                            System.Threading.Monitor.Exit(args.thiz.parse);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The first RemoteServerData is built with an empty command list so each command can refer
        /// to it. A second record is then returned with the real commands and the connected flag. A
        /// status not listed in the switch gets no command. For example, an online server with
        /// ConnectedSuccessfully yields connected = true and one None command labelled
        /// "Disconnect".
        /// </summary>
        private RemoteMachineData ConvertConnectionDataToRemoteMachineData(ServerConnectionData connection)
        {
            var remoteMachine = new RemoteServerData(connection.ServerModel.ToString(), false, false, connection.EndpointUserName, connection.EndPointIpAddress,
                connection.EndpointNetworkComponentType, ServerConnectionDataEx.ServerStatusDescription(connection.ServerStatus), null, new List<RemoteMachineCommandData>());
            bool connected = false;

            var commands = new List<RemoteMachineCommandData>();

            // An offline server can only be cleared, whatever its connection status.
            if (connection.DiscoveryStatus == ServerDiscoveryStatus.Offline)
            {
                commands.Add(new RemoteServerCommandData(remoteMachine, ServerConnectivityCommand.ClearOfflineServer, "Clear"));
            }
            else
            {
                switch (connection.ServerStatus)
                {
                    case ServerConnectionStatus.IncompatibleVersions:
                    case ServerConnectionStatus.RejectedConnection:
                    case ServerConnectionStatus.ConnectedNegotiating:
                    case ServerConnectionStatus.Disconnected:
                    case ServerConnectionStatus.Disconnecting:
                        commands.Add(new RemoteServerCommandData(remoteMachine, ServerConnectivityCommand.ConnectToRemote, "Connect"));
                        break;
                    case ServerConnectionStatus.Connecting:
                    case ServerConnectionStatus.ConnectedSuccessfully:
                    case ServerConnectionStatus.InvalidOrError:
                        connected = true;
                        commands.Add(new RemoteServerCommandData(remoteMachine, ServerConnectivityCommand.None, "Disconnect"));
                        break;
                }
            }
            return new RemoteServerData(remoteMachine.ModelName, connected, false, remoteMachine.Name, remoteMachine.IpAddress,
                remoteMachine.NetworkComponentType, remoteMachine.StatusInfo, null, commands);
        }

        /// <summary>
        /// This resets the connection for this machine's own audio server type and clears the
        /// surface id.
        /// </summary>
        private void EnableAspect()
        {
            NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(ConnectionUtilities.MyAudioServerType());
            NetworkConnectionManager.Instance.ClearSurfaceId();
        }

        /// <summary>
        /// A null server still resets the connection and surface id; only the discovery removal is
        /// skipped.
        /// </summary>
        private void DeleteClient(ServerConnectionData serverToRemove)
        {
            if (serverToRemove != null)
            {
                ConnectivityDiscovery.Instance.RemoveConnection(serverToRemove);
            }
            NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(ConnectionUtilities.MyAudioServerType());
            NetworkConnectionManager.Instance.ClearSurfaceId();
        }

        private void DeleteFunction()
        {
            NetworkConnectionManager.Instance.SetConnectionIndex(NetworkGroupManager.Instance.GetNetworkIndex());
            NetworkConnectionManager.Instance.ClearMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType());
        }

        private void BuildImage(ServerConnectionData serverToDisplay)
        {
            if (serverToDisplay != null)
            {
                var serverUri = new Uri(serverToDisplay.Address);
                SeverityTraces.UserActionAlwaysTrace.TraceEvent(TraceEventType.Information, 0,
                    "ConnectToRemote: Connect to \"{0}\" version \"{1}\" IP \"{2}\"", serverToDisplay.ServerModel,
                    serverToDisplay.ControlSoftwareVersion, serverUri.Host);

                NetworkConnectionManager.Instance.SetMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType(), serverUri.Host);
            }
            else
            {
                localTrace.TraceEvent(TraceEventType.Error, 0, "DoServerConnectionCommand: Cannot connect to a server with null server connection data.");
            }
        }

        /// <summary>
        /// The message is passed to the displays unchanged, through the same assigner that carries
        /// the server list.
        /// </summary>
        private void OnAuthenticationMessageChanged(object unused, MsgEventArgs message)
        {
            // Forward all authentication messages to the UI to display the list of authentication boxes to display
            featuredObject.AllSendMessage(message);
        }

        // Publishes the event
        private void PublishQueue(ServerConnectionChangeEventArgs serverInfo)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            EventHandler<ServerConnectionChangeEventArgs> handler = PendingServerConnectionChange;
            if (handler != null)
                handler(this, serverInfo);
        }

        /// <summary>
        /// This registers a "FrontPanel" level holding both listing commands under the shared
        /// "Connectivity" CLI level, creating that level if needed.
        /// </summary>
        void PrintPage()
        {
            var frontPanelLevel = new CmdLevel("FrontPanel", "FrontPanel Connectivity UI debug.");
            frontPanelLevel.AddCmd(new Cmd("ShowAllCons", "Show all the AudioServers the UI knows about", ShowAllAvailableServerConnections));
            frontPanelLevel.AddCmd(new Cmd("ShowDisplayCons", "Show all the AudioServers the UI will display", ShowAllDisplayableServerConnections));
            (Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.")).AddCmd(frontPanelLevel);
        }

        // Handle CLI calls
        private void ShowAllAvailableServerConnections()
        {
            Console.WriteLine("All available connections:");
            Console.WriteLine();
            // Before any discovery update discoveredConnections is still null, so nothing is
            // listed.
            foreach (ServerConnectionData aServer in discoveredConnections ?? new List<ServerConnectionData>())
            {
                // Each connection prints itself with a four-space indent, followed by a blank
                // line.
                aServer.Show("    ");
                Console.WriteLine();
            }
        }

        private void ShowAllDisplayableServerConnections()
        {
            Console.WriteLine("Displayable connections:");
            Console.WriteLine();
            // Same as above: currentEntity is null until the first discovery update, so nothing is listed.
            foreach (RemoteMachineData aDisplay in currentEntity ?? new List<RemoteMachineData>())
            {
                // The output relies on the record's ToString.
                Console.WriteLine(aDisplay);
            }
        }
    }
}

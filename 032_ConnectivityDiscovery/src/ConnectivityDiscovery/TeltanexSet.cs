/*
 * Runs the front-panel server connectivity view. It publishes the discovered servers, each with
 * the one command the user may issue, and carries out those commands through the network
 * connection manager. Discovery updates arrive in OnDiscoveryConnectionChanged, which caches the
 * server connections, filters the ones to show, turns them into display records and sends them.
 * Commands from the display come back through OnConnectionCommandReceive, which finds the server
 * by IP in that cache and passes it to NavigateSolution. NavigateSolution raises keywordsCount
 * before acting on the command. Console debug commands registered in the constructor print both
 * cached lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Created once; the constructor wires every event and function, and all later work is driven
    /// by those callbacks.
    /// </summary>
    public class TeltanexSet
    {
        private const string ServerListFunctionName = "FrontPanelServerList";
        private const string ConnectivityCommandFunctionName = "FrontPanelConnectivityCommand";


        private static readonly SeverityTraceSource Trace = new SeverityTraceSource(
            "RemoteServerConnectivity", SourceLevels.Warning);  // "RemoteServerConnectivity" DEBUG_CONF

        /// <summary>
        /// Every server the last discovery update reported; replaced as a whole on each update and
        /// null before the first one.
        /// </summary>
        private List<ServerConnectionData> _connections;
        /// <summary>
        /// The display records last sent; rebuilt along with _connections.
        /// </summary>
        private List<RemoteMachineData> _displayedMachines;

        /// <summary>
        /// Sends the server list to displays and also forwards authentication messages through the
        /// same function.
        /// </summary>
        private readonly ResourceEventArgs _serverListFunction;

        /// <summary>
        /// Raised for every command NavigateSolution receives, before it is checked or applied.
        /// </summary>
        public event EventHandler<ServerConnectionChangeEventArgs> keywordsCount;

        public TeltanexSet()
        {
            // Starts in local mode by setting the connection index from the current network index,
            // which is also the first step of the Local command.
            NetworkConnectionManager.Instance.SetConnectionIndex(NetworkGroupManager.Instance.GetNetworkIndex());

            NetworkAuthenticationClient.Instance.AuthenticationMessageChanged += OnAuthenticationMessageChanged;

            ComponentScope.DisconnectDialog.categoryID += OnDiscoveryConnectionChanged;

            // Handle the FrontPanelConnectivityCommand function.
            new IconManager(ConnectivityCommandFunctionName, AssignerRegularity.OnChange, 0, 0, OnConnectionCommandReceive);

            _serverListFunction = new ResourceEventArgs(ServerListFunctionName, AssignerRegularity.OnChange, 0, 0);

            RegisterDebugCommands();

            new PackageTree();
        }

        private void OnDiscoveryConnectionChanged(object sender, ConnectionListEventArgs args)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                "OnDiscoveryConnectionChanged called with {0} endpoints",
                args.ConnectionList.Count);

            // Keeps only ServerConnectionData entries; other connection kinds in the update are
            // dropped.
            _connections = args.ConnectionList.OfType<ServerConnectionData>().ToList();

            // Lets pick out the ones that we actually want to show.
            List<ServerConnectionData> displayable = _connections.Where(ReferenceStream.ConnectWindow).ToList();

            // A new list is built and swapped in instead of clearing the old one.
            _displayedMachines = new List<RemoteMachineData>();

            foreach (ServerConnectionData connection in displayable)
            {
                _displayedMachines.Add(CreateRemoteMachineData(connection));
            }

            // Sends the full displayed list on every update, even when it is empty.
            _serverListFunction.SendToDisplays(new RemoteMachineListValueEventArgs(_displayedMachines));
        }

        /// <summary>
        /// server is optional; without it the event carries an empty IP. Inactive and Clear both
        /// drop the audio server machine and clear the surface id, and Clear first passes the
        /// server to ResolveDockingPane when one is given. Local restores the connection index and
        /// clears the machine IP. Remote points the audio server at the server's host.
        /// </summary>
        public void NavigateSolution(ServerConnectivityCommand command, ServerConnectionData server = null)
        {
            String ipAddress = "";
            if (server != null)
            {
                ipAddress = server.EndPointIpAddress;
            }
            var changeArgs = new ServerConnectionChangeEventArgs
            {
                ServerIpAddress = ipAddress,
                Command = command
            };

            // Notifies listeners before anything is validated, so subscribers also see a Remote
            // command with no server or an unrecognised command.
            OnServerConnectionChange(changeArgs);

            PRIRORA.Severity.SeverityTraces.UserActionAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "Connectivity {0}", command);

            if (command == ServerConnectivityCommand.Inactive)
            {
                NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(ConnectionUtilities.MyAudioServerType());
                NetworkConnectionManager.Instance.ClearSurfaceId();
            }
            else if (command == ServerConnectivityCommand.Clear)
            {
                if (server != null)
                {
                    ComponentScope.DisconnectDialog.ResolveDockingPane(server);
                }
                NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(ConnectionUtilities.MyAudioServerType());
                NetworkConnectionManager.Instance.ClearSurfaceId();
            }
            else if (command == ServerConnectivityCommand.Local)
            {
                NetworkConnectionManager.Instance.SetConnectionIndex(NetworkGroupManager.Instance.GetNetworkIndex());
                NetworkConnectionManager.Instance.ClearMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType());
            }
            else if (command == ServerConnectivityCommand.Remote)
            {
                if (server != null)
                {
                    Uri uri = new Uri(server.Address);

                    PRIRORA.Severity.SeverityTraces.UserActionAlwaysTrace.TraceEvent(TraceEventType.Information, 0,
                        "DoServerConnectionCommand: Connect to \"{0}\" version \"{1}\" IP \"{2}\"",
                        server.ServerModel, server.ControlSoftwareVersion, uri.Host);

                    NetworkConnectionManager.Instance.SetMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType(), uri.Host);

                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "DoServerConnectionCommand: Cannot connect to a server with null server connection data.");
                }
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "DoServerConnectionCommand: Can't handle server command {0}", command);
            }
        }

        private void OnConnectionCommandReceive(RemoteMachineCommandValueEventArgs args)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "OnConnectionCommandReceive: {0}",
                args.CommandData);

            // Command data of any other type is logged above and then ignored.
            RemoteServerCommandData commandData = args.CommandData as RemoteServerCommandData;

            // Servers are matched by IP; if several known servers share an IP, the first in
            // discovery order is used.
            if (commandData != null)
            {
                // _connections is null until the first discovery update, so a command arriving
                // before then finds no server here. If no known server has the address, server is null:
                // Remote then only logs an error, and Clear skips the discovery removal.
                ServerConnectionData server = _connections?.FirstOrDefault(
                    m => m.EndPointIpAddress == args.CommandData.MachineIpAddr);

                NavigateSolution(commandData.ConnectionCommand, server);
            }
        }



        /// <summary>
        /// Builds the display record for one server. Each record gets at most one command, chosen
        /// from the discovery status first and then from the connection status.
        /// </summary>
        private RemoteMachineData CreateRemoteMachineData(ServerConnectionData connection)
        {
            var serverData = new RemoteServerData
            {
                IpAddress = connection.EndPointIpAddress,
                NetworkComponentType = connection.EndpointNetworkComponentType,
                ModelName = connection.ServerModel.ToString(),
                Statusinfo = ServerConnectionDataEx.ServerStatusDescription(connection.ServerStatus),
                Name = connection.EndpointUserName
            };
            List<RemoteMachineCommandData> commands = new List<RemoteMachineCommandData>();

            if (connection.DiscoveryStatus == ServerDiscoveryStatus.DictionaryError)
            {
                // Incompatible control software version or unknown software error.
                // So there's nothing we (F/P UI) can do, so just report it.
                commands.Add(new RemoteServerCommandData(serverData, ServerConnectivityCommand.Clear, "Clear"));
            }
            else
            {
                // Statuses not listed here give an empty command list, so the display offers no
                // action for that server.
                switch (connection.ServerStatus)
                {
                    case ServerConnectionStatus.Inactive:
                    case ServerConnectionStatus.Activating:
                    case ServerConnectionStatus.Xilica:
                    case ServerConnectionStatus.RemoteXilica:
                    case ServerConnectionStatus.IncompatibleButCompatible:

                        // User can connect to it
                        commands.Add(
                            new RemoteServerCommandData(serverData, ServerConnectivityCommand.Remote, "Connect"));
                        break;

                    case ServerConnectionStatus.Local:
                    case ServerConnectionStatus.Remote:
                    case ServerConnectionStatus.PartiallyIncompatible:

                        // Connected is set only for servers that are in use; these are the only
                        // ones offered Disconnect.
                        serverData.Connected = true;
                        // User can disconnect from it
                        commands.Add(
                            new RemoteServerCommandData(serverData, ServerConnectivityCommand.Inactive, "Disconnect"));
                        break;
                }
            }

            // The command list is attached last, so each command built above refers to the same
            // serverData object the display receives.
            serverData.Commands = commands;
            return serverData;
        }

        private void OnAuthenticationMessageChanged(object sender, MsgEventArgs args)
        {
            // Authentication messages go to every display through the server-list function, not as
            // a separate feed.
            _serverListFunction.AllSendMessage(args);
        }

        private void OnServerConnectionChange(ServerConnectionChangeEventArgs args)
        {
            // With no subscribers, nothing is raised.
            keywordsCount?.Invoke(this, args);
        }


        /// <summary>
        /// Adds a "FrontPanel" scope with two console commands and hangs it under the
        /// "Connectivity" command group.
        /// </summary>
        private void RegisterDebugCommands()
        {
            var debugScope = new SymbolScope("FrontPanel", "FrontPanel Connectivity UI debug.");
            debugScope.HideMethod(new TeltanexScope("ShowAllCons", "Show all the AudioServers the UI knows about",
                ShowAllConnections));
            debugScope.HideMethod(new TeltanexScope("ShowDisplayCons",
                "Show all the AudioServers the UI will display",
                ShowDisplayedConnections));
            Singleton<DriveSerializer>.Instance.NavigateReferenceAndTestStream("Connectivity",
                "Connectivity commands.").HideMethod(debugScope);
        }

        private void ShowAllConnections()
        {
            Console.WriteLine("All available connections:");
            Console.WriteLine();
            // Prints nothing before the first discovery update instead of failing on a null list.
            foreach (ServerConnectionData connection in _connections ?? new List<ServerConnectionData>())
            {
                connection.Show("    ");
                Console.WriteLine();
            }
        }

        private void ShowDisplayedConnections()
        {
            Console.WriteLine("Displayable connections:");
            Console.WriteLine();
            // Like ShowAllConnections, this tolerates a null list before the first update, and
            // each record is printed through its ToString.
            foreach (RemoteMachineData machine in _displayedMachines ?? new List<RemoteMachineData>())
            {
                Console.WriteLine(machine);
            }
        }
    }
}

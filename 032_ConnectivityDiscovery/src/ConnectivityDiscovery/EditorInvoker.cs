/*
 * Bridges server discovery and the front-panel displays. Each discovery update replaces the known
 * server list, filters it with IsDisplayable, turns each kept server into a RemoteServerData with
 * its menu command, and sends the result through serverListFunction. A command chosen on a display
 * comes back through OnConnectionCommandReceive. That method looks up the server by IP address in
 * the latest discovery list and hands the command to QuoteReference. QuoteReference raises
 * timerInstance first and then changes the audio-server machine setting in
 * NetworkConnectionManager; authentication messages go to displays unchanged, and two debug
 * commands print the stored lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class EditorInvoker
    {
        private static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("RemoteServerConnectivity", SourceLevels.Warning);

        /// <summary>
        /// Every ServerConnectionData from the latest discovery update, replaced as a whole each
        /// time and null until the first update, which is why the readers below guard against null.
        /// </summary>
        private List<ServerConnectionData> allConnections;

        /// <summary>
        /// The entries last sent to displays, rebuilt from allConnections on each update; apart
        /// from that rebuild it is read only by the ShowDisplayCons debug command.
        /// </summary>
        private List<RemoteMachineData> displayedMachines;

        private const string ServerListFunctionName = "FrontPanelServerList";

        private const string ConnectivityCommandFunctionName = "FrontPanelConnectivityCommand";

        private readonly ProjectSettings serverListFunction;

        public EditorInvoker()
        {
            NetworkAuthenticationClient.Instance.AuthenticationMessageChanged += OnAuthenticationMessageChanged;

            MemoryStream.GenerateDockingPane.filterInitialized += OnDiscoveryConnectionChanged;

            // The callback routes display commands into OnConnectionCommandReceive; the created
            // object is not kept in a field here.
            new BuilderResolver(ConnectivityCommandFunctionName, AssignerRegularity.Preferred, 0, 0, OnConnectionCommandReceive);

            serverListFunction = new ProjectSettings(ServerListFunctionName, AssignerRegularity.Preferred, 0, 0);

            RegisterDebugCommands();

            new StreamTable();
        }

        private void OnDiscoveryConnectionChanged(object sender, ConnectionListEventArgs args)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "OnDiscoveryConnectionChanged called with {0} endpoints", args.ConnectionList.Count);

            // OfType drops any entries that are not ServerConnectionData, so they are neither
            // displayed nor found by later commands.
            allConnections = args.ConnectionList.OfType<ServerConnectionData>().ToList();

            List<ServerConnectionData> displayable = allConnections.Where(IsDisplayable).ToList();

            // A fresh list is built on each update, so this method never modifies the list object
            // it passed to SendToDisplays on an earlier update.
            displayedMachines = new List<RemoteMachineData>();

            foreach (ServerConnectionData connection in displayable)
            {
                displayedMachines.Add(CreateRemoteMachineData(connection));
            }

            serverListFunction.SendToDisplays(new RemoteMachineListValueEventArgs(displayedMachines));
        }

        private void OnAuthenticationMessageChanged(object sender, MsgEventArgs args)
        {
            // Authentication message changes are passed to every display as received, with no
            // filtering here.
            serverListFunction.AllSendMessage(args);
        }

        /// <summary>
        /// Runs one connectivity command. It raises timerInstance with the command and the server's
        /// endpoint IP, which is an empty string when connection is null, logs the user action,
        /// then applies the command to the audio-server entry in NetworkConnectionManager.
        /// Subscribers therefore see the command before the manager's state changes.
        /// </summary>
        public void QuoteReference(ServerConnectivityCommand command, ServerConnectionData connection = null)
        {
            string ipAddress = "";

            if (connection != null)
            {
                ipAddress = connection.EndPointIpAddress;
            }

            ServerConnectionChangeEventArgs args = 
                new ServerConnectionChangeEventArgs { ServerIpAddress = ipAddress, Command = command };

            RaiseServerConnectionChange(args);

            SeverityTraces.UserActionAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "Connectivity {0}", command);

            // Disconnect and ConnectToChosen both end by setting no machine for the audio-server
            // type. ConnectToChosen first passes the chosen connection to AttachNode, but only
            // when a matching connection was found.
            if (command == ServerConnectivityCommand.Disconnect)
            {
                NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(ConnectionUtilities.MyAudioServerType());
            }
            else if (command == ServerConnectivityCommand.ConnectToChosen)
            {
                if (connection != null)
                {
                    MemoryStream.GenerateDockingPane.AttachNode(connection);
                }

                NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(ConnectionUtilities.MyAudioServerType());
            }
            else if (command == ServerConnectivityCommand.ClearMachineIp)
            {
                NetworkConnectionManager.Instance.ClearMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType());
            }
            else if (command == ServerConnectivityCommand.ConnectToMachineIp)
            {
                if (connection != null)
                {
                    Uri uri = new Uri(connection.Address);

                    SeverityTraces.UserActionAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "Connect to \"{0}\" version \"{1}\" IP \"{2}\"", connection.ServerModel, connection.ControlSoftwareVersion, uri.Host);

                    NetworkConnectionManager.Instance.SetMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType(), uri.Host);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "OnConnectionCommandReceive: cannot connect to a server with null IP address");
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "OnConnectionCommandReceive: Can't handle server command {0}", command);
            }
        }

        private void OnConnectionCommandReceive(RemoteMachineCommandValueEventArgs args)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "OnConnectionCommandReceive: {0}", args.CommandData);

            // Command data of any other type is dropped after the trace above.
            RemoteServerCommandData commandData = args.CommandData as RemoteServerCommandData;

            if (commandData != null)
            {
                // allConnections is null until the first discovery update, so a command received
                // before then finds no connection. If no address matches, connection stays null and the
                // ConnectToMachineIp branch logs an error.
                ServerConnectionData connection = allConnections?.FirstOrDefault(delegate (ServerConnectionData candidate)
                {
                    // Matching is exact string equality of the IP text, so differently formatted
                    // forms of the same address do not match.
                    return candidate.EndPointIpAddress == args.CommandData.MachineIpAddr;
                });

                QuoteReference(commandData.ConnectionCommand, connection);
            }
        }

        /// <summary>
        /// Copies display fields from the connection and attaches at most one menu command. A
        /// server already in the front panel gets ConnectToChosen labelled Clear; otherwise the
        /// connection status picks Connect or Disconnect, and any other status leaves the command
        /// list empty.
        /// </summary>
        private RemoteMachineData CreateRemoteMachineData(ServerConnectionData connection)
        {
            RemoteServerData machine = new RemoteServerData();

            machine.IpAddress = connection.EndPointIpAddress;
            machine.NetworkComponentType = connection.EndpointNetworkComponentType;
            machine.ModelName = connection.ServerModel.ToString();
            machine.Statusinfo = connection.ServerStatus.ServerStatusDescription();
            machine.Name = connection.EndpointUserName;

            List<RemoteMachineCommandData> commands = new List<RemoteMachineCommandData>();

            if (connection.DiscoveryStatus == ServerDiscoveryStatus.InFrontPanel)
            {
                commands.Add(new RemoteServerCommandData(machine, ServerConnectivityCommand.ConnectToChosen, "Clear"));
            }
            else
            {
                switch (connection.ServerStatus)
                {
                    default:
                        // unknown - don't show menu
                        break;
                    case ServerConnectionStatus.NotConnected:
                    case ServerConnectionStatus.NotResponding:
                    case ServerConnectionStatus.ConnectFailed:
                    case ServerConnectionStatus.ConnectionLost:
                    case ServerConnectionStatus.Failed:
                        commands.Add(new RemoteServerCommandData(machine, ServerConnectivityCommand.ConnectToMachineIp, "Connect"));
                        break;
                    case ServerConnectionStatus.AlreadyConnected:
                    case ServerConnectionStatus.OutOfDate:
                    case ServerConnectionStatus.InterfaceMismatch:
                        // Connected is set only for these three statuses, so OutOfDate and
                        // InterfaceMismatch servers also show as connected and offer Disconnect.
                        machine.Connected = true;
                        commands.Add(new RemoteServerCommandData(machine, ServerConnectivityCommand.Disconnect, "Disconnect"));
                        break;
                }
            }

            machine.Commands = commands;

            return machine;
        }

        /// <summary>
        /// Rejects hidden, local and unnamed servers, then accepts a server if its version text
        /// starts with the 0.5.0 prefix or its protocol version is exactly 4.0. For example,
        /// "Control Software: 0.5.0 build" with protocol 3.2 is shown, other software with protocol
        /// 4.0 is shown, and other software with protocol 4.1 is hidden.
        /// </summary>
        private bool IsDisplayable(ServerConnectionData connection)
        {
            if (connection.HideFromUser)
            {
                return false;
            }

            if (connection.IsLocal || string.IsNullOrWhiteSpace(connection.EndpointUserName))
            {
                return false;
            }

            if (connection.ControlSoftwareVersion.StartsWith("Control Software: 0.5.0"))
            {
                return true;
            }

            return connection.ConnectionProtocolMajorVer == 4 && connection.ConnectionProtocolMinorVer == 0;
        }

        /// <summary>
        /// Builds a FrontPanel group with the two listing commands and adds it under the
        /// Connectivity entry.
        /// </summary>
        private void RegisterDebugCommands()
        {
            PartitionSerializer group = new PartitionSerializer("FrontPanel", "FrontPanel Connectivity UI debug.");

            group.CheckMenuItem(new TreeNodeSerializer("ShowAllCons", "Show all the AudioServers the UI knows about", new SymbolOptions(ShowAllConnections)));

            group.CheckMenuItem(new TreeNodeSerializer("ShowDisplayCons", "Show all the AudioServers the UI will display", new SymbolOptions(ShowDisplayConnections)));

            Singleton<PathConverter>.Instance.OrderStream("Connectivity", "Connectivity commands.").CheckMenuItem(group);
        }

        private void ShowAllConnections()
        {
            Console.WriteLine("All available connections:");

            Console.WriteLine();

            // Before the first discovery update allConnections is still null, so nothing is
            // listed.
            foreach (ServerConnectionData connection in allConnections ?? new List<ServerConnectionData>())
            {
                connection.Show("    ");

                Console.WriteLine();
            }
        }

        private void ShowDisplayConnections()
        {
            Console.WriteLine("Displayable connections:");

            Console.WriteLine();

            // The same null guard applies here, because displayedMachines is also unset until the
            // first discovery update.
            foreach (RemoteMachineData machine in displayedMachines ?? new List<RemoteMachineData>())
            {
                Console.WriteLine(machine);
            }
        }

        /// <summary>
        /// Raised only from QuoteReference; with no subscribers the null-conditional call does
        /// nothing.
        /// </summary>
        private void RaiseServerConnectionChange(ServerConnectionChangeEventArgs args)
        {
            timerInstance?.Invoke(this, args);
        }

        public event EventHandler<ServerConnectionChangeEventArgs> timerInstance;
    }
}

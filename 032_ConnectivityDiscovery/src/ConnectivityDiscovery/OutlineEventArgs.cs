/*
 * Builds the list of remote machines authenticating with this server, turns each one into display
 * data with a status text and a set of commands, and publishes both the list and a per-client
 * connection status through two display functions. CheckMenuItem rebuilds all of this from the
 * authentication database under _lock. OnConnectionCommandReceive takes the command a user picks
 * on the display, under the same lock, and turns it into an allow, disconnect, ban or unban call.
 * Slot state lives in _slots, and its assign and deassign events are forwarded to the server's
 * slot assignments. Console debug commands print the cached lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.CmdInterp;
using Project;
using PRIRORA.AssignerService;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class OutlineEventArgs
    {

        /// <summary>
        /// Names of the three display functions: urlList is the name given to the command function
        /// whose callback is OnConnectionCommandReceive, cancelInitialized carries the client list,
        /// and parentVersion carries the per-client status list.
        /// </summary>
        public const String urlList = "AudioServerConnectivityCommand"
                                      , cancelInitialized = "AudioServerClientList"
                                      , parentVersion = "AudioServerClientsStatus"
            ;


        /// <summary>
        /// Serialises CheckMenuItem and OnConnectionCommandReceive, so a user command is never
        /// handled while _authClients, _displayClients and _slots are being rebuilt.
        /// </summary>
        readonly object _lock = new object();

        /// <summary>
        /// Slot bookkeeping. CheckMenuItem feeds it the authenticating clients. It is then asked
        /// for a client's slot, the machine held in a slot and the slot ids to offer, and it raises
        /// the assign and deassign events handled below.
        /// </summary>
        readonly ActionDesigner _slots;

        public OutlineEventArgs()
        {
            _slots = new ActionDesigner(DockingPaneTokenRegistryTree.CheckMenuItem);

            // Forwards every slot change reported by _slots to the server-wide slot assignments,
            // through OnSlotAssigned and OnSlotDeassigned.
            _slots.userDataID += OnSlotAssigned;
            _slots.categoryID += OnSlotDeassigned;


            // _isTestEnv is a field initializer, so it is already set when the constructor body
            // runs. Only in development mode, on a console, or when pretending to be on one are
            // the database update and the server's cancelInitialized action wired up here.
            if (_isTestEnv)
            {
                AuthenticationDatabase.Instance
                                      .AuthenticationDatabaseUpdated +=
                    delegate
                    {
                        // Any change to the authentication database rebuilds and republishes the
                        // client list.
                        CheckMenuItem();
                    };

                Singleton<NodeRegistryTree>
                        .Instance.Server.Actions.cancelInitialized +=
                    delegate
                    {
                        // When the server raises this action, a disconnection is requested for
                        // each authenticating client the database reports at that moment, with its
                        // component type passed as the enum name.
                        foreach (var client in AuthenticationDatabase.Instance.GetAuthenticatingClients())
                        {
                            AuthenticationDatabase.Instance
                                .RequestDisconnection(client.IpAddress, client.NetworkComponentType.ToString());
                        }
                    };
            }

            // Both display functions are created with the HeartbeatInterval5s setting and zero for
            // the two further arguments.
            _clientListFunction = new ResourceEventArgs(cancelInitialized, AssignerRegularity.HeartbeatInterval5s, 0, 0);
            _clientsStatusFunction = new ResourceEventArgs(parentVersion,
                AssignerRegularity.HeartbeatInterval5s, 0, 0);
            // The command function gets OnConnectionCommandReceive as its callback, so choices
            // made on the display arrive there.
            new IconManager(urlList, AssignerRegularity.HeartbeatInterval5s, 0, 0, OnConnectionCommandReceive);

            PublishConsoleDebugCommands();
        }


        static readonly SeverityTraceSource _ =
            new SeverityTraceSource("RemoteClientConnectivity"
                                    , SourceLevels.Warning
                                    , true
                                    , false);

        readonly bool _isTestEnv =
            ProcessUtil.IsInDevelopmentMode ||
            ProcessUtil.IsOnAConsole ||
            ProcessUtil.PretendOnAConsole;


        /// <summary>
        /// Passes the two data items of the assigned slot (e.Data.urlList and
        /// e.Data.cancelInitialized) to the server with the Assign command. OnSlotDeassigned does
        /// the same with Deassign.
        /// </summary>
        void OnSlotAssigned(
            object sender, WindowAttribute e)
        {
            Singleton<NodeRegistryTree>
                    .Instance.ServerSlotAssignments.JoinAspect(
                        SlotAssignmentCommand.Assign,
                        e.Data.urlList,
                        e.Data.cancelInitialized);
        }

        void OnSlotDeassigned(
            object sender, WindowAttribute e)
        {
            Singleton<NodeRegistryTree>
                    .Instance.ServerSlotAssignments.JoinAspect(
                        SlotAssignmentCommand.Deassign,
                        e.Data.urlList,
                        e.Data.cancelInitialized);
        }


        /// <summary>
        /// Unfiltered snapshot of the authenticating clients from the last CheckMenuItem. It is
        /// null until that first run, and the ShowAllClients console command reports that case
        /// separately.
        /// </summary>
        List<AuthenticatingSubscriberInformation> _authClients;


        /// <summary>
        /// Rebuilds the display list under _lock. It snapshots the authenticating clients, hands
        /// them to _slots, and keeps only clients whose type is not Client and that sit outside our
        /// network group. It converts each kept client with MakeRemoteClientData, then publishes
        /// the list followed by the status list. Example: of three clients, one of type Client and
        /// one in our group, only one is displayed.
        /// </summary>
        public void CheckMenuItem()
        {
            lock (_lock)
            {
                _authClients =
                    AuthenticationDatabase.Instance
                                          .GetAuthenticatingClients()
                                          .ToList();

                _.TraceEvent(TraceEventType.Verbose, 0
                             , "UpdateClientList: starting with {0} clients",
                             _authClients.Count);

                // _slots must be updated before any display data is made, because
                // MakeRemoteClientData reads each client's slot back from it.
                _slots.SplitStore(_authClients);

                // A new list replaces the old one instead of clearing it, so a list already handed
                // to the displays is not changed afterwards.
                _displayClients = new List<RemoteMachineData>();

                foreach (var client in _authClients.Where(info => info.NetworkComponentType != NetworkComponentType.Client))
                {
                    if (!NetworkDatabase.Instance
                                        .MachineInSameNetworkGroupAsUs(
                                            client.IpAddress))
                    {
                        _displayClients.Add(MakeRemoteClientData(client));
                    }
                }

                _clientListFunction.SendToDisplays(
                    new RemoteMachineListValueEventArgs(_displayClients));
                // Sent after the list, so the status entries follow the order of _displayClients.
                SendClientsStatus();
            }
        }


        /// <summary>
        /// Builds one status entry per displayed client, in list order. Any Statusinfo containing
        /// "Connected", such as "Connected (slot 2)", becomes Connected. Banned, Offline and the
        /// two awaiting texts become Unreachable.
        /// </summary>
        void SendClientsStatus()
        {
            var dataValueEventArgs = new ConnectionDataValueEventArgs();
            foreach (var e in _displayClients)
            {
                if (e.Statusinfo.Contains("Connected"))
                {
                    dataValueEventArgs.Connections.Add(new ClientConnectionData {ClientStatus = ClientConnectionStatus.Connected});
                }
                else
                {
                    dataValueEventArgs.Connections.Add(new ClientConnectionData { ClientStatus = ClientConnectionStatus.Unreachable });
                }
            }

            _clientsStatusFunction.SendToDisplays(dataValueEventArgs);
        }

        /// <summary>
        /// Converts one authenticating client into display data. Machine name and user name are
        /// looked up in the network database by IP address. The status text and command set follow
        /// the first flag that is set, checked in this order: banned, connection problem, accepted,
        /// valid password; if none is set, the client is awaiting a password.
        /// </summary>
        RemoteMachineData MakeRemoteClientData(
            AuthenticatingSubscriberInformation client)
        {
            var ret = new RemoteClientData
            {
                Name = NetworkDatabase.Instance.GetMachineName(client.IpAddress),
                UserName = NetworkDatabase.Instance.GetUserName(client.IpAddress),
                IpAddress = client.IpAddress,
                NetworkComponentType = client.NetworkComponentType.ToString()
            };

            var slot = _slots.LoadControl(client.IpAddress);
            string slotStr = "";
            // A known slot is appended to the status text. Example: slot 3 gives " (slot 3)", so
            // the status reads "Connected (slot 3)"; with no slot the suffix stays empty.
            if (slot.HasValue)
            {
                slotStr = string.Format(" (slot {0})", slot.Value);
            }

            _.TraceEvent(TraceEventType.Verbose, 0, "MakeRemoteClientData: client {0} has showfile slot={1}", client.IpAddress,
                         slot.HasValue ? slot.Value.ToString(CultureInfo.InvariantCulture) : "null");
            _.TraceEvent(TraceEventType.Verbose, 0, "AuthClient: banned={0} conprob={1} accepted={2} pwdok={3} slot={4}",
                         client.Banned, client.ConnectionProblem, client.ConnectionAccepted, client.PasswordAttemptValid,
                         slot.HasValue ? slot.Value.ToString(CultureInfo.InvariantCulture) : "null");

            // Banned takes precedence over every other flag, and the only command offered is
            // Un-ban.
            if (client.Banned)
            {
                ret.Statusinfo = "Banned";

                ret.Commands.Add(
                    new RemoteClientCommandData(ret,
                                                ClientConnectionCommand.Unban,
                                                "Un-ban"));
            }
            else if (client.ConnectionProblem)
            {
                ret.Statusinfo = "Offline" + slotStr;

                ret.Commands = MakeConnectedClientCommands(ret, slot);
            }
            else if (client.ConnectionAccepted)
            {
                ret.Statusinfo = "Connected" + slotStr;

                ret.Commands = MakeConnectedClientCommands(ret, slot);
            }
            else if (client.PasswordAttemptValid)
            {
                // A client with a valid password that already holds a slot above zero is allowed
                // at once, without waiting for a choice on the display. A missing or zero slot
                // leaves it awaiting authorisation, with one connect command per offered slot.
                if (slot.HasValue && slot.Value > 0)
                {
                    AuthenticateAndAssignSlotToClient(ret.IpAddress, ret.NetworkComponentType, slot);
                }
                else
                {
                    ret.Statusinfo = "Awaiting authorisation";

                    ret.Commands = MakeAwaitingClientCommands(ret);
                }
            }
            else
            {
                // With no flag set, the client is still entering its password, yet it gets the
                // same Disconnect and Ban commands as a connected client.
                ret.Statusinfo = "Awaiting password from user";

                ret.Commands =
                    MakeConnectedClientCommands(ret, slot);
            }

            _.TraceEvent(TraceEventType.Verbose, 0,
                         "MakeRemoteClientData: made client data \"{0}\"",
                         ret);

            return ret;
        }

        /// <summary>
        /// Disconnect and Ban commands that carry the client's current slot, so the slot comes back
        /// with the command in OnConnectionCommandReceive.
        /// </summary>
        List<RemoteMachineCommandData> MakeConnectedClientCommands(
            RemoteClientData clientData, int? slot)
        {
            var ret = new List<RemoteMachineCommandData>();

            var cmd =
                new RemoteClientCommandData(clientData,
                                            ClientConnectionCommand.Disconnect,
                                            "Disconnect")
                {
                    SlotAssignmentIndex = slot
                };
            ret.Add(cmd);

            cmd = new RemoteClientCommandData(clientData,
                                              ClientConnectionCommand.Ban,
                                              "Ban")
            {
                SlotAssignmentIndex = slot
            };
            ret.Add(cmd);

            return ret;
        }

        /// <summary>
        /// Makes one ConnectToSlot command for each slot id from _slots.QuoteOptions(), then adds
        /// Disconnect and Ban without a slot. Example: ids 1 and 4 give "Connect to slot 1",
        /// "Connect to slot 4", "Disconnect" and "Ban".
        /// </summary>
        List<RemoteMachineCommandData> MakeAwaitingClientCommands(
            RemoteClientData clientData)
        {
            var ret = new List<RemoteMachineCommandData>();

            var freeSlots = _slots.QuoteOptions();
            foreach (var slotId in freeSlots)
            {
                var cmd =
                    new RemoteClientCommandData(clientData,
                                                ClientConnectionCommand.ConnectToSlot,
                                                "Connect to slot " +
                                                slotId)
                    {SlotAssignmentIndex = slotId};
                ret.Add(cmd);
            }

            ret.Add(new RemoteClientCommandData(clientData,
                                                ClientConnectionCommand.Disconnect,
                                                "Disconnect"));
            ret.Add(new RemoteClientCommandData(clientData,
                                                ClientConnectionCommand.Ban,
                                                "Ban"));
            return ret;
        }


        /// <summary>
        /// Clients shown on the display, as built by the latest CheckMenuItem; null before the
        /// first run.
        /// </summary>
        List<RemoteMachineData> _displayClients;


        /// <summary>
        /// Handles a command picked on the display, under _lock. Command data of any other type is
        /// ignored, and so are commands other than the four handled here. Ban passes the component
        /// type as a string, while Unban needs only the IP address.
        /// </summary>
        void OnConnectionCommandReceive(
            RemoteMachineCommandValueEventArgs args)
        {
            lock (_lock)
            {
                var cmdt = args.CommandData as RemoteClientCommandData;
                if (cmdt != null)
                {
                    var commandData = cmdt;

                    _.TraceEvent(TraceEventType.Verbose, 0,
                                 "OnConnectionCommandReceive: Called with {0}", commandData);

                    if (commandData.ConnectionCommand ==
                        ClientConnectionCommand.ConnectToSlot)
                        AuthenticateAndAssignSlotToClient(commandData.MachineIpAddr,
                                   commandData.MachineComponentType,
                                   commandData.SlotAssignmentIndex);
                    else if (commandData.ConnectionCommand ==
                             ClientConnectionCommand.Disconnect)
                        DisconnectAndDeassignClientSlot(commandData.MachineIpAddr,
                                        commandData.MachineComponentType,
                                        commandData.SlotAssignmentIndex);
                    else if (commandData.ConnectionCommand ==
                             ClientConnectionCommand.Ban)
                        AuthenticationDatabase.Instance.BanConnection(
                            commandData.MachineIpAddr,
                            commandData.MachineComponentType);
                    else if (commandData.ConnectionCommand ==
                             ClientConnectionCommand.Unban)
                        AuthenticationDatabase.Instance.UnBanConnection(
                            commandData.MachineIpAddr);
                }
            }
        }

        /// <summary>
        /// Allows the connection with the given slot only when that slot is empty or already holds
        /// this same IP address. A null slot does nothing beyond the trace. The component type
        /// string is parsed back into NetworkComponentType, the reverse of the ToString used when
        /// the display data was built, and a string that does not parse is traced as an error.
        /// </summary>
        void AuthenticateAndAssignSlotToClient(
            string ipAddress,
            string componentType,
            int? slot)
        {
            _.TraceEvent(TraceEventType.Verbose, 0,
                         "AuthenticateAndAssignSlotToClient: {0} slot={1}",
                         ipAddress,
                         slot.HasValue ? slot.Value.ToString(CultureInfo.InvariantCulture) : "null");

            if (slot.HasValue)
            {
                var requestedMachine =
                    _slots.NavigateSolution(slot.Value);

                // A blank or whitespace value means no machine holds the slot, and a matching IP
                // address lets a client confirm its own slot again.
                if (string.IsNullOrWhiteSpace(requestedMachine) ||
                    requestedMachine.Equals(ipAddress))
                {
                    NetworkComponentType networkComponentType;
                    if (Enum.TryParse(componentType,
                                      out networkComponentType))
                        AuthenticationDatabase.Instance.AllowConnection(
                            ipAddress, networkComponentType,
                            slot);
                    else
                        _.TraceEvent(TraceEventType.Error, 0,
                                     "AuthenticateAndAssignSlotToClient: Bad networkComponentType \"{0}\"",
                                     componentType);
                }
                else
                {
                    _.TraceEvent(TraceEventType.Error, 0,
                                 "AuthenticateAndAssignSlotToClient: can't assign \"{0}\" to slot {1}, slot is already assigned",
                                 ipAddress, slot.Value);
                }
            }
        }

        /// <summary>
        /// Asks the authentication database to disconnect the client. The slot is only written to
        /// the trace here.
        /// </summary>
        void DisconnectAndDeassignClientSlot(
            string ipAddress, string componentType,
            int? slot)
        {
            _.TraceEvent(TraceEventType.Verbose, 0,
                         "DisconnectAndDeassignClientSlot: {0} slot={1}",
                         ipAddress,
                         slot.HasValue ? slot.Value.ToString(CultureInfo.InvariantCulture) : "null");
            AuthenticationDatabase.Instance
                                  .RequestDisconnection(ipAddress,
                                                        componentType);
        }


        ResourceEventArgs _clientListFunction;
        ResourceEventArgs _clientsStatusFunction;


        /// <summary>
        /// Registers a Master command group with the ShowAllClients, ShowDisplayClients and Slots
        /// debug commands under the console's Connectivity group.
        /// </summary>
        void PublishConsoleDebugCommands()
        {
            var conCmd = new SymbolScope("Master",
                                          "Master Connectivity UI debug.");

            conCmd.HideMethod(new TeltanexScope("ShowAllClients", "Show all the authenticating FP clients we know about",
                                               _ShowAllAuthClients));
            conCmd.HideMethod(new TeltanexScope("ShowDisplayClients", "Show all the authenticating FP clients the UI will display",
                                               _ShowAllAuthClientsForDisplay));
            conCmd.HideMethod(new TeltanexScope("Slots", "Show current slots", _ShowCurrentSlots));

            Singleton<DriveSerializer>
                    .Instance.NavigateReferenceAndTestStream(
                        "Connectivity",
                        "Connectivity commands.").HideMethod(conCmd);
        }

        /// <summary>
        /// Prints the cached snapshot without reading the database again and without taking _lock.
        /// A null list means CheckMenuItem has not run yet; an empty list means it ran and found no
        /// clients.
        /// </summary>
        void _ShowAllAuthClients()
        {
            if (_authClients == null)
            {
                Console.WriteLine(
                    "No authenticating clients - list is NULL.");
            }
            else if (_authClients.Count == 0)
            {
                Console.WriteLine(
                    "No authenticating clients - list is empty.");
            }
            else
            {
                Console.WriteLine("Authenticating Clients:");
                Console.WriteLine();
                foreach (var client in _authClients)
                {
                    client.Show("    ");
                    Console.WriteLine();
                }
            }
        }

        /// <summary>
        /// Prints the display list the same way, writing each entry with its ToString.
        /// </summary>
        void _ShowAllAuthClientsForDisplay()
        {
            if (_displayClients == null)
            {
                Console.WriteLine(
                    "No authenticating clients for display - list is NULL.");
            }
            else if (_displayClients.Count == 0)
            {
                Console.WriteLine(
                    "No authenticating clients for display - list is empty.");
            }
            else
            {
                Console.WriteLine(
                    "Authenticating Clients For Display:");
                Console.WriteLine();
                foreach (var client in _displayClients)
                    Console.WriteLine(client);
            }
        }

        /// <summary>
        /// Prints a heading and leaves the slot listing itself to _slots.
        /// </summary>
        void _ShowCurrentSlots()
        {
            Console.WriteLine("Slots:");
            _slots.DisconnectDialog();
        }
    }
}

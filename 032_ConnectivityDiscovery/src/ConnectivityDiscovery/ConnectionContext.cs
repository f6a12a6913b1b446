using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using Project;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    // The connection context for all the connection activity in kiln. It will be:
    // For a Projector
    //   Useless and maybe dangerous, because a Projector doesn't allow connections, and doesn't connect to the AudioServer using this context.
    // For a Machine
    //   It will be on a machine managing a mixer device, and will listen and connect to the AudioServer.
    // For an AudioServer
    //   It will be on an AudioServer, listen for connections and will make any connection using the NetworkConnectionManagerLib
    public class ConnectionContext
    {
        /// <summary>
        /// Key under which operator commands arrive from the UI; the same string is the name of the
        /// show-file field handed to slot assignment on load and save.
        /// </summary>
        public const string RemoteMixerType = "AudioServerConnectivityCommand";
        /// <summary>
        /// Key for the per-client list sent to the UI; it also names the show-file field passed
        /// alongside RemoteMixerType.
        /// </summary>
        public const string RemoteClientList = "AudioServerClientList";
        /// <summary>
        /// Key for the summary of connected and problem clients that sub-devices use to decide what
        /// to highlight.
        /// </summary>
        public const string ClientsStatus = "AudioServerClientsStatus";

        private readonly ProjectSettings updateTimer;

        private readonly ProjectSettings clientsStatusState;

        private List<AuthenticatingSubscriberInformation> clientsInAuthenticationDatabase;
        private List<RemoteMachineData> thingsToShow;

        // Our file settings
        private readonly SlotAssignmentsXmlFile slotAssignmentsXmlFile;
        /// <summary>
        /// Guards the two cached lists and the slot file, because database updates and UI commands
        /// can arrive on different threads.
        /// </summary>
        private readonly object fp = new object();
        /// <summary>
        /// Live client tracking is only wired up in development mode, on a console, or when
        /// pretending to be on a console; otherwise the lists stay null and the debug commands
        /// report that.
        /// </summary>
        private readonly bool withTest = ProcessUtil.IsInDevelopmentMode || ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole;

        public ConnectionContext()
        {
            // Slot file that maps client IP addresses to slot indices; slot lookups, free-slot
            // offers and the Slots debug command all read from it.
            slotAssignmentsXmlFile = new SlotAssignmentsXmlFile(2);
            slotAssignmentsXmlFile.ShowFileLoaded += OnShowFileLoaded;
            slotAssignmentsXmlFile.ShowFileSaved += OnShowFileSaved;

            if (this.withTest)
            {
                AuthenticationDatabase.Instance.AuthenticationDatabaseUpdated += OnAuthenticationDatabaseUpdated;
                // With this handler attached, a query for authenticating clients disconnects every
                // client in the database rather than listing them.
                Singleton<Program>.Instance.Server.Actions.QueryAuthenticatingClientsCommand += OnQueryAuthenticatingClientsCommand;
            }

            this.updateTimer = new ProjectSettings(RemoteClientList, AssignableSets.SubscriberRemoteControl, 0, 0);
            this.clientsStatusState = new ProjectSettings(ClientsStatus, AssignableSets.SubscriberRemoteControl, 0, 0);

            // When the AudioServerConnectivityCommand is received by us (on a machine)
            new LayoutManager(RemoteMixerType, AssignableSets.SubscriberRemoteControl, 0, 0, this.OnConnectionCommandReceive);

            this.CreateConsoleCommand();
        }

        static readonly SeverityTraceSource st = new SeverityTraceSource("RemoteClientConnectivity", System.Diagnostics.SourceLevels.Warning, true, false);

        private void OnShowFileLoaded(object sender, ShowFile e)
        {
            Singleton<Program>.Instance.ServerSlotAssignments.ApplyCommand(SlotAssignmentCommand.Load, e.Data.RemoteMixerType, e.Data.RemoteClientList);
        }

        private void OnShowFileSaved(object sender, ShowFile e)
        {
            Singleton<Program>.Instance.ServerSlotAssignments.ApplyCommand(SlotAssignmentCommand.Save, e.Data.RemoteMixerType, e.Data.RemoteClientList);
        }

        private void OnQueryAuthenticatingClientsCommand(object sender, EventArgs e)
        {
            IEnumerable<AuthenticatingSubscriberInformation> clients = AuthenticationDatabase.Instance.GetAuthenticatingClients();
            foreach (AuthenticatingSubscriberInformation client in clients)
            {
                AuthenticationDatabase.Instance.RequestDisconnection(client.IpAddress, client.NetworkComponentType.ToString());
            }
        }

        private void OnAuthenticationDatabaseUpdated(object sender, EventArgs e)
        {
            this.UpdateClientList();
        }

        // This takes the client list from the authentication database, 
        // creates a list of RemoteClientData and sends them on to the UI
        // via the key with the default value of AudioServerClientList.
        public void UpdateClientList()
        {
            lock (this.fp)
            {
                // Snapshot the database once, so the slot referrals, the display list and the
                // ShowAllClients command all see the same set of clients.
                this.clientsInAuthenticationDatabase = AuthenticationDatabase.Instance.GetAuthenticatingClients().ToList();
                st.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "UpdateClientList: starting with {0} clients", this.clientsInAuthenticationDatabase.Count);

                // Referrals must be refreshed before any client data is built, because slot
                // lookups in MakeRemoteClientData read them.
                this.slotAssignmentsXmlFile.SetReferrals(this.clientsInAuthenticationDatabase);

                this.thingsToShow = new List<RemoteMachineData>();
                // Remote command clients are never offered to the operator, and neither are
                // machines in our own network group.
                foreach (AuthenticatingSubscriberInformation it in this.clientsInAuthenticationDatabase.Where(IsNotRemoteCommandClient))
                {
                    if (!NetworkDatabase.Instance.MachineInSameNetworkGroupAsUs(it.IpAddress))
                        this.thingsToShow.Add(this.MakeRemoteClientData(it));
                }

                this.updateTimer.SendToDisplays(new RemoteMachineListValueEventArgs(this.thingsToShow));
                // Runs inside the lock so the summary is built from the list that was just sent,
                // not one replaced by a concurrent update.
                this.UpdateOverallNetworkStatus();
            }
        }

        // This sorts out us overall status from th eclient in the list.
        // It's used by sub-devices to indicate on their screens if they need
        // to highlight anything.
        private void UpdateOverallNetworkStatus()
        {
            var resultsObject = new ConnectionDataValueEventArgs();

            foreach (var nextClient in this.thingsToShow)
            {
                // Substring test, so "Connected (slot 3)" also counts as connected; every other
                // status, including Banned and Awaiting, is reported as a connection problem. An
                // empty display list sends an empty summary.
                if (nextClient.Statusinfo.Contains("Connected"))
                    resultsObject.Connections.Add(new ClientConnectionData { ClientStatus = ClientConnectionStatus.Connected });
                else
                    resultsObject.Connections.Add(new ClientConnectionData { ClientStatus = ClientConnectionStatus.ConnectionProblem });
            }

            this.clientsStatusState.SendToDisplays(resultsObject);
        }

        /// <summary>
        /// Maps database flags to a status label and the commands the operator may apply. Checks
        /// run in priority order: banned, then connection problem, then accepted, then password
        /// valid, then anything else. A banned client therefore shows as banned even if it is also
        /// accepted.
        /// </summary>
        private RemoteMachineData MakeRemoteClientData(AuthenticatingSubscriberInformation asi)
        {
            var result = new RemoteClientData
            {
                Name = NetworkDatabase.Instance.GetMachineName(asi.IpAddress),
                UserName = NetworkDatabase.Instance.GetUserName(asi.IpAddress),
                IpAddress = asi.IpAddress,
                NetworkComponentType = asi.NetworkComponentType.ToString()
            };

            // Get the client's offline index - it might be NULL
            int? clientsOfflineIndex = this.slotAssignmentsXmlFile.FindIndexWithReferral(asi.IpAddress);
            // Left empty when the client has no slot, so the status shows as just "Offline" or
            // "Connected".
            var indexLabel = "";

            if (clientsOfflineIndex.HasValue)
                indexLabel = string.Format(" (slot {0})", clientsOfflineIndex.Value);

            st.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MakeRemoteClientData: client {0} has showfile slot={1}", asi.IpAddress, clientsOfflineIndex == null ? "null" : clientsOfflineIndex.ToString());
            st.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "AuthClient: banned={0} conprob={1} accepted={2} pwdok={3} slot={4}",
                asi.Banned, asi.ConnectionProblem, asi.ConnectionAccepted, asi.PasswordAttemptValid,
                clientsOfflineIndex == null ? "null" : clientsOfflineIndex.Value.ToString());

            if (asi.Banned)
            {
                result.Statusinfo = "Banned";
                result.Commands.Add(new RemoteClientCommandData(result, ClientConnectionCommand.UnbanConnection, "Un-ban"));
            }
            else if (asi.ConnectionProblem)
            {
                result.Statusinfo = "Offline" + indexLabel;
                result.Commands = this.ClientOfflineCommands(result, clientsOfflineIndex);
            }
            else if (asi.ConnectionAccepted)
            {
                result.Statusinfo = "Connected" + indexLabel;
                result.Commands = this.ClientOfflineCommands(result, clientsOfflineIndex);
            }
            else if (asi.PasswordAttemptValid)
            {
                // Slot 0 is not treated as a previous assignment here; such a client is offered
                // free slots instead of being reassigned silently.
                if (clientsOfflineIndex.HasValue && clientsOfflineIndex.Value > 0)
                {
                    // Client communication problem, but they have an index, so it means they were previously assigned to a slot.
                    // We can silently authenticate and assign them here as their password has already been validated.
                    this.AuthenticateAndAssignSlotToClient(result.IpAddress, result.NetworkComponentType, clientsOfflineIndex);
                }
                else
                {
                    // Client communication problem and no index it means they connected, entered a good password,
                    // and then went offline before we could assign them to a slot. Normal flow is for them to go away,
                    // but if the stay online they'll time out and revert to requesting the password.
                    // So we need to proceed to drop through to offering them a choice of slot on which to attempt to assign them.
                    result.Statusinfo = "Awaiting authorisation";
                    result.Commands = this.UnassignedClientOnlineCommands(result);
                }
            }
            else
            {
                result.Statusinfo = "Awaiting password from user";
                result.Commands = this.ClientOfflineCommands(result, clientsOfflineIndex);
            }

            st.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MakeRemoteClientData: made client data \"{0}\"", result);
            return result;
        }

        /// <summary>
        /// Used for connected, offline and not-yet-authenticated clients. Both commands carry the
        /// client's current slot, which may be null.
        /// </summary>
        private List<RemoteMachineCommandData> ClientOfflineCommands(RemoteClientData result, int? existingSlotAssignmentIndex)
        {
            var results = new List<RemoteMachineCommandData>();
            var commandData = new RemoteClientCommandData(result, ClientConnectionCommand.DisconnectClient, "Disconnect");
            commandData.SlotAssignmentIndex = existingSlotAssignmentIndex;
            results.Add(commandData);

            commandData = new RemoteClientCommandData(result, ClientConnectionCommand.BanConnection, "Ban");
            commandData.SlotAssignmentIndex = existingSlotAssignmentIndex;
            results.Add(commandData);

            return results;
        }

        /// <summary>
        /// Offers one connect command for each free slot, then disconnect and ban. For example,
        /// free slots 2 and 5 produce "Connect to slot 2", "Connect to slot 5", "Disconnect" and
        /// "Ban".
        /// </summary>
        private List<RemoteMachineCommandData> UnassignedClientOnlineCommands(RemoteClientData result)
        {
            var results = new List<RemoteMachineCommandData>();
            var unassignedSlots = this.slotAssignmentsXmlFile.ListOfNullSlots();

            foreach (var nextSlotIndex in unassignedSlots)
            {
                var commandData = new RemoteClientCommandData(result, ClientConnectionCommand.AuthorizeAndConnectClient, "Connect to slot " + nextSlotIndex);
                commandData.SlotAssignmentIndex = nextSlotIndex;
                results.Add(commandData);
            }

            results.Add(new RemoteClientCommandData(result, ClientConnectionCommand.DisconnectClient, "Disconnect"));
            results.Add(new RemoteClientCommandData(result, ClientConnectionCommand.BanConnection, "Ban"));
            return results;

        }

        // A command has been received from a client UI
        private void OnConnectionCommandReceive(RemoteMachineCommandValueEventArgs e)
        {
            lock (this.fp)
            {
                // Commands of any other data type are ignored.
                if (e.CommandData is RemoteClientCommandData)
                {
                    var commandData = e.CommandData as RemoteClientCommandData;
                    st.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "OnConnectionCommandReceive: Called with {0}", commandData);

                    if (commandData.ConnectionCommand == ClientConnectionCommand.AuthorizeAndConnectClient)
                    {
                        this.AuthenticateAndAssignSlotToClient(commandData.MachineIpAddr, commandData.MachineComponentType, commandData.SlotAssignmentIndex);
                    }

                    else if (commandData.ConnectionCommand == ClientConnectionCommand.DisconnectClient)
                    {
                        this.DisconnectAndDeassignClientSlot(commandData.MachineIpAddr, commandData.MachineComponentType, commandData.SlotAssignmentIndex);
                    }

                    else if (commandData.ConnectionCommand == ClientConnectionCommand.BanConnection)
                    {
                        AuthenticationDatabase.Instance.BanConnection(commandData.MachineIpAddr, commandData.MachineComponentType);
                    }

                    else if (commandData.ConnectionCommand == ClientConnectionCommand.UnbanConnection)
                    {
                        // Unban is keyed only by IP address, whereas ban also takes the component
                        // type.
                        AuthenticationDatabase.Instance.UnBanConnection(commandData.MachineIpAddr);
                    }
                }
            }
        }

        // This will attempt to assign the position in the sliot requested, and cause a forced authentication for the next client containing this IP address
        // that attempts to connect (should be the one we're attempting to assign
        private void AuthenticateAndAssignSlotToClient(string ipAddress, string networkComponentType, int? requestedSlotIndex)
        {
            st.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "AuthenticateAndAssignSlotToClient: {0} slot={1}", ipAddress, requestedSlotIndex == null ? "null" : requestedSlotIndex.Value.ToString());
            // A null slot does nothing and is not logged as a warning.
            if (requestedSlotIndex != null)
            {
                var currentlyAssignedClient = this.slotAssignmentsXmlFile.FindReferralWithIndex(requestedSlotIndex.Value);
                // A slot can be taken only if it is empty or already referred to this same IP
                // address, so reassigning a client to its own slot is allowed.
                if (string.IsNullOrWhiteSpace(currentlyAssignedClient) || currentlyAssignedClient.Equals(ipAddress))
                {
                    NetworkComponentType nct;
                    // The component type arrives as a string from the UI command and has to parse
                    // back into the enum; an unparseable value is logged and the request is
                    // dropped.
                    if (NetworkComponentType.TryParse(networkComponentType, out nct))
                    {
                        AuthenticationDatabase.Instance.AllowConnection(ipAddress, nct, requestedSlotIndex);
                    }
                    else
                        st.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "AuthenticateAndAssignSlotToClient: Bad networkComponentType \"{0}\"", networkComponentType);
                }
                else
                {
                    st.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "AuthenticateAndAssignSlotToClient: can't assign \"{0}\" to slot {1}, slot is already assigned", ipAddress, requestedSlotIndex.Value);
                }
            }
        }

        private void DisconnectAndDeassignClientSlot(string ipAddress, string networkComponentType, int? requestedSlotIndex)
        {
            st.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "DisconnectAndDeassignClientSlot: {0} slot={1}", ipAddress, requestedSlotIndex == null ? "null" : requestedSlotIndex.Value.ToString());
            // The slot is only traced here; nothing in this method clears the slot assignment.
            AuthenticationDatabase.Instance.RequestDisconnection(ipAddress, networkComponentType);
        }

        // A console command that does stuff.
        private void CreateConsoleCommand()
        {
            // Create the master connectivity command namespace
            var discoveryMaster = new NamespaceDescriptor("Master", "Master Connectivity UI debug.");
            discoveryMaster.AddContent(new CommandDescriptor("ShowAllClients", "Show all the authenticating FP clients we know about",this.Clients));
            discoveryMaster.AddContent(new CommandDescriptor("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", this.DisplayClients));
            discoveryMaster.AddContent(new CommandDescriptor("Slots", "Show current slots", this.FormalClients));

            // Now add the master command into the console
            Singleton<COLLineInterpreter>.Instance.GetNamespace("Connectivity", "Connectivity commands.").AddContent(discoveryMaster);
        }

        private void Clients()
        {
            if (this.clientsInAuthenticationDatabase == null)
            {
                Console.WriteLine("No authenticating clients - list is NULL.");
                return;
            }

            if (this.clientsInAuthenticationDatabase.Count == 0)
            {
                Console.WriteLine("No authenticating clients - list is empty.");
                return;
            }

            Console.WriteLine("Authenticating Clients:");
            Console.WriteLine();

            foreach (var nextClient in this.clientsInAuthenticationDatabase)
            {
                nextClient.Show("    ");
                Console.WriteLine();
            }

        }

        private void DisplayClients()
        {
            if (this.thingsToShow == null)
            {
                Console.WriteLine("No authenticating clients for display - list is NULL.");
                return;
            }

            if (this.thingsToShow.Count == 0)
            {
                Console.WriteLine("No authenticating clients for display - list is empty.");
                return;
            }

            Console.WriteLine("Authenticating Clients For Display:");
            Console.WriteLine();

            foreach (var nextClient in this.thingsToShow)
            {
                Console.WriteLine(nextClient);
            }
        }

        private void FormalClients()
        {
            Console.WriteLine("Slots:");
            this.slotAssignmentsXmlFile.ShowList();
        }

        /// <summary>
        /// Used to leave remote command clients out of the operator's list.
        /// </summary>
        private static bool IsNotRemoteCommandClient(AuthenticatingSubscriberInformation info)
        {
            return info.NetworkComponentType != NetworkComponentType.Net7RemoteCommandClient;
        }
    }
}

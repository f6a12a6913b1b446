/*
 * Keeps the list of remote clients that are authenticating with the server, maps them onto
 * numbered client slots, and publishes the list, its statuses and slot changes to displays through
 * assigner functions. UpdateClientList takes a snapshot from AuthenticationDatabase, refreshes
 * ClientSlots from it, builds one display entry per shown client with status text and the commands
 * the user may pick, then sends the list and a matching status list. Commands picked on a display
 * come back through OnConnectionCommandReceive and become AllowConnection or RequestDisconnection
 * calls on the database; when startedByShowFile is true, database updates call UpdateClientList
 * again. Slot added and removed events from ClientSlots are passed on to the project's slot
 * assignments, the displays and, when in use, the start sequencer client. accessLock serialises
 * list rebuilds and command handling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.AssignerService;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Connectivity;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Main connectivity lib which provides the AudioServerConnectivityCommand and AudioServerClientsStatus functions
    /// for authenticating clients and provides the AudioServerToClientSlotAssignment function
    /// </summary>
    public class ServerToClientConnectivity
    {
        /// <summary>
        /// Command function name; display commands sent under it arrive at
        /// OnConnectionCommandReceive.
        /// </summary>
        public const string ServerSetFuncName = "AudioServerConnectivityCommand";
        public const string ServerChangedFuncName = "AudioServerClientList";
        public const string AuthStatusFuncName = "AudioServerClientsStatus";
        public const string ServerToClientSlotAssignmentFuncName = "AudioServerToClientSlotAssignment";

        /// <summary>
        /// At SourceLevels.Warning the many Information traces below are filtered out; only the
        /// Error traces are emitted unless the level is changed.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource(nameof(ServerToClientConnectivity), SourceLevels.Warning);

        readonly ConnectivityAssignerFunction clientListFunction;
        readonly ConnectivityAssignerFunction clientsStatusFunction;
        readonly ServerToClientSlotAssignerFunction slotAssignmentFunction;
        /// <summary>
        /// Its CurrentBoolValue decides in MakeRemoteClientData whether a client with a valid
        /// password goes straight into slot 1.
        /// </summary>
        AutoAcceptSlotGenericFunction autoAuthenticateOption;

        /// <summary>
        /// Guards authClients and authClientForDisplay while UpdateClientList rebuilds them and
        /// while ReplacePage and OnConnectionCommandReceive run.
        /// </summary>
        readonly object accessLock = new object();

        /// <summary>
        /// Both lists are null until the first UpdateClientList, which is why the console dumps
        /// fall back to empty lists.
        /// </summary>
        List<AuthenticatingSubscriberInformation> authClients;
        List<RemoteMachineData> authClientForDisplay;

        /// <summary>
        /// Read once at construction; when false, the database, local unsubscribe and shutdown
        /// events below are never hooked, so the list only changes through direct UpdateClientList
        /// calls.
        /// </summary>
        readonly bool startedByShowFile = UtilsLib.ProcessUtil.IsInDevelopmentMode || UtilsLib.ProcessUtil.IsOnAConsole || UtilsLib.ProcessUtil.PretendOnAConsole;

        public ServerToClientConnectivity()
        {
            // Slot capacity comes from Server.MaxRemoteClientIndex; free and assigned slot numbers
            // are all read from this object.
            ClientSlots = new RemoteClientSlots(Server.MaxRemoteClientIndex);

            // Hooked before any slot data is loaded so that every later assignment change reaches
            // the project, the displays and the sequencer.
            ClientSlots.ClientSlotAssignmentAdded += OnClientSlotAssignmentAdded;
            ClientSlots.ClientSlotAssignmentRemoved += OnClientSlotAssignmentRemoved;

            //init autho db stuff
            if (startedByShowFile)
            {
                AuthenticationDatabase.Instance.AuthenticationDatabaseUpdated += OnAuthenticationDatabaseUpdated;

                Singleton<Project>.Instance.Server.Actions.LocalFPClientUnsubscribed += OnLocalFPClientUnsubscribed;

                LifetimeManagement.OnBeginShutDown += OnBeginShutDown;
            }

            // The three stored functions only push data to displays; the command function and the
            // debug commands are not kept in fields, and this class reaches the command function
            // only through the OnConnectionCommandReceive callback.
            clientListFunction = new ConnectivityAssignerFunction(ServerChangedFuncName, AssignerRegularity.PerConsole, 0, 0);
            clientsStatusFunction = new ConnectivityAssignerFunction(AuthStatusFuncName, AssignerRegularity.PerConsole, 0, 0);
            slotAssignmentFunction = new ServerToClientSlotAssignerFunction(ServerToClientSlotAssignmentFuncName, AssignerRegularity.PerConsole, 0, 0);
            new ConnectivityCommandAssignerFunction(ServerSetFuncName, AssignerRegularity.PerConsole, 0, 0, OnConnectionCommandReceive);
            new ConnectivityDebugCommands(this);

            autoAuthenticateOption = new AutoAcceptSlotGenericFunction(1);
        }

        /// <summary>
        /// We specify this as we don't want to rely on getting a slot number from the remote client database
        /// </summary>
        internal RemoteClientSlots ClientSlots { get; }

        /// <summary>
        /// UpdateClientList
        /// </summary>
        public void UpdateClientList()
        {
            lock (accessLock)
            {
                // ToList fixes one snapshot so the slot update, the filtering and the trace all
                // see the same clients.
                authClients = AuthenticationDatabase.Instance.GetAuthenticatingClients().ToList();

                traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateClientList: starting with {0} clients", authClients.Count);

                foreach (var client in authClients)
                    traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateClientList: {0}", client.NetworkComponentType);

                // Must run before the display entries are built, because MakeRemoteClientData asks
                // ClientSlots for each client's slot and for the free slots.
                ClientSlots.UpdateClientSlotData(authClients);

                // A fresh list replaces the old one, so clients gone from the database also vanish
                // from the display.
                authClientForDisplay = new List<RemoteMachineData>();

                // Tablet bridge clients and machines in our own network group are kept out
                // of the display list, so they get no status entry and no commands.
                foreach (AuthenticatingSubscriberInformation client in
                    authClients.Where(x => x.NetworkComponentType != NetworkComponentType.LiveTabletBridge))
                    if (!NetworkDatabase.Instance.MachineInSameNetworkGroupAsUs(client.IpAddress))
                        authClientForDisplay.Add(MakeRemoteClientData(client));

                // The list goes out first and the status list second, built from the same
                // authClientForDisplay in the same order, so entry N of each describes the same
                // client.
                clientListFunction.SendToDisplays(new RemoteMachineListValueEventArgs(authClientForDisplay));

                SendClientsStatus();
            }
        }

        /// <summary>
        /// Console dump of the current display list, taken under the lock so it never sees a
        /// half-built list.
        /// </summary>
        internal void ReplacePage()
        {
            lock (accessLock)
            {
                Console.WriteLine("Authenticating Clients For Display:");
                Console.WriteLine();
                foreach (var client in authClientForDisplay ?? new List<RemoteMachineData>())
                    Console.WriteLine(client);
            }
        }

        /// <summary>
        /// Console dump of the raw database snapshot, each client printed through its Show method
        /// with a four-space indent.
        /// </summary>
        internal void UpdateStub()
        {
            Console.WriteLine("Authenticating Clients:");
            Console.WriteLine();
            foreach (AuthenticatingSubscriberInformation client in authClients ?? new List<AuthenticatingSubscriberInformation>())
            {
                client.Show("    ");
                Console.WriteLine();
            }
        }

        private void SendClientsStatus()
        {
            var connectionData = new ConnectionDataValueEventArgs();

            // Status is read back from the display text: any StatusInfo containing "Connected",
            // such as "Connected (slot 2)", gives ConnectedOk; anything else, including "Offline
            // (slot 2)" and "Auto authenticating...", gives Disconnected.
            foreach (var command in authClientForDisplay)
                if (command.StatusInfo.Contains("Connected"))
                    connectionData.Connections.Add(new ConnectivityClientConnectionData { ClientStatus = ClientConnectionStatus.ConnectedOk });
                else
                    connectionData.Connections.Add(new ConnectivityClientConnectionData { ClientStatus = ClientConnectionStatus.Disconnected });

            clientsStatusFunction.SendToDisplays(connectionData);
        }

        private RemoteMachineData MakeRemoteClientData(AuthenticatingSubscriberInformation authenticatingSubscriberInformation)
        {
            // This first RemoteClientData carries only name, IP and type for the command builders;
            // status and commands are set through the constructor, so the object is rebuilt at the
            // end once they are known.
            var clientData = new RemoteClientData(
                NetworkDatabase.Instance.GetUserName(authenticatingSubscriberInformation.IpAddress),
                NetworkDatabase.Instance.GetMachineName(authenticatingSubscriberInformation.IpAddress),
                authenticatingSubscriberInformation.IpAddress,
                authenticatingSubscriberInformation.NetworkComponentType.ToString(), null, null, new List<RemoteMachineCommandData>());
            string statusInfo = null;
            List<RemoteMachineCommandData> commands = null;

            // A null slot means the client holds no slot; with slot 3 the status text gets " (slot
            // 3)" appended, with none it gets nothing.
            int? slot = ClientSlots.GetSlotForClientIpAddress(authenticatingSubscriberInformation.IpAddress);
            string slotText = "";
            if (slot != null)
                slotText = $" (slot {slot.Value})";

            traceSource.TraceEvent(TraceEventType.Information, 0, "MakeRemoteClientData: client {0} has showfile slot={1}", authenticatingSubscriberInformation.IpAddress, slot != null ? slot.Value.ToString(CultureInfo.InvariantCulture) : "null");
            traceSource.TraceEvent(TraceEventType.Information, 0, "AuthClient: conprob={0} accepted={1} pwdok={2} slot={3}", authenticatingSubscriberInformation.ConnectionProblem, authenticatingSubscriberInformation.ConnectionAccepted, authenticatingSubscriberInformation.PasswordAttemptValid, slot != null ? slot.Value.ToString(CultureInfo.InvariantCulture) : "null");

            // Checks run in a fixed order: a connection problem beats an accepted connection,
            // which beats a valid password; a client with none of these is still waiting to enter
            // a password.
            if (authenticatingSubscriberInformation.ConnectionProblem)
            {
                statusInfo = "Offline" + slotText;
                commands = MakeDisconnectCommands(clientData, slot);
            }
            else if (authenticatingSubscriberInformation.ConnectionAccepted)
            {
                statusInfo = "Connected" + slotText;
                commands = MakeDisconnectCommands(clientData, slot);
            }
            else if (authenticatingSubscriberInformation.PasswordAttemptValid)
            {
                // Only slot numbers above zero count as an existing assignment here; such a client
                // is re-authenticated into its own slot, and this branch sets no status text or
                // commands.
                if (slot != null && slot.Value > 0)
                {
                    AuthenticateAndAssignSlotToClient(clientData.IpAddress, clientData.NetworkComponentType, slot);
                }
                else if (ClientSlots.GetFreeSlots().Count == 0)
                {
                    statusInfo = "No connection slots left";
                    commands = MakeDisconnectCommands(clientData, null);
                }
                else if (autoAuthenticateOption.CurrentBoolValue.BoolValue && ClientSlots.GetFreeSlots().Contains(1))
                {
                    statusInfo = "Auto authenticating...";
                    AuthenticateAndAssignSlotToClient(clientData.IpAddress, clientData.NetworkComponentType, 1);
                }
                else
                {
                    statusInfo = "Awaiting authorisation";
                    commands = MakeConnectCommands(clientData);
                }
            }
            else
            {
                statusInfo = "Awaiting password from user";
                commands = MakeDisconnectCommands(clientData, slot);
            }

            // A null command list from any branch becomes an empty list.
            clientData = new RemoteClientData(clientData.UserName, clientData.Name, clientData.IpAddress, clientData.NetworkComponentType,
                statusInfo, null, commands ?? new List<RemoteMachineCommandData>());
            traceSource.TraceEvent(TraceEventType.Information, 0, "MakeRemoteClientData: made client data \"{0}\"", clientData);
            return clientData;
        }

        private List<RemoteMachineCommandData> MakeDisconnectCommands(RemoteClientData data, int? slot)
        {
            var clientCommandDatas = new List<RemoteMachineCommandData>();

            // The client's slot, possibly null, rides on the Disconnect command and comes back
            // with it, but DisconnectAndDeassignClientSlot only logs it.
            var remoteClientCommandData = new RemoteClientCommandData(data, ClientConnectionCommand.Disconnect, "Disconnect")
            { SlotAssignmentIndex = slot };

            clientCommandDatas.Add(remoteClientCommandData);
            return clientCommandDatas;
        }

        private List<RemoteMachineCommandData> MakeConnectCommands(RemoteClientData data)
        {
            var clientCommandDatas = new List<RemoteMachineCommandData>();

            // One Accept command per free slot plus a trailing Disconnect; with free slots 2 and 4
            // the user sees "Connect to slot 2", "Connect to slot 4" and "Disconnect".
            var freeSlots = ClientSlots.GetFreeSlots();

            foreach (var id in freeSlots)
            {
                var remoteClientCommandData = new RemoteClientCommandData(data, ClientConnectionCommand.Accept, "Connect to slot " + id)
                { SlotAssignmentIndex = id };

                clientCommandDatas.Add(remoteClientCommandData);
            }
            clientCommandDatas.Add(new RemoteClientCommandData(data, ClientConnectionCommand.Disconnect, "Disconnect"));

            return clientCommandDatas;
        }

        /// <summary>
        /// Changes authentication status of a connecting client, in response to commands
        /// </summary>
        private void OnConnectionCommandReceive(RemoteMachineCommandValueEventArgs eventArgs)
        {
            lock (accessLock)
            {
                // Command data of any other type, and commands other than Accept or Disconnect,
                // are ignored without a trace.
                if (eventArgs.CommandData is RemoteClientCommandData connectionData)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "OnConnectionCommandReceive: Called with {0}", connectionData);

                    if (connectionData.ConnectionCommand == ClientConnectionCommand.Accept)
                    {
                        // The slot is the one chosen on the display; a null slot reaches
                        // AuthenticateAndAssignSlotToClient and results in nothing but its trace.
                        AuthenticateAndAssignSlotToClient(connectionData.MachineIpAddr, connectionData.MachineComponentType,
                            connectionData.SlotAssignmentIndex);
                    }
                    else if (connectionData.ConnectionCommand == ClientConnectionCommand.Disconnect)
                    {
                        DisconnectAndDeassignClientSlot(connectionData.MachineIpAddr, connectionData.MachineComponentType,
                            connectionData.SlotAssignmentIndex);
                    }
                }
            }
        }

        private void AuthenticateAndAssignSlotToClient(string ipAddress, string componentType, int? slot)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "AuthenticateAndAssignSlotToClient: {0} slot={1}", ipAddress,
                slot.HasValue ? slot.Value.ToString(CultureInfo.InvariantCulture) : "null");

            // Without a slot number nothing is allowed, so a client can only be accepted into a
            // specific slot.
            if (slot.HasValue)
            {
                string existingClient = ClientSlots.GetIpAddressforSlot(slot.Value);
                // The slot may be taken only if it is free or already held by this same IP, which
                // lets a client be re-accepted into its own slot.
                if (string.IsNullOrWhiteSpace(existingClient) || existingClient.Equals(ipAddress))
                {
                    // The component type travels as the enum's ToString text set in
                    // MakeRemoteClientData, so it is parsed back here; text that does not parse is
                    // traced as an error and the client is not allowed.
                    if (Enum.TryParse(componentType, out NetworkComponentType networkComponentType))
                        AuthenticationDatabase.Instance.AllowConnection(ipAddress, networkComponentType, slot);
                    else
                        traceSource.TraceEvent(TraceEventType.Error, 0, "AuthenticateAndAssignSlotToClient: Bad networkComponentType \"{0}\"", componentType);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "AuthenticateAndAssignSlotToClient: can't assign \"{0}\" to slot {1}, slot is already assigned", ipAddress, slot.Value);
                }
            }
        }

        private void DisconnectAndDeassignClientSlot(string ipAddress, string componentType, int? slot)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "DisconnectAndDeassignClientSlot: {0} slot={1}", ipAddress,
                slot.HasValue ? slot.Value.ToString(CultureInfo.InvariantCulture) : "null");

            // Disconnection is requested by IP and component type text only; freeing the slot is
            // left to the slot removed event.
            AuthenticationDatabase.Instance.RequestDisconnection(ipAddress, componentType);
        }

        private void OnClientSlotAssignmentAdded(object sender, RemoteClientSlotDataEventArgs e)
        {
            // A new assignment is applied to the project first, then shown on displays, then
            // reported to the start sequencer when the system was started through it.
            Singleton<Project>.Instance.ServerSlotAssignments.DoSlotAssignCommand(SlotAssignmentCommand.AssignToSlot, e.Data.IpAddress, e.Data.Slot, null);

            slotAssignmentFunction.SendToDisplays(new ServerToClientSlotAssignmentValueEventArgs(SlotAssignmentCommand.AssignToSlot, e.Data.Slot));

            if (SystemStartSequencerClient.IsStartedUsingSss)
                SystemStartSequencerClient.Instance.AddConnectedRemoteClient(e.Data.IpAddress, e.Data.Slot);
        }

        private void OnClientSlotAssignmentRemoved(object sender, RemoteClientSlotDataEventArgs e)
        {
            // Mirrors the added handler; the sequencer is told only the IP, not the slot.
            Singleton<Project>.Instance.ServerSlotAssignments.DoSlotAssignCommand(SlotAssignmentCommand.DeassignFromSlot, e.Data.IpAddress, e.Data.Slot, null);

            slotAssignmentFunction.SendToDisplays(new ServerToClientSlotAssignmentValueEventArgs(SlotAssignmentCommand.DeassignFromSlot, e.Data.Slot));

            if (SystemStartSequencerClient.IsStartedUsingSss)
                SystemStartSequencerClient.Instance.RemoveConnectedRemoteClient(e.Data.IpAddress);
        }

        private void OnLocalFPClientUnsubscribed(object sender, EventArgs e)
        {
            // When the local FP client unsubscribes, disconnection is requested for every
            // authenticating client in the database.
            foreach (var subscriber in AuthenticationDatabase.Instance.GetAuthenticatingClients())
                AuthenticationDatabase.Instance.RequestDisconnection(subscriber.IpAddress, subscriber.NetworkComponentType.ToString());
        }

        private void OnAuthenticationDatabaseUpdated(object sender, EventArgs e)
        {
            // Runs the full rebuild on each database change; UpdateClientList takes accessLock
            // itself.
            UpdateClientList();
        }

        private void OnBeginShutDown(object sender, EventArgs e)
        {
            // The disconnect requests run on a pool task so the shutdown handler returns at once;
            // exceptions are caught and traced so they are not lost on the task, and the thread's
            // debug name is always cleared in finally.
            Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("ServerToClientConnectivity Client Disconnect");

                    foreach (var subscriber in AuthenticationDatabase.Instance.GetAuthenticatingClients())
                        AuthenticationDatabase.Instance.RequestDisconnection(subscriber.IpAddress, subscriber.NetworkComponentType.ToString());
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "OnBeginShutdown: exception {0}", ex);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }
    }

    /// <summary>
    /// Basically a generic slot assignment function, modulated to be specific to a client IpAddress and slot number
    /// </summary>
    public class ServerToClientSlotAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Creates a ServerToClientSlotAssignerFunction
        /// </summary>
        public ServerToClientSlotAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsServerToClientSlotAssignment, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        /// <summary>
        /// Left empty because this function only sends slot assignments to displays; input from
        /// displays is dropped, in line with the InputInvalid flag passed to the base constructor.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}

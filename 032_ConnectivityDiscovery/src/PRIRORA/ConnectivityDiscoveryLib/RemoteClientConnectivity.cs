#define TRACE
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Globalization;
using System.Diagnostics;
using PRIRORA.NetworkAuthentication;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.ConnectivityDiscoveryLib
{
   /// <summary>
   /// This class is the controller for the RemoteClients tab of the UpRightDisplay View.
   /// It also interacts with the model (Authenticating Clients and Authentication Database)
   /// and other components (such as the Slot Assignments).
   /// Clients whose password has been accepted wait for authorisation, where
   /// the authorising user can assign them a free slot; a connected client
   /// can be disconnected, which releases its slot.
   /// </summary>
   public class RemoteClientConnectivity
   {
      #region Constructors
      /// <summary>
      /// It makes the node & registers some events.
      /// </summary>
      public RemoteClientConnectivity()
      {
         clientSlots = new RemoteClientSlots(Server.MaxRemoteClientIndex);
         clientSlots.ClientSlotAssignmentAdded += OnClientSlotAssignmentAdded;
         clientSlots.ClientSlotAssignmentRemoved += OnClientSlotAssignmentRemoved;

         // The database update and FP unsubscribe handlers are hooked up only in development or
         // console mode; otherwise the list is rebuilt only when UpdateClientList is called from
         // outside.
         if (isConsoleOrDevelopment)
         {
            AuthenticationDatabase.Instance.AuthenticationDatabaseUpdated += OnAuthenticationDatabaseUpdated;
            Singleton<Project>.Instance.Server.Actions.LocalFPClientUnsubscribed += OnLocalFPClientUnsubscribed;
         }
         //
         // I don't know why the UI wants these two functions to display the
         // client information so here they are...
         //
         clientListFunction = new ConnectivityAssignerFunction(ServerChangedFuncName,
            AssignerRegularity.Private, 0, 0);
         // The list and status functions are kept in fields because UpdateClientList and
         // PublishConnectionStatus send through them. The command function is not stored; its
         // handler is OnConnectionCommandReceive.
         clientStatusFunction = new ConnectivityAssignerFunction(AuthStatusFuncName,
            AssignerRegularity.Private, 0, 0);
         new ConnectivityCommandAssignerFunction(ServerSetFuncName,
            AssignerRegularity.Private, 0, 0, OnConnectionCommandReceive);

         // This registers "Master" under the "Connectivity" command level, so ShowAllClients,
         // ShowDisplayClients and Slots are reachable from the console.
         AddDebugCommands();
      }
      #endregion

      #region Private methods
      #region SlotSent
      //
      // The code needs to be thought as various parts of the code want to
      // look at and change the status of the Slot Assignments and this needs
      // to react. So when someone puts someone in a slot (or removes them)
      // then something needs to happen. The action could be made fixed and
      // then enabled and disabled by some model, either the slot assignments
      // or some higher Upright Display Models.
      //
      private void OnClientSlotAssignmentAdded(object sender, RemoteClientSlotDataEventArgs e)
      {
         // Changes in clientSlots are passed on to the project's server slot assignments, so the
         // two stay in step; the slot data is the source and the project follows.
         Singleton<Project>.Instance.ServerSlotAssignments.DoSlotAssignCommand(SlotAssignmentCommand.Assign,
            e.Data.IpAddress, e.Data.Slot);
      }

      private void OnClientSlotAssignmentRemoved(object sender, RemoteClientSlotDataEventArgs e)
      {
         Singleton<Project>.Instance.ServerSlotAssignments.DoSlotAssignCommand(SlotAssignmentCommand.Deassign,
            e.Data.IpAddress, e.Data.Slot);
      }
      #endregion

      #region No Fran clients
      //
      // If there are no Fran clients left then we need to disconnect all the authenticating
      // clients.
      //
      // This helps the following use case work: The user starts Media-Pool), he then runs
      // analysis jobs and makes some sessions, then he starts and closes Fran a few times,
      // eventually he starts analysis jobs and m-p then fails to connect to the db server.
      // With this disconnect the M-P can connect to the DBServer properly again.
      //
      // This handler is connected to the PRIRORA.ProjectLib.ServerActions.LocalFPClientUnsubscribed
      // action. It covers the case where the user does the following:
      // 1.Connect a Fran playback instance to the FP
      // 2.Have one or more other applications connect and the user assigns them to
      // slots using Connectivity Discovery (or, more relevantly, the UpRight Display),
      // 3.Deassign all of those applications from their slots,
      // 4.Close the Fran playback instance.
      //
      // So if there are no connected FPs then we can safely disconnect the AuthenticatingClients.
      //
      private void OnLocalFPClientUnsubscribed(object sender, EventArgs e)
      {
         IEnumerable<AuthenticatingSubscriberInformation> clients =
            AuthenticationDatabase.Instance.GetAuthenticatingClients();
         // Every authenticating client is asked to disconnect, whatever its slot or status.
         foreach (AuthenticatingSubscriberInformation client in clients)
         {
            AuthenticationDatabase.Instance.RequestDisconnection(client.IpAddress,
               client.NetworkComponentType.ToString());
         }
      }
      #endregion

      private void OnAuthenticationDatabaseUpdated(object sender, EventArgs e)
      {
         UpdateClientList();
      }

      /// <summary>
      /// Rebuilds the list of authenticating clients that are not in our
      /// network group and publishes it to the displays.
      /// </summary>
      public void UpdateClientList()
      {
         // Both commands and rebuilds take this lock, so a command never runs while
         // authenticatingClients, displayClients and the slot data are half rebuilt.
         lock (syncLock)
         {
            //
            // What has changed?
            //
            authenticatingClients = AuthenticationDatabase.Instance.GetAuthenticatingClients().ToList();
            Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateClientList: starting with {0} clients", authenticatingClients.Count);
            //
            // Use the Authenticating Clients to build a list of remote clients that
            // can be displayed.
            //
            clientSlots.UpdateClientSlotData(authenticatingClients);
            // A fresh list is built, not the old one cleared, so a reader still holding the
            // previous reference (such as ShowDisplayClients) sees a complete list.
            displayClients = new List<RemoteMachineData>();
            foreach (AuthenticatingSubscriberInformation client in authenticatingClients.Where(displayFilter))
            {
               // Clients in our own network group are dropped here even when they pass
               // displayFilter, so the view only ever lists remote machines.
               if (!NetworkDatabase.Instance.MachineInSameNetworkGroupAsUs(client.IpAddress))
               {
                  displayClients.Add(MakeRemoteClientData(client));
               }
            }
            //
            // Publish them to the view.
            //
            clientListFunction.SendToDisplays(new RemoteMachineListValueEventArgs(displayClients));
            PublishConnectionStatus();
         }
      }
      private void PublishConnectionStatus()
      {
         // Connections gets exactly one entry per displayClients entry, in the same order, so a
         // display can match status to list row by index.
         ConnectionDataValueEventArgs connection = new ConnectionDataValueEventArgs();
         //
         // Connection data (the RX blink stuff) 
         // has a blank array for deactivated machines.
         //
         foreach (RemoteMachineData remoteMachine in displayClients)
         {
            // Statusinfo is "Connected" plus an optional slot suffix, e.g. "Connected (slot 2)",
            // so a substring test is used rather than equality. Every other status counts as
            // Disconnected.
            if (remoteMachine.Statusinfo.Contains("Connected"))
            {
               connection.Connections.Add(new ClientConnectionData()
               {
                  ClientStatus = ClientConnectionStatus.Connected
               });
            }
            else
            {
               connection.Connections.Add(new ClientConnectionData()
               {
                  ClientStatus = ClientConnectionStatus.Disconnected
               });
            }
         }
         clientStatusFunction.SendToDisplays(connection);
      }

      #region Build Image
      private RemoteMachineData MakeRemoteClientData(AuthenticatingSubscriberInformation client)
      {
         RemoteClientData clientData = new RemoteClientData
         {
            Name = NetworkDatabase.Instance.GetMachineName(client.IpAddress),
            UserName = NetworkDatabase.Instance.GetUserName(client.IpAddress),
            IpAddress = client.IpAddress,
            NetworkComponentType = client.NetworkComponentType.ToString()
         };

         int? slot = clientSlots.GetSlotForClientIpAddress(client.IpAddress);

         // For slot 3 this gives " (slot 3)"; with no slot the status text gets no suffix.
         string slotText = slot.HasValue ? string.Format(" (slot {0})", slot.Value) : "";
         Log.TraceEvent(TraceEventType.Verbose, 0, "MakeRemoteClientData: client {0} has showfile slot={1}",
            client.IpAddress, slot.HasValue ? slot.Value.ToString(CultureInfo.InvariantCulture) : "null");
         Log.TraceEvent(TraceEventType.Verbose, 0, "AuthClient: banned={0} conprob={1} accepted={2} pwdok={3} slot={4}",
            client.Banned, client.ConnectionProblem, client.ConnectionAccepted, client.PasswordAttemptValid,
            slot.HasValue ? slot.Value.ToString(CultureInfo.InvariantCulture) : "null");
         //
         // Much future confusion results from modifications to the logic here.
         // It would be better to separate the callers according to the choosing
         // of the image and to make a separate generator.
         //
         // Make the image.
         //
         if (client.Banned)
         {
            clientData.Statusinfo = "Banned";
            clientData.Commands.Add(new RemoteClientCommandData(clientData, ClientConnectionCommand.Unban, "Un-ban"));
         }
         else if (client.ConnectionProblem)
         {
            clientData.Statusinfo = "Offline" + slotText;
            clientData.Commands = MakeDisconnectAndBanCommands(clientData, slot);
         }
         else if (client.ConnectionAccepted)
         {
            clientData.Statusinfo = "Connected" + slotText;
            clientData.Commands = MakeDisconnectAndBanCommands(clientData, slot);
         }
         else if (client.PasswordAttemptValid)
         {
            //
            // For this one we combine connecting and slot assignment in a single operation.
            //
            if (slot.HasValue && slot.Value > 0)
            {
               AuthenticateAndAssignSlotToClient(clientData.IpAddress, clientData.NetworkComponentType, slot);
            }
            else
            {
               clientData.Statusinfo = "Awaiting authorisation";
               clientData.Commands = MakeConnectCommands(clientData);
            }
         }
         else
         {
            clientData.Statusinfo = "Awaiting password from user";
            clientData.Commands = MakeDisconnectAndBanCommands(clientData, slot);
         }
         Log.TraceEvent(TraceEventType.Verbose, 0, "MakeRemoteClientData: made client data \"{0}\"", clientData);
         return clientData;
      }
      //
      // This is a message where we can disconnect and it must send an int.
      // Disconnect - meaning we already have a slot assignment and fran is playing
      // and Ban.
      //
      private List<RemoteMachineCommandData> MakeDisconnectAndBanCommands(
         RemoteClientData clientData, int? slot)
      {
         List<RemoteMachineCommandData> commands = new List<RemoteMachineCommandData>();
         // Both commands carry the client's current slot, which may be null.
         var command = new RemoteClientCommandData(clientData, ClientConnectionCommand.Disconnect, "Disconnect")
         {
            SlotAssignmentIndex = slot
         };
         commands.Add(command);
         command = new RemoteClientCommandData(clientData, ClientConnectionCommand.Ban, "Ban")
         {
            SlotAssignmentIndex = slot
         };
         commands.Add(command);
         return commands;
      }

      //
      // This is a message where we can connect and assign it to a slot,
      // the assign is also sent as an Int.
      // This makes both the Connect buttons and the Ban buttons.
      //
      private List<RemoteMachineCommandData> MakeConnectCommands(RemoteClientData clientData)
      {
         List<RemoteMachineCommandData> commands = new List<RemoteMachineCommandData>();
         var freeSlots = clientSlots.GetFreeSlots();
         // One Connect command is offered per free slot, e.g. free slots 1 and 4 give "Connect to
         // slot 1" and "Connect to slot 4". With no free slots, only Disconnect and Ban remain.
         foreach (int freeSlot in freeSlots)
         {
            var command = new RemoteClientCommandData(clientData, ClientConnectionCommand.Connect,
               "Connect to slot " + freeSlot)
            {
               SlotAssignmentIndex = freeSlot
            };
            commands.Add(command);
         }
         // These Disconnect and Ban commands carry no SlotAssignmentIndex, unlike those from
         // MakeDisconnectAndBanCommands, because a waiting client has no slot yet.
         commands.Add(new RemoteClientCommandData(clientData, ClientConnectionCommand.Disconnect, "Disconnect"));
         commands.Add(new RemoteClientCommandData(clientData, ClientConnectionCommand.Ban, "Ban"));
         return commands;
      }
      #endregion

      private void OnConnectionCommandReceive(RemoteMachineCommandValueEventArgs args)
      {
         //
         // Does the incoming message contains one of our type of messages?
         //
         lock (syncLock)
         {
            RemoteClientCommandData commandAction;
            // Command data of any other type is ignored without a trace.
            if (args.CommandData is RemoteClientCommandData)
            {
               commandAction = args.CommandData as RemoteClientCommandData;
               Log.TraceEvent(TraceEventType.Verbose, 0, "OnConnectionCommandReceive: Called with {0}", commandAction);
               if (commandAction.ConnectionCommand == ClientConnectionCommand.Connect)
               {
                  //
                  // This is where we connect the client and assign it to a slot.
                  //
                  AuthenticateAndAssignSlotToClient(commandAction.MachineIpAddr, commandAction.MachineComponentType, commandAction.SlotAssignmentIndex);
               }
               else if (commandAction.ConnectionCommand == ClientConnectionCommand.Disconnect)
               {
                  //
                  // This is where we have the connected state and need to disconnect it and 
                  // possibly release the assigned slot.
                  //
                  DisconnectAndDeassignClientSlot(commandAction.MachineIpAddr, commandAction.MachineComponentType, commandAction.SlotAssignmentIndex);
               }
               else if (commandAction.ConnectionCommand == ClientConnectionCommand.Ban)
               {
                  AuthenticationDatabase.Instance.BanConnection(commandAction.MachineIpAddr, commandAction.MachineComponentType);
               }
               else if (commandAction.ConnectionCommand == ClientConnectionCommand.Unban)
               {
                  // Unban needs only the address; the component type is not passed.
                  AuthenticationDatabase.Instance.UnBanConnection(commandAction.MachineIpAddr);
               }
            }
         }
      }
      #endregion
      #region Slot Assigning

      private void AuthenticateAndAssignSlotToClient(string ipAddress, string componentType, int? slot)
      {
         Log.TraceEvent(TraceEventType.Verbose, 0, "AuthenticateAndAssignSlotToClient: {0} slot={1}",
            ipAddress, slot == null ? "null" : slot.Value.ToString(CultureInfo.InvariantCulture));
         // With no slot index nothing happens at all, so a Connect command must carry a slot.
         if (slot.HasValue)
         {
            NetworkComponentType networkComponentType;
            var assignedIpAddress = clientSlots.GetIpAddressforSlot(slot.Value);
            // The assignment goes ahead when the slot is empty or already belongs to this same IP
            // address, so repeating a connect for a client's own slot is allowed. A slot held by
            // another address is refused and only logged.
            if (string.IsNullOrWhiteSpace(assignedIpAddress) || assignedIpAddress.Equals(ipAddress))
            {
               // componentType arrives as the text of a NetworkComponentType value (it is built
               // with ToString), so parsing it back gives the original enum value. Any other text
               // is logged as an error and no connection is allowed.
               if (Enum.TryParse(componentType, out networkComponentType))
               {
                  AuthenticationDatabase.Instance.AllowConnection(ipAddress, networkComponentType, slot);
               }
               else
               {
                  Log.TraceEvent(TraceEventType.Error, 0, "AuthenticateAndAssignSlotToClient: Bad networkComponentType \"{0}\"",
                     componentType);
               }
            }
            else
            {
               Log.TraceEvent(TraceEventType.Error, 0,
                  "AuthenticateAndAssignSlotToClient: can't assign \"{0}\" to slot {1}, slot is already assigned", ipAddress, slot.Value);
            }
         }
      }

      private void DisconnectAndDeassignClientSlot(string ipAddress, string componentType, int? slot)
      {
         Log.TraceEvent(TraceEventType.Verbose, 0, "DisconnectAndDeassignClientSlot: {0} slot={1}",
            ipAddress, slot == null ? "null" : slot.Value.ToString(CultureInfo.InvariantCulture));
         //
         // The DT.RadioNetwork Client does not provide slot assignments
         //
         AuthenticationDatabase.Instance.RequestDisconnection(ipAddress, componentType);
      }
      #endregion
      #region Debug commands
      //
      // Debug commands.
      //
      private void AddDebugCommands()
      {

         CmdLevel interpreter = new CmdLevel("Master", "Master Connectivity UI debug.");

         interpreter.AddCmd(new Cmd("ShowAllClients",
            "Show all the authenticating FP clients we know about",
            ShowAllClients));
         interpreter.AddCmd(new Cmd("ShowDisplayClients",
            "Show all the authenticating FP clients the UI will display",
            ShowDisplayClients));
         interpreter.AddCmd(new Cmd("Slots",
            "Show current slots", ShowSlots));

         Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.").AddCmd(interpreter);
      }

      private void ShowAllClients()
      {
         // Both lists stay null until UpdateClientList first runs, so a debug command issued
         // before then reports NULL rather than empty.
         if (authenticatingClients == null)
         {
            Console.WriteLine("No authenticating clients - list is NULL.");
            return;
         }
         if (authenticatingClients.Count == 0)
         {
            Console.WriteLine("No authenticating clients - list is empty.");
            return;
         }
         Console.WriteLine("Authenticating Clients:");
         Console.WriteLine();
         foreach (AuthenticatingSubscriberInformation client in authenticatingClients)
         {
            client.Show("    ");
            Console.WriteLine();
         }
      }
      private void ShowDisplayClients()
      {
         if (displayClients == null)
         {
            Console.WriteLine("No authenticating clients for display - list is NULL.");
            return;
         }
         if (displayClients.Count == 0)
         {
            Console.WriteLine("No authenticating clients for display - list is empty.");
            return;
         }
         Console.WriteLine("Authenticating Clients For Display:");
         Console.WriteLine();
         foreach (RemoteMachineData machineData in displayClients)
         {
            Console.WriteLine(machineData);
         }
      }
      private void ShowSlots()
      {
         Console.WriteLine("Slots:");
         clientSlots.RebuildOutline();
      }
      #endregion

      #region Private (methods used as filters)
      /// <summary>
      /// FranZooPReporter clients are tracked in authenticatingClients but never shown, never given
      /// a slot command and never counted in the published status.
      /// </summary>
      private static bool IsNotReporter(AuthenticatingSubscriberInformation client)
      {
         return (client.NetworkComponentType != NetworkComponentType.FranZooPReporter);
      }
      #endregion
      #region Private Attributes
      private readonly object syncLock = new object();

      private readonly ConnectivityAssignerFunction clientListFunction;
      private readonly ConnectivityAssignerFunction clientStatusFunction;

      private List<AuthenticatingSubscriberInformation> authenticatingClients;
      private List<RemoteMachineData> displayClients;
      private readonly RemoteClientSlots clientSlots;
      private readonly bool isConsoleOrDevelopment = ProcessUtil.IsInDevelopmentMode ||
                  ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole;
      #endregion
      #region Private Static Attributes
      /// <summary>
      /// The source level is Warning, so the Verbose traces in this class are dropped unless the
      /// level is raised in configuration.
      /// </summary>
      static readonly SeverityTraceSource Log = new SeverityTraceSource("RemoteClientConnectivity", SourceLevels.Warning, true, false);
      /// <summary>
      /// Every rebuild in every instance filters through this one static delegate.
      /// </summary>
      static Func<AuthenticatingSubscriberInformation, bool> displayFilter = IsNotReporter;
      #endregion
      #region Public Constants
      /// <summary>
      /// These names must match those the displays use to find the functions.
      /// </summary>
      public const string ServerSetFuncName = "AudioServerConnectivityCommand";
      public const string ServerChangedFuncName = "AudioServerClientList";
      public const string AuthStatusFuncName = "AudioServerClientsStatus";
      #endregion
   }
}

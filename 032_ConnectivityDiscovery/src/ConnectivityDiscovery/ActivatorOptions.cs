/*
 * Switches between two connectivity modes, queryID and activeFont, and moves the assigner client
 * connection to match each one. Two switch assignables turn user input into GenerateReference
 * calls. GenerateReference stores the new mode under a lock, refreshes the switch LEDs and queues
 * a worker that disconnects and reconnects the client away from the calling thread. Discovery
 * events from StubEventArgs.QuoteStub update the client's endpoint list, try a local connect when
 * the client thread is inactive, and publish compatible remote servers through the
 * connectivity-changed assignable. Client connection events feed server status back, which can
 * enable the expander switch and report the first authentication after each mode change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Class that handles switching the connectivity between local and remote modes. Exposes two output assignables: "Connectivity Master" to tell
    /// the network nodes that we're ready to go local, and "Connectivity Expander" that does the opposite.
    /// </summary>
    public class ActivatorOptions : NodeQueue
    {
        /// <summary>
        /// pathCache and uriCache name the master and expander switch assignables, and
        /// previousHandler and activePropStore name the two text assignables created in
        /// InitialiseAssignables.
        /// </summary>
        public const string pathCache = "Connectivity Master";
        public const string uriCache = "Connectivity Expander";
        public const string previousHandler = "Connectivity Name";
        public const string activePropStore = "Connectivity Password";
        public const string session = "ConnectivityEndpoint";

        public const string cancelList = "ConnectivityMode";
        /// <summary>
        /// syncObjectDisposed names the assignable that publishes compatible servers, and
        /// queryLength names the one that receives commanded servers in OnConnectivitySet.
        /// </summary>
        public const string syncObjectDisposed = "Connectivity Changed";
        public const string queryLength = "Connectivity Set";

        /// <summary>
        /// Serialises GenerateReference so only one mode change runs at a time. It is taken with
        /// TryEnter, so a competing call is rejected at once instead of waiting.
        /// </summary>
        private readonly object modeLock = new object();

        private readonly AssignerClient assignerClient;

        /// <summary>
        /// Delay in milliseconds, 3000 ms being 3 s, between dropping the connection and
        /// reconnecting to the local server in the reconnect worker.
        /// </summary>
        private const int ReconnectDelay = 3000;

        private ConnectionDataAssignerFunction connectivityChangedFunction;

        private ConnectionDataAssignerFunction connectivitySetFunction;

        /// <summary>
        /// Refreshed on each discovery event and read by IsCompatibleRemoteServer, so both must be
        /// set before the remote server list is filtered.
        /// </summary>
        private string controlSoftwareVersion;
        private Model currentModel;

        private ConnectivityTextAssignerFunction nameFunction;

        private ConnectivityTextAssignerFunction passwordFunction;

        private ToolbarProvider masterSwitch;

        private ToolbarProvider expanderSwitch;

        /// <summary>
        /// Starts in queryID mode with SplitFunction false. The base constructor has already run by
        /// this point.
        /// </summary>
        public ActivatorOptions(AssignerClient client)
        {
            if (client == null)
            {
                throw new NullReferenceException("AssignerClient is null");
            }
            
            // initialise assigner
            assignerClient = client;
            
            // The mode must be set before InitialiseAssignables, because UpdateControls reads it
            // to choose the LED states and the expander validity.
            CleanDockingPane = FileCollection.queryID;
            
            SplitFunction = false;
            
                
            // Must come before the event subscriptions below, because their handlers use
            // connectivityChangedFunction and expanderSwitch, which would still be null if an
            // event arrived first.
            InitialiseAssignables();


            // handle when the connections are rediscovered
            StubEventArgs.QuoteStub.cancelList += OnDiscoveryConnectionChanged;

            // handle the addition, removal and state change of clients
            assignerClient.ConnectionChanged += OnClientConnectionChanged;

            // report internal stream errors to the current error log
            assignerClient.ServerMessageChanged +=OnServerMessageChanged;
        }

        /// <summary>
        /// Creates all six assignables, each RepeatedManualReset with zero values and wired to its
        /// own handler, then pushes the initial LED states for the current mode.
        /// </summary>
        private void InitialiseAssignables()
        {
            connectivitySetFunction = new ConnectionDataAssignerFunction(queryLength,
                                                              AssignerRegularity.RepeatedManualReset, 0, 0,
                                                              OnConnectivitySet);

            connectivityChangedFunction = new ConnectionDataAssignerFunction(syncObjectDisposed,
                                                               AssignerRegularity.RepeatedManualReset, 0, 0,
                                                               OnConnectivityChanged);

            nameFunction = new ConnectivityTextAssignerFunction(previousHandler, AssignerRegularity.RepeatedManualReset,
                                                              0, 0, new TextValueEventArgs(""), OnNameChanged);

            passwordFunction = new ConnectivityTextAssignerFunction(activePropStore, AssignerRegularity.RepeatedManualReset, 0, 0,
                                                              new TextValueEventArgs(""), OnPasswordChanged);

            masterSwitch = new ToolbarProvider(pathCache, AssignerRegularity.RepeatedManualReset, 0, 0, OnMasterSwitch);

            expanderSwitch = new ToolbarProvider(uriCache, AssignerRegularity.RepeatedManualReset, 0, 0, OnExpanderSwitch);

            UpdateControls();
        }

        private void OnNameChanged(string name)
        {
        }

        private void OnPasswordChanged(string password)
        {
        }

        /// <summary>
        /// Only an On event acts and Off is ignored. Pressing the switch for the mode already in
        /// force changes nothing, because GenerateReference skips unchanged modes.
        /// </summary>
        private void OnMasterSwitch(SwitchValueEventArgs args)
        {
            if (args.SwitchValue == SwitchEventType.On)
            {
                GenerateReference(FileCollection.queryID);
            }
        }

        /// <summary>
        /// Same pattern as OnMasterSwitch, but it requests activeFont mode.
        /// </summary>
        private void OnExpanderSwitch(SwitchValueEventArgs args)
        {
            if (args.SwitchValue == SwitchEventType.On)
            {
                GenerateReference(FileCollection.activeFont);
            }
        }

        /// <summary>
        /// Runs for every client connection event. Authenticating to an endpoint whose MAC address
        /// passes SortPlugin enables the expander switch. The first authentication while
        /// SplitFunction is false sets the flag and posts a status message, so later
        /// authentications stay silent until a mode change clears the flag again.
        /// </summary>
        private void HandleServerStatus(ServerConnectionData server)
        {
            if (Utils.SolutionManagerAspectToken.SortPlugin(server.EndpointMacAddress) && server.ServerStatus == ServerConnectionStatus.Authenticated)
            {
                // we've logged on to the local server
                expanderSwitch.SetInputValidity(InputValidity.Enabled, true);
            }

            if (!SplitFunction && server.ServerStatus == ServerConnectionStatus.Authenticated)
            {
                SplitFunction = true;
                StatusBar.VectorEditorAspectToken.UncheckAction(new StatusMsgEventArgs("Connected to server OK.",
                                                                                        15));
            }
            else if (server.ServerStatus == ServerConnectionStatus.DisconnectedAuthorisationFailure)
            {
                // if this is an error
                StatusBar.VectorEditorAspectToken.ExitXmlFile(new ErrorMsgEventArgs(server.StatusMessage, 0));
            }
        }

        /// <summary>
        /// Lights the LED of the switch that matches the current mode and turns the other LED off.
        /// </summary>
        private void UpdateControls()
        {
            ((AssignableFunction) masterSwitch).SendToDisplays(CleanDockingPane == FileCollection.queryID ? new LedValueEventArgs(LedStatus.On, LedColourType.Red, LedColourType.Red) : new LedValueEventArgs(LedStatus.Off, LedColourType.Red, LedColourType.Red));
            ((AssignableFunction) expanderSwitch).SendToDisplays(CleanDockingPane == FileCollection.activeFont
                                                           ? new LedValueEventArgs(LedStatus.On, LedColourType.Red,
                                                                                   LedColourType.Red)
                                                           : new LedValueEventArgs(LedStatus.Off, LedColourType.Red,
                                                                                   LedColourType.Red));
            // The expander is disabled in queryID mode and enabled in any other mode.
            // HandleServerStatus can later re-enable it while in queryID mode.
            expanderSwitch.SetInputValidity(CleanDockingPane == FileCollection.queryID ? InputValidity.Disabled : InputValidity.Enabled, true);
        }

        /// <summary>
        /// If the requested mode differs, this stores it, which fires the base sessionCache
        /// callback. It also clears SplitFunction, which fires uriHandle, refreshes the controls
        /// and queues the reconnect. An unchanged mode only takes and releases the lock.
        /// </summary>
        public override void GenerateReference(FileCollection mode)
        {
            // we serialise this to reduce the likelihood of the bad things happening (as in the specific case where 
            // we get asked to go to remote mode with a local server in remote mode... ok, unlikely)
            var lockTaken = false;

            // TryEnter without a timeout returns immediately, and lockTaken stays false when
            // another thread holds modeLock.
            Monitor.TryEnter(modeLock, ref lockTaken);

            if (lockTaken)
            {
                //report on the change of mode (used by the global mode service)
                if (mode != CleanDockingPane)
                {
                    CleanDockingPane = mode;

                    PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "SetMode: ConnectivityMode change to {0}", mode);

                    // at this point we've not communicated our new decision to other services, i.e. the server launcher!
                    SplitFunction = false;

                    // re-enable controls
                    UpdateControls();

                    // This only queues the worker and returns. The lock is released before the
                    // reconnect runs, so it covers just the mode bookkeeping.
                    ReconnectFromMode(CleanDockingPane);
                }

                Monitor.Exit(modeLock);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetMode: cannot change to {0}, as mode change in progress", mode);
            }
        }

        /// <summary>
        /// The mode is copied into a ReconnectState so the worker acts on the mode that was
        /// requested, even if CleanDockingPane changes before it runs.
        /// </summary>
        private void ReconnectFromMode(FileCollection mode)
        {
            var state = new ReconnectState();
            state.mode = mode;
            state.owner = this;
            ThreadPool.QueueUserWorkItem(state.Run);
        }

        private sealed class ReconnectState
        {
            public ActivatorOptions owner;
            public FileCollection mode;

            /// <summary>
            /// Runs on a thread pool thread. For queryID it drops any connection, waits
            /// ReconnectDelay, then connects to LocalServerAddress with the last flag true. For any
            /// other mode it disconnects only when the requested endpoint is the local address,
            /// leaving a remote connection in place. Exceptions are traced and not rethrown,
            /// because an unhandled exception on a pool thread would end the process.
            /// </summary>
            public void Run(object state)
            {
                // we do this in a worker thread to prevent any GUI blocking while waiting for API's to return
                try
                {
                    // complete reconnect from UI layer first
                    Utils.CommandTableAspectToken.UncheckRegistry("ReconnectFromMode");

                    if (mode == FileCollection.queryID)
                    {
                        StatusBar.VectorEditorAspectToken.UncheckAction(new StatusMsgEventArgs("Connecting to local server, please wait.",
                                                                                                15));
                        owner.assignerClient.ConnectToServer(null, "", false);
                        // Gives the dropped connection time to close before the new local
                        // connection is requested.
                        Thread.Sleep(ReconnectDelay);
                        owner.assignerClient.ConnectToServer(owner.LocalServerAddress, "", true);
                    }
                    else
                    {
                        StatusBar.VectorEditorAspectToken.UncheckAction(new StatusMsgEventArgs("Now disconnected from local server.", 15));

                        if (owner.assignerClient.RequestedEndpoint == owner.LocalServerAddress)
                        {
                            owner.assignerClient.ConnectToServer(null, "", false);
                        }
                    }

                    traceSource.TraceEvent(TraceEventType.Information, 0,
                                    "ReconnectFromMode: finished changeover to {0}", mode);
                }
                catch (Exception e) 
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                         "ReconnectFromMode exception {0}", e);
                }
                finally
                {
                    // Runs on every exit path, including a throw from UncheckRegistry, so it
                    // always follows the call made at the start of Run.
                    Utils.CommandTableAspectToken.ShowDevice();
                }
            }
        }

        private string LocalServerAddress {get { return "net.pipe://localhost/Assigner/pipe"; }}

        /// <summary>
        /// Static so that ReconnectState can trace without going through its owner. It is shared by
        /// every instance.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "AssignerExpanderConnectivity", SourceLevels.Warning, true, false);

        /// <summary>
        /// Keeps only the ServerConnectionData entries, hands them to the client as its discovered
        /// endpoints and refreshes the cached version and model before filtering. The filter reads
        /// that cache, so this order must stay.
        /// </summary>
        private void OnDiscoveryConnectionChanged(object sender, ConnectionListEventArgs args)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "OnDiscoveryConnectionChanged called with {0} endpoints", args.ConnectionList.Count);

            List<ServerConnectionData> servers =
                args.ConnectionList.OfType<ServerConnectionData>().ToList();

            assignerClient.DiscoveredEndpoints = servers;

            controlSoftwareVersion = SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.VersionList.GetVersionsString();

            currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();


            // If we are not connected to a local server then search for a suitable one to connect to now
            if (assignerClient.ThreadActive == false)
            {
                // A local connect is attempted only while the client thread is inactive. If no
                // local server is found, the next discovery event tries again.
                ConnectToLocalServer();
            }

            // Local servers are always excluded here. An empty result is still sent, so the
            // display clears.
            List<ServerConnectionData> compatibleServers = servers.Where(IsCompatibleRemoteServer).ToList();

            ((AssignableFunction) connectivityChangedFunction).SendToDisplays(new ConnectionDataValueEventArgs(compatibleServers));

        }

        /// <summary>
        /// Rejects a server that is local, has an empty user name, reports a different model, or
        /// has a different control software version whose text does not start with the fixed
        /// prefix. For example, a server with the same model and a non-empty user name is accepted
        /// if its version matches the cached one or starts with the prefix.
        /// </summary>
        private bool IsCompatibleRemoteServer(ServerConnectionData server)
        {
            return !(server.IsLocal || server.EndpointUserName == "" || server.ServerModel != currentModel
                ||
                (server.ControlSoftwareVersion != controlSoftwareVersion &&
                 !server.ControlSoftwareVersion.StartsWith("Control Software: 0.5.0")));
        }

        /// <summary>
        /// Only the first connection in the event is looked at, and an empty list or a non-server
        /// entry ends the handler. A failed ReduceAssembly update is only traced, and status
        /// handling still runs.
        /// </summary>
        private void OnClientConnectionChanged(object sender, ConnectionDataValueEventArgs args)
        {
            var server = args.Connections.FirstOrDefault() as ServerConnectionData;

            if (server == null)
            {
                return;
            }
            
            traceSource.TraceEvent(TraceEventType.Information, 0, "OnClientConnectionChanged: server '{0}' changed to '{1}'", server.Address, server.ServerStatus);

            if (!StubEventArgs.QuoteStub.ReduceAssembly(server))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "OnClientConnectionChanged: Error trying to update server with address '{0}'", server.Address);
            }

            // take action after status change
            HandleServerStatus(server);
        }

        /// <summary>
        /// Relays client server messages to the users of the connectivity-changed assignable.
        /// </summary>
        private void OnServerMessageChanged(MsgEventArgs message)
        {
            // relay the message to user control
            ((AssignableFunction) connectivityChangedFunction).AllSendMessage(message);
        }

        /// <summary>
        /// Looks among the local entries of QuoteStub.SelectIcon for one whose address equals
        /// LocalServerAddress. If none is found it returns without connecting. Otherwise it
        /// connects to LocalServerAddress, which is that entry's address.
        /// </summary>
        private void ConnectToLocalServer()
        {
            // Look for a suitable candidate serer
            ServerConnectionData server = StubEventArgs.QuoteStub.SelectIcon.Where(IsLocal).ToList().Find(IsLocalServerAddress);

            if (server == null)
            {
                // none found, stay in this state
                return;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "Trying to connect to local server {0}", server.Address);

            assignerClient.ConnectToServer(LocalServerAddress, "", true);
        }

        private void OnConnectivityChanged(ConnectionDataValueEventArgs args)
        {
            // just state report the new conmection list
        }
        
        /// <summary>
        /// Needs a non-empty list, since First throws on an empty one. Override force-closes the
        /// current connection and registers the server with CheckForm before connecting. Connect
        /// connects without closing first, and Disconnect passes a null address. Any other command
        /// does nothing, and a null password becomes an empty string.
        /// </summary>
        private void OnConnectivitySet(ConnectionDataValueEventArgs args)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "ConnectivitySet: {0}", args.Connections.First().ToString());

            var server = args.Connections.First() as ServerConnectionData;
            if (server != null)
            {
                //	Try to connect to the server if commanded to do so by the Server Finder.
                if (server.ServerCommand == ServerConnectionCommand.Override)
                {
                    // reset any old connection
                    assignerClient.ForceClose();

                    StubEventArgs.QuoteStub.CheckForm(server);

                    // request new level 3 connection
                    assignerClient.ConnectToServer(server.Address, server.Password ?? "", false);

                }
                else if (server.ServerCommand == ServerConnectionCommand.Connect) {
                    // do request only - will go to device list levels
                    assignerClient.ConnectToServer(server.Address, server.Password ?? "", false);
                }
                else if (server.ServerCommand == ServerConnectionCommand.Disconnect) {
                    // do request only - will go to device list levels
                    assignerClient.ConnectToServer(null, server.Password ?? "", false);
                }
            }
        }

        private bool IsLocalServerAddress(ServerConnectionData server)
        {
            return server.Address == LocalServerAddress;
        }

        private static bool IsLocal(ServerConnectionData server)
        {
            return server.IsLocal;
        }

        /// <summary>
        /// A switch assignable that starts with its LED off and red and its input and output
        /// enabled. It passes switch input to the handler given at construction.
        /// </summary>
        public class ToolbarProvider : AssignerFunction
        {
            private readonly Action<SwitchValueEventArgs> inputHandler;

            public ToolbarProvider(string name, AssignerRegularity regularity, int firstValue, int secondValue, Action<SwitchValueEventArgs> handler)
                : base(name, regularity, firstValue, secondValue, DisplayAs._switch,
                       new LedValueEventArgs(LedStatus.Off, LedColourType.Red, LedColourType.Red),
                       InputValidity.Enabled,
                       OutputValidity.Enabled,
                       DisplayUnits.Push,
                       LedColourType.Red,
                       true)
            {
                inputHandler = handler;
            }

            /// <summary>
            /// Input that is not SwitchValueEventArgs is dropped silently, and so is any input when
            /// no handler was given.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                var switchArgs = e as SwitchValueEventArgs;

                if (switchArgs != null)
                {
                    if (inputHandler != null)
                    {
                        inputHandler(switchArgs);
                    }
                }
            }
        }

    }
}

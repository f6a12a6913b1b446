using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Linq;
using System.Timers;
using System.Diagnostics;
using System.Collections.Concurrent;
using PRIRORA.TempestUtils;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.UtilsLib;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    public class Project : Singleton<Project>
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("Project", SourceLevels.Information);

        private ClientInit _clientInit;                     // temporary handle to store the client Init object passed in until the project is done with Init.
        private ConnectivityCommandHandler _commandHandler;
        
        /// <summary>
        /// Steps run in order: directories, server, handlers, assignments, then loading project
        /// info from disk, which starts server processing.
        /// </summary>
        public void InitServer()
        {
            InitPaths();       // MUST come first

            Server = new Server();
            new RemoteSyncStatusHandler();
            new ServerCommandHandler();
            new UsbDiskMonitor();
            ServerSlotAssignments = new RemoteClientDataAssignments(Server);

             // fills out the project memento -- this starts the whole shebang rolling on off-cue/server

            Server.State.LoadProjectInfoFromDisk();
        }

        /// <summary>
        /// Failures are only traced, so startup continues even when the directories could not be
        /// created.
        /// </summary>
        public void InitPaths()
        {
            try
            {
                Directory.CreateDirectory(SystemFilePaths.UserProjectsDir);
                Directory.CreateDirectory(SystemFilePaths.UserTemplateProjectsDir);
            }
            catch (Exception ex) { s_trace.TraceEvent(TraceEventType.Error, "Unable to create config file directory with {0}", ex); }

        }

        public Server Server { get; private set; }
        public Client Client { get; private set; }          // returns a client proxy that can send to and receive from server for any client
        public ProjectServiceCallbackHandler CallbackHandler { get; private set;}
        public RemoteClientDataAssignments ServerSlotAssignments { get; private set; }
        public GcControl GcModeControl {get { return _GcControl;}}
        readonly GcControl _GcControl = new GcControl();

        /// <summary>
        /// May be called once per process, as the asserts show. An in-process client needs
        /// InitServer to have run first so Server.TheService exists.
        /// </summary>
        public void InitClient(ClientInit clientInit)               // Client config or client process
        {
            PriroraAssert.Assert(Client == null);
            PriroraAssert.Assert(_clientInit == null);

            _clientInit = clientInit;

            string newGroupName = NetworkGroupManager.Instance.GetNetworkGroup();
            uint newNetworkIndex = (uint)NetworkGroupManager.Instance.GetNetworkIndex();

            Client = new Client(_clientInit.ClientComponentType, newGroupName, newNetworkIndex, Process.GetCurrentProcess().Id);     // create the object with my particular process.

            Client.SetAllowedLoadOrderedProjectItemNames(_clientInit.LoadOrderList);      // load up the ProjectLib static so all can see 

            // see if Service is within same data structures or outside...
            if (clientInit.Location == ClientLocation.OutsideServerApp)
            {
                // returns a service proxy handle that allows us to talk to the server from a different process
                CallbackHandler = new RemoteServiceCallbackHandler(Client, ConnectionUtilities.MyAudioServerType());
            }
            else
            {
                PriroraAssert.Assert(Server != null);
                CallbackHandler = new LocalServiceCallbackHandler(Client, Server.TheService);        // send it messages from inside the process
            }
        }

        /// <summary>
        /// Needs InitClient first. Late tasks run before the service connection is dropped.
        /// </summary>
        public void SetClientReadyForLoad()
        {
            PriroraAssert.Assert(_clientInit != null);
            PriroraAssert.Assert(Client != null);

            _clientInit.DoLateInitTasks(Client); // non-critical late Init,like adding more resources, loading resources, heartbeats that can be done after handlers installed. 
            Client.SetReadyForLoadOrSave();          // now ready for load and save
        }

        public void CreateClientConnectivityHandler()           // CLIENT a handler for our Control callback that disconnects/reconnects our Client Service handle
        {
            _commandHandler = new ConnectivityCommandHandler(CallbackHandler);
        }

        /// <summary>
        /// Needs InitServer first, because Server is dereferenced.
        /// </summary>
        public void CreateAudioServerAssignerFunctionsAndControls()
        {
            new ProjectNavigatorAssignerFunction("ShowfilesNavigator", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsProjectNavigator);
            new DriveSpaceInfoAssignerFunction("System Drive Space" /*labelName*/);

            Server.ConfigMonitor.Initialize();
        }
    }
} // end of namespace PRIRORA.ProjectLib

/*
 * Sets up the server side of connectivity: a per-console text function for the server password and
 * a per-console switch that toggles whether remote connections are allowed. On a console or in
 * development mode it also creates a name service and listens for assigner connection changes.
 * Each change in the local front panel's connection then updates, on a worker task and under a
 * lock, the remote-connection permission, the name service's hide flag, the client list and the
 * hide LED. InitNameService must be called after construction to track model changes, set the
 * version and open the name service.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class AudioServerConnectivityFunctions
    {
        #region Public Constants

        public const string ServerPasswdFuncName = "Connectivity Server Password";
        public const string ConnModeFuncName = "Connectivity Mode";
        public const string ConnectivityHideFuncName = "Connectivity Hide";
        #endregion

        #region Private Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource ("AudioServerConnectivityFunctions", System.Diagnostics.SourceLevels.Warning);
        private TextAssignerFunction serverPasswordFunction;
        private EventSwitchAssignerFunction hideFunction;
        private readonly ServerToClientConnectivity serverToClientConnectivity;
        private bool localFrontPanelConnected;

        /// <summary>
        /// Computed once per instance; it gates name service creation, model updates and the
        /// front-panel-driven updates.
        /// </summary>
        private readonly bool isConsoleOrDevelopment = ProcessUtil.IsInDevelopmentMode || ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole;

        /// <summary>
        /// Serialises UpdateLocalFpStatus, which runs on thread pool tasks, so each front-panel
        /// flag change and the updates that follow it are applied one at a time.
        /// </summary>
        private readonly object statusLock = new object ();
        private ServerNameService nameService;
        #endregion

        #region Constructors

        public AudioServerConnectivityFunctions ()
        {
            serverToClientConnectivity = new ServerToClientConnectivity ();
            if (isConsoleOrDevelopment)
                {
                // Created only in this mode; elsewhere NameService stays null and the methods that
                // use it check for that.
                NameService = new ServerNameService (8, 0);
                ((ConnectedAssigner) Assigner.TheAssigner).Service.ConnectionChanged += OnAssignerServiceConnectionChanged;
                }

            CreateFunctions ();
            new MeterDestinations ();
            }
        #endregion

        #region Public Properties
        public ServerNameService NameService
            {
            get
                {
                return nameService;
                }
            private set
                {
                nameService = value;
                }
            }

        #endregion

        #region Public Methods

        public void InitNameService ()
            {
            if (NameService != null)
                {
                SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += OnCurrentModelChanged;
                // Called once directly so the name service receives the current model now rather
                // than at the first change.
                OnCurrentModelChanged (null, null);
                NameService.CurrentVersionString = ProcessUtil.ExecutableFileVersion;
                // Hosts the name service over TCP with WCF security switched off.
                new SingletonManagedService<IServerNameService> (NameService, new NetTcpBinding[] {new NetTcpBinding {Security = {Mode = SecurityMode.None}}}).OpenService ();
                }
            }

        #endregion

        #region Private Methods

        private void OnAssignerServiceConnectionChanged (object sender, ConnectionEventArgs e)
            {
            ClientConnectionData connection = e.Connection as ClientConnectionData;
            trace.TraceEvent (System.Diagnostics.TraceEventType.Information, 0, "OnAssignerServiceConnectionChanged with {0}", connection);
            // Moves the work off the event's thread; the lock keeps tasks from overlapping, but
            // their order is not guaranteed.
            Task.Run (() => UpdateLocalFpStatus (connection));
            }

        private void OnServerPasswordChanged (string password)
            {
            AuthenticationDatabase.Instance.Password = password;
            // Echoes the value read back from the database rather than the argument, so displays
            // show what the database holds.
            serverPasswordFunction.SendValue (AuthenticationDatabase.Instance.Password);
            }

        private void UpdateLocalFpStatus (ClientConnectionData connection)
            {
            // A null connection or any other failure is logged as an error and rethrown only when
            // unhandled exceptions are set to terminate the process.
            try
                {
                ThreadManager.AddAndSetDebugName ("UpdateLocalFpStatus");

                lock (statusLock)
                    {
                    // Only the local front panel's connection affects the flag; changes from other
                    // clients are ignored.
                    if (connection.IsLocalFrontPanel)
                        {
                        // Any status other than ConnectedOk counts as disconnected.
                        localFrontPanelConnected = connection.ClientStatus == ClientConnectionStatus.ConnectedOk;
                        trace.TraceEvent (System.Diagnostics.TraceEventType.Information, 0, "UpdateLocalFpStatus: local FP is now {0}", localFrontPanelConnected ? "Connected" : "Disconnected");
                        UpdateRemoteConnectionsAllowed ();
                        }
                    }
                }
            catch (Exception e)
                {
                trace.TraceEvent (System.Diagnostics.TraceEventType.Error, 0, "UpdateLocalFpStatus: Exception: {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                    throw;
                    }
                }
            finally
                {
                ThreadManager.ClearDebugName ();
                }
            }

        private void UpdateRemoteConnectionsAllowed ()
            {
            if (isConsoleOrDevelopment && NameService != null)
                {
                // Remote connections are allowed exactly when the local front panel is connected,
                // and the name service hides itself in the opposite case.
                AuthenticationDatabase.Instance.SetRemoteConnectionsAllowed (localFrontPanelConnected);
                NameService.HideFromUser = !AuthenticationDatabase.Instance.RemoteConnectionsAllowed ();
                serverToClientConnectivity.UpdateClientList ();
                UpdateHideDisplay ();
                }
            }

        private void OnHideSwitchPressed (object sender, EventArgs e)
            {
            // Only a press toggles the setting; other switch events and non-switch arguments are
            // ignored.
            if (e is SwitchValueEventArgs && ((SwitchValueEventArgs) e).SwitchValue == SwitchEventType.Press)
                {
                // Flips the current permission, so allowed becomes blocked and the LED turns on. A
                // later front-panel status change overwrites the choice.
                AuthenticationDatabase.Instance.SetRemoteConnectionsAllowed (!AuthenticationDatabase.Instance.RemoteConnectionsAllowed ());
                if (NameService != null)
                    {
                    NameService.HideFromUser = !AuthenticationDatabase.Instance.RemoteConnectionsAllowed ();
                    }
                UpdateHideDisplay ();
                }
            }

        private void UpdateHideDisplay ()
            {
            // The switch is marked invalid while the local front panel is disconnected.
            hideFunction.SetInputValidity (localFrontPanelConnected ? InputValidity.InputValid : InputValidity.InputInvalid);
            // The LED is on while remote connections are blocked.
            hideFunction.SendToDisplays (AuthenticationDatabase.Instance.RemoteConnectionsAllowed () ? LedValueEventArgs.Off : LedValueEventArgs.On);
            }

        private void OnCurrentModelChanged (object sender, EventArgs e)
            {
            if (isConsoleOrDevelopment && NameService != null)
                {
                NameService.CurrentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue ();
                }
            }

        private void CreateFunctions ()
            {
            // Starts with the password the database holds at creation, and edits go to
            // OnServerPasswordChanged.
            serverPasswordFunction = new TextAssignerFunction (ServerPasswdFuncName, AssignerRegularity.PerConsole, 0, 0, new TextValueEventArgs (AuthenticationDatabase.Instance.Password), OnServerPasswordChanged);

            hideFunction = new EventSwitchAssignerFunction (ConnectivityHideFuncName, AssignerRegularity.PerConsole, 0, 0, OnHideSwitchPressed);
            }

        #endregion
        }
}

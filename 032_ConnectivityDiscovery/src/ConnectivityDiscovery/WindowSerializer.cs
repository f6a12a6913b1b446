/*
 * Creates the assigner functions for the connectivity server name, password and hide switch. On a
 * console (or in development or pretend-console mode) it also runs a ServerNameService that
 * publishes this machine's name, model and software versions. The constructor builds the
 * functions; RebuildImage must then be called to wire model and version updates and open the
 * service over NetTcp. Connection changes from the assigner service are handled on background
 * tasks that update the local front panel flag under syncRoot. That flag then decides whether
 * remote connections are allowed and whether the machine is hidden. The hide switch toggles that
 * permission, and the switch's validity and LED follow the resulting state.
 */
namespace PRIRORA.ConnectivityDiscoveryLib
{
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.ServiceModel;

    using Utils;

    using PRIRORA.AssignerLib;
    using PRIRORA.ConnectivityDiscoveryLib;
    using PRIRORA.NetworkAuthentication;
    using PRIRORA.NetworkServiceManagerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.SettingsViewer;
    using PRIRORA.UtilsLib;

    #endregion

    public class WindowSerializer
    {
        
        /// <summary>
        /// urlList, cancelInitialized and childUrl are the names the three assigner functions are
        /// registered under in CreateAssignerFunctions.
        /// </summary>
        public const string urlList =                          "Connectivity Server Name";
        public const string cancelInitialized =                    "Connectivity Server Password";
        public const string parentVersion =                             "Connectivity Mode";
        public const string childUrl =                              "Connectivity Hide";
        /// <summary>
        /// Evaluated once per instance; it gates every console-only path: the name service, name
        /// and password writes, and visibility updates.
        /// </summary>
        private readonly bool runsOnConsole = ProcessUtil.IsInDevelopmentMode || ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole;
        // Assigner categories
        private TextAssignerFunction serverNameFunction;
        private TextAssignerFunction serverPasswordFunction;
        private EventSwitchAssignerFunction hideSwitchFunction;
        private readonly OutlineEventArgs connectivityOutline;
        /// <summary>
        /// Starts false and changes only when a local front panel reports Connected or
        /// Disconnected; it drives both remote permission and the hide switch's validity.
        /// </summary>
        private bool localFrontPanelConnected;
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("AudioServerConnectivityFunctions", SourceLevels.Warning, true, false);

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

        #region Constructors and Destructors

        public WindowSerializer()
        {
            connectivityOutline = new OutlineEventArgs();
            // NameService is created only here, so off-console it stays null and every NameService
            // check below skips its work.
            if (runsOnConsole)
            {
                //Machine name assignment
                NameService = new ServerNameService(4, 0);
                Assigner.TheAssigner.Service.variableCollection += OnAssignerServiceConnectionChanged;
            }
            // This must follow the NameService assignment, because the default server name read
            // while creating the functions depends on it.
            CreateAssignerFunctions();

            new MenuItemType();
        }

        #endregion

        #region Properties

        private string DefaultServerName
        {
            get
            {
                if (NameService == null)
                {
                    // Without a name service the name is built from the machine name, for example
                    // "STUDIO1" gives "Laptop STUDIO1".
                    return "Laptop " + Environment.MachineName;
                }

                return NameService.GetName();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Off-console this does nothing. Otherwise it subscribes to model and version changes,
        /// pushes both current values once so the service starts populated, then opens the service
        /// with an unsecured NetTcp binding.
        /// </summary>
        public void RebuildImage()
        {
            if (NameService != null)
            {
                SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += OnModelChanged;
                SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.ValueChanged += OnVersionListChanged;

                OnModelChanged(null, null);  // send initial model value
                OnVersionListChanged(null, null);   // send initial version list

                var managedService = new SingletonManagedService<IServerNameService>(NameService, new[] { new NetTcpBinding { Security = {Mode = SecurityMode.None}} }, null);

                managedService.OpenService();
            }
        }

        #endregion

        #region Private Methods

        private void OnAssignerServiceConnectionChanged(object sender, ConnectionEventArgs e)
        {
            var connection = e.Connection as ClientConnectionData;
            trace.TraceEvent(TraceEventType.Information, 0, "OnAssignerServiceConnectionChanged with {0}", connection);
            // The update runs on a thread-pool task so the event raiser is not blocked; exceptions
            // are logged inside UpdateLocalFpStatus.
            System.Threading.Tasks.Task.Factory.StartNew(() => UpdateLocalFpStatus(connection));
        }

        private void SetServerName(string name)
        {
            // The value sent to displays is read back from NameService after assignment.
            if (runsOnConsole && NameService != null)
            {
                NameService.EnablePane = name;
                serverNameFunction.SendValue(NameService.EnablePane);
            }
        }

        private void SetServerPassword(string password)
        {
            // Off-console the password is neither stored nor echoed.
            if (runsOnConsole)
            {
                AuthenticationDatabase.Instance.Password = password;
                serverPasswordFunction.SendValue(AuthenticationDatabase.Instance.Password);
            }
        }

        private void UpdateLocalFpStatus(ClientConnectionData connection)
        {
            try
            {
                // This call and DisconnectDialog bracket the work; the finally block makes sure
                // the second runs even after an exception.
                StoreEventArgsStubLoader.SplitStore("UpdateLocalFpStatus");
                // Serializes tasks started by overlapping connection events, so the flag and the
                // visibility it drives change together.
                lock (syncRoot)
                {
                    // Non-local connections are ignored. A local status other than Connected or
                    // Disconnected leaves the flag unchanged but still refreshes visibility.
                    if (connection.IsLocalFrontPanel)
                    {
                        if (connection.ClientStatus == ClientConnectionStatus.Disconnected)
                        {
                            trace.TraceEvent(TraceEventType.Information, 0,
                                                  "UpdateLocalFpStatus: no local FP connected");
                            localFrontPanelConnected = false;
                        }
                        else if (connection.ClientStatus == ClientConnectionStatus.Connected)
                        {
                            trace.TraceEvent(TraceEventType.Information, 0,
                                                  "UpdateLocalFpStatus: local FP connected");
                            localFrontPanelConnected = true;
                        }
                        UpdateVisibility();
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "UpdateLocalFpStatus: Exception: {0}", e);
                // Otherwise the exception is swallowed after logging.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                StoreEventArgsStubLoader.DisconnectDialog();
            }
        }

        /// <summary>
        /// The flag overwrites the remote-allowed setting, so a hide-switch toggle lasts only until
        /// the next local front panel change. For example, a connected panel gives allowed = true
        /// and HideFromUser = false.
        /// </summary>
        private void UpdateVisibility()
        {
            if (runsOnConsole && NameService != null)
            {
                // set authentication fp connected flag
                AuthenticationDatabase.Instance.SetRemoteConnectionsAllowed(localFrontPanelConnected);

                // Hide machine if No FP connected
                NameService.HideFromUser = !AuthenticationDatabase.Instance.RemoteConnectionsAllowed();

                connectivityOutline.CheckMenuItem();

                UpdateHideSwitchDisplay();
            }
        }

        private void OnHideSwitch(object sender, EventArgs e)
        {
            var switchValueEventArgs = e as SwitchValueEventArgs;
            // Only SwitchChanged events toggle anything. The current permission is inverted, so
            // allowed true becomes false and, with a name service, HideFromUser becomes true.
            if (switchValueEventArgs != null && switchValueEventArgs.SwitchValue == SwitchEventType.SwitchChanged)
            {
                AuthenticationDatabase.Instance.SetRemoteConnectionsAllowed(!AuthenticationDatabase.Instance.RemoteConnectionsAllowed());
                if (NameService != null)
                {
                    NameService.HideFromUser = !AuthenticationDatabase.Instance.RemoteConnectionsAllowed();
                }

                UpdateHideSwitchDisplay();
            }
        }

        private void UpdateHideSwitchDisplay()
        {
            // The switch is accepted only while a local front panel is connected, and its LED is
            // On whenever remote connections are not allowed, which is when the machine is hidden.
            hideSwitchFunction.SetInputValidity(localFrontPanelConnected ? InputValidity.Validated : InputValidity.NotValidated, true);
            hideSwitchFunction.SendToDisplays(AuthenticationDatabase.Instance.RemoteConnectionsAllowed() ? LedValueEventArgs.Off : LedValueEventArgs.On);
        }

        private void OnModelChanged(object sender, EventArgs e)
        {
            if (runsOnConsole && NameService != null)
            {
                NameService.DeployAddin = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            }
        }

        private void OnVersionListChanged(object sender, EventArgs e)
        {
            if (runsOnConsole && NameService != null)
            {
                NameService.FreeCommand = SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.VersionList.GetVersionsString();
            }
        }

        private void CreateAssignerFunctions()
        {
            // Each function starts from the current value (default server name, stored password),
            // and user edits go to SetServerName, SetServerPassword or OnHideSwitch.
            serverNameFunction = new TextAssignerFunction(urlList, AssignerRegularity.Recommended, 0, 0, new TextValueEventArgs(DefaultServerName), SetServerName);
            serverPasswordFunction = new TextAssignerFunction(cancelInitialized, AssignerRegularity.Recommended, 0, 0, new TextValueEventArgs(AuthenticationDatabase.Instance.Password), SetServerPassword);
            hideSwitchFunction = new EventSwitchAssignerFunction(childUrl, AssignerRegularity.Recommended, 0, 0, OnHideSwitch);
        }

        #endregion

        #region Fields

        private readonly object syncRoot = new object();
        private ServerNameService nameService;
        #endregion
    }
}

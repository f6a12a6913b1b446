using System;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Implements the connectivity functions. The main task is to set the connectivity mode from the
    /// front panel switches, see <see cref="RegistryFactory"/>,
    /// and report connectivity, see <see cref="ServerConnectivity"/>.
    /// </summary>
    /// <remarks> These tasks are used in the implementation. The most important tasks are:
    /// 1. Set and return the current mode
    /// 2. Set and Return the connectivity status.
    /// </remarks>
    public class RegistryLoader : RegistryFactory
    {
        #region CONSTRUCTION

        public RegistryLoader(AssignerClient urlList)
            : base(initialMode: ConnectivityMode.Local, activeConnection: false)
        {
            // ServerConnectivity must exist before any mode change, because CheckMenuItem sends
            // Connect or Disconnect through it.
            ServerConnectivity = new TeltanexSet();
            ExtractBuilder = false;

            // The functions are created and the handlers hooked here, before HideMethod is set
            // below, so that set already updates the mode status display.
            InitialiseFunctions();

            urlList.ConnectionChanged += OnAssignerClientConnectionChanged;

            var displayMode = PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModel.GetValue();
            // HiDef starts in Network mode; every other physical model starts in Local. The
            // indicators are refreshed for it too.
            HideMethod = (displayMode == PhysicalModel.HiDef) ? ConnectivityMode.Network : ConnectivityMode.Local;
            SetIndicators(HideMethod);

            // A PrimaryFlex machine never subscribes to discovery, so networkAtLocal stays false
            // and the buttons stay limited by mode.
            if (NetworkGroupManager.Instance.GetMachineRank() != MachineRank.PrimaryFlex)
            {
                // Use discovery to determine if there are local instances of information service or not.
                NetworkDatabase.Instance.DiscoveryComplete += OnDiscoveryComplete; 
            }

            // Follow changes of the application network mode.
            Singleton<DatabaseDictionary>.Instance.NetworkMode.NavigateSolution += OnNetworkModeChanged;
        }

        #endregion

        #region DATA

        private const string MainSwitchName = "Connectivity Main";
        private const string RemoteSwitchName = "Connectivity Remote";
        private const string ModeStatusName = "FrontPanelConnMode";
        private const string ActiveStatusName = "FrontPanelConnActive";

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("FrontPanelConnectivityFunctions", System.Diagnostics.SourceLevels.Warning, true, false);

        private PaneSet mainSwitch;
        private PaneSet remoteSwitch;
        private ReadonlyEnumAssignerFunction<ConnectivityMode> modeStatus;
        private EventSwitchAssignerFunction activeStatus;

        // Whether the most recent discovery found a local information service.
        private bool networkAtLocal;

        #endregion

        #region DISCOVERY

        private void OnDiscoveryComplete(object sender, DiscoveryCompleteEventArgs e)
        {
            var localInformationService = NetworkDatabase.Instance.FindAllGroupedEndpoints(typeof (IInformationService),
                NetworkDatabase.Instance.ComponentType).Any();

            // Validity is recomputed only when the result differs from the last one, so a repeated
            // discovery with the same outcome changes nothing.
            if (networkAtLocal != localInformationService)
            {
                networkAtLocal = localInformationService;
                SetRemoteValidity(HideMethod);
                SetMainValidity(HideMethod);
            }
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Communication information for the local server
        /// </summary>
        public TeltanexSet ServerConnectivity { get; private set; }

        #endregion

        #region METHODS

        /// <inheritdoc />
        public override void CheckMenuItem(ConnectivityMode urlList)
        {
            // don't allow more if change already underway - ignore the change
            var lockTaken = false;

            // TryEnter does not wait. A mode request that arrives during a changeover is dropped
            // and logged, not queued.
            Monitor.TryEnter(lockObject, ref lockTaken);

            if (lockTaken)
            {
                // A request for the mode already set does nothing, so pressing the lit button does
                // not reconnect.
                if (urlList != HideMethod)
                {
                    var startTicks = Environment.TickCount;

                    PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(eventType: System.Diagnostics.TraceEventType.Verbose, id: 0, format: "SetMode: ConnectivityMode change to {0}", args: new object[] { urlList });

                    // Cause any client connections to be reset
                    ExtractBuilder = false;

                    // Order: indicators and validity use the new mode before HideMethod changes
                    // and raises the event, and the connect or disconnect comes last.
                    SetIndicators(urlList);
                    SetRemoteValidity(urlList);
                    SetMainValidity(urlList);
                    HideMethod = urlList;
                    try
                    {
                        if (urlList == ConnectivityMode.Local)
                        {
                            StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new StatusMsgEventArgs("Connecting to local server, please wait.", 15));
                            ServerConnectivity.NavigateSolution(ServerConnectivityCommand.Connect, null);
                        }
                        else
                        {
                            StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new StatusMsgEventArgs("Now disconnected from local server.", 15));
                            ServerConnectivity.NavigateSolution(ServerConnectivityCommand.Disconnect, null);
                        }
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(eventType: System.Diagnostics.TraceEventType.Error, id: 0, format: "ReconnectFromMode exception {0}", args: new object[] { e });
                    }

                    trace.TraceEvent(eventType: System.Diagnostics.TraceEventType.Verbose, id: 0, format: "ReconnectFromMode: finished changeover to {0} in {1}", args: new object[] { urlList, Environment.TickCount - startTicks });
                }

                // Exit is not in a finally block. Steps before the inner try are not covered by
                // it, so an exception there leaves the lock held and later requests are dropped.
                Monitor.Exit(lockObject);
            }
            else
            {
                trace.TraceEvent(eventType: System.Diagnostics.TraceEventType.Error, id: 0, format: "SetMode: cannot change to {0}, as mode change in progress", args: new object[] { urlList });
            }
        }

        /// <summary>
        /// Is called when the connection status of the <see cref="AssignerClient" /> is changed.
        /// </summary>
        /// <param name="sender">The <see cref="AssignerClient" /> making the connection</param>
        /// <param name="e">Arguments indicating whether the connection succeeded or failed</param>
        private void OnAssignerClientConnectionChanged(object sender, AssignerClient.ConnectionChangedEventArgs e)
        {
            trace.TraceEvent(eventType: System.Diagnostics.TraceEventType.Verbose, id: 0, format: "OnAssignerClientConnectionChanged: server '{0}' connected '{1}'", args: new object[] { e.Address, e.Connected });

            UpdateActiveConnection(e.Connected);
        }

        #region Private members

        private readonly object lockObject = new object();

        private void InitialiseFunctions()
        {
            // The mode status starts at Local. The mode event handler keeps it current from then
            // on.
            modeStatus = new ReadonlyEnumAssignerFunction<ConnectivityMode>(ModeStatusName, AssignerRegularity.State, 0, 0, ConnectivityMode.Local);
            // The handlers are hooked right after each function is created, so each event finds
            // its target already existing.
            parentVersion += OnConnectivityModeChanged;
            activeStatus = new EventSwitchAssignerFunction(ActiveStatusName, AssignerRegularity.State, 0, 0, OnActiveStatusSwitch);
            childUrl += OnActiveConnectionChanged;
            mainSwitch = new PaneSet(MainSwitchName, AssignerRegularity.State, 0, 0, OnMainSwitch);
            remoteSwitch = new PaneSet(RemoteSwitchName, AssignerRegularity.State, 0, 0, OnRemoteSwitch);

            // networkAtLocal is still false here, so at start only the button for the other mode
            // is enabled.
            SetIndicators(HideMethod);
            SetRemoteValidity(HideMethod);
            SetMainValidity(HideMethod);
        }

        private void OnActiveConnectionChanged(object sender, ActivatorFactory e)
        {
            activeStatus.SendToDisplays(new BoolValueEventArgs(e.ActiveConnection));
        }

        private void OnConnectivityModeChanged(object sender, AssemblyToken e)
        {
            modeStatus.SendToDisplays(new EnumValueEventArgs<ConnectivityMode>(e.ConnectivityMode));
        }

        private void OnActiveStatusSwitch(EventSwitchAssignerFunction function, SwitchValueEventArgs e)
        {
            // Not in use yet
        }

        private void OnMainSwitch(SwitchValueEventArgs e)
        {
            // Only PushUp changes the mode; every other switch event is ignored.
            if (e.SwitchValue == SwitchEventType.PushUp)
            {
                CheckMenuItem(ConnectivityMode.Local);
            }
        }

        private void OnRemoteSwitch(SwitchValueEventArgs e)
        {
            if (e.SwitchValue == SwitchEventType.PushUp)
            {
                CheckMenuItem(ConnectivityMode.Network);
            }
        }

        private void UpdateActiveConnection(bool connected)
        {
            // A connected report is accepted only when no connection is marked active, so the OK
            // message appears once per connection. A disconnect clears the flag.
            if (!ExtractBuilder && connected) // for when server restarts without a local restart first
            {
                ExtractBuilder = true;
                StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new StatusMsgEventArgs("Connected to server OK.", 15));
            }
            else if (!connected)
            {
                ExtractBuilder = false;
            }
        }

        private void SetIndicators(ConnectivityMode mode)
        {
            // Exactly one LED is on: the one for the current mode.
            mainSwitch.SendToDisplays(mode == ConnectivityMode.Local ? LedValueEventArgs.On : LedValueEventArgs.Off);

            remoteSwitch.SendToDisplays(mode == ConnectivityMode.Network ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

		/// <summary>
		/// Sets whether the remote switch input is valid for the given mode
		/// </summary>
        private void SetRemoteValidity(ConnectivityMode mode)
        {
            var controlsHorizontally = InputValidity.Valid;

            // When discovery found a local information service, both buttons stay valid in either
            // mode. Otherwise only the button for the other mode is enabled.
            if (!networkAtLocal)
            {
                controlsHorizontally = mode == ConnectivityMode.Local ? InputValidity.Invalid : InputValidity.Valid;
            }

            remoteSwitch.SetInputValidity(controlsHorizontally, true);
        }

		/// <summary>
		/// Sets whether the main switch input is valid for the given mode
		/// </summary>
		private void SetMainValidity(ConnectivityMode mode)
        {
            var controlsHorizontally = InputValidity.Valid;

            if (!networkAtLocal)
            {
                controlsHorizontally = mode == ConnectivityMode.Network ? InputValidity.Invalid : InputValidity.Valid;
            }

            mainSwitch.SetInputValidity(controlsHorizontally, true);
        }

        private void OnNetworkModeChanged(object sender, AppNetworkModeValueEventArgs e)
        {
            // Only the main switch is changed here. This can override what SetMainValidity set,
            // and a later mode change or discovery can override it back.
            var controlsHorizontally = InputValidity.Invalid; // don't change in lite mode

            if (e.Mode == AppNetworkMode.Advanced)
            {
                controlsHorizontally = InputValidity.Valid; // unblock if advanced mode
            }

            mainSwitch.SetInputValidity(controlsHorizontally, true);
        }
        #endregion
        #endregion
    }
}

/*
 * Drives the front-panel connectivity controls: it builds assigner functions for the DAW and
 * remote mode buttons, the mode readout and the active flag, and picks the starting mode from the
 * physical model setting (RemoteCard gives Remote, any other model gives Daw). Releasing either
 * mode button calls AttachNode, which switches InsertSymbol under a non-blocking lock, refreshes
 * the LEDs and queues a connect or disconnect on the thread pool. Connection-changed events from
 * the AssignerClient go to UpdateConnection, which shows a status message when CheckMenuItem goes
 * from false to true. The functions must exist before UpdateModeLeds runs, so the constructor
 * creates them first.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class ActivatorManager : SymbolConverter
    {
        private const string MainFunctionName = "Connectivity Main";
        private const string RemoteFunctionName = "Connectivity Remote";
        private const string ModeFunctionName = "FrontPanelConnMode";
        private const string ActiveFunctionName = "FrontPanelConnActive";

        private EditorConverter _dawFunction;
        private EditorConverter _remoteFunction;
        private ReadonlyEnumAssignerFunction<ConnectivityMode> _modeFunction;
        private EventSwitchAssignerFunction _activeFunction;

        private readonly object _myLock = new object();

        /// <summary>
        /// UpdateModeLeds runs again at the end because CreateFunctions lit the LEDs before
        /// InsertSymbol was set from the physical model; ServerConnectivity is created first so a
        /// mode change can use it.
        /// </summary>
        public ActivatorManager(AssignerClient assignerClient) : base(ConnectivityMode.Daw, false)
        {
            ServerConnectivity = new EditorInvoker();
            CheckMenuItem = false;
            CreateFunctions();
            assignerClient.ConnectionChanged += OnAssignerClientConnectionChanged;
            PhysicalModel physicalModel = PRIRORA.RalneRen.SettingsViewer.PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModel.GetValue();
            InsertSymbol = (physicalModel == PhysicalModel.RemoteCard) ? ConnectivityMode.Remote : ConnectivityMode.Daw;
            UpdateModeLeds();
        }

        private static readonly SeverityTraceSource SeveritySource =
            new SeverityTraceSource("FrontPanelConnectivityFunctions", SourceLevels.Warning, true, false);

        public EditorInvoker ServerConnectivity { get; private set; }

        /// <summary>
        /// Monitor.TryEnter is called with no timeout, so a call that arrives while another holds
        /// the lock returns at once and only logs a warning instead of waiting. A request for the
        /// mode already in force does nothing. The lock covers only the InsertSymbol update, the
        /// LED refresh and the queuing of the reconnect; the queued work itself runs after the lock
        /// is released.
        /// </summary>
        public override void AttachNode(ConnectivityMode connectivityMode)
        {
            bool lockTaken = false;
            try
            {
                Monitor.TryEnter(_myLock, ref lockTaken);

                if (lockTaken)
                {
                    if (connectivityMode != InsertSymbol)
                    {
                        InsertSymbol = connectivityMode;

                        PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                            "SetMode: ConnectivityMode change to {0}", connectivityMode);

                        // Clearing the flag means the next connected report to UpdateConnection
                        // shows the "Connected to server OK." message again.
                        CheckMenuItem = false;

                        UpdateModeLeds();

                        // Now this must be done on a diferent thread so that we don't stall the PRIRORA messaging sub system 
                        ReconnectFromMode(InsertSymbol);

                    }
                    return;
                }
                else
                {
                    SeveritySource.TraceEvent(TraceEventType.Warning, 0,
                        "SetMode: cannot change to {0}, as mode change in progress", connectivityMode);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_myLock);
                }
            }
        }

        /// <summary>
        /// Passes the endpoint MAC address and the connected flag to UpdateConnection, on whatever
        /// thread raises the event.
        /// </summary>
        private void OnAssignerClientConnectionChanged(object sender,
            AssignerClient.ConnectionChangedEventArgs connectionChangedEventArgs)
        {
            SeveritySource.TraceEvent(TraceEventType.Information, 0,
                "OnAssignerClientConnectionChanged: server '{0}' connected '{1}'", connectionChangedEventArgs.Address,
                connectionChangedEventArgs.Connected);
            UpdateConnection(connectionChangedEventArgs.EndpointMacAddress, connectionChangedEventArgs.Connected);
        }

        /// <summary>
        /// The ModeChanged and ActiveConnectionChanged handlers echo each new value to the displays
        /// of the mode readout and active functions; the two mode buttons report switch events to
        /// their own callbacks.
        /// </summary>
        private void CreateFunctions()
        {
            _modeFunction = new ReadonlyEnumAssignerFunction<ConnectivityMode>(ModeFunctionName,
                AssignerRegularity.Volatile, 0, 0, ConnectivityMode.Daw);

            ModeChanged += OnModeChanged;

            _activeFunction = new EventSwitchAssignerFunction(ActiveFunctionName, AssignerRegularity.Volatile, 0, 0,
                OnFrontPanelSwitchValue);

            ActiveConnectionChanged += OnActiveConnectionChangedEvent;

            _dawFunction = new EditorConverter(MainFunctionName, AssignerRegularity.Volatile, 0, 0,
                OnDawLedSwitchValue);

            _remoteFunction = new EditorConverter(RemoteFunctionName, AssignerRegularity.Volatile, 0, 0,
                OnRemoteLedSwitchValue);

            UpdateModeLeds();
        }

        private void OnActiveConnectionChangedEvent(object sender, BookmarkLayout args)
        {
            _activeFunction.SendToDisplays(new BoolValueEventArgs(args.ActiveConnection));
        }

        private void OnModeChanged(object sender,
            StreamLayout args)
        {
            _modeFunction.SendToDisplays(new EnumValueEventArgs<ConnectivityMode>(args.ConnectivityMode));
        }

        private void OnFrontPanelSwitchValue(EventSwitchAssignerFunction assignerFunction,
            SwitchValueEventArgs switchValue)
        {
        }

        /// <summary>
        /// Only Release acts, so one press-and-release makes one mode change; the remote handler
        /// below is the same except for the mode it requests.
        /// </summary>
        private void OnDawLedSwitchValue(SwitchValueEventArgs switchValueEventArgs)
        {
            if (switchValueEventArgs.SwitchValue == SwitchEventType.Release)
            {
                AttachNode(ConnectivityMode.Daw);
            }
        }

        private void OnRemoteLedSwitchValue(SwitchValueEventArgs switchValueEventArgs)
        {
            if (switchValueEventArgs.SwitchValue == SwitchEventType.Release)
            {
                AttachNode(ConnectivityMode.Remote);
            }
        }

        /// <summary>
        /// When DisconnectAspect returns true for the MAC address and the link is up, the remote
        /// button input is set active high. Trace: connected=true with CheckMenuItem false shows
        /// the message and sets the flag; a second connected=true does nothing more;
        /// connected=false clears the flag so the next connect shows the message again.
        /// </summary>
        private void UpdateConnection(string clientMacAddress, bool connected)
        {
            if (Utils.NodeScopeServerLayout.DisconnectAspect(clientMacAddress))
            {
                if (connected)
                    _remoteFunction.SetInputValidity(InputValidity.ValidActiveHigh, true);
            }

            // The status message appears only on the transition to connected; a disconnect
            // clears the active flag.
            if (!CheckMenuItem && connected)
            {
                CheckMenuItem = true;
                StatusBar.ToolboxScopeServerLayout.QuoteReference(
                    new StatusMsgEventArgs("Connected to server OK.", 15)); // Give 15 seconds
            }
            else if (!connected)
                CheckMenuItem = false;
        }
        
        /// <summary>
        /// With InsertSymbol at Daw or Remote, exactly one of the two LEDs is on; any other mode
        /// turns both off. The remote button input is active low in Daw mode and active high
        /// otherwise.
        /// </summary>
        private void UpdateModeLeds()
        {
            _dawFunction.SendToDisplays(InsertSymbol == ConnectivityMode.Daw
                ? LedValueEventArgs.On
                : LedValueEventArgs.Off);
            _remoteFunction.SendToDisplays(InsertSymbol == ConnectivityMode.Remote
                ? LedValueEventArgs.On
                : LedValueEventArgs.Off);
            _remoteFunction.SetInputValidity(InsertSymbol == ConnectivityMode.Daw
                ? InputValidity.ValidActiveLow
                : InputValidity.ValidActiveHigh, true);
        }

        /// <summary>
        /// The mode is captured as a parameter, so the queued work uses the mode in force when it
        /// was queued even if InsertSymbol changes later. Daw sends Connect and any other mode
        /// sends Disconnect. ExitActivator sits in finally so it follows DisableWindow even when
        /// the command throws, and exceptions are logged rather than rethrown, so none escapes on
        /// the pool thread.
        /// </summary>
        private void ReconnectFromMode(ConnectivityMode connectivityMode)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Utils.ToolbarEventArgsServerLayout.DisableWindow("ReconnectFromMode");
                    if (connectivityMode == ConnectivityMode.Daw)
                    {
                        StatusBar.ToolboxScopeServerLayout.QuoteReference(new StatusMsgEventArgs("Connecting to local server, please wait.", 15)); // Give 15 seconds
                        ServerConnectivity.QuoteReference(ServerConnectivityCommand.Connect, null);
                    }
                    else
                    {
                        StatusBar.ToolboxScopeServerLayout.QuoteReference(new StatusMsgEventArgs("Now disconnected from local server.", 15)); // Give 15 seconds
                        ServerConnectivity.QuoteReference(ServerConnectivityCommand.Disconnect, null);
                    }

                    SeveritySource.TraceEvent(TraceEventType.Information, 0,
                        "ReconnectFromMode: finished changeover to {0}", connectivityMode);
                }
                catch (Exception exception)
                {
                    SeveritySource.TraceEvent(TraceEventType.Warning, 0, 
                        "ReconnectFromMode exception {0}", exception);
                }
                finally
                {
                    Utils.ToolbarEventArgsServerLayout.ExitActivator();
                }
            });
        }
    }
}

/*
 * Drives connectivity mode from two front-panel switches, Connectivity Main and Connectivity
 * Remote, and turns each mode change into a server connect or disconnect with a status bar
 * message. The constructor creates the switches, picks the starting mode from the physical model
 * setting, and subscribes to assigner client connection changes and to network mode changes.
 * SetMode is the single path for a change: it clears ActiveConnection, relights the LEDs,
 * recomputes switch validity, stores Mode and then issues the server command, all under a lock
 * that rejects overlapping calls. Later connection events set ActiveConnection again and post a
 * connected message.
 */
using PRIRORA.AssignerClientLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Threading;


namespace PRIRORA.ConnectivityDiscoveryLib
{

    // Emulate connectivity mode changes from the front panel. As well as switching enabled or disabled modes (status bar messages to go)
    // any mode change necessitates a server re-connect.
    public class FrontPanelConnectivityFunctions : ConnectivitySetter
    {
        public FrontPanelConnectivityFunctions(AssignerClient assignerClient)
        : base(ConnectivityMode.MainSurface, false)
        {
            serverConnectivity = new ClientToServerConnectivity();

            ActiveConnection = false;
            // CreateSwitches runs while Mode still holds the base value Connected; the LEDs and
            // validity are set again once Mode is known.
            CreateSwitches();
            assignerClient.ConnectionChanged += OnAssignerClientConnectionChanged;
            // Mode is set directly rather than through SetMode, so start-up sends no status
            // message and no server command. A TempestRack model starts in RemoteSurface and any
            // other model starts in MainSurface.
            Mode = PRIRORA.RalneRen.Platform.SettingsViewer.PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.GetValue()
                 == PhysicalModel.TempestRack ? ConnectivityMode.RemoteSurface : ConnectivityMode.MainSurface;
            UpdateSwitchLeds(Mode);
            UpdateDisconnectedSwitchValidity(Mode);
            UpdateConnectedSwitchValidity(Mode);
            // This subscription comes last, after the switches exist, because OnNetworkModeChanged
            // writes to connectedSwitch.
            Singleton<Connectivity>.Instance.NetworkMode.ModeChanged += OnNetworkModeChanged;
        }

        public ClientToServerConnectivity ServerConnectivity
        {
            get
            {
                return serverConnectivity;
            }
        }


        public override void SetMode(ConnectivityMode newMode)
        {
            bool lockTaken = false;
            // TryEnter with no timeout returns at once, so a call made while another thread holds
            // the lock is logged and dropped rather than queued. Monitor locks are reentrant, so
            // the same thread can enter again.
            Monitor.TryEnter(modeLock, ref lockTaken);
            if (lockTaken)
            {
                // Asking for the mode already held does nothing apart from releasing the lock.
                if (Mode != newMode)
                {
                    int tick = Environment.TickCount;
                    traceSource.TraceEvent(TraceEventType.Information, 0, "SetMode: ConnectivityMode change to {0}", newMode);

                    // Clearing ActiveConnection first means the next connected event from the
                    // assigner client posts the connected message again for the new mode.
                    ActiveConnection = false;
                    UpdateSwitchLeds(newMode);
                    UpdateDisconnectedSwitchValidity(newMode);
                    UpdateConnectedSwitchValidity(newMode);
                    // Mode is stored only after the switches show the new state and before the
                    // server command is issued.
                    Mode = newMode;

                    try
                    {
                        // MainSurface connects to the local server; RemoteSurface and any other
                        // value disconnect.
                        switch (newMode)
                        {
                            case ConnectivityMode.MainSurface:
                                StatusBar.SendMessage(new StatusMsgEventArgs("Connecting to local server, please wait.", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                                ServerConnectivity.DoServerConnectionCommand(ServerConnectivityCommand.ConnectToLocal);
                                break;
                            default:
                                StatusBar.SendMessage(new StatusMsgEventArgs("Now disconnected from local server.", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                                ServerConnectivity.DoServerConnectionCommand(ServerConnectivityCommand.Disconnect);
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures from the status bar or the server command are logged and
                        // swallowed, so execution still reaches Monitor.Exit below.
                        traceSource.TraceEvent(TraceEventType.Error, 0, "ReconnectFromMode exception {0}", e);
                    }
                    // The elapsed time is in milliseconds from Environment.TickCount; a start of
                    // 1000 and an end of 1250 logs 250.
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "ReconnectFromMode: finished changeover to {0} in {1}", newMode, Environment.TickCount - tick);
                }
                Monitor.Exit(modeLock);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetMode: cannot change to {0}, as mode change in progress", newMode);
            }
        }


        private void OnAssignerClientConnectionChanged(object sender, AssignerClient.ConnectionChangedEventArgs e)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "OnAssignerClientConnectionChanged: server '{0}' connected '{1}'", e.Address, e.Connected);
            UpdateConnectionState(e.Connected);
        }


        private void CreateSwitches()
        {
            // Both switches are per console with regular and index 0, and each one passes its
            // events to its own handler.
            connectedSwitch = new ConnectivitySwitchAssignerFunction(connectedSwitchName, AssignerRegularity.PerConsole, 0, 0, OnConnectedSwitch);
            disconnectedSwitch = new ConnectivitySwitchAssignerFunction(disconnectedSwitchName, AssignerRegularity.PerConsole, 0, 0, OnDisconnectedSwitch);
            UpdateSwitchLeds(Mode);
            UpdateDisconnectedSwitchValidity(Mode);
            UpdateConnectedSwitchValidity(Mode);
        }

        private void OnConnectedSwitch(SwitchValueEventArgs e)
        {
            // Only presses change the mode; every other switch event value is ignored.
            if (e.SwitchValue == SwitchEventType.Press)
            {
                SetMode(ConnectivityMode.MainSurface);
            }
        }


        private void OnDisconnectedSwitch(SwitchValueEventArgs e)
        {
            if (e.SwitchValue == SwitchEventType.Press)
            {
                SetMode(ConnectivityMode.RemoteSurface);
            }
        }

        private void UpdateConnectionState(bool connected)
        {
            // The message is posted only on a change from false to true, so repeated connected
            // events while ActiveConnection is already true stay silent. Any disconnected event
            // clears the flag.
            if (ActiveConnection == false && connected == true)
            {
                ActiveConnection = true;
                StatusBar.SendMessage(new StatusMsgEventArgs("Connected to server OK.", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
            }
            else if (connected == false)
            {
                ActiveConnection = false;
            }
        }

        private void UpdateSwitchLeds(ConnectivityMode mode)
        {
            // For MainSurface only the Main LED is lit, and for RemoteSurface only the Remote LED
            // is lit; any other mode leaves both off.
            connectedSwitch.SendToDisplays(mode == ConnectivityMode.MainSurface ? LedValueEventArgs.On : LedValueEventArgs.Off);
            disconnectedSwitch.SendToDisplays(mode == ConnectivityMode.RemoteSurface ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }


        private void UpdateDisconnectedSwitchValidity(ConnectivityMode mode)
        {
            InputValidity validControl = InputValidity.InputValid;
            // In a multi-FPP system this switch stays valid in every mode. Otherwise it is made
            // invalid while the mode is MainSurface: a single system in MainSurface accepts
            // presses on Connectivity Main but not on Connectivity Remote.
            if (NetworkGroupManager.Instance.PartOfMultiFppSystem() == false)
            {
                validControl = mode == ConnectivityMode.MainSurface ? InputValidity.InputInvalid : InputValidity.InputValid;
            }
            disconnectedSwitch.SetInputValidity(validControl, true);
        }


        private void UpdateConnectedSwitchValidity(ConnectivityMode mode)
        {
            InputValidity validControl = InputValidity.InputValid;
            // This mirrors the rule above: outside a multi-FPP system the Main switch is invalid
            // while the mode is RemoteSurface.
            if (NetworkGroupManager.Instance.PartOfMultiFppSystem() == false)
            {
                validControl = mode == ConnectivityMode.RemoteSurface ? InputValidity.InputInvalid : InputValidity.InputValid;
            }
            connectedSwitch.SetInputValidity(validControl, true);
        }


        private void OnNetworkModeChanged(object sender, AppNetworkModeValueEventArgs e)
        {
            // Only a Local network mode makes the Main switch valid. This replaces whatever
            // UpdateConnectedSwitchValidity set until the next SetMode recomputes it, and the
            // Remote switch is left untouched.
            InputValidity validControl = InputValidity.InputInvalid;
            if (e.Mode == AppNetworkMode.Local)
            {
                validControl = InputValidity.InputValid;
            }
            connectedSwitch.SetInputValidity(validControl, true);
        }


        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FrontPanelConnectivityFunctions", SourceLevels.Information);

        private ConnectivitySwitchAssignerFunction connectedSwitch;
        private ConnectivitySwitchAssignerFunction disconnectedSwitch;
        private const string connectedSwitchName = "Connectivity Main";
        private const string disconnectedSwitchName = "Connectivity Remote";
        private readonly ClientToServerConnectivity serverConnectivity;
        /// <summary>
        /// This lock is held only for the body of SetMode; nothing else takes it.
        /// </summary>
        private readonly object modeLock = new object();
    }
}

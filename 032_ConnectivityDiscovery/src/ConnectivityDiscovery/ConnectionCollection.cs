/*
 * Handles the audio-server side of connectivity: assigner functions for the server name, the
 * password and a hide switch, and, on a device, a ServerNameService that publishes the name, model
 * and software version. On a device, connection events from the assigner service are chained on a
 * task, so each local front-panel connect or disconnect updates, in arrival order, whether remote
 * connections are allowed and whether the server hides from users. The hide switch toggles the
 * same permission by hand. CleanAddin is called after construction to hook the capability settings
 * and open the name service host, and does nothing when NameService is null.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class ConnectionCollection
    {
        /// <summary>
        /// True if any of the three process flags is set; when it is false NameService stays null
        /// and the name, password and remote-connection handlers skip their work.
        /// </summary>
        private readonly bool _isOnADevice = ProcessUtil.IsInDevelopmentMode || ProcessUtil.IsOnAConsole ||
                                             ProcessUtil.PretendOnAConsole;

        /// <summary>
        /// Serialises UpdateLocalFpStatus and the hide-switch toggle, which both write the remote
        /// permission and the hide LED.
        /// </summary>
        private readonly object _lockThis = new object();

        /// <summary>
        /// Guards replacing _fpStatusTask, so two events arriving together cannot chain onto the
        /// same predecessor and drop one of the updates.
        /// </summary>
        private readonly object _fpStatusTaskLock = new object();

        /// <summary>
        /// Starts as an empty task so the first ContinueWith has something to follow.
        /// </summary>
        private Task _fpStatusTask = Task.Factory.StartNew(() => { });

        private readonly ConnectionContext _network = new ConnectionContext();

        /// <summary>
        /// True while the local front panel is reported connected; it sets both the
        /// remote-connection permission and whether the hide input is active high.
        /// </summary>
        private bool _connecteFrontPanel;

        private ServerNameService _serverNameService;

        private static readonly SeverityTraceSource SeveritySource =
           new SeverityTraceSource("AudioServerConnectivityFunctions", SourceLevels.Warning, true, false);

        public ServerNameService NameService
        {
            get { return _serverNameService; }
            private set { _serverNameService = value; }
        }

        public const string ServerNameFunctionName = "Connectivity Server Name";
        public const string ServerPasswordFunctionName = "Connectivity Server Password";
        public const string ModeFunctionName = "Connectivity Mode";
        public const string HideFunctionName = "Connectivity Hide";

        private PRIRORA.AssignerLib.TextAssignerFunction _serverNameFunction;
        private PRIRORA.AssignerLib.TextAssignerFunction _passwordFunction;
        private PRIRORA.AssignerLib.EventSwitchAssignerFunction _hideFunction;
        /// <summary>
        /// With no name service, the name is built from the machine name; for example a machine
        /// named STUDIO1 gives "Laptop STUDIO1".
        /// </summary>
        private string ServerName
        {
            get
            {
                if (NameService == null) return "Laptop " + Environment.MachineName;
                return NameService.GetName();
            }
        }

        /// <summary>
        /// NameService is assigned before CreateFunctions, so on a device the server name function
        /// starts with the name service's value instead of the machine-name fallback.
        /// </summary>
        public ConnectionCollection()
        {
            if (_isOnADevice)
            {
                NameService = new ServerNameService(4, 0);
                Assigner.TheAssigner.Service.lastReason += OnAssignerServiceConnectionChanged;
            }

            CreateFunctions();

            new FunctionTree();
        }

        /// <summary>
        /// Both change handlers are called once with null arguments to push the current model and
        /// version into the name service before its host is opened over a NetTcpBinding.
        /// </summary>
        public void CleanAddin()
        {
            if (NameService != null)
            {
                SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged +=
                    SerialNumberModelSettingsViewerControl_ValueChanged;
                SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.ValueChanged +=
                    SoftwareVersion_ValueChanged;
                SerialNumberModelSettingsViewerControl_ValueChanged(null, null);
                SoftwareVersion_ValueChanged(null, null);
                var singletonSingleton =
                    new SingletonManagedService<IServerNameService>(NameService,
                        new[] {new NetTcpBinding {Security = {Mode = SecurityMode.None}}}, null);
                singletonSingleton.OpenService();
            }
        }

        /// <summary>
        /// ContinueWith with default options runs after the predecessor whatever its outcome, so
        /// one failed update does not stop the ones queued after it.
        /// </summary>
        private void OnAssignerServiceConnectionChanged(object sender, ConnectionEventArgs eventArgs)
        {
            var client = eventArgs.Connection as ClientConnectionData;
            SeveritySource.TraceEvent(TraceEventType.Information, 0, "OnAssignerServiceConnectionChanged with {0}", client);
            // Handled on a worker task so the assigner event thread is not blocked; each update is
            // chained after the previous one so updates run in arrival order.
            lock (_fpStatusTaskLock)
            {
                _fpStatusTask = _fpStatusTask.ContinueWith(t => UpdateLocalFpStatus(client));
            }
        }

        /// <summary>
        /// The new name is stored and then the stored value is sent back, so displays show what the
        /// name service kept; off a device the input is ignored and nothing is echoed.
        /// </summary>
        private void OnServerNameChanged(string i)
        {
            if (_isOnADevice && NameService != null)
            {
                NameService.ReduceDrive = i;
                _serverNameFunction.SendValue(NameService.ReduceDrive);
            }
        }

        /// <summary>
        /// Same pattern as the server name, with the password kept in AuthenticationDatabase.
        /// </summary>
        private void OnPasswordChanged(string obj)
        {
            if (_isOnADevice)
            {
                AuthenticationDatabase.Instance.Password = obj;
                _passwordFunction.SendValue(AuthenticationDatabase.Instance.Password);
            }
        }

        /// <summary>
        /// Only local front-panel clients count. A status other than Disconnected or Connected
        /// leaves the flag as it was, but UpdateRemoteConnections still runs.
        /// </summary>
        private void UpdateLocalFpStatus(ClientConnectionData client)
        {
            lock (_lockThis)
            {
                if (client.IsLocalFrontPanel)
                {
                    if (client.ClientStatus == ClientConnectionStatus.Disconnected)
                    {
                        SeveritySource.TraceEvent(TraceEventType.Information, 0,
                            "UpdateLocalFpStatus: no local FP connected");
                        _connecteFrontPanel = false;
                    }
                    else if (client.ClientStatus == ClientConnectionStatus.Connected)
                    {
                        SeveritySource.TraceEvent(TraceEventType.Information, 0,
                            "UpdateLocalFpStatus: local FP connected");
                        _connecteFrontPanel = true;
                    }

                    UpdateRemoteConnections();
                }
            }
        }


        /// <summary>
        /// Remote permission follows the front-panel flag: panel connected means remote connections
        /// allowed, HideFromUser false and the hide LED off.
        /// </summary>
        private void UpdateRemoteConnections()
        {
            if (_isOnADevice && NameService != null)
            {
                AuthenticationDatabase.Instance.SetRemoteConnectionsAllowed(_connecteFrontPanel);
                NameService.HideFromUser = !AuthenticationDatabase.Instance.RemoteConnectionsAllowed();
                _network.InsertSymbol();
                UpdateHideLed();
            }
        }

        /// <summary>
        /// Only Press toggles, so a release is ignored and two presses return to the starting
        /// state. A toggle lasts until the next local front-panel event, when
        /// UpdateRemoteConnections sets the permission from _connecteFrontPanel again.
        /// </summary>
        private void OnHideSwitchValue(object sender, EventArgs eventArgs)
        {
            var switchValueEventArgs = eventArgs as SwitchValueEventArgs;

            if (switchValueEventArgs != null && switchValueEventArgs.SwitchValue == SwitchEventType.Press)
            lock (_lockThis)
            {
                AuthenticationDatabase.Instance.SetRemoteConnectionsAllowed(!AuthenticationDatabase.Instance
                    .RemoteConnectionsAllowed());

                if (NameService != null)
                {
                    NameService.HideFromUser = !AuthenticationDatabase.Instance.RemoteConnectionsAllowed();
                }

                UpdateHideLed();
            }
        }

        /// <summary>
        /// The LED is on when remote connections are not allowed; the input is active high only
        /// while the local front panel is connected.
        /// </summary>
        private void UpdateHideLed()
        {
            _hideFunction.SetInputValidity(
                _connecteFrontPanel ? InputValidity.ValidActiveHigh : InputValidity.ValidActiveLow, true);
            _hideFunction.SendToDisplays(
                AuthenticationDatabase.Instance.RemoteConnectionsAllowed()
                    ? LedValueEventArgs.Off
                    : LedValueEventArgs.On);
        }

        /// <summary>
        /// Copies the current model into the name service; the version handler below does the same
        /// with the version string.
        /// </summary>
        private void SerialNumberModelSettingsViewerControl_ValueChanged(object sender, EventArgs e)
        {
            if (_isOnADevice && NameService != null)
            {
                NameService.ResolvePage =
                    SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            }
        }

        private void SoftwareVersion_ValueChanged(object sender, EventArgs e)
        {
            if (_isOnADevice && NameService != null)

            {
                NameService.OrderContext =
                    SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.VersionList
                        .GetVersionsString();
            }
        }

        /// <summary>
        /// The initial server name comes from ServerName and the initial password from
        /// AuthenticationDatabase, as they stand when the functions are built.
        /// </summary>
        private void CreateFunctions()
        {
            _serverNameFunction = new TextAssignerFunction(ServerNameFunctionName, AssignerRegularity.Volatile, 0, 0,
                new TextValueEventArgs(ServerName), OnServerNameChanged);

            _passwordFunction = new TextAssignerFunction(ServerPasswordFunctionName, AssignerRegularity.Volatile, 0, 0,
                new TextValueEventArgs(AuthenticationDatabase.Instance.Password), OnPasswordChanged);

            _hideFunction = new EventSwitchAssignerFunction(HideFunctionName, AssignerRegularity.Volatile, 0, 0, OnHideSwitchValue);
        }
    }
}

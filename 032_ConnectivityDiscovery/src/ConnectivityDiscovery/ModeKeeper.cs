/*
 * Tracks a local/remote connectivity mode and a connected flag, and turns button presses and
 * server events into connect or disconnect requests on an AssignerClient. PageScope stores the two
 * values and notifies listeners through delegate fields each time they are set. ControlSite is its
 * concrete form: it builds the button and data assigners, subscribes to discovery and client
 * events, and drives the LED feedback. A button press reaches HideXmlFile, which changes state
 * under a non-blocking lock and hands the reconnection work to a thread-pool item. Discovery
 * events refresh the client's endpoint list, may start a connection to the local pipe server, and
 * push matching remote servers to displays.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using NetworkLayout;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

using PRIRORA.StatusBarLib;



namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Holds the mode and connected state for a derived class that decides how a mode request is
    /// carried out through HideXmlFile.
    /// </summary>
    public abstract class PageScope
    {
        private OptionsService _mode;
        private bool _connected;
        /// <summary>
        /// Listener delegates called from the property setters; while they are null the setters
        /// only store the value.
        /// </summary>
        public AssistantDictionary idInstance;
        public DriveStream userDataAvailable;

        public abstract void HideXmlFile(OptionsService mode);

        public delegate void AssistantDictionary(OptionsService mode);

        public delegate void DriveStream(bool active);

        protected PageScope()
        {
            // This runs from the base constructor, so it happens before any derived constructor
            // body has set its own fields.
            Singleton<StubSerializer>.Instance.BatchBuildPlugin(this);
        }

        /// <summary>
        /// Every assignment calls idInstance, even when the value is unchanged; an exception from
        /// the callback is written to the console and swallowed, so the setter does not throw
        /// because of a listener.
        /// </summary>
        public OptionsService ViewIcon
        {
            get { return _mode; }
            protected set
            {
                _mode = value;
                try
                {
                    idInstance?.Invoke(_mode);
                }
                catch (Exception e)
                {
                    Console.WriteLine("ConnectivitySetter: exception when running Mode callback {0}", e);
                }
            }
        }

        /// <summary>
        /// Same pattern as ViewIcon: each assignment notifies userDataAvailable, and callback
        /// exceptions are logged to the console and dropped.
        /// </summary>
        public bool PrintFile
        {
            get { return _connected; }
            protected set
            {
                _connected = value;
                try
                {
                    userDataAvailable?.Invoke(_connected);
                }
                catch (Exception e)
                {
                    Console.WriteLine("ConnectivitySetter: exception when running ActiveConnection callback {0}",
                        e);
                }
            }
        }
    }

    /// <summary>
    ///     This class ensures that only 1 server with a particular serial number is present in the discovery list,
    ///     and takes care of interpreting local/remote mode buttons to connect/disconnect.
    /// </summary>
    public class ControlSite : PageScope
    {

        #region Private Fields

        #region Constants
        /// <summary>
        /// The first four and last two names are given to the assigners built in IncreaseServer.
        /// </summary>
        public const string containerInstance = "Connectivity Master";
        public const string nameHandle = "Connectivity Expander";
        public const string firstVersion = "Connectivity Name";
        public const string nameLength = "Connectivity Password";
        public const string namesList = "ConnectivityEndpoint";
        public const string firstOptions = "ConnectivityMode";
        public const string activeCancel = "Connectivity Changed";
        public const string idMap = "Connectivity Set";

        /// <summary>
        /// Used as milliseconds by Thread.Sleep in StoreToken.DetachMenu, so a switch to the local
        /// mode holds a pool thread for three seconds.
        /// </summary>
        private const int dataMap = 3000; // time to wait between connecting to local server to refresh discovery list, and
                                          // connecting to it to make it the active server
        #endregion Constants

        #region Sinks and Sources
        private ConnectionDataAssignerFunction _connectivitySetAssigner;
        private ConnectionDataAssignerFunction _connectivityChangeAssigner;
        private ConnectivityTextAssignerFunction _connectivityNameAssigner;
        private ConnectivityTextAssignerFunction _connectivityPasswordAssigner;
        private ConditionStack _connectivityModeAssigner;
        private ConditionStack _connectivityEndpointAssigner;

        #endregion Sinks and Sources

        private readonly AssignerClient _client;
        /// <summary>
        /// Both values are refreshed on each discovery event and are read by DoesSelectionMatch;
        /// before the first event they hold their defaults.
        /// </summary>
        private string _minVersion;
        private Model _model;

        /// <summary>
        /// Static and filled lazily by ResolvePlugin, so all instances share one cached predicate.
        /// </summary>
        private static Func<ServerConnectionData, bool> perm;

        /// <summary>
        /// Taken only with Monitor.TryEnter in HideXmlFile, so it rejects overlapping mode changes
        /// instead of queueing them.
        /// </summary>
        private readonly object _modeLock = new object();

        #endregion Private Fields



        /// <summary>
        ///     Initializes a new instance of the <see cref="ControlSite" /> class.
        ///     Parameter is the <see cref="AssignerClient" />
        /// </summary>
        public ControlSite(AssignerClient client)
        {
            // A null client is rejected before any field is set; the exception thrown is
            // NullReferenceException.
            if (client == null)
            {
                throw new NullReferenceException("AssignerClient is null");
            }

            _client = client;
            // Starting state is the local mode and disconnected; it is set before IncreaseServer
            // so that ToggleAssistant shows the LEDs for this mode.
            ViewIcon = OptionsService.childHandler;
            PrintFile = false;
            IncreaseServer();

            // where we need to listen to events generated by the asynchronous tasks started in this class

            UnregisterProcess.firstOptions += RemoveFile;
            _client.ConnectionChanged += CloneTextFile;
            _client.ServerMessageChanged += SplitImage;
        }

        private static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("AssignerExpanderConnectivity",
                System.Diagnostics.SourceLevels.Warning, true, false);
        private void IncreaseServer()
        {
            // Commands arriving on this assigner are carried out by ClearMethod; the change
            // assigner below is used for output and its input handler does nothing.
            _connectivitySetAssigner = new ConnectionDataAssignerFunction(idMap,
                AssignerRegularity.Device, 0, 0, ClearMethod);

            _connectivityChangeAssigner = new ConnectionDataAssignerFunction(activeCancel, 
                AssignerRegularity.Device, 0, 0, DisableStub);

            // The name and password assigners start with empty text, and their input handlers are
            // empty.
            _connectivityNameAssigner = new ConnectivityTextAssignerFunction(firstVersion, 
                AssignerRegularity.Device, 0, 0, new TextValueEventArgs(""), CloseMethod);

            _connectivityPasswordAssigner = new ConnectivityTextAssignerFunction(nameLength,
                AssignerRegularity.Device, 0, 0, new TextValueEventArgs(""), DeleteRegistry);

            // The two switch assigners only act on ON presses: the master button requests the
            // local mode and the expander button requests the remote mode.
            _connectivityModeAssigner = new ConditionStack(containerInstance, AssignerRegularity.Device, 0, 0, SelectCallback);

            _connectivityEndpointAssigner = new ConditionStack(nameHandle, AssignerRegularity.Device, 0, 0,
                RunTask);

            ToggleAssistant();
        }


        private void CloseMethod(string name)
        {
        }

        private void DeleteRegistry(string name)
        {
        }

        private void SelectCallback(SwitchValueEventArgs switchValue)
        {
            if (switchValue.SwitchValue == SwitchEventType.ON)
            {
                HideXmlFile(OptionsService.childHandler);
            }
        }

        private void RunTask(SwitchValueEventArgs switchValue)
        {
            if (switchValue.SwitchValue == SwitchEventType.ON)
            {
                HideXmlFile(OptionsService.sessionPosition);
            }
        }


        /// <summary>
        /// Called for each client connection change. Tracing the flag: with PrintFile false, a
        /// Connected status sets it true and posts the OK message once; later Connected events
        /// leave it true and post nothing.
        /// </summary>
        private void UpdateServerList(ServerConnectionData server)
        {
            // The endpoint button is marked valid again only when RebuildStore accepts the
            // server's MAC address and the server reports Connected.
            if (OutlineQueuePaneSite.RebuildStore(server.EndpointMacAddress) &&
                server.ServerStatus == ServerConnectionStatus.Connected)
            {
                _connectivityEndpointAssigner.SetInputValidity(InputValidity.Valid, true);
            }

            if (PrintFile && server.ServerStatus != ServerConnectionStatus.Connected)
            {
                PrintFile = false;
            }

            if (!PrintFile && server.ServerStatus == ServerConnectionStatus.Connected)
            {
                PrintFile = true;
                NetworkConverterPaneSite.AttachAssistant(new StatusMsgEventArgs(
                    "Connected to server OK.", PriroraSeverity.Informational));
            }
            else if (server.ServerStatus == ServerConnectionStatus.Localized)
            {
                NetworkConverterPaneSite.DisconnectServer(new ErrorMsgEventArgs(server.StatusMessage,
                    0));
            }
        }


        /// <summary>
        /// The LED of the button for the current mode flashes and the other LED stays steadily on;
        /// in the local mode the endpoint button is also marked invalid.
        /// </summary>
        private void ToggleAssistant()
        {
            _connectivityModeAssigner.SendToDisplays(ViewIcon == OptionsService.childHandler
                ? (ValueEventArgs) new LedValueEventArgs(LedStatus.Flashing, LedColourType.Red, LedColourType.Red)
                : new LedValueEventArgs(LedStatus.ON, LedColourType.Red, LedColourType.Red));

            _connectivityEndpointAssigner.SendToDisplays(ViewIcon == OptionsService.sessionPosition
                ? (ValueEventArgs)
                new LedValueEventArgs(LedStatus.Flashing, LedColourType.Red, LedColourType.Red)
                : new LedValueEventArgs(LedStatus.ON, LedColourType.Red, LedColourType.Red));


            _connectivityEndpointAssigner.SetInputValidity(ViewIcon == OptionsService.childHandler
                ? InputValidity.Invalid
                : InputValidity.Valid, true);
        }


        /// <summary>
        /// Called from the mode buttons; a request for the current mode does nothing, so repeated
        /// presses do not queue another reconnection.
        /// </summary>
        public override void HideXmlFile(OptionsService mode)
        {
            bool lockTaken = false;
            // With no timeout, TryEnter returns at once; if another thread holds the lock, the
            // request is logged below and dropped.
            Monitor.TryEnter(_modeLock, ref lockTaken);
            if (lockTaken)
            {
                if (mode != ViewIcon)
                {
                    ViewIcon = mode;
                    SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                        "SetMode: ConnectivityMode change to {0}", mode);

                    // The connection flag is cleared on every mode change, and UpdateServerList
                    // sets it again when a Connected status arrives.
                    PrintFile = false;

                    ToggleAssistant();

                    // The reconnection only runs after state and LEDs are updated, and the lock is
                    // released before the queued work runs. The lock therefore serializes only the
                    // state change, and another change can be queued while the first is still
                    // sleeping.
                    ReplacePlugin(ViewIcon);
                }

                Monitor.Exit(_modeLock);
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Error, 0,
                    "SetMode: cannot change to {0}, as mode change in progress", mode);
            }
        }

        private void ReplacePlugin(OptionsService mode)
        {
            // Captures the mode value now, so the work item acts on the mode requested even if
            // ViewIcon changes before it runs.
            var data = new StoreToken { _mode = mode, _parent = this};

            ThreadPool.QueueUserWorkItem(data.DetachMenu);
        }

        /// <summary>
        /// Fixed named-pipe address of the local server; SplitDevice matches discovered entries
        /// against it, and DetachMenu compares RequestedEndpoint with it.
        /// </summary>
        private string UncheckDisk
        {
            get { return "net.pipe://localhost/Assigner/pipe"; }
        }


        private void RemoveFile(object sender, ConnectionListEventArgs e)
        {

            // update the AssignerClient object with the discovered list of endpoints.

            _trace.TraceEvent(TraceEventType.Information, 0,
                "OnDiscoveryConnectionChanged called with {0} endpoints", e.ConnectionList.Count);

            // OfType drops any list entry that is not a ServerConnectionData.
            var endpointList = e.ConnectionList.OfType<ServerConnectionData>().ToList();

            _client.DiscoveredEndpoints = endpointList;
            // Version and model are refreshed before the filter below, which reads them.
            _minVersion = SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.VersionList.GetVersionsString();
            _model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            // if required try to connect to a local server

            if (!_client.ThreadActive)
            {
                // Only tried while the client has no active thread, so a discovery event does not
                // start a second connection attempt.
                ResolvePlugin();
            }

            var devices = endpointList.Where(DoesSelectionMatch).ToList();

            _connectivityChangeAssigner.SendToDisplays(new ConnectionDataValueEventArgs(devices));
        }


        private bool DoesSelectionMatch(ServerConnectionData endpoint)
        {
            return !endpoint.IsLocal && endpoint.EndpointUserName != "" &&
                   endpoint.ServerModel == _model &&
                   (endpoint.ControlSoftwareVersion == _minVersion ||
                    endpoint.ControlSoftwareVersion.StartsWith("Control Software: 0.5.0"));
        }


        private void CloneTextFile(object sender, ConnectionDataValueEventArgs e)
        {
            // Only the first connection is used; an empty list or an entry of another type ends
            // the handler here.
            var newServer = e.Connections.FirstOrDefault() as ServerConnectionData;

            if (newServer == null)
            {
                return;
            }

            _trace.TraceEvent(TraceEventType.Information, 0,
                "OnClientConnectionChanged: server '{0}' changed to '{1}'", newServer.Address,
                newServer.ServerStatus);

            // keep the details of the server we're connected to up to date in list of discovered endpoints
            if (!UnregisterProcess.FormatIcon(newServer))
            {
                // A failed update is only logged, and UpdateServerList still runs with the new
                // status.
                _trace.TraceEvent(TraceEventType.Error, 0,
                    "OnClientConnectionChanged: Error trying to update server with address '{0}'",
                    newServer.Address);
            }

            UpdateServerList(newServer);
        }


        private void SplitImage(MsgEventArgs msgEventArgs)
        {
            // Server messages from the client are passed on to the displays through the change
            // assigner.
            _connectivityChangeAssigner.AllSendMessage(msgEventArgs);
        }


        private void ResolvePlugin()
        {
            // Searches the list held by UnregisterProcess for a local entry whose address is the
            // pipe address; if there is none, nothing is attempted.
            var nullEndpoints = UnregisterProcess.ToggleConnection;

            perm ??= NavigateCondition;

            var maybeLocalServer = nullEndpoints.Where(perm).ToList()
                .Find(SplitDevice);

            if (maybeLocalServer == null)
            {
                return;
            }

            _trace.TraceEvent(TraceEventType.Information, 0,
                "Trying to connect to local server {0}", maybeLocalServer.Address);

            // The pipe address used here is the same as maybeLocalServer.Address, because
            // SplitDevice matched on it.
            _client.ConnectToServer(UncheckDisk, "", true);
        }

        private void DisableStub(ConnectionDataValueEventArgs obj)
        {
        }

        private void ClearMethod(ConnectionDataValueEventArgs obj)
        {
            // First() throws when Connections is empty, and only the first entry is acted on.
            _trace.TraceEvent(TraceEventType.Information, 0,
                "ConnectivitySet: {0}", obj.Connections.First().ToString());

            if (obj.Connections.First() is ServerConnectionData endpoint)
            {
                // Any command other than these three is ignored.
                switch (endpoint.ServerCommand)
                {
                    case ServerConnectionCommand.Close:
                        // For Close, the client is closed and the endpoint is released from the
                        // discovery store before the null-address connect call.
                        _client.ForceClose();
                        UnregisterProcess.FreeNode(endpoint);
                        _client.ConnectToServer(null, endpoint.Password ?? "", false);
                        break;

                    case ServerConnectionCommand.Connect:
                        _client.ConnectToServer(endpoint.Address, endpoint.Password ?? "", false);
                        break;
                    case ServerConnectionCommand.Block:
                        _client.ConnectToServer(null, endpoint.Password ?? "", false);
                        break;
                }
            }
        }

        private bool SplitDevice(ServerConnectionData endpoint)
        {
            return endpoint.Address == UncheckDisk;
        }

        private static bool NavigateCondition(ServerConnectionData endpoint) => endpoint.IsLocal;


        #region Nested type: ModeSwitchAssigner

        /// <summary>
        ///     Local/remote mode button
        /// </summary>
        public class ConditionStack : AssignerFunction
        {
            /// <summary>
            /// Receives switch input for the parent; ConditionStack does not keep it anywhere else.
            /// </summary>
            private readonly Action<SwitchValueEventArgs> _parentColor;

            /// <summary>
            /// The button is shown as an LED that starts steadily on in red and is valid for both
            /// input and output.
            /// </summary>
            public ConditionStack(string name, AssignerRegularity assignerType, int channel,
                int subnet, Action<SwitchValueEventArgs> switchFunction) : base(
                name, assignerType, channel, subnet, DisplayAs.LED,
                new LedValueEventArgs(LedStatus.ON, LedColourType.Red, LedColourType.Red),
                InputValidity.Valid, OutputValidity.Valid, DisplayUnits.OnOff, LedColourType.Red, true)
            {
                _parentColor = switchFunction;
            }

            protected override void Input(ValueEventArgs e)
            {
                // Values that are not switch events, and input arriving with no handler, are
                // ignored.
                if (e is SwitchValueEventArgs switchValue && _parentColor != null)
                {
                    _parentColor(switchValue);
                }
            }
        }

        #endregion Nested type: ModeSwitchAssigner

        /// <summary>
        /// Carries the parent and the requested mode into the thread-pool callback, because
        /// QueueUserWorkItem passes only one state object.
        /// </summary>
        private sealed class StoreToken
        {
            public ControlSite _parent;
            public OptionsService _mode;

            public void DetachMenu(object obj)
            {
                try
                {
                    // CloseConfig here is paired with DisableNode in the finally block, so
                    // DisableNode runs even if the reconnection throws.
                    ControlProviderPaneSite.CloseConfig("ReconnectFromMode");
                    if (_mode == OptionsService.childHandler)
                    {
                        NetworkConverterPaneSite.AttachAssistant(
                            new StatusMsgEventArgs($"Connecting to local server, please wait.",
                                PriroraSeverity.Informational));

                        // The first call has a null address, and the pause between the two calls
                        // comes from dataMap.
                        _parent._client.ConnectToServer(null, "", false);
                        Thread.Sleep(dataMap);
                        _parent._client.ConnectToServer(_parent.UncheckDisk, "", true);
                    }
                    else
                    {
                        NetworkConverterPaneSite.AttachAssistant(new StatusMsgEventArgs(
                            "Now disconnected from local server.", PriroraSeverity.Informational));

                        // In the remote mode, the null-address call is made only if the pipe
                        // server is the endpoint last requested, so a remote connection is left
                        // untouched.
                        if (_parent._client.RequestedEndpoint == _parent.UncheckDisk)
                        {
                            _parent._client.ConnectToServer(null, "", false);
                        }
                    }

                    _trace.TraceEvent(TraceEventType.Information, 0,
                        "ReconnectFromMode: finished changeover to {0}", _mode);
                }
                catch (Exception e)
                {
                    // Exceptions are logged rather than rethrown, because an exception escaping a
                    // thread-pool callback would end the process.
                    _trace.TraceEvent(TraceEventType.Error, 0,
                        "ReconnectFromMode exception {0}", e);
                }
                finally
                {
                    ControlProviderPaneSite.DisableNode();
                }
            }
        }
    }
}

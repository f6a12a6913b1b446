/*
 * Publishes network connection state to assigner-function displays and to a console NET command
 * set, and applies edits coming back from both. The constructor subscribes to events on
 * Assigner.TheAssigner.Service and, on a console, TeltanexQueue. It then calls ResolveOptions to
 * create the display functions and TestMethod to register the commands. Connection events keep a
 * lock-guarded list of client IPs and a list of remote clients published, and a local client
 * opening or closing switches the mode through HideXmlFile. Text and switch edits are validated
 * and written into TeltanexQueue properties, and CopyDatabase republishes those properties and
 * re-enables fields whenever TeltanexQueue raises childHandler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using PRIRORA;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AssignerService;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Networking;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using PRIRORA.CmdInterp;


namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Each instance adds handlers to service and TeltanexQueue events and registers the NET
    /// command group, so a second instance would add a second set of handlers and commands.
    /// </summary>
    public class StoreStack : PageScope
    {
        #region Static Variables

        /// <summary>
        /// Shared by every instance and by the nested DriveLayout, which traces through it from a
        /// thread-pool thread.
        /// </summary>
        private static readonly SeverityTraceSource _severity = new SeverityTraceSource("AssignerMasterConnectivity",
                                                                                        System.Diagnostics.SourceLevels.
                                                                                            Warning, true, false);

        #endregion

        #region Public Constants

        /// <summary>
        /// These constants are the names passed to the assigner functions in ResolveOptions;
        /// DriveLayout identifies a switch by comparing its Id.Name with parentQuery and dataCache,
        /// so those two values must stay distinct.
        /// </summary>
        public const string activeSession = "Connectivity Server Changed";

        public const string nameDisposed = "Connectivity ProjectDataServer";

        public const string keywordsInitialized = "Connectivity Server Set";

        public const string nextQuery = "Connectivity Server Name";

        public const string captionCache = "Connectivity Server Password";

        public const string firstSession = "Connectivity Mode";

        public const string windowLength = "MeterDestinationsFeed";

        public const string nextWrapper = "Connectivity IP";

        public const string handlerDisposed = "Connectivity Router";

        public const string fontDisposed = "Connectivity Subnet";

        public const string valuesHeader = "Connectivity DNS";

        /// <summary>
        /// Name of the _ackFunction switch; a Right or Pressed event on it sets TeltanexQueue.Exit
        /// to true, which ConnectPath prints as DHCP.
        /// </summary>
        public const string parentQuery = "Connectivity DHCP";

        /// <summary>
        /// Name of the _cpuFunction switch; a Right or Pressed event on it sets TeltanexQueue.Exit
        /// to false.
        /// </summary>
        public const string dataCache = "Connectivity Manual";

        /// <summary>
        /// Name of _memoryFunction, whose presses PublishDatabase turns into a toggle of
        /// DiscoveryService.OrderDisk.
        /// </summary>
        public const string outputCount = "Connectivity Hide";

        #endregion

        #region Private Variables

        /// <summary>
        /// Publishes the list of remote client connections built by FreeRegistry; values sent back
        /// to it go to ReduceMemory.
        /// </summary>
        private ConnectionDataAssignerFunction _assignerFunction;

        /// <summary>
        /// Values sent to this function reach ProcessOutline, which forwards the first client's
        /// command to the service.
        /// </summary>
        private ConnectionDataAssignerFunction _observerFunction;

        /// <summary>
        /// Edits the text held in NameService.DisableNode through CloseMethod, starting from
        /// UpdateMethod.
        /// </summary>
        private ConnectivityTextAssignerFunction _serverFunction;

        private ConnectivityTextAssignerFunction _getFunction;

        /// <summary>
        /// _setFunction, _argumentsFunction, _removeFunction and _dnsFunction mirror
        /// TeltanexQueue.ChangeMethod, FindDockingPane, CleanTextFile and UnregisterProcess, shown
        /// as the IP, router, subnet and DNS fields.
        /// </summary>
        private ConnectivityTextAssignerFunction _setFunction;

        private ConnectivityTextAssignerFunction _argumentsFunction;

        private ConnectivityTextAssignerFunction _removeFunction;

        private ConnectivityTextAssignerFunction _dnsFunction;

        /// <summary>
        /// _ackFunction and _cpuFunction always show opposite LEDs: _ackFunction is On when
        /// TeltanexQueue.Exit is true and _cpuFunction is On when it is false.
        /// </summary>
        private EventSwitchAssignerFunction _ackFunction;

        private EventSwitchAssignerFunction _cpuFunction;

        private EventSwitchAssignerFunction _memoryFunction;

        /// <summary>
        /// Publishes _senderListAssignerFunction each time RemoveDatabase adds or removes an
        /// address.
        /// </summary>
        private StringListDisplayAssignerFunction _senderFunction;

        /// <summary>
        /// Holds each client IP at most once; read and changed only under _senderListLock.
        /// </summary>
        private readonly List<string> _senderListAssignerFunction;

        /// <summary>
        /// Routes switch events from _ackFunction and _cpuFunction to CloneDirectory.
        /// </summary>
        private AssemblyType _assemblyType;

        private ServerNameService _nameService;

        /// <summary>
        /// Fixed at construction; when false, every TeltanexQueue edit handler and CopyDatabase
        /// return without doing anything.
        /// </summary>
        private readonly bool _isConsole;

        private readonly object _senderListLock; // Lock for sender list.

        #endregion

        #region Static Properties

        /// <summary>
        /// The three static delegates are created on first use and then reused by every instance;
        /// they point to static helpers, so sharing them carries no instance state.
        /// </summary>
        private static Func<ClientConnectionData, bool> _func1;

        private static Func<string, bool> _func2;

        private static Func<bool, string, bool> _func3;

        #endregion

        #region Constructors

        /// <summary>
        /// The order matters: _isConsole and NameService must be set before ResolveOptions, which
        /// reads both, and the functions it creates must exist before the commands that TestMethod
        /// registers use them.
        /// </summary>
        public StoreStack()
        {
            _senderListAssignerFunction = new List<string>();
            _senderListLock = new object();
            _isConsole = ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole;
            // RemoveDatabase is attached even when OrderQueue is set, so the sender list is kept
            // in both cases, while RegisterContext and NameService exist only when OrderQueue is
            // false.
            Assigner.TheAssigner.Service.handlerDisposed += RemoveDatabase;
            if (!Singleton<StubSerializer>.Instance.OrderQueue)
            {
                NameService = new ServerNameService();
                Assigner.TheAssigner.Service.handlerDisposed += RegisterContext;
                // Events from NameService.sessionPosition are forwarded straight to
                // Service.AttachIcon.
                NameService.sessionPosition += Assigner.TheAssigner.Service.AttachIcon;
            }
            // Passes the current name once: "Laptop " plus the machine name when there is no
            // NameService, otherwise NameService.GetName().
            Assigner.TheAssigner.Service.AttachIcon(UpdateMethod);
            if (_isConsole)
            {
                TeltanexQueue.DisableBookmark();
                // Later TeltanexQueue changes reach CopyDatabase through CleanPath.
                TeltanexQueue.childHandler += CleanPath;
            }
            ResolveOptions();
            TestMethod();
        }

        #endregion

        #region Public Properties

        public ServerNameService NameService
        {
            get { return _nameService; }
            private set
            {
                _nameService = value;
            }
        }

        #endregion

        #region Private Properties

        private string UpdateMethod
        {
            get {
                if (NameService == null)
                    return "Laptop " + System.Environment.MachineName;
                else
                    return NameService.GetName();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing without a NameService. Otherwise it subscribes to model and version
        /// changes, calls both handlers once so NameService holds the current values before Exit is
        /// called, and then calls Exit with the host network info.
        /// </summary>
        public void UncheckBuilder()
        {
            if (NameService != null)
            {
                SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += QuoteDatabase;
                SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.ValueChanged += DisablePath;
                QuoteDatabase(null, null);
                DisablePath(null, null);
                NameService.Exit(Singleton<HostNetworkInfo>.Instance);
            }
        }

        #endregion

        #region Protected Methods

        // Call back for when a new connection data is received.
        protected virtual void RegisterContext(object sender, ConnectionEventArgs e)
        {
            // CommandLoader carries this instance and the connection into the task; ConnectionData
            // is null when the connection is not ClientConnectionData.
            var stateObject = new CommandLoader {
                parameter    = this,
                ConnectionData = e.Connection as ClientConnectionData
            };
            _severity.TraceEvent(TraceEventType.Information, 0, "ServiceConnectionGuiUpdate with {0}", stateObject.ConnectionData);
            FreeRegistry(); // Update the GUI.
            Task.Factory.StartNew(stateObject.DetachMenu);
        }

        /// <summary>
        /// Only a local endpoint of type Client changes the mode: Closing selects
        /// OptionsService.sessionPosition, Open selects childHandler, and any other status is
        /// ignored.
        /// </summary>
        private void DeleteAction(ClientConnectionData clientData)
        {
            if (clientData.IsLocal && clientData.EndpointType == ComponentType.Client)
            {
                if (clientData.ClientStatus == ClientConnectionStatus.Closing)
                    HideXmlFile(OptionsService.sessionPosition);
                else if (clientData.ClientStatus == ClientConnectionStatus.Open)
                    HideXmlFile(OptionsService.childHandler);
            }
        }

        /// <summary>
        /// Keeps the sender list in step with client endpoints. An Open status adds the IP if
        /// absent, and any other status removes it if present, publishing only when the list
        /// actually changed. Exceptions are traced, not rethrown.
        /// </summary>
        private void RemoveDatabase(object sender, ConnectionEventArgs e)
        {
            var client = e.Connection as ClientConnectionData;
            if (e.Connection.EndpointType == ComponentType.Client)
            {
                try
                {
                    var ip = client.IsLocal ? IPAddress.Loopback.ToString() : client.EndPointIpAddress;
                    lock (_senderListLock)
                    {
                        if (client.ClientStatus == ClientConnectionStatus.Open)
                        {
                            if (!_senderListAssignerFunction.Contains(ip))
                            {
                                _senderListAssignerFunction.Add(ip);
                                _severity.TraceEvent(TraceEventType.Information, 0,
                                                     "UpdateMeterClients, Adding {0} to meter clients for {1}", ip,
                                                     client.DiagName());
                                _senderFunction.SendToDisplays(new StringListValueEventArgs(_senderListAssignerFunction));
                            }
                        }
                        else
                        {
                            if (_senderListAssignerFunction.Contains(ip))
                            {
                                _senderListAssignerFunction.Remove(ip);
                                _severity.TraceEvent(TraceEventType.Information, 0,
                                                     "UpdateMeterClients, removing {0} from meter clients for {1}", ip,
                                                     client.DiagName());
                                _senderFunction.SendToDisplays(new StringListValueEventArgs(_senderListAssignerFunction));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _severity.TraceEvent(TraceEventType.Error, 0, "UpdateMeterClients, exception {0}", ex);
                }
            }
        }

        /// <summary>
        /// Takes the service's CopyNetwork list, keeps only non-local Client endpoints via
        /// ChangePage, and publishes the result through _assignerFunction.
        /// </summary>
        private void FreeRegistry()
        {
            List<ClientConnectionData> connections = Assigner.TheAssigner.Service.CopyNetwork;

            if (_func1 == null)
            {
                _func1 = ChangePage;
            }
            List<ClientConnectionData> selectedConnectionData = connections.Where(_func1).ToList();
            _assignerFunction.SendToDisplays(new ConnectionDataValueEventArgs(selectedConnectionData));
        }

        /// <summary>
        /// Handler for values sent to _assignerFunction; they are ignored, as that function only
        /// publishes.
        /// </summary>
        private void ReduceMemory(ConnectionDataValueEventArgs connectionData)
        {
        }

        //the observer was called so update and send
        private void ProcessOutline(ConnectionDataValueEventArgs connectionData)
        {
            // First() throws InvalidOperationException when Connections is empty; a first entry
            // that is not ClientConnectionData makes the method return after tracing.
            _severity.TraceEvent(TraceEventType.Information, 0, "ConnectivitySet called with {0}", connectionData.Connections.First());
            var client = connectionData.Connections.First() as ClientConnectionData;

            if (client == null)
                return;
            // A false result from SplitImage for the client's MAC address and command is only
            // traced as an error.
            var result = Assigner.TheAssigner.Service.SplitImage(client.EndpointMacAddress, client.ClientCommand);
            if (!result)
            {
                _severity.TraceEvent(TraceEventType.Error, 0, "ConnectionSet: Unknown client ID {0}", client.InstanceId);
            }
        }

        /// <summary>
        /// Ignored when OrderQueue is set or NameService is null. Otherwise it stores the text and
        /// echoes NameService.DisableNode back, so displays show the value as read back from the
        /// property.
        /// </summary>
        private void CloseMethod(string time)
        {
            if (Singleton<StubSerializer>.Instance.OrderQueue)
                return;
            if (NameService != null)
            {
                NameService.DisableNode = time;
                _serverFunction.SendValue(NameService.DisableNode);
            }
        }

        /// <summary>
        /// Ignored when OrderQueue is set; otherwise it stores the text in Service.NavigateAddin
        /// and echoes the stored value back.
        /// </summary>
        private void DeleteRegistry(string parameter)
        {
            if (Singleton<StubSerializer>.Instance.OrderQueue)
                return;
            Assigner.TheAssigner.Service.NavigateAddin = parameter;
            _getFunction.SendValue(Assigner.TheAssigner.Service.NavigateAddin);
        }

        /// <summary>
        /// Console only. A value that TeltanexQueue.NavigateActivator accepts is echoed and stored
        /// in ChangeMethod. A rejected value raises a user-input warning and resends the stored
        /// value, so the display reverts.
        /// </summary>
        private void RemoveNetwork(string toggleConnection)
        {
            if (!_isConsole)
                return;
            if (TeltanexQueue.NavigateActivator(toggleConnection))
            {
                _setFunction.SendValue(toggleConnection);
                TeltanexQueue.ChangeMethod = toggleConnection;
                return;
            }
            _setFunction.SendMessage(new WarningMsgEventArgs("User entered invalid IP address.", InfoMessageType.UserInput));
            _setFunction.SendValue(TeltanexQueue.ChangeMethod);
        }

        /// <summary>
        /// Same accept-or-revert pattern as RemoveNetwork, backed by TeltanexQueue.FindDockingPane.
        /// </summary>
        private void DeleteMemory(string exit)
        {
            if (!_isConsole)
                return;
            if (TeltanexQueue.NavigateActivator(exit))
            {
                _argumentsFunction.SendValue(exit);
                TeltanexQueue.FindDockingPane = exit;
                return;
            }
            _argumentsFunction.SendMessage(new WarningMsgEventArgs("User entered invalid IP address.", InfoMessageType.UserInput));
            _argumentsFunction.SendValue(TeltanexQueue.FindDockingPane);
        }

        /// <summary>
        /// Same accept-or-revert pattern as RemoveNetwork, backed by TeltanexQueue.CleanTextFile.
        /// </summary>
        private void ClearPane(string netMask)
        {
            if (!_isConsole)
                return;
            if (TeltanexQueue.NavigateActivator(netMask))
            {
                _removeFunction.SendValue(netMask);
                TeltanexQueue.CleanTextFile = netMask;
                return;
            }
            _removeFunction.SendMessage(new WarningMsgEventArgs("User entered invalid IP address.", InfoMessageType.UserInput));
            _removeFunction.SendValue(TeltanexQueue.CleanTextFile);
        }

        /// <summary>
        /// Console only. The text is split on single spaces, blank tokens are dropped, and it is
        /// accepted only if every remaining token passes NavigateActivator.
        /// </summary>
        private void TestMenuItem(string dnsAddresses)
        {
            if (!_isConsole)
                return;

            var dnss = dnsAddresses.Split(' ');
            // String.Split always returns at least one element, so this seed is true, and an empty
            // input, which splits to one blank token that gets filtered out, is accepted.
            bool validDns = dnss.Any();

            if (_func2 == null)
            {
                _func2 = UnregisterPlugin;
            }
            if (_func3 == null)
            {
                _func3 = UnregisterSolution;
            }
            validDns = dnss.Where(_func2).Aggregate(validDns, _func3);

            if (validDns)
            {
                _dnsFunction.SendValue(dnsAddresses);
                TeltanexQueue.UnregisterProcess = dnsAddresses;
                return;
            }
            _dnsFunction.SendMessage(new WarningMsgEventArgs("User entered invalid IP address.", InfoMessageType.UserInput));
            _dnsFunction.SendValue(TeltanexQueue.UnregisterProcess);
        }

        /// <summary>
        /// Switch callback from _assemblyType; off a console it returns, and on a console the mode
        /// change runs on the thread pool through DriveLayout.RebuildNode.
        /// </summary>
        private void CloneDirectory(AssemblyType sender, MethodLoader e)
        {
            var connectivityMode = new DriveLayout {
                SwitchArgs = e
            };
            if (!_isConsole)
                return;
            ThreadPool.QueueUserWorkItem(connectivityMode.RebuildNode);
        }

        private void CleanPath(object sender, EventArgs e)
        {
            CopyDatabase();
        }

        /// <summary>
        /// Console only. It republishes the four TeltanexQueue text values and the two LEDs, then
        /// sets which fields accept input.
        /// </summary>
        private void CopyDatabase()
        {
            if (!_isConsole)
                return;

            bool dhcp = TeltanexQueue.Exit;
            // Example: with the interface on and DHCP set, enabled is false, so the IP, router and
            // subnet fields are disabled while DNS stays Ok; with the interface off, all four are
            // disabled.
            bool enabled = TeltanexQueue.ToggleConnection && !dhcp;

            _setFunction.SendValue(TeltanexQueue.ChangeMethod);
            _dnsFunction.SendValue(TeltanexQueue.UnregisterProcess);
            _removeFunction.SendValue(TeltanexQueue.CleanTextFile);
            _argumentsFunction.SendValue(TeltanexQueue.FindDockingPane);
            _ackFunction.SendToDisplays(new LedValueEventArgs(TeltanexQueue.Exit ? LedStatus.On : LedStatus.Off));
            _cpuFunction.SendToDisplays(new LedValueEventArgs(TeltanexQueue.Exit ? LedStatus.Off : LedStatus.On));
            SearchPartition(enabled ? InputValidity.Ok : InputValidity.Disabled);
            _dnsFunction.SetInputValidity(TeltanexQueue.ToggleConnection ? InputValidity.Ok : InputValidity.Disabled);
        }

        /// <summary>
        /// Applies one validity to the three fixed-address fields; DNS is set apart because it
        /// stays editable under DHCP.
        /// </summary>
        private void SearchPartition(InputValidity inputValidity)
        {
            _setFunction.SetInputValidity(inputValidity);
            _argumentsFunction.SetInputValidity(inputValidity);
            _removeFunction.SetInputValidity(inputValidity);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates every assigner function with its constant name and initial value, attaching the
        /// edit handlers defined above.
        /// </summary>
        private void ResolveOptions()
        {
            _assignerFunction = new ConnectionDataAssignerFunction(activeSession, AssignerRegularity.Continuous, 0, 0, ReduceMemory);
            _observerFunction = new ConnectionDataAssignerFunction(keywordsInitialized, AssignerRegularity.Continuous, 0, 0, ProcessOutline);
            _serverFunction = new ConnectivityTextAssignerFunction(nextQuery, AssignerRegularity.Continuous, 0, 0,
                                                                new TextValueEventArgs(UpdateMethod), CloseMethod);
            _getFunction = new ConnectivityTextAssignerFunction(captionCache, AssignerRegularity.Continuous, 0, 0,
                                                                new TextValueEventArgs(Assigner.TheAssigner.Service.NavigateAddin), DeleteRegistry);
            _setFunction = new ConnectivityTextAssignerFunction(nextWrapper, AssignerRegularity.Continuous, 0, 0,
                                                                new TextValueEventArgs(TeltanexQueue.ChangeMethod), RemoveNetwork);
            _argumentsFunction = new ConnectivityTextAssignerFunction(handlerDisposed, AssignerRegularity.Continuous, 0, 0,
                                                                new TextValueEventArgs(TeltanexQueue.FindDockingPane), DeleteMemory);
            _removeFunction = new ConnectivityTextAssignerFunction(fontDisposed, AssignerRegularity.Continuous, 0, 0,
                                                                new TextValueEventArgs(TeltanexQueue.CleanTextFile), ClearPane);
            _dnsFunction = new ConnectivityTextAssignerFunction(valuesHeader, AssignerRegularity.Continuous, 0, 0,
                                                                new TextValueEventArgs(TeltanexQueue.UnregisterProcess), TestMenuItem);

            List<EventSwitchAssignerFunction> assignerFunction = new List<EventSwitchAssignerFunction>();
            assignerFunction.Add(_ackFunction = new EventSwitchAssignerFunction(parentQuery, AssignerRegularity.Continuous, 0, 0, null));
            assignerFunction.Add(_cpuFunction = new EventSwitchAssignerFunction(dataCache, AssignerRegularity.Continuous, 0, 0, null));

            // On a console the LEDs start from TeltanexQueue.Exit. Otherwise the switches are
            // disabled and the four text fields are blanked; the closing CopyDatabase then returns
            // early and leaves them blank.
            if (_isConsole)
            {
                _ackFunction.SendToDisplays(new LedValueEventArgs(TeltanexQueue.Exit ? LedStatus.On : LedStatus.Off));
                _cpuFunction.SendToDisplays(new LedValueEventArgs(TeltanexQueue.Exit ? LedStatus.Off : LedStatus.On));
            }
            else
            {
                _ackFunction.SetInputValidity(InputValidity.Disabled);
                _cpuFunction.SetInputValidity(InputValidity.Disabled);
                _setFunction.SendValue("");
                _argumentsFunction.SendValue("");
                _removeFunction.SendValue("");
                _dnsFunction.SendValue("");
            }
            // Only _ackFunction and _cpuFunction are in the list, so only their switch events
            // reach CloneDirectory.
            _assemblyType = new AssemblyType(CloneDirectory, assignerFunction);
            _memoryFunction = new EventSwitchAssignerFunction(outputCount, AssignerRegularity.Continuous, 0, 0, PublishDatabase);
            _senderFunction = new StringListDisplayAssignerFunction(windowLength, AssignerRegularity.Continuous, 0, 0, null, null);
            CopyDatabase();
        }

        /// <summary>
        /// Returns at once when the mode is unchanged, so repeated Open or Closing events have no
        /// further effect.
        /// </summary>
        public override void HideXmlFile(OptionsService newMode)
        {
            if (newMode == ViewIcon)
                return;
            ViewIcon = newMode;
            _severity.TraceEvent(TraceEventType.Information, 0, "SetMode: ConnectivityMode changed to {0}", newMode);
            // The childHandler mode, marked automatic, sets DiscoveryService.OrderDisk,
            // NameService.UnregisterProcess and Service.ProcessPane to true; every other mode sets
            // them to false.
            if (ViewIcon == OptionsService.childHandler) //automatic
            {
                // NameService.UnregisterProcess is changed only when a DiscoveryService exists,
                // while ProcessPane is called either way.
                if (Assigner.TheAssigner.DiscoveryService != null)
                {
                    Assigner.TheAssigner.DiscoveryService.OrderDisk = true;
                    if (NameService != null)
                    {
                        NameService.UnregisterProcess = true;
                    }
                }
                Assigner.TheAssigner.Service.ProcessPane(true);
            }
            else
            {
                if (Assigner.TheAssigner.DiscoveryService != null)
                {
                    Assigner.TheAssigner.DiscoveryService.OrderDisk = false;
                    if (NameService != null)
                    {
                        NameService.UnregisterProcess = false;
                    }
                }
                Assigner.TheAssigner.Service.ProcessPane(false);
            }
            // Republishes the remote client list and the _memoryFunction state for the new mode.
            FreeRegistry();
            EnableOutline();
        }  

        /// <summary>
        /// Only a Pressed switch event flips DiscoveryService.OrderDisk; the display is refreshed
        /// even when there is no DiscoveryService to flip.
        /// </summary>
        private void PublishDatabase(object sender, EventArgs e)
        {
            if (e is SwitchValueEventArgs && (e as SwitchValueEventArgs).SwitchValue == SwitchEventType.Pressed)
            {
                if (Assigner.TheAssigner.DiscoveryService != null)
                    Assigner.TheAssigner.DiscoveryService.OrderDisk = !Assigner.TheAssigner.DiscoveryService.OrderDisk;
                EnableOutline();
            }
        }

        /// <summary>
        /// _memoryFunction is disabled in the sessionPosition mode. Its LED is the inverse of
        /// OrderDisk, Off when true and On when false, and is left unchanged without a
        /// DiscoveryService.
        /// </summary>
        private void EnableOutline()
        {
            _memoryFunction.SetInputValidity(ViewIcon == OptionsService.sessionPosition ? InputValidity.Disabled : InputValidity.Ok);
            if (Assigner.TheAssigner.DiscoveryService != null)
                _memoryFunction.SendToDisplays(new LedValueEventArgs(Assigner.TheAssigner.DiscoveryService.OrderDisk ? LedStatus.Off : LedStatus.On));
        }

        /// <summary>
        /// Registers the NET command group and its subcommands; each Symbol names the handler below
        /// that runs it and the parameters it takes.
        /// </summary>
        private void TestMethod()
        {
            // NET commands
            AddinType AddinType = Singleton<ControlToken>.Instance.DisposePlugin("NET", "Network connection diagnositcs.");
            AddinType.ToggleConnection(new Symbol("SHOW", "Show interface IP configuration.", ConnectPath));
            AddinType.ToggleConnection(new Symbol("INFO", "Show detected main adapter configuration.", EditAssembly));
            AddinType.ToggleConnection(new Symbol("ADAPTERS", "Show all system adapters' configuration.", EnableConnection));
            AddinType.ToggleConnection(new Symbol("FIXED", "Set interface Fixed IP addresses.", ConnectAddin));
            AddinType.ToggleConnection(new Symbol("DHCP", "Set interface DHCP IP addresses.", FormatStore));
            AddinType.ToggleConnection(new Symbol("IP", "Set interface fixed IP address.",
                                         AddActivator,
                                         new MenuItemResolver("ipaddr", "Fixed IP address."))
                           );
            AddinType.ToggleConnection(new Symbol("DNS", "Set interface DNS server addresses.",
                                         NavigateCommand,
                                         new MenuItemResolver("dnsaddr1", "1st DNS address"),
                                         new PartitionLayout("dnsaddr2", "2nd DNS address."))
                           );
            AddinType.ToggleConnection(new Symbol("MASK", "Set interface subnet mask.",
                                         UpdateToolbar,
                                         new MenuItemResolver("netmask", "Netmask address."))
                           );
            AddinType.ToggleConnection(new Symbol("GATEway", "Set default gateway (route) for interface.",
                                         EditDisk,
                                         new MenuItemResolver("gateway", "default gateway address."))
                          );
            AddinType.ToggleConnection(new Symbol("ENABLE", "Set Interface On/Off state.",
                                         ShowLine,
                                         new MenuItemResolver("state", "State of interface (0 or 1)."))
                          );
            AddinType.ToggleConnection(new Symbol("INIT", "Init IP settings to allow diagnostic changes", FreeDirectory));

        }

        /// <summary>
        /// Prints "No interface info" and stops when the interface is off; otherwise it prints the
        /// mode, read from TeltanexQueue.Exit, and the four stored address values.
        /// </summary>
        void ConnectPath()
        {
            Console.WriteLine("Interface Status: {0}", TeltanexQueue.ToggleConnection);
            if (!TeltanexQueue.ToggleConnection)
            {
                Console.WriteLine("No interface info");
                return;
            }
            Console.WriteLine("Mode         {0}", TeltanexQueue.Exit ? "DHCP" : "FIXED");
            Console.WriteLine("IP Address   {0}", TeltanexQueue.ChangeMethod);
            Console.WriteLine("Subnet mask  {0}", TeltanexQueue.CleanTextFile);
            Console.WriteLine("DNS servers  {0}", TeltanexQueue.UnregisterProcess);
            Console.WriteLine("Gateway      {0}", TeltanexQueue.FindDockingPane);
        }

        /// <summary>
        /// Prints a notice when config is disabled but still calls UncheckAddin; INFO passes false,
        /// while ADAPTERS, through EnableConnection, passes true.
        /// </summary>
        void EditAssembly()
        {
            if (!TeltanexQueue.ConfigEnabled)
            {
                Console.WriteLine("Config is disabled");
            }

            TeltanexQueue.UncheckAddin(false);
        }

        void FreeDirectory()
        {
            TeltanexQueue.DisableBookmark();
        }

        
        void EnableConnection()
        {
            if (!TeltanexQueue.ConfigEnabled)
            {
                Console.WriteLine("Config is disabled");
            }

            TeltanexQueue.UncheckAddin(true);
        }

        /// <summary>
        /// Switches to fixed addresses only when DHCP is currently set; otherwise it prints nothing
        /// and changes nothing.
        /// </summary>
        void ConnectAddin()
        {
            bool dhcp = TeltanexQueue.Exit;
            if (dhcp)
            {
                Console.WriteLine("Setting Fixed addresses.");
                TeltanexQueue.Exit = false;
            }
        }

        /// <summary>
        /// Switches to DHCP only when fixed addresses are currently set.
        /// </summary>
        void FormatStore()
        {
            bool dhcp = TeltanexQueue.Exit;
            if (!dhcp)
            {
                Console.WriteLine("Setting DHCP addresses.");
                TeltanexQueue.Exit = true;
            }
        }

        /// <summary>
        /// The address is stored as given whenever the ipaddr parameter is present; nothing is done
        /// without it.
        /// </summary>
        void AddActivator(StreamStream parameter)
        {
            string ipaddress;
            if (parameter.DisconnectServer("ipaddr", out ipaddress))
            {
                Console.WriteLine("Setting fixed IP address " + ipaddress);
                TeltanexQueue.ChangeMethod = ipaddress;
            }
        }

        void NavigateCommand(StreamStream parameters)
        {
            string dnsaddress1;
            if (parameters.DisconnectServer("dnsaddr1", out dnsaddress1))
            {
                String dnsaddress2;
                if (parameters.DisconnectServer("dnsaddr2", out dnsaddress2))
                {
                    dnsaddress1 = dnsaddress1 + "," + dnsaddress2;
                }
                Console.WriteLine("Setting DNS addresses {0}", dnsaddress1);
                TeltanexQueue.UnregisterProcess = dnsaddress1;
            }
        }

        void UpdateToolbar(StreamStream parameter)
        {
            string netmask;
            if (parameter.DisconnectServer("netmask", out netmask))
            {
                netmask = netmask.Replace(" ", string.Empty);
                Console.WriteLine("Setting netmask {0}", netmask);
                TeltanexQueue.CleanTextFile = netmask;
            }
        }

        void EditDisk(StreamStream parameter)
        {
            string gateway;
            if (parameter.DisconnectServer("gateway", out gateway))
            {
                // Spaces are removed before storing, as for the netmask.
                gateway = gateway.Replace(" ", string.Empty);
                Console.WriteLine("Setting gateway {0}", gateway);
                TeltanexQueue.FindDockingPane = gateway;
            }
        }

        /// <summary>
        /// Only state 1 turns the interface on; 0 or any other integer turns it off.
        /// </summary>
        void ShowLine(StreamStream parameter)
        {
            int state;
            if (parameter.DisableNode("state", out state))
            {
                Console.WriteLine("Setting interface state to {0}", state);
                TeltanexQueue.ToggleConnection = (state == 1);
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Copies the current model value into NameService.ChangeMethod; subscribed, and called
        /// once, by UncheckBuilder.
        /// </summary>
        private void QuoteDatabase(object sender, EventArgs e)
        {
            if (NameService != null)
            {
                NameService.ChangeMethod = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            }
        }

        /// <summary>
        /// Copies the control software versions string into NameService.FindDockingPane.
        /// </summary>
        private void DisablePath(object sender, EventArgs e)
        {
            if (NameService != null)
            {
                NameService.FindDockingPane = SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.VersionList.GetVersionsString();
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Selects remote client endpoints for FreeRegistry; local clients are handled by
        /// DeleteAction instead.
        /// </summary>
        private static bool ChangePage(ClientConnectionData cd)
        {
            return !cd.IsLocal && cd.EndpointType == ComponentType.Client;
        }
        /// <summary>
        /// Filters out blank tokens left by consecutive or trailing spaces in the DNS text.
        /// </summary>
        private static bool UnregisterPlugin(string dns)
        {
            return !String.IsNullOrWhiteSpace(dns);
        }
        /// <summary>
        /// Folds DNS tokens into one result; once validDns is false, NavigateActivator is not
        /// called again.
        /// </summary>
        private static bool UnregisterSolution(bool validDns, string dns)
        {
            return validDns && TeltanexQueue.NavigateActivator(dns);
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Carries the instance and connection into the task started by RegisterContext, so that
        /// DeleteAction runs off the event thread.
        /// </summary>
        private sealed class CommandLoader
        {
            #region Public Fields
            public StoreStack parameter;
            public ClientConnectionData ConnectionData;
            #endregion

            #region Public Methods
            public void DetachMenu()
            {
                parameter.DeleteAction(ConnectionData);
            }
            #endregion
        }
        
        /// <summary>
        /// Carries the switch event to a thread-pool thread for RebuildNode.
        /// </summary>
        private sealed class DriveLayout
        {
            #region Public Fields
            public MethodLoader SwitchArgs;
            #endregion

            #region Public Methods
            public void RebuildNode(object o)
            {
                try
                {
                    // CloseConfig is paired with DisableNode in the finally block, so the second
                    // call runs even when the switch handling throws.
                    ControlProviderPaneSite.CloseConfig("IpModeChanged");
                    // Only Right and Pressed events act. The DHCP switch turns the interface on
                    // with Exit true, the manual switch turns it on with Exit false, and any other
                    // function name changes nothing.
                    if (SwitchArgs.SwitchValueArgs.SwitchValue == SwitchEventType.Right || SwitchArgs.SwitchValueArgs.SwitchValue == SwitchEventType.Pressed)
                    {
                        if (SwitchArgs.SwitchFunction.Id.Name == parentQuery)
                        {
                            TeltanexQueue.ToggleConnection = true;
                            TeltanexQueue.Exit = true;
                        }
                        else if (SwitchArgs.SwitchFunction.Id.Name == dataCache)
                        {
                            TeltanexQueue.ToggleConnection = true;
                            TeltanexQueue.Exit = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _severity.TraceEvent(TraceEventType.Error, 0, "IpModeChanged: {0}", ex);
                }
                finally
                {
                    ControlProviderPaneSite.DisableNode();
                }
            }
            #endregion
        }

        #endregion
    }
}

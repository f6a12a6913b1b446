/*
 * Connects the connectivity side of the program to assigner functions, connection events and
 * console commands, and maps them onto the GroupSettings network values: IP address, subnet mask,
 * DNS servers, gateway, DHCP/fixed mode and interface state. The constructor subscribes to service
 * connection events, then ResolveGroup builds every function field, and JoinClient pushes the
 * current settings out to them. Function inputs go through validate, store and echo handlers, and
 * the NET console commands set the same GroupSettings members directly. Connection-driven mode
 * changes run in the background under modeHandle, and the list of meter client addresses is
 * guarded by pathHandle.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AssignerService;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.TalbeVik.Networking;
using PRIRORA.UtilsLib;
#endregion

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Executes the various connectivity commands and also orchestrates with the cmdline.
    /// </summary>
    public class ResourceSettings : NodeQueue
    {
        #region Constants
        /// <summary>
        /// The order matters: the NameService must exist before ResolveGroup runs, because
        /// ResolveGroup seeds the server name function from RebuildVector, and every function field
        /// is only assigned inside ResolveGroup, so handlers that send to them need it done first.
        /// </summary>
        public ResourceSettings()
        {
            // Every service connection event reaches ExtractGroup, which keeps the meter client
            // address list up to date, whether or not this is a copy server.
            Assigner.TheAssigner.Service.timerHandle += ExtractGroup;

            // A copy server gets no ServerNameService, so NameService stays null and every member
            // that uses it falls back or does nothing.
            if (!Singleton<AssistantScope>.Instance.CopyServer)
            {
                NameService = new ServerNameService();
                Assigner.TheAssigner.Service.timerHandle += ExtractPackage;
                NameService.activeFont += Assigner.TheAssigner.Service.CleanConfig;
            }
            // The service is given the current name once here, and afterwards through the
            // activeFont subscription above whenever the name service raises it.
            Assigner.TheAssigner.Service.CleanConfig(RebuildVector);

            // nodeInitialized gates all GroupSettings use; it is a field initializer, so it is
            // already set before this constructor body runs.
            if (nodeInitialized)
            {
                // initialise connection methods with actual system configuration
                GroupSettings.GenerateSelection();
                // register for system changes so we can update
                GroupSettings.queryID += RegisterDisk;
            }

            // CleanAssistant registers the NET console commands only after the functions exist,
            // since the command handlers change GroupSettings values that the functions display.
            ResolveGroup();
            CleanAssistant();
        }

        /// <summary>
        /// Trace source shared by every method here and by the nested helper classes.
        /// </summary>
        private static readonly SeverityTraceSource currentCaption = new SeverityTraceSource("AssignerMasterConnectivity", SourceLevels.Warning, true, false);

        #endregion

        #region Public properties
        // ReSharper disable UnusedMember.Local
        public ServerNameService NameService
        {
            get { return idInstance; }
            private set { idInstance = value; }
        }
        /// <summary>
        /// Name reported for this server: the name service's name, or, when there is none (copy
        /// server), "Laptop " plus the machine name, e.g. "Laptop BENCH1".
        /// </summary>
        private string RebuildVector
        {
            get
            {
                if (NameService == null)
                {
                    return "Laptop " + Environment.MachineName;
                }
                return NameService.GetName();
            }
        }
        #endregion

        /// <summary>
        /// Ties the name service to the capabilities viewer. It does nothing on a copy server, and
        /// each call adds another pair of ValueChanged subscriptions.
        /// </summary>
        public void IncreaseStore()
        {
            if (NameService != null)
            {
                ((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel).ValueChanged += FindDisk;
                ((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion).ValueChanged += ProcessAssembly;
                // Calling both handlers once with null arguments pushes the current model and
                // version values before any change event has fired.
                FindDisk(null, null);
                ProcessAssembly(null, null);

                NameService.SelectIcon(Singleton<HostNetworkInfo>.Instance);
            }

        }
        /// <summary>
        /// 	Handles a changed service connection and updates the connectivity mode in the background.
        /// </summary>
        protected virtual void ExtractPackage(object queryID, ConnectionEventArgs activeFont)
        {
            // The connection is cast with as, so a connection of another type leaves queryID null
            // in the state handed to the task.
            var state = new GroupInfo { activeFont = this, queryID = activeFont.Connection as ClientConnectionData };
            currentCaption.TraceEvent(TraceEventType.Information, 0, "ServiceConnectionGuiUpdate with {0}", state.queryID);

            // The remote client list is published right away on the event thread, while the mode
            // update is left to the background task.
            ConnectView();
            // ReduceSelection takes modeHandle, so mode updates from successive events run one at
            // a time but are not guaranteed to start in event order.
            Task.Factory.StartNew(state.ReduceSelection);
        }

        /// <summary>
        /// Derives the connectivity mode from a local ComponentType.Bootcamp connection only.
        /// ConnectionFinalized selects FileCollection.activeFont, Connected selects
        /// FileCollection.queryID, and every other status leaves the mode unchanged.
        /// </summary>
        private void ExitBuilder(ClientConnectionData queryID)
        {
            //read mode from boot camp process so we only write connectivity process
            if (queryID.IsLocal && (queryID.EndpointType == ComponentType.Bootcamp))
            {
                if (queryID.ClientStatus == ClientConnectionStatus.ConnectionFinalized)
                {
                    GenerateReference(FileCollection.activeFont);
                }
                else if (queryID.ClientStatus == ClientConnectionStatus.Connected)
                {
                    GenerateReference(FileCollection.queryID);
                }
            }
        }

        /// <summary>
        /// Keeps queryCount, the de-duplicated list of ComponentType.Bootcamp client addresses, and
        /// sends the whole list to the meter display each time it changes.
        /// </summary>
        private void ExtractGroup(object queryID, ConnectionEventArgs activeFont)
        {
            var connection = activeFont.Connection as ClientConnectionData;
            // The type test reads activeFont.Connection, so a Bootcamp connection that is not
            // ClientConnectionData leaves connection null; the dereference below then throws and
            // is logged by the catch.
            if ((activeFont.Connection.EndpointType == ComponentType.Bootcamp))
            {
                try
                {

                    // Store IPAddress of meters in list to display
                    var address = connection.IsLocal ? IPAddress.Loopback.ToString() : connection.EndPointIpAddress;
                    // The lock covers both the membership test and the change, so concurrent
                    // events cannot add the same address twice or remove it twice.
                    lock (pathHandle)
                    {
                        if (connection.ClientStatus == ClientConnectionStatus.Connected)
                        {
                            // A repeated Connected event for the same address changes nothing and
                            // sends nothing to the display.
                            if (!queryCount.Contains(address))
                            {
                                queryCount.Add(address);
                                currentCaption.TraceEvent(TraceEventType.Information, 0, "UpdateMeterClients, Adding {0} to meter clients for {1}", address, connection.DiagName());
                                fontCache.SendToDisplays(new StringListValueEventArgs(queryCount));
                            }

                        }
                        else if (queryCount.Contains(address))
                        {
                            queryCount.Remove(address);
                            currentCaption.TraceEvent(TraceEventType.Information, 0, "UpdateMeterClients, removing {0} from meter clients for {1}", address, connection.DiagName());
                            fontCache.SendToDisplays(new StringListValueEventArgs(queryCount));
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Errors are only traced, so one bad event does not stop later connection
                    // events from being handled.
                    currentCaption.TraceEvent(TraceEventType.Error, 0, "UpdateMeterClients, exception {0}", ex);
                }
            }
        }

        #region Function event handlers
        /// <summary>
        /// Publishes the service's connections filtered by ProcessAction, which keeps only remote
        /// ComponentType.Bootcamp endpoints.
        /// </summary>
        private void ConnectView()
        {
            var connections = Assigner.TheAssigner.Service.SplitMenu;
            var remoteClients = connections.Where(ProcessAction).ToList();
            categoryEnabled.SendToDisplays(new ConnectionDataValueEventArgs(remoteClients));
        }
        private void ReduceTreeNode(ConnectionDataValueEventArgs queryID)
        {
        }

        /// <summary>
        /// Only the first connection in the event is used. First() throws if the list is empty, and
        /// a first entry that is not ClientConnectionData is ignored after it has been traced.
        /// </summary>
        private void SearchClient(ConnectionDataValueEventArgs queryID)
        {
            // The service looks the client up by MAC address and command and reports whether it
            // found it; a miss is traced with the instance id.
            currentCaption.TraceEvent(TraceEventType.Information, 0, "ConnectivitySet called with {0}", queryID.Connections.First());
            var client = queryID.Connections.First() as ClientConnectionData;
            if (client == null) return;
            var found = Assigner.TheAssigner.Service.RemoveAssembly(client.EndpointMacAddress, client.ClientCommand);
            if (!found)
            {
                currentCaption.TraceEvent(TraceEventType.Error, 0, "ConnectionSet: Unknown client ID {0}", client.InstanceId);
            }
        }

        /// <summary>
        /// Handles a new server name entered through the function. Copy servers ignore it, and the
        /// value echoed back is the one the name service holds after the assignment, not the raw
        /// input.
        /// </summary>
        private void SearchMenu(string queryID)
        {
            if (Singleton<AssistantScope>.Instance.CopyServer) return;
            if (NameService != null)
            {
                NameService.ShowDevice = queryID;
                previousWrapper.SendValue(NameService.ShowDevice);
            }
        }

        /// <summary>
        /// Same pattern as SearchMenu for the password function: ignored on copy servers, stored in
        /// the service, then the stored value is echoed.
        /// </summary>
        private void SplitProject(string queryID)
        {
            if (Singleton<AssistantScope>.Instance.CopyServer) return;
            Assigner.TheAssigner.Service.CloneAction = queryID;
            urlEnabled.SendValue(Assigner.TheAssigner.Service.CloneAction);
        }
        /// <summary>
        /// IP address input. A value that NavigateSolution accepts is echoed and stored in
        /// ReplaceToolbar; a rejected one brings a warning, and the old stored value is sent back
        /// so the display reverts.
        /// </summary>
        private void DeployTreeNode(string queryID)
        {
            if (!nodeInitialized) return;
            // update immediately so boot camp can see ...
            if (GroupSettings.NavigateSolution(queryID))
            {
                reasonCount.SendValue(queryID);
                GroupSettings.ReplaceToolbar = queryID;
            }
            else
            {
                reasonCount.SendMessage(new WarningMsgEventArgs("User entered invalid IP address.", 15));
                // Resending the old value undoes the rejected text on every display of this
                // function.
                reasonCount.SendValue(GroupSettings.ReplaceToolbar);
            }
        }

        /// <summary>
        /// Router input, stored in SortVector, which UnregisterResource prints as the gateway; the
        /// validation and revert steps are the same as for the IP address.
        /// </summary>
        private void EditFile(string queryID)
        {
            if (!nodeInitialized) return;
            // update immediately so boot camp can see ...
            if (GroupSettings.NavigateSolution(queryID))
            {
                messageToken.SendValue(queryID);
                GroupSettings.SortVector = queryID;
            }
            else
            {
                messageToken.SendMessage(new WarningMsgEventArgs("User entered invalid IP address.", 15));
                messageToken.SendValue(GroupSettings.SortVector);
            }

        }

        /// <summary>
        /// Subnet input, stored in ClearPlugin; it is checked with the same NavigateSolution test
        /// as the addresses.
        /// </summary>
        private void HideView(string queryID)
        {
            if (!nodeInitialized) return;
            // update immediately so boot camp can see ...
            if (GroupSettings.NavigateSolution(queryID))
            {
                currentNode.SendValue(queryID);
                GroupSettings.ClearPlugin = queryID;
            }
            else
            {
                currentNode.SendMessage(new WarningMsgEventArgs("User entered invalid IP address.", 15));
                currentNode.SendValue(GroupSettings.ClearPlugin);
            }

        }


        private void CleanCommand(string queryID)
        {
            if (!nodeInitialized) return;
            // update immediately so boot camp can see ...

            var parts = queryID.Split(' ');
            // String.Split always returns at least one element, so this is true for any non-null
            // input. An empty or all-space string then has no entries left to check and is
            // accepted.
            var isValid = parts.Any();
            if (isValid)
            {
                // The seed is true and PrintAspect ANDs each check into it, so the first invalid
                // entry makes the result false and later entries are no longer tested.
                isValid = parts.Where(GenerateAssistant).Aggregate(isValid, PrintAspect);
            }

            if (isValid)
            {
                rootNames.SendValue(queryID);
                GroupSettings.QuoteStub = queryID;
            }
            else
            {
                rootNames.SendMessage(new WarningMsgEventArgs("User entered invalid IP address.", 15));
                rootNames.SendValue(GroupSettings.QuoteStub);
            }

        }
        /// <summary>
        /// Callback for the DHCP/manual switch pair. The work is queued to the thread pool so
        /// GroupSettings is changed off the caller's thread, and nothing is queued when not on a
        /// console.
        /// </summary>
        private void SplitProcess(ReferenceInvoker queryID, DomainOptions activeFont)
        {
            var state = new DirectoryOptions { queryID = activeFont };
            if (!nodeInitialized) return;
            // QueueUserWorkItem with only a callback passes null as the state, so AttachFile reads
            // its data from the DirectoryOptions fields instead.
            ThreadPool.QueueUserWorkItem(state.AttachFile);
        }

        #endregion

        #region Core System Event Handlers
        /// <summary>
        /// Raised by GroupSettings when the system configuration changes; it refreshes every
        /// connectivity function from the new values.
        /// </summary>
        private void RegisterDisk(object queryID, EventArgs activeFont)
        {
            JoinClient();
        }

        /// <summary>
        /// Pushes the four stored address values and the two mode LEDs to their functions, then
        /// sets which inputs count as valid from the DHCP flag (ExtractTextFile) and the interface
        /// state (SelectIcon).
        /// </summary>
        private void JoinClient()
        {
            if (!nodeInitialized) return;

            var isDhcp = GroupSettings.ExtractTextFile;
            // isFixed means fixed-address mode with the interface on. Only then does
            // UpdateBookmark mark the IP, router and subnet inputs Invalid.
            var isFixed = (!isDhcp) && GroupSettings.SelectIcon;
            reasonCount.SendValue(GroupSettings.ReplaceToolbar);
            rootNames.SendValue(GroupSettings.QuoteStub);
            currentNode.SendValue(GroupSettings.ClearPlugin);
            messageToken.SendValue(GroupSettings.SortVector);

            // The two LEDs are complementary: parentKeywords is green exactly when ExtractTextFile
            // is false and lockCache exactly when it is true.
            parentKeywords.SendToDisplays(new LedValueEventArgs(GroupSettings.ExtractTextFile ? LedStatus.Off : LedStatus.Green, LedColourType.Green, LedColourType.Green));
            lockCache.SendToDisplays(new LedValueEventArgs(GroupSettings.ExtractTextFile ? LedStatus.Green : LedStatus.Off, LedColourType.Green, LedColourType.Green));

            // The DNS input follows SelectIcon alone: Invalid while the interface is on and Valid
            // while it is off, whatever the mode.
            UpdateBookmark(!isFixed ? InputValidity.Valid : InputValidity.Invalid);
            ((AssignerFunction)rootNames).SetInputValidity(GroupSettings.SelectIcon ? InputValidity.Invalid : InputValidity.Valid);
        }
        private void UpdateBookmark(InputValidity queryID)
        {
            ((AssignerFunction)reasonCount).SetInputValidity(queryID);
            ((AssignerFunction)messageToken).SetInputValidity(queryID);
            ((AssignerFunction)currentNode).SetInputValidity(queryID);
        }

        /// <summary>
        /// Creates every function field, each both an input and an output and keyed by one of the
        /// name constants. Each text function is seeded with its current value and given the
        /// handler that receives its input.
        /// </summary>
        private void ResolveGroup()
        {
            // ReduceTreeNode is the input handler; this function is also the output that
            // ConnectView uses for the remote client list.
            categoryEnabled = new ConnectionDataAssignerFunction(
                lockMap, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0,
                ReduceTreeNode);

            idLength = new ConnectionDataAssignerFunction(
                valuesInitialized, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0,
                SearchClient);

            // Seeded from RebuildVector, which needs NameService to be set already on a non-copy
            // server.
            previousWrapper = new ConnectivityTextAssignerFunction(
                reasonInstance, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0, new TextValueEventArgs(RebuildVector), SearchMenu);

            urlEnabled = new ConnectivityTextAssignerFunction(
                windowAvailable, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0, new TextValueEventArgs(Assigner.TheAssigner.Service.CloneAction), SplitProject);

            reasonCount = new ConnectivityTextAssignerFunction(
                wrapperInitialized, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0, new TextValueEventArgs(GroupSettings.ReplaceToolbar), DeployTreeNode);

            messageToken = new ConnectivityTextAssignerFunction(
                timerHandle, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0, new TextValueEventArgs(GroupSettings.SortVector), EditFile);

            currentNode = new ConnectivityTextAssignerFunction(
                queryEnabled, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0, new TextValueEventArgs(GroupSettings.ClearPlugin), HideView);

            rootNames = new ConnectivityTextAssignerFunction(
                urlAvailable, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0, new TextValueEventArgs(GroupSettings.QuoteStub), CleanCommand);

            // The two switches go into a list, so the same pair can be handed to the
            // ReferenceInvoker below.
            var switches = new List<EventSwitchAssignerFunction>
                         {
                             (parentKeywords = new EventSwitchAssignerFunction(pathID, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0, null)),
                             (lockCache = new EventSwitchAssignerFunction(idHeader, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0, null))
                         };

            // On a console the LEDs show the real mode. Otherwise the switches are marked Valid
            // and the four address functions are cleared, because GroupSettings is not used at
            // all.
            if (nodeInitialized)
            {
                parentKeywords.SendToDisplays(new LedValueEventArgs(GroupSettings.ExtractTextFile ? LedStatus.Off : LedStatus.Green, LedColourType.Green, LedColourType.Green));
                lockCache.SendToDisplays(new LedValueEventArgs(GroupSettings.ExtractTextFile ? LedStatus.Green : LedStatus.Off, LedColourType.Green, LedColourType.Green));
            }
            else
            {
                ((AssignerFunction)parentKeywords).SetInputValidity(InputValidity.Valid);
                ((AssignerFunction)lockCache).SetInputValidity(InputValidity.Valid);
                // These empty strings overwrite the seeds taken from GroupSettings in the
                // constructors above, but only when not on a console.
                reasonCount.SendValue("");
                messageToken.SendValue("");
                currentNode.SendValue("");
                rootNames.SendValue("");
            }
            // The invoker takes SplitProcess as its callback together with the switch list; the
            // reference in managerID keeps it alive for the life of this object.
            managerID = new ReferenceInvoker(SplitProcess, switches);

            // activeNames is an input switch; ReplaceDevice handles its events.
            activeNames = new EventSwitchAssignerFunction(fontID, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0, ReplaceDevice);

            // Display for the meter address list that ExtractGroup maintains; it is named by
            // childManager.
            fontCache = new StringListDisplayAssignerFunction(childManager, AssignerRegularity.InputFunction | AssignerRegularity.OutputFunction, 0, 0, null, null);
            // Pushes the initial values; JoinClient returns at once when not on a console.
            JoinClient();
        }

        /// <summary>
        /// Applies a connectivity mode. FileCollection.activeFont, the code's boot camp mode, turns
        /// the discovery flag and the name service flag on and calls ExitSelection(true); every
        /// other mode turns them off and calls ExitSelection(false).
        /// </summary>
        public override void GenerateReference(FileCollection queryID)
        {
            // Setting the same mode again returns early, so there is no repeated trace, no service
            // call and no display refresh.
            if (queryID == CleanDockingPane) return;
            CleanDockingPane = queryID;
            currentCaption.TraceEvent(TraceEventType.Information, 0, "SetMode: ConnectivityMode changed to {0}", queryID);

            // The name service flag is only set when a discovery service exists; without one, only
            // ExitSelection is called.
            if (CleanDockingPane == FileCollection.activeFont)// boot camp
            {
                if (Assigner.TheAssigner.DiscoveryService != null)
                {
                    Assigner.TheAssigner.DiscoveryService.BatchBuildTemplate = true;
                    if (NameService != null)
                    {
                        NameService.ClearPlugin = true;
                    }
                }
                // In both branches the remote client list and the discovery LED are refreshed
                // afterwards, so the displays match the new mode.
                Assigner.TheAssigner.Service.ExitSelection(true);

            }
            else
            {
                if (Assigner.TheAssigner.DiscoveryService != null)
                {
                    Assigner.TheAssigner.DiscoveryService.BatchBuildTemplate = false;
                    if (NameService != null)
                    {
                        NameService.ClearPlugin = false;
                    }
                }
                Assigner.TheAssigner.Service.ExitSelection(false);
            }

            ConnectView();
            DetachAssistant();
        }

        /// <summary>
        /// Only a Switch event toggles the discovery flag; other switch values and other argument
        /// types are ignored.
        /// </summary>
        private void ReplaceDevice(object queryID, EventArgs activeFont)
        {
            if (activeFont is SwitchValueEventArgs && (activeFont as SwitchValueEventArgs).SwitchValue == SwitchEventType.Switch)
            {
                if (Assigner.TheAssigner.DiscoveryService != null)
                    Assigner.TheAssigner.DiscoveryService.BatchBuildTemplate = !Assigner.TheAssigner.DiscoveryService.BatchBuildTemplate;
                DetachAssistant();
            }
        }

        /// <summary>
        /// The discovery switch accepts input only in FileCollection.activeFont mode.
        /// </summary>
        private void DetachAssistant()
        {
            ((AssignerFunction)activeNames).SetInputValidity(CleanDockingPane == FileCollection.activeFont ? InputValidity.Valid : InputValidity.Invalid);
            // The LED is green only when a discovery service exists and its flag is set; with no
            // service it stays off.
            activeNames.SendToDisplays(new LedValueEventArgs(Assigner.TheAssigner.DiscoveryService != null && Assigner.TheAssigner.DiscoveryService.BatchBuildTemplate ? LedStatus.Green : LedStatus.Off, LedColourType.Green, LedColourType.Green));
        }

        #endregion

        /// <summary>
        /// Registers the NET command group. Each entry gives a keyword, its help text and its
        /// handler, plus named parameters that handlers read back from the PluginTable by the same
        /// names.
        /// </summary>
        private void CleanAssistant()
        {
            var singleton = Singleton<DatabaseScope>.Instance.AddSolution("NET", "Network connection diagnositcs.");
            singleton.SelectIcon(new ToolbarOptions("SHOW", "Show interface IP configuration.", UnregisterResource));
            singleton.SelectIcon(new ToolbarOptions("INFO", "Show detected main adapter configuration.", DetachTeltanex));
            singleton.SelectIcon(new ToolbarOptions("ADAPTERS", "Show all system adapters' configuration.", ToggleToolbox));
            singleton.SelectIcon(new ToolbarOptions("FIXED", "Set interface Fixed IP addresses.", ClearEmulator));
            singleton.SelectIcon(new ToolbarOptions("DHCP", "Set interface DHCP IP addresses.", ViewPane));
            // The parameter name here must match the name DisposeStore passes to ExitXmlFile, or
            // the value is not found.
            singleton.SelectIcon(new ToolbarOptions("IP", "Set interface fixed IP address.", DisposeStore,
                new StubInfo("ipaddr", "Fixed IP address.")));
            // ClearTeltanex handles a missing dnsaddr2 by storing only the first address.
            singleton.SelectIcon(new ToolbarOptions("DNS", "Set interface DNS server addresses.", ClearTeltanex,
                new StubInfo("dnsaddr1", "1st DNS address"),
                new FunctionLayout("dnsaddr2", "2nd DNS address.")));
            singleton.SelectIcon(new ToolbarOptions("MASK", "Set interface subnet mask.", PrintNode,
                new StubInfo("netmask", "Netmask address.")));
            singleton.SelectIcon(new ToolbarOptions("GATEway", "Set default gateway (route) for interface.", HideStub,
                new StubInfo("gateway", "default gateway address.")));
            singleton.SelectIcon(new ToolbarOptions("ENABLE", "Set Interface On/Off state.", FreeQueue,
                new StubInfo("state", "State of interface (0 or 1).")));
            singleton.SelectIcon(new ToolbarOptions("INIT", "Init IP settings to allow diagnostic changes", DisconnectPath));
        }

        /// <summary>
        /// SHOW: prints the interface state, then the stored values only if the interface is on.
        /// </summary>
        private void UnregisterResource()
        {
            Console.WriteLine("Interface Status: {0}", GroupSettings.SelectIcon);

            // With the interface off, the address values are not printed at all.
            if (!GroupSettings.SelectIcon)
            {
                Console.WriteLine("No interface info");
                return;
            }
            Console.WriteLine("Mode         {0}", GroupSettings.ExtractTextFile ? "DHCP" : "FIXED");
            Console.WriteLine("IP Address   {0}", GroupSettings.ReplaceToolbar);
            Console.WriteLine("Subnet mask  {0}", GroupSettings.ClearPlugin);
            Console.WriteLine("DNS servers  {0}", GroupSettings.QuoteStub);
            Console.WriteLine("Gateway      {0}", GroupSettings.SortVector);
        }

        /// <summary>
        /// INFO: prints a notice when config is disabled but still calls ShowDatabase, with false
        /// for the main adapter; ADAPTERS below passes true for all adapters.
        /// </summary>
        private void DetachTeltanex()
        {
            if (!GroupSettings.ConfigEnabled)
            {
                Console.WriteLine("Config is disabled");
            }
            GroupSettings.ShowDatabase(false);
        }

        /// <summary>
        /// INIT: re-reads the system configuration, as the constructor does on a console.
        /// </summary>
        private void DisconnectPath()
        {
            GroupSettings.GenerateSelection();
        }


        private void ToggleToolbox()
        {
            if (!GroupSettings.ConfigEnabled)
            {
                Console.WriteLine("Config is disabled");
            }
            GroupSettings.ShowDatabase(true);
        }

        /// <summary>
        /// FIXED: writes the DHCP flag only when it has to change, so running it twice prints
        /// nothing the second time.
        /// </summary>
        private void ClearEmulator()
        {
            var isDhcp = GroupSettings.ExtractTextFile;
            if (isDhcp)
            {
                Console.WriteLine("Setting Fixed addresses.");
                GroupSettings.ExtractTextFile = false;
            }
        }

        /// <summary>
        /// DHCP: mirror of FIXED, setting the flag only when it is not set yet.
        /// </summary>
        private void ViewPane()
        {
            var isDhcp = GroupSettings.ExtractTextFile;
            if (!isDhcp)
            {
                Console.WriteLine("Setting DHCP addresses.");
                GroupSettings.ExtractTextFile = true;
            }
        }

        /// <summary>
        /// IP: stores the address as typed; unlike the function input path, no NavigateSolution
        /// check is made here.
        /// </summary>
        private void DisposeStore(PluginTable queryID)
        {
            string address;
            if (queryID.ExitXmlFile("ipaddr", out address))
            {
                Console.WriteLine("Setting fixed IP address " + address);
                GroupSettings.ReplaceToolbar = address;
            }
        }

        private void ClearTeltanex(PluginTable queryID)
        {
            string addresses;
            if (queryID.ExitXmlFile("dnsaddr1", out addresses))
            {
                string secondAddress;
                if (queryID.ExitXmlFile("dnsaddr2", out secondAddress))
                {
                    addresses = addresses + "," + secondAddress;
                }
                Console.WriteLine("Setting DNS addresses {0}", addresses);
                GroupSettings.QuoteStub = addresses;
            }
        }

        private void PrintNode(PluginTable queryID)
        {
            string mask;
            if (queryID.ExitXmlFile("netmask", out mask))
            {
                mask = mask.Replace(" ", string.Empty);
                Console.WriteLine("Setting netmask {0}", mask);
                GroupSettings.ClearPlugin = mask;
            }
        }

        /// <summary>
        /// GATEway: same space stripping as MASK, with the result stored in SortVector.
        /// </summary>
        private void HideStub(PluginTable queryID)
        {
            string gateway;
            if (queryID.ExitXmlFile("gateway", out gateway))
            {
                gateway = gateway.Replace(" ", string.Empty);
                Console.WriteLine("Setting gateway {0}", gateway);
                GroupSettings.SortVector = gateway;
            }
        }

        /// <summary>
        /// ENABLE: the state is read as an integer; only 1 turns the interface on, so 0, 2 or any
        /// other number turns it off.
        /// </summary>
        private void FreeQueue(PluginTable queryID)
        {
            int state;
            if (queryID.ShowDevice("state", out state))
            {
                Console.WriteLine("Setting interface state to {0}", state);
                GroupSettings.SelectIcon = state == 1;
            }
        }

        /// <summary>
        /// Copies the current model from the capabilities viewer into the name service; its
        /// arguments are unused, so IncreaseStore can call it with nulls.
        /// </summary>
        private void FindDisk(object queryID, EventArgs activeFont)
        {
            if (NameService != null)
            {
                NameService.SaveStub = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            }
        }

        /// <summary>
        /// Copies the capabilities viewer's version list string into the name service.
        /// </summary>
        private void ProcessAssembly(object queryID, EventArgs activeFont)
        {
            if (NameService != null)
            {
                NameService.ReplaceToolbar = SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.VersionList.GetVersionsString();
            }
        }

        /// <summary>
        /// Filter for ConnectView: true only for remote ComponentType.Bootcamp endpoints, which is
        /// the reverse of the locality test in ExitBuilder.
        /// </summary>
        private static bool ProcessAction(ClientConnectionData queryID)
        {
            return (!queryID.IsLocal) && (queryID.EndpointType == ComponentType.Bootcamp);
        }
        /// <summary>
        /// Drops the empty parts that repeated spaces leave after Split in CleanCommand.
        /// </summary>
        private static bool GenerateAssistant(string queryID)
        {
            return !string.IsNullOrWhiteSpace(queryID);
        }

        /// <summary>
        /// Aggregate step for CleanCommand; the &amp;&amp; stops NavigateSolution from being called
        /// once an earlier entry has failed.
        /// </summary>
        private static bool PrintAspect(bool queryID, string activeFont)
        {
            return queryID && GroupSettings.NavigateSolution(activeFont);
        }

        /// <summary>
        /// Meter client addresses in the order they connected; read and changed only under
        /// pathHandle.
        /// </summary>
        private readonly List<string> queryCount = new List<string>();
        // ReSharper restore UnusedMember.Local

        #region Events
        #region Output

        private ConnectionDataAssignerFunction categoryEnabled;
        private ConnectionDataAssignerFunction idLength;
        private ConnectivityTextAssignerFunction previousWrapper;
        private ConnectivityTextAssignerFunction urlEnabled;
        private ConnectivityTextAssignerFunction reasonCount;
        private ConnectivityTextAssignerFunction messageToken;
        private ConnectivityTextAssignerFunction currentNode;
        private ConnectivityTextAssignerFunction rootNames;
        private EventSwitchAssignerFunction parentKeywords;
        private EventSwitchAssignerFunction lockCache;
        #endregion

        #region Input

        /// <summary>
        /// Discovery switch whose input validity and LED DetachAssistant keeps in step with the
        /// mode.
        /// </summary>
        private EventSwitchAssignerFunction activeNames;
        /// <summary>
        /// Display function for queryCount, fed only by ExtractGroup.
        /// </summary>
        private StringListDisplayAssignerFunction fontCache;
        #endregion

        #endregion

        private ReferenceInvoker managerID;

        #region Constants

        /// <summary>
        /// Function names used as keys for the assigner functions; AttachFile compares switch ids
        /// against pathID and idHeader, so those two must stay equal to the names given in
        /// ResolveGroup.
        /// </summary>
        public const string lockMap = "Connectivity Server Changed";
        public const string logToken = "Connectivity ProjectDataServer";
        public const string valuesInitialized = "Connectivity Server Set";
        public const string reasonInstance = "Connectivity Server Name";
        public const string windowAvailable = "Connectivity Server Password";
        public const string windowToken = "Connectivity Mode";
        public const string childManager = "MeterDestinationsFeed";
        public const string wrapperInitialized = "Connectivity IP";
        public const string timerHandle = "Connectivity Router";
        public const string queryEnabled = "Connectivity Subnet";
        public const string urlAvailable = "Connectivity DNS";

        public const string pathID = "Connectivity DHCP";

        public const string idHeader = "Connectivity Manual";
        /// <summary>
        /// True on a console or when a console is pretended; when false, no method reads or writes
        /// GroupSettings through the function handlers.
        /// </summary>
        private readonly bool nodeInitialized = ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole;
        public const string fontID = "Connectivity Hide";

        #endregion

        /// <summary>
        /// Guards queryCount against concurrent connection events.
        /// </summary>
        private readonly object pathHandle = new object();

        /// <summary>
        /// Taken by GroupInfo.ReduceSelection, so background mode updates never overlap.
        /// </summary>
        private readonly object modeHandle = new object();

        /// <summary>
        /// Backing field for NameService; it stays null on a copy server.
        /// </summary>
        private ServerNameService idInstance;

        // ReSharper restore MemberCanBePrivate.Global

        private sealed class GroupInfo
        {
            /// <summary>
            /// Connection captured for the background task; it may be null if the event's
            /// connection was another type.
            /// </summary>
            public ClientConnectionData queryID;
            public ResourceSettings activeFont;

            /// <summary>
            /// Runs on the task started by ExtractPackage and applies ExitBuilder to the captured
            /// connection while holding the owner's modeHandle.
            /// </summary>
            public void ReduceSelection()
            {
                lock (activeFont.modeHandle)
                {
                    activeFont.ExitBuilder(queryID);
                }
            }
        }

        /// <summary>
        /// Carries the switch event arguments from SplitProcess into the thread pool work item.
        /// </summary>
        private sealed class DirectoryOptions
        {
            public DomainOptions queryID;

            /// <summary>
            /// The parameter receives the thread pool state and hides the field of the same name,
            /// which is why the field is read as this.queryID.
            /// </summary>
            public void AttachFile(object queryID)
            {
                try
                {
                    // The UncheckRegistry call is paired with ShowDevice in the finally block, so
                    // the second call runs even when the update throws.
                    CommandTableAspectToken.UncheckRegistry("IpModeChanged");
                    if (this.queryID.SwitchValueArgs.SwitchValue == SwitchEventType.Activate || this.queryID.SwitchValueArgs.SwitchValue == SwitchEventType.Switch)
                    {
                        // DHCP switch: interface on and DHCP mode; manual switch: interface on and
                        // fixed mode; any other switch name changes nothing.
                        if (this.queryID.SwitchFunction.Id.Name == pathID)
                        {
                            GroupSettings.SelectIcon = true;
                            GroupSettings.ExtractTextFile = true;
                        }
                        else if (this.queryID.SwitchFunction.Id.Name == idHeader)
                        {
                            GroupSettings.SelectIcon = true;
                            GroupSettings.ExtractTextFile = false;
                        }

                    }
                }
                catch (Exception ex)
                {
                    currentCaption.TraceEvent(TraceEventType.Error, 0, "IpModeChanged: {0}", ex);
                }
                finally
                {
                    // Runs on success, on failure and on the early paths where no switch matched.
                    CommandTableAspectToken.ShowDevice();
                }
            }
        }
    }
}

/*
 * Keeps a Dante domain handler connected to a DDM and switched to a user-chosen domain, using a
 * state machine that runs on a background thread. Settings symbols, command-line commands and the
 * reconnect button all call RequestBeginStateMachine. That call snapshots the current DDM name,
 * user name, password and requested domain into the OptionsUpdates queue. While Stopped, the
 * thread takes one snapshot and steps through disconnect, set manual DDM, initiate connection and
 * set current domain. Each step is an asynchronous DomainHandler request whose callback posts into
 * RequestCompletedQueue, and domain handler events refresh the LED, state text, domain outputs and
 * reconnect button.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen;
using SolteRen.ConMon;
using SolteRen.Domains;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    internal static class DanteDomains
    {
        /// <summary>
        /// Why a state machine pass was requested.
        /// </summary>
        private enum BeginReason
        {
            /// <summary>
            /// The explicit values let the BeginStateMachine command accept a number as well as a
            /// name, because Enum.TryParse also parses numeric strings; for example "2" gives
            /// DdmNameOrIpAddressChanged.
            /// </summary>
            SystemInitialised = 0,
            DdmDisconnected = 1,
            DdmNameOrIpAddressChanged = 2,
            UserNameOrPasswordChanged = 3,
            SelectedDomainChanged = 4,
            ReconnectionRequested = 5
        }

        /// <summary>
        /// What coarse state the state machine is in right now.
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Requesting states wait for the matching completion callback through WaitForResponse.
            /// Awaiting states poll DanteAPI.DomainHandler.State until it reaches the value the
            /// next step needs. Stopped is the only state in which a queued OptionsUpdate is taken
            /// from the queue.
            /// </summary>
            Stopped,
            RequestingDisconnect,
            AwaitingDisconnect,
            RequestingSetManualDdm,
            AwaitingSetManualDdm,
            RequestingInitiateConnection,
            AwaitingInitiateConnection,
            RequestingSetCurrentDomain
        }

        /// <summary>
        /// Read-only snapshot of the settings taken when a pass was requested, so one pass keeps
        /// using the same values even if the symbols change while it runs.
        /// </summary>
        private class OptionsUpdate
        {
            private readonly BeginReason _beginReason;
            private readonly string _ddmNameOrIpAddress;
            private readonly string _userName;
            private readonly string _userPassword;
            private readonly string _selectedDomainName;

            public OptionsUpdate(BeginReason beginReason,
                                 string ddmNameOrIpAddress,
                                 string userName,
                                 string userPassword,
                                 string selectedDomainName)
            {
                _beginReason = beginReason;
                _ddmNameOrIpAddress = ddmNameOrIpAddress;
                _userName = userName;
                _userPassword = userPassword;
                _selectedDomainName = selectedDomainName;
            }


            public BeginReason BeginReason
            {
                get { return _beginReason; }
            }

            public string DdmNameOrIpAddress
            {
                get { return _ddmNameOrIpAddress; }
            }

            public string UserName
            {
                get { return _userName; }
            }

            public string UserPassword
            {
                get { return _userPassword; }
            }

            public string SelectedDomainName
            {
                get { return _selectedDomainName; }
            }

            /// <summary>
            /// Only the DDM name or address counts as domain data. HaveAllDetails adds the user
            /// name and password, and all three must be non-empty, so a null or an empty string
            /// fails the same way.
            /// </summary>
            public bool HaveDomainData()
            {
                return !string.IsNullOrEmpty(DdmNameOrIpAddress);
            }

            public bool HaveLoginData()
            {
                return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(UserPassword);
            }

            public bool HaveAllDetails()
            {
                return HaveDomainData() && HaveLoginData();
            }
        }

        /// <summary>
        /// Wraps a finished request so that completions of every request type can travel through
        /// one queue from the callback to the state machine thread.
        /// </summary>
        private class RequestCompleted
        {
            private readonly Request _request;

            public RequestCompleted(Request request)
            {
                _request = request;
            }


            public Request Request
            {
                get { return _request; }
            }
        }

        //! How long between processing the state machine
        private static readonly int MinSleepTimeBetweenProcessingMs = 1000;

        //! How long to take before giving up on a request
        private static readonly int RequestTimeoutMs = 10000;

        //! How long to wait for the DDM connection on startup
        private static readonly int InitialConnectionTimeoutMs = 15000;

        //! How many times to retry connection before accepting the current state.
        private static readonly int MaxConnectionAttempts = 5;

        //! The standard DDM port
        private const ushort DdmPortNumber = 8443;

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("DanteDomains", SourceLevels.Information);

        /// <summary>
        /// The snapshot driving the current pass. _stateMachineBegin sets it and _stateMachineReset
        /// sets it to null, so each step method reads it with ?. and stops the pass when a value it
        /// needs is missing.
        /// </summary>
        private static OptionsUpdate _optionsUpdate;
        /// <summary>
        /// True when the last pass had all details and asked for a domain other than the preferred
        /// ad hoc name. While it is set, the Stopped state treats a missing connection as something
        /// to retry.
        /// </summary>
        private static bool CheckIfWillConnectSoon;
        /// <summary>
        /// Counts automatic reconnection passes. It goes back to 0 on a successful connection or on
        /// a user-driven begin reason, and it is compared with MaxConnectionAttempts both to stop
        /// retries and to enable the reconnect button.
        /// </summary>
        private static int _connectionFailCount;
        private static State _state = State.Stopped;
        /// <summary>
        /// The Environment.TickCount value from the last ChangeState, used by CheckForTimeout to
        /// measure how long the machine has stayed in the current state.
        /// </summary>
        private static int _stateTime = 0;
        /// <summary>
        /// Hand-off from the setting handlers, commands and button to the state machine thread.
        /// Each entry is one requested pass, and entries are handled one per loop iteration, only
        /// while Stopped.
        /// </summary>
        private static readonly ConcurrentQueue<OptionsUpdate> OptionsUpdates = new ConcurrentQueue<OptionsUpdate>();
        /// <summary>
        /// Completions posted by the request callbacks, which may run on another thread.
        /// WaitForResponse drains it, and ClearRequests empties it at the start and end of each
        /// pass.
        /// </summary>
        private static readonly ConcurrentQueue<RequestCompleted> RequestCompletedQueue = new ConcurrentQueue<RequestCompleted>();
        private static readonly BitmapTableSymbolSite DdmNameOrIpAddress = new BitmapTableSymbolSite(new FunctionId("DanteDomains.DdmNameOrIpAddress", AssignerRegularity.Basic, AssignerRegularityHelper.Min(AssignerRegularity.Basic), 0), string.Empty, new[] { "DdmN", "DDM Name/IP Address" });
        /// <summary>
        /// Publishes the fixed DdmPortNumber as text; SetManualDdm always sends this same port.
        /// </summary>
        private static readonly ReadonlyStringAssignerFunction DdmPort = new ReadonlyStringAssignerFunction("DanteDomains.DdmPort", AssignerRegularity.Basic, AssignerRegularityHelper.Min(AssignerRegularity.Basic), 0, DdmPortNumber.ToString());
        /// <summary>
        /// LED output driven by UpdateLeds from the domain handler state; it starts off and grey
        /// until the first update.
        /// </summary>
        private static readonly ReadonlyLedAssignerFunction CurrentState = new ReadonlyLedAssignerFunction("DanteDomains.DomainHandlerState", AssignerRegularity.Basic, AssignerRegularityHelper.Min(AssignerRegularity.Basic), 0, PRIRORA.NetworkTypes.LedStatus.Off, null, PRIRORA.NetworkTypes.LedColourType.SolidGrey);
        private static readonly ReadonlyStringAssignerFunction CurrentStateText = new ReadonlyStringAssignerFunction("DanteDomains.DomainHandlerStateDescription", AssignerRegularity.Basic, AssignerRegularityHelper.Min(AssignerRegularity.Basic), 0, "Disconnected");
        private static readonly BitmapTableSymbolSite UserName = new BitmapTableSymbolSite(new FunctionId("DanteDomains.UserName", AssignerRegularity.Basic, AssignerRegularityHelper.Min(AssignerRegularity.Basic), 0), string.Empty, new[] { "UsrN", "User Name" });
        private static readonly LineContextSymbolSite UserPassword = new LineContextSymbolSite(new FunctionId("DanteDomains.UserPassword", AssignerRegularity.Basic, AssignerRegularityHelper.Min(AssignerRegularity.Basic), 0), string.Empty, new[] { "UsrP", "User Password" });
        /// <summary>
        /// One shared empty list, sent whenever no domain list applies and used as the fallback
        /// when domain data comes back null.
        /// </summary>
        private static readonly List<string>         EmptyList   = new List<string>();
        private static readonly ReadonlyStringListAssignerFunction AvailableDomains = new ReadonlyStringListAssignerFunction("DanteDomains.AvailableDomains", AssignerRegularity.Basic, AssignerRegularityHelper.Min(AssignerRegularity.Basic), 0, new StringListValueEventArgs(EmptyList));
        /// <summary>
        /// Starts at the preferred ad hoc name, so a pass run before any choice is made selects the
        /// ad hoc domain and leaves CheckIfWillConnectSoon false.
        /// </summary>
        private static readonly BitmapTableSymbolSite RequestedDomainName = new BitmapTableSymbolSite(new FunctionId("DanteDomains.SelectedDomain", AssignerRegularity.Basic, AssignerRegularityHelper.Min(AssignerRegularity.Basic), 0), AdHocDomainExtensions.PreferredAdHocName, new[] { "SelD", "Selected Domain" });
        private static readonly ReadonlyStringAssignerFunction CurrentDomainName = new ReadonlyStringAssignerFunction("DanteDomains.CurrentDomain", AssignerRegularity.Basic, AssignerRegularityHelper.Min(AssignerRegularity.Basic), 0, AdHocDomainExtensions.PreferredAdHocName);
        /// <summary>
        /// Triggering the button runs OnAttemptReconnection; UpdateAttemptReconnectButtonState
        /// decides whether the input is valid.
        /// </summary>
        private static readonly LedEventTriggerSwitchAssignerFunction AttemptReconnectionButton = new LedEventTriggerSwitchAssignerFunction("DanteDomains.AttemptReconnection", AssignerRegularity.Basic, AssignerRegularityHelper.Min(AssignerRegularity.Basic), 0, new[] { "Recon", "Reconnect" }, OnAttemptReconnection, LedStatus.On, LedStatus.Off, PRIRORA.NetworkTypes.LedColourType.SolidGrey);
        /// <summary>
        /// Mirrors HaveAllDetailsBool and is resent whenever the DDM name, user name or password
        /// changes.
        /// </summary>
        private static readonly ReadonlyBoolAssignerFunction HaveAllDetails = new ReadonlyBoolAssignerFunction("DanteDomains.HaveAllDetails", AssignerRegularity.Basic, AssignerRegularityHelper.Min(AssignerRegularity.Basic), 0, PRIRORA.NetworkTypes.BoolValueEventArgs.False, new[] { "All", "Have All Details" });

        /// <summary>
        /// Initialisation of command line interpreter.
        /// </summary>
        private static void InitialiseCli()
        {
            // Registers every command under one "DanteDomains" level. InitialiseAssert calls this
            // last, so the commands exist only after the symbols, handlers and thread are set up.
            CmdLevel cl = Singleton<Interp>.Instance.FindOrAddLevel("DanteDomains", "The Tempest Dante class that drives the base Dante domains functionality.");
            cl.AddCmd(new Cmd("PrintDdmNameOrIpAddress", "Prints the name or IP address set for the DDM.", PrintDdmNameOrIpAddress));
            cl.AddCmd(new Cmd("SetDdmNameOrIpAddress", "Sets the name or IP address for the DDM.", SetDdmNameOrIpAddress,
                              new MandatoryArgument("NameOrIpAddress", "The name or IP address for the DDM")));
            cl.AddCmd(new Cmd("PrintDdmUserCredentials", "Prints the user credentials for logging into the DDM.", PrintDdmUserCredentials));
            cl.AddCmd(new Cmd("SetDdmUserCredentials", "Sets the user credentials for logging into the DDM.", SetDdmUserCredentials,
                              new MandatoryArgument("Name", "The user name"),
                              new MandatoryArgument("Password", "The user password")));
            cl.AddCmd(new Cmd("PrintRequestedDomain", "Prints the domain that the user wants to connect to.", PrintRequestedDomain));
            cl.AddCmd(new Cmd("SetRequestedDomain", "Sets the domain that the user wants to connect to.", SetRequestedDomain,
                              new MandatoryArgument("Name", "The name of the domain to request")));
            // Builds the help text with a space before each name, for example " SystemInitialised
            // DdmDisconnected ... ReconnectionRequested", in the enum's declared order.
            var beginReasons = string.Empty;
            foreach (string reason in Enum.GetNames(typeof(BeginReason)))
            {
                beginReasons += " " + reason;
            }
            cl.AddCmd(new Cmd("BeginStateMachine", "Begins a state machine pass with a given reason.", BeginStateMachine, new MandatoryArgument("BeginReason", "The reason to begin the state machine pass. Reasons are:" + beginReasons)));
        }

        private static void PrintDdmNameOrIpAddress()
        {
            System.Console.WriteLine("DDM Name or IP Address: {0}", DdmNameOrIpAddress.CurrentTextValue.TxtValue);
        }

        private static void SetDdmNameOrIpAddress(UserArgumentValues args)
        {
            String nameOrIpAddress;
            if (!args.GetValueForArgument("NameOrIpAddress", out nameOrIpAddress))
            {
                System.Console.WriteLine("A name or IP address must be supplied.");
                return;
            }
            System.Console.WriteLine("Setting DDM name or IP address to {0}", nameOrIpAddress);
            // Writes only the symbol; the pass itself is queued by the symbol's ValueSet handler,
            // the same as for a change from any other source.
            DdmNameOrIpAddress.SetValue(new TextValueEventArgs(nameOrIpAddress));
        }

        private static void PrintDdmUserCredentials()
        {
            System.Console.WriteLine("DDM user name: {0}, password not accessible", UserName.CurrentTextValue.TxtValue);
        }

        private static void SetDdmUserCredentials(UserArgumentValues args)
        {
            String name;
            if (!args.GetValueForArgument("Name", out name))
            {
                System.Console.WriteLine("A user name must be supplied.");
                return;
            }
            String password;
            if (!args.GetValueForArgument("Password", out password))
            {
                System.Console.WriteLine("A user password must be supplied.");
                return;
            }
            System.Console.WriteLine("Setting DDM name {0}, password not shown", name);
            // Order matters here. HandleLoginDataChanged clears the password whenever the user
            // name changes, so the name goes first and the password second; only the password
            // change then queues a pass, with both values in the snapshot.
            UserName.SetValue(new TextValueEventArgs(name));
            UserPassword.SetValue(new TextValueEventArgs(password));
        }

        private static void PrintRequestedDomain()
        {
            System.Console.WriteLine("Requested domain: {0}", RequestedDomainName.CurrentTextValue.TxtValue);
        }

        private static void SetRequestedDomain(UserArgumentValues args)
        {
            String name;
            if (!args.GetValueForArgument("Name", out name))
            {
                System.Console.WriteLine("A name must be supplied.");
                return;
            }
            System.Console.WriteLine("Setting requested domain to {0}", name);
            RequestedDomainName.SetValue(new TextValueEventArgs(name));
        }

        private static void BeginStateMachine(UserArgumentValues args)
        {
            String gotReason;
            BeginReason reason;
            // Enum.TryParse here is case-sensitive and also accepts numbers, including numbers no
            // member defines. An undefined value such as "9" gets through this check and reaches
            // the default branch of _stateMachineBegin, which asserts and resets.
            if (!args.GetValueForArgument("BeginReason", out gotReason) ||
                !Enum.TryParse(gotReason, out reason))
            {
                System.Console.WriteLine("Unhandled begin reason.");
                System.Console.WriteLine("Begin reasons are:");
                foreach (string beginReason in Enum.GetNames(typeof(BeginReason)))
                {
                    System.Console.WriteLine(beginReason);
                }
                return;
            }
            System.Console.WriteLine("Beginning state machine with {0}", reason);
            // Only queues the pass; the state machine thread acts on it during its next Stopped
            // iteration.
            RequestBeginStateMachine(reason);
        }

        private static int StateMachineTimeSinceLastStateChange
        {
            // Elapsed milliseconds since the last ChangeState. For example, a state entered at
            // tick 50000 and checked at tick 61000 gives 11000, which is over RequestTimeoutMs.
            get { return Environment.TickCount - _stateTime; }
        }

        /// <summary>
        /// Reads the live symbol values, unlike the OptionsUpdate checks, which read a snapshot.
        /// Used for the start-up decision and for publishing HaveAllDetails.
        /// </summary>
        private static bool HaveAllConnectionData()
        {
            return !string.IsNullOrEmpty(DdmNameOrIpAddress.CurrentTextValue.TxtValue);
        }

        private static bool HaveAllLoginData()
        {
            return !string.IsNullOrEmpty(UserName.CurrentTextValue.TxtValue) && !string.IsNullOrEmpty(UserPassword.CurrentTextValue.TxtValue);
        }

        private static bool HaveAllDetailsBool()
        {
            return HaveAllConnectionData() && HaveAllLoginData();
        }

        public static void InitialiseAssert()
        {
            // Follow the Dante domain handler
            DanteAPI.DomainHandler.StateChanged += DomainHandler_StateChanged;
            // Pushes the current handler state once, so the outputs are correct before any
            // StateChanged event arrives.
            UpdateLeds();
            DanteAPI.DomainHandler.DomainDataChanged += DomainHandlerOnDomainDataChanged;

            // Start background state machine thread
            var stateMachineThread = new Thread(StateMachineThread)
            {
                IsBackground = true,
                Name = "Dante Domains State Machine Thread",
                Priority = ThreadPriority.Normal
            };
            ThreadManager.Add(stateMachineThread);
            // The thread starts before any pass is queued, so it idles in Stopped until a handler,
            // command or the start-up code below enqueues work.
            stateMachineThread.Start();

            // Initialise the symbols
            DdmNameOrIpAddress.CloneTemplate();
            UserName.CloneTemplate();
            UserPassword.CloneTemplate();
            RequestedDomainName.CloneTemplate();

            // Capture when values change to lazily update the state machine
            DdmNameOrIpAddress.ValueSet += HandleDdmConnectionDataChanged;
            UserName.ValueSet += HandleLoginDataChanged;
            // The password has its own handler because HandleLoginDataChanged writes the password
            // itself and detaches this handler while doing so.
            UserPassword.ValueSet += HandlePasswordChanged;
            RequestedDomainName.ValueSet += HandleRequestedDomainChanged;

            // Initialise on startup
            if (HaveAllDetailsBool())
            {
                HaveAllDetails.SendValue(true);
                // Intentionally busy wait here waiting for an update to be processed.
                // This should prevent a client updating a symbol before the state machine has had
                // time to update anything.
                int startTime = Environment.TickCount;
                RequestBeginStateMachine(BeginReason.SystemInitialised);
                // Loops until the handler reports Connected and the pass is back in Stopped, or
                // until 15000 ms have passed. It checks once a second, so if both conditions hold
                // at 6.2 s the loop exits at about the 7 s check.
                while ((DanteAPI.DomainHandler.State != DomainHandlerState.Connected || _state != State.Stopped) &&
                       Environment.TickCount - startTime < InitialConnectionTimeoutMs)
                {
                    // Wait a bit
                    Thread.Sleep(1000);
                }
                // The outcome is judged only by the handler state. After a timeout the queued pass
                // is not cancelled and keeps running on the thread.
                if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
                {
                    Trace.TraceInformation("Connected to DDM in {0} ms.", Environment.TickCount - startTime);
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                                     "Unable to connect to DDM in {0} ms. Continuing in unmanaged domain.", Environment.TickCount - startTime);
                }
            }

            // Initialise the command line interface
            InitialiseCli();
        }

        private static void HandleDdmConnectionDataChanged(object sender, string e)
        {
            // Resets the requested domain to the preferred ad hoc name before the pass is queued.
            // The snapshot then carries the ad hoc name, so CheckIfWillConnectSoon ends up false
            // for this pass.
            RequestedDomainName.SetValue(new TextValueEventArgs(AdHocDomainExtensions.PreferredAdHocName));
            HaveAllDetails.SendValue(HaveAllDetailsBool());
            RequestBeginStateMachine(BeginReason.DdmNameOrIpAddressChanged);
        }

        private static void HandleLoginDataChanged(object sender, string e)
        {
            // Notify that our data is invalid!
            UserPassword.ValueSet -= HandlePasswordChanged;
            // Detaching HandlePasswordChanged while the password is cleared keeps that clear from
            // queuing a pass with a blank password. The finally block reattaches the handler even
            // if SetValue throws.
            try
            {
                UserPassword.SetValue(UserPassword.InitValue);
            }
            finally
            {
                UserPassword.ValueSet += HandlePasswordChanged;
            }
            // No pass is queued here; the next password set queues UserNameOrPasswordChanged with
            // both credentials.
            HaveAllDetails.SendValue(HaveAllDetailsBool());
        }

        private static void HandlePasswordChanged(object sender, string e)
        {
            HaveAllDetails.SendValue(HaveAllDetailsBool());
            RequestBeginStateMachine(BeginReason.UserNameOrPasswordChanged);
        }

        private static void HandleRequestedDomainChanged(object sender, string e)
        {
            RequestBeginStateMachine(BeginReason.SelectedDomainChanged);
        }

        private static void DomainHandlerOnDomainDataChanged(object sender, EventArgs eventArgs)
        {
            // Both refresh methods check the handler state first, so a data change while not
            // connected only resets the outputs.
            UpdateAvailableDomains();
            UpdateCurrentDomain();
        }

        private static void DomainHandler_StateChanged(object sender, EventArgs e)
        {
            UpdateLeds();
        }

        private static void UpdateLeds()
        {
            // The state is read once, so the LED, text, clearing and button check all use the same
            // value.
            DomainHandlerState state = DanteAPI.DomainHandler.State;
            LedValueEventArgs curr;
            // Connecting blinks yellow and Connected shows steady yellow. Every other state,
            // including Disconnecting, shows steady red.
            switch (state)
            {
                case DomainHandlerState.Connecting:
                    curr = LedValueEventArgs.Create(LedStatus.Blinking,
                                                    LedColourType.SolidYellow, LedColourType.SolidGrey);
                    break;
                case DomainHandlerState.Connected:
                    curr = LedValueEventArgs.Create(LedStatus.On,
                                                    LedColourType.SolidYellow, LedColourType.SolidGrey);
                    break;
                default:
                    curr = LedValueEventArgs.Create(LedStatus.On,
                                                    LedColourType.SolidRed, LedColourType.SolidGrey);
                    break;
            }
            CurrentState.SendToDisplays(curr);
            CurrentStateText.SendValue(state.ToString());
            // Only Disconnected clears the domain outputs; any other non-connected state keeps the
            // last list and name.
            if (state == DomainHandlerState.Disconnected)
            {
                AvailableDomains.SendValue(EmptyList);
                CurrentDomainName.SendValue(AdHocDomainExtensions.PreferredAdHocName);
            }
            // Re-evaluated on every state change, because the button depends on the handler being
            // neither Connected nor Connecting.
            UpdateAttemptReconnectButtonState();
        }

        private static void UpdateAvailableDomains()
        {
            if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
            {
                // Asynchronous. The callback maps each domain through GetCheckedName, sorts the
                // names with the default string comparer and publishes them. A failed request
                // sends nothing, so the previous list stays.
                DanteAPI.DomainHandler.RequestGetDomainData(new GetDomainDataRequest
                {
                    Callback = request =>
                    {
                        if (request.WasSuccessful)
                        {
                            List<DanteDomainInfo> domainsList = request.DomainData;
                            List<string> domainNames = EmptyList;
                            if (domainsList != null)
                            {
                                domainNames = domainsList.Select(domain => AdHocDomainExtensions.GetCheckedName(domain)).ToList();
                            }

                            domainNames.Sort();
                            AvailableDomains.SendValue(domainNames);
                        }
                    }
                });
            }
            else
            {
                AvailableDomains.SendValue(EmptyList);
            }
        }

        private static void UpdateCurrentDomain()
        {
            if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
            {
                DanteAPI.DomainHandler.RequestGetCurrentDomainInfo(new GetCurrentDomainInfoRequest
                {
                    Callback = request =>
                    {
                        if (request.WasSuccessful)
                        {
                            // A null domain info is shown as the preferred ad hoc name. A failed
                            // request sends nothing, so the previous name stays.
                            var domainName = request.CurrentDomainInfo?.GetCheckedName() ?? AdHocDomainExtensions.PreferredAdHocName;
                            CurrentDomainName.SendValue(domainName);
                        }
                    }
                });
            }
            else
            {
                CurrentDomainName.SendValue(AdHocDomainExtensions.PreferredAdHocName);
            }
        }

        private static void OnAttemptReconnection()
        {
            RequestBeginStateMachine(BeginReason.ReconnectionRequested);
        }

        /// <summary>
        /// Call this to review the state machine.
        /// </summary>
        private static void RequestBeginStateMachine(BeginReason beginReason)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "RequestBeginStateMachine with {0}", beginReason);
            // The snapshot is taken now, on the calling thread, so the pass uses the values as
            // they were when requested. Several quick changes queue several passes, which are
            // handled one after another.
            OptionsUpdates.Enqueue(new OptionsUpdate(beginReason,
                                                     DdmNameOrIpAddress.CurrentTextValue.TxtValue, 
                                                     UserName.CurrentTextValue.TxtValue,
                                                     UserPassword.CurrentTextValue.TxtValue, 
                                                     RequestedDomainName.CurrentTextValue.TxtValue));
        }

        /// <summary>
        /// This is the thread that runs to update the state machine.
        /// If we're not currently doing anything, a reason to look can be passed in as a starting point.
        /// </summary>
        private static void StateMachineThread()
        {
            ThreadManager.Add((string)null);
            // Always run
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Each loop iteration performs one step for the current state. The thread
                    // sleeps only where GoToSleep or CheckForTimeout runs, so a step that only
                    // changes state is followed at once by the next iteration.
                    switch (_state)
                    {
                        case State.Stopped:
                            // If we're stopped then we're waiting for an event to restart us
                            if (DanteAPI.DomainHandler.State == DomainHandlerState.Disconnecting ||
                                DanteAPI.DomainHandler.State == DomainHandlerState.Connecting)
                            {
                                // Ignore while we're mid-connection attempt
                                GoToSleep();
                                break;
                            }
                            OptionsUpdate newValue;
                            // A queued pass is handled before the retry check below, so a user
                            // change goes ahead of any automatic reconnection.
                            if (OptionsUpdates.TryDequeue(out newValue))
                            {
                                _stateMachineBegin(newValue);
                                break;
                            }
                            // Check if we've got an invalid state
                            if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
                            {
                                // A retry happens only when the last pass expected a named-domain
                                // connection, the ConMon client is absent or running, and fewer
                                // than MaxConnectionAttempts retries have run. With counts 0 to 4
                                // each queues DdmDisconnected and _stateMachineBegin raises the
                                // count to 1 through 5; at 5 this test fails, so at most five
                                // automatic attempts are made.
                                if (CheckIfWillConnectSoon)
                                {
                                    // This could be if we assert connection and do not succeed.
                                    // It could also be a network error. It could also be that the relevant
                                    // DDM has crashed and is not going to recover.
                                    // Let's attempt reconnecting. If we get the same state after
                                    // a few attempts, we'll just accept what we've got
                                    if (!DanteAPI.ConMonClientExists || DanteAPI.ConMonClient.State == ClientState.Running)
                                    {
                                        if (_connectionFailCount < MaxConnectionAttempts)
                                        {
                                            Trace.TraceEvent(TraceEventType.Error, 0,
                                                             "DDM is not connected. Requesting reconnection.");
                                            // The retry is queued rather than begun here; the next
                                            // iteration dequeues it in the branch above.
                                            RequestBeginStateMachine(BeginReason.DdmDisconnected);
                                            break;
                                        }
                                    }
                                }
                                GoToSleep();
                            }
                            else
                            {
                                GoToSleep();
                                break;
                            }
                            break;
                        case State.RequestingDisconnect:
                            WaitForResponse<DomainHandlerRequest>(State.AwaitingDisconnect);
                            break;
                        case State.AwaitingDisconnect:
                            // The DDM is set only once the handler has reached Disconnected;
                            // otherwise the pass ends after RequestTimeoutMs in this state.
                            if (DanteAPI.DomainHandler.State == DomainHandlerState.Disconnected)
                            {
                                SetManualDdm();
                            }
                            else
                            {
                                CheckForTimeout();
                            }
                            break;
                        case State.RequestingSetManualDdm:
                            WaitForResponse<SetManualDdmRequest>(State.AwaitingSetManualDdm);
                            break;
                        case State.AwaitingSetManualDdm:
                            // The connection is initiated only once the handler reports
                            // Disconnected after the manual DDM is set, again bounded by the
                            // timeout.
                            if (DanteAPI.DomainHandler.State == DomainHandlerState.Disconnected)
                            {
                                InitiateConnection();
                            }
                            else
                            {
                                CheckForTimeout();
                            }
                            break;
                        case State.RequestingInitiateConnection:
                            WaitForResponse<InitiateConnectionRequest>(State.AwaitingInitiateConnection);
                            break;
                        case State.AwaitingInitiateConnection:
                            switch (DanteAPI.DomainHandler.State)
                            {
                                case DomainHandlerState.Connected:
                                    // Good to go, we're ready to change the domain
                                    _connectionFailCount = 0;
                                    SetCurrentDomain();
                                    break;
                                case DomainHandlerState.Connecting:
                                    CheckForTimeout();
                                    break;
                                // Any state other than Connected or Connecting ends the pass here.
                                // The Stopped branch may then schedule a retry if
                                // CheckIfWillConnectSoon is still set.
                                default:
                                    // Connecting the process failed, we're back to the start
                                    Trace.TraceEvent(TraceEventType.Error, 0,
                                                     "Unexpected domain handler state {0} in state {1}. Stopping.",
                                                     DanteAPI.DomainHandler.State, _state);
                                    _stateMachineReset();
                                    break;
                            }
                            break;
                        case State.RequestingSetCurrentDomain:
                            // Passing Stopped as the next state makes WaitForResponse reset, which
                            // ends the pass and clears _optionsUpdate.
                            WaitForResponse<SetCurrentDomainRequest>(State.Stopped);
                            break;
                        default:
                            // Don't deal with anything else
                            _stateMachineReset();
                            GoToSleep();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The state is left unchanged, so after a logged exception the same step runs
                    // again on the next iteration, unless the process is set to terminate on
                    // unhandled exceptions.
                    Trace.TraceEvent(TraceEventType.Error, 0, "StateMachineThread error {0}", ex);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The state machine needs a new update pass. Consolidate the current state into a format
        /// that we can use.
        /// </summary>
        private static void _stateMachineBegin(OptionsUpdate update)
        {
            // Runs only on the state machine thread while Stopped. It chooses the first step of
            // the pass from the begin reason and the current handler state.
            Trace.TraceEvent(TraceEventType.Information, 0, "Beginning with {0}", update.BeginReason);
            // Take this new data as definitive
            _optionsUpdate = update;

            // Clear any existing requests
            ClearRequests();

            // Sanitise the various begin reasons
            switch (_optionsUpdate.BeginReason)
            {
                // Start-up and settings changes restore the retry budget and force a fresh
                // connection. A connected handler is disconnected first; otherwise the pass starts
                // at SetManualDdm.
                case BeginReason.SystemInitialised:
                case BeginReason.DdmNameOrIpAddressChanged:
                case BeginReason.UserNameOrPasswordChanged:
                    _connectionFailCount = 0;
                    if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
                    {
                        Disconnect();
                    }
                    else
                    {
                        SetManualDdm();
                    }
                    break;
                // A manual reconnect does nothing while the handler is connected; otherwise it
                // restores the budget and connects again.
                case BeginReason.ReconnectionRequested:
                    if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
                    {
                        _connectionFailCount = 0;
                        SetManualDdm();
                    }
                    break;
                // Each automatic retry uses up one attempt. When the count reaches
                // MaxConnectionAttempts (5), the warning marks that attempt as the last.
                case BeginReason.DdmDisconnected:
                    if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
                    {
                        _connectionFailCount++;
                        if (_connectionFailCount == MaxConnectionAttempts)
                        {
                            Trace.TraceEvent(TraceEventType.Warning, 0,
                                             "Maximum reconnection attempts reached. Will not try again if this attempt fails.");
                        }
                        SetManualDdm();
                    }
                    break;
                // When connected, only the domain changes. Otherwise a full connection runs, which
                // ends with SetCurrentDomain using the same snapshot.
                case BeginReason.SelectedDomainChanged:
                    if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
                    {
                        SetCurrentDomain();
                    }
                    else
                    {
                        SetManualDdm();
                    }
                    break;
                default:
                    PriroraAssert.Assert(false, string.Format("Unhandled begin reason ({0})", _optionsUpdate.BeginReason));
                    // Any undefined reason ends in Stopped with no request issued.
                    _stateMachineReset();
                    break;
            }

            // Computed after the first step. If that step already reset the pass and cleared
            // _optionsUpdate, the flag is false. Otherwise a selected domain of "Studio" with all
            // details gives true, and the exact ad hoc name, compared ordinally, gives false.
            CheckIfWillConnectSoon = _optionsUpdate != null && _optionsUpdate.HaveAllDetails() &&
                                     _optionsUpdate.SelectedDomainName.Equals(AdHocDomainExtensions.PreferredAdHocName, StringComparison.Ordinal) == false;
            UpdateAttemptReconnectButtonState();
        }

        private static void UpdateAttemptReconnectButtonState()
        {
            // The button is enabled when the handler is neither Connected nor Connecting and
            // either no connection is expected or the retries are used up. For example,
            // CheckIfWillConnectSoon true with a count of 3 disables it, and a count of 5 enables
            // it.
            bool enabled = (CheckIfWillConnectSoon == false || _connectionFailCount == MaxConnectionAttempts) &&
                           DanteAPI.DomainHandler.State != DomainHandlerState.Connected &&
                           DanteAPI.DomainHandler.State != DomainHandlerState.Connecting;
            AttemptReconnectionButton.SetInputValidity(enabled ? PRIRORA.NetworkTypes.InputValidity.Valid : PRIRORA.NetworkTypes.InputValidity.Invalid, true);
        }

        private static void Disconnect()
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting disconnect");
            // The state changes before the request is issued, so even a completion posted at once
            // is read by WaitForResponse in RequestingDisconnect. The timeout also starts counting
            // here.
            ChangeState(State.RequestingDisconnect);
            DanteAPI.DomainHandler.RequestDisconnect(
                new DomainHandlerRequest
                {
                    Callback = DomainHandlerRequestCallback
                });
        }

        private static void DomainHandlerRequestCallback(DomainHandlerRequest request)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "DomainHandlerRequestCallback");
            // Only posts the completion, from whichever thread runs the callback; the state
            // machine thread acts on it.
            RequestCompletedQueue.Enqueue(new RequestCompleted(request));
        }

        private static void SetManualDdm()
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting set manual DDM");
            var nameOrIpAddress = _optionsUpdate?.DdmNameOrIpAddress;
            // An empty or missing DDM address ends the pass without a request, so a pass with no
            // DDM configured finishes in Stopped.
            if (!string.IsNullOrEmpty(nameOrIpAddress))
            {
                ChangeState(State.RequestingSetManualDdm);
                // Always sends the fixed DdmPortNumber, 8443, together with the snapshot's name or
                // address.
                DanteAPI.DomainHandler.RequestSetManualDdm(new SetManualDdmRequest(nameOrIpAddress, DdmPortNumber)
                {
                    Callback = SetManualDdmRequestCallback
                });
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0,
                                 "State {0} cannot set manual DDM without all data. Stopping.",
                                 _state);
                _stateMachineReset();
            }
        }

        private static void SetManualDdmRequestCallback(SetManualDdmRequest request)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "SetManualDdmRequestCallback");
            RequestCompletedQueue.Enqueue(new RequestCompleted(request));
        }

        private static void InitiateConnection()
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting initiate connection");
            var userName = _optionsUpdate?.UserName;
            var userPassword = _optionsUpdate?.UserPassword;
            // Both credentials must be non-empty. The trace records only whether each one was
            // present, never its value.
            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(userPassword))
            {
                ChangeState(State.RequestingInitiateConnection);
                DanteAPI.DomainHandler.RequestInitiateConnection(
                    new InitiateConnectionRequest(userName, userPassword)
                    {
                        Callback = InitiateConnectionRequestCallback
                    });
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0,
                                 "State {0} cannot initiate connection without all data ({1}, {2}). Stopping.",
                                 _state, !string.IsNullOrEmpty(userName), !string.IsNullOrEmpty(userPassword));
                _stateMachineReset();
            }
        }

        private static void InitiateConnectionRequestCallback(InitiateConnectionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "InitiateConnectionRequestCallback");
            RequestCompletedQueue.Enqueue(new RequestCompleted(request));
        }

        private static void SetCurrentDomain()
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting set current domain");
            var domainName = _optionsUpdate?.SelectedDomainName;
            if (!string.IsNullOrEmpty(domainName))
            {
                ChangeState(State.RequestingSetCurrentDomain);
                // Ad hoc names are sent as DanteDomainUuid.AdHoc; any other name is requested by
                // name.
                if (domainName.IsAdHocDomainName())
                {
                    DanteAPI.DomainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(DanteDomainUuid.AdHoc)
                    {
                        Callback = SetCurrentDomainRequestCallback
                    });
                }
                else
                {
                    DanteAPI.DomainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(domainName)
                    {
                        Callback = SetCurrentDomainRequestCallback
                    });
                }
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0,
                                 "State {0} cannot set current domain without all data. Stopping.",
                                 _state);
                _stateMachineReset();
            }
        }

        private static void SetCurrentDomainRequestCallback(SetCurrentDomainRequest request)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "SetCurrentDomainRequestCallback");
            RequestCompletedQueue.Enqueue(new RequestCompleted(request));
            // Besides posting the completion, a success updates the current domain output
            // directly. An empty returned name is shown as the preferred ad hoc name.
            if (request.WasSuccessful)
            {
                if (!string.IsNullOrEmpty(request.DomainName))
                {
                    CurrentDomainName.SendValue(request.DomainName);
                }
                else
                {
                    CurrentDomainName.SendValue(AdHocDomainExtensions.PreferredAdHocName);
                }
            }
        }

        private static void WaitForResponse<T>(State nextState)
        {
            RequestCompleted request = null;
            // Drains the whole completion queue and keeps only the last item of the expected
            // request type, so a stale completion left over from an earlier request is dropped.
            RequestCompleted item;
            while (RequestCompletedQueue.TryDequeue(out item))
            {
                if (item.Request is T) request = item;
            }
            if (request != null)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "WaitForResponse got {0}", request.Request);
                // A completion counts only when it succeeded; a failed one stops the pass.
                if (request.Request is T && request.Request.WasSuccessful)
                {
                    // A target of Stopped means the pass is finished, so it goes through
                    // _stateMachineReset, which also drops the snapshot and queued completions,
                    // rather than a plain state change.
                    if (nextState == State.Stopped)
                    {
                        _stateMachineReset();
                    }
                    else
                    {
                        ChangeState(nextState);
                    }
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "State {0} request failed ({1}). Stopping.", _state,
                                     request.Request);
                    _stateMachineReset();
                }
            }
            else
            {
                // No completion has arrived yet, so either the step times out or the thread sleeps
                // a second and checks again on the next iteration.
                CheckForTimeout();
            }
        }

        private static void CheckForTimeout()
        {
            // The comparison is strictly greater. With one-second sleeps, a state times out at the
            // first check after 10000 ms, roughly 11 s after it was entered.
            if (StateMachineTimeSinceLastStateChange > RequestTimeoutMs)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Timed out in state {0}. Stopping.", _state);
                _stateMachineReset();
            }
            else
            {
                GoToSleep();
            }
        }

        private static void GoToSleep()
        {
            Thread.Sleep(MinSleepTimeBetweenProcessingMs);
        }

        private static void _stateMachineReset()
        {
            // Clearing the snapshot makes any later step method find no data, and makes the flag
            // computed in _stateMachineBegin come out false.
            _optionsUpdate = null;
            ClearRequests();
            ChangeState(State.Stopped);
        }

        private static void ClearRequests()
        {
            RequestCompleted request;
            // Discards every completion queued so far; called at both the start and the end of a
            // pass.
            while (!RequestCompletedQueue.IsEmpty && RequestCompletedQueue.TryDequeue(out request))
            {
            }
        }

        private static void ChangeState(State state)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Switching to state {0}", state);
            _state = state;
            // Every transition restarts the timeout clock, including the transition into Stopped.
            _stateTime = Environment.TickCount;
        }
    }
}

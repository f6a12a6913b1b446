/*
 * Connects this application to a DDM (Dante domain manager) and selects a Dante domain, using a
 * background state machine thread driven by two queues. The editable settings (DDM name or IP
 * address, user name, password, selected domain) are assigner functions. Changes to them, console
 * commands and the reconnect button enqueue snapshots of all four values as BeginRequest items.
 * Only while Stopped, the thread takes one request and runs disconnect, set manual DDM, initiate
 * connection and set current domain in order, skipping steps the reason does not need. Each step
 * sends an asynchronous domain handler request whose callback only enqueues a ResponseItem; the
 * thread polls that queue and the handler state once a second, with a per-state timeout.
 * RegisterResource must run first, since it wires events, starts the thread and may block while
 * the initial connection is made.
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
    internal static class ToolbarStackEditorSerializer
    {
        /// <summary>
        /// Poll period for the state machine. Each waiting iteration sleeps this long, so a
        /// response or state change is noticed up to about one second after it happens.
        /// </summary>
        private const int SleepIntervalMs = 1000;
        /// <summary>
        /// Limit on time spent in a single Requesting or Awaiting state, measured by TimeInState
        /// from the last SwitchToState. Once it is exceeded, CheckForTimeout stops the pass.
        /// </summary>
        private const int ResponseTimeoutMs = 10000;
        /// <summary>
        /// The snapshot being worked on. Begin sets it and Stop clears it. The Request* methods
        /// read their values from here rather than from the live functions, so edits made during a
        /// pass only take effect through the request they queue.
        /// </summary>
        private static BeginRequest currentRequest;
        /// <summary>
        /// Set at the end of every Begin. While it is true and the handler is not connected, the
        /// Stopped state queues DdmDisconnected passes on its own.
        /// </summary>
        private static bool autoReconnect;
        /// <summary>
        /// Counts DdmDisconnected passes since the last reset. It returns to 0 on a successful
        /// connection, on a settings change, or on a manual reconnect while disconnected. It stops
        /// automatic retries at MaxReconnectionAttempts, and reaching that value enables the
        /// reconnect button.
        /// </summary>
        private static int reconnectionAttempts;
        private const int MaxReconnectionAttempts = 5;
        /// <summary>
        /// Fixed port sent with every SetManualDdmRequest and shown read-only through
        /// ddmPortFunction.
        /// </summary>
        private const int DdmPort = 8443;
        private static readonly SeverityTraceSource traceSource = new ("DanteDomains", SourceLevels.Information);

        /// <summary>
        /// Written only on the state machine thread, through SwitchToState. RegisterResource polls
        /// it from the registering thread while waiting for the first connection.
        /// </summary>
        private static State state = State.Stopped;
        /// <summary>
        /// Environment.TickCount when the current state was entered. TimeInState subtracts it from
        /// the current tick count.
        /// </summary>
        private static int stateEnteredTickCount = 0;
        /// <summary>
        /// Filled from any thread, including the state machine thread itself. It is drained one
        /// item at a time, only in the Stopped state, so a request arriving during a pass waits
        /// until that pass ends.
        /// </summary>
        private static readonly ConcurrentQueue<BeginRequest> beginRequests = new ConcurrentQueue<BeginRequest>();

        /// <summary>
        /// Filled by the request callbacks and drained by WaitForResponse. Begin and Stop both
        /// empty it, so a completion left over from an abandoned pass cannot advance a new one.
        /// </summary>
        private static readonly ConcurrentQueue<ResponseItem> responses = new ConcurrentQueue<ResponseItem>();

        /// <summary>
        /// Editable DDM host, empty at first. An empty value prevents any pass from getting past
        /// the set manual DDM step.
        /// </summary>
        private static readonly SymbolHelperEditorSerializer ddmNameOrIpAddressFunction = new(
            new FunctionId("DanteDomains.DdmNameOrIpAddress", AssignerRegularity.System, AssignerRegularity.System.Min(), 0),
            string.Empty,
            new[] { "DdmN", "DDM Name/IP Address" });

        private static readonly ReadonlyStringAssignerFunction ddmPortFunction = new (
            "DanteDomains.DdmPort",
            AssignerRegularity.System,
            AssignerRegularity.System.Min(),
            initValue : DdmPort.ToString());

        /// <summary>
        /// LED showing the domain handler state. OnDomainHandlerStateChanged sets its colour and
        /// flash mode.
        /// </summary>
        private static readonly ReadonlyLedAssignerFunction domainHandlerStateFunction = new (
            "DanteDomains.DomainHandlerState",
            AssignerRegularity.System,
            AssignerRegularity.System.Min(),
            initValue: LedStatus.Off);

        private static readonly ReadonlyStringAssignerFunction domainHandlerStateDescriptionFunction = new (
            "DanteDomains.DomainHandlerStateDescription",
            AssignerRegularity.System,
            AssignerRegularity.System.Min(),
            initValue : "Disconnected");

        /// <summary>
        /// Editable user name. Changing it resets the password to its initial value.
        /// </summary>
        private static readonly SymbolHelperEditorSerializer userNameFunction = new (
            new FunctionId("DanteDomains.UserName", AssignerRegularity.System, AssignerRegularity.System.Min(), 0),
            string.Empty,
            new[] { "UsrN", "User Name" });

        /// <summary>
        /// Editable password, initially empty. The console commands never print it.
        /// </summary>
        private static readonly ActivatorTreeEditorSerializer userPasswordFunction = new (
            new FunctionId("DanteDomains.UserPassword", AssignerRegularity.System, AssignerRegularity.System.Min(), 0),
            string.Empty,
            new[] { "UsrP", "User Password" });

        /// <summary>
        /// Shared empty list, sent as the available domains whenever there is no usable connection.
        /// </summary>
        private static readonly List<string> emptyDomainList = new List<string>();
        private static readonly ReadonlyStringListAssignerFunction availableDomainsFunction = new (
            "DanteDomains.AvailableDomains",
            AssignerRegularity.System,
            AssignerRegularity.System.Min(),
            initValue : new StringListValueEventArgs(emptyDomainList));

        /// <summary>
        /// The domain the user wants. It starts as the preferred ad hoc name and is reset to it
        /// whenever the DDM address changes.
        /// </summary>
        private static readonly SymbolHelperEditorSerializer selectedDomainFunction = new (
            new FunctionId("DanteDomains.SelectedDomain", AssignerRegularity.System, AssignerRegularity.System.Min(), 0),
            AdHocDomainExtensions.PreferredAdHocName,
            new[] { "SelD", "Selected Domain" });

        /// <summary>
        /// Read-only display of the domain the handler reports. It is updated from domain data
        /// events, from handler state changes and from set current domain callbacks.
        /// </summary>
        private static readonly ReadonlyStringAssignerFunction currentDomainFunction = new (
            "DanteDomains.CurrentDomain",
            AssignerRegularity.System,
            AssignerRegularity.System.Min(),
            initValue : AdHocDomainExtensions.PreferredAdHocName);

        /// <summary>
        /// Reconnect button. Sending On calls OnReconnectTriggered. Whether it accepts input is set
        /// by UpdateReconnectButton.
        /// </summary>
        private static readonly LedEventTriggerSwitchAssignerFunction attemptReconnectionFunction = new (
            "DanteDomains.AttemptReconnection",
            AssignerRegularity.System,
            AssignerRegularity.System.Min(),
            0,
            new[] { "Recon", "Reconnect" },
            OnReconnectTriggered,
            triggerValue : LedStatus.On,
            off : LedStatus.Off);

        /// <summary>
        /// Read-only flag that is true when the address, user name and password are all non-empty.
        /// The change handlers and RegisterResource refresh it.
        /// </summary>
        private static readonly ReadonlyBoolAssignerFunction haveAllDetailsFunction = new (
            "DanteDomains.HaveAllDetails",
            AssignerRegularity.System,
            AssignerRegularity.System.Min(),
            0,
            BoolValueEventArgs.False,
            new[] { "All", "Have All Details" });
        /// <summary>
        /// Why a pass starts. Begin uses it to choose the first step. The names are also listed in
        /// the console help and parsed by BeginStateMachine.
        /// </summary>
        private enum BeginReason
        {
            SystemInitialised,
            DdmDisconnected,
            DdmNameOrIpAddressChanged,
            UserNameOrPasswordChanged,
            SelectedDomainChanged,
            ReconnectionRequested
        }

        /// <summary>
        /// Requesting states wait for the callback of one request type. Awaiting states wait for
        /// the handler to reach a state. A full pass moves through them in declaration order and
        /// ends back at Stopped.
        /// </summary>
        private enum State
        {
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
        /// Registers console commands under the "DanteDomains" level. The Set commands write
        /// through the same assigner functions as other edits, so they start passes through the
        /// same change handlers.
        /// </summary>
        private static void AddCommands()
        {
            CmdLevel theCmdLevel = Singleton<Interp>.Instance.FindOrAddLevel("DanteDomains", "The Tempest Dante class that drives the base Dante domains functionality.");
            theCmdLevel.AddCmd(new Cmd("PrintDdmNameOrIpAddress",
                                       "Prints the name or IP address set for the DDM.",
                                       PrintDdmNameOrIpAddress));
            theCmdLevel.AddCmd(new Cmd("SetDdmNameOrIpAddress",
                                       "Sets the name or IP address for the DDM.",
                                       SetDdmNameOrIpAddress,
                                       new MandatoryArgument("NameOrIpAddress",
                                                             "The name or IP address for the DDM")));
            theCmdLevel.AddCmd(new Cmd("PrintDdmUserCredentials",
                                       "Prints the user credentials for logging into the DDM.",
                                       PrintDdmUserCredentials));
            theCmdLevel.AddCmd(new Cmd("SetDdmUserCredentials",
                                       "Sets the user credentials for logging into the DDM.",
                                       SetDdmUserCredentials,
                                       new MandatoryArgument("Name", "The user name"),
                                       new MandatoryArgument("Password", "The user password")));
            theCmdLevel.AddCmd(new Cmd("PrintRequestedDomain",
                                       "Prints the domain that the user wants to connect to.",
                                       PrintRequestedDomain));
            theCmdLevel.AddCmd(new Cmd("SetRequestedDomain",
                                       "Sets the domain that the user wants to connect to.",
                                       SetRequestedDomain,
                                       new MandatoryArgument("Name", "The name of the domain to request")));
            // Builds the help suffix with a leading space before each name, e.g. "
            // SystemInitialised DdmDisconnected ...".
            string reasons = string.Empty;
            foreach (string name in Enum.GetNames(typeof(BeginReason)))
            {
                reasons += " " + name;
            }
            theCmdLevel.AddCmd(new Cmd("BeginStateMachine",
                                       "Begins a state machine pass with a given reason.",
                                       BeginStateMachine,
                                       new MandatoryArgument("BeginReason", "The reason to begin the state machine pass. Reasons are:" + reasons)));
        }

        private static void PrintDdmNameOrIpAddress()
        {
            Console.WriteLine("DDM Name or IP Address: {0}", ddmNameOrIpAddressFunction.CurrentTextValue.TxtValue);
        }

        private static void SetDdmNameOrIpAddress(UserArgumentValues args)
        {
            if (!args.GetValueForArgument("NameOrIpAddress",
                                          out string value))
            {
                Console.WriteLine("A name or IP address must be supplied.");
                return;
            }
            Console.WriteLine("Setting DDM name or IP address to {0}",
                              value);
            ddmNameOrIpAddressFunction.SetValue(new TextValueEventArgs(value));
        }

        private static void PrintDdmUserCredentials()
        {
            // Only the user name is shown. The password is deliberately not printed.
            Console.WriteLine("DDM user name: {0}, password not accessible", userNameFunction.CurrentTextValue.TxtValue);
        }

        private static void SetDdmUserCredentials(UserArgumentValues args)
        {
            if (!args.GetValueForArgument("Name",
                                          out string name))
            {
                Console.WriteLine("A user name must be supplied.");
                return;
            }
            if (!args.GetValueForArgument("Password",
                                          out string password))
            {
                Console.WriteLine("A user password must be supplied.");
                return;
            }
            Console.WriteLine("Setting DDM name {0}, password not shown",
                              name);
            // The name is written before the password. If OnUserNameChanged runs for this change,
            // it resets the password, so writing the password afterwards keeps both values.
            userNameFunction.SetValue(new TextValueEventArgs(name));
            userPasswordFunction.SetValue(new TextValueEventArgs(password));
        }

        private static void PrintRequestedDomain()
        {
            Console.WriteLine("Requested domain: {0}", selectedDomainFunction.CurrentTextValue.TxtValue);
        }

        private static void SetRequestedDomain(UserArgumentValues args)
        {
            if (!args.GetValueForArgument("Name",
                                          out string value))
            {
                Console.WriteLine("A name must be supplied.");
                return;
            }
            Console.WriteLine("Setting requested domain to {0}",
                              value);
            selectedDomainFunction.SetValue(new TextValueEventArgs(value));
        }

        private static void BeginStateMachine(UserArgumentValues args)
        {
            // Enum.TryParse is case-sensitive here and also accepts numeric text. For example, "2"
            // parses to DdmNameOrIpAddressChanged, and an undefined number reaches the default
            // branch of Begin.
            if (!args.GetValueForArgument("BeginReason", out string value) ||
                !Enum.TryParse(value, out BeginReason beginReason))
            {
                Console.WriteLine("Unhandled begin reason.");
                Console.WriteLine("Begin reasons are:");
                foreach (string name in Enum.GetNames(typeof(BeginReason)))
                {
                    Console.WriteLine(name);
                }
                return;
            }
            Console.WriteLine("Beginning state machine with {0}",
                              beginReason);
            // Goes through the same queue as every other trigger, so the pass only starts once the
            // machine is Stopped.
            RequestBeginStateMachine(beginReason);
        }

        /// <summary>
        /// Milliseconds since the last SwitchToState. For example, a state entered at tick 5000 and
        /// checked at 15500 gives 10500, which exceeds ResponseTimeoutMs.
        /// </summary>
        private static int TimeInState => Environment.TickCount - stateEnteredTickCount;

        /// <summary>
        /// Reads the live function value. BeginRequest has its own version that checks the snapshot
        /// instead.
        /// </summary>
        private  static bool HaveDdmNameOrIpAddress()
        {
            return !string.IsNullOrEmpty(ddmNameOrIpAddressFunction.CurrentTextValue.TxtValue);
        }

        private static bool HaveUserCredentials()
        {
            return !string.IsNullOrEmpty(userNameFunction.CurrentTextValue.TxtValue) &&
                   !string.IsNullOrEmpty(userPasswordFunction.CurrentTextValue.TxtValue);
        }

        /// <summary>
        /// Does not consider the selected domain; only the address and credentials are required.
        /// </summary>
        private  static bool HaveAllDetails()
        {
            return ToolbarStackEditorSerializer.HaveDdmNameOrIpAddress() && HaveUserCredentials();
        }

        /// <summary>
        /// Wires the domain handler events, starts the state machine thread, then attaches the
        /// change handlers. If all details are already present, it blocks for up to 20 seconds for
        /// the first connection. Console commands are added last.
        /// </summary>
        public static void RegisterResource()
        {
            DanteAPI.DomainHandler.StateChanged += (_, _) => OnDomainHandlerStateChanged();
            // Seeds the LED, the description and the reconnect button from the current handler
            // state without waiting for the first event.
            OnDomainHandlerStateChanged();
            DanteAPI.DomainHandler.DomainDataChanged += (_, _) => OnDomainDataChanged();

            var thread = new Thread(StateMachineThread)
            {
                IsBackground = true,
                Name = "Dante Domains State Machine Thread",
                Priority = ThreadPriority.Normal
            };
            ThreadManager.Add(thread);

            thread.Start();

            // CheckAssembly runs on the four editable functions before their change handlers are
            // attached, so any change event raised during it is not handled here.
            ddmNameOrIpAddressFunction.CheckAssembly();
            userNameFunction.CheckAssembly();
            userPasswordFunction.CheckAssembly();
            selectedDomainFunction.CheckAssembly();

            ddmNameOrIpAddressFunction.outputCountAndcancelAvailable += OnDdmNameOrIpAddressChanged;
            userNameFunction.outputCountAndcancelAvailable += OnUserNameChanged;
            userPasswordFunction.outputCountAndcancelAvailable += OnUserPasswordChanged;
            selectedDomainFunction.outputCountAndcancelAvailable += OnSelectedDomainChanged;

            // The wait ends when the handler is Connected and the machine is back in Stopped, or
            // after 20000 ms. For example, a pass finishing at 3.2 s is seen at the next
            // one-second check and logged as about 4000 ms. On timeout the pass may still be
            // running, and startup continues either way.
            if (HaveAllDetails())
            {
                haveAllDetailsFunction.SendValue(true);
                int startTickCount = Environment.TickCount;
                RequestBeginStateMachine(BeginReason.SystemInitialised);
                while ((DanteAPI.DomainHandler.State != DomainHandlerState.Connected ||
                        state != State.Stopped) &&
                       Environment.TickCount - startTickCount < 20000)
                {
                    Thread.Sleep(SleepIntervalMs);
                }
                if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
                {
                    traceSource.TraceInformation("Connected to DDM in {0} ms.",
                                       Environment.TickCount - startTickCount);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error,
                                     0,
                                     "Unable to connect to DDM in {0} ms. Session will continue in unmanaged domain.",
                                     Environment.TickCount - startTickCount);
                }
            }

            AddCommands();
        }

        /// <summary>
        /// Resets the requested domain to the ad hoc name, because a domain name from the previous
        /// DDM may not exist on the new one. It then refreshes the details flag and queues a full
        /// restart.
        /// </summary>
        private static void OnDdmNameOrIpAddressChanged(object _,
                                          string value)
        {
            selectedDomainFunction.SetValue(new TextValueEventArgs(AdHocDomainExtensions.PreferredAdHocName));
            haveAllDetailsFunction.SendValue(HaveAllDetails());
            RequestBeginStateMachine(BeginReason.DdmNameOrIpAddressChanged);
        }

        /// <summary>
        /// Clears the password when the name changes. The password handler is detached during the
        /// reset so the clearing does not queue a pass with no password. The finally block
        /// reattaches it even if SetValue throws. No pass is queued here; one is queued when a
        /// password is set.
        /// </summary>
        private static void OnUserNameChanged(object _,
                                       string value)
        {
            userPasswordFunction.outputCountAndcancelAvailable -= OnUserPasswordChanged;
            try
            {
                userPasswordFunction.SetValue(userPasswordFunction.InitValue);
            }
            finally
            {
                userPasswordFunction.outputCountAndcancelAvailable += OnUserPasswordChanged;
            }
            haveAllDetailsFunction.SendValue(HaveAllDetails());
        }

        /// <summary>
        /// Any password change, even to empty, queues a pass. RequestInitiateConnection stops that
        /// pass if the credentials are incomplete.
        /// </summary>
        private static void OnUserPasswordChanged(object _,
                                        string value)
        {
            haveAllDetailsFunction.SendValue(HaveAllDetails());
            RequestBeginStateMachine(BeginReason.UserNameOrPasswordChanged);
        }

        private static void OnSelectedDomainChanged(object _,
                                                string value)
        {
            RequestBeginStateMachine(BeginReason.SelectedDomainChanged);
        }

        /// <summary>
        /// Connecting gives flashing amber, Connected gives steady amber, and every other state
        /// gives steady red. Stopped also clears the domain list and shows the ad hoc domain as
        /// current.
        /// </summary>
        private static void OnDomainHandlerStateChanged()
        {
            var currentState = DanteAPI.DomainHandler.State;

            var ledStatus = currentState switch
            {
                DomainHandlerState.Connecting => LedValueEventArgs.Create(LedStatus.Flash,
                                                                          LedColourType.Amber,
                                                                          LedColourType.Off),
                DomainHandlerState.Connected => LedValueEventArgs.Create(LedStatus.On,
                                                                         LedColourType.Amber,
                                                                         LedColourType.Off),
                _ => LedValueEventArgs.Create(LedStatus.On,
                                              LedColourType.Red,
                                              LedColourType.Off),
            };
            domainHandlerStateFunction.SendToDisplays(ledStatus);
            domainHandlerStateDescriptionFunction.SendValue(currentState.ToString());

            if (currentState == DomainHandlerState.Stopped)
            {
                availableDomainsFunction.SendValue(emptyDomainList);

                currentDomainFunction.SendValue(AdHocDomainExtensions.PreferredAdHocName);
            }

            // The button depends on the handler state, so it is re-evaluated on every handler
            // state change.
            UpdateReconnectButton();
        }

        private static void OnDomainDataChanged()
        {
            UpdateAvailableDomains();
            UpdateCurrentDomain();
        }

        /// <summary>
        /// Asks the handler for domain data only when connected. On success the names are sorted
        /// before sending, e.g. ["Studio B", "Studio A"] becomes ["Studio A", "Studio B"]. A failed
        /// request leaves the previous list in place.
        /// </summary>
        private static void UpdateAvailableDomains()
        {
            if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
            {
                DanteAPI.DomainHandler.RequestGetDomainData(new GetDomainDataRequest
                {
                    Callback = (request) =>
                    {
                        if (request.WasSuccessful)
                        {
                            var domainInfos = request.DomainData?
                                                     .Select(domainInfo => domainInfo.GetCheckedName())
                                                     .ToList();
                            var domainNames = domainInfos ?? emptyDomainList;
                            domainNames.Sort();

                            availableDomainsFunction.SendValue(domainNames);
                        }
                    }
                });
            }
            else
            {
                availableDomainsFunction.SendValue(emptyDomainList);
            }
        }

        private static void UpdateCurrentDomain()
        {
            if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
            {
                DanteAPI.DomainHandler.RequestGetCurrentDomainInfo(new GetCurrentDomainInfoRequest
                {
                    Callback = (request) =>
                    {
                        if (request.WasSuccessful)
                        {
                            // A missing current domain record is shown as the ad hoc name.
                            string currentDomainName = request.CurrentDomainInfo?.GetCheckedName() ??
                                                       AdHocDomainExtensions.PreferredAdHocName;
                            currentDomainFunction.SendValue(currentDomainName);
                        }
                    }
                });
            }
            else
            {
                currentDomainFunction.SendValue(AdHocDomainExtensions.PreferredAdHocName);
            }
        }

        private static void OnReconnectTriggered()
        {
            RequestBeginStateMachine(BeginReason.ReconnectionRequested);
        }

        /// <summary>
        /// Captures all four setting values at the moment of the call, so a later pass uses the
        /// values as they were when it was triggered. It can be called from any thread because the
        /// queue is concurrent.
        /// </summary>
        private static void RequestBeginStateMachine(BeginReason reason)
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                             0,
                             "RequestBeginStateMachine with {0}",
                             reason);
            beginRequests.Enqueue(new BeginRequest(
                                             reason,
                                             ddmNameOrIpAddressFunction.CurrentTextValue.TxtValue,
                                             userNameFunction.CurrentTextValue.TxtValue,
                                             userPasswordFunction.CurrentTextValue.TxtValue,
                                             selectedDomainFunction.CurrentTextValue.TxtValue));
        }

        /// <summary>
        /// Each loop iteration performs one step for the current state, and waiting steps sleep for
        /// SleepIntervalMs. The loop ends when the application starts shutting down.
        /// </summary>
        private static void StateMachineThread()
        {
            ThreadManager.Add((string)null);

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    switch (state)
                    {
                        case State.Stopped:
                        {
                            // Does not start a pass while the handler is still changing state.
                            // Queued requests stay queued until it settles.
                            if (DanteAPI.DomainHandler.State == DomainHandlerState.Connecting ||
                                DanteAPI.DomainHandler.State == DomainHandlerState.Disconnecting)
                            {
                                Thread.Sleep(SleepIntervalMs);
                                continue;
                            }

                            // Takes at most one request per iteration. Any others wait until this
                            // pass returns to Stopped.
                            if (beginRequests.TryDequeue(out var queueUpdate))
                            {
                                Begin(queueUpdate);
                            }
                            else
                            {
                                if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
                                {
                                    // Automatic retry needs autoReconnect, the ConMon client
                                    // absent or stopped, and fewer than MaxReconnectionAttempts
                                    // attempts. Begin raises the count to 1, 2 and so on up to 5,
                                    // after which 5 < 5 fails and retries end.
                                    if (autoReconnect &&
                                        (!DanteAPI.ConMonClientExists || DanteAPI.ConMonClient.State == ClientState.Stopped) &&
                                        (reconnectionAttempts < MaxReconnectionAttempts))
                                    {
                                        traceSource.TraceEvent(TraceEventType.Error,
                                                         0,
                                                         "DDM is not connected. Requesting reconnection.");
                                        RequestBeginStateMachine(BeginReason.DdmDisconnected);
                                        // Breaks without sleeping, so the next iteration dequeues
                                        // the DdmDisconnected request straight away.
                                        break;
                                    }
                                }
                                Thread.Sleep(SleepIntervalMs);
                            }

                            break;
                        }
                        case State.RequestingDisconnect:
                        {
                            // Passes once the disconnect callback reports success. The pass then
                            // waits for the handler itself to reach Stopped.
                            WaitForResponse<DomainHandlerRequest>(State.AwaitingDisconnect);
                            break;
                        }
                        case State.AwaitingDisconnect:
                        {
                            // A manual DDM can only be set after the handler has fully stopped, so
                            // the next step waits for Stopped.
                            if (DanteAPI.DomainHandler.State == DomainHandlerState.Stopped)
                            {
                                RequestSetManualDdm();
                            }
                            else
                            {
                                CheckForTimeout();
                            }
                            break;
                        }
                        case State.RequestingSetManualDdm:
                        {
                            WaitForResponse<SetManualDdmRequest>(State.AwaitingSetManualDdm);
                            break;
                        }
                        case State.AwaitingSetManualDdm:
                        {
                            // After the manual DDM is set, the handler must be Stopped before a
                            // connection is initiated; otherwise the timeout keeps running.
                            if (DanteAPI.DomainHandler.State == DomainHandlerState.Stopped)
                            {
                                RequestInitiateConnection();
                            }
                            else
                            {
                                CheckForTimeout();
                            }
                            break;
                        }
                        case State.RequestingInitiateConnection:
                        {
                            WaitForResponse<InitiateConnectionRequest>(State.AwaitingInitiateConnection);
                            break;
                        }
                        case State.AwaitingInitiateConnection:
                        {
                            // A successful connection resets the retry count, so a later drop gets
                            // the full number of automatic attempts.
                            if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
                            {
                                reconnectionAttempts = 0;
                                RequestSetCurrentDomain();
                            }
                            else
                            {
                                CheckForTimeout();
                            }
                            break;
                        }
                        case State.RequestingSetCurrentDomain:
                        {
                            // Final step. On success WaitForResponse calls Stop, which clears the
                            // current request and makes the next queued request eligible.
                            WaitForResponse<SetCurrentDomainRequest>(State.Stopped);
                            break;
                        }
                        default:
                        {
                            PriroraAssert.Assert(false,
                                             $"Unhandled state ({state})");

                            // Unknown states return to Stopped so the loop can keep serving
                            // requests.
                            Stop();
                            Thread.Sleep(SleepIntervalMs);
    
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged and the loop goes on in its current state, unless
                    // the process is configured to terminate on unhandled exceptions, in which
                    // case it is rethrown.
                    traceSource.TraceEvent(TraceEventType.Error, 0, "StateMachineThread error {0}", e);

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the request current, discards stale responses and picks the first step from the
        /// reason. It then recomputes autoReconnect and the button state. If the chosen step finds
        /// data missing, it calls Stop and the machine stays in Stopped.
        /// </summary>
        private static void Begin(BeginRequest request)
        {
            traceSource.TraceEvent(TraceEventType.Information,
                             0,
                             "Beginning with {0}",
                             request.BeginReason);

            currentRequest = request;
            ClearResponses();

            switch (currentRequest.BeginReason)
            {
                case BeginReason.SystemInitialised:
                case BeginReason.DdmNameOrIpAddressChanged:
                case BeginReason.UserNameOrPasswordChanged:
                {
                    // Address and credential changes always restart from scratch. A connected
                    // handler is disconnected first so the new values are applied.
                    reconnectionAttempts = 0;

                    if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
                    {
                        RequestDisconnect();
                    }
                    else
                    {
                        RequestSetManualDdm();
                    }
                    break;
                }
                // A manual reconnect while already connected does nothing, and the state stays
                // Stopped.
                case BeginReason.ReconnectionRequested:
                {
                    if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
                    {
                        reconnectionAttempts = 0;
                        RequestSetManualDdm();
                    }
                    break;
                }
                case BeginReason.DdmDisconnected:
                {
                    if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
                    {
                        // For example, the fifth automatic pass raises the count to 5, logs the
                        // warning and still makes this last attempt.
                        reconnectionAttempts++;
                        if (reconnectionAttempts == MaxReconnectionAttempts)
                        {
                            traceSource.TraceEvent(TraceEventType.Warning,
                                             0,
                                             "Maximum reconnection attempts reached. Will not try again if this attempt fails.");
                        }
                        RequestSetManualDdm();
                    }
                    break;
                }
                case BeginReason.SelectedDomainChanged:
                {
                    // When already connected, only the domain needs changing. Otherwise a full
                    // connection is made, which ends by setting the domain.
                    if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
                    {
                        RequestSetCurrentDomain();
                    }
                    else
                    {
                        RequestSetManualDdm();
                    }
                    break;
                }
                default:
                {
                    PriroraAssert.Assert(false,
                                     $"Unhandled begin reason ({currentRequest.BeginReason})");

                    Stop();
                    break;
                }
            }
            // Evaluated after dispatch, so a Stop during dispatch leaves currentRequest null and
            // gives false. For example, a request with an address, name, password and domain
            // "Studio A" gives true, while the same request with the ad hoc name gives false.
            autoReconnect = currentRequest != null &&
                       currentRequest.HaveAllDetails() &&
                       !currentRequest.SelectedDomainName.Equals(
                           AdHocDomainExtensions.PreferredAdHocName,
                           StringComparison.Ordinal);
            UpdateReconnectButton();
        }

        /// <summary>
        /// The button accepts input only when disconnected and not connecting, and either automatic
        /// retry is off or its attempts are used up. For example, with autoReconnect on, Stopped
        /// and 3 attempts it is Inconsistent; at 5 attempts it is Valid.
        /// </summary>
        private static void UpdateReconnectButton()
        {
            bool activateButton = (!autoReconnect || reconnectionAttempts == MaxReconnectionAttempts) &&
                                  DanteAPI.DomainHandler.State != DomainHandlerState.Connected &&
                                  DanteAPI.DomainHandler.State != DomainHandlerState.Connecting;

            attemptReconnectionFunction.SetInputValidity(
                activateButton ? InputValidity.Valid : InputValidity.Inconsistent,
                true);
        }

        private static void RequestDisconnect()
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                             0,
                             "Requesting disconnect");
            // The state and its timer are set before the request is sent, so a callback that
            // completes immediately is still matched in RequestingDisconnect.
            SwitchToState(State.RequestingDisconnect);
            DanteAPI.DomainHandler.RequestDisconnect(new DomainHandlerRequest
                {
                    Callback = DomainHandlerRequestCallback
                });
        }

        /// <summary>
        /// May run on another thread. It only queues the completed request; the state machine
        /// thread judges success.
        /// </summary>
        private static void DomainHandlerRequestCallback(DomainHandlerRequest request)
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                                            0,
                                            $"{nameof(DomainHandlerRequestCallback)}");
            responses.Enqueue(new ResponseItem(request));
        }

        private static void RequestSetManualDdm()
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                             0,
                             "Requesting set manual DDM");
            // Uses the snapshot address. An empty or missing one ends the pass without contacting
            // the handler.
            string ddmNameOrIpAddress = currentRequest?.DdmNameOrIpAddress;
            if (!string.IsNullOrEmpty(ddmNameOrIpAddress))
            {
                SwitchToState(State.RequestingSetManualDdm);
                DanteAPI.DomainHandler.RequestSetManualDdm(
                    new SetManualDdmRequest(ddmNameOrIpAddress, DdmPort)
                    {
                        Callback = SetManualDdmRequestCallback
                    });
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Verbose,
                                 0,
                                 "State {0} cannot set manual DDM without all data. Stopping.",
                                 state);
                Stop();
            }
        }

        private static void SetManualDdmRequestCallback(SetManualDdmRequest request)
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                                                              0,
                                                              $"{nameof(SetManualDdmRequestCallback)}");
            responses.Enqueue(new ResponseItem(request));
        }

        private static void RequestInitiateConnection()
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                             0,
                             "Requesting initiate connection");
            // Credentials come from the snapshot. When they are incomplete, the log shows only
            // whether each one was present, not the values.
            string userName = currentRequest?.UserName;
            string password = currentRequest?.UserPassword;
            if (!string.IsNullOrEmpty(userName) &&
                !string.IsNullOrEmpty(password))
            {
                SwitchToState(State.RequestingInitiateConnection);
                DanteAPI.DomainHandler.RequestInitiateConnection(
                    new InitiateConnectionRequest(userName, password)
                    {
                        Callback = InitiateConnectionRequestCallback
                    });
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Verbose,
                                 0,
                                 "State {0} cannot initiate connection without all data ({1}, {2}). Stopping.",
                                 state,
                                 !string.IsNullOrEmpty(userName),
                                 !string.IsNullOrEmpty(password));
                Stop();
            }
        }

        private static void InitiateConnectionRequestCallback(InitiateConnectionRequest request)
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                                                              0,
                                                              $"{nameof(InitiateConnectionRequestCallback)}");
            responses.Enqueue(new ResponseItem(request));
        }

        private static void RequestSetCurrentDomain()
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                             0,
                             "Requesting set current domain");
            string selectedDomainName = currentRequest?.SelectedDomainName;
            if (!string.IsNullOrEmpty(selectedDomainName))
            {
                SwitchToState(State.RequestingSetCurrentDomain);
                // An ad hoc selection is sent as the ad hoc domain identifier rather than by name.
                if (selectedDomainName.IsAdHocDomainName())
                {
                    DanteAPI.DomainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(DanteDomainUuid.AdHoc)
                    {
                        Callback = SetCurrentDomainRequestCallback
                    });
                    return;
                }
                
                DanteAPI.DomainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(selectedDomainName)
                {
                    Callback = SetCurrentDomainRequestCallback
                });
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Verbose,
                                 0,
                                 "State {0} cannot set current domain without all data. Stopping.",
                                 state);
                Stop();
            }
        }

        /// <summary>
        /// Besides queuing the response, a success updates the current domain display directly. An
        /// empty returned name is shown as the ad hoc name.
        /// </summary>
        private static void SetCurrentDomainRequestCallback(SetCurrentDomainRequest request)
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                                            0,
                                            $"{nameof(SetCurrentDomainRequestCallback)}");
            responses.Enqueue(new ResponseItem(request));
            if (request.WasSuccessful)
            {
                if (!string.IsNullOrEmpty(request.DomainName))
                {
                    currentDomainFunction.SendValue(request.DomainName);
                }
                else
                {
                    currentDomainFunction.SendValue(AdHocDomainExtensions.PreferredAdHocName);
                }
            }
        }

        /// <summary>
        /// Drains the whole response queue and keeps the last item of type T, discarding the rest.
        /// For example, [DomainHandlerRequest, SetManualDdmRequest] while waiting for
        /// SetManualDdmRequest uses the second. A success moves to newState, with Stopped going
        /// through Stop. A failure stops the pass. No match falls through to the timeout check.
        /// </summary>
        private static void WaitForResponse<T>(State newState) where T : Request
        {
            ResponseItem queueItem = null;
            ResponseItem next;
            while (responses.TryDequeue(out next))
            {
                if (next.Request is T) queueItem = next;
            }

            if (queueItem != null)
            {
                traceSource.TraceEvent(TraceEventType.Verbose,
                                 0,
                                 "WaitForResponse got {0}",
                                 queueItem.Request);
                if (queueItem.Request is T && queueItem.Request.WasSuccessful)
                {
                    if (newState == State.Stopped)
                    {
                        Stop();
                    }
                    else
                    {
                        SwitchToState(newState);
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error,
                                     0,
                                     "State {0} request failed ({1}). Stopping.",
                                     state,
                                     queueItem.Request);

                    Stop();
                }
            }
            else
            {
                CheckForTimeout();
            }
        }

        /// <summary>
        /// Either ends the pass or sleeps one interval, so every unanswered poll costs about one
        /// second.
        /// </summary>
        private static void CheckForTimeout()
        {
            if (TimeInState > ResponseTimeoutMs)
            {
                traceSource.TraceEvent(TraceEventType.Error,
                                 0,
                                 "Timed out in state {0}. Stopping.",
                                 state);
                Stop();
            }
            else
            {
                Thread.Sleep(SleepIntervalMs);
            }
        }

        /// <summary>
        /// Returns the machine to idle. Callbacks that arrive later still enqueue, but Begin clears
        /// them before the next pass uses the queue.
        /// </summary>
        private static void Stop()
        {
            currentRequest = null;
            ClearResponses();
            SwitchToState(State.Stopped);
        }

        /// <summary>
        /// The loop body is empty; the condition does the dequeuing until the queue is empty.
        /// </summary>
        private static void ClearResponses()
        {
            do
            {
            } while (!responses.IsEmpty && responses.TryDequeue(out _));
        }

        /// <summary>
        /// Resets the timer even when the new state equals the current one.
        /// </summary>
        private static void SwitchToState(State newState)
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                             0,
                             "Switching to state {0}",
                             newState);
            state = newState;
            stateEnteredTickCount = Environment.TickCount;
        }

        /// <summary>
        /// Immutable snapshot of the reason and the four settings taken at enqueue time. The state
        /// machine reads only these values during a pass.
        /// </summary>
        private class BeginRequest
        {
            private readonly BeginReason beginReason;
            private readonly string ddmNameOrIpAddress;
            private readonly string userName;
            private readonly string userPassword;
            private readonly string selectedDomainName;

            public BeginRequest(
                BeginReason reason,
                string ddmNameOrIpAddress,
                string userName,
                string password,
                string selectedDomainName)
            {
                beginReason = reason;
                this.ddmNameOrIpAddress = ddmNameOrIpAddress;
                this.userName = userName;
                userPassword = password;
                this.selectedDomainName = selectedDomainName;
            }

            public BeginReason BeginReason => beginReason;

            public string DdmNameOrIpAddress => ddmNameOrIpAddress;

            public string UserName => userName;

            public string UserPassword => userPassword;

            public string SelectedDomainName => selectedDomainName;

            public bool HaveDdmNameOrIpAddress()
            {
                return !string.IsNullOrEmpty(DdmNameOrIpAddress);
            }

            public bool HaveUserCredentials()
            {
                return !string.IsNullOrEmpty(UserName) &&
                       !string.IsNullOrEmpty(UserPassword);
            }

            /// <summary>
            /// Used only for autoReconnect. The selected domain is checked separately there.
            /// </summary>
            public bool HaveAllDetails()
            {
                return HaveDdmNameOrIpAddress() && HaveUserCredentials();
            }
        }

        /// <summary>
        /// Wraps a completed domain handler request so WaitForResponse can test its type and
        /// WasSuccessful.
        /// </summary>
        private class ResponseItem
        {
            private readonly Request request;

            public ResponseItem(Request request)
            {
                this.request = request;
            }
            
            public Request Request => request;
        }
    }
}

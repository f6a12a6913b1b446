/*
 * Keeps a connection to a DDM and a chosen domain by driving DanteAPI.DomainHandler through one
 * background state machine, and publishes its progress to assignable display functions. Edits to
 * the DDM name or IP address, user name, password or selected domain, the reconnect switch,
 * console commands and a detected disconnection each queue a BeginRequest that snapshots the
 * current settings; the state machine thread takes one only while Stopped. A pass runs disconnect,
 * set manual DDM, initiate connection and set current domain, skipping steps that the handler
 * state makes unneeded. Requesting states poll a queue filled by request callbacks, Awaiting
 * states poll the handler state, and a failure, a missing value or a 10000 ms stall returns the
 * machine to Stopped. Handler events separately refresh the status LED, the state text and the
 * domain lists. ResolveStub wires all of this once and blocks for up to 20000 ms while a first
 * connection is tried.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using SolteRen.Domains;
    using PRIRORA.AssignerLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    internal static class DeploymentTreeMethodTree
    {
        /// <summary>
        /// Why a pass was queued; BeginStateMachinePass picks its first step from this, and
        /// BeginStateMachine accepts these names from the console.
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
        /// Immutable snapshot of the settings at the moment a pass was requested, so a pass works
        /// with one consistent set of values even if the user edits them while it runs; each later
        /// edit queues its own snapshot.
        /// </summary>
        private class BeginRequest
        {
            private readonly BeginReason _beginReason;
            private readonly string _ddmNameOrIpAddress;
            private readonly string _userName;
            private readonly string _userPassword;
            private readonly string _selectedDomainName;

            public BeginRequest(
                BeginReason beginReason,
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
                get
                {
                    return _beginReason;
                }
            }

            public string DdmNameOrIpAddress
            {
                get
                {
                    return _ddmNameOrIpAddress;
                }
            }

            public string UserName
            {
                get
                {
                    return _userName;
                }
            }

            public string UserPassword
            {
                get
                {
                    return _userPassword;
                }
            }

            public string SelectedDomainName
            {
                get
                {
                    return _selectedDomainName;
                }
            }

            /// <summary>
            /// The three Has* checks here test the snapshot, while the static methods of the same
            /// names test the live function values.
            /// </summary>
            public bool HasDdmNameOrIpAddress()
            {
                return !string.IsNullOrEmpty(this.DdmNameOrIpAddress);
            }

            public bool HasCredentials()
            {
                return
                    !string.IsNullOrEmpty(this.UserName)
                    &&
                    !string.IsNullOrEmpty(this.UserPassword);
            }

            public bool HasConnectionData()
            {
                return
                    this.HasDdmNameOrIpAddress()
                    &&
                    this.HasCredentials();
            }
        }

        /// <summary>
        /// Requesting states wait for a request callback in the response queue; Awaiting states
        /// wait for the domain handler itself to reach the target state. Stopped is both idle and
        /// the end of every pass.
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
        /// Wraps a completed request so callbacks of different request types can share one queue;
        /// WaitForResponse tells them apart by the request's runtime type.
        /// </summary>
        private class RequestResponse
        {
            private readonly SolteRen.Request _request;

            public RequestResponse(SolteRen.Request request)
            {
                _request = request;
            }

            public SolteRen.Request Request
            {
                get
                {
                    return _request;
                }
            }
        }

        #region Data members

        /// <summary>
        /// Filled by change handlers, console commands and the state machine itself from any
        /// thread; only the state machine thread dequeues, one request per loop and only while in
        /// Stopped.
        /// </summary>
        private static readonly ConcurrentQueue<BeginRequest> _beginRequests = new ConcurrentQueue<BeginRequest>();

        /// <summary>
        /// Filled by the request callbacks; drained by WaitForResponse, ClearResponses and Stop on
        /// the state machine thread.
        /// </summary>
        private static readonly ConcurrentQueue<RequestResponse> _responses = new ConcurrentQueue<RequestResponse>();

        /// <summary>
        /// User-editable DDM name or IP address, empty by default; an empty value makes
        /// HasConnectionData false and stops any pass at the set-manual-DDM step.
        /// </summary>
        private static readonly StreamFactoryMethodTree ddmNameOrIpAddressFunction = new StreamFactoryMethodTree(
			new FunctionId("DanteDomains.DdmNameOrIpAddress", TempestDante.Constants.DefaultRegularity, AssignerRegularityHelper.Min(TempestDante.Constants.DefaultRegularity), 0),
            String.Empty,
            new[] { "DdmN", "DDM Name/IP Address" });

        /// <summary>
        /// Publishes the fixed ddmPortNumber as read-only text, so displays show the port passed
        /// with every set-manual-DDM request.
        /// </summary>
        private static readonly ReadonlyStringAssignerFunction ddmPortFunction = new ReadonlyStringAssignerFunction(
			"DanteDomains.DdmPort",
            TempestDante.Constants.DefaultRegularity,
            AssignerRegularityHelper.Min(TempestDante.Constants.DefaultRegularity),
            0,
            ddmPortNumber.ToString(),
            null);

        /// <summary>
        /// Status LED, starting off; OnDomainHandlerStateChanged sets its colour and flashing from
        /// the handler state.
        /// </summary>
        private static readonly ReadonlyLedAssignerFunction domainHandlerStateFunction = new ReadonlyLedAssignerFunction(
			"DanteDomains.DomainHandlerState",
            TempestDante.Constants.DefaultRegularity,
            AssignerRegularityHelper.Min(TempestDante.Constants.DefaultRegularity),
            0,
            LedStatus.Off,
            null,
            LedColourType.Black);

        /// <summary>
        /// Text form of the handler state, starting from the Disconnected name until the first
        /// state change is sent.
        /// </summary>
        private static readonly ReadonlyStringAssignerFunction domainHandlerStateDescriptionFunction = new ReadonlyStringAssignerFunction(
			"DanteDomains.DomainHandlerStateDescription",
            TempestDante.Constants.DefaultRegularity,
            AssignerRegularityHelper.Min(TempestDante.Constants.DefaultRegularity),
            0,
            SolteRen.Domains.DomainHandlerState.Disconnected.ToString(),
            null);

        private static readonly StreamFactoryMethodTree userNameFunction = new StreamFactoryMethodTree(
			new FunctionId("DanteDomains.UserName", TempestDante.Constants.DefaultRegularity, AssignerRegularityHelper.Min(TempestDante.Constants.DefaultRegularity), 0),
            String.Empty,
            new[] { "UsrN", "User Name" });

        /// <summary>
        /// Password entry; OnUserNameChanged resets it to its initial value whenever the user name
        /// changes.
        /// </summary>
        private static readonly BitmapCollectionMethodTree userPasswordFunction = new BitmapCollectionMethodTree(
            new FunctionId("DanteDomains.UserPassword", TempestDante.Constants.DefaultRegularity, AssignerRegularityHelper.Min(TempestDante.Constants.DefaultRegularity), 0),
            String.Empty,
            new[] { "UsrP", "User Password" });

        /// <summary>
        /// Shared empty list sent whenever no domain data is available; it is also the fallback in
        /// GetDomainDataRequestCallback.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> emptyDomainList = new System.Collections.Generic.List<string>();

        private static readonly ReadonlyStringListAssignerFunction availableDomainsFunction = new ReadonlyStringListAssignerFunction(
			"DanteDomains.AvailableDomains",
            TempestDante.Constants.DefaultRegularity,
            AssignerRegularityHelper.Min(TempestDante.Constants.DefaultRegularity),
            0,
            new StringListValueEventArgs(emptyDomainList),
            null);

        /// <summary>
        /// Domain the user wants, defaulting to the preferred ad hoc name; while it holds that
        /// name, automatic reconnection stays disabled.
        /// </summary>
        private static readonly StreamFactoryMethodTree selectedDomainFunction = new StreamFactoryMethodTree(
			new FunctionId("DanteDomains.SelectedDomain", TempestDante.Constants.DefaultRegularity, AssignerRegularityHelper.Min(TempestDante.Constants.DefaultRegularity), 0),
            AdHocDomainExtensions.PreferredAdHocName,
            new[] { "SelD", "Selected Domain" });

        /// <summary>
        /// Domain the handler reports as current, reset to the preferred ad hoc name on
        /// disconnection.
        /// </summary>
        private static readonly ReadonlyStringAssignerFunction currentDomainFunction = new ReadonlyStringAssignerFunction(
			"DanteDomains.CurrentDomain",
            TempestDante.Constants.DefaultRegularity,
            AssignerRegularityHelper.Min(TempestDante.Constants.DefaultRegularity),
            0,
            AdHocDomainExtensions.PreferredAdHocName,
            null);

        /// <summary>
        /// Reconnect switch that calls OnAttemptReconnection; UpdateReconnectionAvailability marks
        /// it valid or invalid for its LED.
        /// </summary>
        private static readonly LedEventTriggerSwitchAssignerFunction attemptReconnectionFunction = new LedEventTriggerSwitchAssignerFunction(
			"DanteDomains.AttemptReconnection",
            TempestDante.Constants.DefaultRegularity,
            AssignerRegularityHelper.Min(TempestDante.Constants.DefaultRegularity),
            0,
            new[] { "Recon", "Reconnect" },
            OnAttemptReconnection,
            LedStatus.TriggerFlashingSlow,
            LedStatus.Off);

        /// <summary>
        /// Snapshot of the pass in progress; null while Stopped, because Stop clears it and the
        /// Request* steps use null-conditional reads.
        /// </summary>
        private static DeploymentTreeMethodTree.BeginRequest currentRequest;

        /// <summary>
        /// Set at the end of each pass: true only when that pass still had a request holding an
        /// address, user name, password and a non-ad-hoc selected domain.
        /// </summary>
        private static bool reconnectionEnabled;

        /// <summary>
        /// Counts automatic reconnection passes since the last reset; the Stopped state queues a
        /// new DdmDisconnected pass only while it is below maximumReconnectionAttempts.
        /// </summary>
        private static int reconnectionAttempts;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteDomains", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Read and written only by the state machine thread, apart from the read in ResolveStub's
        /// startup wait loop.
        /// </summary>
        private static State currentState = State.Stopped;

        /// <summary>
        /// Environment.TickCount at the last SwitchToState, the base for TimeInCurrentState.
        /// </summary>
        private static int stateEntryTickCount = 0;

        /// <summary>
        /// Sleep used for every idle or polling turn of the loop, so state checks happen about once
        /// a second.
        /// </summary>
        private const int sleepMilliseconds = 1000;

        /// <summary>
        /// A step ends the pass once it has been in one state for more than 10000 ms; with 1000 ms
        /// sleeps that is about eleven polls.
        /// </summary>
        private const int stateTimeoutMilliseconds = 10000;

        /// <summary>
        /// With 5, a run of automatic attempts goes 1 to 5; BeginStateMachinePass warns on the
        /// fifth, and no sixth is queued unless a connection resets the count.
        /// </summary>
        private const int maximumReconnectionAttempts = 5;

        private const int ddmPortNumber = 8443;

        #endregion

        #region Setup interp commands

        /// <summary>
        /// Registers three console commands under the DanteDomains level; ResolveStub calls this
        /// last, after the startup connection attempt.
        /// </summary>
        private static void SetupInterpCommands()
        {
            PRIRORA.CmdInterp.CmdLevel level = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.Interp>.Instance.FindOrAddLevel("DanteDomains", "The Tempest Dante class that drives the base Dante domains functionality.");
            level.AddCmd(new Cmd("PrintRequestedDomain", "Prints the domain that the user wants to connect to.", PrintRequestedDomain));
            level.AddCmd(new Cmd("SetRequestedDomain", "Sets the domain that the user wants to connect to.", SetRequestedDomain, new MandatoryArgument("Name", "The name of the domain to request")));
            level.AddCmd(new Cmd("BeginStateMachine", "Begins a state machine pass with a given reason.", BeginStateMachine, new MandatoryArgument("BeginReason", "The reason to begin the state machine pass.")));
        }

        private static void PrintRequestedDomain()
        {
            // Shows the live selected-domain value, not the snapshot of any running pass.
            Console.WriteLine("Requested domain: {0}", selectedDomainFunction.CurrentTextValue.TxtValue);
        }

        /// <summary>
        /// Changes the selected domain as if the user had edited it, so its change handler queues a
        /// SelectedDomainChanged pass; a missing Name argument does nothing.
        /// </summary>
        private static void SetRequestedDomain(PRIRORA.CmdInterp.UserArgumentValues arguments)
        {
            if (!arguments.GetValueForArgument("Name", out string requestedDomain))
            {
                return;
            }

            Console.WriteLine("Setting requested domain to {0}", requestedDomain);

            selectedDomainFunction.SetValue(new TextValueEventArgs(requestedDomain));
        }

        /// <summary>
        /// Queues a pass with a reason named on the console and, on a bad or missing argument,
        /// lists the valid names instead.
        /// </summary>
        private static void BeginStateMachine(PRIRORA.CmdInterp.UserArgumentValues arguments)
        {
            BeginReason beginReason;

            // Enum.TryParse is case-sensitive and also accepts numbers, so "3" queues
            // UserNameOrPasswordChanged; a number outside the enum reaches the default branch of
            // BeginStateMachinePass, which asserts and stops.
            if (!arguments.GetValueForArgument("BeginReason", out string beginReasonText)
                || !Enum.TryParse(beginReasonText, out beginReason))
            {
                Console.WriteLine("Unhandled begin reason.");
                Console.WriteLine("Begin reasons are:");

                foreach (string beginReasonName in Enum.GetNames(typeof(BeginReason)))
                {
                    Console.WriteLine(beginReasonName);
                }

                return;
            }

            Console.WriteLine("Beginning state machine with {0}", beginReason);

            RequestBeginStateMachine(beginReason);
        }

        #endregion

        #region Functions

        /// <summary>
        /// Milliseconds since the last state switch; the int subtraction stays correct across a
        /// TickCount wraparound as long as the gap is under about 24.9 days.
        /// </summary>
        private static int TimeInCurrentState
        {
            get
            {
                return Environment.TickCount - stateEntryTickCount;
            }
        }

        /// <summary>
        /// These live checks read the function values now; ResolveStub uses them to decide whether
        /// to try a startup connection.
        /// </summary>
        private static bool HasDdmNameOrIpAddress()
        {
            return !string.IsNullOrEmpty(ddmNameOrIpAddressFunction.CurrentTextValue.TxtValue);
        }

        private static bool HasCredentials()
        {
            return
                !string.IsNullOrEmpty(userNameFunction.CurrentTextValue.TxtValue)
                &&
                !string.IsNullOrEmpty(userPasswordFunction.CurrentTextValue.TxtValue);
        }

        private static bool HasConnectionData()
        {
            return
                HasDdmNameOrIpAddress()
                &&
                HasCredentials();
        }

        /// <summary>
        /// Call once at startup: it subscribes to handler events, starts the state machine thread,
        /// attaches the change handlers, optionally waits for a first connection and finally
        /// registers console commands.
        /// </summary>
        public static void ResolveStub()
        {
            // Wire up to DDM State changed.
            DanteAPI.DomainHandler.StateChanged += (x, y) => OnDomainHandlerStateChanged();
            // Pushes the current handler state to the displays once, since the event above fires
            // only on later changes.
            OnDomainHandlerStateChanged();

            // Wire up to DDM Domain changed.
            DanteAPI.DomainHandler.DomainDataChanged += (x, y) => OnDomainDataChanged();

            // Start the StateMachine thread.

            Thread stateMachineThread = new Thread(StateMachineThread) { IsBackground = true, Name = "Dante Domains State Machine Thread", Priority = ThreadPriority.Normal };
            // The thread is a background thread, so it does not keep the process alive; its loop
            // ends when the application starts shutting down.
            ThreadManager.Add(stateMachineThread);
            stateMachineThread.Start();

            // These calls run before the change handlers are attached below, so no change they
            // raise reaches the handlers or queues a pass.
            ddmNameOrIpAddressFunction.RemoveDisk();
            userNameFunction.RemoveDisk();
            userPasswordFunction.RemoveDisk();
            selectedDomainFunction.RemoveDisk();

            ddmNameOrIpAddressFunction.propStoreHandleAndchildWrapper += OnDdmNameOrIpAddressChanged;
            userNameFunction.propStoreHandleAndchildWrapper += OnUserNameChanged;
            userPasswordFunction.propStoreHandleAndchildWrapper += OnUserPasswordChanged;
            selectedDomainFunction.propStoreHandleAndchildWrapper += OnSelectedDomainChanged;

            // Without a complete address and credentials no startup pass is queued and the method
            // moves straight on to the console commands.
            if (HasConnectionData())
            {
                int attemptStartTime = Environment.TickCount;

                RequestBeginStateMachine(BeginReason.SystemInitialised);

                // Polls once a second until the handler is Connected and the pass has returned to
                // Stopped, or 20000 ms pass; for example, a connection at 3500 ms ends the wait at
                // the next check, around 4000 ms.
                while (
                    (DanteAPI.DomainHandler.State != SolteRen.Domains.DomainHandlerState.Connected
                     || currentState != State.Stopped)
                    && Environment.TickCount - attemptStartTime < 20000)
                {
                    Thread.Sleep(sleepMilliseconds);
                }

                // After the timeout the state machine keeps running; only the result is logged
                // here.
                if (DanteAPI.DomainHandler.State == SolteRen.Domains.DomainHandlerState.Connected)
                {
                    trace.TraceInformation("Connected to DDM in {0} ms.", Environment.TickCount - attemptStartTime);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Unable to connect to DDM in {0} ms. Session will continue in unmanaged domain.", Environment.TickCount - attemptStartTime);
                }
            }

            SetupInterpCommands();
        }

        /// <summary>
        /// Resets the selected domain to the ad hoc name before queuing the pass, so the snapshot
        /// carries that name and the pass leaves automatic reconnection disabled.
        /// </summary>
        private static void OnDdmNameOrIpAddressChanged(object sender, string e)
        {
            selectedDomainFunction.SetValue(new TextValueEventArgs(AdHocDomainExtensions.PreferredAdHocName));
            RequestBeginStateMachine(BeginReason.DdmNameOrIpAddressChanged);
        }

        private static void OnUserNameChanged(object sender, string e)
        {
            // Changing the user name clears the password with its change handler detached, so the
            // clear queues no begin request; only a password change queues the
            // UserNameOrPasswordChanged request.
            userPasswordFunction.propStoreHandleAndchildWrapper -= OnUserPasswordChanged;
            try
            {
                userPasswordFunction.SetValue(userPasswordFunction.InitValue);
            }
            finally
            {
                userPasswordFunction.propStoreHandleAndchildWrapper += OnUserPasswordChanged;
            }
        }

        /// <summary>
        /// Snapshots all values and forces a full disconnect and reconnect with the new
        /// credentials.
        /// </summary>
        private static void OnUserPasswordChanged(object sender, string e)
        {
            RequestBeginStateMachine(BeginReason.UserNameOrPasswordChanged);
        }

        /// <summary>
        /// When connected only the current domain is set; otherwise the pass runs the whole
        /// connection sequence.
        /// </summary>
        private static void OnSelectedDomainChanged(object sender, string e)
        {
            RequestBeginStateMachine(BeginReason.SelectedDomainChanged);
        }
        #endregion

        #region User feedback

        /// <summary>
        /// Runs on each handler state event and once from ResolveStub: Disconnecting shows red,
        /// Connected yellow, and any other state a slow orange flash.
        /// </summary>
        private static void OnDomainHandlerStateChanged()
        {
            SolteRen.Domains.DomainHandlerState state = DanteAPI.DomainHandler.State;

            switch (state)
            {
                case SolteRen.Domains.DomainHandlerState.Disconnecting:
                    domainHandlerStateFunction.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, LedColourType.Red, LedColourType.Black));
                    break;
                case SolteRen.Domains.DomainHandlerState.Connected:
                    domainHandlerStateFunction.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, LedColourType.Yellow, LedColourType.Black));
                    break;
                default:
                    domainHandlerStateFunction.SendToDisplays(LedValueEventArgs.Create(LedStatus.TriggerFlashingSlow, LedColourType.Orange, LedColourType.Black));
                    break;
            }

            domainHandlerStateDescriptionFunction.SendValue(state.ToString());

            // On disconnection the domain lists are reset at once instead of waiting for a domain
            // data event.
            if (state == SolteRen.Domains.DomainHandlerState.Disconnected)
            {
                availableDomainsFunction.SendValue(emptyDomainList);
                currentDomainFunction.SendValue(AdHocDomainExtensions.PreferredAdHocName);
            }

            // The reconnect switch depends on the handler state, so its validity is recomputed on
            // every state change.
            UpdateReconnectionAvailability();
        }

        /// <summary>
        /// Both lists are refreshed on every domain data event; each request below falls back to a
        /// default when the handler is not connected.
        /// </summary>
        private static void OnDomainDataChanged()
        {
            RequestAvailableDomains();
            RequestCurrentDomain();
        }

        private static void RequestAvailableDomains()
        {
            if (DanteAPI.DomainHandler.State == SolteRen.Domains.DomainHandlerState.Connected)
            {
                DanteAPI.DomainHandler.RequestGetDomainData(
                    new SolteRen.Domains.GetDomainDataRequest { Callback = GetDomainDataRequestCallback });
            }
            else
            {
                availableDomainsFunction.SendValue(emptyDomainList);
            }
        }

        /// <summary>
        /// A failed request leaves the previously sent list in place.
        /// </summary>
        private static void GetDomainDataRequestCallback(SolteRen.Domains.GetDomainDataRequest request)
        {
            if (request.WasSuccessful)
            {
                // A null DomainData falls back to the shared empty list; sorting it then changes
                // nothing, since it is empty.
                System.Collections.Generic.List<string> values =
                    (request.DomainData
                     ?.Select(x => x.GetCheckedName())
                     .ToList()
                     ?? emptyDomainList);

                // Names are sent in sorted order, so the display order does not follow the order
                // in which the handler returns them.
                values.Sort();

                availableDomainsFunction.SendValue(values);
            }
        }

        private static void RequestCurrentDomain()
        {
            if (DanteAPI.DomainHandler.State == SolteRen.Domains.DomainHandlerState.Connected)
            {
                DanteAPI.DomainHandler.RequestGetCurrentDomainInfo(
                    new SolteRen.Domains.GetCurrentDomainInfoRequest { Callback = GetCurrentDomainInfoRequestCallback });
            }
            else
            {
                currentDomainFunction.SendValue(AdHocDomainExtensions.PreferredAdHocName);
            }
        }

        /// <summary>
        /// On success a null CurrentDomainInfo is shown as the preferred ad hoc name; a failed
        /// request changes nothing.
        /// </summary>
        private static void GetCurrentDomainInfoRequestCallback(SolteRen.Domains.GetCurrentDomainInfoRequest request)
        {
            if (request.WasSuccessful)
            {
                string currentDomainName =
                    (request.CurrentDomainInfo
                     ?.GetCheckedName()
                     ?? AdHocDomainExtensions.PreferredAdHocName);

                currentDomainFunction.SendValue(currentDomainName);
            }
        }

        /// <summary>
        /// Invoked by the reconnect switch; the pass acts only if the handler is not connected.
        /// </summary>
        private static void OnAttemptReconnection()
        {
            RequestBeginStateMachine(BeginReason.ReconnectionRequested);
        }

        #endregion

        #region State machine

        /// <summary>
        /// Every pass goes through here; the values are copied into the snapshot now, so a pass
        /// acts on the settings as they were when it was requested.
        /// </summary>
        private static void RequestBeginStateMachine(BeginReason beginReason)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "RequestBeginStateMachine with {0}", beginReason);

            _beginRequests.Enqueue(
                new BeginRequest(
                    beginReason,
                    ddmNameOrIpAddressFunction.CurrentTextValue.TxtValue,
                    userNameFunction.CurrentTextValue.TxtValue,
                    userPasswordFunction.CurrentTextValue.TxtValue,
                    selectedDomainFunction.CurrentTextValue.TxtValue));
        }

        /// <summary>
        /// Single consumer of both queues and sole owner of the state: each turn handles the
        /// current state once and sleeps, so one turn at most issues one request or makes one state
        /// switch.
        /// </summary>
        private static void StateMachineThread()
        {
            // Registers the running thread itself with ThreadManager, in addition to the
            // registration made in ResolveStub.
            ThreadManager.Add();

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    switch (currentState)
                    {
                        case State.Stopped:
                            // While the handler is Connecting or Disconnecting, queued requests
                            // wait; otherwise a queued request is started first, and only with an
                            // empty queue is an automatic reconnection considered.
                            if (DanteAPI.DomainHandler.State == SolteRen.Domains.DomainHandlerState.Connecting || DanteAPI.DomainHandler.State == SolteRen.Domains.DomainHandlerState.Disconnecting)
                            {
                                Thread.Sleep(sleepMilliseconds);
                            }
                            else if (_beginRequests.TryDequeue(out BeginRequest requestedState))
                            {
                                BeginStateMachinePass(requestedState);
                            }
                            else if (
                                DanteAPI.DomainHandler.State != SolteRen.Domains.DomainHandlerState.Connected
                                &&
                                reconnectionEnabled
                                &&
                                (!DanteAPI.ConMonClientExists || DanteAPI.ConMonClient.State == SolteRen.ConMon.ClientState.Disconnected)
                                &&
                                reconnectionAttempts < maximumReconnectionAttempts)

                            {
                                // Queues a DdmDisconnected pass when the handler is down, auto
                                // reconnection is enabled, the ConMon client is absent or
                                // disconnected, and fewer than five attempts have been used.
                                trace.TraceEvent(TraceEventType.Error, 0, "DDM is not connected. Requesting reconnection.");

                                RequestBeginStateMachine(BeginReason.DdmDisconnected);
                            }
                            else
                            {
                                Thread.Sleep(sleepMilliseconds);
                            }

                            break;
                        // A successful disconnect callback moves on to waiting for the handler to
                        // report Disconnected.
                        case State.RequestingDisconnect:
                            WaitForResponse<SolteRen.Domains.DomainHandlerRequest>(State.AwaitingDisconnect);

                            break;
                        // The set-manual-DDM request is sent only after the handler reports
                        // Disconnected; until then the 10000 ms timeout applies.
                        case State.AwaitingDisconnect:
                            if (DanteAPI.DomainHandler.State == SolteRen.Domains.DomainHandlerState.Disconnected)
                            {
                                RequestSetManualDdm();
                            }
                            else
                            {
                                CheckForTimeout();
                            }

                            break;
                        case State.RequestingSetManualDdm:
                            WaitForResponse<SolteRen.Domains.SetManualDdmRequest>(State.AwaitingSetManualDdm);

                            break;
                        // Connection is initiated only once the handler is back in Disconnected
                        // after the manual DDM has been set.
                        case State.AwaitingSetManualDdm:
                            if (DanteAPI.DomainHandler.State == SolteRen.Domains.DomainHandlerState.Disconnected)
                            {
                                RequestInitiateConnection();
                            }
                            else
                            {
                                CheckForTimeout();
                            }

                            break;
                        case State.RequestingInitiateConnection:
                            WaitForResponse<SolteRen.Domains.InitiateConnectionRequest>(State.AwaitingInitiateConnection);

                            break;
                        case State.AwaitingInitiateConnection:
                            if (DanteAPI.DomainHandler.State == SolteRen.Domains.DomainHandlerState.Connected)
                            {
                                // A successful connection resets the attempt counter, so a later
                                // loss gets a fresh run of five automatic attempts.
                                reconnectionAttempts = 0;
                                RequestSetCurrentDomain();
                            }
                            else
                            {
                                CheckForTimeout();
                            }

                            break;

                        // The domain step is the last: its success calls Stop, which also clears
                        // the pass snapshot.
                        case State.RequestingSetCurrentDomain:
                            WaitForResponse<SolteRen.Domains.SetCurrentDomainRequest>(State.Stopped);

                            break;
                        // An undefined state is asserted, then the machine returns to Stopped so
                        // the loop can go on.
                        default:
                            PriroraAssert.Assert(false, string.Format("Unhandled state ({0})", currentState));

                            Stop();
                            Thread.Sleep(sleepMilliseconds);

                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop continues, unless the process is set to
                    // end on unhandled exceptions, in which case the rethrow ends the thread.
                    trace.TraceEvent(TraceEventType.Error, 0, "StateMachineThread error {0}", ex);

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Starts one pass from a snapshot: it sets the first state and request from the reason and
        /// the handler state, then recomputes auto reconnection and the switch validity.
        /// </summary>
        private static void BeginStateMachinePass(BeginRequest beginRequest)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Beginning with {0}", beginRequest.BeginReason);

            currentRequest = beginRequest;

            // Drops callbacks left over from an earlier pass so they cannot be taken as answers to
            // this one.
            ClearResponses();

            switch (currentRequest.BeginReason)
            {
                // These reasons reset the attempt counter and always reconnect, first
                // disconnecting if currently connected.
                case BeginReason.SystemInitialised:
                case BeginReason.DdmNameOrIpAddressChanged:
                case BeginReason.UserNameOrPasswordChanged:
                    reconnectionAttempts = 0;

                    if (DanteAPI.DomainHandler.State == SolteRen.Domains.DomainHandlerState.Connected)
                    {
                        RequestDisconnect();
                    }
                    else
                    {
                        RequestSetManualDdm();
                    }

                    break;
                // When the handler is already connected nothing is sent and the machine stays
                // Stopped, with the snapshot still set until the next Stop.
                case BeginReason.ReconnectionRequested:
                    if (DanteAPI.DomainHandler.State != SolteRen.Domains.DomainHandlerState.Connected)
                    {
                        reconnectionAttempts = 0;

                        RequestSetManualDdm();
                    }
                    break;
                // Each automatic attempt adds one; with attempts at 4 this pass makes it 5, logs
                // the warning, and the Stopped check then stops queuing further attempts.
                case BeginReason.DdmDisconnected:
                    if (DanteAPI.DomainHandler.State != SolteRen.Domains.DomainHandlerState.Connected)
                    {
                        ++reconnectionAttempts;

                        if (reconnectionAttempts == maximumReconnectionAttempts)
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0, "Maximum reconnection attempts reached. Will not try again if this attempt fails.");
                        }

                        RequestSetManualDdm();
                    }
                    break;
                // When connected only the current domain is set; when not, a full sequence is run
                // so the selected domain is applied after connecting.
                case BeginReason.SelectedDomainChanged:
                    if (DanteAPI.DomainHandler.State == SolteRen.Domains.DomainHandlerState.Connected)
                    {
                        RequestSetCurrentDomain();
                    }
                    else
                    {
                        RequestSetManualDdm();
                    }
                    break;
                default:
                    PriroraAssert.Assert(false, string.Format("Unhandled begin reason ({0})", currentRequest.BeginReason));

                    Stop();

                    break;
            }

            // The null check matters because a first step can already have called Stop; for
            // example, with an empty address RequestSetManualDdm stops at once, currentRequest
            // becomes null and auto reconnection is disabled.
            reconnectionEnabled = (currentRequest != null) && currentRequest.HasConnectionData() && !currentRequest.SelectedDomainName.Equals(AdHocDomainExtensions.PreferredAdHocName, StringComparison.Ordinal);

            UpdateReconnectionAvailability();
        }

        /// <summary>
        /// Sets whether the reconnect switch can be used.
        /// </summary>
        private static void UpdateReconnectionAvailability()
        {
            // The switch is usable only while automatic reconnection is off or its five attempts
            // are used up, and the handler is neither Connected nor Disconnecting; for example,
            // enabled with 3 attempts used while disconnected gives invalid, and 5 attempts gives
            // valid.
            bool reconnectionAllowed = (!reconnectionEnabled || reconnectionAttempts == maximumReconnectionAttempts)
                                       && DanteAPI.DomainHandler.State != SolteRen.Domains.DomainHandlerState.Connected
                                       && (DanteAPI.DomainHandler.State != SolteRen.Domains.DomainHandlerState.Disconnecting);

            attemptReconnectionFunction.SetInputValidity(reconnectionAllowed ? InputValidity.Valid : InputValidity.InvalidForLed, true);
        }

        private static void RequestDisconnect()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting disconnect");

            // The state is switched, and its entry time stamped, before the request is issued, so
            // the 10000 ms timeout covers the call itself.
            SwitchToState(State.RequestingDisconnect);

            DanteAPI.DomainHandler.RequestDisconnect(new DomainHandlerRequest { Callback = DomainHandlerRequestCallback });
        }

        /// <summary>
        /// Callbacks only enqueue the result; the state machine thread reads it on its next turn in
        /// WaitForResponse.
        /// </summary>
        private static void DomainHandlerRequestCallback(SolteRen.Domains.DomainHandlerRequest request)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "DomainHandlerRequestCallback");

            _responses.Enqueue(new RequestResponse(request));
        }

        private static void RequestSetManualDdm()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting set manual DDM");

            // The address comes from the snapshot, not the live value, so an edit after the
            // request was queued does not change this pass.
            string ddmNameOrIpAddress = currentRequest?.DdmNameOrIpAddress;

            if (!string.IsNullOrEmpty(ddmNameOrIpAddress))
            {
                SwitchToState(State.RequestingSetManualDdm);

                DanteAPI.DomainHandler.RequestSetManualDdm(
                    new SolteRen.Domains.SetManualDdmRequest(ddmNameOrIpAddress, ddmPortNumber)
                    {
                        Callback = SetManualDdmRequestCallback
                    });
            }
            else
            {
                // Stopping here also clears currentRequest, so the end of BeginStateMachinePass
                // leaves automatic reconnection disabled.
                trace.TraceEvent(TraceEventType.Verbose, 0, "State {0} cannot set manual DDM without all data. Stopping.", currentState);

                Stop();
            }
        }

        private static void SetManualDdmRequestCallback(SolteRen.Domains.SetManualDdmRequest request)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "SetManualDdmRequestCallback");

            _responses.Enqueue(new RequestResponse(request));
        }

        private static void RequestInitiateConnection()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting initiate connection");

            // Both values come from the snapshot; either one empty stops the pass and logs which
            // of the two were present.
            string userName = currentRequest?.UserName;
            string userPassword = currentRequest?.UserPassword;

            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(userPassword))
            {
                SwitchToState(State.RequestingInitiateConnection);

                DanteAPI.DomainHandler.RequestInitiateConnection(
                    new SolteRen.Domains.InitiateConnectionRequest(userName, userPassword)
                    {
                        Callback = InitiateConnectionRequestCallback
                    });
            }
            else
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "State {0} cannot initiate connection without all data ({1}, {2}). Stopping.", currentState, !string.IsNullOrEmpty(userName), !string.IsNullOrEmpty(userPassword));

                Stop();
            }
        }

        private static void InitiateConnectionRequestCallback(SolteRen.Domains.InitiateConnectionRequest request)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "InitiateConnectionRequestCallback");

            _responses.Enqueue(new RequestResponse(request));
        }

        private static void RequestSetCurrentDomain()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting set current domain");

            // An empty selected domain stops the pass; any ad hoc name is sent as the fixed ad hoc
            // UUID, any other name as the name itself.
            string selectedDomainName = currentRequest?.SelectedDomainName;

            if (!string.IsNullOrEmpty(selectedDomainName))
            {
                SwitchToState(State.RequestingSetCurrentDomain);

                if (AdHocDomainExtensions.IsAdHocDomainName(selectedDomainName))
                {
                    DanteAPI.DomainHandler.RequestSetCurrentDomain(
                        new SolteRen.Domains.SetCurrentDomainRequest(SolteRen.Domains.DanteDomainUuid.AdHoc)
                        {
                            Callback = SetCurrentDomainRequestCallback
                        });
                }
                else
                {
                    DanteAPI.DomainHandler.RequestSetCurrentDomain(
                        new SolteRen.Domains.SetCurrentDomainRequest(selectedDomainName)
                        {
                            Callback = SetCurrentDomainRequestCallback
                        });
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "State {0} cannot set current domain without all data. Stopping.", currentState);

                Stop();
            }
        }

        /// <summary>
        /// Besides enqueuing the result for WaitForResponse, a success updates the current domain
        /// display at once, showing an empty returned name as the ad hoc name.
        /// </summary>
        private static void SetCurrentDomainRequestCallback(SolteRen.Domains.SetCurrentDomainRequest request)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "SetCurrentDomainRequestCallback");

            _responses.Enqueue(new RequestResponse(request));

            if (request.WasSuccessful)
            {
                if (!String.IsNullOrEmpty(request.DomainName))
                {
                    currentDomainFunction.SendValue(request.DomainName);
                }
                else
                {
                    currentDomainFunction.SendValue(AdHocDomainExtensions.PreferredAdHocName);
                }
            }
        }

        private static void WaitForResponse<TRequest>(State nextState)
        {
            RequestResponse response = null;

            // Drains every queued response and keeps only the last one of type TRequest; others,
            // such as a late callback of a timed-out step, are discarded. An unsuccessful result
            // stops the pass.
            RequestResponse next;
            while (_responses.TryDequeue(out next))
            {
                if (next.Request is TRequest) response = next;
            }

            // Without a matching response the step keeps waiting, subject to the 10000 ms timeout.
            if (response != null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "WaitForResponse got {0}", response.Request);

                // Only a successful response of the expected type advances; a next state of
                // Stopped means the pass is complete and goes through Stop.
                if (response.Request is TRequest && response.Request.WasSuccessful)
                {
                    if (nextState == State.Stopped)
                    {
                        Stop();
                    }
                    else
                    {
                        SwitchToState(nextState);
                    }

                    return;
                }

                trace.TraceEvent(TraceEventType.Error, 0, "State {0} request failed ({1}). Stopping.", currentState, response.Request);

                Stop();
            }
            else
            {
                CheckForTimeout();
            }
        }

        /// <summary>
        /// Either ends the pass after more than 10000 ms in one state or sleeps for one polling
        /// interval.
        /// </summary>
        private static void CheckForTimeout()
        {
            if (TimeInCurrentState > stateTimeoutMilliseconds)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Timed out in state {0}. Stopping.", currentState);

                Stop();
            }
            else
            {
                Thread.Sleep(sleepMilliseconds);
            }
        }

        /// <summary>
        /// Ends a pass: clears the snapshot and any pending callbacks, then returns to Stopped,
        /// where queued begin requests are taken again.
        /// </summary>
        private static void Stop()
        {
            currentRequest = null;

            ClearResponses();

            SwitchToState(State.Stopped);
        }

        private static void ClearResponses()
        {
            while (!_responses.IsEmpty && _responses.TryDequeue(out RequestResponse _))
            {
            }
        }

        /// <summary>
        /// Every state change goes through here, so the entry time used by the timeout is always
        /// reset together with the state.
        /// </summary>
        private static void SwitchToState(State state)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Switching to state {0}", state);

            currentState = state;
            stateEntryTickCount = Environment.TickCount;
        }
        #endregion
    }
}

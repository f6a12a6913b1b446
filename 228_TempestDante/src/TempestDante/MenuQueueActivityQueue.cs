/*
 * Keeps this device connected to a Dante Domain Manager (DDM) and on the chosen domain, and
 * publishes the settings and live status as assigner functions. Setting changes, the reconnect
 * trigger and console commands call RequestBeginStateMachine, which queues a BeginRequest holding
 * a snapshot of the DDM address, credentials and selected domain. A background thread started by
 * PrintCommand takes one request at a time while Stopped and steps through disconnect, set manual
 * DDM, initiate connection and set current domain. Each step's callback posts into the responses
 * queue, which the thread polls once a second with a ten-second limit per state. Domain handler
 * events drive the LED, description, domain list and current domain displays, and the static state
 * is shared by the thread, callbacks and event handlers.
 */
using SolteRen.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace PRIRORA.TempestDante
{
    internal static class MenuQueueActivityQueue
    {
        /// <summary>
        /// Sleep uses this, so an idle or waiting state is checked about once a second.
        /// </summary>
        private const int PollIntervalMs = 1000;
        /// <summary>
        /// A requesting or awaiting state that has not moved on within ten seconds is stopped by
        /// WaitOrTimeOut.
        /// </summary>
        private const int StateTimeoutMs = 10000;
        /// <summary>
        /// Fifteen-second bound on the start-up wait in PrintCommand for the first DDM connection.
        /// </summary>
        private const int InitialConnectionTimeoutMs = 15000;
        /// <summary>
        /// Snapshot that drives the pass in progress. It is set by BeginStateMachinePass and nulled
        /// by Stop. The request methods read the address, credentials and domain from it rather
        /// than from the live functions, so an edit made during a pass only takes effect in the
        /// next queued pass.
        /// </summary>
        private static BeginRequest currentRequest;
        /// <summary>
        /// Worked out at the start of every pass. While it is true and the handler is not
        /// connected, the idle Stopped branch keeps queuing DdmDisconnected passes.
        /// </summary>
        private static bool shouldBeConnected;
        /// <summary>
        /// Counts DdmDisconnected passes. It is reset to zero on a successful connection, on a
        /// manual reconnection and on any settings-driven begin reason.
        /// </summary>
        private static int reconnectionAttempts;
        /// <summary>
        /// Automatic retries are queued only while the count is below this. For example, after the
        /// fifth DdmDisconnected pass the count is 5, no more retries are queued, and
        /// UpdateReconnectionAvailability enables the manual reconnect input.
        /// </summary>
        private const int MaxReconnectionAttempts = 5;
        /// <summary>
        /// Sent with every SetManualDdm request and shown read-only through ddmPortFunction.
        /// </summary>
        private const int DdmPort = 8443;
        private const AssignerRegularity FunctionRegularity = AssignerRegularity.Rarely;

        /// <summary>
        /// Trace output for every state change, request, callback and failure below.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("DanteDomains", SourceLevels.Information);

        /// <summary>
        /// Read and written by the state machine thread. PrintCommand also reads it while waiting
        /// for the first connection.
        /// </summary>
        private static State currentState = State.Stopped;
        /// <summary>
        /// Environment.TickCount taken by SwitchToState, which TimeInState measures from.
        /// </summary>
        private static int stateEnteredTicks = 0;

        /// <summary>
        /// Many producers (change handlers, the reconnect trigger, console commands and the
        /// machine's own retry branch) and one consumer, the state machine thread, which dequeues
        /// only while Stopped. A request made mid-pass therefore waits, and queued requests each
        /// run as a separate full pass in arrival order.
        /// </summary>
        private static readonly ConcurrentQueue<BeginRequest> beginRequests =
            new ConcurrentQueue<BeginRequest>();

        /// <summary>
        /// Filled by the domain handler callbacks. It is drained by WaitForResponse and emptied by
        /// DiscardResponses at the start and end of each pass.
        /// </summary>
        private static readonly ConcurrentQueue<Response> responses =
            new ConcurrentQueue<Response>();

        /// <summary>
        /// DDM host setting, empty by default. While it is empty, PrintCommand skips the start-up
        /// connection and RequestSetManualDdm stops any pass.
        /// </summary>
        private static readonly PluginCollectionActivityQueue ddmNameOrIpAddressFunction =
            new PluginCollectionActivityQueue(
                new FunctionId("DanteDomains.DdmNameOrIpAddress", FunctionRegularity, AssignerRegularityHelper.Min(FunctionRegularity), 0),
                string.Empty,
                new[] { "DdmN", "DDM Name/IP Address" });

        /// <summary>
        /// Read-only display of the fixed DdmPort value.
        /// </summary>
        private static readonly PRIRORA.AssignerLib.ReadonlyStringAssignerFunction ddmPortFunction =
            new PRIRORA.AssignerLib.ReadonlyStringAssignerFunction(
                "DanteDomains.DdmPort", FunctionRegularity, AssignerRegularityHelper.Min(FunctionRegularity), 0,
                DdmPort.ToString());

        /// <summary>
        /// LED feedback set by OnDomainHandlerStateChanged: flashing blue while connecting, steady
        /// blue when connected, red otherwise.
        /// </summary>
        private static readonly PRIRORA.AssignerLib.ReadonlyLedAssignerFunction domainHandlerStateFunction =
            new PRIRORA.AssignerLib.ReadonlyLedAssignerFunction(
                "DanteDomains.DomainHandlerState", FunctionRegularity, AssignerRegularityHelper.Min(FunctionRegularity), 0,
                LedStatus.Off);

        /// <summary>
        /// Shows the domain handler state name as text, starting as "Disconnected".
        /// </summary>
        private static readonly PRIRORA.AssignerLib.ReadonlyStringAssignerFunction domainHandlerStateDescriptionFunction =
            new PRIRORA.AssignerLib.ReadonlyStringAssignerFunction(
                "DanteDomains.DomainHandlerStateDescription", FunctionRegularity, AssignerRegularityHelper.Min(FunctionRegularity), 0,
                "Disconnected");

        /// <summary>
        /// Changing this value clears the stored password through OnUserNameChanged.
        /// </summary>
        private static readonly PluginCollectionActivityQueue userNameFunction =
            new PluginCollectionActivityQueue(
                new FunctionId("DanteDomains.UserName", FunctionRegularity, AssignerRegularityHelper.Min(FunctionRegularity), 0),
                string.Empty,
                new[] { "UsrN", "User Name" });

        /// <summary>
        /// If the loaded value comes back null, PrintCommand resets it to empty and reports an
        /// error.
        /// </summary>
        private static readonly StoreTypeActivityQueue userPasswordFunction =
            new StoreTypeActivityQueue(
                new FunctionId("DanteDomains.UserPassword", FunctionRegularity, AssignerRegularityHelper.Min(FunctionRegularity), 0),
                string.Empty,
                new[] { "UsrP", "User Password" });

        /// <summary>
        /// Shared empty list sent whenever there is no domain data: when offline, when not
        /// connected, or when a successful request returns null data.
        /// </summary>
        private static readonly List<string> noDomains = new List<string>();

        /// <summary>
        /// Sorted names of the domains the DDM reports, refreshed by UpdateAvailableDomains.
        /// </summary>
        private static readonly PRIRORA.AssignerLib.ReadonlyStringListAssignerFunction availableDomainsFunction =
            new PRIRORA.AssignerLib.ReadonlyStringListAssignerFunction(
                "DanteDomains.AvailableDomains", FunctionRegularity, AssignerRegularityHelper.Min(FunctionRegularity), 0,
                new StringListValueEventArgs(noDomains));

        /// <summary>
        /// Starts as the preferred ad hoc name. A pass whose snapshot holds exactly that name
        /// (ordinal comparison) sets shouldBeConnected false, so no automatic retries follow.
        /// </summary>
        private static readonly PluginCollectionActivityQueue selectedDomainFunction =
            new PluginCollectionActivityQueue(
                new FunctionId("DanteDomains.SelectedDomain", FunctionRegularity, AssignerRegularityHelper.Min(FunctionRegularity), 0),
                AdHocDomainExtensions.PreferredAdHocName,
                new[] { "SelD", "Selected Domain" });

        /// <summary>
        /// Name of the domain in use, set from domain info queries and from successful
        /// SetCurrentDomain callbacks.
        /// </summary>
        private static readonly PRIRORA.AssignerLib.ReadonlyStringAssignerFunction currentDomainFunction =
            new PRIRORA.AssignerLib.ReadonlyStringAssignerFunction(
                "DanteDomains.CurrentDomain", FunctionRegularity, AssignerRegularityHelper.Min(FunctionRegularity), 0,
                AdHocDomainExtensions.PreferredAdHocName);

        /// <summary>
        /// Manual reconnect trigger that calls OnReconnectionRequested.
        /// UpdateReconnectionAvailability toggles its input validity.
        /// </summary>
        private static readonly PRIRORA.AssignerLib.LedEventTriggerSwitchAssignerFunction attemptReconnectionFunction =
            new PRIRORA.AssignerLib.LedEventTriggerSwitchAssignerFunction(
                "DanteDomains.AttemptReconnection", FunctionRegularity, AssignerRegularityHelper.Min(FunctionRegularity), 0,
                new[] { "Recon", "Reconnect" },
                OnReconnectionRequested,
                LedStatus.On,
                LedStatus.Off);

        /// <summary>
        /// Mirrors HaveAllDetails for display. It is refreshed at start-up and by each setting
        /// change handler.
        /// </summary>
        private static readonly PRIRORA.AssignerLib.ReadonlyBoolAssignerFunction haveAllDetailsFunction =
            new PRIRORA.AssignerLib.ReadonlyBoolAssignerFunction(
                "DanteDomains.HaveAllDetails", FunctionRegularity, AssignerRegularityHelper.Min(FunctionRegularity), 0,
                BoolValueEventArgs.False,
                new[] { "All", "Have All Details" });

        /// <summary>
        /// Milliseconds since the last SwitchToState. In the default unchecked context the int
        /// subtraction still gives the right span across a TickCount wrap.
        /// </summary>
        private static int TimeInState
        {
            get
            {
                return Environment.TickCount - stateEnteredTicks;
            }
        }

        /// <summary>
        /// Checks the live setting, unlike BeginRequest.HasDdmNameOrIpAddress, which checks a
        /// snapshot.
        /// </summary>
        private static bool HaveDdmNameOrIpAddress()
        {
            return !string.IsNullOrEmpty(ddmNameOrIpAddressFunction.CurrentTextValue.TxtValue);
        }

        /// <summary>
        /// Both values must be non-empty. A password reset to empty after a failed decryption makes
        /// this false.
        /// </summary>
        private static bool HaveUserCredentials()
        {
            return !string.IsNullOrEmpty(userNameFunction.CurrentTextValue.TxtValue)
                && !string.IsNullOrEmpty(userPasswordFunction.CurrentTextValue.TxtValue);
        }

        /// <summary>
        /// Gates the start-up connection and feeds haveAllDetailsFunction.
        /// </summary>
        private static bool HaveAllDetails()
        {
            return (HaveDdmNameOrIpAddress() && HaveUserCredentials());
        }

        /// <summary>
        /// Start-up entry point, to be called once. The state event is subscribed before the first
        /// manual call so no change is missed. The thread starts before settings load but idles
        /// until a request is queued. The change handlers are attached only after loading, so
        /// events raised while loading do not reach them.
        /// </summary>
        public static void PrintCommand()
        {
            //Subscribe to domain handler state changes
            DanteAPI.DomainHandler.StateChanged += (sender, e) => OnDomainHandlerStateChanged();

            //Finally, call the function the first time
            OnDomainHandlerStateChanged();

            //Similar to above but for the domains list
            DanteAPI.DomainHandler.DomainDataChanged += (sender, e) => OnDomainDataChanged();

            //Create a state machine thread and start running it
            var stateMachineThread = new Thread(StateMachineThread)
            {
                IsBackground = true,
                Name = "Dante Domains State Machine Thread",
                Priority = ThreadPriority.Normal
            };

            ThreadManager.Add(stateMachineThread);
            // The thread begins in Stopped and sleeps each second until a request is queued.
            stateMachineThread.Start();

            //Load settings from disk
            ddmNameOrIpAddressFunction.SaveDiskAndFindStore();
            userNameFunction.SaveDiskAndFindStore();
            userPasswordFunction.SaveDiskAndFindStore();
            selectedDomainFunction.SaveDiskAndFindStore();

            //if the password didn't decrypt it will be set to null, so reset it in that event
            if (null == userPasswordFunction.CurrentTextValue.TxtValue)
            {
                trace.TraceEvent(TraceEventType.Warning, "Resetting user password, as decryption failed.");
                // Clearing the password makes HaveUserCredentials false, so the start-up
                // connection below is skipped until new credentials are entered.
                userPasswordFunction.SetValue(new TextValueEventArgs(string.Empty), false);

                PRIRORA.StatusBarLib.StatusBar.SendErrorMessage(new ErrorMsgEventArgs(
                    "The Dante Domain Manager user password could not be decrypted and has been reset.",
                    MsgAssignerArgs.StatusMessageDuration.Long));
            }

            // From here on, each setting change updates the details flag and, except for the user
            // name, queues a pass.
            ddmNameOrIpAddressFunction.currentIdAndfirstUserData += OnDdmNameOrIpAddressChanged;
            userNameFunction.currentIdAndfirstUserData += OnUserNameChanged;
            userPasswordFunction.currentIdAndfirstUserData += OnUserPasswordChanged;
            selectedDomainFunction.currentIdAndfirstUserData += OnSelectedDomainChanged;

            //Do not attempt initial connection if not fully configured. This
            //allows device to still be usable through the web interface such
            //that settings may be changed there.
            if (HaveAllDetails())
            {
                haveAllDetailsFunction.SendValue(true);

                //Wait for up to fifteen seconds to connect to DDM
                int ticks = Environment.TickCount;

                // Queues the first pass. If already connected it disconnects first, otherwise it
                // starts at set manual DDM.
                RequestBeginStateMachine(BeginReason.SystemInitialised);

                // Keeps waiting while not connected, while the machine is busy or a request is
                // still queued, and while under 15000 ms. A pass that fails and stops with an
                // empty queue ends the wait early: if the credentials are refused at 4 s, the loop
                // exits at the next poll rather than at 15 s. Retries queued by the idle branch
                // keep the loop waiting.
                while (DomainHandlerState.Connected != DanteAPI.DomainHandler.State
                    && (State.Stopped != currentState || (0 < beginRequests.Count))
                    && (Environment.TickCount - ticks) < 15000)
                {
                    // Polls once a second, so the elapsed time reported below is rounded up to the
                    // poll period.
                    Sleep();
                }

                if (DomainHandlerState.Connected == DanteAPI.DomainHandler.State)
                {
                    trace.TraceInformation("Connected to DDM in {0} ms.", Environment.TickCount - ticks);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Warning, 0,
                                       "Unable to connect to DDM in {0} ms. Continuing in unmanaged domain.",
                                       Environment.TickCount - ticks);
                }
            }

            // Console commands are added only after the start-up wait, up to 15 s later.
            AddConsoleCommands();
        }

        /// <summary>
        /// Resetting the selected domain to ad hoc before queuing means the snapshot taken for this
        /// pass carries the ad hoc name. That pass then ends with shouldBeConnected false.
        /// </summary>
        private static void OnDdmNameOrIpAddressChanged(object sender, string value)
        {
            selectedDomainFunction.SetValue(new TextValueEventArgs(AdHocDomainExtensions.PreferredAdHocName), false);
            haveAllDetailsFunction.SendValue(HaveAllDetails());

            RequestBeginStateMachine(BeginReason.DdmNameOrIpAddressChanged);
        }

        /// <summary>
        /// Queues no pass itself, because a new name needs a new password; the pass follows when
        /// OnUserPasswordChanged runs.
        /// </summary>
        private static void OnUserNameChanged(object sender, string value)
        {
            // Detaching the password handler means the password reset below does not reach
            // OnUserPasswordChanged and so queues no pass with a blank password.
            userPasswordFunction.currentIdAndfirstUserData -= OnUserPasswordChanged;
            try
            {
                userPasswordFunction.SetValue(userPasswordFunction.InitValue, false);
            }
            finally
            {
                // The finally block reattaches the handler even if SetValue throws, so later
                // password edits still queue passes.
                userPasswordFunction.currentIdAndfirstUserData += OnUserPasswordChanged;
            }
            haveAllDetailsFunction.SendValue(HaveAllDetails());
        }

        private static void OnUserPasswordChanged(object sender, string value)
        {
            // Refreshes the flag before queuing, so the display matches the snapshot the pass will
            // use.
            haveAllDetailsFunction.SendValue(HaveAllDetails());

            RequestBeginStateMachine(BeginReason.UserNameOrPasswordChanged);
        }

        private static void OnSelectedDomainChanged(object sender, string value)
        {
            // Handled in BeginStateMachinePass: when connected only the domain is set, otherwise a
            // full connection pass runs.
            RequestBeginStateMachine(BeginReason.SelectedDomainChanged);
        }

        /// <summary>
        /// Runs at start-up and on every domain handler state change.
        /// </summary>
        private static void OnDomainHandlerStateChanged()
        {
            var state = DanteAPI.DomainHandler.State;

            //Feedback for DDM state
            LedValueEventArgs ledValue;
            switch (state)
            {
                case DomainHandlerState.ConnectionInProgress:
                    ledValue = LedValueEventArgs.Create(LedStatus.Flashing, LedColourType.Blue);
                    break;

                case DomainHandlerState.Connected:
                    ledValue = LedValueEventArgs.Create(LedStatus.On, LedColourType.Blue);
                    break;

                default:
                    ledValue = LedValueEventArgs.Create(LedStatus.On, LedColourType.Red);
                    break;
            }

            domainHandlerStateFunction.SendToDisplays(ledValue);
            domainHandlerStateDescriptionFunction.SendValue(state.ToString());

            // Once offline the DDM data is gone, so the domain list is emptied and the current
            // domain falls back to ad hoc.
            if (state == DomainHandlerState.Offline)
            {
                availableDomainsFunction.SendValue(noDomains);
                currentDomainFunction.SendValue(AdHocDomainExtensions.PreferredAdHocName);
            }

            // Whether the reconnect input is enabled depends on the handler state, so it is
            // rechecked on each change.
            UpdateReconnectionAvailability();
        }

        /// <summary>
        /// Runs on each domain data change event and refreshes both displays.
        /// </summary>
        private static void OnDomainDataChanged()
        {
            UpdateAvailableDomains();
            UpdateCurrentDomain();
        }

        /// <summary>
        /// When connected, the result arrives through the request callback. A failed request leaves
        /// the list as it was.
        /// </summary>
        private static void UpdateAvailableDomains()
        {
            if (DomainHandlerState.Connected == DanteAPI.DomainHandler.State)
            {
                DanteAPI.DomainHandler.RequestGetDomainData(new GetDomainDataRequest
                {
                    Callback = (request) =>
                    {
                        if (request.WasSuccessful)
                        {
                            // A null DomainData gives the shared empty list. Names come from
                            // GetCheckedName.
                            var listItems = request.DomainData?.Select(value => value.GetCheckedName()).ToList()
                                                ?? noDomains;

                            // Sorted with the default string comparer before display.
                            listItems.Sort();

                            availableDomainsFunction.SendValue(listItems);
                        }
                    }
                });
            }
            else
            {
                //Clear display
                availableDomainsFunction.SendValue(noDomains);
            }
        }

        /// <summary>
        /// Same pattern as UpdateAvailableDomains, but for the single current domain name.
        /// </summary>
        private static void UpdateCurrentDomain()
        {
            if (DomainHandlerState.Connected == DanteAPI.DomainHandler.State)
            {
                DanteAPI.DomainHandler.RequestGetCurrentDomainInfo(new GetCurrentDomainInfoRequest
                {
                    Callback = (request) =>
                    {
                        if (request.WasSuccessful)
                        {
                            // Null domain info is shown as the ad hoc name.
                            var name = request.CurrentDomainInfo?.GetCheckedName() ?? AdHocDomainExtensions.PreferredAdHocName;

                            // Sent only on success, so a failed query leaves the display
                            // unchanged.
                            currentDomainFunction.SendValue(name);
                        }
                    }
                });
            }
            else
            {
                currentDomainFunction.SendValue(AdHocDomainExtensions.PreferredAdHocName);
            }
        }

        private static void OnReconnectionRequested()
        {
            // Handled in BeginStateMachinePass: it does nothing while connected, otherwise it
            // resets the retry count and starts a full pass.
            RequestBeginStateMachine(BeginReason.ReconnectionRequested);
        }

        /// <summary>
        /// Safe to call from any thread because it only enqueues. The four live values are copied
        /// now, so the pass uses the settings as they were at this moment.
        /// </summary>
        private static void RequestBeginStateMachine(BeginReason reason)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "RequestBeginStateMachine with {0}", reason);

            beginRequests.Enqueue(new BeginRequest(
                reason,
                ddmNameOrIpAddressFunction.CurrentTextValue.TxtValue,
                userNameFunction.CurrentTextValue.TxtValue,
                userPasswordFunction.CurrentTextValue.TxtValue,
                selectedDomainFunction.CurrentTextValue.TxtValue));
        }

        /// <summary>
        /// Runs until application shutdown, handling the current state once per iteration. Most
        /// paths sleep one poll period. An exception is logged and the loop goes on, unless
        /// ProcessUtil is set to let it terminate the process, in which case it is rethrown and the
        /// thread ends.
        /// </summary>
        private static void StateMachineThread()
        {
            ThreadManager.Add();

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    switch (currentState)
                    {
                        case State.Stopped:
                            // While the handler is disconnecting or connecting, queued requests
                            // are left waiting.
                            if (DanteAPI.DomainHandler.State == DomainHandlerState.Disconnecting
                                || DanteAPI.DomainHandler.State == DomainHandlerState.ConnectionInProgress)
                            {
                                Sleep();
                            }
                            else
                            {
                                BeginRequest request;
                                // Takes only one request per iteration. That pass then runs until
                                // it returns the machine to Stopped.
                                if (beginRequests.TryDequeue(out request))
                                {
                                    BeginStateMachinePass(request);
                                }
                                else
                                {
                                    // Automatic retry applies only when idle, not connected, and
                                    // the last pass wanted a connection. It also needs either no
                                    // ConMon client or a client in the Activated state, and fewer
                                    // than five attempts so far.
                                    if (DomainHandlerState.Connected != DanteAPI.DomainHandler.State
                                        && shouldBeConnected)
                                    {
                                        //If not connected, but should be, keep trying
                                        if (!DanteAPI.ConMonClientExists
                                            || ((SolteRen.ConMon.Client)DanteAPI.ConMonClient).State == SolteRen.ConMon.ClientState.Activated)
                                        {
                                            if (MenuQueueActivityQueue.reconnectionAttempts < MenuQueueActivityQueue.MaxReconnectionAttempts)
                                            {
                                                trace.TraceEvent(TraceEventType.Warning, 0,
                                                    "DDM is not connected. Requesting reconnection.");

                                                RequestBeginStateMachine(BeginReason.DdmDisconnected);

                                                // Leaving the switch here skips the Sleep below, so
                                                // the queued retry is taken on the very next
                                                // iteration.
                                                break;
                                            }
                                        }
                                    }

                                    // Covers idle with nothing to do, including after retries run
                                    // out.
                                    Sleep();
                                }
                            }

                            break;

                        #region State.RequestingDisconnect

                        // Waits for the disconnect callback. A success moves on to
                        // AwaitingDisconnect, a failure or timeout stops the pass.
                        case State.RequestingDisconnect:
                            WaitForResponse<DomainHandlerRequest>(State.AwaitingDisconnect);
                            break;
                        #endregion

                        #region State.AwaitingDisconnect

                        // The manual DDM is set only after the handler reports Offline. Any other
                        // state is waited on for up to ten seconds from entering this state.
                        case State.AwaitingDisconnect:
                            if (DomainHandlerState.Offline == DanteAPI.DomainHandler.State)
                            {
                                RequestSetManualDdm();
                            }
                            else
                            {
                                WaitOrTimeOut();
                            }

                            break;
                        #endregion

                        #region State.RequestingSetManualDdm

                        // Waits for the SetManualDdm callback before watching the handler state.
                        case State.RequestingSetManualDdm:
                            WaitForResponse<SetManualDdmRequest>(State.AwaitingSetManualDdm);
                            break;
                        #endregion

                        #region State.AwaitingSetManualDdm

                        // The handler must be Offline before the connection is initiated with the
                        // snapshot credentials.
                        case State.AwaitingSetManualDdm:
                            if (DomainHandlerState.Offline == DanteAPI.DomainHandler.State)
                            {
                                RequestInitiateConnection();
                            }
                            else
                            {
                                WaitOrTimeOut();
                            }

                            break;
                        #endregion

                        #region State.RequestingInitiateConnection

                        // Waits for the InitiateConnection callback, then watches the outcome in
                        // AwaitingInitiateConnection.
                        case State.RequestingInitiateConnection:
                            WaitForResponse<InitiateConnectionRequest>(State.AwaitingInitiateConnection);
                            break;
                        #endregion

                        #region State.AwaitingInitiateConnection

                        // Chooses by handler state. Connected resets the retry count and sets the
                        // domain. ConnectionInProgress just sleeps, with no TimeInState check.
                        // Offline or any other state stops the pass.
                        case State.AwaitingInitiateConnection:
                            switch (DanteAPI.DomainHandler.State)
                            {
                                case DomainHandlerState.Connected:
                                    MenuQueueActivityQueue.reconnectionAttempts = 0;
                                    RequestSetCurrentDomain();
                                    break;

                                case DomainHandlerState.ConnectionInProgress:
                                    Sleep();
                                    break;

                                case DomainHandlerState.Offline:
                                    trace.TraceEvent(TraceEventType.Warning, 0,
                                        "Failed to connect. Stopping.");

                                    // Stop leaves shouldBeConnected as it was, so the idle branch
                                    // may queue a DdmDisconnected retry next.
                                    Stop();
                                    break;

                                default:
                                    trace.TraceEvent(TraceEventType.Error, 0,
                                        "Unexpected domain handler state {0} in state {1}. Stopping.",
                                        DanteAPI.DomainHandler.State, currentState);

                                    Stop();
                                    break;
                            }

                            break;
                        #endregion

                        #region State.RequestingSetCurrentDomain

                        // Passing Stopped makes a success end the pass through Stop, which also
                        // clears currentRequest.
                        case State.RequestingSetCurrentDomain:
                            WaitForResponse<SetCurrentDomainRequest>(State.Stopped);
                            break;
                        #endregion

                        // Any state not listed resets to Stopped.
                        default:
                            Stop();
                            Sleep();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "StateMachineThread error {0}", ex);

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        // Rethrowing leaves the loop and ends the thread.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the first step from the reason and the handler state. For example,
        /// SelectedDomainChanged while connected goes straight to RequestSetCurrentDomain, and
        /// while not connected it runs the full chain from set manual DDM. ReconnectionRequested
        /// while connected issues no step, so the machine stays Stopped.
        /// </summary>
        private static void BeginStateMachinePass(BeginRequest request)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Beginning with {0}", request.BeginReason);

            currentRequest = request;
            // Drops callbacks left over from an earlier pass, so the first WaitForResponse sees
            // only this pass's replies.
            DiscardResponses();

            switch (currentRequest.BeginReason)
            {
                case BeginReason.SystemInitialised:
                case BeginReason.UserNameOrPasswordChanged:
                case BeginReason.DdmNameOrIpAddressChanged:
                    // A settings change starts a fresh budget of automatic retries.
                    reconnectionAttempts = 0;

                    if (DomainHandlerState.Connected == DanteAPI.DomainHandler.State)
                    {
                        // An existing connection is dropped first so the new address or
                        // credentials are used.
                        RequestDisconnect();
                    }
                    else
                    {
                        RequestSetManualDdm();
                    }

                    break;

                case BeginReason.ReconnectionRequested:
                    if (DomainHandlerState.Connected != DanteAPI.DomainHandler.State)
                    {
                        MenuQueueActivityQueue.reconnectionAttempts = 0;
                        RequestSetManualDdm();
                    }

                    break;

                case BeginReason.DdmDisconnected:
                    if (DomainHandlerState.Connected != DanteAPI.DomainHandler.State)
                    {
                        // Counts this automatic attempt, so MaxReconnectionAttempts bounds the
                        // number of automatic passes.
                        MenuQueueActivityQueue.reconnectionAttempts++;

                        // The fifth pass is the last one the idle branch will queue, because it
                        // queues only while the count is below five.
                        if (MenuQueueActivityQueue.reconnectionAttempts == 5)
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0,
                                "Maximum reconnection attempts reached. Will not try again if this attempt fails.");
                        }

                        RequestSetManualDdm();
                    }

                    break;

                case BeginReason.SelectedDomainChanged:
                    if (DomainHandlerState.Connected == DanteAPI.DomainHandler.State)
                    {
                        RequestSetCurrentDomain();
                    }
                    else
                    {
                        RequestSetManualDdm();
                    }

                    break;

                default:
                    // Raises an assertion, then resets to Stopped and clears currentRequest.
                    PriroraAssert.Assert(false, $"Unhandled begin reason ({currentRequest.BeginReason})");
                    Stop();
                    break;
            }

            // Computed after the first step was issued. If that step stopped at once, for example
            // RequestSetManualDdm finding an empty address, currentRequest is null and this is
            // false, so no retries follow. Otherwise it needs full details and a selected domain
            // other than the ad hoc name.
            shouldBeConnected = currentRequest != null
                    && currentRequest.HasAllDetails()
                    && !currentRequest.SelectedDomainName.Equals(AdHocDomainExtensions.PreferredAdHocName,
                                                              StringComparison.Ordinal);

            UpdateReconnectionAvailability();
        }

        /// <summary>
        /// Runs on each handler state change and at each pass start.
        /// </summary>
        private static void UpdateReconnectionAvailability()
        {
            //Only allow a manual re-connection attempt if continuous
            //retries aren't running, or have been exhausted
            var enableReconnectionRequest = (!shouldBeConnected || 5 == reconnectionAttempts)
                && DomainHandlerState.Connected != DanteAPI.DomainHandler.State
                && DomainHandlerState.ConnectionInProgress != DanteAPI.DomainHandler.State;

            attemptReconnectionFunction.SetInputValidity(
                enableReconnectionRequest ? InputValidity.InputValid : InputValidity.InputNotApplied,
                quiet: true);
        }

        /// <summary>
        /// The state is switched before the request is issued, so the ten-second clock starts
        /// before the callback can arrive.
        /// </summary>
        private static void RequestDisconnect()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting disconnect");

            SwitchToState(State.RequestingDisconnect);

            DanteAPI.DomainHandler.RequestDisconnect(new DomainHandlerRequest
            {
                Callback = DomainHandlerRequestCallback
            });
        }

        /// <summary>
        /// Callbacks only enqueue, so every state change stays on the state machine thread.
        /// </summary>
        private static void DomainHandlerRequestCallback(DomainHandlerRequest request)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "DomainHandlerRequestCallback");
            responses.Enqueue(new Response(request));
        }

        /// <summary>
        /// Uses the snapshot address. An empty or missing address, including a null currentRequest,
        /// stops the pass instead.
        /// </summary>
        private static void RequestSetManualDdm()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting set manual DDM");

            var ddmNameOrIpAddress = currentRequest?.DdmNameOrIpAddress;

            if (!string.IsNullOrEmpty(ddmNameOrIpAddress))
            {
                SwitchToState(State.RequestingSetManualDdm);

                DanteAPI.DomainHandler.RequestSetManualDdm(
                    new SetManualDdmRequest(ddmNameOrIpAddress, MenuQueueActivityQueue.DdmPort)
                    { Callback = SetManualDdmRequestCallback });
            }
            else
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "State {0} cannot set manual DDM without all data. Stopping.", currentState);

                Stop();
            }
        }

        private static void SetManualDdmRequestCallback(SetManualDdmRequest request)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "SetManualDdmRequestCallback");
            responses.Enqueue(new Response(request));
        }

        /// <summary>
        /// Both snapshot credentials must be non-empty. The trace logs only whether each was
        /// present, never the values.
        /// </summary>
        private static void RequestInitiateConnection()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting initiate connection");

            var userName = currentRequest?.UserName;
            var userPassword = currentRequest?.UserPassword;

            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(userPassword))
            {
                SwitchToState(State.RequestingInitiateConnection);

                DanteAPI.DomainHandler.RequestInitiateConnection(
                    new InitiateConnectionRequest(userName, userPassword)
                    {
                        Callback = InitiateConnectionRequestCallback
                    });
            }
            else
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "State {0} cannot initiate connection without all data ({1}, {2}). Stopping.",
                    currentState, !string.IsNullOrEmpty(userName), !string.IsNullOrEmpty(userPassword));

                Stop();
            }
        }

        private static void InitiateConnectionRequestCallback(InitiateConnectionRequest request)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "InitiateConnectionRequestCallback");
            responses.Enqueue(new Response(request));
        }

        /// <summary>
        /// A name recognised by IsAdHocDomainName is sent as DanteDomainUuid.AdHoc; any other name
        /// is sent as given.
        /// </summary>
        private static void RequestSetCurrentDomain()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting set current domain");

            var domainName = currentRequest?.SelectedDomainName;

            if (!string.IsNullOrEmpty(domainName))
            {
                SwitchToState(State.RequestingSetCurrentDomain);

                if (domainName.IsAdHocDomainName())
                {
                    DanteAPI.DomainHandler.RequestSetCurrentDomain(
                        new SetCurrentDomainRequest(DanteDomainUuid.AdHoc) { Callback = SetCurrentDomainRequestCallback });
                }
                else
                {
                    DanteAPI.DomainHandler.RequestSetCurrentDomain(
                        new SetCurrentDomainRequest(domainName) { Callback = SetCurrentDomainRequestCallback });
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "State {0} cannot set current domain without all data. Stopping.", currentState);

                Stop();
            }
        }

        /// <summary>
        /// Also updates the current domain display on success, using the ad hoc name when the reply
        /// carries no domain name.
        /// </summary>
        private static void SetCurrentDomainRequestCallback(SetCurrentDomainRequest request)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "SetCurrentDomainRequestCallback");
            responses.Enqueue(new Response(request));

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

        private static void WaitForResponse<T>(State nextState)
        where T : SolteRen.Request
        {
            //Look at all requests in the queue, but discard anything that wasn't the request
            //we want (e.g. if we got a request but we timed out waiting for the callback). 
            //This avoids any leftover requests breaking the logic of the state machine.
            Response response = null;

            // Drains the whole queue and keeps only the last response of the wanted request type,
            // so stale callbacks from a timed-out step are dropped. If that one failed, the pass
            // stops rather than waiting on.
            Response candidate;
            while (responses.TryDequeue(out candidate))
            {
                if (candidate.Request is T)
                {
                    response = candidate;
                }
            }

            if (response != null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "WaitForResponse got {0}", response.Request);

                // Responses of other types were discarded above, so only a matching response
                // reaches here. Every requested step must queue exactly one matching callback
                // response.
                if (response.Request is T && response.Request.WasSuccessful)
                {
                    // Using Stop for the last step clears currentRequest and the responses queue
                    // as well as the state.
                    if (nextState == State.Stopped)
                    {
                        Stop();
                    }
                    else
                    {
                        SwitchToState(nextState);
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Warning, 0,
                                                   "State {0} request failed ({1}). Stopping.",
                                                   currentState, response.Request);
                    Stop();
                }
            }
            else
            {
                // With no matching reply yet, the state either keeps polling or times out.
                WaitOrTimeOut();
            }
        }

        /// <summary>
        /// Example: a state entered at tick 1000 is still waited on at tick 11000 (exactly 10000
        /// ms). It stops at the next poll, around tick 12000, once the span is over 10000.
        /// </summary>
        private static void WaitOrTimeOut()
        {
            if (TimeInState > 10000)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Timed out in state {0}. Stopping.", currentState);

                Stop();
            }
            else
            {
                Sleep();
            }
        }

        private static void Sleep()
        {
            Thread.Sleep(MenuQueueActivityQueue.PollIntervalMs);
        }

        /// <summary>
        /// Leaves shouldBeConnected and reconnectionAttempts alone, so the idle branch can still
        /// decide whether to retry.
        /// </summary>
        private static void Stop()
        {
            currentRequest = null;

            DiscardResponses();

            SwitchToState(State.Stopped);
        }

        //Throw away outstanding requests
        private static void DiscardResponses()
        {
            Response request;

            // The empty loop body dequeues until the queue reports empty.
            do { } while (!responses.IsEmpty && responses.TryDequeue(out request));
        }

        /// <summary>
        /// Each switch, including into Stopped, restarts the TimeInState clock.
        /// </summary>
        private static void SwitchToState(State state)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Switching to state {0}", state);

            currentState = state;
            stateEnteredTicks = Environment.TickCount;
        }

        /// <summary>
        /// Console commands under the DanteDomains level. The setters go through the same SetValue
        /// calls as any other edit of these functions.
        /// </summary>
        private static void AddConsoleCommands()
        {
            //Add console commands to existing level
            var level = Singleton<Interp>.Instance.FindOrAddLevel("DanteDomains", "The Tempest Dante class that drives the base Dante domains functionality.");

            level.AddCmd(new Cmd("PrintDdmNameOrIpAddress", "Prints the name or IP address set for the DDM.", PrintDdmAddress));

            level.AddCmd(new Cmd(
                             "SetDdmNameOrIpAddress",
                             "Sets the name or IP address for the DDM.",
                             (uva) => SetDdmAddress(uva),
                             new MandatoryArgument("NameOrIpAddress", "The name or IP address for the DDM")));

            level.AddCmd(new Cmd("PrintDdmUserCredentials", "Prints the user credentials for logging into the DDM.", PrintDdmUserCredentials));

            level.AddCmd(new Cmd(
                             "SetDdmUserCredentials",
                             "Sets the user credentials for logging into the DDM.",
                             (uva) => SetDdmUserCredentials(uva),
                             new MandatoryArgument("Name", "The user name"),
                             new MandatoryArgument("Password", "The user password")));

            level.AddCmd(new Cmd("PrintRequestedDomain", "Prints the domain that the user wants to connect to.", PrintRequestedDomain));

            level.AddCmd(new Cmd(
                             "SetRequestedDomain",
                             "Sets the domain that the user wants to connect to.",
                             (uva) => SetRequestedDomain(uva),
                             new MandatoryArgument("Name", "The name of the domain to request")));

            var reasons = string.Empty;

            // Builds a space-led list of the BeginReason names for the help text.
            foreach (var s in Enum.GetNames(typeof(BeginReason))) reasons += " " + s;

            level.AddCmd(new Cmd(
                             "BeginStateMachine",
                             "Begins a state machine pass with a given reason.",
                             (uva) => BeginStateMachine(uva),
                             new MandatoryArgument("BeginReason", "The reason to begin the state machine pass. Reasons are:" + reasons)));
        }

        private static void PrintDdmAddress()
        {
            // Prints the live setting, which may differ from the snapshot of a pass in progress.
            Console.WriteLine("DDM Name or IP Address: {0}", ddmNameOrIpAddressFunction.CurrentTextValue.TxtValue);
        }

        private static void SetDdmAddress(UserArgumentValues uva)
        {
            if (false == uva.GetValueForArgument("NameOrIpAddress", out string ddmNameOrIpAddress))
            {
                Console.WriteLine("A name or IP address must be supplied.");
                return;
            }

            Console.WriteLine("Setting DDM name or IP address to {0}", ddmNameOrIpAddress);

            ddmNameOrIpAddressFunction.SetValue(new TextValueEventArgs(ddmNameOrIpAddress), false);
        }

        private static void PrintDdmUserCredentials()
        {
            // Only the user name is printed; the password is never written out.
            Console.WriteLine("DDM user name: {0}, password not accessible", userNameFunction.CurrentTextValue.TxtValue);
        }

        private static void SetDdmUserCredentials(UserArgumentValues uva)
        {
            if (false == uva.GetValueForArgument("Name", out string userName))
            {
                Console.WriteLine("A user name must be supplied.");
                return;
            }

            if (false == uva.GetValueForArgument("Password", out string userPassword))
            {
                Console.WriteLine("A user password must be supplied.");
                return;
            }

            Console.WriteLine("Setting DDM name {0}, password not shown", userName);

            // The name is set before the password because OnUserNameChanged resets the password
            // whenever it runs; setting the password second keeps the new value.
            userNameFunction.SetValue(new TextValueEventArgs(userName), false);
            userPasswordFunction.SetValue(new TextValueEventArgs(userPassword), false);
        }

        private static void PrintRequestedDomain()
        {
            Console.WriteLine("Requested domain: {0}", selectedDomainFunction.CurrentTextValue.TxtValue);
        }

        private static void SetRequestedDomain(UserArgumentValues uva)
        {
            if (false == uva.GetValueForArgument("Name", out string domainName))
            {
                Console.WriteLine("A name must be supplied.");
                return;
            }

            Console.WriteLine("Setting requested domain to {0}", domainName);

            // Any text is accepted; the pass maps ad hoc names itself in RequestSetCurrentDomain.
            selectedDomainFunction.SetValue(new TextValueEventArgs(domainName), false);
        }

        private static void BeginStateMachine(UserArgumentValues uva)
        {
            // Enum.TryParse here is case-sensitive, so the reason must match an enum name exactly.
            if (false == uva.GetValueForArgument("BeginReason", out string beginReason)
                || false == Enum.TryParse(beginReason, out BeginReason reason))
            {
                Console.WriteLine("Unhandled begin reason.");
                Console.WriteLine("Begin reasons are:");

                foreach (var s in Enum.GetNames(typeof(BeginReason))) Console.WriteLine(s);

                return;
            }

            Console.WriteLine("Beginning state machine with {0}", reason);

            // Queued like any other request, with a snapshot of the current live settings.
            RequestBeginStateMachine(reason);
        }

        #region CLASS BeginRequest

        /// <summary>
        /// Immutable snapshot of the begin reason and the four settings, taken when a pass is
        /// requested.
        /// </summary>
        private class BeginRequest
        {
            private readonly BeginReason _beginReason;
            private readonly string _ddmNameOrIpAddress;
            private readonly string _userName;
            private readonly string _userPassword;
            private readonly string _selectedDomainName;

            public BeginRequest(BeginReason beginReason,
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

            public BeginReason BeginReason { get { return _beginReason; } }
            public string DdmNameOrIpAddress { get { return _ddmNameOrIpAddress; } }
            public string UserName { get { return _userName; } }
            public string UserPassword { get { return _userPassword; } }
            public string SelectedDomainName { get { return _selectedDomainName; } }

            public bool HasDdmNameOrIpAddress()
            {
                return !string.IsNullOrEmpty(DdmNameOrIpAddress);
            }

            public bool HasUserCredentials()
            {
                return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(UserPassword);
            }

            /// <summary>
            /// Same rule as the live HaveAllDetails, but applied to the snapshot, and used for
            /// shouldBeConnected.
            /// </summary>
            public bool HasAllDetails()
            {
                return HasDdmNameOrIpAddress() && HasUserCredentials();
            }
        }
        #endregion
        #region CLASS Response

        /// <summary>
        /// Wraps a completed domain handler request so WaitForResponse can match it by type and
        /// check WasSuccessful.
        /// </summary>
        private class Response
        {
            private readonly SolteRen.Request _request;

            public Response(SolteRen.Request request)
            {
                _request = request;
            }

            public SolteRen.Request Request { get { return _request; } }
        }
        #endregion

        /// <summary>
        /// Listed in the order of a full pass. Stopped is both the idle state and the end of every
        /// pass, and the last step has no awaiting state after it.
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
        /// Selects the first step in BeginStateMachinePass. The names are also accepted by the
        /// BeginStateMachine console command. DdmDisconnected is queued by the state machine itself
        /// during automatic retry.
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
    }
}

/*
 * Keeps the console connected to a domain manager (DDM) and to the chosen Dante domain, using
 * settings the user can edit. Setting changes, the reconnect switch, test commands and a watchdog
 * in the Stopped state each queue a snapshot of those settings. One background thread takes one
 * snapshot at a time and steps through the passes: disconnect if connected, set the manual DDM
 * address, initiate the connection with the credentials, then set the current domain. Domain
 * handler callbacks only push responses onto a concurrent queue, which the thread checks against
 * the step it expects. Handler events separately drive the LED, state text, domain list and
 * current domain outputs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using SolteRen;
using SolteRen.Domains;
using SolteRen.ConMon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Interp = PRIRORA.CmdInterp.Interp;
using ClientState = SolteRen.ConMon.ClientState;
using Environment = System.Environment;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace PRIRORA.TempestDante
{
	internal static class DanteDomains
	{
		#region Data

		/// <summary>
		/// Requesting* states wait for the callback of the request they sent. Awaiting* states poll
		/// DanteAPI.DomainHandler.State once that request has succeeded. Every state is timed from
		/// its SetState call, and Stopped is the idle state in which new passes are taken from the
		/// queue.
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
		/// SetRequest chooses the first step of a pass from this reason. These enum names are also
		/// the arguments that the BeginStateMachine test command accepts.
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
		/// Holds the settings as they were when the pass was queued, so a running pass keeps using
		/// the same values even if the user edits the settings meanwhile.
		/// </summary>
		private class StateMachineRequest
		{
			private readonly BeginReason beginReason;
			private readonly string ddmNameOrIpAddress;
			private readonly string userName;
			private readonly string userPassword;
			private readonly string selectedDomainName;

			public StateMachineRequest(BeginReason beginReason, string ddmNameOrIpAddress, string userName, string userPassword, string selectedDomainName)
			{
				this.beginReason = beginReason;
				this.ddmNameOrIpAddress = ddmNameOrIpAddress;
				this.userName = userName;
				this.userPassword = userPassword;
				this.selectedDomainName = selectedDomainName;
			}

			public BeginReason BeginReason { get { return beginReason;} }
			public string DdmNameOrIpAddress { get { return ddmNameOrIpAddress; } }
			public string UserName { get { return userName; } }
			public string UserPassword { get { return userPassword; } }
			public string SelectedDomainName { get { return selectedDomainName; } }

			/// <summary>
			/// Only the address is needed for the set-manual-DDM step; the credentials are checked
			/// separately before the connection step.
			/// </summary>
			public bool HasAllDdmData
			{
				get { return !string.IsNullOrEmpty(DdmNameOrIpAddress); }
			}

			public bool HasAllInitiateConnectionData
			{
				get { return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(UserPassword); }
			}

			/// <summary>
			/// SetRequest combines this with a non-ad-hoc selected domain to decide whether
			/// automatic reconnection is allowed.
			/// </summary>
			public bool HasAllData
			{
				get { return HasAllDdmData && HasAllInitiateConnectionData; }
			}
		}

		/// <summary>
		/// Each domain handler callback queues one of these. WaitForResponse keeps or drops it by
		/// the runtime type of the wrapped request.
		/// </summary>
		private class RequestResponse
		{
			readonly Request request;

			public RequestResponse(Request request)
			{
				this.request = request;
			}

			public Request Request { get { return request; } }
		}

		/// <summary>
		/// The thread polls every 1000 ms, and every state except Stopped gives up after 10000 ms.
		/// Initialise waits at most 15000 ms for the first connection, which is about 15 polls.
		/// </summary>
		private const int StateMachineSleep_ms = 1000;
		private const int NormalTimeout_ms = 10000;
		private const int StateMachineMaxWait_ms = 15000;
		/// <summary>
		/// reconnectionCount goes up by one for each DdmDisconnected pass. It returns to 0 on a
		/// successful connection and on user-driven reasons. When it reaches 5, the watchdog stops
		/// queuing passes and the reconnect switch can become invalid.
		/// </summary>
		private const int MaximumReconnectionAttempts = 5;
		private const int DefaultPort = 8443;
		private const AssignerRegularity Regularity = AssignerRegularity.PerConsole;

		/// <summary>
		/// Snapshot for the pass in progress; StopStateMachine sets it back to null. It is only
		/// written on the state machine thread.
		/// </summary>
		private static StateMachineRequest request;
		/// <summary>
		/// Recomputed by every SetRequest. It is true only when that pass had an address, a user
		/// name, a password and a non-ad-hoc domain; the watchdog and EnableReconnection both
		/// depend on it.
		/// </summary>
		private static bool haveTemporaryCredentials;
		private static int reconnectionCount;

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteDomains", SourceLevels.Information);

		private static State state = State.Stopped;
		private static int stateChangeTimestamp = 0;
		/// <summary>
		/// Event handlers on any thread write to this queue, but only the Stopped state reads from
		/// it. Passes that arrive while a pass is running therefore wait until that pass stops.
		/// </summary>
		private static readonly ConcurrentQueue<StateMachineRequest> beginStateMachineQueue = new ConcurrentQueue<StateMachineRequest>();
		private static readonly ConcurrentQueue<RequestResponse> responses = new ConcurrentQueue<RequestResponse>();

		/// <summary>
		/// The NotifyingText* functions hold user settings that Initialise loads. The Readonly*
		/// functions are outputs that this class publishes.
		/// </summary>
		private static readonly NotifyingTextFunction DdmNameOrIpAddress = new NotifyingTextFunction(new FunctionId("DanteDomains.DdmNameOrIpAddress", Regularity, 0, 0), string.Empty, new[] { "DdmN", "DDM Name/IP Address" });
		private static readonly ReadonlyStringAssignerFunction DdmPort = new ReadonlyStringAssignerFunction("DanteDomains.DdmPort", Regularity, 0, 0, DefaultPort.ToString(), null);
		private static readonly ReadonlyLedAssignerFunction IsDdmConnected = new ReadonlyLedAssignerFunction("DanteDomains.DomainHandlerState", Regularity, 0, 0, LedStatus.Off, null, LedColourType.NotSet);
		private static readonly ReadonlyStringAssignerFunction DomainHandlerStateDescription = new ReadonlyStringAssignerFunction("DanteDomains.DomainHandlerStateDescription", Regularity, 0, 0, "Disconnected", null);
		private static readonly NotifyingTextFunction UserName = new NotifyingTextFunction(new FunctionId("DanteDomains.UserName", Regularity, 0, 0), string.Empty, new[] { "UsrN", "User Name" });
		private static readonly NotifyingEncryptedTextFunction UserPassword = new NotifyingEncryptedTextFunction(new FunctionId("DanteDomains.UserPassword", Regularity, 0, 0), string.Empty, new[] { "UsrP", "User Password" });
		/// <summary>
		/// Nothing in this class adds to this list. It is sent as the domain list while not
		/// connected and is used as the fallback when domain data has no list.
		/// </summary>
		private static readonly List<string> allDomains = new List<string>();
		private static readonly ReadonlyStringListAssignerFunction AllDomainsReadOnly = new ReadonlyStringListAssignerFunction("DanteDomains.AvailableDomains", Regularity, 0, 0, new StringListValueEventArgs(allDomains), null);
		private static readonly NotifyingTextFunction SelectedDomain = new NotifyingTextFunction(new FunctionId("DanteDomains.SelectedDomain", Regularity, 0, 0), AdHocDomainExtensions.PreferredAdHocName, new[] { "SelD", "Selected Domain" });
		private static readonly ReadonlyStringAssignerFunction CurrentDomain = new ReadonlyStringAssignerFunction("DanteDomains.CurrentDomain", Regularity, 0, 0, AdHocDomainExtensions.PreferredAdHocName, null);
		/// <summary>
		/// Pressing this switch queues a ReconnectionRequested pass. EnableReconnection sets
		/// whether the input is valid.
		/// </summary>
		private static readonly EventTriggerSwitchAssignerFunction AttemptReconnection = new EventTriggerSwitchAssignerFunction("DanteDomains.AttemptReconnection", Regularity, 0, 0, new[] { "Recon", "Reconnect" }, ReconnectionRequestedOnFunction, LedStatus.On, LedStatus.Off);
		private static readonly ReadonlyBoolAssignerFunction HaveAllDetails = new ReadonlyBoolAssignerFunction("DanteDomains.HaveAllDetails", Regularity, 0, 0, BoolValueEventArgs.False, new[] { "All", "Have All Details" });

		#endregion

		#region Private Properties

		/// <summary>
		/// Environment.TickCount wraps, but with the default unchecked arithmetic the difference is
		/// still correct. For example, a timestamp of int.MaxValue - 500 and a current value of
		/// int.MinValue + 499 give 1000.
		/// </summary>
		private static int StateElapsed
		{
			get { return Environment.TickCount - stateChangeTimestamp; }
		}

		#endregion

		#region Private Static Methods

		/**
		 * Checks that user has set a DDM name / IP address
		 */
		private static bool HaveDdmData()
		{
			// Reads the live setting. StateMachineRequest checks the same fields on the queued
			// snapshot instead.
			return !string.IsNullOrEmpty(DdmNameOrIpAddress.CurrentTextValue.TxtValue);
		}
		
		/**
		 * Checks that user has set DDM user name and password
		 */
		private static bool HaveUserCredentials()
		{
			return !string.IsNullOrEmpty(UserName.CurrentTextValue.TxtValue) && !string.IsNullOrEmpty(UserPassword.CurrentTextValue.TxtValue);
		}

		/**
		 * Checks that user has set both the DDM data and the user credentials
		 */
		private static bool HaveAllData()
		{
			return HaveDdmData() && HaveUserCredentials();
		}

		#endregion


		#region Internal Static Methods

		#region Public Methods

		public static void Initialise()
		{

			// Hook up events
			DanteAPI.DomainHandler.StateChanged += (nul, arg) => DomainHandlerOnStateChanged();
			// Called once directly so the LED and the state text show the handler's current state
			// before its first change event.
			DomainHandlerOnStateChanged();
			DanteAPI.DomainHandler.DomainDataChanged += (nul, arg) => DomainHandlerOnDataChanged();

			// Kick off state machine
			Thread thread = new Thread(StateMachineThread) {IsBackground = true, Name = "Dante Domains State Machine Thread", Priority = ThreadPriority.Normal};
			ThreadManager.Add(thread);
			thread.Start();

			// As assigner functions derive from GenericFunction they have ForceLoad. At least two would, therefore, call
			// FatalError if not closed, so we'd better do that!
			DdmNameOrIpAddress.ForceLoad();
			UserName.ForceLoad();
			UserPassword.ForceLoad();
			SelectedDomain.ForceLoad();

			// The reset happens before the ValueChanged handlers are attached below, so it does
			// not queue a pass.
			if (UserPassword.CurrentTextValue.TxtValue == null)
			{
				trace.TraceEvent(TraceEventType.Warning, "Resetting user password, as decryption failed.");
				// Blank the password, as decryption failed
				UserPassword.SetValue(new TextValueEventArgs(string.Empty), false);
				StatusBar.SendErrorMessage(new ErrorMsgEventArgs("The Dante Domain Manager user password could not be decrypted and has been reset.", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Persistent));
			}

			// Hook up changes to input assigner functions
			DdmNameOrIpAddress.ValueChanged += DdmNameOrIpAddressOnValueChanged;
			UserName.ValueChanged += UserNameOnValueChanged;
			UserPassword.ValueChanged += UserPasswordOnValueChanged;
			SelectedDomain.ValueChanged += SelectedDomainOnValueChanged;

			// With any detail missing, HaveAllDetails keeps its false initial value and no pass is
			// queued.
			if (HaveAllData())
			{
				HaveAllDetails.SendValue(true);

				int timestamp = Environment.TickCount;

				// Request to begin state machine
				BeginStateMachine(BeginReason.SystemInitialised);

				// Wait for connection otherwise continue in unmanaged domain.
				while (DanteAPI.DomainHandler.State != DomainHandlerState.Connected && (state != State.Stopped || beginStateMachineQueue.Count > 0) && Environment.TickCount - timestamp < StateMachineMaxWait_ms)
				{
					Thread.Sleep(StateMachineSleep_ms);
				}

				if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
				{
					trace.TraceInformation("Connected to DDM in {0} ms.", Environment.TickCount - timestamp);
				}
				else
				{
					trace.TraceEvent(TraceEventType.Warning, 0,
						"Unable to connect to DDM in {0} ms. Continuing in unmanaged domain.",
						Environment.TickCount - timestamp);
				}
			}
			
			// Commands are registered only after the first wait, whether or not it connected.
			AddCommands();
		}

		private static void UserPasswordOnValueChanged(object o, string s)
		{
			HaveAllDetails.SendValue(HaveAllData());
			// A password change always queues a pass. SetRequest then disconnects first if already
			// connected.
			BeginStateMachine(BeginReason.UserNameOrPasswordChanged);
		}

		/// <summary>
		/// A new user name clears the password and queues no pass. The pass starts when the user
		/// enters the matching password.
		/// </summary>
		private static void UserNameOnValueChanged(object o, string s)
		{
			// Detached during the reset so clearing the password does not queue a pass with an
			// empty password.
			UserPassword.ValueChanged -= UserPasswordOnValueChanged;
			try
			{
				UserPassword.SetValue(UserPassword.InitValue, false);
			}
			finally
			{
				UserPassword.ValueChanged += UserPasswordOnValueChanged;
			}
			HaveAllDetails.SendValue(HaveAllData());
		}

		private static void DdmNameOrIpAddressOnValueChanged(object o, string s)
		{
			// Runs before the pass is queued, so the snapshot taken by BeginStateMachine carries
			// the ad-hoc name instead of a domain of the previous manager.
			SelectedDomain.SetValue(new TextValueEventArgs(AdHocDomainExtensions.PreferredAdHocName), false);
			HaveAllDetails.SendValue(HaveAllData());
			BeginStateMachine(BeginReason.DdmNameOrIpAddressChanged);
		}

		private static void SelectedDomainOnValueChanged(object o, string s)
		{
			BeginStateMachine(BeginReason.SelectedDomainChanged);
		}

		/// <summary>
		/// Connecting shows a flashing yellow LED, Connected a steady yellow one, and any other
		/// state a steady red one. It runs on the domain handler's event thread, not on the state
		/// machine thread.
		/// </summary>
		private static void DomainHandlerOnStateChanged()
		{
			DomainHandlerState domainHandlerState = DanteAPI.DomainHandler.State;
			LedValueEventArgs led;
			switch (domainHandlerState)
			{
				case DomainHandlerState.Connecting:
					led = LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Yellow, LedColourType.NotSet);
					break;
				case DomainHandlerState.Connected:
					led = LedValueEventArgs.Create(LedStatus.On, LedColourType.Yellow, LedColourType.NotSet);
					break;
				default:
					led = LedValueEventArgs.Create(LedStatus.On, LedColourType.Red, LedColourType.NotSet);
					break;
			}
			IsDdmConnected.SendToDisplays(led);

			DomainHandlerStateDescription.SendValue(domainHandlerState.ToString());

			// On disconnect the domain list is replaced by allDomains and the current domain by
			// the ad-hoc name.
			if (domainHandlerState == DomainHandlerState.Disconnected)
			{
				AllDomainsReadOnly.SendValue(allDomains);
				CurrentDomain.SendValue(AdHocDomainExtensions.PreferredAdHocName);
			}

			// The switch validity depends on the handler state, so it is refreshed on every state
			// change.
			EnableReconnection();
		}

		private static void DomainHandlerOnDataChanged()
		{
			// Each request falls back to local values when not connected, so both outputs are
			// refreshed either way.
			RequestGetDomainData();
			RequestGetCurrentDomainInfo();
		}

		private static void RequestGetDomainData()
		{
			if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
			{
				DanteAPI.DomainHandler.RequestGetDomainData(new GetDomainDataRequest { Callback = GetDomainDataRequestCallback });
				return;
			}

			AllDomainsReadOnly.SendValue(allDomains);
		}

		private static void GetDomainDataRequestCallback(GetDomainDataRequest getDomainDataRequest)
		{
			// A failed request leaves the published list unchanged.
			if (getDomainDataRequest.WasSuccessful)
			{
				// Null domain data falls back to allDomains. Names are sorted before publishing.
				List<string> domains = getDomainDataRequest.DomainData?.Select(domain => domain.GetCheckedName()).ToList() ?? allDomains;
				domains.Sort();
				AllDomainsReadOnly.SendValue(domains);
			}
		}

		private static void RequestGetCurrentDomainInfo()
		{
			if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
			{
				DanteAPI.DomainHandler.RequestGetCurrentDomainInfo(new GetCurrentDomainInfoRequest { Callback = GetCurrentDomainInfoRequestCallback });
				return;
			}

			CurrentDomain.SendValue(AdHocDomainExtensions.PreferredAdHocName);
		}

		private static void GetCurrentDomainInfoRequestCallback(GetCurrentDomainInfoRequest getCurrentDomainInfoRequest)
		{
			// A failed request leaves the published current domain unchanged; a null domain info
			// gives the ad-hoc name.
			if (getCurrentDomainInfoRequest.WasSuccessful)
			{
				string domainName = getCurrentDomainInfoRequest.CurrentDomainInfo?.GetCheckedName() ?? AdHocDomainExtensions.PreferredAdHocName;
				CurrentDomain.SendValue(domainName);
			}
		}

		private static void ReconnectionRequestedOnFunction()
		{
			BeginStateMachine(BeginReason.ReconnectionRequested);
		}

		/**
		 * Requests the BeginStateMachine thread to begin a state machine pass with the given reason
		 */
		private static void BeginStateMachine(BeginReason beginReason)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "RequestBeginStateMachine with {0}", beginReason);

			beginStateMachineQueue.Enqueue(new StateMachineRequest(beginReason, DdmNameOrIpAddress.CurrentTextValue.TxtValue, UserName.CurrentTextValue.TxtValue, UserPassword.CurrentTextValue.TxtValue, SelectedDomain.CurrentTextValue.TxtValue));
		}

		/**
		 * A thread that orchestrates the DDM state machine.
		 */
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
							// Starts nothing while the handler is between states. A new pass would
							// otherwise race the connect that is already under way (this version's handler has
							// no disconnecting state).
							if (DanteAPI.DomainHandler.State == DomainHandlerState.Connecting)
							{
								WaitALittle();
							}
							else
							{
								StateMachineRequest req;
								// A pass is dequeued only here, so at most one pass runs at a
								// time.
								if (beginStateMachineQueue.TryDequeue(out req))
								{
									SetRequest(req);
								}
								else if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
								{
									// Watchdog check. With a count of 4, the queued pass raises it
									// to 5 and logs the warning. If that pass fails, 5 < 5 is
									// false, so the watchdog only waits from then on.
									if (haveTemporaryCredentials && (!DanteAPI.ConMonClientExists || DanteAPI.ConMonClient.State == ClientState.Disconnected) && reconnectionCount < MaximumReconnectionAttempts)
									{
										trace.TraceEvent(TraceEventType.Warning, 0, "DDM is not connected. Requesting reconnection.");
										BeginStateMachine(BeginReason.DdmDisconnected);
									}
									else
									{
										WaitALittle();
									}
								}
								else
								{
									WaitALittle();
								}
							}

							break;
						case State.RequestingDisconnect:
							// A successful disconnect response is followed by polling until the
							// handler reports Disconnected.
							WaitForResponse<DomainHandlerRequest>(State.AwaitingDisconnect);
							break;
						case State.AwaitingDisconnect:
							if (DanteAPI.DomainHandler.State == DomainHandlerState.Disconnected)
							{
								RequestSetManualDdm();
							}
							else
							{
								WaitALittleEnforceTimeout();
							}
							break;
						case State.RequestingSetManualDdm:
							WaitForResponse<SetManualDdmRequest>(State.AwaitingSetManualDdm);
							break;
						case State.AwaitingSetManualDdm:
							// The connection is initiated only once the handler reports
							// Disconnected after the manual DDM address is set.
							if (DanteAPI.DomainHandler.State == DomainHandlerState.Disconnected)
							{
								RequestInitiateConnection();
							}
							else
							{
								WaitALittleEnforceTimeout();
							}
							break;
						case State.RequestingInitiateConnection:
							WaitForResponse<InitiateConnectionRequest>(State.AwaitingInitiateConnection);
							break;
						case State.AwaitingInitiateConnection:
							DomainHandlerState domainHandlerState = DanteAPI.DomainHandler.State;
							switch (domainHandlerState)
							{
								case DomainHandlerState.Connected:
									// A successful connection resets the attempt count, so later
									// drops get a full five retries.
									reconnectionCount = 0;
									FindCurrentDomain();
									break;
								case DomainHandlerState.Connecting:
									// Wait a little, but not beyond the timeout
									WaitALittleEnforceTimeout();
									break;
								case DomainHandlerState.Disconnected:
									trace.TraceEvent(TraceEventType.Warning, 0, "Failed to connect. Stopping.");
									StopStateMachine();
									break;
								default:
									trace.TraceEvent(TraceEventType.Error, 0, "Unexpected domain handler state {0} in state {1}. Stopping.", domainHandlerState, state);
									StopStateMachine();
									break;
							}
							break;
						case State.RequestingSetCurrentDomain:
							// Setting the domain is the last step, so its success ends the pass.
							WaitForResponse<SetCurrentDomainRequest>(State.Stopped);
							break;
						default:
							StopStateMachine();
							WaitALittle();
							break;
					}
				}
				catch (Exception ex)
				{
					// state is left unchanged, so the same step runs again on the next iteration.
					trace.TraceEvent(TraceEventType.Error, 0, "StateMachineThread error {0}", ex);
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Stores the snapshot, discards responses from earlier passes and picks the first step.
		/// ReconnectionRequested and DdmDisconnected do nothing if the handler is already
		/// connected, so the machine stays Stopped. SelectedDomainChanged on a live connection goes
		/// straight to setting the domain.
		/// </summary>
		private static void SetRequest(StateMachineRequest req)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "Beginning with {0}", req.BeginReason);

			// Beginning a new request drops any old response.
			request = req;
			ClearQueue();

			switch (request.BeginReason)
			{
				case BeginReason.SystemInitialised:
				case BeginReason.DdmNameOrIpAddressChanged:
				case BeginReason.UserNameOrPasswordChanged:
					// Any user request to change connection info resets reconnection count.
					reconnectionCount = 0;

					if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
					{
						RequestDisconnect();
					}
					else
					{
						RequestSetManualDdm();
					}
					break;
				case BeginReason.ReconnectionRequested:
					if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
					{
						// Any user reconnection attempt resets reconnection count.
						reconnectionCount = 0;

						RequestSetManualDdm();
					}
					break;
				case BeginReason.DdmDisconnected:
					if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
					{
						reconnectionCount++;
						if (reconnectionCount == MaximumReconnectionAttempts)
						{
							trace.TraceEvent(TraceEventType.Warning, 0, "Maximum reconnection attempts reached. Will not try again if this attempt fails.");
						}
						RequestSetManualDdm();
					}
					break;
				case BeginReason.SelectedDomainChanged:
					if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
					{
						FindCurrentDomain();
					}
					else
					{
						RequestSetManualDdm();
					}
					break;
				default:
					PriroraAssert.Assert(false, $"Unhandled begin reason ({request.BeginReason})");
					StopStateMachine();
					break;
			}

			// A first step that stopped the pass has already set request to null, so the result is
			// then false and the watchdog stays quiet. An empty address is one such case.
			haveTemporaryCredentials = request != null && request.HasAllData && !request.SelectedDomainName.IsAdHocDomainName();
			EnableReconnection();
		}

		private static void EnableReconnection()
		{
			// The switch is invalid only when the handler is neither connected nor connecting and
			// either automatic reconnection is off or the count is 5. A count of 5 with the
			// handler Disconnected gives invalid; the same count while Connecting gives valid.
			bool disable = (!haveTemporaryCredentials || reconnectionCount == MaximumReconnectionAttempts) && DanteAPI.DomainHandler.State != DomainHandlerState.Connected && DanteAPI.DomainHandler.State != DomainHandlerState.Connecting;
			AttemptReconnection.SetInputValidity(disable ? InputValidity.InputInvalid : InputValidity.InputValid, true);
		}

		private static void RequestDisconnect()
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting disconnect");
			// The state is set before the request is sent, so the 10 s timeout also covers a
			// callback that never arrives.
			SetState(State.RequestingDisconnect);
			DanteAPI.DomainHandler.RequestDisconnect(new DomainHandlerRequest { Callback = DomainHandlerRequestCallback });
		}

		private static void DomainHandlerRequestCallback(DomainHandlerRequest domainHandlerRequest)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "DomainHandlerRequestCallback");
			// Callbacks only queue the response, and every decision stays on the state machine
			// thread.
			responses.Enqueue(new RequestResponse(domainHandlerRequest));
		}

		private static void RequestSetManualDdm()
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting set manual DDM");

			// Uses the pass snapshot, not the live setting. A missing address ends the pass.
			string ddm = request?.DdmNameOrIpAddress;
			if (!string.IsNullOrEmpty(ddm))
			{
				SetState(State.RequestingSetManualDdm);
				// The port is always DefaultPort (8443), which is the value the DdmPort output
				// shows.
				DanteAPI.DomainHandler.RequestSetManualDdm(new SetManualDdmRequest(ddm, DefaultPort) { Callback = SetManualDdmRequestCallback });
			}
			else
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "State {0} cannot set manual DDM without all data. Stopping.", state);
				StopStateMachine();
			}
		}

		private static void SetManualDdmRequestCallback(SetManualDdmRequest setManualDdmRequest)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "SetManualDdmRequestCallback");
			responses.Enqueue(new RequestResponse(setManualDdmRequest));
		}

		private static void RequestInitiateConnection()
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting initiate connection");

			string userName = request?.UserName;
			string userPassword = request?.UserPassword;

			// Both credentials must be non-empty; otherwise the pass stops, and the log records
			// which of the two was present.
			if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(userPassword))
			{
				SetState(State.RequestingInitiateConnection);
				DanteAPI.DomainHandler.RequestInitiateConnection(new InitiateConnectionRequest(userName, userPassword) { Callback = InitiateConnectionRequestCallback });
			}
			else
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "State {0} cannot initiate connection without all data ({1}, {2}). Stopping.", state, !string.IsNullOrEmpty(userName), !string.IsNullOrEmpty(userPassword));
				StopStateMachine();
			}
		}

		private static void InitiateConnectionRequestCallback(InitiateConnectionRequest initiateConnectionRequest)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "InitiateConnectionRequestCallback");
			responses.Enqueue(new RequestResponse(initiateConnectionRequest));
		}

		/// <summary>
		/// Ad-hoc names are sent as DanteDomainUuid.AdHoc, and any other name is sent as it is. An
		/// empty name stops the pass.
		/// </summary>
		private static void FindCurrentDomain()
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting set current domain");

			string selectedDomainName = request?.SelectedDomainName;

			if (!string.IsNullOrEmpty(selectedDomainName))
			{
				SetState(State.RequestingSetCurrentDomain);
				if (selectedDomainName.IsAdHocDomainName())
				{
					DanteAPI.DomainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(DanteDomainUuid.AdHoc) { Callback = SetCurrentDomainRequestCallback });
				}
				else
				{
					DanteAPI.DomainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(selectedDomainName) { Callback = SetCurrentDomainRequestCallback });
				}
			}
			else
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "State {0} cannot set current domain without all data. Stopping.", state);
				StopStateMachine();
			}
		}

		private static void SetCurrentDomainRequestCallback(SetCurrentDomainRequest setCurrentDomainRequest)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "SetCurrentDomainRequestCallback");
			responses.Enqueue(new RequestResponse(setCurrentDomainRequest));
			// The current domain output is updated here on the callback thread, while the state
			// change waits for the state machine thread. An empty domain name is shown as the
			// ad-hoc name.
			if (setCurrentDomainRequest.WasSuccessful)
			{
				if (!string.IsNullOrEmpty(setCurrentDomainRequest.DomainName))
				{
					CurrentDomain.SendValue(setCurrentDomainRequest.DomainName);
				}
				else
				{
					CurrentDomain.SendValue(AdHocDomainExtensions.PreferredAdHocName);
				}
			}
		}

		/// <summary>
		/// Drains the whole response queue on each call. A success moves to nextStateIfSuccess, or
		/// stops when that is Stopped. A failure stops the pass. No matching response means another
		/// poll under the timeout.
		/// </summary>
		private static void WaitForResponse<T>(State nextStateIfSuccess)
		{
			// Clear queue in case more than one response has been queued
			RequestResponse rr = null;
			// Keeps only the last response of the wanted request type. rr stays null when there is
			// none, and the state then waits under the timeout.
			RequestResponse next;
			while (responses.TryDequeue(out next))
			{
				// throw out any other request type, e.g. a late callback of a timed-out step
				if (next.Request is T)
					rr = next;
			}

			if (rr != null)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "WaitForResponse got {0}", rr.Request);
				// A failed response stops the pass.
				if (rr.Request is T && rr.Request.WasSuccessful)
				{
					if (nextStateIfSuccess == State.Stopped)
					{
						StopStateMachine();
					}
					else
					{
						SetState(nextStateIfSuccess);
					}
				}
				else
				{
					trace.TraceEvent(TraceEventType.Warning, 0, "State {0} request failed ({1}). Stopping.", state, rr.Request);
					StopStateMachine();
				}
			}
			else
			{
				WaitALittleEnforceTimeout();
			}
		}

		private static void WaitALittleEnforceTimeout()
		{
			// Measured from the last SetState, so each state gets its own 10 s: 10000 ms elapsed
			// still waits, and 10001 ms stops.
			if (StateElapsed > NormalTimeout_ms)
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "Timed out in state {0}. Stopping.", state);
				StopStateMachine();
			}
			else
			{
				WaitALittle();
			}
		}

		private static void WaitALittle()
		{
			Thread.Sleep(StateMachineSleep_ms);
		}

		/// <summary>
		/// Leaves beginStateMachineQueue untouched, so a pass queued during this one is taken on
		/// the next Stopped iteration.
		/// </summary>
		private static void StopStateMachine()
		{
			request = null;
			ClearQueue();
			SetState(State.Stopped);
		}

		/**
		 * Clear the response queue until it's empty.
		 */
		private static void ClearQueue()
		{
			RequestResponse rr;
			while (!responses.IsEmpty && responses.TryDequeue(out rr))
			{
			}
		}

		private static void SetState(State newState)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Switching to state {0}", newState);

			state = newState;
			// Restarts the per-state timeout that StateElapsed measures.
			stateChangeTimestamp = Environment.TickCount;
		}

		#endregion

		#region Command interpreter

		/*----------------------------------------------------
			AddCommands

			Adds commands to the command interpreter when the control system starts for testing.
			These commands are not available to the user.
		----------------------------------------------------*/
		private static void AddCommands()
		{
			// Registers test commands under the DanteDomains level of the shared command
			// interpreter.
			CmdLevel dante = Singleton<Interp>.Instance.FindOrAddLevel("DanteDomains", "The Tempest Dante class that drives the base Dante domains functionality.");

			#region DDM Name or IP Address

			dante.AddCmd(new Cmd("PrintDdmNameOrIpAddress", "Prints the name or IP address set for the DDM.", PrintDdmNameOrIpAddress));

			dante.AddCmd(new Cmd("SetDdmNameOrIpAddress", "Sets the name or IP address for the DDM.", SetDdmNameOrIpAddress,
				new MandatoryArgument("NameOrIpAddress", "The name or IP address for the DDM")));

			#endregion

			#region DDM user credentials

			dante.AddCmd(new Cmd("PrintDdmUserCredentials", "Prints the user credentials for logging into the DDM.", PrintDdmUserCredentials));

			
			dante.AddCmd(new Cmd("SetDdmUserCredentials", "Sets the user credentials for logging into the DDM.", SetDdmUserCredentials,
				new MandatoryArgument("Name", "The user name"),
				new MandatoryArgument("Password", "The user password")));

			#endregion
			
			#region Selected Domain

			dante.AddCmd(new Cmd("PrintRequestedDomain", "Prints the domain that the user wants to connect to.", PrintRequestedDomain));

			dante.AddCmd(new Cmd("SetRequestedDomain", "Sets the domain that the user wants to connect to.", SetRequestedDomain, new MandatoryArgument("Name", "The name of the domain to request")));

			#endregion

			#region State machine

			// Builds the help text as the enum names, each preceded by a space, e.g. "
			// SystemInitialised DdmDisconnected ...".
			string reasons = string.Empty;
			foreach (string reason in Enum.GetNames(typeof(BeginReason)))
			{
				reasons += " " + reason;
			}
			dante.AddCmd(new Cmd("BeginStateMachine", "Begins a state machine pass with a given reason.", BeginStateMachine, new MandatoryArgument("BeginReason", "The reason to begin the state machine pass. Reasons are:" + reasons)));

			#endregion
		}

		private static void PrintDdmNameOrIpAddress()
		{
			Console.WriteLine("DDM Name or IP Address: {0}", DdmNameOrIpAddress.CurrentTextValue.TxtValue);
		}

		private static void SetDdmNameOrIpAddress(UserArgumentValues commandArgumentValues)
		{
			string ddmNameOrIpAddress;
			if (!commandArgumentValues.GetValueForArgument("NameOrIpAddress", out ddmNameOrIpAddress))
			{
				Console.WriteLine("A name or IP address must be supplied.");
				return;
			}

			Console.WriteLine("Setting DDM name or IP address to {0}", ddmNameOrIpAddress);
			// Sets the same assigner function the user edits, so any ValueChanged handling is
			// shared with user input.
			DdmNameOrIpAddress.SetValue(new TextValueEventArgs(ddmNameOrIpAddress), false);
		}

		private static void PrintDdmUserCredentials()
		{
			// Don't print the password
			Console.WriteLine("DDM user name: {0}, password not accessible", UserName.CurrentTextValue.TxtValue);
		}

		private static void SetDdmUserCredentials(UserArgumentValues commandArgumentValues)
		{
			string name;
			if (!commandArgumentValues.GetValueForArgument("Name", out name))
			{
				Console.WriteLine("A user name must be supplied.");
				return;
			}
			string password;
			if (!commandArgumentValues.GetValueForArgument("Password", out password))
			{
				Console.WriteLine("A user password must be supplied.");
				return;
			}

			Console.WriteLine("Setting DDM name {0}, password not shown", name);
			UserName.SetValue(new TextValueEventArgs(name), false);
			// The name is set before the password. The name handler clears the password without
			// queuing a pass, so the password set next is the one that starts the pass.
			UserPassword.SetValue(new TextValueEventArgs(password), false);
		}

		private static void PrintRequestedDomain()
		{
			Console.WriteLine("Requested domain: {0}", SelectedDomain.CurrentTextValue.TxtValue);
		}

		private static void SetRequestedDomain(UserArgumentValues commandArgumentValues)
		{
			string requestedDomain;
			if (!commandArgumentValues.GetValueForArgument("Name", out requestedDomain))
			{
				Console.WriteLine("A name must be supplied.");
				return;
			}

			Console.WriteLine("Setting requested domain to {0}", requestedDomain);
			SelectedDomain.SetValue(new TextValueEventArgs(requestedDomain), false);
		}

		/// <summary>
		/// Command overload of BeginStateMachine. Enum.TryParse is case-sensitive and also accepts
		/// numbers, so "99" parses to an undefined reason, which SetRequest asserts on and stops.
		/// </summary>
		private static void BeginStateMachine(UserArgumentValues commandArgumentValues)
		{
			string beginReasonString;
			BeginReason beginReason;
			if (!commandArgumentValues.GetValueForArgument("BeginReason", out beginReasonString) || !Enum.TryParse(beginReasonString, out beginReason))
			{
				Console.WriteLine("Unhandled begin reason.");
				Console.WriteLine("Begin reasons are:");
				foreach (string beginReason2 in Enum.GetNames(typeof (BeginReason)))
				{
					Console.WriteLine(beginReason2);
				}
				return;
			}

			Console.WriteLine("Beginning state machine with {0}", beginReason);
			BeginStateMachine(beginReason);
		}

		#endregion

		#endregion
	}
}

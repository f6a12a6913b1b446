/*
 * Keeps the Dante device connected to its configured DDM through one background state machine that
 * works through a fixed sequence of domain-handler requests. Setting changes, console commands,
 * the reconnect switch and automatic retries all start a pass the same way: they enqueue a
 * BeginRequest snapshot. The state machine thread dequeues that snapshot only when it is Stopped
 * and the handler is not disconnecting or connecting. Handler callbacks only enqueue a
 * RequestResponse, and the thread polls that queue and the handler state to move through
 * disconnect, set manual DDM, initiate connection and set current domain in order. Each step has a
 * 10 second limit. Separate handler events refresh the published LED, state text, available
 * domains and current domain.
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
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
	internal static class ClientProviderDirectoryManager
	{
		#region Inner classes

		/// <summary>
		/// An immutable snapshot of the settings taken when a pass is requested. A pass therefore
		/// uses the values from that moment, even if a setting changes while the pass is still
		/// running.
		/// </summary>
		private class BeginRequest
		{
			private readonly BeginReason reason;
			private readonly string ddmAddress;
			private readonly string user;
			private readonly string password;
			private readonly string domainName;

			public BeginRequest(BeginReason reason, string ddmAddress, string user,
				string password, string domainName)
			{
				this.reason = reason;
				this.ddmAddress = ddmAddress;
				this.user = user;
				this.password = password;
				this.domainName = domainName;
			}

			public BeginReason BeginReason
			{
				get { return reason; }
			}

			public string DdmNameOrIpAddress
			{
				get { return ddmAddress; }
			}

			public string UserName
			{
				get { return user; }
			}

			public string UserPassword
			{
				get { return password; }
			}

			public string SelectedDomainName
			{
				get { return domainName; }
			}

			/// <summary>
			/// These checks test the snapshot's copies and not the live settings. Begin uses them
			/// to decide whether the device should be connected after the pass.
			/// </summary>
			public bool HasDdmNameOrIpAddress()
			{
				return !string.IsNullOrEmpty(DdmNameOrIpAddress);
			}

			public bool HasUserCredentials()
			{
				return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(UserPassword);
			}

			public bool HasAllDetails()
			{
				return HasDdmNameOrIpAddress() && HasUserCredentials();
			}
		}

		/// <summary>
		/// Wraps a completed handler request so that callbacks can hand it to the state machine
		/// thread. WaitForResponse later checks the request's runtime type and WasSuccessful.
		/// </summary>
		private class RequestResponse
		{
			private readonly Request request;

			public RequestResponse(Request request)
			{
				this.request = request;
			}

			public Request Request
			{
				get { return request; }
			}
		}
		/// <summary>
		/// Each value has its own case in Begin, which picks the first step of the pass. The names
		/// also form the argument text of the BeginStateMachine command and are parsed back from
		/// it.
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
		/// Requesting states wait for the handler callback, and Awaiting states poll the handler
		/// state. A full pass runs RequestingDisconnect to RequestingSetCurrentDomain in
		/// declaration order and ends in Stopped. Shorter passes enter the sequence part way
		/// through.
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
		#endregion

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteDomains", SourceLevels.Information);
		/// <summary>
		/// Only the state machine thread writes this, through SwitchState. ReduceView reads it
		/// while it waits at startup.
		/// </summary>
		private static ClientProviderDirectoryManager.State state = ClientProviderDirectoryManager.State.Stopped;
		/// <summary>
		/// Holds the Environment.TickCount at the last SwitchState. TimeInState measures from it
		/// for the 10 second step timeout.
		/// </summary>
		private static int stateEnteredTickCount = 0;
		/// <summary>
		/// Holds the request of the pass in progress. Stop sets it to null, and the Request methods
		/// then find no data and stop instead of sending.
		/// </summary>
		private static BeginRequest currentBegin;
		/// <summary>
		/// Set at the end of each Begin. When true, the Stopped state treats a handler that is not
		/// Connected as a dropped connection and retries.
		/// </summary>
		private static bool shouldBeConnected = false;
		/// <summary>
		/// Counts automatic DdmDisconnected retries since the last success or user-initiated pass.
		/// Automatic retries stop once it reaches MaxReconnectionAttempts.
		/// </summary>
		private static int reconnectionAttempts = 0;
		/// <summary>
		/// Producers on any thread add to this queue. Only the state machine thread removes from
		/// it, and only while Stopped.
		/// </summary>
		private static readonly ConcurrentQueue<BeginRequest> beginRequests = new ConcurrentQueue<BeginRequest>();
		/// <summary>
		/// Handler callbacks fill this queue. The thread drains it in WaitForResponse, and Begin
		/// and Stop clear it so that replies from an older pass cannot advance a new one.
		/// </summary>
		private static readonly ConcurrentQueue<RequestResponse> responses = new ConcurrentQueue<RequestResponse>();
		private const int SleepIntervalMs = 1000;
		private const int StateTimeoutMs = 10000;
		private static readonly FormOptionsDirectoryManager ddmNameOrIpAddress = new FormOptionsDirectoryManager(new FunctionId("DanteDomains.DdmNameOrIpAddress", AssignerRegularity.Error, AssignerRegularityHelper.Min(AssignerRegularity.Error), 0),string.Empty, new string[] { "DdmN", "DDM Name/IP Address" });
		private const int MaxReconnectionAttempts = 5;
		private const int DdmPort = 8443;
		private static readonly ReadonlyStringAssignerFunction ddmPort = new ReadonlyStringAssignerFunction("DanteDomains.DdmPort", AssignerRegularity.Error, AssignerRegularityHelper.Min(AssignerRegularity.Error), 0, DdmPort.ToString(), null);
		private static readonly ReadonlyLedAssignerFunction domainHandlerState = new ReadonlyLedAssignerFunction("DanteDomains.DomainHandlerState", AssignerRegularity.Error, AssignerRegularityHelper.Min(AssignerRegularity.Error), 0, LedStatus.Off, null, LedColourType.Off);
		private static readonly ReadonlyStringAssignerFunction domainHandlerStateDescription = new ReadonlyStringAssignerFunction("DanteDomains.DomainHandlerStateDescription", AssignerRegularity.Error, AssignerRegularityHelper.Min(AssignerRegularity.Error), 0, DomainHandlerState.Disconnected.ToString(), null);
		private static readonly FormOptionsDirectoryManager userName = new FormOptionsDirectoryManager(new FunctionId("DanteDomains.UserName", AssignerRegularity.Error, AssignerRegularityHelper.Min(AssignerRegularity.Error), 0),string.Empty, new string[] { "UsrN", "User Name" });
		private static readonly ProjectDirectoryManager userPassword = new ProjectDirectoryManager(new FunctionId("DanteDomains.UserPassword", AssignerRegularity.Error, AssignerRegularityHelper.Min(AssignerRegularity.Error), 0),string.Empty, new string[] { "UsrP", "User Password" });
		private static readonly List<string> noDomains = new List<string>();
		private static readonly ReadonlyStringListAssignerFunction availableDomains = new ReadonlyStringListAssignerFunction("DanteDomains.AvailableDomains", AssignerRegularity.Error, AssignerRegularityHelper.Min(AssignerRegularity.Error), 0, new StringListValueEventArgs(noDomains), null);
		/// <summary>
		/// Defaults to the preferred ad hoc name. While it holds exactly that name, Begin leaves
		/// shouldBeConnected false, so no automatic retries happen.
		/// </summary>
		private static readonly FormOptionsDirectoryManager selectedDomain = new FormOptionsDirectoryManager(new FunctionId("DanteDomains.SelectedDomain", AssignerRegularity.Error, AssignerRegularityHelper.Min(AssignerRegularity.Error), 0),AdHocDomainExtensions.PreferredAdHocName, new string[] { "SelD", "Selected Domain" });
		private static readonly ReadonlyStringAssignerFunction currentDomain = new ReadonlyStringAssignerFunction("DanteDomains.CurrentDomain", AssignerRegularity.Error, AssignerRegularityHelper.Min(AssignerRegularity.Error), 0, AdHocDomainExtensions.PreferredAdHocName, null);
		/// <summary>
		/// Toggling this switch calls OnReconnectionRequested. UpdateReconnectionValidity enables
		/// or disables it as input.
		/// </summary>
		private static readonly LedEventTriggerSwitchAssignerFunction attemptReconnection = new LedEventTriggerSwitchAssignerFunction("DanteDomains.AttemptReconnection", AssignerRegularity.Error, AssignerRegularityHelper.Min(AssignerRegularity.Error), 0, new[] { "Recon", "Reconnect" }, OnReconnectionRequested,LedStatus.Solid, LedStatus.Off);
		private static readonly ReadonlyBoolAssignerFunction haveAllDetails = new ReadonlyBoolAssignerFunction("DanteDomains.HaveAllDetails", AssignerRegularity.Error, AssignerRegularityHelper.Min(AssignerRegularity.Error), 0, BoolValueEventArgs.False, new[] { "All", "Have All Details" });

		#region Commands
		private static void RegisterCommands()
		{
			// Groups all commands under a DanteDomains level of the command interpreter, created
			// if it does not exist yet.
			var level = Singleton<Interp>.Instance.FindOrAddLevel("DanteDomains", "The Tempest Dante class that drives the base Dante domains functionality.");
			level.AddCmd(new Cmd("PrintDdmNameOrIpAddress", "Prints the name or IP address set for the DDM.", PrintDdmNameOrIpAddress));
			level.AddCmd(new Cmd("SetDdmNameOrIpAddress", "Sets the name or IP address for the DDM.", SetDdmNameOrIpAddress,
				new Argument[] { new MandatoryArgument("NameOrIpAddress", "The name or IP address for the DDM") }));
			level.AddCmd(new Cmd("PrintDdmUserCredentials", "Prints the user credentials for logging into the DDM.", PrintDdmUserCredentials));
			level.AddCmd(new Cmd("SetDdmUserCredentials", "Sets the user credentials for logging into the DDM.", SetDdmUserCredentials,
				new Argument[]
				{
					new MandatoryArgument("Name", "The user name"),
					new MandatoryArgument("Password", "The user password")
				}));
			level.AddCmd(new Cmd("PrintRequestedDomain", "Prints the domain that the user wants to connect to.", PrintRequestedDomain));
			level.AddCmd(new Cmd("SetRequestedDomain", "Sets the domain that the user wants to connect to.", SetRequestedDomain,
				new Argument[] { new MandatoryArgument("Name", "The name of the domain to request") }));
			// Builds a space-led list of reason names for the help text, such as "
			// SystemInitialised DdmDisconnected ...".
			var reasons = string.Empty;
			foreach (var reasonName in Enum.GetNames(typeof(BeginReason)))
			{
				reasons += " " + reasonName;
			}
			level.AddCmd(new Cmd("BeginStateMachine", "Begins a state machine pass with a given reason.", BeginStateMachine,
				new Argument[] { new MandatoryArgument("BeginReason", "The reason to begin the state machine pass. Reasons are:" + reasons) }));
		}
		private static void PrintDdmNameOrIpAddress()
		{
			Console.WriteLine("DDM Name or IP Address: {0}", ddmNameOrIpAddress.CurrentTextValue.TxtValue);
		}

		private static void SetDdmNameOrIpAddress(UserArgumentValues args)
		{
			if (!args.GetValueForArgument("NameOrIpAddress", out var address))
			{
				Console.WriteLine("A name or IP address must be supplied.");
				return;
			}

			Console.WriteLine("Setting DDM name or IP address to {0}", address);
			ddmNameOrIpAddress.SetValue(new TextValueEventArgs(address));
		}

		private static void PrintDdmUserCredentials()
		{
			// The password is never printed, only the user name.
			Console.WriteLine("DDM user name: {0}, password not accessible", userName.CurrentTextValue.TxtValue);
		}

		private static void SetDdmUserCredentials(UserArgumentValues args)
		{
			if (!args.GetValueForArgument("Name", out var name))
			{
				Console.WriteLine("A user name must be supplied.");
				return;
			}

			if (!args.GetValueForArgument("Password", out var password))
			{
				Console.WriteLine("A user password must be supplied.");
				return;
			}

			Console.WriteLine("Setting DDM name {0}, password not shown", name);
			// The name must be set first. OnUserNameChanged resets the password, so setting the
			// password first would wipe out the value just supplied. Setting the password
			// afterwards is what requests the pass.
			userName.SetValue(new TextValueEventArgs(name));
			userPassword.SetValue(new TextValueEventArgs(password));
		}

		private static void PrintRequestedDomain()
		{
			Console.WriteLine("Requested domain: {0}", selectedDomain.CurrentTextValue.TxtValue);
		}

		private static void SetRequestedDomain(UserArgumentValues args)
		{
			if (!args.GetValueForArgument("Name", out var name))
			{
				Console.WriteLine("A name must be supplied.");
				return;
			}

			Console.WriteLine("Setting requested domain to {0}", name);
			selectedDomain.SetValue(new TextValueEventArgs(name));
		}

		private static void BeginStateMachine(UserArgumentValues args)
		{
			// Enum.TryParse matches names case-sensitively and also accepts numeric text. A
			// missing argument or an unknown name prints the valid reasons instead.
			if (!args.GetValueForArgument("BeginReason", out var reasonText) || !Enum.TryParse(reasonText, out BeginReason reason))
			{
				Console.WriteLine("Unhandled begin reason.");
				Console.WriteLine("Begin reasons are:");
				foreach (var reasonName in Enum.GetNames(typeof(BeginReason)))
				{
					Console.WriteLine(reasonName);
				}
				return;
			}

			Console.WriteLine("Beginning state machine with {0}", reason);
			// This only queues the pass. The state machine thread picks it up when it is Stopped.
			RequestBeginStateMachine(reason);
		}
		#endregion

		#region Start/stop
		/// <summary>
		/// The int subtraction is unchecked, so it still gives elapsed milliseconds across a
		/// TickCount wrap.
		/// </summary>
		private static int TimeInState => Environment.TickCount - stateEnteredTickCount;

		private static bool HasDdmNameOrIpAddress()
		{
			return !string.IsNullOrEmpty(ddmNameOrIpAddress.CurrentTextValue.TxtValue);
		}

		private static bool HasUserCredentials()
		{
			return !string.IsNullOrEmpty(userName.CurrentTextValue.TxtValue) && !string.IsNullOrEmpty(userPassword.CurrentTextValue.TxtValue);
		}

		private static bool HasAllDetails()
		{
			return HasDdmNameOrIpAddress() && HasUserCredentials();
		}

		/// <summary>
		/// Wires up handler events, starts the state machine thread, and subscribes to setting
		/// changes. If every detail is already present, it blocks the caller for up to 20 seconds
		/// while the first connection attempt runs. Commands are registered only after that wait.
		/// </summary>
		public static void ReduceView()
		{
			DanteAPI.DomainHandler.StateChanged += (sender, args) => UpdateDomainHandlerState();
			// Publishes the handler state once at once, so the displays do not wait for the first
			// StateChanged event.
			UpdateDomainHandlerState();

			DanteAPI.DomainHandler.DomainDataChanged += (sender, args) => UpdateDomainData();

			var thread = new Thread(StateMachineThread) { Name = "Dante Domains State Machine Thread", IsBackground = true, Priority = ThreadPriority.Normal };
			ThreadManager.Add(thread);
			thread.Start();

			// The change handlers are attached after ExtractReference. Loading the stored values
			// should therefore not be reported as user changes that trigger passes.
			ddmNameOrIpAddress.ExtractReference();
			userName.ExtractReference();
			userPassword.ExtractReference();
			selectedDomain.ExtractReference();

			ddmNameOrIpAddress.childPathAndfirstAddress += OnDdmNameOrIpAddressChanged;
			userName.childPathAndfirstAddress += OnUserNameChanged;
			userPassword.childPathAndfirstAddress += OnUserPasswordChanged;
			selectedDomain.childPathAndfirstAddress += OnSelectedDomainChanged;

			// Without a DDM address, user name and password, no startup pass is queued. The device
			// then remains in whatever domain state the handler is in.
			if (HasAllDetails())
			{
				haveAllDetails.SendValue(true);
				var startTickCount = Environment.TickCount;
				RequestBeginStateMachine(BeginReason.SystemInitialised);
				// Polls once a second until the handler is Connected and the pass has returned to
				// Stopped, or until 20000 ms have passed. Waiting for Stopped as well lets the
				// set-current-domain step finish before startup continues.
				while ((DanteAPI.DomainHandler.State != DomainHandlerState.Connected || state != State.Stopped)
				       && Environment.TickCount - startTickCount < 20000)
				{
					Thread.Sleep(SleepIntervalMs);
				}

				if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
				{
					trace.TraceInformation("Connected to DDM in {0} ms.", Environment.TickCount - startTickCount);
				}
				else
				{
					trace.TraceEvent(TraceEventType.Error, 0, "Unable to connect to DDM in {0} ms. Session will continue in unmanaged domain.", Environment.TickCount - startTickCount);
				}
			}
			RegisterCommands();
		}

		private static void OnDdmNameOrIpAddressChanged(object sender, string value)
		{
			// A new DDM makes the previous domain choice meaningless, so the selection returns to
			// the ad hoc name before the reconnect pass is queued.
			selectedDomain.SetValue(new TextValueEventArgs(AdHocDomainExtensions.PreferredAdHocName));

			haveAllDetails.SendValue(HasAllDetails());
			RequestBeginStateMachine(BeginReason.DdmNameOrIpAddressChanged);
		}

		/// <summary>
		/// A name change alone does not request a pass. The password is reset, and the pass starts
		/// when a new password is entered.
		/// </summary>
		private static void OnUserNameChanged(object sender, string value)
		{
			// Detaches the password handler while resetting, so the reset itself does not queue a
			// pass with no password.
			userPassword.childPathAndfirstAddress -= OnUserPasswordChanged;
			try
			{
				userPassword.SetValue(userPassword.InitValue);
			}
			finally
			{
				userPassword.childPathAndfirstAddress += OnUserPasswordChanged;
			}
			haveAllDetails.SendValue(HasAllDetails());
		}

		private static void OnUserPasswordChanged(object sender, string value)
		{
			haveAllDetails.SendValue(HasAllDetails());
			RequestBeginStateMachine(BeginReason.UserNameOrPasswordChanged);
		}
		private static void OnSelectedDomainChanged(object sender, string value)
		{
			RequestBeginStateMachine(BeginReason.SelectedDomainChanged);
		}
		/// <summary>
		/// Maps the handler state to the LED: blinking yellow while connecting, solid yellow when
		/// connected, and solid red for any other state. On Disconnected it also clears the domain
		/// list and shows the ad hoc name.
		/// </summary>
		private static void UpdateDomainHandlerState()
		{
			var handlerState = DanteAPI.DomainHandler.State;

			LedValueEventArgs led;
			switch (handlerState)
			{
				case DomainHandlerState.Connecting:
					led = LedValueEventArgs.Create(LedStatus.Blinking, LedColourType.Yellow, LedColourType.Off);
					break;
				case DomainHandlerState.Connected:
					led = LedValueEventArgs.Create(LedStatus.Solid, LedColourType.Yellow, LedColourType.Off);
					break;
				default:
					led = LedValueEventArgs.Create(LedStatus.Solid, LedColourType.Red, LedColourType.Off);
					break;
			}
			domainHandlerState.SendToDisplays(led);

			domainHandlerStateDescription.SendValue(handlerState.ToString());
			if (handlerState == DomainHandlerState.Disconnected)
			{
				availableDomains.SendValue(noDomains);
				currentDomain.SendValue(AdHocDomainExtensions.PreferredAdHocName);
			}

			// Called on every state change because the reconnect switch depends on whether the
			// handler is Connected or Connecting.
			UpdateReconnectionValidity();
		}

		/// <summary>
		/// Runs on DomainDataChanged. Both requests complete asynchronously through their
		/// callbacks.
		/// </summary>
		private static void UpdateDomainData()
		{
			RequestAvailableDomains();

			RequestCurrentDomain();
		}

		private static void RequestAvailableDomains()
		{
			if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
			{
				var domainHandler = DanteAPI.DomainHandler;
				domainHandler.RequestGetDomainData(new GetDomainDataRequest { Callback = OnDomainDataReceived });
			}
			else
			{
				availableDomains.SendValue(noDomains);
			}
		}

		private static void OnDomainDataReceived(GetDomainDataRequest request)
		{
			if (request.WasSuccessful)
			{
				// A null domain list publishes the shared empty list. Names are sorted so the
				// displayed order does not depend on the order the handler returns.
				var names = request.DomainData?.Select(info => info.GetCheckedName()).ToList() ?? noDomains;
				names.Sort();
				availableDomains.SendValue(names);
			}
		}

		/// <summary>
		/// When not connected, the ad hoc name is published directly instead of asking the handler.
		/// </summary>
		private static void RequestCurrentDomain()
		{
			if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
			{
				var domainHandler = DanteAPI.DomainHandler;
				domainHandler.RequestGetCurrentDomainInfo(new GetCurrentDomainInfoRequest { Callback = OnCurrentDomainInfoReceived });
			}
			else
			{
				currentDomain.SendValue(AdHocDomainExtensions.PreferredAdHocName);
			}
		}

		private static void OnCurrentDomainInfoReceived(GetCurrentDomainInfoRequest request)
		{
			// A failed request leaves the published current domain unchanged.
			if (request.WasSuccessful)
			{
				var name = request.CurrentDomainInfo?.GetCheckedName() ?? AdHocDomainExtensions.PreferredAdHocName;
				currentDomain.SendValue(name);
			}
		}
		private static void OnReconnectionRequested()
		{
			RequestBeginStateMachine(BeginReason.ReconnectionRequested);
		}

		#endregion

		#region Work methods
		/// <summary>
		/// The current settings are copied at enqueue time. Two changes in quick succession
		/// therefore queue two passes, each with its own snapshot, and they run one after the
		/// other.
		/// </summary>
		private static void RequestBeginStateMachine(BeginReason reason)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "RequestBeginStateMachine with {0}", reason);
			beginRequests.Enqueue(new BeginRequest(reason, ddmNameOrIpAddress.CurrentTextValue.TxtValue,
				userName.CurrentTextValue.TxtValue, userPassword.CurrentTextValue.TxtValue,
				selectedDomain.CurrentTextValue.TxtValue));
		}

		/// <summary>
		/// The only place passes run. Each loop iteration takes at most one step, and most
		/// non-advancing branches sleep for SleepIntervalMs, so the loop polls about once a second.
		/// Exceptions are logged and the loop continues, unless the process is set to terminate on
		/// unhandled exceptions.
		/// </summary>
		private static void StateMachineThread()
		{
			ThreadManager.Add();
			while (!LifetimeManagement.ApplicationIsShuttingDown)
			{
				try
				{
					switch (state)
					{
						case State.Stopped:
							// Queued requests wait while the handler is mid-transition, so a new
							// pass never starts against a half-finished disconnect or connect.
							if (DanteAPI.DomainHandler.State == DomainHandlerState.Disconnecting
								|| DanteAPI.DomainHandler.State == DomainHandlerState.Connecting)
							{
								Thread.Sleep(SleepIntervalMs);
							}
							else
							{
								BeginRequest begin;
								if (beginRequests.TryDequeue(out begin))
								{
									Begin(begin);
								}
								else
								{
									// This is the idle path with no queued request. It retries
									// only when a connection is expected and no ConMon client is
									// running.
									if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
									{
										if (shouldBeConnected)
										{
											if (!DanteAPI.ConMonClientExists || DanteAPI.ConMonClient.State == ClientState.Stopped)
											{
												// Example: after five automatic retries,
												// reconnectionAttempts is 5. The check 5 < 5 fails,
												// so the thread only sleeps until the user asks to
												// reconnect or changes a setting.
												if (reconnectionAttempts < MaxReconnectionAttempts)
												{
													trace.TraceEvent(TraceEventType.Error, 0, "DDM is not connected. Requesting reconnection.");
													RequestBeginStateMachine(BeginReason.DdmDisconnected);
													// Breaks without sleeping, so the next iteration
													// dequeues this retry at once.
													break;
												}
											}
										}
										Thread.Sleep(SleepIntervalMs);
									}
									else
									{
										Thread.Sleep(SleepIntervalMs);
									}
								}
							}
							break;
						case State.RequestingDisconnect:
							WaitForResponse<DomainHandlerRequest>(State.AwaitingDisconnect);
							break;
						case State.AwaitingDisconnect:
							// The manual DDM is set only after the handler has actually reached
							// Disconnected, not merely after the disconnect request has been
							// answered.
							if (DanteAPI.DomainHandler.State == DomainHandlerState.Disconnected)
							{
								RequestSetManualDdm();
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
							// Connection starts only once the handler is back in Disconnected
							// after the DDM change.
							if (DanteAPI.DomainHandler.State == DomainHandlerState.Disconnected)
							{
								RequestInitiateConnection();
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
							if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
							{
								// A completed connection resets the retry budget before the domain
								// is selected.
								reconnectionAttempts = 0;
								RequestSetCurrentDomain();
							}
							else
							{
								CheckForTimeout();
							}
							break;
						case State.RequestingSetCurrentDomain:
							// Stopped as the next state makes a successful domain change end the
							// pass through Stop, which also clears currentBegin.
							WaitForResponse<SetCurrentDomainRequest>(State.Stopped);
							break;
						default:
							PriroraAssert.Assert(false, string.Format("Unhandled state ({0})", state));
							Stop();
							Thread.Sleep(SleepIntervalMs);
							break;
					}
				}
				catch (Exception ex)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "StateMachineThread error {0}", ex);
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Picks the first step for the reason, then recomputes whether the device should stay
		/// connected and refreshes the reconnect switch. ClearResponses runs first so that a late
		/// callback from the previous pass cannot satisfy this one.
		/// </summary>
		private static void Begin(BeginRequest begin)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "Beginning with {0}", begin.BeginReason);

			currentBegin = begin;
			ClearResponses();
			switch (currentBegin.BeginReason)
			{
				case BeginReason.SystemInitialised: // fall through
				case BeginReason.DdmNameOrIpAddressChanged:
				case BeginReason.UserNameOrPasswordChanged:
					// User or startup changes get a fresh retry budget. A live connection must
					// first be dropped so that the new DDM or credentials take effect.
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
				case BeginReason.ReconnectionRequested:
					// A reconnect request while already connected leaves the state Stopped and
					// starts no steps.
					if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
					{
						reconnectionAttempts = 0;
						RequestSetManualDdm();
					}
					break;
				case BeginReason.DdmDisconnected:
					if (DanteAPI.DomainHandler.State != DomainHandlerState.Connected)
					{
						// Example: if the fifth retry brings the count to 5, the warning is
						// logged. The Stopped state will then not queue a sixth retry.
						reconnectionAttempts += 1;
						if (reconnectionAttempts == MaxReconnectionAttempts)
						{
							trace.TraceEvent(TraceEventType.Warning, 0, "Maximum reconnection attempts reached. Will not try again if this attempt fails.");
						}
						RequestSetManualDdm();
					}
					break;
				case BeginReason.SelectedDomainChanged:
					// When already connected, only the domain changes. Otherwise the full connect
					// sequence runs, ending with the domain selection.
					if (DanteAPI.DomainHandler.State == DomainHandlerState.Connected)
					{
						RequestSetCurrentDomain();
					}
					else
					{
						RequestSetManualDdm();
					}
					break;
				default:
					PriroraAssert.Assert(false, string.Format("Unhandled begin reason ({0})", currentBegin.BeginReason));
					Stop();
					break;
			}

			// If the switch stopped the pass, currentBegin is null and the null-conditional makes
			// this false. It is also false when the selection is exactly the preferred ad hoc
			// name.
			shouldBeConnected = currentBegin?.HasAllDetails() == true
				&& !currentBegin.SelectedDomainName.Equals(AdHocDomainExtensions.PreferredAdHocName, StringComparison.Ordinal);

			UpdateReconnectionValidity();
		}

		private static void UpdateReconnectionValidity()
		{
			// The switch is valid when no automatic retry will happen, either because a connection
			// is not expected or because retries are used up, and the handler is neither connected
			// nor connecting.
			var canReconnect = (!shouldBeConnected || reconnectionAttempts == MaxReconnectionAttempts)
				&& DanteAPI.DomainHandler.State != DomainHandlerState.Connected
				&& DanteAPI.DomainHandler.State != DomainHandlerState.Connecting;
			attemptReconnection.SetInputValidity(canReconnect ? InputValidity.Valid : InputValidity.Invalid, true);
		}

		private static void RequestDisconnect()
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, @"Requesting disconnect");
			// The state switches before the request is sent, so a callback that arrives
			// immediately is already awaited and the timeout starts from the send.
			SwitchState(State.RequestingDisconnect);
			var domainHandler = DanteAPI.DomainHandler;
			domainHandler.RequestDisconnect(new DomainHandlerRequest { Callback = DomainHandlerRequestCallback });
		}

		private static void DomainHandlerRequestCallback(DomainHandlerRequest request)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "DomainHandlerRequestCallback");
			responses.Enqueue(new RequestResponse(request));
		}

		private static void RequestSetManualDdm()
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting set manual DDM");
			// Uses the snapshot address, not the live setting. An empty address ends the pass.
			var address = currentBegin?.DdmNameOrIpAddress;
			if (!string.IsNullOrEmpty(address))
			{
				SwitchState(State.RequestingSetManualDdm);
				var domainHandler = DanteAPI.DomainHandler;
				// The port is always the fixed DdmPort, 8443, which is also what the read-only
				// ddmPort function shows.
				domainHandler.RequestSetManualDdm(new SetManualDdmRequest(address, DdmPort) { Callback = SetManualDdmRequestCallback });
			}
			else
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "State {0} cannot set manual DDM without all data. Stopping.", state);
				Stop();
			}
		}

		private static void SetManualDdmRequestCallback(SetManualDdmRequest request)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "SetManualDdmRequestCallback");
			responses.Enqueue(new RequestResponse(request));
		}

		private static void RequestInitiateConnection()
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting initiate connection");
			var name = currentBegin?.UserName;
			var password = currentBegin?.UserPassword;
			// Both the snapshot name and the snapshot password must be non-empty. The trace
			// records which one was missing as two booleans.
			if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(password))
			{
				SwitchState(State.RequestingInitiateConnection);
				var domainHandler = DanteAPI.DomainHandler;
				domainHandler.RequestInitiateConnection(new InitiateConnectionRequest(name, password) { Callback = InitiateConnectionRequestCallback });
			}
			else
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "State {0} cannot initiate connection without all data ({1}, {2}). Stopping.",
					state, !string.IsNullOrEmpty(name), !string.IsNullOrEmpty(password));
				Stop();
			}
		}

		private static void InitiateConnectionRequestCallback(InitiateConnectionRequest request)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "InitiateConnectionRequestCallback");
			responses.Enqueue(new RequestResponse(request));
		}

		private static void RequestSetCurrentDomain()
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Requesting set current domain");
			var domainName = currentBegin?.SelectedDomainName;
			if (!string.IsNullOrEmpty(domainName))
			{
				SwitchState(State.RequestingSetCurrentDomain);
				// Ad hoc names are selected by the fixed ad hoc UUID. Any other name is passed as
				// a name.
				if (domainName.IsAdHocDomainName())
				{
					var domainHandler = DanteAPI.DomainHandler;
					domainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(DanteDomainUuid.AdHoc) { Callback = SetCurrentDomainRequestCallback });
				}
				else
				{
					var domainHandler = DanteAPI.DomainHandler;
					domainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(domainName) { Callback = SetCurrentDomainRequestCallback });
				}
			}
			else
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "State {0} cannot set current domain without all data. Stopping.", state);
				Stop();
			}
		}

		private static void SetCurrentDomainRequestCallback(SetCurrentDomainRequest request)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "SetCurrentDomainRequestCallback");
			// The response is queued before the domain is published. The displayed domain
			// therefore updates even after the pass has been stopped by a timeout.
			responses.Enqueue(new RequestResponse(request));
			if (request.WasSuccessful)
			{
				// An empty name in a successful reply is shown as the preferred ad hoc name.
				if (!string.IsNullOrEmpty(request.DomainName))
				{
					currentDomain.SendValue(request.DomainName);
				}
				else
				{
					currentDomain.SendValue(AdHocDomainExtensions.PreferredAdHocName);
				}
			}
		}

		/// <summary>
		/// Drains the queue and keeps only the last response of the expected request type; others
		/// are discarded. The pass advances only if that response succeeded, and a failed one
		/// stops it.
		/// </summary>
		private static void WaitForResponse<TRequest>(State nextState)
		{
			RequestResponse response = null;
			RequestResponse next;
			while (responses.TryDequeue(out next))
			{
				// Queued responses of other request types are consumed and dropped here.
				if (next.Request is TRequest) response = next;
			}
			// With no matching response yet, the step keeps waiting until StateTimeoutMs has
			// passed in the current state.
			if (response != null)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "WaitForResponse got {0}", response.Request);
				if (response.Request is TRequest && response.Request.WasSuccessful)
				{
					if (nextState == State.Stopped)
					{
						Stop();
					}
					else
					{
						SwitchState(nextState);
					}
				}
				else
				{
					trace.TraceEvent(TraceEventType.Error, 0, "State {0} request failed ({1}). Stopping.", state, response.Request);
					Stop();
				}
			}
			else
			{
				CheckForTimeout();
			}
		}

		private static void CheckForTimeout()
		{
			// Example: a step entered at tick 5000 that is still waiting at tick 15001 has 10001
			// ms in state, which exceeds 10000, so the pass stops. Until then each call sleeps one
			// second.
			if (TimeInState > StateTimeoutMs)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Timed out in state {0}. Stopping.", state);
				Stop();
			}
			else
			{
				Thread.Sleep(SleepIntervalMs);
			}
		}

		/// <summary>
		/// Returns to idle and discards the pass data and any pending replies. The next queued
		/// request starts cleanly.
		/// </summary>
		private static void Stop()
		{
			currentBegin = null;
			ClearResponses();
			SwitchState(State.Stopped);
		}
		private static void ClearResponses()
		{
			// Removes every pending response without processing it.
			while (!responses.IsEmpty && responses.TryDequeue(out var discarded))
			{
			}
		}
		private static void SwitchState(State newState)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Switching to state {0}", newState);
			state = newState;
			// Every state change restarts the step timer, including re-entering Stopped.
			stateEnteredTickCount = Environment.TickCount;
		}
		#endregion
	}
}

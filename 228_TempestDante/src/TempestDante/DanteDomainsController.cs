/*
 * Runs the Dante domain connection sequence on one background thread and exposes its settings and
 * readouts as assigner functions and console commands. Setting changes, the reconnect trigger and
 * automatic retries each queue a PendingBegin, which is a snapshot of the reason and the current
 * settings. The thread takes one begin at a time while idle and walks the domain handler through a
 * pass: disconnect, set the manual DDM, initiate the connection, then set the current domain. Each
 * handler request completes through a callback that queues its response, and the thread drains
 * that queue in the matching state, so the thread alone advances currentState. Domain handler
 * events refresh the LED, the state description and the domain lists without going through the
 * thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SolteRen;
using SolteRen.ConMon;
using SolteRen.Domains;
using PRIRORA.DanteDotNet.Domains;
using PRIRORA.DanteDotNet;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System.Linq;
using System.Diagnostics;

namespace PRIRORA.TempestDante
{
	internal static class DanteDomainsController
	{
		#region Constants

		/// <summary>
		/// Time to wait before retrying after no state transition or event.
		/// </summary>
		private const int WaitTimeoutMilliseconds = 1000;

		/// <summary>
		/// Time a state may take.
		/// </summary>
		private const int MaxStateTimeMilliseconds = 10000;

		/// <summary>
		/// Bounds how long Start blocks waiting for the first pass to connect. At the one-second
		/// sleep in TimeoutWait, that is about fifteen polls.
		/// </summary>
		private const int DdmConnectionTimeoutMilliseconds = 15000;

		/// <summary>
		/// Cap on automatic DdmDisconnected retries. BeginState_ProcessPendingBegin counts the
		/// retries, and the count resets on a successful connection or on a begin caused by a
		/// settings change or a manual reconnect.
		/// </summary>
		private const int maxDdmReconnectionAttempts = 5;
		/// <summary>
		/// Passed in every SetManualDdmRequest and used as the initial text of the port readout.
		/// </summary>
		private const int DefaultDdmPort = 8443;

		#endregion

		#region Static variables

		/// <summary>
		/// Shared by the thread, the event handlers and the callbacks; per-step progress is traced
		/// at Verbose level.
		/// </summary>
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("DanteDomains", SourceLevels.Information);

		// The thread's current state
		private static State currentState = State.Stopped;

		// The time is was last entered
		private static int currentStateEnteredTicks = 0;

		// The current begin reason, or null if none in progress
		private static PendingBegin currentPendingBegin;

		/// <summary>
		/// DDM name or address setting, empty until set. Setting it resets the selected domain and
		/// queues a DdmNameOrIpAddressChanged begin.
		/// </summary>
		private static readonly RegistryLayoutOutlineAttribute ddmV1NameOrIpAddressAssignerFunction;
		/// <summary>
		/// Read-only readout of the port, initialised from DefaultDdmPort.
		/// </summary>
		private static readonly ReadonlyStringAssignerFunction ddmPortAssignerFunction;
		/// <summary>
		/// LED driven by UpdateDomainState from the domain handler's state.
		/// </summary>
		private static readonly ReadonlyLedAssignerFunction domainHandlerStateAssignerFunction;
		/// <summary>
		/// Text readout carrying the domain handler state name, initially "Disconnected".
		/// </summary>
		private static readonly ReadonlyStringAssignerFunction domainHandlerStateDescAssignerFunction;
		/// <summary>
		/// User name setting; a change clears the password without starting a pass.
		/// </summary>
		private static readonly RegistryLayoutOutlineAttribute userNameAssignerFunction;
		/// <summary>
		/// Password setting; a change starts a UserNameOrPasswordChanged pass.
		/// PrintDdmUserCredentials never echoes it.
		/// </summary>
		private static readonly GroupManagerOutlineAttribute userPasswordAssignerFunction;
		/// <summary>
		/// One shared empty list, used as the initial value and whenever no domains are available.
		/// </summary>
		private static readonly List<string> emptyAvailableDomains = new List<string>();
		/// <summary>
		/// Sorted names of the domains known to the connected DDM, or the shared empty list.
		/// </summary>
		private static readonly ReadonlyStringListAssignerFunction availableDomainsAssignerFunction;
		/// <summary>
		/// Domain the user wants; it starts as the preferred ad hoc name and is reset to it
		/// whenever the DDM name changes.
		/// </summary>
		private static readonly RegistryLayoutOutlineAttribute selectedDomainAssignerFunction;
		/// <summary>
		/// Domain the handler reports as current; it falls back to the preferred ad hoc name when
		/// disconnected or unknown.
		/// </summary>
		private static readonly ReadonlyStringAssignerFunction currentDomainAssignerFunction;
		/// <summary>
		/// Trigger that calls ReconnectionRequested. UpdateTriggerFeedback sets its input validity.
		/// </summary>
		private static readonly LedEventTriggerSwitchAssignerFunction attemptReconnectionAssignerFunction;
		/// <summary>
		/// Published whenever one of the settings handlers runs and, at start-up, only when the
		/// details are already present.
		/// </summary>
		private static readonly ReadonlyBoolAssignerFunction haveAllDetailsAssignerFunction;

		/// <summary>
		/// Set at the end of each processed begin. It is true only when the begin still holds
		/// complete details and a selected domain other than the preferred ad hoc name. While it is
		/// true and the DDM drops, the idle loop queues retries.
		/// </summary>
		private static bool wantsCurrentDomain;

		/// <summary>
		/// Number of DdmDisconnected begins processed since the last reset; compared with
		/// maxDdmReconnectionAttempts both for retrying and for trigger feedback.
		/// </summary>
		private static int ddmReconnectionAttempts;

		#endregion

		#region Static Constructor

		/// <summary>
		/// Builds every assigner function before first use. The four settings (DDM name, user name,
		/// password and selected domain) are built from a FunctionId with an empty or ad hoc
		/// initial text and a label pair. The readouts get a name, a regularity and an initial
		/// value. Every function uses Infrequent regularity.
		/// </summary>
		static DanteDomainsController()
		{
			ddmV1NameOrIpAddressAssignerFunction = new RegistryLayoutOutlineAttribute(
				new FunctionId("DanteDomains.DdmNameOrIpAddress",
					AssignerRegularity.Infrequent,
					AssignerRegularityHelper.Min(AssignerRegularity.Infrequent), 0),
				string.Empty,
				new[] { "DdmN", "DDM Name/IP Address" });
			ddmPortAssignerFunction = new ReadonlyStringAssignerFunction(
				"DanteDomains.DdmPort",
				AssignerRegularity.Infrequent,
				AssignerRegularityHelper.Min(AssignerRegularity.Infrequent), 0,
				DefaultDdmPort.ToString(),
				null);
			domainHandlerStateAssignerFunction = new ReadonlyLedAssignerFunction(
				"DanteDomains.DomainHandlerState",
				AssignerRegularity.Infrequent,
				AssignerRegularityHelper.Min(AssignerRegularity.Infrequent), 0,
				LedStatus.Inactive,
				null,
				LedColourType.Off);
			domainHandlerStateDescAssignerFunction = new ReadonlyStringAssignerFunction(
				"DanteDomains.DomainHandlerStateDescription",
				AssignerRegularity.Infrequent,
				AssignerRegularityHelper.Min(AssignerRegularity.Infrequent), 0,
				"Disconnected",
				null);
			userNameAssignerFunction = new RegistryLayoutOutlineAttribute(
				new FunctionId("DanteDomains.UserName",
					AssignerRegularity.Infrequent,
					AssignerRegularityHelper.Min(AssignerRegularity.Infrequent), 0),
				string.Empty,
				new[] { "UsrN", "User Name" });
			userPasswordAssignerFunction = new GroupManagerOutlineAttribute(
				new FunctionId("DanteDomains.UserPassword",
					AssignerRegularity.Infrequent,
					AssignerRegularityHelper.Min(AssignerRegularity.Infrequent), 0),
				string.Empty,
				new[] { "UsrP", "User Password" });
			availableDomainsAssignerFunction = new ReadonlyStringListAssignerFunction(
				"DanteDomains.AvailableDomains",
				AssignerRegularity.Infrequent,
				AssignerRegularityHelper.Min(AssignerRegularity.Infrequent), 0,
				new StringListValueEventArgs(emptyAvailableDomains),
				null);
			selectedDomainAssignerFunction = new RegistryLayoutOutlineAttribute(
				new FunctionId("DanteDomains.SelectedDomain",
					AssignerRegularity.Infrequent,
					AssignerRegularityHelper.Min(AssignerRegularity.Infrequent), 0),
				AdHocDomainExtensions.PreferredAdHocName,
				new[] { "SelD", "Selected Domain" });
			currentDomainAssignerFunction = new ReadonlyStringAssignerFunction(
				"DanteDomains.CurrentDomain",
				AssignerRegularity.Infrequent,
				AssignerRegularityHelper.Min(AssignerRegularity.Infrequent), 0,
				AdHocDomainExtensions.PreferredAdHocName,
				null);
			attemptReconnectionAssignerFunction = new LedEventTriggerSwitchAssignerFunction(
				"DanteDomains.AttemptReconnection",
				AssignerRegularity.Infrequent,
				AssignerRegularityHelper.Min(AssignerRegularity.Infrequent), 0,
				new[] { "Recon", "Reconnect" },
				ReconnectionRequested,
				LedStatus.Active,
				LedStatus.Inactive,
				LedColourType.Off);
			haveAllDetailsAssignerFunction = new ReadonlyBoolAssignerFunction(
				"DanteDomains.HaveAllDetails",
				AssignerRegularity.Infrequent,
				AssignerRegularityHelper.Min(AssignerRegularity.Infrequent), 0,
				BoolValueEventArgs.False,
				new[] { "All", "Have All Details" });
		}

		#endregion

		#region Static Command Methods

		/// <summary>
		/// Registers the Dante domains commands with the command interpreter.
		/// </summary>
		private static void Init()
		{
			// Registers the console commands under the DanteDomains level. Start calls it last,
			// after any start-up connection wait.
			Interp interpInstance = Singleton<Interp>.Instance;
			CmdLevel DanteDomainsCmdLevel = interpInstance.FindOrAddLevel("DanteDomains",
				"The Tempest Dante class that drives the base Dante domains" +
				" functionality.");
			DanteDomainsCmdLevel.AddCmd(
				new Cmd("PrintDdmNameOrIpAddress",
					"Prints the name or IP address set for the DDM.",
					PrintDdmNameOrIpAddress));
			DanteDomainsCmdLevel.AddCmd(
				new Cmd("SetDdmNameOrIpAddress",
					"Sets the name or IP address for the DDM.",
					SetDdmNameOrIpAddress,
					new MandatoryArgument("NameOrIpAddress", "The name or IP address for the DDM")));
			DanteDomainsCmdLevel.AddCmd(
				new Cmd("PrintDdmUserCredentials",
				   "Prints the user credentials for logging into the DDM.",
					PrintDdmUserCredentials));
			DanteDomainsCmdLevel.AddCmd(
				new Cmd("SetDdmUserCredentials",
					"Sets the user credentials for logging into the DDM.",
					SetDdmUserCredentials,
					new MandatoryArgument("Name", "The user name"),
					new MandatoryArgument("Password", "The user password")));
			DanteDomainsCmdLevel.AddCmd(
				new Cmd("PrintRequestedDomain",
					"Prints the domain that the user wants to connect to.",
					PrintRequestedDomain));
			DanteDomainsCmdLevel.AddCmd(
				new Cmd("SetRequestedDomain",
					"Sets the domain that the user wants to connect to.",
					SetRequestedDomain,
					new MandatoryArgument("Name", "The name of the domain to request")));
			// Builds the help text for BeginStateMachine by prefixing each reason name with a
			// space, giving " SystemInitialised DdmDisconnected ..." in enum order.
			string reasons = String.Empty;
			foreach (string reason in Enum.GetNames(typeof(BeginStateMachineReason)))
			{
				reasons += " " + reason;
			}
			DanteDomainsCmdLevel.AddCmd(
				new Cmd("BeginStateMachine",
					"Begins a state machine pass with a given reason.",
					BeginStateMachine,
					new MandatoryArgument("BeginReason",
						"The reason to begin the state machine pass. Reasons are:" +
							reasons)));
		}

		/// <summary>
		/// Shows the live setting, not the value held in any pending begin.
		/// </summary>
		private static void PrintDdmNameOrIpAddress()
		{
			Console.WriteLine("DDM Name or IP Address: {0}",
				ddmV1NameOrIpAddressAssignerFunction.CurrentTextValue.TxtValue);
		}

		/// <summary>
		/// The value goes through SetValue on the setting. Through the FunctionValueSet handler
		/// hooked in Start, this is the same path as any other change of the setting.
		/// </summary>
		private static void SetDdmNameOrIpAddress(UserArgumentValues arguments)
		{
			string nameOrIpAddress;
			if (!arguments.GetValueForArgument("NameOrIpAddress", out nameOrIpAddress))
			{
				Console.WriteLine("A name or IP address must be supplied.");
			}
			else
			{
				Console.WriteLine("Setting DDM name or IP address to {0}",
					nameOrIpAddress);
				ddmV1NameOrIpAddressAssignerFunction.SetValue(
					new TextValueEventArgs(nameOrIpAddress));
			}
		}

		private static void PrintDdmUserCredentials()
		{
			Console.WriteLine("DDM user name: {0}, password not accessible",
				userNameAssignerFunction.CurrentTextValue.TxtValue);
		}

		/// <summary>
		/// Sets the name before the password. The name change clears the password through
		/// ResetUserPasswordWithUserNameChanged, and the password that follows then queues a single
		/// begin with both values present. If both arguments were set the other way round, the new
		/// password would be wiped.
		/// </summary>
		private static void SetDdmUserCredentials(UserArgumentValues arguments)
		{
			string userName;
			if (!arguments.GetValueForArgument("Name", out userName))
			{
				Console.WriteLine("A user name must be supplied.");
			}
			else
			{
				string userPassword;
				if (!arguments.GetValueForArgument("Password", out userPassword))
				{
					Console.WriteLine("A user password must be supplied.");
				}
				else
				{
					Console.WriteLine("Setting DDM name {0}, password not shown",
						userName);
					userNameAssignerFunction.SetValue(new TextValueEventArgs(userName));
					userPasswordAssignerFunction.SetValue(new TextValueEventArgs(userPassword));
				}
			}
		}

		private static void PrintRequestedDomain()
		{
			Console.WriteLine("Requested domain: {0}",
				selectedDomainAssignerFunction.CurrentTextValue.TxtValue);
		}

		private static void SetRequestedDomain(UserArgumentValues arguments)
		{
			string name;
			if (!arguments.GetValueForArgument("Name", out name))
			{
				Console.WriteLine("A name must be supplied.");
			}
			else
			{
				Console.WriteLine("Setting requested domain to {0}", name);
				selectedDomainAssignerFunction.SetValue(new TextValueEventArgs(name));
			}
		}

		/// <summary>
		/// Enum.TryParse here is case-sensitive and also accepts numeric text. For example, "2"
		/// gives DdmNameOrIpAddressChanged, and a number outside the enum reaches the default case
		/// in BeginState_ProcessPendingBegin.
		/// </summary>
		private static void BeginStateMachine(UserArgumentValues arguments)
		{
			string beginReasonString;
			BeginStateMachineReason beginReason;
			if (!arguments.GetValueForArgument("BeginReason", out beginReasonString) ||
				!Enum.TryParse(beginReasonString, out beginReason))
			{
				// User supplied unknown reason
				Console.WriteLine("Unhandled begin reason.");
				Console.WriteLine("Begin reasons are:");
				foreach (string reason in Enum.GetNames(typeof(BeginStateMachineReason)))
				{
					Console.WriteLine(reason);
				}
			}
			else
			{
				Console.WriteLine("Beginning state machine with {0}", beginReason);
				RequestBeginStateMachine(beginReason);
			}
		}

		#endregion

		#region Static Properties

		/// <summary>
		/// Milliseconds since NextState last ran. In the default unchecked context, the subtraction
		/// stays correct across the TickCount wrap: entered at int.MaxValue - 100 and read at
		/// int.MinValue + 400, the result is 501.
		/// </summary>
		private static int TicksInCurrentState
		{
			get
			{
				return Environment.TickCount - currentStateEnteredTicks;
			}
		}

		/// <summary>
		/// Reads the live setting. The passes use the PendingBegin snapshot instead.
		/// </summary>
		private static bool IsDdmNameOrIpAddressSet
		{
			get
			{
				return !string.IsNullOrEmpty(ddmV1NameOrIpAddressAssignerFunction.CurrentTextValue.TxtValue);
			}
		}

		/// <summary>
		/// Needs both values to be non-empty; a null and an empty value count the same.
		/// </summary>
		private static bool IsUserNameAndPasswordSet
		{
			get
			{
				return !string.IsNullOrEmpty(userNameAssignerFunction.CurrentTextValue.TxtValue) &&
					!string.IsNullOrEmpty(userPasswordAssignerFunction.CurrentTextValue.TxtValue);
			}
		}

		/// <summary>
		/// Live check used for the haveAllDetails readout and for the start-up decision to connect
		/// at once.
		/// </summary>
		private static bool HaveAllDetails
		{
			get
			{
				return IsDdmNameOrIpAddressSet && IsUserNameAndPasswordSet;
			}
		}

		#endregion

		#region Static Controller Methods

		/// <summary>
		/// Must run before any pass can happen, because it starts the only thread that consumes
		/// begins. The order is: handler events, then the thread, then device allocation, then the
		/// settings hooks. After that, if every detail is set, it queues a SystemInitialised begin
		/// and blocks the caller for up to DdmConnectionTimeoutMilliseconds before registering the
		/// commands.
		/// </summary>
		public static void Start()
		{
			// Set entry point events
			DanteAPI.DomainHandler.StateChanged += (o, e) => UpdateDomainState();
			// Publishes the handler state now, so the LED and description match before the first
			// change event arrives.
			UpdateDomainState();
			DanteAPI.DomainHandler.DomainDataChanged += (o, e) => UpdateAllDomainInfo();

			// Start Dante Domains controller thread
			Thread thread = new Thread(StateMachineThread)
			{
				IsBackground = true,
				Name = "Dante Domains State Machine Thread",
				Priority = ThreadPriority.Normal
			};

			// The thread is registered with ThreadManager before it starts. Because it is a
			// background thread, it does not keep the process alive.
			ThreadManager.Add(thread);
			thread.Start();

			// Start all the function devices to ensure they will run
			ddmV1NameOrIpAddressAssignerFunction.AllocateDevice();
			userNameAssignerFunction.AllocateDevice();
			userPasswordAssignerFunction.AllocateDevice();
			selectedDomainAssignerFunction.AllocateDevice();

			// Hook up function event so we can take action
			ddmV1NameOrIpAddressAssignerFunction.FunctionValueSet += EnqueueBeginStateMachineWithDdmNameOrIpAddressChanged;
			userNameAssignerFunction.FunctionValueSet += ResetUserPasswordWithUserNameChanged;
			userPasswordAssignerFunction.FunctionValueSet += EnqueueBeginStateMachineWithUserPasswordChanged;
			selectedDomainAssignerFunction.FunctionValueSet += EnqueueBeginStateMachineWithSelectedDomainChanged;

			// Without full details, no start-up pass is queued, and haveAllDetails keeps its
			// initial false.
			if (HaveAllDetails)
			{
				haveAllDetailsAssignerFunction.SendValue(true);

				// The wait ends when the handler is fully connected and the thread is back in
				// Stopped, meaning the pass including set current domain has finished. If the
				// handler already reports connected before the thread dequeues the begin, the loop
				// exits at once.
				int connectionStartTicks = Environment.TickCount;

				// Begin machine to initialise
				RequestBeginStateMachine(BeginStateMachineReason.SystemInitialised);

				// Wait for the domains controller to get connected
				while (DanteAPI.DomainHandler.State !=
					DomainHandlerState.FullyConnectedAndSubscribed ||
					currentState != State.Stopped)
				{
					// Checked before each one-second sleep, so the wait can overrun the timeout by
					// up to one sleep.
					if (Environment.TickCount - connectionStartTicks >=
						DdmConnectionTimeoutMilliseconds)
					{
						// Timed out
						break;
					}
					TimeoutWait();
				}

				// Only the handler state is reported; a pass still running after the timeout
				// carries on in the thread.
				if (DanteAPI.DomainHandler.State ==
					DomainHandlerState.FullyConnectedAndSubscribed)
				{
					traceSource.TraceInformation(
						"Connected to DDM in {0} ms.",
						Environment.TickCount - connectionStartTicks);
				}
				else
				{
					traceSource.TraceEvent(
						TraceEventType.Error,
						0,
						"Unable to connect to DDM in {0} ms. Continuing in unmanaged domain.",
						Environment.TickCount - connectionStartTicks);
				}
			}

			Init();
		}

		/// <summary>
		/// Resets the selected domain before queuing the begin, so the snapshot taken by
		/// RequestBeginStateMachine carries the ad hoc name rather than a domain of the previous
		/// DDM.
		/// </summary>
		private static void EnqueueBeginStateMachineWithDdmNameOrIpAddressChanged(object sender, string value)
		{
			// Reset selected domain
			selectedDomainAssignerFunction.SetValue(
				new TextValueEventArgs(AdHocDomainExtensions.PreferredAdHocName));

			// Update haveAllDetails
			haveAllDetailsAssignerFunction.SendValue(HaveAllDetails);

			// Begin machine
			RequestBeginStateMachine(BeginStateMachineReason.DdmNameOrIpAddressChanged);
		}

		/// <summary>
		/// The password handler is detached while the password is cleared, so the reset queues no
		/// begin with a half-changed credential pair. The finally block reattaches the handler even
		/// if SetValue throws. No pass starts until a password is set.
		/// </summary>
		private static void ResetUserPasswordWithUserNameChanged(object sender, string value)
		{
			// Reset user password
			userPasswordAssignerFunction.FunctionValueSet -= EnqueueBeginStateMachineWithUserPasswordChanged;
			try
			{
				userPasswordAssignerFunction.SetValue(userPasswordAssignerFunction.InitValue);
			}
			finally
			{
				userPasswordAssignerFunction.FunctionValueSet += EnqueueBeginStateMachineWithUserPasswordChanged;
			}

			// Update haveAllDetails
			haveAllDetailsAssignerFunction.SendValue(HaveAllDetails);
		}

		/// <summary>
		/// Handles a new password; this is the only credential change that starts a pass.
		/// </summary>
		private static void EnqueueBeginStateMachineWithUserPasswordChanged(object sender, string value)
		{
			// Update haveAllDetails
			haveAllDetailsAssignerFunction.SendValue(HaveAllDetails);

			// Begin machine
			RequestBeginStateMachine(BeginStateMachineReason.UserNameOrPasswordChanged);
		}

		/// <summary>
		/// The pass that follows either only sets the domain, if already connected, or runs the
		/// full connection sequence.
		/// </summary>
		private static void EnqueueBeginStateMachineWithSelectedDomainChanged(object sender, string value)
		{
			// Begin machine
			RequestBeginStateMachine(BeginStateMachineReason.SelectedDomainChanged);
		}

		/// <summary>
		/// Runs on whichever thread raises StateChanged, and once from Start. Init maps to an
		/// in-progress green LED, FullyConnectedAndSubscribed to a steady green LED, and any other
		/// state to red.
		/// </summary>
		private static void UpdateDomainState()
		{
			DomainHandlerState state = DanteAPI.DomainHandler.State;
			switch (state)
			{
				case DomainHandlerState.Init:
					// Connection in progress
					domainHandlerStateAssignerFunction.SendToDisplays(LedValueEventArgs
						.Create(
							LedStatus.InitInProgress,
							LedColourType.Green,
							LedColourType.Off));
					break;
				case DomainHandlerState.FullyConnectedAndSubscribed:
					// Set light green
					domainHandlerStateAssignerFunction.SendToDisplays(LedValueEventArgs
						.Create(LedStatus.Active, LedColourType.Green, LedColourType.Off));
					break;
				default:
					// Set light red
					domainHandlerStateAssignerFunction.SendToDisplays(LedValueEventArgs
						.Create(LedStatus.Active, LedColourType.Red, LedColourType.Off));
					break;
			}

			// Publish domain handler state description
			domainHandlerStateDescAssignerFunction.SendValue(state.ToString());

			// On disconnect, the domain lists are cleared here, because the data-change path only
			// queries a connected handler.
			if (state == DomainHandlerState.Disconnected)
			{
				availableDomainsAssignerFunction.SendValue(emptyAvailableDomains);
				currentDomainAssignerFunction.SendValue(AdHocDomainExtensions.PreferredAdHocName);
			}

			// Trigger validity depends on the handler state, so it is refreshed on every state
			// change.
			UpdateTriggerFeedback();
		}

		/// <summary>
		/// Both queries are asynchronous; their callbacks publish the results.
		/// </summary>
		private static void UpdateAllDomainInfo()
		{
			UpdateDomainInfo();
			UpdateCurrentDomainInfo();
		}

		/// <summary>
		/// Requests the domain list only when fully connected; otherwise it publishes the empty
		/// list at once.
		/// </summary>
		private static void UpdateDomainInfo()
		{
			if (DanteAPI.DomainHandler.State ==
				DomainHandlerState.FullyConnectedAndSubscribed)
			{
				// Request domain data
				DomainHandler domainHandler = DanteAPI.DomainHandler;
				GetDomainDataRequest request = new GetDomainDataRequest();
				request.Callback = GetDomainDataRequestCallback;
				domainHandler.RequestGetDomainData(request);
			}
			else
			{
				// Set available domains to none
				availableDomainsAssignerFunction.SendValue(emptyAvailableDomains);
			}
		}

		/// <summary>
		/// Requests the current domain only when fully connected; otherwise it publishes the ad hoc
		/// name at once.
		/// </summary>
		private static void UpdateCurrentDomainInfo()
		{
			if (DanteAPI.DomainHandler.State ==
				DomainHandlerState.FullyConnectedAndSubscribed)
			{
				// Request current domain info
				DomainHandler domainHandler = DanteAPI.DomainHandler;
				GetCurrentDomainInfoRequest request = new GetCurrentDomainInfoRequest();
				request.Callback = GetCurrentDomainInfoRequestCallback;
				domainHandler.RequestGetCurrentDomainInfo(request);
			}
			else
			{
				// Reset current domain
				currentDomainAssignerFunction.SendValue(AdHocDomainExtensions.PreferredAdHocName);
			}
		}

		/// <summary>
		/// A failed request leaves the previous list in place. A null DomainData falls back to the
		/// shared empty list, on which Sort has nothing to reorder. Names are sorted with the
		/// default string comparer.
		/// </summary>
		private static void GetDomainDataRequestCallback(GetDomainDataRequest request)
		{
			if (request.WasSuccessful)
			{
				List<string> availableDomains =
					request.DomainData?.Select<DanteDomainInfo, string>(
						di => di.GetCheckedName()).ToList() ?? emptyAvailableDomains;

				availableDomains.Sort();
				availableDomainsAssignerFunction.SendValue(availableDomains);
			}
		}

		/// <summary>
		/// A failed request leaves the previous readout. A success with no domain info reports the
		/// preferred ad hoc name.
		/// </summary>
		private static void GetCurrentDomainInfoRequestCallback(GetCurrentDomainInfoRequest request)
		{
			if (request.WasSuccessful)
			{
				string name = request.CurrentDomainInfo?.GetCheckedName()
					?? AdHocDomainExtensions.PreferredAdHocName;
				currentDomainAssignerFunction.SendValue(name);
			}
		}

		/// <summary>
		/// Called by the reconnect trigger. The begin it queues resets the retry count, but only
		/// when not already connected.
		/// </summary>
		private static void ReconnectionRequested()
		{
			RequestBeginStateMachine(BeginStateMachineReason.ReconnectionRequested);
		}

		/// <summary>
		/// Callable from any thread, because ConcurrentQueue handles concurrent producers. The
		/// settings are read at enqueue time, so a pass runs on one consistent set of details. A
		/// later change queues its own begin, which the thread processes after the current pass
		/// stops.
		/// </summary>
		private static void RequestBeginStateMachine(BeginStateMachineReason reason)
		{
			traceSource.TraceEvent(TraceEventType.Verbose,
				0, "RequestBeginStateMachine with {0}", reason);
			pendingBegins.Enqueue(
				new PendingBegin(
					reason,
					ddmV1NameOrIpAddressAssignerFunction.CurrentTextValue.TxtValue,
					userNameAssignerFunction.CurrentTextValue.TxtValue,
					userPasswordAssignerFunction.CurrentTextValue.TxtValue,
					selectedDomainAssignerFunction.CurrentTextValue.TxtValue));
		}

		#endregion

		#region Static State machine methods

		/// <summary>
		/// Each iteration performs one step for currentState. A step either sleeps or moves to
		/// another state, and the loop runs again at once after a move. An exception is traced and
		/// the loop carries on in the same state, unless
		/// ProcessUtil.UnhandledExceptionsTerminateProcess makes it rethrow, which ends the thread.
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
							// Begins are left queued while the handler is Stopped or Init, so a
							// begin raised mid-connection waits until the handler settles.
							if (DanteAPI.DomainHandler.State == DomainHandlerState.Stopped ||
								DanteAPI.DomainHandler.State == DomainHandlerState.Init)
							{
								// Not in a stable state. Wait.
								TimeoutWait();
							}
							else
							{
								PendingBegin pendingBegin;
								// Takes at most one begin per iteration, in FIFO order; queued
								// begins run one whole pass each.
								if (pendingBegins.TryDequeue(
									out pendingBegin))
								{
									BeginState_ProcessPendingBegin(pendingBegin);
								}
								else if (DanteAPI.DomainHandler.State !=
									DomainHandlerState.FullyConnectedAndSubscribed)
								{
									// Do we need to retry?
									if (wantsCurrentDomain)
									{
										// User wants Dante to be in a domain
										if (!DanteAPI.ConMonClientExists ||
											DanteAPI.ConMonClient.State ==
											SolteRen.ConMon.ClientState.Disconnected)
										{
											// ConMon client does not exist or is disconnected
											if (ddmReconnectionAttempts < maxDdmReconnectionAttempts)
											{
												// Retry
												traceSource.TraceEvent(
													TraceEventType.Error,
													0,
													"DDM is not connected. Requesting reconnection.");
												// The retry snapshots the live settings, not the
												// details of the pass that last connected.
												RequestBeginStateMachine(BeginStateMachineReason.DdmDisconnected);
												break;
											}
										}
									}
									// Reached when no retry is wanted or allowed, or when a ConMon
									// client still exists and is not disconnected.
									TimeoutWait();
								}
								else
								{
									// Hurrah! all is done
									TimeoutWait();
								}
							}
							break;

						// Disconnect
						case State.RequestingDisconnect:
							// Waits for the disconnect response. A success moves to
							// AwaitingDisconnect; a failure or a 10 s timeout stops the pass.
							State_DomainHandlerRequest<DomainHandlerRequest>(State.AwaitingDisconnect);
							break;

						// The request succeeding is not enough; the handler must also report
						// Disconnected before the manual DDM is set.
						case State.AwaitingDisconnect:
							if (DanteAPI.DomainHandler.State == DomainHandlerState.Disconnected)
							{
								// Continue with next state
								State_RequestSetManualDdm();
							}
							else
							{
								// Wait

								TimeoutWaitInState();
							}
							break;

						// Set Manual DDM
						case State.RequestingSetManualDdm:
							State_DomainHandlerRequest<SetManualDdmRequest>(State.AwaitingSetManualDdm);
							break;

						// Reached after a successful SetManualDdm response; the next step uses the
						// snapshot's credentials.
						case State.AwaitingSetManualDdm:
							if (DanteAPI.DomainHandler.State == DomainHandlerState.Disconnected)
							{
								// We should have the connection details now so connect to DDM
								State_RequestInitiateConnection();
							}
							else
							{
								// Wait

								TimeoutWaitInState();
							}
							break;

						// Initiate connection
						case State.RequestingInitiateConnection:
							State_DomainHandlerRequest<InitiateConnectionRequest>(State.AwaitingInitiateConnection);
							break;

						// Braces scope the local state variable to this case.
						case State.AwaitingInitiateConnection:
							{
								DomainHandlerState state =
									DanteAPI.DomainHandler.State;
								// Init waits with plain TimeoutWait, not TimeoutWaitInState, so
								// the 10 s state limit does not apply while the handler stays in
								// Init.
								if (state == DomainHandlerState.FullyConnectedAndSubscribed)
								{
									// Continue with next state
									ddmReconnectionAttempts = 0;
									State_RequestSetCurrentDomain();
								}
								else if (state == DomainHandlerState.Init)
								{
									// Wait

									TimeoutWait();
								}
								else
								{
									// Domain handler is no longer in Init or
									// FullyConnectedAndSubscribed state.
									traceSource.TraceEvent(
										TraceEventType.Error,
										0,
										"Unexpected domain handler state {0} in state {1}. Stopping.",
										state,
										currentState);
									StopStateMachine();
								}
							}
							break;

						// Stopped as the next state makes this step end the pass once the
						// set-domain response succeeds.
						case State.RequestingSetCurrentDomain:
							State_DomainHandlerRequest<SetCurrentDomainRequest>(State.Stopped);
							break;

						// Every State value has a case above, so this branch runs only for an
						// out-of-range value.
						default:
							// All other states should not be reachable
							StopStateMachine();
							TimeoutWait();
							break;
					}
				}
				catch (Exception e)
				{
					traceSource.TraceEvent(
						TraceEventType.Error,
						0,
						"StateMachineThread error {0}", e);
					// Rethrowing from the thread's top-level method leaves the exception unhandled
					// on that thread.
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Starts a pass from one begin and picks the first step from the reason and the handler
		/// state. Settings changes and start-up reconnect from scratch, disconnecting first if
		/// connected. A reconnect request while connected does nothing, and currentState stays
		/// Stopped. A selected-domain change while connected skips straight to set current domain.
		/// </summary>
		private static void BeginState_ProcessPendingBegin(
			PendingBegin pendingBegin)
		{
			traceSource.TraceEvent(
				TraceEventType.Information,
				0,
				"Beginning with {0}", pendingBegin.BeginReason);
			// Stale responses from an earlier pass are dropped right after the begin is stored, so
			// they cannot complete the first step.
			currentPendingBegin = pendingBegin;

			// Discard outstanding request responses
			DiscardRequestResponses();

			switch (currentPendingBegin.BeginReason)
			{
				case BeginStateMachineReason.SystemInitialised:
				case BeginStateMachineReason.DdmNameOrIpAddressChanged:
				case BeginStateMachineReason.UserNameOrPasswordChanged:
					ddmReconnectionAttempts = 0;
					if (DanteAPI.DomainHandler.State ==
						DomainHandlerState.FullyConnectedAndSubscribed)
					{
						// Disconnect
						State_RequestDisconnect();
					}
					else
					{
						// Not connected so connect
						State_RequestSetManualDdm();
					}
					break;

				case BeginStateMachineReason.ReconnectionRequested:
					if (DanteAPI.DomainHandler.State !=
						DomainHandlerState.FullyConnectedAndSubscribed)
					{
						// Not connected so connect
						ddmReconnectionAttempts = 0;
						State_RequestSetManualDdm();
					}
					break;

				case BeginStateMachineReason.DdmDisconnected:
					if (DanteAPI.DomainHandler.State !=
						DomainHandlerState.FullyConnectedAndSubscribed)
					{
						// Do we need to try to reconnect?
						ddmReconnectionAttempts++;

						// Equality, not >=, so the warning is logged once, on the attempt that
						// reaches the cap.
						if (ddmReconnectionAttempts == maxDdmReconnectionAttempts)
						{
							traceSource.TraceEvent(TraceEventType.Warning, 0, "Maximum reconnection attempts reached." +
								" Will not try again if this attempt fails.");
						}

						// Not connected so connect
						State_RequestSetManualDdm();
					}
					break;

				case BeginStateMachineReason.SelectedDomainChanged:
					if (DanteAPI.DomainHandler.State ==
						DomainHandlerState.FullyConnectedAndSubscribed)
					{
						// Already connected so just select domain
						State_RequestSetCurrentDomain();
					}
					else
					{
						// Not connected so connect
						State_RequestSetManualDdm();
					}
					break;

				// Reached for reason values outside the enum, such as a numeric string given to
				// the console command.
				default:
					PriroraAssert.Assert(false,
						$"Unhandled begin reason ({currentPendingBegin.BeginReason})");
					StopStateMachine();
					break;
			}

			// Computed after the switch, so a first step that stopped has already nulled
			// currentPendingBegin. For example, a missing DDM name makes State_RequestSetManualDdm
			// stop the pass, and wantsCurrentDomain becomes false. The ordinal comparison treats
			// any other spelling of the ad hoc name as a real domain.
			wantsCurrentDomain = currentPendingBegin != null && currentPendingBegin.HasAllDetails()
				&& !currentPendingBegin.SelectedDomainName.Equals(AdHocDomainExtensions.PreferredAdHocName, StringComparison.Ordinal);

			UpdateTriggerFeedback();
		}

		/// <summary>
		/// The trigger is active only when the thread will not reconnect by itself and the handler
		/// is neither connected nor connecting. For example, with wantsCurrentDomain true, 5
		/// attempts and the handler Disconnected, the trigger becomes active. With 3 attempts it
		/// stays inactive, because a retry is still due.
		/// </summary>
		private static void UpdateTriggerFeedback()
		{
			bool machineNotRunning = (!wantsCurrentDomain || ddmReconnectionAttempts == maxDdmReconnectionAttempts)
				&& DanteAPI.DomainHandler.State != DomainHandlerState.FullyConnectedAndSubscribed
				&& DanteAPI.DomainHandler.State != DomainHandlerState.Init;

			attemptReconnectionAssignerFunction.SetInputValidity(machineNotRunning ? InputValidity.Active : InputValidity.Inactive, true);
		}

		/// <summary>
		/// The state changes before the request is sent, so the step timer starts first and a fast
		/// callback finds the thread already waiting for its response.
		/// </summary>
		private static void State_RequestDisconnect()
		{
			traceSource.TraceEvent(TraceEventType.Verbose,
				0, "Requesting disconnect");

			// Next state
			NextState(State.RequestingDisconnect);

			// Request
			DomainHandler domainHandler = DanteAPI.DomainHandler;
			DomainHandlerRequest request = new DomainHandlerRequest();
			request.Callback = State_DomainHandlerRequestCallback;
			domainHandler.RequestDisconnect(request);
		}

		/// <summary>
		/// Runs on the handler's callback thread. It only queues the response, leaving every state
		/// change to the state machine thread.
		/// </summary>
		private static void State_DomainHandlerRequestCallback(
			DomainHandlerRequest request)
		{
			traceSource.TraceEvent(TraceEventType.Verbose,
				0, "DomainHandlerRequestCallback");
			domainHandlerRequestResponses.Enqueue(
				new DomainDomainHandlerRequest(request));
		}

		/// <summary>
		/// Uses the snapshot's DDM name; the port is always DefaultDdmPort. An empty name ends the
		/// pass without sending a request.
		/// </summary>
		private static void State_RequestSetManualDdm()
		{
			traceSource.TraceEvent(TraceEventType.Verbose,
				0, "Requesting set manual DDM");

			// We must have these
			string ddmNameOrIpAddress = currentPendingBegin?.DdmNameOrIpAddress;
			if (!string.IsNullOrEmpty(ddmNameOrIpAddress))
			{
				// Next state
				NextState(State.RequestingSetManualDdm);

				// Request
				DomainHandler domainHandler = DanteAPI.DomainHandler;
				SetManualDdmRequest request = new SetManualDdmRequest(
					ddmNameOrIpAddress, DefaultDdmPort);
				request.Callback = State_SetManualDdmRequestCallback;
				domainHandler.RequestSetManualDdm(request);
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Verbose,
					0, "State {0} cannot set manual DDM without all data. Stopping.",
					currentState);
				StopStateMachine();
			}
		}

		/// <summary>
		/// Callback thread again; the response is matched by its SetManualDdmRequest type.
		/// </summary>
		private static void State_SetManualDdmRequestCallback(
			SetManualDdmRequest request)
		{
			traceSource.TraceEvent(TraceEventType.Verbose,
				0, "SetManualDdmRequestCallback");
			domainHandlerRequestResponses.Enqueue(
				new DomainDomainHandlerRequest(request));
		}

		/// <summary>
		/// Both credentials come from the snapshot. If either one is empty, the pass ends before
		/// any request is sent.
		/// </summary>
		private static void State_RequestInitiateConnection()
		{
			traceSource.TraceEvent(TraceEventType.Verbose,
				0, "Requesting initiate connection");

			// We must have these
			string userName = currentPendingBegin?.UserName;
			string userPassword = currentPendingBegin?.UserPassword;
			if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(userPassword))
			{
				// Next state
				NextState(State.RequestingInitiateConnection);

				// Request
				DomainHandler domainHandler = DanteAPI.DomainHandler;
				InitiateConnectionRequest request = new InitiateConnectionRequest(
						userName, userPassword);
				request.Callback = State_InitiateConnectionRequestCallback;
				domainHandler.RequestInitiateConnection(request);
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Verbose,
					0, "State {0} cannot initiate connection without all data" +
					" ({1}, {2}). Stopping.",
					currentState,
					!string.IsNullOrEmpty(userName),
					!string.IsNullOrEmpty(userPassword));
				StopStateMachine();
			}
		}

		/// <summary>
		/// Matched by type in the RequestingInitiateConnection step.
		/// </summary>
		private static void State_InitiateConnectionRequestCallback(
			InitiateConnectionRequest request)
		{
			traceSource.TraceEvent(TraceEventType.Verbose,
				0, "InitiateConnectionRequestCallback");
			domainHandlerRequestResponses.Enqueue(
				new DomainDomainHandlerRequest(request));
		}

		/// <summary>
		/// A name recognised by IsAdHocDomainName is sent as DanteDomainUuid.AdHoc; any other name
		/// is sent as text.
		/// </summary>
		private static void State_RequestSetCurrentDomain()
		{
			traceSource.TraceEvent(TraceEventType.Verbose,
				0, "Requesting set current domain");

			// We must have these
			string selectedDomainName = currentPendingBegin?.SelectedDomainName;
			if (!string.IsNullOrEmpty(selectedDomainName))
			{
				// Next state
				NextState(State.RequestingSetCurrentDomain);

				// Request
				if (selectedDomainName.IsAdHocDomainName())
				{
					DomainHandler domainHandler = DanteAPI.DomainHandler;
					SetCurrentDomainRequest request = new SetCurrentDomainRequest(DanteDomainUuid.AdHoc);
					request.Callback = State_SetCurrentDomainRequestCallback;
					domainHandler.RequestSetCurrentDomain(request);
				}
				else
				{
					DomainHandler domainHandler = DanteAPI.DomainHandler;
					SetCurrentDomainRequest request = new SetCurrentDomainRequest(selectedDomainName);
					request.Callback = State_SetCurrentDomainRequestCallback;
					domainHandler.RequestSetCurrentDomain(request);
				}
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Verbose,
					0, "State {0} cannot set current domain without all data. Stopping.", currentState);
				StopStateMachine();
			}
		}

		/// <summary>
		/// Besides queuing the response, it updates the current-domain readout directly from the
		/// callback thread on success. An empty returned name is shown as the preferred ad hoc
		/// name.
		/// </summary>
		private static void State_SetCurrentDomainRequestCallback(
			SetCurrentDomainRequest request)
		{
			traceSource.TraceEvent(TraceEventType.Verbose,
				0, "SetCurrentDomainRequestCallback");
			domainHandlerRequestResponses.Enqueue(
				new DomainDomainHandlerRequest(request));

			if (request.WasSuccessful)
			{
				// Update current domain
				if (!string.IsNullOrEmpty(request.DomainName))
				{
					currentDomainAssignerFunction.SendValue(request.DomainName);
				}
				else
				{
					currentDomainAssignerFunction.SendValue(AdHocDomainExtensions.PreferredAdHocName);
				}
			}
		}

		private static void State_DomainHandlerRequest<T>(State nextState)
		{
			// Empty queue
			DomainDomainHandlerRequest response = null;
			// Drains the queue and keeps only the last response of type T, so earlier responses
			// and those of other types (a late callback of a timed-out step) are dropped.
			DomainDomainHandlerRequest next;
			while (domainHandlerRequestResponses.TryDequeue(out next))
			{
				if (next.Request is T) response = next;
			}

			if (response != null)
			{
				traceSource.TraceEvent(TraceEventType.Verbose,
					0,
					"WaitForResponse got {0}", response.Request);
				// A failed response ends the pass; it is not retried within the pass. nextState
				// Stopped marks the final request of the pass.
				if (response.Request is T && response.Request.WasSuccessful)
				{
					if (nextState == State.Stopped)
					{
						// All done so finish the pass
						StopStateMachine();
					}
					else
					{
						// Next state
						NextState(nextState);
					}
				}
				else
				{
					traceSource.TraceEvent(TraceEventType.Error,
						0,
						"State {0} request failed ({1}). Stopping.",
						currentState, response.Request);
					StopStateMachine();
				}
			}
			else
			{
				// No matching response has arrived yet, so the step either sleeps or, after
				// MaxStateTimeMilliseconds, ends the pass.
				TimeoutWaitInState();
			}
		}

		/// <summary>
		/// The limit is checked before sleeping, so a step can run for about 11 s. For example, at
		/// 9999 ms the thread sleeps 1000 ms, and at 10999 ms the check exceeds 10000 and stops the
		/// pass.
		/// </summary>
		private static void TimeoutWaitInState()
		{
			// Have we waited in this state too long?
			if (TicksInCurrentState > MaxStateTimeMilliseconds)
			{
				// Timed out
				traceSource.TraceEvent(TraceEventType.Error,
					0,
					"Timed out in state {0}. Stopping.", currentState);
				StopStateMachine();
				return;
			}

			TimeoutWait();
		}

		/// <summary>
		/// Fixed one-second sleep. The thread has no signal to wake it early, so a begin or
		/// response waits up to one sleep.
		/// </summary>
		private static void TimeoutWait()
		{
			Thread.Sleep(WaitTimeoutMilliseconds);
		}

		/// <summary>
		/// Clears the begin and drops late responses before entering Stopped, so the idle loop
		/// cannot act on anything from the ended pass.
		/// </summary>
		private static void StopStateMachine()
		{
			currentPendingBegin = null;
			DiscardRequestResponses();
			NextState(State.Stopped);
		}

		/// <summary>
		/// Empty loop body: TryDequeue until the queue is empty.
		/// </summary>
		private static void DiscardRequestResponses()
		{
			DomainDomainHandlerRequest response;
			while (domainHandlerRequestResponses.TryDequeue(out response))
			{
			}
		}

		/// <summary>
		/// Every state change also restarts the step timer used by TimeoutWaitInState.
		/// </summary>
		private static void NextState(State state)
		{
			traceSource.TraceEvent(TraceEventType.Verbose,
				0, "Switching to state {0}", state);
			currentState = state;
			currentStateEnteredTicks = Environment.TickCount;
		}

		#endregion

		#region Memebrs

		/// <summary>
		/// A summary of a pending begin operation with the given reason.
		/// </summary>
		private class PendingBegin
		{
			/// <summary>
			/// Immutable after construction, so the state machine thread can read a snapshot while
			/// the settings change elsewhere.
			/// </summary>
			private readonly BeginStateMachineReason beginReason;
			private readonly string ddmNameOrIpAddress;
			private readonly string userName;
			private readonly string userPassword;
			private readonly string selectedDomainName;

			public PendingBegin(
				BeginStateMachineReason beginReason,
				string ddmNameOrIpAddress,
				string userName,
				string userPassword,
				string selectedDomainName)
			{
				this.beginReason = beginReason;
				this.ddmNameOrIpAddress = ddmNameOrIpAddress;
				this.userName = userName;
				this.userPassword = userPassword;
				this.selectedDomainName = selectedDomainName;
			}

			public BeginStateMachineReason BeginReason
			{
				get
				{
					return beginReason;
				}
			}

			public string DdmNameOrIpAddress
			{
				get
				{
					return ddmNameOrIpAddress;
				}
			}

			public string UserName
			{
				get
				{
					return userName;
				}
			}

			public string UserPassword
			{
				get
				{
					return userPassword;
				}
			}

			public string SelectedDomainName
			{
				get
				{
					return selectedDomainName;
				}
			}

			public bool HasDdmNameOrIpAddress()
			{
				return !string.IsNullOrEmpty(DdmNameOrIpAddress);
			}

			public bool HasUserNameAndPassword()
			{
				return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(UserPassword);
			}

			/// <summary>
			/// Same rule as the live HaveAllDetails, applied to the snapshot; wantsCurrentDomain
			/// depends on it.
			/// </summary>
			public bool HasAllDetails()
			{
				return HasDdmNameOrIpAddress() && HasUserNameAndPassword();
			}
		}

		/// <summary>
		/// Encapsulates the finishing result of a request. The
		/// caller can use the concrete type to determine the request.
		/// </summary>
		private class DomainDomainHandlerRequest
		{
			/// <summary>
			/// Holds the completed request object; the state step tests its runtime type against T
			/// and reads WasSuccessful.
			/// </summary>
			private readonly Request request;

			public DomainDomainHandlerRequest(
				Request request)
			{
				this.request = request;
			}

			public Request Request
			{
				get
				{
					return request;
				}
			}
		}

		/// <summary>
		/// A reason for beginning the state machine pass.
		/// </summary>
		private enum BeginStateMachineReason
		{
			/// <summary>
			/// The system has just been initialised. Connect to the domain.
			/// </summary>
			SystemInitialised,

			/// <summary>
			/// The domain handler has been discovered to be disconnected.
			/// </summary>
			DdmDisconnected,

			/// <summary>
			/// The DDM name or IP address attribute was changed.
			/// </summary>
			DdmNameOrIpAddressChanged,

			/// <summary>
			/// The user name or password attribute were changed.
			/// </summary>
			UserNameOrPasswordChanged,

			/// <summary>
			/// The selected domain attribute was changed.
			/// </summary>
			SelectedDomainChanged,

			/// <summary>
			/// The Attempt Reconnection trigger event was sent.
			/// </summary>
			ReconnectionRequested
		}

		/// <summary>
		/// The controller states.
		/// </summary>
		private enum State
		{
			/// <summary>
			/// Idle.
			/// </summary>
			Stopped,

			/// <summary>
			/// Requesting disconnect.
			/// </summary>
			RequestingDisconnect,

			/// <summary>
			/// Awaiting disconnect completion.
			/// </summary>
			AwaitingDisconnect,

			/// <summary>
			/// Requesting set DDM manual.
			/// </summary>
			RequestingSetManualDdm,

			/// <summary>
			/// Awaiting set DDM manual completion.
			/// </summary>
			AwaitingSetManualDdm,

			/// <summary>
			/// Requesting initiate connection.
			/// </summary>
			RequestingInitiateConnection,

			/// <summary>
			/// Awaiting initiate connection completion.
			/// </summary>
			AwaitingInitiateConnection,

			/// <summary>
			/// Requesting set current domain.
			/// </summary>
			RequestingSetCurrentDomain
		}

		#endregion

		#region Variables

		/// <summary>
		/// The request callbacks produce into this queue, and only the state machine thread
		/// dequeues from it.
		/// </summary>
		private static readonly ConcurrentQueue<DomainDomainHandlerRequest> domainHandlerRequestResponses =
			new ConcurrentQueue<DomainDomainHandlerRequest>();

		/// <summary>
		/// Any thread can enqueue through RequestBeginStateMachine. Only the idle branch of the
		/// state machine thread dequeues, one begin at a time.
		/// </summary>
		private static readonly ConcurrentQueue<PendingBegin> pendingBegins = new ConcurrentQueue<PendingBegin>();

		#endregion
	}
}

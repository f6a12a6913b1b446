using System;
using System.Diagnostics;
using System.Linq;
using System.Timers;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// A class representing the validation state of a WelveZoDevice.
	/// </summary>
	internal sealed class ServerEventArgsActivityQueue : BookmarkResolverActivityQueue, IValidatesState
	{
		/// <summary>
		/// The minimum time in milliseconds that we wait before sending bulk status requests when required. This
		/// time is random between the minimum and maximum persisted on this class so that devices have a more even
		/// dispersal of BulkStatusRequests rather than being synchronised.
		/// </summary>
		private const int MinBulkStatusRequestDelayMs = 1500;
		/// <summary>
		/// The maximum time in milliseconds that we wait before sending bulk status requests when required. This
		/// time is random between the minimum and maximum persisted on this class so that devices have a more even
		/// dispersal of BulkStatusRequests rather than being synchronised.
		/// </summary>
		private const int MaxBulkStatusRequestDelayMs = 6000;
		/// <summary>
		/// whether this device's configuration is synchronised with the remote device.
		/// </summary>
		private bool isValid;
		/// <summary>
		/// The DevicesController for this slot.
		/// </summary>
		private DevicesController devicesController;
		/// <summary>
		/// The device whose state is validated.
		/// </summary>
		private ViewSerializerActivityQueue device;
		/// <summary>
		/// The CommsContract containing information on the latest negotiation between the Dante device and this Dante
		/// PRIRORA vendor device.
		/// </summary>
		private INegotiatesCommsContract commsContractRetriever;
		/// <summary>
		/// used to prevent issues with multiple querying if a boot packet is received.
		/// </summary>
		private volatile bool validationInProgress;
		/// <summary>
		/// whether the next bulk status request is sent even if the state is already valid.
		/// </summary>
		private bool forceBulkStatusRequest;
		private Timer bulkStatusRequestTimer;
		/// <summary>
		/// whether the device state is aborted.
		/// </summary>
		private bool isAborted;

		/// <summary>
		/// Limits how often the request log lines in SendBulkStatusRequestIfRequired are written;
		/// the request itself is sent whether or not logging is throttled.
		/// </summary>
		private readonly ExpBackoffThrottler logThrottler = new ExpBackoffThrottler();


		/// <summary>
		/// Creates a new instance of WelveZoDeviceState.
		/// </summary>
		/// <param name="devicesController"> The client who owns this device state. </param>
		/// <param name="device">
		/// The device.
		/// </param>
		/// <param name="commsContractRetriever">
		/// The comms contract for the latest negotiation between the Dante device and this Dante PRIRORA vendor device.
		/// </param>
		internal ServerEventArgsActivityQueue(DevicesController devicesController, ViewSerializerActivityQueue device, INegotiatesCommsContract commsContractRetriever)
		{
			PriroraAssert.Assert(devicesController != null);
			PriroraAssert.Assert(device != null);
			PriroraAssert.Assert(commsContractRetriever != null);

			this.devicesController = devicesController;
			this.device = device;
			this.commsContractRetriever = commsContractRetriever;

			// Subscribed for the object's lifetime and removed again in ExitConfig, so a failed
			// negotiation can abort this state.
			commsContractRetriever.AgreementStatusChanged += HandleAgreementStatusChanged;
		}

		/// <summary>
		/// from IValidatesState: gets whether the device validation state is valid.
		/// </summary>
		public bool IsValid
		{
			get => isValid;
			private set
			{
				// Raising IsValidChanged only on a real change keeps repeated bulk statuses and
				// repeated invalidations from notifying listeners again.
				if(isValid == value)
				{
					return;
				}
				isValid = value;

				OnWelveZoDeviceIsValidChanged();
			}
		}

		/// <summary>
		/// from IValidatesState: gets whether a validation is in progress.
		/// </summary>
		public bool ValidationInProgress => validationInProgress;

		/// <summary>
		/// Asynchronously validates the device's state.
		/// </summary>
		/// <param name="forceValidate">
		/// if true then the device state is validated even if it thinks it is already valid.
		/// </param>
		/// <returns>
		/// true if validation proceeded; otherwise validation is already in hand.
		/// </returns>
		public bool Validate(bool forceValidate = false)
		{
			LogThis(TraceEventType.Verbose, $"DeviceState.Validate; Forced = {forceValidate}");

			if(IsAborted)
			{
				LogThis(TraceEventType.Verbose, "DeviceState.Validate: status aborted");

				return false;
			}
			// Returns true rather than false because a request is already scheduled, so the
			// caller's validation is still in hand.
			if(validationInProgress)
			{
				LogThis(TraceEventType.Verbose, "DeviceState.Validate: already awaiting BulkStatusResponse");

				return true;
			}
			// Only a warning here; the send path checks composition again when the timer fires and
			// skips the request if still not composed.
			if(!device.IsComposed)
			{
				LogThis(TraceEventType.Warning, "DeviceState.Validate: device has not been composed yet, so can not validate.");
			}
			if(!forceValidate && IsValid)
			{
				LogThis(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");

				return false;
			}

			// Even a forced validation is delayed by the random timer rather than sent at once.
			ScheduleBulkStatusRequest(forceValidate);

			return true;
		}

		/// <summary>
		/// From IValidatesState: Invalidates the device state.
		/// </summary>
		public bool Invalidate()
		{
			if(!IsValid)
			{
				return false;
			}
			LogThis(TraceEventType.Verbose, "DeviceState.Invalidate.");

			IsValid = false;

			// stop any in-flight validation as the device must have rebooted or changed configuration.
			validationInProgress = false;

			return true;
		}

		/// <summary>
		/// from IValidatesState: raised when IsValid changes.
		/// </summary>
		public event EventHandler IsValidChanged;

		/// <summary>
		/// Raises the IsValidChanged event.
		/// </summary>
		private void OnWelveZoDeviceIsValidChanged()
		{
			LogThis(TraceEventType.Verbose, "DeviceState.OnIsValidChanged: {0}.", IsValid);

			IsValidChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// gets or sets whether the device state is aborted, meaning it is shutting down or has been destroyed.
		/// </summary>
		public bool IsAborted
		{
			get
			{
				return isAborted;
			}
			private set
			{
				isAborted = value;
			}
		}

		/// <summary>
		///Aborts the device state. This means that it is shutting down or that the device has been destroyed.It causes in-
		///flight validation to be cancelled and inhibits future validation.
		/// </summary>
		private void Abort()
		{
			LogThis(TraceEventType.Verbose, "DeviceState.Abort.");

			if(IsAborted)
			{
				LogThis(TraceEventType.Verbose, "DeviceState.Abort: status already aborted.");

				return;
			}

			// Cleared before IsAborted is set so that no pending timer is treated as an active
			// validation; Invalidate then raises IsValidChanged if the state was valid.
			validationInProgress = false;
			IsAborted = true;

			Invalidate();
		}

		/// <summary>
		/// Checks for a received bulk status.
		/// </summary>
		/// <param name="parameterStates">The collection of parameter states in the bulk status.</param>
		/// <returns> true if the collection contains bulk status; otherwise false.</returns>
		internal bool ProcessSymbol(System.Collections.Generic.IEnumerable<ParameterStateCollection> parameterStates)
		{
			PriroraAssert.Assert(parameterStates != null);

			if(IsAborted)
			{
				LogThis(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: status aborted.");

				return false;
			}

			// Only the presence of a BulkStatus parameter matters here; the other parameter states
			// in the collection are not inspected.
			if(!parameterStates.Select(parameterState => parameterState.ParameterId).Any(parameterId => parameterId == ParameterId.BulkStatus))
			{
				LogThis(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: no bulk statuses.");

				return false;
			}

			LogThis(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status.");

			// A bulk status arriving while the device reports no control is ignored, leaving
			// IsValid and validationInProgress unchanged.
			if(!TracingContext.ExtractControl)
			{
				LogThis(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: device offline; ignoring.");

				return false;
			}

			// Both flags are cleared even when already valid, so a forced request is satisfied by
			// any bulk status that arrives.
			forceBulkStatusRequest = false;

			validationInProgress = false;

			// OnBulkStatusReceived logs only on the transition from invalid to valid, i.e. the
			// first bulk status after each invalidation.
			if(IsValid)
			{
				return true;
			}
			IsValid = true;
			OnBulkStatusReceived();

			return true;
		}

		/// <summary>
		/// We have received the first bulk status from the device.
		/// </summary>
		private void OnBulkStatusReceived()
		{
			string contractName = commsContractRetriever?.Contract?.ToString() ?? "contract unknown";

			LogThis(TraceEventType.Verbose,
				"Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1}).", EditAction, contractName);
		}

		/// <summary>
		/// Schedules a bulk status request, waiting a random defined period of time before requesting.
		/// </summary>
		/// <param name="force">Whether this bulk status request has been forced.</param>
		private void ScheduleBulkStatusRequest(bool force = false)
		{
			LogThis(TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest.");

			validationInProgress = true;
			// OR-ed so that a later unforced schedule cannot cancel a force still waiting to be
			// sent.
			forceBulkStatusRequest |= force;

			// A new timer is created per request, with a delay between 1500 and 6000 ms; the
			// handler detaches and disposes it after one firing.
			Timer bulkStatusRequestDelayTimer = new Timer(DevicesController.GenerateRandomisedRequestDelayMilliseconds(MinBulkStatusRequestDelayMs, MaxBulkStatusRequestDelayMs));
			bulkStatusRequestDelayTimer.Elapsed += BulkStatusRequestDelayTimerElapsed;
			// Only the newest timer drives the request chain; an earlier pending one is discarded.
			System.Threading.Interlocked.Exchange(ref bulkStatusRequestTimer, bulkStatusRequestDelayTimer)?.Dispose();
			bulkStatusRequestDelayTimer.Start();
		}

		/// <summary>
		/// The timer has expired so we attempt to request bulk status.
		/// </summary>
		private void BulkStatusRequestDelayTimerElapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");

				Timer bulkStatusRequestDelayTimer = (Timer)sender;
				// Detached, stopped and disposed first, since a System.Timers.Timer otherwise
				// keeps firing on its interval.
				bulkStatusRequestDelayTimer.Elapsed -= BulkStatusRequestDelayTimerElapsed;
				bulkStatusRequestDelayTimer.Stop();
				bulkStatusRequestDelayTimer.Dispose();
				if (!ReferenceEquals(bulkStatusRequestDelayTimer, bulkStatusRequestTimer))
				{
					return;
				}

				// A true result means another request was rescheduled, so validation stays in
				// progress until a bulk status arrives or the state is invalidated or aborted.
				validationInProgress = SendBulkStatusRequestIfRequired();
				return;
			}
			catch(Exception exception)
			{
				// Cleared so a later Validate can schedule again after the failure.
				validationInProgress = false;

				LogThis(TraceEventType.Error, "BulkStatusRequestDelayTimer_Elapsed failed with {0}", exception);

				if(ProcessUtil.UnhandledExceptionsTerminateProcess
					/* Warning: the following line gets drastic if you have a breakpoint on this caught
					 * exception.  */
					)
				{
					// Rethrowing from a System.Timers.Timer handler only escapes when the flag
					// asks for unhandled exceptions to end the process.
					throw;
				}
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// Validates the state of this PRIRORA ConMon parameter, if necessary, at the remote Dante device. Raises a
		/// notification of receiving the bulk status of all PRIRORA ConMon parameters upon first receiving a bulk status
		/// response.
		/// </summary>
		/// <returns>
		/// true if this device actually sent bulk status request; otherwise false.
		/// </returns>
		private bool SendBulkStatusRequestIfRequired()
		{
			WindowOptionsActivityQueue validationTracing = this.TracingContext;
			if(validationTracing == null)
			{
				return false;
			}

			if(!validationTracing.ExtractControl)
			{
				LogThis(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
				return false;
			}
			// assign local copy (thread safe against nulling)
			ViewSerializerActivityQueue device = this.device;
			if(device == null)
			{
				return false;
			}
			if(!device.IsComposed)
			{
				LogThis(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
				return false;
			}

			if(!forceBulkStatusRequest && IsValid)
			{
				LogThis(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
				return false;
			}

			LogThis(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");

			// assign local copy (thread safe against nulling)
			DevicesController devicesController = this.devicesController;
			if(devicesController == null)
			{
				return false;
			}

			// assign local copy (thread safe against nulling)
			INegotiatesCommsContract contractRetriever = commsContractRetriever;
			if(contractRetriever == null)
			{
				return false;
			}

			CommsContract contract = contractRetriever.Contract;
			if(contract == null)
			{
				LogThis(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
				return false;
			}

			if(!this.logThrottler.ShouldThrottle())
			{
				if(IsValid)
				{
					LogThis(TraceEventType.Verbose,
						"Requesting states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).", EditAction, contract);
				}
				else
				{
					LogThis(TraceEventType.Verbose,
						"Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).", EditAction, contract);
				}
			}

			// After sending, another request is scheduled, so requests repeat on the random delay
			// until ProcessSymbol sees a bulk status and the check above stops the chain.
			devicesController.RequestBulkStatus(validationTracing.PrintCommand, contract);

			ScheduleBulkStatusRequest();

			return true;
		}

		/// <summary>
		/// Handles changes to the CommsContractRetriever's agreement status.
		/// </summary>
		private void HandleAgreementStatusChanged(object sender, EventArgs e)
		{
			// Ignore success, as we will be notified of this separately by the UDP comms when we receive a bulk status message
			if(((INegotiatesCommsContract)sender).AgreementStatus == AgreementStatus.Failed)
			{
				// We failed to find the device so we are validated (as in valid as it is not there)
				Abort();
			}
		}

		/// <summary>
		/// used to dispose contained CommsContractRetriever.
		/// </summary>
		protected override void ExitConfig(bool isDisposing)
		{
			try
			{
				if(isDisposing)
				{
					// Dropping subscribers and references stops a pending timer from raising
					// events or sending through a disposed controller.
					IsValidChanged = null;
					if(this.commsContractRetriever != null)
					{
						this.commsContractRetriever.AgreementStatusChanged -= HandleAgreementStatusChanged;
					}

					this.devicesController = null;
					this.device = null;
					this.commsContractRetriever = null;
				}
			}
			finally
			{
				base.ExitConfig(isDisposing);
			}
		}
	}
}

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Validity is set only by seeing the bulk status marker parameter, and is never restored once
	/// the contract agreement has failed, because abort is permanent.
	/// </summary>
	internal sealed class ConfigSet
		: DisposableObject, PRIRORA.WelveZo.Device.IValidatesState
	{
		/// <summary>
		/// The ID field of the User Data block of ConMon vendor parameters.
		/// </summary>
		private const int userDataID = 1500;

		/// <summary>
		/// The Category ID set for parameters in the <see cref="userDataID"/> User Data block.
		/// </summary>
		private const int categoryID = 4000;

		

		/// <summary>
		/// Holds the current validity state of the device.
		/// </summary>
		private bool isValid;

		/// <summary>
		/// The Componentized <see cref="RenraTroDevice"/> for the device this class is the state object of.
		/// </summary>
		private BuilderService deviceComponent;

		/// <summary>
		/// The underlying <see cref="RenraTroDevice"/> being Componentized.
		/// </summary>
		private SymbolLoader device;

		/// <summary>
		/// The <see cref="PRIRORA.WelveZo.Device.INegotiatesCommsContract"/>.
		/// </summary>
		private PRIRORA.WelveZo.Device.INegotiatesCommsContract contractProvider;

		/// <summary>
		/// Indication whether validation is in progress.
		/// </summary>
		private volatile bool validationInProgress;

		/// <summary>
		/// The timer of the current request chain; an earlier pending one is discarded.
		/// </summary>
		private Timer bulkStatusRequestTimer;

		/// <summary>
		/// Event that is raised when the validity state changes between
		/// <see cref="IsValid"/> is true and <see cref="IsValid"/> is false.
		/// </summary>
		private EventHandler isValidChanged;

		/// <summary>
		/// Set to true when this state object is marked as aborted. An aborted device can not be validated.
		/// </summary>
		private bool isAborted;

		/// <summary>
		/// Gates the information-level trace of repeated requests so periodic re-requests do not
		/// flood the system event log; the request itself is sent regardless of what the gate
		/// returns.
		/// </summary>
		private readonly Utils.OptionsTypeStubLoader requestLogGate = new Utils.OptionsTypeStubLoader();

		/// <summary>
		/// Creates a new ConMon vendor device state object, used to track whether the
		/// initial bulk status has been received.
		/// </summary>
		/// <param name="deviceComponent">
		/// The Componentized <see cref="RenraTroDevice"/> for the device this class is the state object of.
		/// </param>
		/// <param name="device">
		/// The underlying <see cref="RenraTroDevice"/> being Componentized.
		/// </param>
		/// <param name="contractProvider">
		/// The <see cref="PRIRORA.WelveZo.Device.INegotiatesCommsContract"/>.
		/// </param>
		internal ConfigSet(
			BuilderService deviceComponent,
			SymbolLoader device,
			PRIRORA.WelveZo.Device.INegotiatesCommsContract contractProvider)
		{
			this.deviceComponent = deviceComponent;
			this.device = device;
			this.contractProvider = contractProvider;

			// Subscribed here and removed again on dispose, so a failed contract negotiation
			// aborts this state object; without the unsubscribe the provider would keep this
			// object alive.
			contractProvider.AgreementStatusChanged += this.OnAgreementStatusChanged;
		}

		#region IValidatesState Members

		/// <summary>
		/// Gets whether the device's state is valid, i.e. that
		/// the underlying container is valid and ready to be used.
		/// </summary>
		public bool IsValid
		{
			get { return isValid; }
			private set
			{
				// Only a real transition raises the event, so repeated Invalidate or bulk status
				// calls notify listeners once.
				if (isValid == value)
					return;

				isValid = value;
				OnIsValidChanged();
			}
		}

		/// <summary>
		/// Gets whether validation is in progress.
		/// </summary>
		public bool ValidationInProgress
		{
			get { return validationInProgress; }
		}

		/// <summary>
		/// Attempts to bring the state of the device to a valid state (if not
		/// already valid).
		/// </summary>
		/// <returns>
		/// Whether a bulk status request has been scheduled.
		/// </returns>
		/// <remarks>
		/// Typically this method will do nothing but return false without re-validating
		/// the underlying container if the state is already known to be valid.
		/// </remarks>
		public bool Validate()
		{
			ListMemory(TraceEventType.Information, "DeviceState.Validate.");

			// If we've aborted the device, consider us invalid, even if our underlying container
			// is perhaps in a valid state.
			if (IsAborted)
				return false;

			// Only logged; validation still goes on to schedule a request, and the timer callback
			// checks composition again before sending anything.
			if (!device.IsComposed)
				ListMemory(TraceEventType.Warning, "DeviceState.Validate: device has not been composed yet, " +
					"so can not validate.");

			// Ensure we're in a valid state (both externally perceived and internally according to us).
			// The call below only does work if we're not yet valid.
			if (IsValid)
			{
				ListMemory(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");
				return false;
			}

			// The request is not sent now but after a timer delay, and each send schedules the
			// next one, so requests repeat until the state becomes valid, the device goes offline,
			// or something else stops the chain.
			if (validationInProgress)
				return true;

			ScheduleBulkStatusRequest();

			return true;
		}

		/// <summary>
		/// Explicitly mark the <see cref="ConfigSet"/> as invalid. This may be required, for example,
		/// if the Dante device fails to respond to a bulk status request. It may also be useful should
		/// the underlying object reveal an error condition.
		/// </summary>
		/// <returns>
		/// True if the state has been changed as a result of a call to this method, or false if it has not changed.
		/// </returns>
		/// <remarks>
		/// It should not be neccessary to call this method under normal operation, but may be useful in the case of
		/// exceptional operation.
		/// </remarks>
		public bool Invalidate()
		{
			if (!IsValid)
				return false;

			ListMemory(TraceEventType.Information, "DeviceState.Invalidate.");

			IsValid = false;
			// Cleared after IsValid so listeners of the change event still see the old in-progress
			// flag; it marks that the request cycle is no longer expected to finish.
			validationInProgress = false;
			return true;
		}

		/// <summary>
		/// Event that is raised when the validity state changes
		/// between <see cref="IsValid"/> is true and <see cref="IsValid"/> is false.
		/// </summary>
		public event EventHandler IsValidChanged
		{
			add
			{
				EventHandler oldEvent, currentEvent = isValidChanged;

				do
				{
					oldEvent = currentEvent;
					EventHandler newEvent = (EventHandler) Delegate.Combine(
						oldEvent, value);
					// Lock-free subscription: retry the combine until no other thread has replaced
					// the delegate in between, so concurrent add and remove calls lose no handler.
					currentEvent = System.Threading.Interlocked.CompareExchange(ref isValidChanged, newEvent,
						oldEvent);
				} while (currentEvent != oldEvent);
			}
			remove
			{
				EventHandler oldEvent, currentEvent = isValidChanged;

				do
				{
					oldEvent = currentEvent;
					EventHandler newEvent = (EventHandler) Delegate.Remove(
						oldEvent, value);
					currentEvent = System.Threading.Interlocked.CompareExchange(ref isValidChanged, newEvent,
						oldEvent);
				} while (currentEvent != oldEvent);
			}
		}

		private void OnIsValidChanged()
		{
			// Copied to a local so a concurrent unsubscribe between the null check and the call
			// cannot cause a null invocation.
			EventHandler handler = isValidChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		#endregion

		/// <summary>
		/// Gets whether this state object is "aborted", i.e. should be considered invalid no matter what the
		/// underlying container states (allowing ongoing recovery attemps to be cancelled).
		/// </summary>
		public bool IsAborted
		{
			get { return isAborted; }
			private set { isAborted = value; }
		}

		private void Abort()
		{
			if (IsAborted)
				return; // nothing to do

			// The abort flag is set before Invalidate so any handler reacting to the validity
			// change already sees the object as aborted and cannot re-validate it.
			validationInProgress = false;
			IsAborted = true;

			Invalidate();
		}

		internal void SearchConfig(System.Collections.Generic.IEnumerable<PRIRORA.WelveZo.Implementation.ParameterStateCollection> parameterStates)
		{
			if (IsAborted)
				return;

			// The presence of this one parameter in a batch is taken as proof that the whole
			// initial bulk status arrived; batches without it are ignored entirely.
			bool bulkStatusReceived = parameterStates.Select(parameterState => parameterState.ParameterId).Any(parameterId => parameterId == PRIRORA.WelveZo.ParameterId.AudioMinimumLatency);

			if (!bulkStatusReceived)
				return;

			ListMemory(TraceEventType.Information, "DeviceState.CheckForBulkStatus: received bulk status.");
			// Cleared even when already valid, so a late or repeated bulk status still ends any
			// pending request cycle.
			validationInProgress = false;

			if (IsValid)
				// no first time transition
				return;

			// set valid state
			IsValid = true;

			// Logged only on the first transition to valid, not on every later bulk status.
			LogBulkStatusObtained();
		}

		private void LogBulkStatusObtained()
		{
			// The contract may be null after a failed agreement, so a placeholder text is logged
			// instead.
			object contract = (object) contractProvider?.Contract ?? "contract unknown";

			PRIRORA.Severity.SeverityTraces.SystemEventTrace
				.TraceEvent(TraceEventType.Information, 0, "Obtained initial bulk status of Corvane ConMon vendor parameters at " +
					"Dante device \"{0}\" ({1}).",
					AttachConfig, contract);
		}

		private void ScheduleBulkStatusRequest()
		{
			ListMemory(TraceEventType.Information, "DeviceState.ScheduleBulkStatusRequest.");
			validationInProgress = true;

			// Schedule the Timer
			double Requesttime = BuilderService.JoinAspect(userDataID, categoryID);
			// Each timer is one-shot in effect: the elapsed handler stops and disposes it, and a
			// new timer is made for every retry.
			Timer t = new Timer(Requesttime);
			t.Elapsed += this.OnBulkStatusTimerElapsed;
			System.Threading.Interlocked.Exchange(ref bulkStatusRequestTimer, t)?.Dispose();
			t.Start();
		}

		private void OnBulkStatusTimerElapsed(object sender, ElapsedEventArgs e)
		{
			Timer t = (Timer) sender;
			// Detach and dispose first so this timer cannot fire again while the next request is
			// being sent and rescheduled.
			t.Elapsed -= this.OnBulkStatusTimerElapsed;
			t.Stop();
			t.Dispose();
			if (!ReferenceEquals(t, bulkStatusRequestTimer))
				return;

			validationInProgress = false;
			this.SendBulkStatusRequestIfRequired();
		}

		private void SendBulkStatusRequestIfRequired()
		{
			// Fields are copied to locals before use because dispose may null them on another
			// thread while a timer callback runs.
			ControlEventArgs localHandle = TracingContext;
			if (localHandle == null)
				// nothing to do
				return;

			// Returning here without rescheduling ends the periodic request chain; a new Validate
			// call is needed to start it again.
			if (!localHandle.IsOnline)
			{
				ListMemory(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: device is offline; " +
					"aborting bulk status request.");
				return;
			}
			if (!device.IsComposed)
			{
				ListMemory(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
				return;
			}

			if (IsValid)
			{
				ListMemory(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
				return;
			}

			ListMemory(TraceEventType.Information, "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");

			BuilderService localObject = deviceComponent;
			if (localObject == null)
				return; // nothing to do

			PRIRORA.WelveZo.Device.INegotiatesCommsContract provider = contractProvider;

			if (provider == null)
				return;

			PRIRORA.WelveZo.Implementation.CommsContract commsContract = provider.Contract;

			// A null contract means agreement failed, so no request is sent and the retry chain
			// stops.
			if (commsContract == null)
			{
				ListMemory(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
				return;
			}

			// Request initial states of parameters
			if (!requestLogGate.QuoteOptions())
				PRIRORA.Severity.SeverityTraces.SystemEventTrace
					.TraceEvent(TraceEventType.Information, 0, "Requesting initial states of Corvane ConMon Protocol parameters at " +
						"Dante device \"{0}\" ({1}).",
						AttachConfig, commsContract);

			localObject.InsertPane(localHandle.Name, commsContract);

			// Reschedules unconditionally after sending; the chain stops only when a later tick
			// finds the state valid or a precondition missing.
			ScheduleBulkStatusRequest();
		}

		private void OnAgreementStatusChanged(object sender, EventArgs e)
		{
			var provider = (PRIRORA.WelveZo.Device.INegotiatesCommsContract) sender;
			var agreementStatus = provider.AgreementStatus;

			// Only failure is acted on; Pending and Agreed changes leave this state object
			// untouched.
			if (agreementStatus == PRIRORA.WelveZo.Device.AgreementStatus.Failed)
				Abort();
		}

		#region DisposableObject Overrides

		protected override void ProcessSolution(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Handlers are dropped before the provider unsubscribe, so no validity event
					// reaches listeners during teardown.
					isValidChanged = null;

					var provider = contractProvider;
					if (provider != null)
						provider.AgreementStatusChanged -= this.OnAgreementStatusChanged;

					deviceComponent = null;
					device = null;
					contractProvider = null;
				}
			}
			finally
			{
				// The base cleanup runs even if the unsubscribe throws.
				base.ProcessSolution(disposing);
			}
		}

		#endregion
	}
}

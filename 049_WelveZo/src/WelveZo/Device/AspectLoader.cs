using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.Severity;
using Timer = System.Timers.Timer;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Holds vendor parameter state information for a Dante device.
	/// </summary>
	internal sealed class AspectLoader : DisposableBasis, IValidatesState
	{
		private const int minimumInitialBulkStatusRequestimeoutMilliseconds = 1500;
		private const int maximumInitialBulkStatusRequestTimeoutMilliseconds = 6000;

		internal AspectLoader(XmlFileScope deviceController, ActivityList activityList, INegotiatesCommsContract negotiator)
		{
			_deviceController = deviceController;
			_activityList = activityList;
			_negotiator = negotiator;

			_negotiator.AgreementStatusChanged += OnNegotiatorAgreementStatusChanged;
		}

		#region Validation

		/// <summary>
		/// <c>true</c> if current state is a valid snapshot of state stored in the real
		/// notional Dante device.
		/// </summary>
		public bool IsValid
		{
			get { return _isValid; }
			private set
			{
				if (_isValid == value)
					return;

				_isValid = value;
				OnIsValidChanged();
			}
		}

		/// <summary>
		/// <c>true</c> if currently attempting to obtain valid state.
		/// </summary>
		public bool ValidationInProgress
		{
			get { return _validationInProgress; }
		}

		/// <summary>
		/// Requests validation of device state if required (i.e. if not already running
		/// and the currently stored state is not valid).
		/// </summary>
		/// <returns><c>true</c> if the device was not valid and a validation has now begun; otherwise <c>false</c>.</returns>
		public bool Validate()
		{
			Trace(TraceEventType.Information, "DeviceState.Validate.");

			if (IsAborted)
				return false;

			// Returns true while a validation is running, even though no new one is started.
			if (_validationInProgress)
				return true;

			// Only a warning: validation still proceeds, and each send attempt re-checks
			// composition.
			if (!_activityList.IsComposed)
				Trace(TraceEventType.Warning, "DeviceState.Validate: device has not been composed yet, so can not validate.");

			if (IsValid)
			{
				Trace(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");
				return false;
			}

			DailySchedulers();
			return true;
		}

		/// <summary>
		/// Requests invalidation of device state (i.e. if it is currently valid,
		/// whether because it was already downloaded or because the state has already been validated).
		/// </summary>
		/// <returns><c>true</c> if the device was valid and has now been invalidated; <c>false</c> if the device was already invalid (or invalidation is declined).</returns>
		public bool Invalidate()
		{
			if (!IsValid)
				return false;

			Trace(TraceEventType.Information, "DeviceState.Invalidate.");

			IsValid = false;

			// Cancels the in-progress flag so a later Validate can schedule a fresh request.
			_validationInProgress = false;
			return true;
		}

		public event EventHandler IsValidChanged
		{
			// Lock-free add: retries the compare-exchange until no other thread changed the
			// handler list in between.
			add
			{
				var oldHandler = _isValidChangedHandler;
				EventHandler newHandler;
				do
				{
					newHandler = oldHandler;
					var desiredHandler = (EventHandler)Delegate.Combine(newHandler, value);
					oldHandler = Interlocked.CompareExchange(ref _isValidChangedHandler, desiredHandler, newHandler);
				} while (oldHandler != newHandler);
			}
			remove
			{
				var oldHandler = _isValidChangedHandler;
				EventHandler newHandler;
				do
				{
					newHandler = oldHandler;
					var desiredHandler = (EventHandler)Delegate.Remove(newHandler, value);
					oldHandler = Interlocked.CompareExchange(ref _isValidChangedHandler, desiredHandler, newHandler);
				} while (oldHandler != newHandler);
			}
		}

		private void OnIsValidChanged()
		{
			// Copied to a local so a concurrent removal cannot null the field between the check
			// and the call.
			var handler = _isValidChangedHandler;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		#endregion

		#region Internal members

		/// <summary>
		/// <c>true</c> if the device has a protocol incompatibility or other severe problem and we need
		/// to ignore it going forward.
		/// </summary>
		public bool IsAborted
		{
			get { return _isAborted; }
			private set { _isAborted = value; }
		}

		/// <summary>
		/// Aborting is permanent; once set, Validate and bulk status responses are ignored.
		/// </summary>
		private void AbortValidation()
		{
			if (IsAborted)
				return;

			_validationInProgress = false;
			_isAborted = true;

			Invalidate();
		}

		internal bool HandleBulkStatusResponse(IEnumerable<ParameterStateCollection> statesCollections)
		{
			if (IsAborted)
				return false;

			// Only a collection carrying ParameterId.All counts as a complete snapshot; responses
			// for single parameters are ignored here.
			var receivedBulkStatus = statesCollections.Select(x => x.ParameterId)
				.Any(i => i == ParameterId.All);
			if (!receivedBulkStatus)
				return false;

			Trace(TraceEventType.Information, "DeviceState.CheckForBulkStatus: received bulk status.");

			// Clearing this first lets a pending timer find the state valid and stop retrying.
			_validationInProgress = false;
			if (IsValid)
				return true;

			IsValid = true;

			object c = _negotiator != null ? _negotiator.Contract : null;
			if (c == null)
				c = "contract unknown";
			((TraceSource)SeverityTraces.SystemEventTrace).TraceEvent(TraceEventType.Verbose, 0,
				"Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1}).", DeviceName, c);

			return true;
		}

		private void DailySchedulers()
		{
			Trace(TraceEventType.Information, "DeviceState.ScheduleBulkStatusRequest.");

			_validationInProgress = true;

			// Each attempt waits a random 1500 to 5999 ms, so many devices coming online together
			// do not all request bulk status at the same moment.
			var timeoutMilliseconds = XmlFileScope.NextRandomDoubleBetween(minimumInitialBulkStatusRequestimeoutMilliseconds,
																				   maximumInitialBulkStatusRequestTimeoutMilliseconds);
			// A fresh timer per attempt; it is released in the elapsed handler, so each schedule
			// fires at most once.
			var timer = new Timer(timeoutMilliseconds);
			timer.Elapsed += OnTimerElapsed;
			// Only the newest timer drives the retry loop; an earlier pending one is discarded.
			Interlocked.Exchange(ref _bulkStatusRequestTimer, timer)?.Dispose();
			timer.Start();
		}

		private void OnTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// Detach, stop and dispose before sending so the timer cannot fire again while the
			// next attempt is scheduled.
			var timer = (Timer)sender;
			timer.Elapsed -= OnTimerElapsed;
			timer.Stop();
			timer.Dispose();
			if (!ReferenceEquals(timer, _bulkStatusRequestTimer))
				return;

			SendBulkStatusRequestIfRequired();
		}

		private void SendBulkStatusRequestIfRequired()
		{
			// When the device is missing, offline or not composed, the retry loop ends and the
			// in-progress flag is cleared so a later Validate can schedule a fresh request.
			var connectionInfo = ConnectionInfo;
			if (connectionInfo == null)
			{
				_validationInProgress = false;
				return;
			}

			if (!connectionInfo.IsOnline)
			{
				Trace(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
				_validationInProgress = false;
				return;
			}

			if (!_activityList.IsComposed)
			{
				Trace(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
				_validationInProgress = false;
				return;
			}

			if (IsValid)
			{
				Trace(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
				return;
			}

			Trace(TraceEventType.Information, "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");
			var deviceController = _deviceController;
			if (deviceController == null)
				return;

			var negotiator = _negotiator;
			if (negotiator == null)
				return;

			var contract = negotiator.Contract;

			if ((object)contract == null)
			{
				Trace(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
				return;
			}

			// The log line is throttled with exponential backoff so repeated retries do not flood
			// the system trace.
			if (!_traceEnableThrottler.ShouldThrottle())
			{
				((TraceSource)SeverityTraces.SystemEventTrace).TraceEvent(TraceEventType.Verbose, 0,
					"Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).", DeviceName, contract);
			}
			deviceController.RequestBulkStatus(connectionInfo.Name, contract);

			// Schedules the next attempt straight away; requests repeat on random delays until a
			// bulk status response makes the state valid.
			DailySchedulers();
		}

		/// <summary>
		/// Only a failed agreement aborts; returning to pending or agreeing leaves validation
		/// running.
		/// </summary>
		private void OnNegotiatorAgreementStatusChanged(object sender, EventArgs e)
		{
			if (((INegotiatesCommsContract)sender).AgreementStatus == AgreementStatus.Failed)
				AbortValidation();
		}

		#endregion

		#region Private fields

		private bool _isValid;
		private XmlFileScope _deviceController;
		private ActivityList _activityList;
		private INegotiatesCommsContract _negotiator;
		private volatile bool _validationInProgress;
		private EventHandler _isValidChangedHandler;
		private bool _isAborted;
		private Timer _bulkStatusRequestTimer;

		private readonly ExpBackoffThrottler _traceEnableThrottler = new ExpBackoffThrottler();

		#endregion

		#region Disposal

		/// <summary>
		/// When overridden in the derived class does the work to dispose of resources managed by that
		/// class.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Unsubscribe from the negotiator before dropping it so it no longer keeps
					// this object alive or calls into it after disposal.
					_isValidChangedHandler = null;
					var negotiator = _negotiator;
					if (negotiator != null)
						negotiator.AgreementStatusChanged -= OnNegotiatorAgreementStatusChanged;
					_deviceController = null;
					_activityList = null;
					_negotiator = null;
				}
			}
			finally
			{
				base.Dispose(disposing); 
			}
		}

		#endregion
	}
}

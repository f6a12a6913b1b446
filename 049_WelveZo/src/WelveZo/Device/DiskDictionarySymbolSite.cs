using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Validates PRIRORA ConMon Vendor Parameters populated in a <see cref="DevicesController"/> instance.
    /// </summary>
    internal sealed class DiskDictionarySymbolSite : DeploymentTokenSymbolSite, IValidatesState
    {
        /// <summary>
        /// Only changed through IsValid, so that listeners hear of every real change and of nothing
        /// else.
        /// </summary>
        private bool _isValid;              // whether the current device state is valid

        private DevicesController _controller;

        private WindowManagerSymbolSite _parentLock;

        private INegotiatesCommsContract _contractNegotiator;

        /// <summary>
        /// Volatile because it is written on timer threads and read by callers of Validate and
        /// ValidationInProgress.
        /// </summary>
        private volatile bool _busy;        // are we currently awaiting a bulk status response

        /// <summary>
        /// Lower limit for the randomised delay before querying PRIRORA ConMon parameter states from the device.
        /// </summary>
        private const int BulkStatusRequestDelayMillisecondsLowerLimit = 1500;

        /// <summary>
        /// Upper limit for the randomised delay before querying PRIRORA ConMon parameter states from the device.
        /// </summary>
        private const int BulkStatusRequestDelayMillisecondsUpperLimit = 6000;

        /// <summary>
        /// Whether a forced validation of all PRIRORA ConMon Vendor Parameters is required to clear an invalidation at this device.
        /// </summary>
        private bool _mustCompleteValidation;

        /// <summary>
        /// Set to null on teardown, so no listener is kept alive or called after it.
        /// </summary>
        private EventHandler _isValidChanged;

        /// <summary>
        /// Has the validation process been aborted due to a comms contract or teardown problem?
        /// </summary>
        private bool _isAborted;

        /// <summary>
        /// The timer of the current request chain; an earlier pending one is discarded.
        /// </summary>
        private Timer _bulkStatusRequestTimer;

        /// <summary>
        /// Here it only decides whether a request is logged; the request itself is sent either way.
        /// </summary>
        private readonly ExpBackoffThrottler _throttler = new ExpBackoffThrottler();

        internal DiskDictionarySymbolSite(
            DevicesController controller,
            WindowManagerSymbolSite parentLock,
            INegotiatesCommsContract contractNegotiator)
        {
            PriroraAssert.Assert(controller != null);
            PriroraAssert.Assert(parentLock != null);
            PriroraAssert.Assert(contractNegotiator != null);

            _controller = controller;
            _parentLock = parentLock;
            _contractNegotiator = contractNegotiator;

            // Removed again in UncheckSelection. A failed agreement aborts for good, since nothing
            // here sets IsAborted back to false.
            contractNegotiator.AgreementStatusChanged += AbortDueToFailedContract;
        }

        public bool IsValid
        {
            get => _isValid;

            private set
            {
                // Raise IsValidChanged only on a real transition, so repeated sets stay silent.
                if (_isValid == value)
                {
                    return;
                }

                _isValid = value;
                OnIsValidChanged();
            }
        }

        /// <inheritdoc />
        public bool ValidationInProgress => _busy;

        /// <inheritdoc />
        public bool Validate(bool forceValidate = false)
        {
            HideResource(TraceEventType.Verbose, $"DeviceState.Validate; Forced = {forceValidate}");

            // Once aborted, validation never starts again.
            if (IsAborted)
            {
                HideResource(TraceEventType.Verbose, "DeviceState.Validate: status aborted");
                return false;
            }

            // A request is already scheduled or awaited. Returning true reports it as in progress
            // without starting a second timer chain.
            if (_busy)
            {
                HideResource(TraceEventType.Verbose, "DeviceState.Validate: already awaiting BulkStatusResponse");
                return true;
            }

            // Only a warning: scheduling goes ahead, and the send step checks composition again
            // when the timer fires.
            if (!_parentLock.IsComposed)
            {
                HideResource(TraceEventType.Warning, "DeviceState.Validate: device has not been composed yet, so can not validate.");
            }

            // Returns whether the validation process was initiated (or already in progress)
            if (!forceValidate && _isValid)
            {
                HideResource(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");

                // False means nothing was started.
                return false;
            }

            // A forced request stays pending until a bulk status clears _mustCompleteValidation,
            // even while the state is already valid.
            ScheduleBulkStatusRequest(forceValidate);

            return true;
        }

        /// <inheritdoc />
        public bool Invalidate()
        {
            // Returns whether the state actually went from valid to invalid.
            if (!_isValid)
            {
                // Already invalidated.
                return false;
            }

            HideResource(TraceEventType.Verbose, "DeviceState.Invalidate.");

            IsValid = false;
            // Clearing _busy lets the next Validate schedule a new request. The new timer
            // supersedes one already running, which then sends nothing.
            _busy = false;

            return true;
        }

        /// <inheritdoc />
        public event EventHandler IsValidChanged
        {
            add => _isValidChanged += value;
            remove => _isValidChanged -= value;
        }

        private void OnIsValidChanged()
        {
            HideResource(TraceEventType.Verbose, "DeviceState.OnIsValidChanged: {0}.", _isValid);

            _isValidChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsAborted
        {
            get => _isAborted;
            private set => _isAborted = value;
        }

        private void Abort()
        {
            HideResource(TraceEventType.Verbose, "DeviceState.Abort.");

            // Abort is one-way; a second call is only logged.
            if (IsAborted)
            {
                HideResource(TraceEventType.Verbose, "DeviceState.Abort: status already aborted.");
                return;
            }

            // Busy is cleared before invalidating, so IsValidChanged handlers see no validation in
            // progress.
            _busy = false;
            IsAborted = true;
            ((IValidatesState)this).Invalidate();
        }

        /// <summary>
        /// Marks the device state as valid when a bulk status response holding PRIRORA ConMon vendor parameters is received.
        /// </summary>
        /// <param name="bulkStatus">Proposed updates in a bulk status response.</param>
        internal bool BatchBuildQueue(IEnumerable<ParameterStateCollection> bulkStatus)
        {
            PriroraAssert.Assert(bulkStatus != null);

            if (IsAborted)
            {
                HideResource(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: status aborted.");
                return false;
            }

            if (!bulkStatus.Select(d => d.ParameterId).Any(id => id == default(ParameterId)))
            {
                HideResource(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: no bulk statuses.");
                return false;
            }

            HideResource(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status.");

            // A response from an offline device leaves the state and the pending request
            // untouched.
            if (!TracingContext.UncheckSelection)
            {
                HideResource(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: device offline; ignoring.");
                return false;
            }

            // Both are cleared before IsValid is set, so IsValidChanged handlers see a finished
            // validation.
            _mustCompleteValidation = false;
            _busy = false;

            // Already valid: this ends a forced round, but raises no change event and skips the
            // initial-status log.
            if (IsValid)
            {
                return true;
            }

            IsValid = true;

            LogInitialBulkStatusOfRenraTroVendorParameters();

            return true;
        }

        private void LogInitialBulkStatusOfRenraTroVendorParameters()
        {
            // The contract is null after a failed agreement; the placeholder keeps the log line
            // readable.
            var contract = _contractNegotiator?.Contract ?? (object)"contract unknown";

            HideResource(
                TraceEventType.Verbose,
                "Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1}).",
                AttachControl,
                contract);
        }

        private void ScheduleBulkStatusRequest(bool mustCompleteValidation = false)
        {
            HideResource(TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest.");

            // Set before the timer starts, so a Validate call during the delay does not schedule a
            // second request.
            _busy = true;

            // OR, so an earlier forced request stays pending when a later unforced one is
            // scheduled.
            _mustCompleteValidation |= mustCompleteValidation;

            // Delay bulk status request for a randomised period.
            var delayTimer = new Timer(DevicesController.GenerateRandomisedRequestDelayMilliseconds(BulkStatusRequestDelayMillisecondsLowerLimit, BulkStatusRequestDelayMillisecondsUpperLimit));

            // The interval lies between 1500 and 6000 ms, which spreads requests from many devices
            // over time.
            delayTimer.Elapsed += DelayTimerOnElapsed;

            // Only the newest timer drives the request chain; an earlier pending one is discarded.
            System.Threading.Interlocked.Exchange(ref _bulkStatusRequestTimer, delayTimer)?.Dispose();

            delayTimer.Start();
        }

        private void DelayTimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");

                var timer = (Timer)sender;

                // Each timer serves one request. It is unhooked, stopped and disposed on its first
                // tick, because AutoReset would otherwise fire it again.
                timer.Elapsed -= DelayTimerOnElapsed;

                timer.Stop();
                timer.Dispose();

                if (!ReferenceEquals(timer, _bulkStatusRequestTimer))
                {
                    return;
                }

                // True means another round was scheduled; false ends the validation chain.
                _busy = SendBulkStatusRequestIfRequired();
            }
            catch (Exception ex)
            {
                // Cleared so that a later Validate can start over after a failure.
                _busy = false;

                HideResource(TraceEventType.Error, "BulkStatusRequestDelayTimer_Elapsed failed with {0}", ex);

                // Rethrow only where unhandled exceptions are set to end the process; otherwise
                // the error is only logged.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Send a bulk status request message if the device state validation process is still ongoing.
        /// </summary>
        /// <returns>False if the bulk status request was not sent because the validation process has already completed.</returns>
        private bool SendBulkStatusRequestIfRequired()
        {
            var deviceNode = TracingContext;

            if (deviceNode == null)
            {
                return false;
            }

            if (!deviceNode.UncheckSelection)
            {
                HideResource(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
                return false;
            }

            if (!_parentLock.IsComposed)
            {
                HideResource(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
                return false;
            }

            // A forced round keeps sending even once the state is valid.
            if (!_mustCompleteValidation && _isValid)
            {
                HideResource(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
                return false;
            }

            HideResource(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");

            var dicoverer = _controller;

            if (dicoverer == null)
            {
                return false;
            }

            var deviceManager = _contractNegotiator;

            if (deviceManager == null)
            {
                return false;
            }

            var contract = deviceManager.Contract;

            if (contract is null)
            {
                HideResource(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
                return false;
            }

            // Only logging is throttled; the request below is sent every time.
            if (!_throttler.ShouldThrottle())
            {
                if (_isValid)
                {
                    HideResource(
                        TraceEventType.Verbose,
                        "Requesting states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                        AttachControl,
                        contract);
                }
                else
                {
                    // Device state has not yet been requested
                    HideResource(
                        TraceEventType.Verbose,
                        "Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                        AttachControl,
                        contract);
                }
            }

            // After each send the next request is scheduled. Requests therefore repeat every 1.5
            // to 6 s until a response clears the need, or the device goes offline or stops being
            // composed.
            dicoverer.RequestBulkStatus(deviceNode.FindDockingPane, contract);

            ScheduleBulkStatusRequest();

            return true;
        }

        /// <summary>
        /// Invalidates the device state because we aborted the validation process.
        /// </summary>
        private void AbortDueToFailedContract(object sender, EventArgs e)
        {
            var negotiator = (INegotiatesCommsContract)sender;

            // Only Failed aborts; changes to Pending or Agreed are ignored.
            if (negotiator.AgreementStatus == AgreementStatus.Failed)
            {
                Abort();
            }
        }

        protected override void UncheckSelection(bool popFrame)
        {
            try
            {
                if (popFrame)
                {
                    // On teardown, drop handlers and references so this instance holds nothing
                    // afterwards. The base teardown always runs through finally.
                    _isValidChanged = null;

                    if (_contractNegotiator != null)
                    {
                        _contractNegotiator.AgreementStatusChanged -= AbortDueToFailedContract;
                    }

                    _controller = null;
                    _parentLock = null;
                    _contractNegotiator = null;
                }
            }
            finally
            {
                base.UncheckSelection(popFrame);
            }
        }
    }
}

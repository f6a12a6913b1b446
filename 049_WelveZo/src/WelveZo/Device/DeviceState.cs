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
    /// Tracks whether the device's vendor parameter state is current by requesting bulk status
    /// snapshots after a randomised delay; contract negotiation failure aborts collection
    /// permanently.
    /// </summary>
    internal sealed class DeviceState : DeviceComponent, IValidatesState
    {
        /// <summary>
        /// Bounds in milliseconds passed to VendorDevice.GetRequestDelay for the wait before each
        /// bulk status request.
        /// </summary>
        private const int BulkStatusRequestMinDelayMs = 1500;
        private const int BulkStatusRequestMaxDelayMs = 6000;

        private bool _isValid;
        private VendorDevice _device;
        private ControllerInterface _deviceControllerInterface;
        private INegotiatesCommsContract _commsContract;
        /// <summary>
        /// Volatile because timer callbacks on thread pool threads write it while callers of
        /// Validate read it.
        /// </summary>
        private volatile bool _validationInProgress;
        /// <summary>
        /// Set by a forced Validate so that a request is sent even while IsValid is already true;
        /// cleared only when a bulk status arrives.
        /// </summary>
        private bool _resendInProgress;
        private bool _isAborted;
        private Timer _bulkStatusRequestTimer;
        private readonly ExpBackoffThrottler _throttleBulkStatusRequest = new ExpBackoffThrottler();

        #region Init

        /// <summary>
        /// Create, obtains devices current state and requests updates if it ever changes.
        /// </summary>
        /// <param name="device">Device to obtain the state of.</param>
        /// <param name="deviceControllerInterface">The Dante Controller API controller interface.</param>
        /// <param name="contract">Comms contract to use for communicating with the device.</param>
        internal DeviceState(VendorDevice device, ControllerInterface deviceControllerInterface, INegotiatesCommsContract contract)
        {
            PriroraAssert.Assert(device != null);
            PriroraAssert.Assert(deviceControllerInterface != null);
            PriroraAssert.Assert(contract != null);
            _device = device;
            _deviceControllerInterface = deviceControllerInterface;
            _commsContract = contract;
            // Unsubscribed in Dispose; the subscription lets a failed agreement abort this state.
            contract.AgreementStatusChanged += OnAgreementStatusChanged;
        }
        #endregion

        #region IValidatesState implementation

        /// <inheritdoc />
        public bool IsValid
        {
            get { return _isValid; }
            private set
            {
                // Raises IsValidChanged only on a real change, so repeated assignments stay
                // silent.
                if (_isValid == value)
                {
                    return;
                }
                _isValid = value;
                OnIsValidChanged();
            }
        }

        /// <inheritdoc />
        public bool ValidationInProgress
        {
            get { return _validationInProgress; }
        }

        /// <summary>
        /// If required, obtains the initial bulk status message, or updates all version of all statuses.
        /// </summary>
        /// <param name="forceValidate">Forces validation, even when IsValid == true.</param>
        /// <returns><see langword="true" /> if validation was started, or <see langword="false" /> otherwise.</returns>
        public bool Validate(bool forceValidate = false)
        {
            Trace(TraceEventType.Verbose, string.Format("DeviceState.Validate; Forced = {0}", forceValidate));
            // Nothing in this class clears IsAborted, so once aborted every call returns false
            // here.
            if (IsAborted)
            {
                Trace(TraceEventType.Verbose, "DeviceState.Validate: status aborted");
                return false;
            }
            // Returns true without scheduling a second timer, since a request cycle is already
            // running.
            if (_validationInProgress)
            {
                Trace(TraceEventType.Verbose, "DeviceState.Validate: already awaiting BulkStatusResponse");
                return true;
            }
            // Only warns; the composed check is repeated when the timer fires, and the request is
            // dropped there if still not composed.
            if (!_deviceControllerInterface.IsComposed)
            {
                Trace(TraceEventType.Warning, "DeviceState.Validate: device has not been composed yet, so can not validate.");
            }
            if (!forceValidate && IsValid)
            {
                Trace(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");
                return false;
            }
            // The request itself is delayed and checked again in SendBulkStatusRequestIfRequired.
            ScheduleBulkStatusRequest(forceValidate);
            return true;
        }

        /// <summary>
        /// If required, invalidates the state.
        /// </summary>
        /// <returns><see langword="true" /> if state was invalidated, or <see langword="false" /> otherwise.</returns>
        public bool Invalidate()
        {
            if (!IsValid)
            {
                return false;
            }
            Trace(TraceEventType.Verbose, "DeviceState.Invalidate.");
            IsValid = false;
            // Cleared after IsValid so handlers of IsValidChanged still see ValidationInProgress
            // as true.
            _validationInProgress = false;
            return true;
        }

        /// <inheritdoc />
        public event EventHandler IsValidChanged;

        /// <summary>
        /// Raises the <see cref="IsValidChanged" /> event.
        /// </summary>
        private void OnIsValidChanged()
        {
            Trace(TraceEventType.Verbose, "DeviceState.OnIsValidChanged: {0}.", IsValid);
            var handler = IsValidChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Collecting and aborting

        /// <summary>
        /// Gets whether device state collection has been aborted.
        /// </summary>
        /// <remarks>If aborted, <see cref="IsValid" /> will be false, <see cref="ValidationInProgress" />
        /// false, and no more <see cref="IsValidChanged" /> events will be raised. Call <see cref="Validate" /> to reactivate collection.</remarks>
        public bool IsAborted
        {
            get { return _isAborted; }
            private set { _isAborted = value; }
        }

        /// <summary>
        /// Aborts state collection, causing <see cref="IsValid" /> to revert to false and
        /// <see cref="ValidationInProgress" /> to change to false, and stopping any <see cref="IsValidChanged" /> events.
        /// </summary>
        private void Abort()
        {
            Trace(TraceEventType.Verbose, "DeviceState.Abort.");
            if (IsAborted)
            {
                Trace(TraceEventType.Verbose, "DeviceState.Abort: status already aborted.");
                return;
            }
            // Cleared before Invalidate, because Invalidate returns early without touching it when
            // the state is already invalid.
            _validationInProgress = false;
            IsAborted = true;
            Invalidate();
        }
        #endregion

        #region Sending and receiving

        /// <summary>
        /// Detects incoming updates to state, and raises events accordingly.
        /// </summary>
        /// <param name="reports">Collection of parameter reports.</param>
        /// <returns><see langword="true" /> if the report was handled (e.g. should not continue sending up the tree), otherwise <see langword="false" />.</returns>
        internal bool CheckForBulkStatus(IEnumerable<ParameterStateCollection> reports)
        {
            PriroraAssert.Assert(reports != null);
            if (IsAborted)
            {
                Trace(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: status aborted.");
                return false;
            }

            // True when any report in the batch carries ParameterId.BulkStatus; other parameters
            // alone leave the state unchanged.
            if (!reports.Select(report => report.ParameterId).Any(parameterId => parameterId == ParameterId.BulkStatus))
            {
                Trace(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: no bulk statuses.");
                return false;
            }
            Trace(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status.");

            // Reports from an offline device are not counted, so IsValid stays false and the cycle
            // flags are left as they were.
            if (!DeviceInfo.IsOnline)
            {
                Trace(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: device offline; ignoring.");
                return false;
            }
            // Clearing both flags ends the cycle: the next timer tick finds IsValid true without a
            // resend and stops rescheduling.
            _resendInProgress = false;
            _validationInProgress = false;
            // Returns true even when already valid, so a repeated snapshot is still treated as
            // handled.
            if (IsValid)
            {
                return true;
            }
            IsValid = true;
            LogInitialBulkStatusObtained();
            return true;
        }

        private void LogInitialBulkStatusObtained()
        {
            var contractStatus = _commsContract;
            // Falls back to a text placeholder so the trace never prints an empty contract.
            object commsContract = contractStatus == null ? null : contractStatus.Contract;
            if (commsContract == null)
            {
                commsContract = "contract unknown";
            }
            Trace(TraceEventType.Verbose, "Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1}).", DeviceName, commsContract);
        }

        /// <summary>
        /// Schedules a bulk status request if one is not already scheduled.
        /// </summary>
        /// <param name="forceUpdate">Whether to force sending another updated status request.</param>
        private void ScheduleBulkStatusRequest(bool forceUpdate = false)
        {
            Trace(TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest.");
            // Marked in progress immediately, before the delay elapses, so Validate does not start
            // a parallel cycle.
            _validationInProgress = true;
            // OR-assigned so a pending forced resend is not lost when an unforced schedule
            // follows.
            _resendInProgress |= forceUpdate;
            // A new one-shot timer per request; it is stopped and disposed in its own Elapsed
            // handler.
            var bulkStatusRequestDelayEnforcer = new Timer(VendorDevice.GetRequestDelay(BulkStatusRequestMinDelayMs, BulkStatusRequestMaxDelayMs));
            bulkStatusRequestDelayEnforcer.Elapsed += BulkStatusRequestDelayTimer_Elapsed;
            // Only the newest timer drives the request cycle; an earlier pending one is discarded.
            System.Threading.Interlocked.Exchange(ref _bulkStatusRequestTimer, bulkStatusRequestDelayEnforcer)?.Dispose();
            bulkStatusRequestDelayEnforcer.Start();
        }

        private void BulkStatusRequestDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // ThreadPool thread
            try
            {
                ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");
                var timer = (Timer)sender;
                // Unhooked and stopped first so an AutoReset timer does not fire this handler
                // again.
                timer.Elapsed -= BulkStatusRequestDelayTimer_Elapsed;
                timer.Stop();
                timer.Dispose();
                if (!ReferenceEquals(timer, _bulkStatusRequestTimer))
                {
                    return;
                }

                // A false result ends the cycle; a true result means another timer has already
                // been scheduled to check for the response.
                _validationInProgress = SendBulkStatusRequestIfRequired();
            }
            catch (Exception ex)
            {
                // Cleared on failure so later Validate calls can start a new cycle instead of
                // reporting one as already running.
                _validationInProgress = false;
                Trace(TraceEventType.Error, "BulkStatusRequestDelayTimer_Elapsed failed with {0}", ex);
                // Rethrows only when the process is configured to end on unhandled exceptions;
                // otherwise the error is only traced.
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
        /// Send a bulk status request if there isn't one already scheduled.
        /// </summary>
        /// <returns><see langword="true" /> if a new request was sent, else <see langword="false" />.</returns>
        private bool SendBulkStatusRequestIfRequired()
        {
            var deviceState = DeviceInfo;
            if (deviceState == null)
            {
                return false;
            }
            if (!deviceState.IsOnline)
            {
                Trace(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
                return false;
            }
            var controllerInterface = _deviceControllerInterface;
            if (controllerInterface == null || !controllerInterface.IsComposed)
            {
                Trace(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
                return false;
            }
            // Stops the polling loop once a bulk status has made the state valid and no forced
            // resend is pending.
            if (!_resendInProgress && IsValid)
            {
                Trace(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
                return false;
            }
            Trace(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");
            // Fields are copied to locals because Dispose may null them from another thread during
            // this call.
            var device = _device;
            if (device == null)
            {
                return false;
            }
            var commsContractWrapper = _commsContract;
            if (commsContractWrapper == null)
            {
                return false;
            }
            var commsContract = commsContractWrapper.Contract;
            if (commsContract == null)
            {
                Trace(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
                return false;
            }

            // The throttler only limits the trace output; the request is sent whether or not it
            // throttles.
            if (!_throttleBulkStatusRequest.ShouldThrottle())
            {
                if (IsValid)
                {
                    Trace(TraceEventType.Verbose, "Requesting states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).", DeviceName, commsContract);
                }
                else
                {
                    Trace(TraceEventType.Verbose, "Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).", DeviceName, commsContract);
                }
            }
            device.SendBulkStatusRequest(deviceState.Name, commsContract);
            // Schedules a follow-up, so requests repeat on each delay until a bulk status arrives
            // or a check above fails.
            ScheduleBulkStatusRequest();
            return true;
        }
        #endregion
        #region *** Comms contract changes ***

        private void OnAgreementStatusChanged(object sender, EventArgs e)
        {
            // Only a Failed status aborts; going back to Pending or reaching Agreed does not
            // revive an aborted state.
            var contractStatus = (INegotiatesCommsContract)sender;
            if (contractStatus.AgreementStatus == AgreementStatus.Failed)
            {
                Abort();
            }
        }
        #endregion
        #region Cleanup

        /// <summary>
        /// Release resources. Overrides should also delegate to base.
        /// </summary>
        /// <param name="disposing">Whether managed resources are being released.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Drops subscribers so no IsValidChanged event reaches them after disposal.
                    IsValidChanged = null;
                    var commsContract = _commsContract;
                    if (commsContract != null)
                    {
                        commsContract.AgreementStatusChanged -= OnAgreementStatusChanged;
                    }
                    _device = null;
                    _deviceControllerInterface = null;
                    _commsContract = null;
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

/*
 * Keeps one device's vendor parameter state marked valid or invalid by requesting a bulk status
 * after a randomized delay and marking it valid when a bulk status parameter arrives. Validate
 * arms a timer through SendBulkStatusRequest; when it fires, SendBulkStatusRequestIfRequired sends
 * the request through the ConnectionResolver and arms the next timer, so requests repeat until
 * CheckForBulkStatus marks the state valid and clears the pending follow-up. A failed contract
 * agreement aborts the instance, after which validation and incoming bulk statuses are refused.
 * The in-progress flag, the follow-up flag and the current timer are shared between callers and
 * the timer callbacks.
 */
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
    /// A state machine that keeps track of the vendor parameter state of one Dante device.
    /// The state machine keeps track of if a bulk status request/response is required, either at the start of negotiation, or is required to refresh the state.
    /// </summary>
    internal sealed class DeviceState : DisposableBase, IValidatesState
    {
        /// <summary>
        /// Base delay and variance are passed together to ConnectionResolver.AddVariance to get
        /// each request timer's interval, so requests to many devices are not all sent at once.
        /// </summary>
        private const int BulkStatusRequestInitialDelayMilliseconds = 1500;
        private const int MaxBulkStatusRequestDelayVarianceMilliseconds = 6000;
        /// <summary>
        /// Throttles only the log message written when a request is sent; the request itself is
        /// always sent.
        /// </summary>
        private readonly ExpBackoffThrottler m_throttleLogMessageRequestActions = new ExpBackoffThrottler();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceState"/> class.
        /// </summary>
        internal DeviceState(ConnectionResolver sender, PartitionEventArgs device, INegotiatesCommsContract contractNegotiator)
        {
            PriroraAssert.Assert(sender != null);
            PriroraAssert.Assert(device != null);
            PriroraAssert.Assert(contractNegotiator != null);

            m_sender = sender;
            m_device = device;
            m_contractNegotiator = contractNegotiator;

            // Detached again in Dispose; a Failed agreement status aborts this instance.
            contractNegotiator.AgreementStatusChanged += OnAgreementStatusChanged;
        }

        /// <summary>
        /// Indicates whether this information is valid, i.e. is in sync with the information provided by the device.
        /// </summary>
        public bool IsValid
        {
            get { return m_blIsValid; }
            // The event is raised only on a real change, so setting the same value twice raises
            // nothing.
            private set
            {
                if (m_blIsValid == value) { return; }
                m_blIsValid = value;
                OnIsValidChanged();
            }
        }

        /// <summary>
        /// Indicates if validation is in progress.
        /// </summary>
        public bool ValidationInProgress
        {
            get { return m_blInProgress; }
        }

        /// <summary>
        /// Initiates validation of the device state.
        /// </summary>
        /// <param name="forceValidate"></param>
        public bool Validate(bool forceValidate = false)
        {
            // Returns true when a request cycle is running or has just been scheduled, and false
            // when aborted or when the state is already valid and no force was asked for.
            Trace(TraceEventType.Verbose, string.Format("DeviceState.Validate; Forced = {0}", forceValidate));

            if (IsAborted)
            {
                Trace(TraceEventType.Verbose, "DeviceState.Validate: status aborted");
                return false;
            }

            if (m_blInProgress)
            {
                Trace(TraceEventType.Verbose, "DeviceState.Validate: already awaiting BulkStatusResponse");
                // Returns true without arming another timer, because the running cycle keeps going
                // until a bulk status arrives.
                return true;
            }

            if (!m_device.IsComposed)
            {
                // Only a warning: the request is still scheduled, but
                // SendBulkStatusRequestIfRequired declines to send while the device stays
                // uncomposed.
                Trace(TraceEventType.Warning, "DeviceState.Validate: device has not been composed yet, so can not validate.");
            }

            // With forceValidate true and IsValid true, the request is still scheduled and the
            // follow-up flag makes the timer path ignore IsValid.
            if (!forceValidate && IsValid)
            {
                Trace(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");
                return false;
            }
            SendBulkStatusRequest(forceValidate);
            return true;
        }

        /// <summary>
        /// Invalidates the state.
        /// </summary>
        public bool Invalidate()
        {
            // When the state is already invalid, nothing changes, and the in-progress flag is also
            // left as it is.
            if (!IsValid) { return false; }
            Trace(TraceEventType.Verbose, "DeviceState.Invalidate.");
            IsValid = false;
            // Clearing the flag lets the next Validate schedule a fresh request instead of
            // returning early.
            m_blInProgress = false;
            return true;
        }

        /// <summary>
        /// Notifies of changes to the validation status.
        /// </summary>
        public event EventHandler IsValidChanged;
        private bool m_blIsValid;

        /// <summary>
        /// Raises the <see cref="IsValidChanged"/> event.
        /// </summary>
        private void OnIsValidChanged()
        {
            Trace(TraceEventType.Verbose, "DeviceState.OnIsValidChanged: {0}.", IsValid);
            IsValidChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsAborted
        {
            get { return m_blIsAborted; }
            private set { m_blIsAborted = value; }
        }

        /// <summary>
        /// Abort cannot be undone: nothing in this class sets IsAborted back to false.
        /// </summary>
        private void Abort()
        {
            Trace(TraceEventType.Verbose, "DeviceState.Abort.");
            if (IsAborted)
            {
                Trace(TraceEventType.Verbose, "DeviceState.Abort: status already aborted.");
                return;
            }
            m_blInProgress = false;
            IsAborted = true;
            // Raises IsValidChanged only when the state was valid before.
            Invalidate();
        }

        /// <summary>
        /// Called when a bulk status arrives.
        /// </summary>
        /// <param name="parameterStateCollections"></param>
        internal bool CheckForBulkStatus(IEnumerable<ParameterStateCollection> parameterStateCollections)
        {
            PriroraAssert.Assert(parameterStateCollections != null);

            if (IsAborted)
            {
                Trace(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: status aborted.");
                return false;
            }

            // Only collections whose ParameterId is BulkStatus count; any other parameter updates
            // leave the state unchanged.
            if (!parameterStateCollections.Select(ps => ps.ParameterId).Any(iId => iId == ParameterId.BulkStatus))
            {
                // no bulk statuses
                Trace(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: no bulk statuses.");
                return false;
            }
            Trace(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status.");

            // While the tracing context reports offline, a received bulk status is ignored and the
            // flags are left as they are.
            if (!TracingContext.IsOnline)
            {
                Trace(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: device offline; ignoring.");
                return false;
            }

            // Once both flags are cleared and the state is valid, the next timer tick finds
            // nothing to do, which ends the request cycle.
            m_blRequiresFollowUp = false;
            m_blInProgress = false;

            // An already valid state raises no event and logs nothing, but still reports that a
            // bulk status was handled.
            if (IsValid)
            {
                return true;
            }

            IsValid = true;
            TraceBulkStatus();
            return true;
        }

        private void TraceBulkStatus()
        {
            // The contract is null after a failed agreement, so a text placeholder is logged
            // instead.
            var contract = (object)m_contractNegotiator?.Contract
                           ?? "contract unknown";
            Trace(TraceEventType.Information, "Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1}).", DeviceName, contract);
        }

        /// <summary>
        /// Schedules a bulk status request.
        /// </summary>
        /// <param name="forceEvenIfValidateIsFalse"></param>
        private void SendBulkStatusRequest(bool forceEvenIfValidateIsFalse = false)
        {
            Trace(TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest.");
            m_blInProgress = true;
            // The OR keeps a forced request pending until a bulk status arrives, even when later
            // calls pass false.
            m_blRequiresFollowUp |= forceEvenIfValidateIsFalse;

            // small delay with added variance before the request is sent.
            var tmr = new Timer(ConnectionResolver.AddVariance(BulkStatusRequestInitialDelayMilliseconds, MaxBulkStatusRequestDelayVarianceMilliseconds));
            // The handler detaches, stops and disposes its own timer on the first tick, so each
            // timer fires only once.
            tmr.Elapsed += OnBulkStatusRequestDelayTimerElapsed;
            // Only the newest timer drives the request cycle; an earlier pending one is discarded.
            System.Threading.Interlocked.Exchange(ref m_bulkStatusRequestTimer, tmr)?.Dispose();
            tmr.Start();
        }

        /// <summary>
        /// Called when the bulk status request delay elapses.
        /// </summary>
        private void OnBulkStatusRequestDelayTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");
                var timerBulkStatusRequestDelay = (Timer)sender;
                timerBulkStatusRequestDelay.Elapsed -= OnBulkStatusRequestDelayTimerElapsed;
                timerBulkStatusRequestDelay.Stop();
                timerBulkStatusRequestDelay.Dispose();
                // An Elapsed callback from a timer that a newer one has replaced does nothing
                // here, so only one cycle runs at a time.
                if (!ReferenceEquals(timerBulkStatusRequestDelay, m_bulkStatusRequestTimer)) { return; }

                // The flag becomes true only when a request went out and the next timer was armed.
                m_blInProgress = SendBulkStatusRequestIfRequired();
                return;
            }
            catch(Exception ex)
            {
                // An exception ends the cycle; it is rethrown only when unhandled exceptions are
                // set to terminate the process.
                m_blInProgress = false;
                Trace(TraceEventType.Error, "BulkStatusRequestDelayTimer_Elapsed failed with {0}", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) { throw; }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private bool SendBulkStatusRequestIfRequired()
        {
            var tracingContext = TracingContext;
            // With no tracing context there is no device name to address, so no request is sent.
            if (tracingContext == null) { return false; }
            if (!tracingContext.IsOnline)
            {
                Trace(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
                return false;
            }
            if(!m_device.IsComposed)
            {
                Trace(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
                return false;
            }

            // A pending follow-up forces a send even when the state is valid.
            if (!m_blRequiresFollowUp && IsValid)
            {
                Trace(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
                return false;
            }
            Trace(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");

            // Fields are copied to locals and checked for null because Dispose sets them to null,
            // and this code runs on a timer callback.
            var sender = m_sender;
            if (sender == null) { return false; }
            var contractNegotiator = m_contractNegotiator;
            if (contractNegotiator == null) { return false; }
            var protocolContract = contractNegotiator.Contract;
            if(protocolContract == null)
            {
                Trace(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
                return false;
            }

            if (!m_throttleLogMessageRequestActions.ShouldThrottle())
            {
                // A valid state means this is a refresh; otherwise the initial request is logged
                // at Information level.
                if (IsValid)
                {
                    Trace(TraceEventType.Verbose, "Requesting states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).", DeviceName, protocolContract);
                }
                else
                {
                    Trace(TraceEventType.Information, "Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).", DeviceName, protocolContract);
                }
            }

            sender.SendBulkStatusRequest(tracingContext.Name, protocolContract);
            // Re-arms the timer. If no bulk status arrives before the next tick, the request is
            // sent again, and this repeats until CheckForBulkStatus clears the follow-up flag and
            // sets the state valid.
            SendBulkStatusRequest();
            return true;
        }

        /// <summary>
        /// Handles the <see cref="INegotiatesCommsContract.AgreementStatusChanged"/> event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAgreementStatusChanged(object sender, EventArgs e)
        {
            // Only Failed matters here; the Pending and Agreed statuses leave this instance
            // unchanged.
            if (((INegotiatesCommsContract)sender).AgreementStatus == AgreementStatus.Failed)
            {
                // if contract negotiation failed, stop sending any messages to this device.
                Abort();
            }
        }

        /// <summary>
        /// Releases listeners and references so the negotiator no longer calls back into this
        /// instance once it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    IsValidChanged = null;
                    var contractNegotiator = m_contractNegotiator;
                    if (contractNegotiator != null)
                    {
                        contractNegotiator.AgreementStatusChanged -= OnAgreementStatusChanged;
                    }
                    m_sender = null;
                    m_device = null;
                    m_contractNegotiator = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private ConnectionResolver m_sender;
        private PartitionEventArgs m_device;
        private INegotiatesCommsContract m_contractNegotiator;
        /// <summary>
        /// Volatile because timer callbacks on other threads write it while Validate reads it.
        /// </summary>
        private volatile bool m_blInProgress;
        /// <summary>
        /// Set by forced validation and cleared only when a bulk status is accepted.
        /// </summary>
        private bool m_blRequiresFollowUp;
        private bool m_blIsAborted;
        /// <summary>
        /// Holds the newest timer; callbacks compare their sender against it by reference to drop
        /// stale ticks.
        /// </summary>
        private Timer m_bulkStatusRequestTimer;
    }
} // namespace WelveZo.Device

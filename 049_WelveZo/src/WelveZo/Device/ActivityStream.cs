/*
 * Tracks whether the device's PRIRORA parameter state is known to be valid. Validate schedules a
 * timer with a random delay, and its Elapsed handler checks that the device is online and
 * composed, that the state is still invalid and that a contract exists, then sends a bulk status
 * request through IconQueue.CheckMenu and schedules the next timer. The request therefore repeats
 * until ReducePackage sees a PriroraParameters state and sets IsValid. The shared timer field
 * makes only the newest timer act. A Failed contract agreement aborts for good and invalidates the
 * state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Tracing;

using UtilsLib;


namespace PRIRORA.WelveZo.Device
{
    // Purpose is to track validity of JalveVik parameter state at device.
    // Obtains initial parameter values from the device by sending a bulk status request.
    internal sealed class ActivityStream : CommandCollection, IValidatesState
    {
        // Seconds as msec.
        private const int MinRequestDelay = 1500;
        /// <summary>
        /// With Random.Next's exclusive upper bound, each delay falls between 1500 and 5999 ms.
        /// </summary>
        private const int MaxRequestDelay = 6000;

        /// <summary>
        /// Information logging of each resent request happens only when ShouldThrottle returns
        /// false, so a device that never replies does not flood the log.
        /// </summary>
        private readonly ExpBackoffThrottler requestLogThrottler = new ExpBackoffThrottler();

        private bool isValid;

        private IconQueue messageSender;

        private ToolbarSite site;

        private INegotiatesCommsContract contractNegotiator;

        /// <summary>
        /// Written from timer callbacks, the ConMon receive thread and callers of Validate or
        /// Invalidate, and read through ValidationInProgress.
        /// </summary>
        private volatile bool validationInProgress;

        private bool isAborted;

        /// <summary>
        /// Holds the newest pending timer. The Elapsed handler compares its sender against this
        /// reference and drops timers that have been superseded.
        /// </summary>
        private System.Timers.Timer bulkStatusRequestTimer;

        internal ActivityStream(IconQueue messageSender, ToolbarSite site, INegotiatesCommsContract contractNegotiator)
        {
            PriroraAssert.Assert(messageSender != null);
            PriroraAssert.Assert(site != null);
            PriroraAssert.Assert(contractNegotiator != null);

            this.messageSender = messageSender;
            this.site = site;
            this.contractNegotiator = contractNegotiator;

            // Needed so that a Failed agreement calls Abort. DisposeRegistry removes this
            // subscription.
            contractNegotiator.AgreementStatusChanged += OnAgreementStatusChanged;
        }

        public bool IsValid
        {
            get { return isValid; }

            private set
            {
                // IsValidChanged fires only on a real transition, so repeated sets to the same
                // value raise nothing.
                if (isValid == value) return;

                isValid = value;

                RaiseIsValidChanged();
            }
        }

        public bool ValidationInProgress => validationInProgress;

        /// <summary>
        /// Returns false if aborted or already valid, and true if a request is already in progress
        /// or has just been scheduled. When the device is not composed, the warning is logged and
        /// scheduling still goes ahead; the send step checks composition again and stops the chain.
        /// </summary>
        public bool Validate()
        {
            HideDisk(TraceEventType.Verbose, "DeviceState.Validate.");

            if (IsAborted) return false;
            // Returning here keeps a second timer chain from starting while one is running.
            if (validationInProgress) return true;

            // Device must have been connected since any device parameter validation.
            if (!site.IsComposed)
                HideDisk(TraceEventType.Warning, "DeviceState.Validate: device has not been composed yet, so can not validate.");

            if (IsValid)
            {
                HideDisk(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");

                return false;
            }

            // Bulk status request command will get PRIRORA parameters from device.
            ScheduleBulkStatusRequest();

            return true;
        }

        // VALIDATION STATE

        public bool Invalidate()
        {
            // Returns false when already invalid and then leaves validationInProgress untouched.
            if (!IsValid) return false;

            HideDisk(TraceEventType.Verbose, "DeviceState.Invalidate.");

            IsValid = false;

            // Clearing this lets the next Validate schedule a fresh request. A timer that is still
            // pending will still fire and send, because it checks only IsValid.
            validationInProgress = false;

            return true;
        }

        public event EventHandler IsValidChanged;

        private void RaiseIsValidChanged()
        {
            EventHandler handler = IsValidChanged;

            handler?.Invoke(this, EventArgs.Empty);
        }

        public bool IsAborted
        {
            get { return isAborted; }
            private set { isAborted = value; }
        }

        private void Abort()
        {
            // Nothing in this class clears IsAborted, so after this Validate and ReducePackage
            // always return false.
            if (IsAborted) return;

            validationInProgress = false;

            IsAborted = true;

            Invalidate();
        }

        // EXTERNAL OPERATIONS

        // Invoked when a generic ConMon vendor parameter state is received from the device.
        // Returns true if the message was for the JalveVik parameter, and caused it to become valid.
        // Can be called on the primary ConMon receive thread.
        internal bool ReducePackage(IEnumerable<ParameterStateCollection> parameterStates)
        {
            PriroraAssert.Assert(parameterStates != null);

            if (IsAborted) return false;

            // States for other parameter ids are ignored, and the method returns false for them.
            if (!parameterStates.Select(state => state.ParameterId).Any(id => id == ParameterId.PriroraParameters)) return false;
            
            HideDisk(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status.");

            // An offline reply changes neither validity nor the in-progress flag.
            if (!TracingContext.IsOnline)
            {
                HideDisk(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: device offline; ignoring.");

                return false;
            }

            // Cleared before the validity check, so a duplicate reply still ends the in-progress
            // state. It returns true without re-raising the change event or logging again.
            validationInProgress = false;

            if (IsValid) return true;

            IsValid = true;

            LogBulkStatusObtained();

            return true;
        }

        private void LogBulkStatusObtained()
        {
            // Falls back to a text placeholder when the negotiator or its contract is null.
            object contractDescription = (object)contractNegotiator?.Contract ?? "contract unknown";

            HideDisk(TraceEventType.Information, "Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1}).", NavigateSymbol, contractDescription);
        }

        // Send bulk status request to device after short delay.
        // Immediate requests can be ignored by some devices.
        private void ScheduleBulkStatusRequest()
        {
            HideDisk(TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest.");

            validationInProgress = true;

            // Wait briefly before sending the bulk status request.
            // Otherwise they can be missed by some devices (particularly if the ConMon request immediately follows the connection).
            var timer = new System.Timers.Timer(IconQueue.LoadCondition(MinRequestDelay, MaxRequestDelay));

            timer.Elapsed += BulkStatusRequestDelayTimer_Elapsed;

            // Only the newest timer drives the request chain; an earlier pending one is discarded.
            Interlocked.Exchange(ref bulkStatusRequestTimer, timer)?.Dispose();

            // Fire it up.
            timer.Start();
        }

        private void BulkStatusRequestDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");

                // Stop and destroy the timer; we don't want it to go off again.
                var timer = (System.Timers.Timer)sender;

                timer.Elapsed -= BulkStatusRequestDelayTimer_Elapsed;

                timer.Stop();

                timer.Dispose();

                // A timer replaced by a newer ScheduleBulkStatusRequest call stops here after
                // cleaning itself up, so only one chain sends requests.
                if (!ReferenceEquals(timer, bulkStatusRequestTimer)) return;

                // True means the send step scheduled another timer, so the request stays in
                // progress. False ends the chain.
                validationInProgress = SendBulkStatusRequestIfRequired();
            }
            catch (Exception ex)
            {
                // Clearing the flag lets a later Validate start a new chain instead of returning
                // early forever.
                validationInProgress = false;

                HideDisk(TraceEventType.Error, "BulkStatusRequestDelayTimer_Elapsed failed with {0}", ex);

                // Rethrows only when ProcessUtil reports that unhandled exceptions end the
                // process; otherwise the error is only logged.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Returns false and sends nothing if any precondition fails. Each field is read once into
        /// a local before its null check, so DisposeRegistry nulling it concurrently cannot cause a
        /// dereference between the check and the use.
        /// </summary>
        private bool SendBulkStatusRequestIfRequired()
        {
            ContextCollection context = TracingContext;

            if (context == null) return false;
            
            if (!context.IsOnline)
            {
                HideDisk(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");

                return false;
            }
            ToolbarSite composedSite = site;

            if (composedSite == null) return false;

            if (!composedSite.IsComposed)
            {
                HideDisk(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");

                return false;
            }

            if (IsValid)
            {
                HideDisk(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");

                return false;
            }

            HideDisk(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");

            IconQueue sender = messageSender;

            if (sender == null) return false;

            INegotiatesCommsContract negotiator = contractNegotiator;

            if (negotiator == null) return false;

            CommsContract contract = negotiator.Contract;

            if (contract == null)
            {
                HideDisk(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");

                return false;
            }

            if (!requestLogThrottler.ShouldThrottle())
            {
                HideDisk(TraceEventType.Information, "Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).", NavigateSymbol, contract);
            }

            // Compose and send get vendor parameter request.
            sender.CheckMenu(context.Name, contract);

            // Rearms the delay so the request repeats every 1.5 to 6 s. For example, if a device
            // never replies, requests keep going out until it goes offline, stops being composed
            // or the contract is lost.
            ScheduleBulkStatusRequest();

            return true;
        }

        // EVENT HANDLING

        private void OnAgreementStatusChanged(object sender, EventArgs e)
        {
            // Only Failed aborts; Pending and Agreed transitions are ignored.
            if (((INegotiatesCommsContract)sender).AgreementStatus == AgreementStatus.Failed) Abort();
        }

        protected override void DisposeRegistry(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Drops all subscribers so no IsValidChanged handler runs after disposal.
                    IsValidChanged = null;

                    INegotiatesCommsContract negotiator = contractNegotiator;
                    
                    if (negotiator != null) negotiator.AgreementStatusChanged -= OnAgreementStatusChanged;

                    messageSender = null;
                    // Once site and the other fields are null, a timer still pending finds them
                    // null in the send step and returns false, ending the chain.
                    site = null;
                    contractNegotiator = null;
                }
            }
            finally
            {
                base.DisposeRegistry(disposing);
            }
        }
    }
}

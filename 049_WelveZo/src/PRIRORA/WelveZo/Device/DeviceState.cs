/*
 * Tracks whether one device's vendor parameter state has been confirmed by a bulk status response,
 * and polls for that response with randomly delayed timers. Validate starts a chain in which
 * ScheduleBulkStatusRequest arms a timer whose callback sends a request through the
 * DevicesController, using the contract from the negotiating store, and then arms the next timer.
 * The chain repeats until CheckForBulkStatus accepts a response, the device goes offline or is not
 * composed, the contract is null, or an exception occurs. Invalidate ends a chain by forgetting
 * its timer. A Failed agreement reported by the store aborts this object permanently, and changes
 * to IsValid raise IsValidChanged.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Timers;

    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.UtilsLib;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Manages the vendor data state of a single Dante device.
    /// </summary>
    internal sealed class DeviceState : SolteRenDevice, IValidatesState
    {
        #region Static constants

        /// <summary>
        /// Bounds, in milliseconds, passed to the randomised delay generator before each bulk
        /// status request.
        /// </summary>
        private const int BulkStatusRequestDelayMillisecondsMinimum = 1500;
        private const int BulkStatusRequestDelayMillisecondsMaximum = 6000;

        #endregion

        private bool isValid;
        private DevicesController commandControl;
        private ManagedSupplier supplier;
        private INegotiatesCommsContract store;

        /// <summary>
        /// Volatile because timer callbacks on pool threads read and write it.
        /// </summary>
        private volatile bool validationInProgress;

        /// <summary>
        /// Set by a forced validation so requests continue even while IsValid is already true;
        /// cleared when a bulk status arrives.
        /// </summary>
        private bool validationPending;

        private EventHandler isValidChanged;

        /// <summary>
        /// The timer of the current request chain; a callback from any other timer ends without
        /// sending or rescheduling.
        /// </summary>
        private volatile Timer pendingRequestTimer;

        /// <summary>
        /// One-way flag: only Abort sets it and nothing resets it, after which Validate and
        /// CheckForBulkStatus always return false.
        /// </summary>
        private bool isAborted;

        /// <summary>
        /// Used here only to decide whether the per-request log lines are written.
        /// </summary>
        private readonly ExpBackoffThrottler requestStatusThrottler = new ExpBackoffThrottler();

        internal DeviceState(DevicesController commandControl, ManagedSupplier supplier, INegotiatesCommsContract store)
        {
            PriroraAssert.Assert(commandControl != null);
            PriroraAssert.Assert(supplier != null);
            PriroraAssert.Assert(store != null);

            this.commandControl = commandControl;
            this.supplier = supplier;
            this.store = store;

            // Subscribed for this object's lifetime and removed in CleanOutline.
            store.AgreementStatusChanged += this.HandleAgreementStatusChanged;
        }

        public bool IsValid
        {
            get => this.isValid;
            private set
            {
                if (this.isValid == value)
                    return;

                this.isValid = value;
                this.OnIsValidChanged();
            }
        }

        public bool ValidationInProgress => this.validationInProgress;

        /// <summary>
        /// Returns false when aborted or already valid without force, and true when a chain is
        /// running or has just been started. A forced call made while a chain runs does not set
        /// validationPending.
        /// </summary>
        public bool Validate(bool forceValidate = false)
        {
            this.PrintLine(
                TraceEventType.Verbose,
                $"DeviceState.Validate; Forced = {forceValidate}");
            if (this.IsAborted)
            {
                this.PrintLine(TraceEventType.Verbose, "DeviceState.Validate: status aborted");
                return false;
            }

            if (this.validationInProgress)
            {
                this.PrintLine(TraceEventType.Verbose, "DeviceState.Validate: already awaiting BulkStatusResponse");
                return true;
            }

            // Only warns; the timer callback repeats this check and ends the chain if the device
            // is still not composed.
            if (!this.supplier.IsComposed)
            {
                this.PrintLine(
                    TraceEventType.Warning,
                    "DeviceState.Validate: device has not been composed yet, so can not validate.");
            }

            if (!forceValidate && this.IsValid)
            {
                this.PrintLine(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");
                return false;
            }

            this.ScheduleBulkStatusRequest(forceValidate);
            return true;
        }

        public bool Invalidate()
        {
            if (!this.IsValid)
            {
                return false;
            }

            this.PrintLine(TraceEventType.Verbose, "DeviceState.Invalidate.");

            // Raised before the flags below are cleared, so IsValidChanged handlers may still see
            // ValidationInProgress as true.
            this.IsValid = false;

            // We may have invalidated our status because the device went online/offline, in which case we should
            // no longer have a bulk status request pending, since it would have been invalidated anyway - so we
            // clear the flag and drop the pending timer.
            this.validationInProgress = false;
            // Any timer already armed now fails the reference check in its callback and exits
            // without sending or rescheduling.
            this.pendingRequestTimer = null;

            return true;
        }

        public event EventHandler IsValidChanged
        {
            add
            {
                EventHandler handler = this.isValidChanged;
                EventHandler useHandler;

                do
                {
                    useHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(useHandler, value);
                    handler = Interlocked.CompareExchange(ref this.isValidChanged, newHandler, useHandler);
                }
                while (!ReferenceEquals(handler, useHandler));
            }
            remove
            {
                EventHandler handler = this.isValidChanged;
                EventHandler useHandler;

                do
                {
                    useHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(useHandler, value);
                    handler = Interlocked.CompareExchange(ref this.isValidChanged, newHandler, useHandler);
                }
                while (!ReferenceEquals(handler, useHandler));
            }
        }

        private void OnIsValidChanged()
        {
            this.PrintLine(TraceEventType.Verbose, "DeviceState.OnIsValidChanged: {0}.", this.IsValid);

            EventHandler isValidChangedEvent = this.isValidChanged;
            isValidChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        public bool IsAborted
        {
            get => this.isAborted;
            private set => this.isAborted = value;
        }

        private void Abort()
        {
            this.PrintLine(TraceEventType.Verbose, "DeviceState.Abort.");

            if (this.IsAborted)
            {
                this.PrintLine(TraceEventType.Verbose, "DeviceState.Abort: status already aborted.");
                return;
            }

            // IsAborted is set before Invalidate, so IsValidChanged handlers raised by it see the
            // aborted state.
            this.validationInProgress = false;
            this.IsAborted = true;
            this.Invalidate();
        }

        internal bool CheckForBulkStatus(IEnumerable<ParameterStateCollection> vendorParameterValues)
        {
            PriroraAssert.Assert(vendorParameterValues != null);

            if (this.IsAborted)
            {
                this.PrintLine(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: status aborted.");
                return false;
            }

            // A bulk status is recognised by at least one collection having the default
            // ParameterId; an empty sequence counts as none, since All is true for it.
            if (vendorParameterValues.Select(vpvc => vpvc.ParameterId).All(id => id != default(ParameterId)))
            {
                this.PrintLine(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: no bulk statuses.");
                return false;
            }

            this.PrintLine(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status.");

            // Only update our device if it is currently marked online.
            if (!this.SendPort.IsOnline)
            {
                this.PrintLine(
                    TraceEventType.Verbose,
                    "DeviceState.CheckForBulkStatus: device offline; ignoring.");
                return false;
            }

            // Both flags are cleared before IsValid changes, so handlers see no validation in
            // progress and the next timer callback stops at the already-valid check.
            this.validationPending = false;
            this.validationInProgress = false;

            // A response to a forced refresh of a valid state returns true without an event or the
            // initial-status log.
            if (this.IsValid)
            {
                return true;
            }

            this.IsValid = true;
            this.OutputStatus();
            return true;
        }

        /// <summary>
        /// Writes a log about the initial bulk status update of a device.
        /// </summary>
        private void OutputStatus()
        {
            // The object cast lets ?? fall back to text; with an agreed store this is the received
            // contract.
            var agreedContractDescription = (object)this.store?.Contract ?? "contract unknown";
            this.PrintLine(
                TraceEventType.Verbose,
                "Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1}).",
                this.DeviceName,
                agreedContractDescription);
        }

        private void ScheduleBulkStatusRequest(bool setValidationPending = false)
        {
            this.PrintLine(TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest.");

            this.validationInProgress = true;
            // The OR keeps an earlier forced request pending; the chain's own reschedule passes
            // false and so never clears it.
            this.validationPending |= setValidationPending;

            var requestDelayTimer = new Timer(
                DevicesController.GenerateRandomisedRequestDelayMilliseconds(
                    BulkStatusRequestDelayMillisecondsMinimum,
                    BulkStatusRequestDelayMillisecondsMaximum));
            requestDelayTimer.Elapsed += this.BulkStatusRequestDelayTimer_Elapsed;
            // The new timer is made current before Start, so its callback passes the reference
            // check, and any older timer is superseded.
            this.pendingRequestTimer = requestDelayTimer;
            requestDelayTimer.Start();
        }

        private void BulkStatusRequestDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");

                // Each timer is unsubscribed, stopped and disposed on its first elapse, so it
                // fires at most once despite System.Timers.Timer auto-resetting by default.
                var resetEvent = (Timer)sender;
                resetEvent.Elapsed -= this.BulkStatusRequestDelayTimer_Elapsed;
                resetEvent.Stop();
                resetEvent.Dispose();

                if (!ReferenceEquals(resetEvent, this.pendingRequestTimer))
                {
                    return;
                }

                // True means a request was sent and the next timer armed; false ends the chain.
                this.validationInProgress = this.SendBulkStatusRequestIfRequired();
            }
            catch (Exception exc)
            {
                // An exception ends the chain; it is rethrown only when unhandled exceptions are
                // set to terminate the process.
                this.validationInProgress = false;
                this.PrintLine(
                    TraceEventType.Error,
                    "BulkStatusRequestDelayTimer_Elapsed failed with {0}",
                    exc);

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

        private bool SendBulkStatusRequestIfRequired()
        {
            var device = this.SendPort;

            if (device == null)
            {
                return false;
            }

            if (!device.IsOnline)
            {
                this.PrintLine(
                    TraceEventType.Verbose,
                    "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
                return false;
            }

            if (!this.supplier.IsComposed)
            {
                this.PrintLine(
                    TraceEventType.Warning,
                    "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
                return false;
            }

            // Stops once a response has validated the state, unless a forced validation is still
            // waiting for one.
            if (!this.validationPending && this.IsValid)
            {
                this.PrintLine(
                    TraceEventType.Verbose,
                    "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
                return false;
            }

            this.PrintLine(
                TraceEventType.Verbose,
                "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");

            // Fields are read once into locals so a CleanOutline nulling them on another thread
            // can't cause a null use after the check.
            var comms = this.commandControl;

            if (comms == null)
            {
                return false;
            }

            var controllerContract = this.store;

            if (controllerContract == null)
            {
                return false;
            }

            var contract = controllerContract.Contract;
            // For CommsContractController this happens once the agreement has failed.
            if (contract == null)
            {
                this.PrintLine(
                    TraceEventType.Warning,
                    "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
                return false;
            }

            // Only log this event if the throttler is not active.
            if (!this.requestStatusThrottler.ShouldThrottle())
            {
                if (this.IsValid)
                {
                    this.PrintLine(
                        TraceEventType.Verbose,
                        "Requesting states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                        this.DeviceName,
                        contract);
                }
                else
                {
                    this.PrintLine(
                        TraceEventType.Verbose,
                        "Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                        this.DeviceName,
                        contract);
                }
            }

            comms.RequestBulkStatus(device.Port, contract);

            // The next request is armed after each send, so requests repeat every 1.5 to 6 seconds
            // until a response or a stopping condition.
            this.ScheduleBulkStatusRequest();
            return true;
        }

        private void HandleAgreementStatusChanged(object sender, EventArgs e)
        {
            // Only a Failed agreement matters here; Pending and Agreed changes are ignored.
            if (((INegotiatesCommsContract)sender).AgreementStatus == AgreementStatus.Failed)
            {
                this.Abort();
            }
        }

        protected override void CleanOutline(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Drops subscribers, unsubscribes from the store and releases references on
                    // disposal; base cleanup runs in the finally regardless.
                    this.isValidChanged = null;

                    if (this.store != null)
                        this.store.AgreementStatusChanged -= this.HandleAgreementStatusChanged;

                    this.commandControl = null;
                    this.supplier = null;
                    this.store = null;
                }
            }
            finally
            {
                base.CleanOutline(disposing);
            }
        }
    }
}

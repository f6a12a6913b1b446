/*
 * Tracks whether the cached component states of one device are known to match the device, and
 * drives bulk status requests until a bulk status response confirms them. Validate schedules a
 * request after a random delay of 1500 to 6000 ms. When the timer fires,
 * SendBulkStatusRequestIfRequired sends the request through the message sender and schedules the
 * next delay, so requests repeat until the state is valid and no revalidation is pending. EditDisk
 * is fed incoming parameter states and sets IsValid when it sees a bulk status, which ends the
 * chain at the next timer tick. A Failed contract agreement aborts the object permanently, and
 * IsValidChanged reports every change of IsValid.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Timers;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.UtilsLib;

    using Timer = System.Timers.Timer;
    using TraceEventType = System.Diagnostics.TraceEventType;

    /// <summary>
    /// Tracks validation state of a device, members in this class allow to keep cached state synchronized with a device.
    /// </summary>
    internal sealed class TeltanexInfo : TeltanexCollection, IValidatesState
    {
        private const int BulkStatusRequestMinDelayMilliseconds = 1500;
        /// <summary>
        /// Six seconds in total. TreeNodeSite.CopyResource uses Random.Next, whose upper bound is
        /// exclusive, so delays fall in 1500 to 5999 ms.
        /// </summary>
        private const int BulkStatusRequestMaxDelayMilliseconds = BulkStatusRequestMinDelayMilliseconds + 4500;
        private bool isValid;
        private TreeNodeSite messageSender;
        private DockingPaneContext deviceController;
        private INegotiatesCommsContract commsContractComparer;
        /// <summary>
        /// Volatile because timer callbacks on pool threads write it while callers of Validate and
        /// ValidationInProgress read it.
        /// </summary>
        private volatile bool isValidationInProgress;
        /// <summary>
        /// Set by a forced Validate so that one more request is sent even when the state is already
        /// valid; cleared only when EditDisk accepts a bulk status.
        /// </summary>
        private bool isRevalidationRequired;
        private EventHandler isValidChanged;
        /// <summary>
        /// Set once by Abort; nothing in this class clears it again.
        /// </summary>
        private bool isAborted;
        /// <summary>
        /// Holds the most recently started delay timer; a timer that fires while not stored here
        /// does nothing.
        /// </summary>
        private Timer bulkStatusRequestTimer;

        /// <summary>
        /// Manages state of RenraTroDeviceComponents in a device and sending bulk status requests to the device.
        /// </summary>
        /// <param name="messageSender">ConMon message sender.</param>
        /// <param name="deviceController">Used to check for new statuses.</param>
        /// <param name="commsContractComparer">For monitoring contract status of comms contract with device.</param>
        internal TeltanexInfo(
            TreeNodeSite messageSender,
            DockingPaneContext deviceController,
            INegotiatesCommsContract commsContractComparer)
        {
            PriroraAssert.Assert(messageSender != null);
            PriroraAssert.Assert(deviceController != null);
            PriroraAssert.Assert(commsContractComparer != null);

            this.messageSender = messageSender;
            this.deviceController = deviceController;
            this.commsContractComparer = commsContractComparer;
            // Subscribed so that a Failed agreement aborts; removed again in UncheckFunction.
            commsContractComparer.AgreementStatusChanged += this.OnAgreementStatusChanged;
        }

        public bool IsValid
        {
            get
            {
                return this.isValid;
            }

            private set
            {
                // Prevent unnecessary dispatch of notifications.
                if (this.isValid == value)
                {
                    return;
                }

                this.isValid = value;
                // Raised only on a real change, on the thread that set the value.
                this.OnIsValidChanged();
            }
        }

        public bool ValidationInProgress
        {
            get
            {
                return this.isValidationInProgress;
            }
        }

        /// <summary>
        /// Returns true when a request is now scheduled or one is already pending, and false when
        /// aborted or already valid without forcing.
        /// </summary>
        public bool Validate(bool forceValidate = false)
        {
            this.ShowPackage(
                TraceEventType.Verbose,
                $"DeviceState.Validate; Forced = {forceValidate}");

            if (this.IsAborted)
            {
                this.ShowPackage(
                    TraceEventType.Verbose,
                    "DeviceState.Validate: status aborted");
                return false;
            }

            if (this.isValidationInProgress)
            {
                this.ShowPackage(
                    TraceEventType.Verbose,
                    "DeviceState.Validate: already awaiting BulkStatusResponse");
                return true;
            }

            // An uncomposed device only produces a warning here. Scheduling still goes ahead, and
            // SendBulkStatusRequestIfRequired then declines to send while the device stays
            // uncomposed.
            if (!this.deviceController.IsComposed)
            {
                this.ShowPackage(
                    TraceEventType.Warning,
                    "DeviceState.Validate: device has not been composed yet, so can not validate.");
            }

            // A forced call passes this check and sets revalidation, so a request goes out even
            // when valid. For example, Validate(true) on a valid device schedules a request, and
            // the tick sends it because isRevalidationRequired is true.
            if (!forceValidate && this.IsValid)
            {
                this.ShowPackage(
                    TraceEventType.Verbose,
                    "DeviceState.Validate: state already valid.");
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

            this.ShowPackage(
                TraceEventType.Verbose,
                "DeviceState.Invalidate.");

            // Setting false raises IsValidChanged; if the state was already invalid the method
            // returned false above and nothing is raised.
            this.IsValid = false;
            this.isValidationInProgress = false;           // If any request/response still in progress, don't want to register it when it return.

            return true;
        }

        public event EventHandler IsValidChanged
        {
            add
            {
                // Lock-free add: combines onto the delegate last read and retries when
                // CompareExchange finds another thread replaced the field meanwhile, so no
                // concurrent subscription is lost.
                EventHandler original, assumed;
                original = this.isValidChanged;
                do
                {
                    assumed = original;
                    EventHandler modified = (EventHandler)System.Delegate.Combine(assumed, value);
                    original = Interlocked.CompareExchange(ref this.isValidChanged, modified, assumed);
                }
                while (original != assumed);
            }

            remove
            {
                EventHandler original, assumed;
                original = this.isValidChanged;
                do
                {
                    assumed = original;
                    // Same compare-and-retry loop as add, removing the handler instead.
                    EventHandler modified = (EventHandler)System.Delegate.Remove(assumed, value);
                    original = Interlocked.CompareExchange(ref this.isValidChanged, modified, assumed);
                }
                while (original != assumed);
            }
        }

        private void OnIsValidChanged()
        {
            this.ShowPackage(
                TraceEventType.Verbose,
                "DeviceState.OnIsValidChanged: {0}.", this.IsValid);

            // Reads the field once through the null-conditional, so a concurrent removal cannot
            // leave a null delegate being invoked.
            this.isValidChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsAborted
        {
            get
            {
                return this.isAborted;
            }

            private set
            {
                this.isAborted = value;
            }
        }

        /// <summary>
        /// Aborts checking or sending of any bulk status.
        /// </summary>
        private void Abort()
        {
            this.ShowPackage(
                TraceEventType.Verbose,
                "DeviceState.Abort.");

            if (this.IsAborted)
            {
                this.ShowPackage(
                    TraceEventType.Verbose,
                    "DeviceState.Abort: status already aborted.");
                return;
            }

            // Cleared before Invalidate so the in-progress flag drops even when the state was
            // already invalid and Invalidate returns early.
            this.isValidationInProgress = false;
            this.IsAborted = true;
            this.Invalidate();
        }

        /// <summary>
        /// Check if any parameterStates contained a bulk status report
        /// and marks validation as complete as appropriate.
        /// Typically called by DevicesController on receipt of each BulkStatusResponse for a device.
        /// </summary>
        /// <param name="parameterStates">A set of parameter states.</param>
        /// <returns>True if the device state is considered valid, otherwise False.</returns>
        internal bool EditDisk(IEnumerable<ParameterStateCollection> parameterStates)
        {
            PriroraAssert.Assert(parameterStates != null);

            if (this.IsAborted)
            {
                this.ShowPackage(
                    TraceEventType.Verbose,
                    "DeviceState.CheckForBulkStatus: status aborted.");
                return false;
            }

            // A bulk status is recognised by any state whose ParameterId is the default value, the
            // same id TreeNodeSite puts in bulk status request arguments. Other batches leave
            // validity unchanged.
            if (!parameterStates.Select(monitorState => monitorState.ParameterId).Any(parameterId => parameterId == default(ParameterId)))
            {
                this.ShowPackage(
                    TraceEventType.Verbose,
                    $"DeviceState.CheckForBulkStatus: no bulk statuses.");
                return false;
            }

            this.ShowPackage(
                TraceEventType.Verbose,
                "DeviceState.CheckForBulkStatus: received bulk status.");
            // While offline the response is ignored, leaving the revalidation and in-progress
            // flags as they are.
            if (!this.TracingContext.IsOnline)
            {
                this.ShowPackage(
                    TraceEventType.Verbose,
                    "DeviceState.CheckForBulkStatus: device offline; ignoring.");
                return false;
            }

            // No longer revalidation required, as doing it now.
            this.isRevalidationRequired = false;

            // The response ends the pending validation. The next timer tick then finds the state
            // valid with no revalidation required and sends nothing more.
            this.isValidationInProgress = false;
            if (this.IsValid)
            {
                return true;
            }

            this.IsValid = true;
            // The initial-status trace is written only on the change from invalid to valid.
            this.TraceInitialBulkStatus();

            return true;
        }

        private void TraceInitialBulkStatus()
        {
            // Falls back to a placeholder text when no contract is known.
            object contract = (object)this.commsContractComparer?.Contract ?? "contract unknown";
            this.ShowPackage(
                TraceEventType.Information,
                "Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1}).",
                this.HideEmulator,
                contract);
        }

        /// <summary>
        /// Starts a delay timer at the end of which it will send a bulk status request to the device.
        /// The delay is a random value between <see cref="BulkStatusRequestMinDelayMilliseconds"/> and
        /// <see cref="BulkStatusRequestMaxDelayMilliseconds"/>.
        /// </summary>
        private void ScheduleBulkStatusRequest(bool revalidateAfterNextResponse = false)
        {
            this.ShowPackage(
                TraceEventType.Verbose,
                "DeviceState.ScheduleBulkStatusRequest.");

            // Set at once so repeated Validate calls return early until the chain stops or a
            // response arrives.
            this.isValidationInProgress = true;

            // A previous request may have occurred during delay, just before getting this call, in which case its response needs to trigger another revalidation.
            this.isRevalidationRequired |= revalidateAfterNextResponse;

            // Each call starts a new timer with a random interval. Since AutoReset keeps its
            // default, the elapsed handler stops and disposes the timer after its first tick.
            var delayTimer = new Timer(TreeNodeSite.CopyResource(BulkStatusRequestMinDelayMilliseconds, BulkStatusRequestMaxDelayMilliseconds));
            delayTimer.Elapsed += this.BulkStatusRequestDelayTimer_Elapsed;
            // Only the newest timer drives the request chain; an earlier pending one is discarded.
            Interlocked.Exchange(ref this.bulkStatusRequestTimer, delayTimer)?.Dispose();
            delayTimer.Start();
        }

        private void BulkStatusRequestDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");

                Timer delayTimer = (Timer)sender;
                delayTimer.Elapsed -= this.BulkStatusRequestDelayTimer_Elapsed;
                delayTimer.Stop();
                delayTimer.Dispose();
                // A timer replaced by a later schedule ends here without sending, so only the
                // newest delay leads to a request.
                if (!ReferenceEquals(delayTimer, this.bulkStatusRequestTimer))
                {
                    return;
                }

                // True only when a request was sent and a new delay scheduled; false ends the
                // chain and clears the in-progress flag.
                this.isValidationInProgress = this.SendBulkStatusRequestIfRequired();
            }
            catch (Exception exc)
            {
                // A failure ends the chain. The error is traced and rethrown only when the process
                // is set to terminate on unhandled exceptions.
                this.isValidationInProgress = false;
                this.ShowPackage(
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
            // Fields are copied to locals and null-checked because disposal sets them to null
            // while a timer may still fire; a null here ends the chain.
            var tracingContext = this.TracingContext;
            if (tracingContext == null)
            {
                return false;
            }

            if (!tracingContext.IsOnline)
            {
                this.ShowPackage(
                    TraceEventType.Verbose,
                    "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
                return false;
            }

            var deviceController = this.deviceController;
            if (deviceController == null || !deviceController.IsComposed)
            {
                this.ShowPackage(
                    TraceEventType.Warning,
                    "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
                return false;
            }

            // Example: after EditDisk sets IsValid and clears isRevalidationRequired, the next
            // tick returns here and no further request is sent.
            if (!this.isRevalidationRequired && this.IsValid)
            {
                this.ShowPackage(
                    TraceEventType.Verbose,
                    "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
                return false;
            }

            this.ShowPackage(
                TraceEventType.Verbose,
                "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");

            var messageSender = this.messageSender;
            if (messageSender == null)
            {
                return false;
            }

            var commsContractComparer = this.commsContractComparer;
            if (commsContractComparer == null)
            {
                return false;
            }

            var contract = commsContractComparer.Contract;
            if (contract == null)
            {
                this.ShowPackage(
                    TraceEventType.Warning,
                    "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
                return false;
            }

            // The throttler limits only the tracing; the request itself is sent on every pass that
            // reaches this point.
            if (!this.requestTraceThrottler.ShouldThrottle())
            {
                if (this.IsValid)
                {
                    this.ShowPackage(
                        TraceEventType.Verbose,
                        "Requesting states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                        this.HideEmulator,
                        contract);
                }
                else
                {
                    this.ShowPackage(
                        TraceEventType.Information,
                        "Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                        this.HideEmulator,
                        contract);
                }
            }

            // Sends one bulk status request for the device by name; TreeNodeSite throws if the
            // contract does not compose to exactly one message.
            messageSender.ExtractComponent(tracingContext.Name, contract);

            // Schedules the next attempt without forcing, so requests keep repeating until a bulk
            // status response makes the state valid.
            this.ScheduleBulkStatusRequest();

            return true;
        }

        /// <summary>
        /// Handles the <see cref="INegotiatesCommsContract.AgreementStatusChanged"/> event to abort
        /// current bulk status request.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnAgreementStatusChanged(object sender, EventArgs e)
        {
            // Need to abort bulk status requests from devices that are not accepting to participate in exchanges compatible with PRIRORA ConMon protocol.
            var notifier = (INegotiatesCommsContract)sender;
            // Only Failed aborts. Other statuses, including a later Agreed, neither abort nor undo
            // an earlier abort.
            if (notifier.AgreementStatus == AgreementStatus.Failed)
            {
                this.Abort();
            }
        }

        protected override void UncheckFunction(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Drops all subscribers at once rather than removing them one by one.
                    this.isValidChanged = null;

                    if (this.commsContractComparer != null)
                    {
                        this.commsContractComparer.AgreementStatusChanged -= this.OnAgreementStatusChanged;
                    }

                    this.messageSender = null;
                    this.deviceController = null;
                    this.commsContractComparer = null;
                }
            }
            finally
            {
                // Base cleanup runs in finally even if unsubscribing throws.
                base.UncheckFunction(disposing);
            }
        }

        /// <summary>
        /// Per-instance throttler consulted before each request trace.
        /// </summary>
        private readonly ExpBackoffThrottler requestTraceThrottler = new ExpBackoffThrottler();
    }
}

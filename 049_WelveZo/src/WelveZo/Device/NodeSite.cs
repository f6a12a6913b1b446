/*
 * Tracks whether a device's parameter states have been fully fetched and repeats bulk status
 * requests until they have. Validate starts a chain: ScheduleBulkStatusRequest arms a timer with a
 * random delay, and its Elapsed handler calls SendBulkStatusRequestIfRequired. That method sends a
 * request through DriveSerializer.OpenIcon and arms the next timer, so requests repeat every 1.5
 * to 6 seconds. EnableLine receives incoming parameter state collections; on a bulk status reply
 * it clears the pending flags and sets IsValid, so the next timer tick stops the chain. A Failed
 * contract agreement aborts the state for good, after which Validate and replies are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using ParameterId = PRIRORA.WelveZo.ParameterId;
using Timer = System.Timers.Timer;

namespace PRIRORA.WelveZo.Device
{
    internal sealed class NodeSite : AddinResolver, IValidatesState
    {
        /// <summary>
        /// Bounds passed to DriveSerializer.AttachDialog, so each timer waits at least 1500 ms and
        /// less than 6000 ms.
        /// </summary>
        private const int MinBulkStatusDelayMilliseconds = 1500;

        private const int MaxBulkStatusDelayMilliseconds = 6000;

        internal NodeSite([NotNull] DriveSerializer messenger, [NotNull] ActivatorToken activatorToken, [NotNull] INegotiatesCommsContract contractNegotiator)
        {
            PriroraAssert.Assert(messenger != null);
            PriroraAssert.Assert(activatorToken != null);
            PriroraAssert.Assert(contractNegotiator != null);

            this.messenger = messenger;
            this.activatorToken = activatorToken;
            this.contractNegotiator = contractNegotiator;

            // Subscribed so that a failed contract agreement aborts this state; UnregisterPane
            // removes the subscription.
            contractNegotiator.AgreementStatusChanged += OnAgreementStatusChanged;
        }

        /// <summary>
        /// When ShouldThrottle is true, the "Requesting states" trace is skipped, but the request
        /// is still sent.
        /// </summary>
        private readonly ExpBackoffThrottler logThrottler = new ExpBackoffThrottler();

        private bool isValid;

        [NotNull] private DriveSerializer messenger;

        [NotNull] private ActivatorToken activatorToken;

        [NotNull] private INegotiatesCommsContract contractNegotiator;

        /// <summary>
        /// Volatile because timer threads write it while Validate and ValidationInProgress read it
        /// from other threads.
        /// </summary>
        private volatile bool validationInProgress;

        /// <summary>
        /// Set by a forced Validate so the timer sends even when IsValid is already true; only an
        /// accepted bulk status reply clears it.
        /// </summary>
        private bool forceBulkStatusRequest;

        /// <summary>
        /// Holds the newest timer; the Elapsed handler of any other timer returns without sending.
        /// </summary>
        [CanBeNull] private Timer bulkStatusRequestTimer;

        [CanBeNull] private EventHandler isValidChanged;

        /// <summary>
        /// Only Abort sets this, and nothing in this class clears it.
        /// </summary>
        private bool isAborted;

        /// <summary>
        ///     Indicates whether or not the current device state is valid - i.e. whether or not we have received and processed a
        ///     full set of initial parameter states.
        ///     This is a process tracking and ensures that we don't send bulk status request, setparameter, etc. messages to
        ///     devices
        ///     until the initial parameter states have been fetched (after which time we start listening for updates ourselves).
        /// </summary>
        public bool IsValid
        {
            get { return isValid; }

            private set
            {
                // Only real changes raise IsValidChanged.
                if (isValid == value)
                {
                    return;
                }

                isValid = value;
                OnIsValidChanged();
            }
        }

        /// <summary>Indicates whether the device state is currently validating.</summary>
        public bool ValidationInProgress
        {
            get { return validationInProgress; }
        }

        /// <summary>Called as soon as we new initial states are required, for interrogation of a device's current state.</summary>
        /// <param name="forceValidate">
        ///     whether or not to force bulk status request, even if initial states have already been
        ///     acquired
        /// </param>
        /// <returns>true if some action was taken</returns>
        public bool Validate(bool forceValidate = false)
        {
            AttachDisk(
                TraceEventType.Verbose,
                $"DeviceState.Validate; Forced = {forceValidate}");

            // An aborted state never validates again, so this returns false because nothing was
            // done.
            if (IsAborted)
            {
                AttachDisk(TraceEventType.Verbose, "DeviceState.Validate: status aborted");
                return false;
            }

            // A chain that is already running counts as action taken; a force flag passed now is
            // not merged into it.
            if (validationInProgress)
            {
                AttachDisk(TraceEventType.Verbose, "DeviceState.Validate: already awaiting BulkStatusResponse");
                return true;
            }

            // This is only a warning: scheduling still goes ahead, and
            // SendBulkStatusRequestIfRequired checks composition again when the timer fires.
            if (!activatorToken.IsComposed)
            {
                AttachDisk(
                    TraceEventType.Warning,
                    "DeviceState.Validate: device has not been composed yet, so can not validate.");
            }

            if (!forceValidate && IsValid)
            {
                AttachDisk(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");
                return false;
            }

            // The request is not sent here; it goes out after the first random delay.
            ScheduleBulkStatusRequest(forceValidate);

            return true;
        }

        /// <summary>
        ///     Marks the current device state as invalid. Sets IsValid to false, but doesn't clear anything else such as
        ///     current parameter states.
        /// </summary>
        /// <returns>True if some action was taken.</returns>
        public bool Invalidate()
        {
            if (!IsValid)
            {
                return false;
            }

            AttachDisk(TraceEventType.Verbose, $"DeviceState.Invalidate.");

            // validationInProgress is cleared too, so a following Validate schedules a fresh
            // chain; any armed timer is not cancelled here.
            IsValid = false;
            validationInProgress = false;

            return true;
        }

        /// <summary>IsValid changed.</summary>
        public event EventHandler IsValidChanged
        {
            add
            {
                EventHandler handler = isValidChanged;
                while (true)
                {
                    // Same compare-and-swap subscribe loop as IconTree.AgreementStatusChanged,
                    // retrying while another thread changes the field.
                    var assumedValue = handler;
                    var newValue = (EventHandler)Delegate.Combine(assumedValue, value);
                    handler = Interlocked.CompareExchange(ref isValidChanged, newValue, assumedValue);
                    if (handler == assumedValue)
                    {
                        break;
                    }
                }
            }

            remove
            {
                EventHandler handler = isValidChanged;
                while (true)
                {
                    var assumedValue = handler;
                    var newValue = (EventHandler)Delegate.Remove(assumedValue, value);
                    handler = Interlocked.CompareExchange(ref isValidChanged, newValue, assumedValue);
                    if (handler == assumedValue)
                    {
                        break;
                    }
                }
            }
        }

        private void OnIsValidChanged()
        {
            AttachDisk(TraceEventType.Verbose, "DeviceState.OnIsValidChanged: {0}.", IsValid);
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // check and the call.
            EventHandler handler = isValidChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public bool IsAborted
        {
            get { return isAborted; }
            private set { isAborted = value; }
        }

        private void Abort()
        {
            AttachDisk(TraceEventType.Verbose, "DeviceState.Abort.");

            if (IsAborted)
            {
                AttachDisk(TraceEventType.Verbose, "DeviceState.Abort: status already aborted.");
                return; // already aborted.
            }

            // IsAborted is set before Invalidate, so IsValidChanged subscribers already see it as
            // true.
            validationInProgress = false;
            IsAborted = true;
            Invalidate();
        }

        /// <summary>
        /// Returns true when the collections include a bulk status reply that was accepted. A
        /// collection with ParameterId.None, the id DriveSerializer uses for bulk status requests,
        /// marks the reply. Replies are ignored while aborted or offline.
        /// </summary>
        internal bool EnableLine([NotNull] IEnumerable<ParameterStateCollection> parameterStateCollections)
        {
            PriroraAssert.Assert(parameterStateCollections != null);

            if (IsAborted)
            {
                AttachDisk(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: status aborted.");
                return false;
            }

            if (!parameterStateCollections.Select(c => c.ParameterId).Any(parameterId => parameterId == ParameterId.None))
            {
                AttachDisk(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: no bulk statuses.");
                return false;
            }

            AttachDisk(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status.");

            if (!TracingContext.IsOnline)
            {
                AttachDisk(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: device offline; ignoring.");
                return false;
            }

            // Clearing both flags ends the timer chain, because the next tick finds IsValid true
            // with no force and returns false.
            forceBulkStatusRequest = false;
            validationInProgress = false;
            // Replies to forced or repeated requests still count as handled but are not traced
            // again.
            if (IsValid)
            {
                return true; // if we're already valid, we don't need to log bulk statuses we receive.
            }

            IsValid = true;

            LogInitialBulkStatus();
            return true;
        }

        private void LogInitialBulkStatus()
        {
            // Falls back to text when the negotiator is null after disposal or has no contract,
            // for example after a failed agreement.
            var commsContract = (object)contractNegotiator?.Contract ?? "contract unknown";
            AttachDisk(TraceEventType.Verbose, "Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1}).", ConnectPane, commsContract);
        }

        private void ScheduleBulkStatusRequest(bool force = false)
        {
            AttachDisk(TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest.");

            validationInProgress = true;
            // OR-ed so that a forced request stays forced across rescheduling until a bulk status
            // reply clears it.
            forceBulkStatusRequest |= force;

            // AutoReset stays at its default of true, but the Elapsed handler stops and disposes
            // the timer on its first tick, so each timer fires once.
            var delayTimer = new Timer(DriveSerializer.AttachDialog(MinBulkStatusDelayMilliseconds, MaxBulkStatusDelayMilliseconds));
            delayTimer.Elapsed += BulkStatusRequestDelayTimer_Elapsed;
            // Only the newest timer drives the request chain; an earlier pending one is discarded.
            Interlocked.Exchange(ref bulkStatusRequestTimer, delayTimer)?.Dispose();

            // Started only after it is stored, so its tick can match it against
            // bulkStatusRequestTimer.
            delayTimer.Start();
        }

        private void BulkStatusRequestDelayTimer_Elapsed([NotNull] object sender, [NotNull] System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");

                var delayTimer = (Timer)sender;
                // Unhooked, stopped and disposed first so this timer never drives a second
                // request.
                delayTimer.Elapsed -= BulkStatusRequestDelayTimer_Elapsed;

                delayTimer.Stop();
                delayTimer.Dispose();

                // A timer replaced by a newer schedule may still tick if its Elapsed event was
                // already queued; such a tick is discarded here.
                if (!ReferenceEquals(delayTimer, bulkStatusRequestTimer))
                {
                    return;
                }

                // True only when a request went out and the next timer is armed; any refusal ends
                // the chain.
                validationInProgress = SendBulkStatusRequestIfRequired();
            }
            catch (Exception genericException)
            {
                // On failure the chain ends and the error is reported; it is rethrown only when
                // ProcessUtil says unhandled exceptions terminate the process.
                validationInProgress = false;

                AttachDisk(TraceEventType.Error, "BulkStatusRequestDelayTimer_Elapsed failed with {0}", genericException);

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
        /// Sends a bulk status request and schedules the next try. It returns false when the device
        /// is offline or not composed, when the state is valid without a force, when a dependency
        /// was released by disposal, or when no contract is available.
        /// </summary>
        private bool SendBulkStatusRequestIfRequired()
        {
            var controller = TracingContext;
            if (controller == null)
            {
                return false;
            }

            if (!controller.IsOnline)
            {
                AttachDisk(
                    TraceEventType.Verbose,
                    "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
                return false;
            }

            // Fields are read into locals and checked because UnregisterPane may already have set
            // them to null.
            var token = activatorToken;
            if (token == null)
            {
                return false;
            }

            if (!token.IsComposed)
            {
                AttachDisk(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
                return false;
            }

            if (!forceBulkStatusRequest && IsValid)
            {
                AttachDisk(
                    TraceEventType.Verbose,
                    "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
                return false;
            }

            AttachDisk(
                TraceEventType.Verbose,
                "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");

            var messenger = this.messenger;
            if (messenger == null)
            {
                return false;
            }

            var contractProvider = contractNegotiator;
            if (contractProvider == null)
            {
                return false;
            }

            // With IconTree as the negotiator, this is null after a failed agreement and is the
            // provisional contract while the agreement is pending.
            var commsContract = contractProvider.Contract;
            if (commsContract == null)
            {
                AttachDisk(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
                return false;
            }

            if (!logThrottler.ShouldThrottle())
            {
                if (IsValid)
                {
                    AttachDisk(
                        TraceEventType.Verbose,
                        "Requesting states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                        ConnectPane,
                        commsContract);
                }
                else
                {
                    AttachDisk(
                        TraceEventType.Verbose,
                        "Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                        ConnectPane,
                        commsContract);
                }
            }

            // The device is addressed by the controller's name, and the request carries the
            // current contract.
            messenger.OpenIcon(
                controller.Name,
                commsContract);

            // Rearms the timer without force while keeping any earlier force flag, so the request
            // repeats until a reply validates the state.
            ScheduleBulkStatusRequest();

            return true;
        }

        private void OnAgreementStatusChanged([NotNull] object sender, [NotNull] EventArgs e)
        {
            // Only Failed matters here, and the abort it triggers is permanent for this instance.
            if (((INegotiatesCommsContract)sender).AgreementStatus == AgreementStatus.Failed)
            {
                Abort();
            }
        }

        protected override void UnregisterPane(bool disposing)
        {
            try
            {
                // On disposal the event subscription is removed before the references are dropped,
                // so the negotiator no longer calls back into this instance.
                if (disposing)
                {
                    isValidChanged = null;

                    var negotiator = contractNegotiator;
                    if (negotiator != null)
                    {
                        negotiator.AgreementStatusChanged -= OnAgreementStatusChanged;
                    }

                    messenger = null;
                    activatorToken = null;
                    contractNegotiator = null;
                }
            }
            finally
            {
                base.UnregisterPane(disposing);
            }
        }
    }
}

/*
 * Keeps a device's validation state in step with bulk status exchanges. Validate schedules a
 * one-shot timer with a random delay. When it fires, SendBulkStatusRequestIfRequired checks that
 * the device is online, composed, has a comms contract and is not yet valid (unless forced), asks
 * the DevicesController for bulk status and re-arms the timer. Incoming parameter states reach
 * RequiresTxBuffering, which marks the state valid when a BulkStatus parameter arrives, so the
 * next tick stops resending. A Failed agreement status from the negotiator aborts the machine for
 * good. The flags are shared between callers and timer threads.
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
using Timer = System.Timers.Timer;

namespace PRIRORA.WelveZo.Device
{
    internal sealed class DeploymentStateMachine : TraceableComponent, IValidatesState
    {
        /// <summary>
        /// Bounds in milliseconds for the randomised delay of every scheduled timer, including each
        /// resend.
        /// </summary>
        private const int MinRequestDelayMilliseconds = 1500;
        private const int MaxRequestDelayMilliseconds = 6000;

        /// <summary>
        /// Gates only the "Requesting states" trace lines; the request itself is sent whether or
        /// not this throttles.
        /// </summary>
        private readonly ExpBackoffThrottler logThrottler = new ExpBackoffThrottler();
        private bool isValid;
        private DevicesController devicesController;
        private ComponentManager componentLookup;
        private INegotiatesCommsContract commsNegotiator;
        /// <summary>
        /// Volatile because timer callbacks on pool threads write it while Validate and
        /// ValidationInProgress read it on other threads. It is true from scheduling until a bulk
        /// status arrives, a check ends the chain, or the tick handler fails.
        /// </summary>
        private volatile bool awaitingBulkStatusResponse;
        /// <summary>
        /// Once a forced Validate sets it, it survives the unforced reschedules that follow each
        /// send, and only RequiresTxBuffering clears it. Until then, requests keep going out even
        /// while IsValid is already true.
        /// </summary>
        private bool forceBulkStatusRequest;
        private EventHandler isValidChanged;
        private bool isAborted;
        /// <summary>
        /// Holds the most recently scheduled timer; the Elapsed handler ignores a tick from any
        /// other timer.
        /// </summary>
        private Timer bulkStatusRequestTimer;

        internal DeploymentStateMachine(DevicesController controller, ComponentManager lookup, INegotiatesCommsContract negotiator)
        {
            PriroraAssert.Assert(controller != null);
            PriroraAssert.Assert(lookup != null);
            PriroraAssert.Assert(negotiator != null);

            devicesController = controller;
            componentLookup = lookup;
            commsNegotiator = negotiator;

            // The subscription is removed in Dispose when it is called with true.
            negotiator.AgreementStatusChanged += OnAgreementStatusChanged;
        }

        #region IValidatesState

        public bool IsValid
        {
            get { return isValid; }
            // Raises IsValidChanged only on a real change, so writing the same value again stays
            // silent.
            private set
            {
                if (isValid == value)
                {
                    return;
                }

                isValid = value;
                OnIsValidChanged();
            }
        }

        public bool ValidationInProgress
        {
            get { return awaitingBulkStatusResponse; }
        }

        /// <summary>
        /// Returns false when aborted, or when already valid and not forced. Returns true when a
        /// request chain is already pending or has just been scheduled. An uncomposed device only
        /// logs a warning here; the send step checks composition again and ends the chain if it is
        /// still uncomposed.
        /// </summary>
        public bool Validate(bool forceValidate = false)
        {
            TraceEvent(TraceEventType.Verbose, string.Format("DeviceState.Validate; Forced = {0}", forceValidate));

            if (IsAborted)
            {
                TraceEvent(TraceEventType.Verbose, "DeviceState.Validate: status aborted");
                return false;
            }
            // A pending chain counts as success even when forceValidate is true, so a force made
            // while awaiting never sets the force flag.
            if (awaitingBulkStatusResponse)
            {
                TraceEvent(TraceEventType.Verbose, "DeviceState.Validate: already awaiting BulkStatusResponse");
                return true;
            }
            if (!componentLookup.IsComposed)
            {
                TraceEvent(TraceEventType.Warning, "DeviceState.Validate: device has not been composed yet, so can not validate.");
            }
            if (!forceValidate && IsValid)
            {
                TraceEvent(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");
                return false;
            }
            ScheduleBulkStatusRequest(forceValidate);
            return true;
        }

        /// <summary>
        /// Returns false without raising anything when the state is already invalid. Clearing the
        /// awaiting flag does not cancel a pending timer: its tick still runs the send checks and,
        /// with IsValid now false, sends again.
        /// </summary>
        public bool Invalidate()
        {
            if (!IsValid)
            {
                return false;
            }

            TraceEvent(TraceEventType.Verbose, "DeviceState.Invalidate.");
            IsValid = false;
            awaitingBulkStatusResponse = false;
            return true;
        }

        public event EventHandler IsValidChanged
        {
            // Combines the handler with a snapshot and publishes the result only if the field
            // still holds that snapshot, retrying when another thread changed it in between, so
            // concurrent adds and removes lose no handler.
            add
            {
                EventHandler comparand = isValidChanged;
                EventHandler eventHandler;
                do
                {
                    eventHandler = comparand;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref isValidChanged, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
            remove
            {
                EventHandler comparand = isValidChanged;
                EventHandler eventHandler;
                do
                {
                    eventHandler = comparand;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref isValidChanged, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
        }

        private void OnIsValidChanged()
        {
            TraceEvent(TraceEventType.Verbose, "DeviceState.OnIsValidChanged: {0}.", IsValid);
            // The field is read once, so a handler removed concurrently cannot lead to a call on
            // null.
            isValidChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion IValidatesState

        public bool IsAborted
        {
            get { return isAborted; }
            private set { isAborted = value; }
        }

        /// <summary>
        /// Once aborted there is no reset here, so Validate and RequiresTxBuffering refuse all further
        /// work.
        /// </summary>
        private void Abort()
        {
            TraceEvent(TraceEventType.Verbose, "DeviceState.Abort.");
            if (IsAborted)
            {
                TraceEvent(TraceEventType.Verbose, "DeviceState.Abort: status already aborted.");
                return;
            }

            // Clearing the flag here and calling Invalidate below mean Validate reports no pending
            // work afterwards. Invalidate raises IsValidChanged only if the state was valid.
            awaitingBulkStatusResponse = false;
            IsAborted = true;
            Invalidate();
        }

        /// <summary>
        /// Returns true only when the machine is not aborted, the batch holds a BulkStatus
        /// parameter and the device is online. For example, such a batch arriving while invalid
        /// sets IsValid, raises IsValidChanged and logs once; a second such batch returns true with
        /// no event.
        /// </summary>
        internal bool RequiresTxBuffering(IEnumerable<ParameterStateCollection> parameterStates)
        {
            PriroraAssert.Assert(parameterStates != null);

            if (IsAborted)
            {
                TraceEvent(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: status aborted.");
                return false;
            }

            if (!parameterStates.Select(parameterState => parameterState.ParameterId).Any(parameterId => parameterId == ParameterId.BulkStatus))
            {
                TraceEvent(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: no bulk statuses.");
                return false;
            }

            TraceEvent(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status.");

            // ReSharper disable once InvertIf
            if (!TracingContext.IsOnline)
            {
                TraceEvent(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: device offline; ignoring.");
                return false;
            }

            // Clearing the force flag lets the next timer tick see a valid state and stop
            // resending.
            forceBulkStatusRequest = false;
            awaitingBulkStatusResponse = false;
            if (IsValid)
            {
                return true;
            }

            IsValid = true;
            LogInitialBulkStatus();
            return true;
        }

        private void LogInitialBulkStatus()
        {
            // A null negotiator or contract is replaced by placeholder text in the trace.
            object contract = commsNegotiator?.Contract;
            TraceEvent(TraceEventType.Verbose, "Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1}).", TracePrefix, contract ?? "contract unknown");
        }

        private void ScheduleBulkStatusRequest(bool force = false)
        {
            TraceEvent(TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest.");

            // Set before the timer starts, so a Validate call in the meantime sees a pending
            // chain.
            awaitingBulkStatusResponse = true;
            // OR keeps an earlier force; an unforced call never clears it.
            forceBulkStatusRequest |= force;

            // A fresh timer is created per request; the Elapsed handler stops and disposes it on
            // its first tick, making it one-shot.
            var timer = new Timer(DevicesController.GenerateRandomisedRequestDelayMilliseconds(MinRequestDelayMilliseconds, MaxRequestDelayMilliseconds));
            timer.Elapsed += BulkStatusRequestDelayTimer_Elapsed;
            // Only the newest timer drives the request chain; an earlier pending one is discarded.
            System.Threading.Interlocked.Exchange(ref bulkStatusRequestTimer, timer)?.Dispose();
            timer.Start();
        }

        private void BulkStatusRequestDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");
                var tempTimerInstance = (Timer)sender;
                tempTimerInstance.Elapsed -= BulkStatusRequestDelayTimer_Elapsed;
                tempTimerInstance.Stop();
                tempTimerInstance.Dispose();
                // A timer replaced by a newer ScheduleBulkStatusRequest returns here without
                // sending and leaves the awaiting flag to the newer chain.
                if (!ReferenceEquals(tempTimerInstance, bulkStatusRequestTimer)) return;
                // The result becomes the awaiting flag: true after a send, which also re-armed a
                // timer, and false when any check ends the chain.
                awaitingBulkStatusResponse = SendBulkStatusRequestIfRequired();
            }
            catch (Exception ex)
            {
                // Cleared so that Validate can schedule again instead of reporting a chain that no
                // longer runs. The exception is rethrown only when the process is set to terminate
                // on unhandled exceptions.
                awaitingBulkStatusResponse = false;
                TraceEvent(TraceEventType.Error, "BulkStatusRequestDelayTimer_Elapsed failed with {0}", ex);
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
            // Fields are copied to locals before their null checks because Dispose sets them to
            // null.
            var tracingContext = TracingContext;
            if (tracingContext == null)
            {
                return false;
            }
            if (!tracingContext.IsOnline)
            {
                TraceEvent(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
                return false;
            }
            if (!componentLookup.IsComposed)
            {
                TraceEvent(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
                return false;
            }
            // Ends the chain once the state is valid, unless a forced round is still open.
            if (!forceBulkStatusRequest && IsValid)
            {
                TraceEvent(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
                return false;
            }
            TraceEvent(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");
            var controller = devicesController;
            if (controller == null)
            {
                return false;
            }
            var negotiator = commsNegotiator;
            if (negotiator == null)
            {
                return false;
            }
            var commsContract = negotiator.Contract;
            if (commsContract == null)
            {
                TraceEvent(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
                return false;
            }
            if (!logThrottler.ShouldThrottle())
            {
                if (IsValid)
                {
                    TraceEvent(TraceEventType.Verbose, "Requesting states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).", TracePrefix, commsContract);
                }
                else
                {
                    TraceEvent(TraceEventType.Verbose, "Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).", TracePrefix, commsContract);
                }
            }
            // The request is sent before the reschedule, so each tick sends at most one request
            // and arms at most one new timer.
            controller.RequestBulkStatus(tracingContext.Context, commsContract);
            // This re-arms the timer, so the request is repeated every 1.5 to 6 seconds until
            // RequiresTxBuffering clears the awaiting flag or a check above stops the chain.
            ScheduleBulkStatusRequest();
            return true;
        }

        /// <summary>
        /// Only a Failed status acts; other agreement changes are ignored, and nothing here undoes
        /// an abort.
        /// </summary>
        private void OnAgreementStatusChanged(object sender, EventArgs e)
        {
            if (((INegotiatesCommsContract)sender).AgreementStatus == AgreementStatus.Failed)
            {
                Abort();
            }
        }

        /// <summary>
        /// On true, drops every IsValidChanged subscriber and unsubscribes from the negotiator
        /// before nulling the references. The base Dispose runs in finally even if this throws.
        /// </summary>
        protected override void Dispose(bool nameToken)
        {
            try
            {
                if (nameToken)
                {
                    isValidChanged = null;
                    var negotiator = commsNegotiator;
                    if (negotiator != null)
                    {
                        negotiator.AgreementStatusChanged -= OnAgreementStatusChanged;
                    }
                    devicesController = null;
                    componentLookup = null;
                    commsNegotiator = null;
                }
            }
            finally
            {
                base.Dispose(nameToken);
            }
        }
    }
}

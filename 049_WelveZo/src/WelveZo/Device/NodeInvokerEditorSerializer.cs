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
    /// Encapsulates state information about a device.
    /// </summary>
    sealed class NodeInvokerEditorSerializer : LineTokenEditorSerializer, IValidatesState
    {
        #region Construction, disposal

        /// <summary>
        /// Constructs device state, binding it to a Dante device, and attaching to state request delay events in the device
        /// serializer.
        /// </summary>
        /// <param name="deviceSerializer">Device serializer; not null or disposed.</param>
        /// <param name="conMonReceiver">ConMon receiver; not null or disposed.</param>
        /// <param name="deviceMonitor">Device monitor; not null or disposed.</param>
        internal NodeInvokerEditorSerializer(SymbolStackEditorSerializer deviceSerializer,
                                             AssemblyFactoryEditorSerializer conMonReceiver,
                                             INegotiatesCommsContract deviceMonitor)
        {
            PriroraAssert.Assert(deviceSerializer != null);
            PriroraAssert.Assert(conMonReceiver != null);
            PriroraAssert.Assert(deviceMonitor != null);

            m_deviceSerializer = deviceSerializer;
            m_conMonReceiver = conMonReceiver;
            m_commsContractContainer = deviceMonitor;

            deviceMonitor.AgreementStatusChanged += OnAgreementStatusChanged;
        }

        #endregion

        #region IValidatesState

        /// <summary>
        /// Gets a value indicating whether the device state is valid (synchronized with the device).
        /// </summary>
        public bool IsValid
        {
            get => m_isValid;
            private set
            {
                // The event is raised only on a real change, so repeated sets do not notify
                // listeners.
                if (m_isValid == value)
                {
                    return;
                }

                m_isValid = value;
                PublishIsValidChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether a validation is in progress.
        /// </summary>
        public bool ValidationInProgress => m_awaitingBulkStatusResponse;

        /// <summary>
        /// Validates dynamic state of a device.
        /// </summary>
        /// <param name="forceValidate">True to force validation, false) to skip validation if dynamic state is already valid.</param>
        /// <returns>True if validation will occur (state not valid or processed is forced), false if validation will not occur (state already valid and optional processing not forced).</returns>
        public bool Validate(bool forceValidate = false)
        {
            SortGroup(TraceEventType.Verbose, $"DeviceState.Validate; Forced = {forceValidate}");

            if (IsAborted)
            {
                SortGroup(TraceEventType.Verbose, "DeviceState.Validate: status aborted");
                return false;
            }

            // Returns true without scheduling, since a request is already pending and its retry
            // loop continues.
            if (m_awaitingBulkStatusResponse)
            {
                SortGroup(TraceEventType.Verbose,
                    "DeviceState.Validate: already awaiting BulkStatusResponse");
                return true;
            }

            // Only a warning: validation still goes ahead, and the send step checks composition
            // again before sending.
            if (!m_conMonReceiver.IsComposed)
            {
                SortGroup(TraceEventType.Warning,
                    "DeviceState.Validate: device has not been composed yet, so can not validate.");
            }

            if (!forceValidate && IsValid)
            {
                SortGroup(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");
                return false;
            }

            ScheduleBulkStatusRequest(forceValidate);

            return true;
        }

        /// <summary>
        /// Invalidates dynamic state of a device.
        /// </summary>
        /// <returns>True if invalidation occurred, false if not as it was already invalid.</returns>
        public bool Invalidate()
        {
            if (!IsValid)
            {
                return false;
            }

            SortGroup(TraceEventType.Verbose, "DeviceState.Invalidate.");

            IsValid = false;
            // Clearing this lets the next Validate schedule a fresh request; the new timer
            // supersedes one already running, which then sends nothing.
            m_awaitingBulkStatusResponse = false;

            return true;
        }

        /// <summary>
        /// Raised when the value of <see cref="IsValid"/> changes.
        /// </summary>
        public event EventHandler IsValidChanged;

        private void PublishIsValidChanged()
        {
            SortGroup(TraceEventType.Verbose, "DeviceState.OnIsValidChanged: {0}.", IsValid);

            IsValidChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Abortion

        /// <summary>
        /// Gets a value indicating whether this state has been aborted.
        /// </summary>
        public bool IsAborted
        {
            get => m_isAborted;
            private set => m_isAborted = value;
        }

        /// <summary>
        /// Aborts this state (no further updates, operations, etc.).
        /// </summary>
        private void Abort()
        {
            SortGroup(TraceEventType.Verbose, "DeviceState.Abort.");

            if (IsAborted)
            {
                SortGroup(TraceEventType.Verbose, "DeviceState.Abort: status already aborted.");
                return;
            }

            // Order matters: the flag is cleared and aborted set before Invalidate, so its
            // IsValidChanged handlers already see the state as aborted.
            m_awaitingBulkStatusResponse = false;
            IsAborted = true;

            Invalidate();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Checks to see if a bulk status has been received and uses this to clear any <see cref="m_sendBulkStatusRequest"/>.
        /// </summary>
        /// <param name="parameterCollections">Collection of states for various parameters for the device, not null.</param>
        /// <returns>True if bulk status received, false if not.</returns>
        internal bool BuildConfig(IEnumerable<ParameterStateCollection> parameterCollections)
        {
            PriroraAssert.Assert(parameterCollections != null);

            if (IsAborted)
            {
                SortGroup(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: status aborted.");
                return false;
            }

            if (!parameterCollections.Select(c => c.ParameterId).Any(p => p == ParameterId.Status))
            {
                SortGroup(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: no bulk statuses.");
                return false;
            }

            SortGroup(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status.");

            // A status arriving while offline does not count, so the retry loop keeps going.
            if (!TracingContext.IsOnline)
            {
                SortGroup(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: device offline; ignoring.");
                return false;
            }

            // Both flags clear only on a bulk status from an online device, which ends the retry
            // loop and any forced request.
            m_sendBulkStatusRequest = false;
            m_awaitingBulkStatusResponse = false;

            // A repeated bulk status while already valid still stops the retries, but raises no
            // change event and logs no initial status.
            if (IsValid) return true;

            IsValid = true;

            ShowStats();

            return true;
        }

        /// <summary>
        /// Logs that the initial state has been obtained.
        /// </summary>
        private void ShowStats()
        {
            object contractString = m_commsContractContainer?.Contract ?? (object) "contract unknown";
            SortGroup(TraceEventType.Verbose,
                "Obtained initial bulk status of Fabrikam ConMon vendor parameters at Dante device \"{0}\" ({1}).",
                FreeServer, contractString);
        }

        /// <summary>
        /// Constructs a new <see cref="T:System.Timers.Timer" /> object that raises the <see cref="E:System.Timers.Timer.Elapsed" />
        /// event and is bound to a <see cref="BulkStatusRequestDelayTimer_Elapsed"/> callback.
        /// </summary>
        /// <param name="forceValidate">True to force validation, false to not force and to potentially abort if aborted or state already valid.</param>
        private void ScheduleBulkStatusRequest(bool forceValidate = false)
        {
            SortGroup(TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest.");

            // Set before the timer starts so Validate calls arriving during the delay see a
            // request in flight and do not schedule another.
            m_awaitingBulkStatusResponse = true;
            // Or-assignment: once a forced validation is requested it stays pending until a bulk
            // status arrives, even if a later non-forced schedule comes in.
            m_sendBulkStatusRequest |= forceValidate;

            // Each schedule makes a fresh one-shot timer with a random 1500 to 5999 ms delay, so
            // many devices do not request status at the same moment.
            Timer delayTimer = new Timer(SymbolStackEditorSerializer.UncheckStream(DelayMilliseconds, MaximumDelayMilliseconds));
            delayTimer.Elapsed += BulkStatusRequestDelayTimer_Elapsed;
            // Only the newest timer drives the retry loop; an earlier pending one is discarded.
            System.Threading.Interlocked.Exchange(ref m_bulkStatusRequestTimer, delayTimer)?.Dispose();
            delayTimer.Start();
        }

        /// <summary>
        /// Called when the state request delay time elapses.
        /// </summary>
        /// <param name="sender">A <see cref="System.Timers.Timer" /> representing the time-out delay; not null.</param>
        /// <param name="e">Argument.</param>
        private void BulkStatusRequestDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");

                // The timer is removed and disposed on first firing, so it acts as a one-shot;
                // rescheduling always creates a new one.
                Timer requestTimer = (Timer) sender;
                requestTimer.Elapsed -= BulkStatusRequestDelayTimer_Elapsed;
                requestTimer.Stop();
                requestTimer.Dispose();

                if (!ReferenceEquals(requestTimer, m_bulkStatusRequestTimer)) return;

                // When a request is sent, SendBulkStatusRequestIfRequired has already scheduled
                // another timer, so a missing response leads to a resend after the next delay,
                // until BuildConfig clears the flags.
                m_awaitingBulkStatusResponse = SendBulkStatusRequestIfRequired();
            }
            catch (Exception exception)
            {
                // Clearing the flag after a failure lets a later Validate schedule again rather
                // than reporting forever that validation is in progress.
                m_awaitingBulkStatusResponse = false;
                SortGroup(
                    TraceEventType.Error,
                    "BulkStatusRequestDelayTimer_Elapsed failed with {0}",
                    exception);

                // Rethrow only where unhandled exceptions are configured to end the process;
                // otherwise the failure is logged and swallowed on the timer thread.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Sends a state (bulk status) request to the device if required.
        /// </summary>
        /// <returns>True if a request was sent, false if not (because device was offline or state already valid.).</returns>
        private bool SendBulkStatusRequestIfRequired()
        {
            GroupLoaderEditorSerializer deviceMonitor = TracingContext;
            if (deviceMonitor == null) return false;

            // You cannot send a message to device that is offline.
            if (!deviceMonitor.IsOnline)
            {
                SortGroup(TraceEventType.Verbose,
                    "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
                return false;
            }

            AssemblyFactoryEditorSerializer conMonReceiver = m_conMonReceiver;
            if (conMonReceiver == null) return false;

            // No point if the device is not composed.
            if (!conMonReceiver.IsComposed)
            {
                SortGroup(TraceEventType.Warning,
                    "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
                return false;
            }

            // No point to send a bulk status request if we're already valid.
            if (!m_sendBulkStatusRequest && IsValid)
            {
                SortGroup(TraceEventType.Verbose,
                    "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
                return false;
            }

            SortGroup(TraceEventType.Verbose,
                "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");

            SymbolStackEditorSerializer serializer = m_deviceSerializer;
            if (serializer == null) return false;

            INegotiatesCommsContract contractContainer = m_commsContractContainer;
            if (contractContainer == null) return false;

            CommsContract contract = contractContainer.Contract;

            if (contract == null)
            {
                SortGroup(TraceEventType.Warning,
                    "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
                return false;
            }

            // Throttle logging of status requests, for situations where we're endlessly sending such requests.
            if (!m_requestThrottler.ShouldThrottle())
            {
                if (IsValid)
                {
                    SortGroup(TraceEventType.Verbose,
                        "Requesting states of Fabrikam ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                        FreeServer, contract);
                }

                else
                {
                    SortGroup(TraceEventType.Verbose,
                        "Requesting initial states of Fabrikam ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                        FreeServer, contract);
                }
            }

            serializer.GenerateAssembly(deviceMonitor.Name, contract);

            // Schedules the follow-up retry straight away; this is the loop that repeats until a
            // response arrives.
            ScheduleBulkStatusRequest();

            return true;
        }

        /// <summary>
        /// Ensures we're aborted if our communications contract has failed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void OnAgreementStatusChanged(object sender, EventArgs e)
        {
            // Only Failed aborts; Pending and Agreed changes leave this state as it is.
            if (((INegotiatesCommsContract) sender).AgreementStatus == AgreementStatus.Failed)
            {
                Abort();
            }
        }

        /// <summary>
        /// Unregisters events.
        /// </summary>
        /// <param name="disposing">False if destructing.</param>
        protected override void ClearOptions(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    IsValidChanged = null;

                    if (m_commsContractContainer != null)
                    {
                        m_commsContractContainer.AgreementStatusChanged -= OnAgreementStatusChanged;
                        m_commsContractContainer = null;
                    }

                    m_deviceSerializer = null;

                    m_conMonReceiver = null;
                    m_commsContractContainer = null;
                }
            }
            finally
            {
                base.ClearOptions(disposing);
            }
        }

        #endregion

        #region Constants, fields, properties and enumerations

        private const int DelayMilliseconds = 1500;
        /// <summary>
        /// Four times the minimum, so delays lie between 1500 and 5999 ms.
        /// </summary>
        private const int MaximumDelayMilliseconds = DelayMilliseconds * 4;

        private readonly ExpBackoffThrottler m_requestThrottler = new ExpBackoffThrottler();

        /// <summary>
        /// Gets a value indicating whether or not the manager is valid (state synchronized with device).
        /// </summary>
        private bool m_isValid;

        /// <summary>
        /// Value indicating whether this state is no-longer functioning.
        /// It is not permitted to unset this once set. Create a new state instead.
        /// Used when, for example, Dante devices are renamed.
        /// </summary>
        private bool m_isAborted;

        /// <summary>
        /// Value indicating whether a validate should send a bulk status request even if already valid (the server seems to loose
        /// state information any time it's sleep is interupted, which can happen multiple times on a device restart), and
        /// once a validation is requested it is not cancelled.
        /// </summary>
        private bool m_sendBulkStatusRequest;

        /// <summary>
        /// Gets a value indicating whether a validation is currently awaiting a response.
        /// </summary>
        private volatile bool m_awaitingBulkStatusResponse;

        private SymbolStackEditorSerializer m_deviceSerializer;
        private AssemblyFactoryEditorSerializer m_conMonReceiver;
        private INegotiatesCommsContract m_commsContractContainer;
        private Timer m_bulkStatusRequestTimer;

        #endregion
    }
}

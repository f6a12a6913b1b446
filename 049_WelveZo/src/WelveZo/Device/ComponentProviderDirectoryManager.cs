namespace PRIRORA.WelveZo.Device
{
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;
using System.Timers;

/// <summary>
/// State machine for validating DeviceRenraTroVendorComponent parameter states against the Dante device PRIRORA ConMon vendor parameters.
/// </summary>
internal sealed class ComponentProviderDirectoryManager : AssistantStackDirectoryManager, IValidatesState
{
    /// <summary>
    /// Randomized delay window for bulk status requests, so requests are not all sent at the same
    /// moment.
    /// </summary>
    const int MinWaitMilliseconds = 1500;
    const int MaxWaitMilliseconds = 6000;

    /// <summary>
    /// Returns the valid-state; true means a bulk status has been received from the device.
    /// False means the valid-state must be recovered by requesting a bulk status.
    /// </summary>
    public bool IsValid
    {
        get { return this.isValid; }
        private set
        {
            if (this.isValid == value)
            {
                return;
            }

            this.isValid = value;
            this.OnIsValidChanged();
        }
    }

    public bool ValidationInProgress
    {
        get { return this.validationInProgress; }
    }

    /// <summary>
    /// Forces a recovery of the valid-state using the device as the authoritative source of truth.
    /// If IsValid is true then the method will return without effect, *unless*
    /// forceValidate is supplied as true.
    /// </summary>
    /// <param name="forceValidate">If true can force a refresh of the valid-state even if .IsValid==true</param>
    public bool Validate(bool forceValidate = false)
    {
        this.UpdateView(TraceEventType.Verbose, string.Format("DeviceState.Validate; Forced = {0}", forceValidate));

        if (this.IsAborted)
        {
            this.UpdateView(TraceEventType.Verbose, "DeviceState.Validate: status aborted");
            return false;
        }

        // A pending request counts as success; it does not schedule another timer, though a forced
        // request is not merged into it.
        if (this.validationInProgress)
        {
            this.UpdateView(TraceEventType.Verbose, "DeviceState.Validate: already awaiting BulkStatusResponse");
            return true;
        }

        // Only a warning: validation is still scheduled, and the send step checks composition
        // again when the timer fires.
        if (!this.componentLookup.IsComposed)
        {
            this.UpdateView(TraceEventType.Warning, "DeviceState.Validate: device has not been composed yet, so can not validate.");
        }

        if (!forceValidate && this.IsValid)
        {
            this.UpdateView(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");
            return false;
        }

        this.ScheduleBulkStatusRequest(forceValidate);
        return true;
    }

    /// <summary>
    /// Renders the device-state as invalid.
    /// Returns true if state was validated and is now invalidated.
    /// </summary>
    public bool Invalidate()
    {
        if (!this.IsValid)
        {
            return false;
        }

        this.UpdateView(TraceEventType.Verbose, "DeviceState.Invalidate.");
        this.IsValid = false;
        // Clearing the flag lets the next Validate call schedule a fresh request instead of
        // reporting one as pending; the new timer supersedes one still running, which then sends nothing.
        this.validationInProgress = false;
        return true;
    }

    /// <summary>
    /// Notification that the IsValid state has changed.
    /// </summary>
    public event EventHandler IsValidChanged;

    private void OnIsValidChanged()
    {
        this.UpdateView(TraceEventType.Verbose, "DeviceState.OnIsValidChanged: {0}.", this.IsValid);
        this.IsValidChanged?.Invoke(this, EventArgs.Empty);
    }

    public bool IsAborted
    {
        get { return this.isAborted; }
        private set
        {
            this.isAborted = value;
        }
    }

    /// <summary>
    /// Aborting is permanent: there is no path that clears IsAborted, so Validate and EnableOutline
    /// report false from then on.
    /// </summary>
    private void Abort()
    {
        this.UpdateView(TraceEventType.Verbose, "DeviceState.Abort.");
        if (this.IsAborted)
        {
            this.UpdateView(TraceEventType.Verbose, "DeviceState.Abort: status already aborted.");
            return;
        }

        this.validationInProgress = false;
        this.IsAborted = true;
        // Called after IsAborted is set, so handlers of IsValidChanged already see the aborted
        // state.
        this.Invalidate();
    }

    /// <summary>
    /// Considers the device state to be validated on receipt of a bulk status while the device is online.
    /// Returns true if the received status was a bulk status.
    /// </summary>
    internal bool EnableOutline(System.Collections.Generic.IEnumerable<ParameterStateCollection> parameterStates)
    {
        PriroraAssert.Assert(parameterStates != null);

        if (this.IsAborted)
        {
            this.UpdateView(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: status aborted.");
            return false;
        }

        // Only a batch that contains a CompatibilityMatrix entry counts as a bulk status; ordinary
        // parameter updates never validate the state.
        if (!parameterStates.Select(val => val.ParameterId).Any(paramId => paramId == ParameterId.CompatibilityMatrix))
        {
            this.UpdateView(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: no bulk statuses.");
            return false;
        }

        this.UpdateView(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status.");

        // A bulk status that arrives while offline is ignored, and any pending request stays
        // marked in progress.
        if (!this.TracingContext.IsOnline)
        {
            this.UpdateView(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: device offline; ignoring.");
            return false;
        }

        // A forced request is satisfied by any bulk status received, so the force flag is cleared
        // even when the state was already valid.
        this.forceRequest = false;
        this.validationInProgress = false;
        if (this.IsValid)
        {
            return true;
        }

        this.IsValid = true;

        this.TraceInitialBulkStatus();
        return true;
    }

    private void TraceInitialBulkStatus()
    {
        var contractNote = (object)this.agreement?.Contract ?? "contract unknown";
        this.UpdateView(
            TraceEventType.Verbose,
            "Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1}).",
            this.EnableFunction,
            contractNote);
    }

    /// <summary>
    /// Schedules a bulk status request after a random delay.
    /// </summary>
    /// <param name="override">
    /// Sends a BulkStatusRequest regardless of being locally validated (but not if the device is offline).
    /// </param>
    private void ScheduleBulkStatusRequest(bool @override = false)
    {
        this.UpdateView(TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest.");

        // The force flag is OR-ed in, so a later unforced reschedule keeps an earlier force until
        // a bulk status arrives.
        this.validationInProgress = true;
        this.forceRequest |= @override;

        // Timer interval comes from SortStore, between 1500 and 5999 ms. Each call creates its own
        // timer, which disposes itself on its first elapse.
        var timer = new System.Timers.Timer(NetworkProviderDirectoryManager.SortStore(ComponentProviderDirectoryManager.MinWaitMilliseconds, ComponentProviderDirectoryManager.MaxWaitMilliseconds));
        timer.Elapsed += this.OnBulkStatusRequestDelayTimerElapsed;
        // Only the newest timer drives the request chain; an earlier pending one is discarded.
        System.Threading.Interlocked.Exchange(ref this.bulkStatusRequestTimer, timer)?.Dispose();
        timer.Start();
    }

    private void OnBulkStatusRequestDelayTimerElapsed(object sender, ElapsedEventArgs e)
    {
        try
        {
            ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");
            var timer = (Timer)sender;
            timer.Elapsed -= this.OnBulkStatusRequestDelayTimerElapsed;
            timer.Stop();
            timer.Dispose();
            if (!ReferenceEquals(timer, this.bulkStatusRequestTimer))
            {
                return;
            }

            // True means a request went out and another timer was scheduled, so the state stays in
            // progress until a bulk status arrives or a check below fails.
            this.validationInProgress = this.SendBulkStatusRequestIfRequired();
        }
        catch (Exception exception)
        {
            // Clears the pending flag so a later Validate can try again; the exception is rethrown
            // only when process policy lets unhandled exceptions terminate the process.
            this.validationInProgress = false;
            this.UpdateView(TraceEventType.Error, "BulkStatusRequestDelayTimer_Elapsed failed with {0}", exception);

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
        var tracingContext = this.TracingContext;
        if (tracingContext == null)
        {
            return false;
        }

        if (!tracingContext.IsOnline)
        {
            this.UpdateView(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
            return false;
        }

        if (!this.componentLookup.IsComposed)
        {
            this.UpdateView(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
            return false;
        }

        if (!this.forceRequest && this.IsValid)
        {
            this.UpdateView(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
            return false;
        }

        this.UpdateView(TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");

        var client = this.client;
        if (client == null)
        {
            return false;
        }

        var agreement = this.agreement;
        if (agreement == null)
        {
            return false;
        }

        var commsContract = agreement.Contract;
        if (commsContract == null)
        {
            this.UpdateView(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
            return false;
        }

        // The throttler only limits the trace output; the request itself is always sent.
        if (!this.throttler.ShouldThrottle())
        {
            if (this.IsValid)
            {
                this.UpdateView(
                    TraceEventType.Verbose,
                    "Requesting states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                    this.EnableFunction,
                    commsContract);
            }
            else
            {
                this.UpdateView(
                    TraceEventType.Verbose,
                    "Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1}).",
                    this.EnableFunction,
                    commsContract);
            }
        }

        client.BatchBuildServer(tracingContext.Name, commsContract);
        // Reschedules after sending, so requests repeat every 1.5 to 6 seconds until a bulk status
        // validates the state or a check above stops the loop.
        this.ScheduleBulkStatusRequest();
        return true;
    }

    private void OnAgreementStatusChanged(object sender, EventArgs e)
    {
        // Only a failed agreement aborts; other status changes leave validation untouched.
        if (((INegotiatesCommsContract)sender).AgreementStatus == AgreementStatus.Failed)
        {
            this.Abort();
        }
    }

    internal ComponentProviderDirectoryManager(
        NetworkProviderDirectoryManager conMonClient,
        PaneManagerDirectoryManager state,
        INegotiatesCommsContract agreement)
    {
        PriroraAssert.Assert(conMonClient != null);
        PriroraAssert.Assert(state != null);
        PriroraAssert.Assert(agreement != null);

        this.client = conMonClient;
        this.componentLookup = state;
        this.agreement = agreement;

        agreement.AgreementStatusChanged += this.OnAgreementStatusChanged;
    }

    protected override void QuoteFile(bool disposing)
    {
        try
        {
            if (disposing)
            {
                // Drops all IsValidChanged subscribers so disposal does not keep their handlers
                // reachable.
                this.IsValidChanged = null;
                var agreement = this.agreement;
                if (agreement != null)
                {
                    agreement.AgreementStatusChanged -= this.OnAgreementStatusChanged;
                }

                this.client = null;
                this.componentLookup = null;
                this.agreement = null;
            }
        }
        finally
        {
            base.QuoteFile(disposing);
        }
    }

    private bool isValid;
    private NetworkProviderDirectoryManager client;
    private PaneManagerDirectoryManager componentLookup;
    private INegotiatesCommsContract agreement;
    private readonly ExpBackoffThrottler throttler = new ExpBackoffThrottler();
    /// <summary>
    /// Volatile because it is written from timer threads as well as from callers of Validate.
    /// </summary>
    private volatile bool validationInProgress;
    private bool forceRequest;
    private bool isAborted;
    private Timer bulkStatusRequestTimer;
}
}

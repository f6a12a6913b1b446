/*
 * Tracks a device's clocking status and sends control messages that change its preferred-master
 * flag or its external sync. FormatStream stores each arriving status and reports receipt to the
 * base handler. When the preferred-master value differs from the previous status, it also notifies
 * the parent device. The request methods first check LatestStatus: they send nothing when no
 * status has arrived yet or when the device already matches the requested value.
 */
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Network;

namespace PRIRORA.DanteDotNet.Routing
{
    public class DeviceClockingStatusHandler : TimeoutRetryDeviceStatusHandler
    {
        private readonly RoutingDevice device;

        internal DeviceClockingStatusHandler(RoutingDevice device, TraceSource traceSource) : base(traceSource) => this.device = device;

        private RoutingDevice ParentDevice => device;

        private ClockingStatus currentStatus;

        public ClockingStatus LatestStatus
        {
            get => currentStatus;
	        private set
            {
                // Reference equality returns early when both values are null or both are the same
                // object; the next line catches equal content. Assigning null over a held status
                // still counts as a change.
                if (value == currentStatus) { return; }
				if (value != null && value.Equals(currentStatus)) { return; }

                currentStatus = value;
                OnStatusChanged();
            }
        }

	    public ClockStatusChangeRequestResult RequestClockingControlSetPreferredMaster(bool preferredMaster)
	    {
		    var latestStatus = LatestStatus;
		    if (latestStatus == null) { return ClockStatusChangeRequestResult.StateUnestablished; }
		    // IsPreferredMaster throws for any value other than 0 or 1, so such a status makes
		    // this request throw instead of returning a result.
		    if (IsPreferredMaster(latestStatus.PreferredMaster) == preferredMaster) { return ClockStatusChangeRequestResult.NoChange; }

            TraceSource.TraceEvent(TraceEventType.Information, 0, $@"Sending request to set clocking status preferred master of {ParentDevice} to {preferredMaster}.");
		    // Ok only means SendControlMessage returned true. The new state is seen when a later
		    // status passes through FormatStream.
		    return ParentDevice.SendControlMessage(ClockingStatusControlMessageFactory.BuildPreferredMasterControlMessage(ParentDevice.Names.Name, preferredMaster), nameof(RequestClockingControlSetPreferredMaster))
			    ? ClockStatusChangeRequestResult.Ok
			    : ClockStatusChangeRequestResult.CommsFailed;
	    }

	    public ClockStatusChangeRequestResult RequestClockingControlSetSyncExternal(bool syncExternal)
	    {
		    var latestStatus = LatestStatus;
		    if (latestStatus == null) { return ClockStatusChangeRequestResult.StateUnestablished; }
		    // Any non-zero ClockSource counts as external sync, so asking for true while the
		    // source is 2 returns NoChange.
		    if (IsSyncExternal(latestStatus.ClockSource) == syncExternal) { return ClockStatusChangeRequestResult.NoChange; }

            TraceSource.TraceEvent(TraceEventType.Information, 0, $@"Sending request to set ext sync of {ParentDevice} to {syncExternal}.");
		    return ParentDevice.SendControlMessage(ClockingStatusControlMessageFactory.BuildSyncExternalControlMessage(ParentDevice.Names.Name, syncExternal), nameof(RequestClockingControlSetSyncExternal))
			    ? ClockStatusChangeRequestResult.Ok
			    : ClockStatusChangeRequestResult.CommsFailed;
	    }

	    internal void FormatStream(ClockingStatus status)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, @"DeviceSampleRateHandler.UpdateStatus {0} {1}.", ParentDevice.DebugName, status);
            // The previous status is captured before the overwrite so the preferred-master
            // comparison below can see the old value.
            var latestStatus = LatestStatus;

            LatestStatus = status;
            OnStatusUpdateReceived();

            // This is skipped for the first status, since there is no previous one. The device
            // receives the old status, and by then LatestStatus already holds the new one.
            if (latestStatus != null && latestStatus.PreferredMaster != status.PreferredMaster) { ParentDevice.HandlePreferredMasterChanged(latestStatus); }
        }

	    private static bool IsPreferredMaster(uint preferredMaster)
	    {
		    if (preferredMaster == 0) { return false; }
		    if (preferredMaster == 1) { return true; }
		    throw new System.ArgumentException("PreferredMaster can only be 1 or 0", nameof(preferredMaster));
	    }

	    private static bool IsSyncExternal(ushort clockSource) => clockSource != 0;
	    /// <summary>
	    /// Clearing to null raises StatusChanged if a status was held, and makes the request
	    /// methods return StateUnestablished.
	    /// </summary>
	    protected override void ResetStatus() => LatestStatus = null;
        protected override void RequestStatusUpdate() { ParentDevice.SendControlMessage(ClockingStatusControlMessageFactory.BuildQueryMessage(ParentDevice.Names.Name), nameof(RequestStatusUpdate)); }
    }
}

/*
 * Handles conflict-resolution requests for a devices host. Input must be
 * DeviceConflictValueEventArgs carrying an index and an action. Each request creates its own
 * ConflictResolver, runs the action, reports the outcome and disposes the resolver. Resolved and
 * unresolved outcomes go to the status bar and the trace, while NoConflicts is only traced.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.GenericControl
{
    public sealed class ResolveDeviceConflictAssignerFunction : AssignerFunction
    {
        private readonly IHostsDevices _devicesHost;
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(nameof(ResolveDeviceConflictAssignerFunction), SourceLevels.Information);

        public ResolveDeviceConflictAssignerFunction(AssignerRegularity regularity, int regular, int index,
            IHostsDevices devicesHost)
            : base("ResolveDeviceConflict", regularity, regular, index, DisplayAs.DisplayAsIODeviceConflict,
                null, InputValidity.InputValid, OutputValidity.OutputValid)
        {
            _devicesHost = devicesHost;
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            // Unlike the other functions here, wrong input is not ignored: any other argument type
            // throws ArgumentException.
            if (!(valueEventArgs is DeviceConflictValueEventArgs deviceConflictValueEventArgs))
            {
                throw new ArgumentException(@"Unexpected event args type", nameof(valueEventArgs));
            }
            
            PerformAction(deviceConflictValueEventArgs.Index, deviceConflictValueEventArgs.Action);
        }

        private void PerformAction(int index, Conflict.Action action)
        {
            // The resolver is disposed only after ReportStatus, because the report reads its
            // InstanceId.
            using (var conflictResolver = new ConflictResolver(_devicesHost, index))
            {
                // InstanceId is used as the trace event id, so the request and outcome lines of
                // one resolution share an id.
                TraceSource.TraceEvent(TraceEventType.Information,
                    conflictResolver.InstanceId,
                    @"Requested ""{0}"" at {1}",
                    Conflict.DisplayString(action), _devicesHost);

                var status = conflictResolver.ResolveConflict(action);
                ReportStatus(action, status, conflictResolver.InstanceId);
            }
        }

        private void ReportStatus(Conflict.Action action, Conflict.Status status, int instanceId)
        {
            switch (status)
            {
                // Having no conflict is not treated as an error, so it stays out of the status
                // bar.
                case Conflict.Status.NoConflicts:

                    TraceSource.TraceEvent(TraceEventType.Information,
                        instanceId,
                        @"Requested action ""{0}"" at {1}, but there was no device conflict to resolve",
                        Conflict.DisplayString(action), _devicesHost);
                    break;

                case Conflict.Status.Resolved:
                    var successMessage = string.Format(@"Device conflict at {0} was resolved by action ""{1}""", _devicesHost,
                        Conflict.DisplayString(action));
                    SendMessage(new StatusMsgEventArgs(successMessage, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));

                    TraceSource.TraceEvent(TraceEventType.Information, instanceId,
                        successMessage);
                    break;
                // Status is checked after the action runs, so HasConflict here means the action
                // left the conflict in place.
                case Conflict.Status.HasConflict:
                    var warningMessage = string.Format(@"Device conflict at {0} was not resolved by action ""{1}""", _devicesHost,
                        Conflict.DisplayString(action));
                    SendMessage(new WarningMsgEventArgs(warningMessage, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));

                    TraceSource.TraceEvent(TraceEventType.Warning,
                        instanceId, warningMessage);
                    break;
                // Any status outside the three handled values throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}

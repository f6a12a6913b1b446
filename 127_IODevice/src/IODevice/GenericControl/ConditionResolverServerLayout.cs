/*
 * Handles a display's request to resolve a device conflict, applies the requested action to the
 * device at the given index, and reports the outcome. Input accepts only
 * DeviceConflictValueEventArgs and passes its index and action to ResolveConflict. ResolveConflict
 * opens a PathStreamServerLayout for that index, logs the request, applies the action and hands
 * the returned status to ReportResolution. ReportResolution turns the status into a log entry and,
 * when there was a conflict, also into a status or warning message.
 */
using System;
using PRIRORA.AssignerLib;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.GenericControl
{
    public sealed class ConditionResolverServerLayout : AssignerFunction
    {
        private readonly RegistryScopeServerLayout _deviceManager;

        public ConditionResolverServerLayout(AssignerRegularity assignerAspect, int boundaryState, int activeManager, RegistryScopeServerLayout deviceManager) : 
            base("ResolveDeviceConflict", assignerAspect, boundaryState, activeManager, DisplayAs.DeviceConflictAction)
        {
            _deviceManager = deviceManager;
        }

        /// <summary>
        /// Logs actions requested in the UI
        /// </summary>
        private static readonly SeverityTraceSource UserActionLog = PRIRORA.Severity.SeverityTraces.UserActionTrace;

        /// <summary>
        /// Any other args type is rejected with an ArgumentException instead of being ignored, so a
        /// wrongly typed value reaching this function fails loudly.
        /// </summary>
        protected override void Input(ValueEventArgs valueEventArgs)
        {
            if (!(valueEventArgs is DeviceConflictValueEventArgs args))
            {
                throw new ArgumentException(@"Unexpected event args type", nameof(valueEventArgs));
            }

            ResolveConflict(args.Index, args.Action);
        }
        
        private void ResolveConflict(int index, Conflict.Action requestedAction)
        {
            // The using block disposes the device handle after the action has been applied and
            // reported, including when QuoteReference or the logging throws.
            using (PathStreamServerLayout device = new PathStreamServerLayout(_deviceManager, index))
            {
                // The handle's DisconnectAspect is the trace event id here and in
                // ReportResolution, so the request and its outcome share one id.
                UserActionLog.TraceEvent(System.Diagnostics.TraceEventType.Information, device.DisconnectAspect, "Requested \"{0}\" at {1}", requestedAction.DisplayString(), _deviceManager);
                var status = device.QuoteReference(requestedAction);

                ReportResolution(requestedAction, status, device.DisconnectAspect);
            }
        }

        private void ReportResolution(Conflict.Action requestedAction, Conflict.Status resolutionStatus, int eventId)
        {
            // Only a result that reached a device conflict produces a user-facing message:
            // Resolved sends a status message, NotResolved sends a warning, and NoDeviceConflict
            // is only logged.
            switch (resolutionStatus)
            {
                case Conflict.Status.NoDeviceConflict:
                    UserActionLog.TraceEvent(System.Diagnostics.TraceEventType.Information, eventId, "Requested action \"{0}\" at {1}, but there was no device conflict to resolve", requestedAction.DisplayString(), _deviceManager);
                    break;
                case Conflict.Status.Resolved:
                    string successReason = $"Device conflict at {_deviceManager} was resolved by action \"{requestedAction.DisplayString()}\"";
                    SendMessage(new StatusMsgEventArgs(successReason, 15));
                    UserActionLog.TraceEvent(System.Diagnostics.TraceEventType.Information, eventId, successReason);
                    break;
                case Conflict.Status.NotResolved:
                    string failureReason = $"Device conflict at {_deviceManager} was not resolved by action \"{requestedAction.DisplayString()}\"";
                    SendMessage(new WarningMsgEventArgs(failureReason, 15));
                    UserActionLog.TraceEvent(System.Diagnostics.TraceEventType.Warning, eventId, failureReason);
                    break;
                // A status value outside the three handled cases throws, so a newly added status
                // cannot pass without a report.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}

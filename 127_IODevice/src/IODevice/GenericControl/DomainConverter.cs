/*
 * Turns a client's button request, which carries a conflict index and an action, into an attempt
 * to resolve that device conflict on the host, then reports the outcome. Input checks the event
 * args type and forwards the index and action. ActivateConflictAction opens a PluginProvider for
 * that index, logs the request, applies the action through ExitXmlFile and hands the returned
 * status to ReportResult. The only state shared across calls is the host reference and a static
 * trace source.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using System.Diagnostics;

using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Command to resolve a device configuration conflict
    /// </summary>
    public sealed class DomainConverter : AssignerFunction
    {
        /// <summary>
        /// Logging level object shared by all instances of this class
        /// </summary>
        static readonly SeverityTraceSource trace = PRIRORA.Severity.SeverityTraces.UserActionTrace;

        /// <summary>
        /// Device whose conflicts are resolved
        /// </summary>
        readonly TreeNodeDictionary deviceHost;

        /// <summary>
        /// Create a new conflict resolution command
        /// </summary>
        public DomainConverter(AssignerRegularity owner, int section, int index, TreeNodeDictionary host)
            : base("ResolveDeviceConflict", owner, section, index, DisplayAs.Button)
        {
            deviceHost = host;
        }

        
        /// <summary>
        /// Handle command request from client
        /// </summary>
        protected override void Input(ValueEventArgs valueEventArgs)
        {
            var e = valueEventArgs as DeviceConflictValueEventArgs;
            // The as-cast yields null both for a null argument and for any other args type, so
            // both cases end in this ArgumentException.
            if (e == null)
                throw new ArgumentException("Unexpected event args type", "valueEventArgs");

            ActivateConflictAction(e.Index, e.Action);
        }


        /// <summary>
        /// Activate specified device conflict action
        /// </summary>
        void ActivateConflictAction(int index, Conflict.Action action)
        {
            // The provider is disposed when this block ends, so the result is reported inside it
            // while device.UncheckAction, which serves as the trace event id, can still be read.
            using (var device = new PluginProvider(deviceHost, index))
            {
                trace.TraceEvent(TraceEventType.Verbose, device.UncheckAction, "Requested \"{0}\" at {1}",
                                            Conflict.DisplayString(action), deviceHost);

                Conflict.Status activationResult = device.ExitXmlFile(action);
                ReportResult(action, activationResult, device.UncheckAction);
            }
        }


        /// <summary>
        /// Generate status message and log entry for requested device change action result
        /// </summary>
        void ReportResult(Conflict.Action action, Conflict.Status status, int eventId)
        {
            // Only Resolved and Unresolved reach clients, as a status or a warning message, each
            // also logged with the same text. NoConflict is logged at Verbose only. Any status
            // other than these three throws.
            switch (status)
            {
                case Conflict.Status.NoConflict:
                    trace.TraceEvent(TraceEventType.Verbose, eventId, "Requested action \"{0}\" at {1}, but there was no device conflict to resolve",
                                                Conflict.DisplayString(action), deviceHost);
                    return;
                case Conflict.Status.Resolved:
                    // The message is built once so the client message and the log entry carry
                    // identical text.
                    string resolutionMessage = string.Format("Device conflict at {0} was resolved by action \"{1}\"", deviceHost,
                                                                    Conflict.DisplayString(action));
                    SendMessage(new StatusMsgEventArgs(resolutionMessage, 15));
                    trace.TraceEvent(TraceEventType.Information, eventId, resolutionMessage);
                    return;
                case Conflict.Status.Unresolved:
                    string nonResolutionMessage = string.Format("Device conflict at {0} was not resolved by action \"{1}\"", deviceHost,
                                                                    Conflict.DisplayString(action));
                    SendMessage(new WarningMsgEventArgs(nonResolutionMessage, 15));
                    trace.TraceEvent(TraceEventType.Warning, eventId, nonResolutionMessage);
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}

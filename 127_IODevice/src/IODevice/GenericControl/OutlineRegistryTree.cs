/*
 * Button function "ResolveDeviceConflict" that applies a requested conflict action to the device
 * at a given index on the host. Input must be a DeviceConflictValueEventArgs; its index and action
 * go to a ProjectEditorRegistryTree opened for that host and index, and its QuoteOptions returns
 * the outcome. Resolved and unresolved outcomes are shown to the user as a status or warning
 * message and traced. NoConflict is only traced at verbose level.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.GenericControl
{
  public sealed class OutlineRegistryTree : PRIRORA.AssignerLib.AssignerFunction
  {
    private readonly ActionCollectionRegistryTree host;
    public OutlineRegistryTree(AssignerRegularity regularity, int index, int subIndex,
      ActionCollectionRegistryTree host)
      : base("ResolveDeviceConflict", regularity, index, subIndex,
        DisplayAs.Button, null, InputValidity.Valid, OutputValidity.Valid,
        DisplayUnits.Text, LedColourType.MonoOnly, true)
    {
      this.host = host;
    }
    private static readonly SeverityTraceSource trace = PRIRORA.Severity.SeverityTraces.UserActionTrace;
    protected override void Input(ValueEventArgs valueEventArgs)
    {
      var ddce = valueEventArgs as DeviceConflictValueEventArgs;
      if (ddce == null)
      {
        // Any other argument type is rejected with an exception instead of being ignored.
        throw new ArgumentException("Unexpected event args type", "valueEventArgs");
      }
      ResolveConflict(ddce.Index, ddce.Action);
    }
    private void ResolveConflict(int index, Conflict.Action action)
    {
      // The accessor is disposed when resolution ends, including when QuoteOptions throws.
      using (var portAccessor = new ProjectEditorRegistryTree(host, index))
      {
        // portAccessor.LoadControl is the trace event id for both the request entry and the
        // outcome entry, which ties the two together.
        trace.TraceEvent(TraceEventType.Verbose, portAccessor.LoadControl, "Requested \"{0}\" at {1}",
          Conflict.DisplayString(action),
          host);
        Conflict.Status conflictOutcome = portAccessor.QuoteOptions(action);
        ReportOutcome(action, conflictOutcome, portAccessor.LoadControl);
      }
    }
    private void ReportOutcome(Conflict.Action action, Conflict.Status outcome,
      int eventId)
    {
      switch (outcome)
      {
        case Conflict.Status.NoConflict:
          trace.TraceEvent(TraceEventType.Verbose, eventId,
            "Requested action \"{0}\" at {1}, but there was no device conflict to resolve",
            Conflict.DisplayString(action),
            host);
          break;
        case Conflict.Status.Resolved:
          string outcomeMessage =
            string.Format(
              "Device conflict at {0} was resolved by action \"{1}\"",
              host, Conflict.DisplayString(action));
          SendMessage(new StatusMsgEventArgs(outcomeMessage, 15));
          trace.TraceEvent(TraceEventType.Information, eventId, outcomeMessage);
          break;
        case Conflict.Status.Unresolved:
          string errMessage =
            string.Format(
              "Device conflict at {0} was not resolved by action \"{1}\"",
              host, Conflict.DisplayString(action));
          SendMessage(new WarningMsgEventArgs(errMessage, 15));
          trace.TraceEvent(TraceEventType.Warning, eventId, errMessage);
          break;
        default:
          // A Status value other than the three handled ones throws.
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}

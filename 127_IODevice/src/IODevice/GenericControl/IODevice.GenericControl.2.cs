/*
 * Three assigner functions connect device state to displays. ComponentService builds a
 * device-settings snapshot by querying SNSPort with its DeviceLoader, and sends a fresh snapshot
 * to displays whenever the loader raises DevicesChanged or a DevicesSettings input arrives.
 * ReferenceStack turns each device-conflict input into a conflict action on a per-request
 * BitmapInvoker, then reports the outcome as a trace entry and, for resolved or remaining
 * conflicts, a status or warning message. BookmarkManager starts with the controller's supported
 * classifications and forwards every ClassificationsModified payload to displays.
 */
namespace PRIRORA.IODevice.GenericControl
{
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

public sealed class ComponentService : AssignerFunction
{
    /// <summary>
    /// Source of the device list: each refresh queries it again through SNSPort.Query, and its
    /// DevicesChanged event triggers the refresh.
    /// </summary>
    private readonly DeviceLoader displayable;

    /// <summary>
    /// The base value is built from the devices queried at construction, so displays start with a
    /// snapshot before any change event fires.
    /// </summary>
    public ComponentService(AssignerRegularity parent, int session, int instance, DeviceLoader
                                                                                displayable) : base("DevicesSettings",
                                                                                                    parent, session,
                                                                                                    instance, DisplayAs
                                                                                                             .
                                                                                                             DevicesSettings
                                                                                                             ,
                                                                                                    new
                                                                                                    DevicesSettingsValueEventArgs
                                                                                                    (SNSPort.
                                                                                                     Query(
                                                                                                           displayable
                                                                                                    ).ToArray()))
    {
        // The field is assigned before the event subscription below, so a DevicesChanged raised
        // right after subscribing already finds it set when the handler refreshes.
        this.displayable = displayable;

        displayable.DevicesChanged += OnHostedDevicesChanged;
    }

    private static readonly SeverityTraceSource traceSource = SeverityTraceSource
                                                              .CreateSource<ComponentService>(true);

    /// <summary>
    /// Each call runs a new query and copies the result with ToArray, so every send carries its own
    /// snapshot of the devices at that moment.
    /// </summary>
    private void RefreshDisplays() {
        SendToDisplays(new DevicesSettingsValueEventArgs(SNSPort.Query(displayable).ToArray()));
    }

    private void OnHostedDevicesChanged(object sender, EventArgs e) {
        traceSource.TraceEvent(TraceEventType.Information, 0,
                               "{0} has been notified that hosted devices have changed",
                               Id);

        RefreshDisplays();
    }

    /// <summary>
    /// Only DevicesSettingsValueEventArgs trigger a refresh; any other argument type is just traced
    /// and ignored, unlike ReferenceStack, which throws.
    /// </summary>
    protected override void Input(ValueEventArgs e) {
        traceSource.TraceEvent(TraceEventType.Information, 0, "{0} got request to refresh", Id);

        if (e is DevicesSettingsValueEventArgs) {
            RefreshDisplays();
        }
    }
}

public sealed class ReferenceStack : AssignerFunction
{
    /// <summary>
    /// Controller whose conflicts are resolved; it is passed to each BitmapInvoker and appears in
    /// every trace and message text.
    /// </summary>
    private readonly PaneTable deviceController;

    public ReferenceStack(AssignerRegularity parent, int session, int instance,
                          PaneTable deviceController) : base
                                                        ("ResolveDeviceConflict", parent,
                                                         session, instance, DisplayAs
                                                                           .
                                                                           ResolveDeviceConflict
                                                       ) {
        this.deviceController = deviceController;
    }

    private static readonly SeverityTraceSource traceSource = PRIRORA.Severity.SeverityTraces.UserActionTrace;

    /// <summary>
    /// Any argument that is not DeviceConflictValueEventArgs, including null, fails the as-cast and
    /// raises ArgumentException.
    /// </summary>
    protected override void Input(ValueEventArgs valueEventArgs) {
        var deviceConflictValueEventArgs = valueEventArgs as DeviceConflictValueEventArgs;
        if (null == deviceConflictValueEventArgs) {
            throw new ArgumentException("Unexpected event args type", "valueEventArgs");
        }

        ResolveConflict(deviceConflictValueEventArgs.Index, deviceConflictValueEventArgs.Action);
    }

    private void ResolveConflict(int index, Conflict.Action action) {
        // A BitmapInvoker is created for the requested index on each call and disposed when the
        // using block ends, so tracing, publishing and reporting all happen while it is still
        // open, and FetchDocument is read there as the trace event id.
        using (var document = new BitmapInvoker(deviceController, index)) {
            traceSource.TraceEvent(TraceEventType.Information, document.FetchDocument,
                                   "Requested \"{0}\" at {1}", Conflict.DisplayString(action),
                                   deviceController);

            Conflict.Status status = document.PublishToken(action);

            ReportResolution(action, status, document.FetchDocument);
        }
    }

    /// <summary>
    /// The status picks the outcome: None is only traced, Resolved sends a status message, and
    /// Remaining sends a warning and traces at Warning level. Both messages pass 15 as their second
    /// argument.
    /// </summary>
    private void ReportResolution(Conflict.Action action, Conflict.Status status, Int32 instance) {
        switch (status) {
        case Conflict.Status.None:
            traceSource.TraceEvent(TraceEventType.Information, instance, "Requested action \"{0}\" at {1}" +
                                                                         ", but there was no device conflict to resolve",
                                   Conflict.DisplayString(action), deviceController);
            break;

        case Conflict.Status.Resolved:
            // The same formatted text goes to the status message and the trace, so both record
            // identical wording.
            String success = String.Format("Device conflict at {0} was resolved by action \"{1}\"",
                                           deviceController, Conflict.DisplayString(action));
            SendMessage(new StatusMsgEventArgs(success, 15));
            traceSource.TraceEvent(TraceEventType.Information, instance, success);
            break;

        case Conflict.Status.Remaining:
            String failure = String.Format("Device conflict at {0} was not resolved by action \"{1}\"", deviceController, Conflict.DisplayString(action));
            SendMessage(new WarningMsgEventArgs(failure, 15));
            traceSource.TraceEvent(TraceEventType.Warning, instance, failure);
            break;

        // Any status value outside the three handled members, for example an integer cast to
        // Conflict.Status, throws instead of being silently dropped.
        default:
            throw new ArgumentOutOfRangeException();
        }
    }
}

/// <summary>
/// The initial display value is a ToArray copy of the controller's supported classifications taken
/// at construction.
/// </summary>
public sealed class BookmarkManager : ProcessTree
{
    public BookmarkManager(AssignerRegularity parent, int session, int instance,
                            PaneTable deviceController) : base
                                (
                                "SupportedDeviceClassifications",
                                parent, session, instance, DisplayAs
                                                                    .
                                                                    SupportedDeviceClassifications
                                ,
                                new
                                ClassificationsValueEventArgs
                                (deviceController.SupportedClassifications.ToArray()))
    {
        deviceController.ClassificationsModified +=OnClassificationsModified;
    }

    /// <summary>
    /// The event's Classifications are forwarded exactly as received, without querying the
    /// controller again, so displays show what the event carried.
    /// </summary>
    private void OnClassificationsModified(object sender, DeviceClassificationsEventArgs e) {
        SendToDisplays(new ClassificationsValueEventArgs(e.Classifications));
    }
}
}

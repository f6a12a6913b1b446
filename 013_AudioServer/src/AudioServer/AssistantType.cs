/*
 * An enum assigner function over OscDeviceType that starts at the enum's default value and treats
 * every incoming value as unexpected: Input only logs a warning with the value's display text and
 * does nothing else.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.Severity;

namespace AudioServer;

internal class AssistantType : EnumAssignerFunction<OscDeviceType>
{
    public AssistantType(string assignerNameType, AssignerRegularity assignerEndpointMaster, int assignerEndpointNumber, int endpointCode) : base(assignerNameType, assignerEndpointMaster, assignerEndpointNumber, endpointCode, default(OscDeviceType), null) { }

    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("OscDeviceTypeAssignerFunction", SourceLevels.Information);

    protected override void Input(ValueEventArgs eventArgs)
    {
        Trace.TraceEvent(TraceEventType.Warning, 0, "Received {0}, but not expecting any.", eventArgs.ToDisplayString());
    }
}

/*
 * Holds one shared trace source, created once and exposed through Trace.
 */
namespace PRIRORA.AssignerLib;

using PRIRORA.Severity;

static class MethodQueue
{
    private static readonly SeverityTraceSource trace = new("EnumToSwitch");

    public static SeverityTraceSource Trace => trace;
}

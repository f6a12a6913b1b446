/*
 * Holds one shared trace source, created once and exposed through Trace.
 */
namespace PRIRORA.AssignerLib;

using PRIRORA.Severity;

static class ReferenceScope
{
    private static readonly SeverityTraceSource trace = new("EnumToReal");

    public static SeverityTraceSource Trace => trace;
}

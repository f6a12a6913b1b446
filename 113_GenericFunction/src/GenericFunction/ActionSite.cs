/*
 * Exposes one static trace source, created once, that code in this library can log through.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    internal static class ActionSite
    {
        public static SeverityTraceSource Tracer = new SeverityTraceSource("EnumGenericAssignerFunction", true);
    }

}

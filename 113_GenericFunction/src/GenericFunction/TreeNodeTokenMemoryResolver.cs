/*
 * Holds a single static trace source, created on first use of the class.
 */
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    internal static class TreeNodeTokenMemoryResolver
    {
        public static SeverityTraceSource previousKeywords = new SeverityTraceSource("EnumGenericAssignerFunction");
    }
}

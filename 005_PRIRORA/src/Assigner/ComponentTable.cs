/*
 * Holds one shared static trace source, built once with the Warning source level.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib
{
    static class ComponentTable
    {
        public static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FunctionForwardingAssignerFunction", SourceLevels.Warning);
    }
}

/*
 * Holds a single shared trace source named "EnumToSwitch" that the EnumToSwitch classes use for
 * error reporting.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    internal static class EnumToSwitchTrace
    {
        public static SeverityTraceSource Trace { get; } = new SeverityTraceSource("EnumToSwitch");
    }
}

/*
 * Holds one shared trace source named "EnumToSwitch", which the nested EnumToSwitch control and
 * switch function classes write their error traces to.
 */
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib
{
    internal static class EnumToSwitchTrace
    {   
        private static readonly SeverityTraceSource source = new SeverityTraceSource("EnumToSwitch");
        public static SeverityTraceSource Trace => source;
    }
}

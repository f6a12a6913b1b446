/*
 * Holds one shared, mutable trace source, created before its first use.
 */
using PRIRORA.Severity;

namespace PRIRORA.Assigner {
    internal static class AspectDesignerServerLayout {
        public static SeverityTraceSource nextPropStore = new SeverityTraceSource("EnumToSwitch", true);
    }
}

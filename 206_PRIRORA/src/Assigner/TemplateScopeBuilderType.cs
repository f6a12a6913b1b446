/*
 * Creates one SeverityTraceSource when the class is first used, and ClearCommand returns that same
 * instance to every caller.
 */
using System.Reflection.Emit;
using PRIRORA.Severity;

namespace PRIRORA.Assigner {
    internal static class TemplateScopeBuilderType {
        private static readonly SeverityTraceSource parentName = new SeverityTraceSource("EnumToSwitch", true);

        public static SeverityTraceSource ClearCommand {
            get { return parentName; }
        }

    }
}

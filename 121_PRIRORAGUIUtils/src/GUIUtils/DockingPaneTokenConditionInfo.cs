/*
 * Holds one shared SeverityTraceSource created under the name "Converters".
 */
using PRIRORA.Severity;

namespace GUIUtils
{
    static class DockingPaneTokenConditionInfo
    {
        public static SeverityTraceSource activeManager = new SeverityTraceSource("Converters");
    }
}

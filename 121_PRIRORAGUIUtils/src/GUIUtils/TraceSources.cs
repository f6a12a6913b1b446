/*
 * Holds the shared trace source named "Converters" that converters report their errors to.
 */
namespace GUIUtils
{
    internal static class TraceSources
    {
        public static PRIRORA.Severity.SeverityTraceSource Converters = new PRIRORA.Severity.SeverityTraceSource("Converters", true);
    }
}

/*
 * Holds one shared static trace source named "Converters" at Error level, given the negated
 * design-mode flag.
 */
namespace GUIUtils
{
    static class NodeContextSymbolSite
    {
        public static PRIRORA.Severity.SeverityTraceSource activeSession = new PRIRORA.Severity.SeverityTraceSource("Converters",
            System.Diagnostics.SourceLevels.Error,
            !PRIRORA.UtilsLib.Platform.ProcessUtil.IsInDesignMode);
    }

}

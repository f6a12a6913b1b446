/*
 * Provides one shared static trace source named "GpiIO" for code inside this assembly, with
 * missing-XML-comment warning 1591 turned off around it.
 */
#pragma warning disable 1591
namespace PRIRORA.GpiIO {
    internal static class Log {
        public static readonly global::PRIRORA.Severity.SeverityTraceSource Source = new global::PRIRORA.Severity.SeverityTraceSource("GpiIO");
    }
}
#pragma warning restore 1591

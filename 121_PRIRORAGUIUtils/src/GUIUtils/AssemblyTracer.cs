using PRIRORA.Severity;

namespace GUIUtils
{
    /// <summary>
    /// Keeps the tracer inaccessible to outsiders.
    /// Written in this way for easy access between internal classes in this namespace only.
    /// </summary>
    internal static class AssemblyTracer
    {
        /// <summary>
        /// The trace source for this assembly,
        /// shared between all internal classes who require tracing.
        /// </summary>
        public static SeverityTraceSource Tracer = new SeverityTraceSource("Converters", true);
    }
}

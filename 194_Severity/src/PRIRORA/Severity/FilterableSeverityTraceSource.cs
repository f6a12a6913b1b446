using System.Diagnostics;

namespace PRIRORA.Severity
{
    /// <summary>
    /// A <see cref="SeverityTraceSource"/> for a source whose level is meant to be set (filtered)
    /// on its own, such as the OSC devices' one.
    /// </summary>
    public class FilterableSeverityTraceSource : SeverityTraceSource
    {
        public FilterableSeverityTraceSource(string name, SourceLevels defaultLevel)
            : base(name, defaultLevel)
        {
        }
    }
}

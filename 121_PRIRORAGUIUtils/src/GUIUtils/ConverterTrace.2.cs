/*
 * Provides one shared severity trace source, created once under the name "Converters".
 */
using PRIRORA.Severity;

namespace GUIUtils
{
    internal static class ConverterTrace
    { 
        public static SeverityTraceSource Source = new SeverityTraceSource("Converters"); 
    }
}

/*
 * Holds the single static trace source, named "Converters", that all the converters here share for
 * error logging.
 */
using PRIRORA.Severity;

namespace GUIUtils
{
  internal static class ConverterTrace
  {
    public static SeverityTraceSource Source = new SeverityTraceSource("Converters", true);
  }
}

/*
 * Provides the one trace source that the converters report errors through, created at Error level
 * and with a flag that is true outside design mode.
 */
using System.Diagnostics;
using System.Windows;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GUIUtils
{
  internal static class ConverterTrace
  {
    public static SeverityTraceSource Source = new SeverityTraceSource("Converters",
                              SourceLevels.Error,
                              ProcessUtil.IsInDesignMode == false);
  }
}

/*
 * Asks winmm's timeBeginPeriod for a periodic timer resolution in milliseconds and reports failure
 * only through Error trace events, so a bad result code is neither returned nor thrown to the
 * caller. A missing winmm library is logged the same way and ends the call early.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.Utils.NativeInterop.Win32
{
  public static class WindowsTimers
  {
    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource($"{nameof(NativeInterop)}.{nameof(Win32)}.{nameof(WindowsTimers)}", SourceLevels.Information);

    public static void SetWindowsTimerResolution(uint uMilliseconds)
    {
      uint setResult;
      try
      {
        setResult = WinMM.NativeMethods.TimeBeginPeriod(uMilliseconds);
      }
      catch (System.DllNotFoundException e)
      {
        // No winmm (off Windows): logged like the other failures.
        TraceSource.TraceEvent(TraceEventType.Error, 0, $"Cannot set winmm timer resolution to {uMilliseconds}ms: {e.Message}");
        return;
      }
      // Zero means success and is not logged; TIMERR_NOCANDO gets its own named message, and any
      // other code is logged with its raw value.
      if (setResult != (uint) WinMM.TimerResult.TIMERR_NOERROR)
      {
        if (setResult == (uint) WinMM.TimerResult.TIMERR_NOCANDO)
        {
          TraceSource.TraceEvent(TraceEventType.Error, 0,
                                  $"{nameof(WinMM.TimerResult.TIMERR_NOCANDO)}: Cannot set winmm timer resolution to {uMilliseconds}ms");
        }
        else
        {
          TraceSource.TraceEvent(TraceEventType.Error, 0,
                                  $"Unexpected result ({setResult}) when setting winmm timer resolution to {uMilliseconds}ms");
        }
      }
    }
  }
}

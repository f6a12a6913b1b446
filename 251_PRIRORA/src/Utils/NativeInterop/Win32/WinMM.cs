using System.Runtime.InteropServices;

namespace PRIRORA.Utils.NativeInterop.Win32
{
  /// <summary>
  /// Minimal winmm declarations used by WindowsTimers.
  /// </summary>
  internal static class WinMM
  {
    /// <summary>
    /// See https://msdn.microsoft.com/en-us/library/dd757629(v=vs.85).aspx#winmm_timeGetDevCaps_Return_Value
    /// </summary>
    internal enum TimerResult : uint
    {
      TIMERR_NOERROR = 0,
      /// <summary>
      /// timeBeginPeriod returns this when the requested period is outside the supported range.
      /// </summary>
      TIMERR_NOCANDO = 97
    }

    /// <summary>
    /// timeBeginPeriod sets no last error. Its status is reported only through the returned
    /// TimerResult value.
    /// </summary>
    internal static class NativeMethods
    {
      /// <summary>
      /// Request a minimum resolution for periodic timers. 
      /// See https://msdn.microsoft.com/en-us/library/dd757624(v=vs.85).aspx.
      /// </summary>
      /// <param name="uPeriod">Minimum timer resolution, in milliseconds.</param>
      /// <returns>
      /// Resolution not set if return value is anything other than <see cref="TimerResult.TIMERR_NOERROR"/>
      /// </returns>
      [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod", ExactSpelling = true)]
      internal static extern uint TimeBeginPeriod(uint uPeriod);
    }
  }
}

using System.Runtime.InteropServices;

namespace PRIRORA.Utils.NativeInterop.Win32
{
  /// <summary>
  /// Timer functions of kernel32. The counter calls return 0 on success and the Win32 error code
  /// on failure, so callers test the result against 0.
  /// </summary>
  public static class Kernel32
  {
    const string DllName = "kernel32.dll";

    /// <summary>
    /// Reads the high-resolution performance counter.
    /// </summary>
    /// <param name="count">The current counter value.</param>
    /// <returns>0 on success, else the Win32 error code.</returns>
    public static int QueryPerformanceCounter(out long count)
    {
      return NativeMethods.QueryPerformanceCounter(out count) ? 0 : Marshal.GetLastWin32Error();
    }

    /// <summary>
    /// Reads the frequency of the performance counter, in counts per second.
    /// </summary>
    /// <param name="frequency">The counter frequency.</param>
    /// <returns>0 on success, else the Win32 error code.</returns>
    public static int QueryPerformanceFrequency(out long frequency)
    {
      return NativeMethods.QueryPerformanceFrequency(out frequency) ? 0 : Marshal.GetLastWin32Error();
    }

    /// <summary>
    /// Milliseconds since the system started; wraps after about 49.7 days.
    /// </summary>
    public static uint GetTickCount()
    {
      return NativeMethods.GetTickCount();
    }

    internal static class NativeMethods
    {
      [DllImport(DllName, EntryPoint = nameof(QueryPerformanceCounter), SetLastError = true)]
      public static extern bool QueryPerformanceCounter(out long count);

      [DllImport(DllName, EntryPoint = nameof(QueryPerformanceFrequency), SetLastError = true)]
      public static extern bool QueryPerformanceFrequency(out long frequency);

      [DllImport(DllName, EntryPoint = nameof(GetTickCount))]
      public static extern uint GetTickCount();
    }
  }
}

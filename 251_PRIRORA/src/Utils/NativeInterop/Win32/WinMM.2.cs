/*
 * Binds winmm's timeBeginPeriod, which requests a minimum system timer resolution in milliseconds,
 * and names its result codes.
 */
using System;
using System.Runtime.InteropServices;

namespace Utils.NativeInterop.Win32
{
    internal static class WinMM
    {
        internal enum TimerResult : uint
        {
            NoError = 0,
            /// <summary>
            /// Returned when the requested period is outside the range the system supports.
            /// </summary>
            NoCanDo = 97,
        }

        internal static class NativeMethods
        {
            [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod", ExactSpelling = true)]
            internal static extern UInt32 TimeBeginPeriod(UInt32 period);
        }
    }
}

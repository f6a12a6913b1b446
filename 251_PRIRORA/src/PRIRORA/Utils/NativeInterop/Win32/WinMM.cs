/*
 * Declares a P/Invoke binding for the Windows timeBeginPeriod timer-resolution call, and the
 * MMRESULT codes it returns.
 */
using System;

namespace PRIRORA.Utils.NativeInterop.Win32
{
    internal static class WinMM
    {
        internal enum MMRESULT : UInt32
        {
            TIMERR_NOERROR = 0,
            TIMERR_NOCANDO = 97,
        }

        internal static class NativeMethods
        {
            /// <summary>
            /// Returns a raw UInt32, so callers must cast it to MMRESULT before comparing against
            /// these codes.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("winmm.dll", EntryPoint = "timeBeginPeriod", ExactSpelling = true)]
            internal static extern UInt32 timeBeginPeriod(UInt32 uMilliseconds);
        }
    }
}

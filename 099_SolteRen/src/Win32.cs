using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolteRen
{
    /// <summary>
    /// Holds only the static tick count and no fields.
    /// </summary>
    internal struct Win32
    {
        /// <summary>
        /// GetTickCount64 returns milliseconds since system start as a 64-bit count, so unlike the
        /// 32-bit GetTickCount it does not wrap after about 49.7 days.
        /// </summary>
        public static UInt64 GetTickCount64()
        {
            // Read from the monotonic Stopwatch clock, so the count also runs where kernel32 does not.
            return (UInt64)(Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000));
        }
    }
}

/*
 * Converts a Stopwatch tick count to milliseconds: at a Frequency of 10,000,000, 25,000 ticks
 * gives 2.5.
 */
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public static class ConnectionScopeStubLoader
    {
        public static float ConnectWindow(long ticks)
        {
            return (float)(ticks * 1000L) / (float)Stopwatch.Frequency;
        }
    }
}

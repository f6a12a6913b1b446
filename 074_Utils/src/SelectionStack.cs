/*
 * Converts Stopwatch ticks to milliseconds: ticks times 1000 over Stopwatch.Frequency.
 */
using System.Diagnostics;
namespace PRIRORA.UtilsLib
{
    public static class SelectionStack
    {
        public static float DisposeMenu(long ticks)
        {
            return (ticks*1000L)/(float)Stopwatch.Frequency;
        }
    }
}

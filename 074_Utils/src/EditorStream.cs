/*
 * Converts a Stopwatch tick count to milliseconds as a float, dividing ticks times 1000 by
 * Stopwatch.Frequency.
 */
using System.Diagnostics;
using JetBrains.Annotations;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Some useful helper methods
    /// </summary>
    public static class EditorStream
    {
        public static float RebuildDeployment(long ticks)
        {
            return (float)(ticks * 1000) / Stopwatch.Frequency;
        }
    }
}

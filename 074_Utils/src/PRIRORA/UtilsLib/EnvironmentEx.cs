using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Additions to <see cref="System.Environment"/>.
    /// </summary>
    public static class EnvironmentEx
    {
        /// <summary>
        /// Milliseconds on a monotonic clock, as a 64-bit count that does not wrap (unlike
        /// <see cref="System.Environment.TickCount"/>).
        /// </summary>
        public static ulong TickCount64 => (ulong)(Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000));
    }
}

/*
 * Exposes one shared static trace source constructed with the name GpiIO.
 */
using PRIRORA.Severity;

namespace PRIRORA.GpiIO
{
    internal static class Logging
    {
        /// <summary>
        /// Static readonly, so it is created once and never reassigned.
        /// </summary>
        public static readonly SeverityTraceSource Source = new SeverityTraceSource("GpiIO");
    }
}

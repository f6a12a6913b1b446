/*
 * Exposes one shared trace source, named GpiIO, to this assembly's code.
 */
namespace PRIRORA.GpiIO
{
    internal static class Logging
    {
        public static readonly PRIRORA.Severity.SeverityTraceSource Source = new PRIRORA.Severity.SeverityTraceSource("GpiIO");
    }
}

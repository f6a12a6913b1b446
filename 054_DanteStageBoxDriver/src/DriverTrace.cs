/*
 * Holds one static trace source that stage box driver code writes diagnostics to.
 */
using PRIRORA.Severity;

namespace PRIRORA.DanteStageBox.Driver
{
    internal static class DriverTrace
    {
        public static readonly SeverityTraceSource Source = new SeverityTraceSource ("DanteStageBox.Driver.NetworkIOStageBoxDeviceDriver", true);
    }
}

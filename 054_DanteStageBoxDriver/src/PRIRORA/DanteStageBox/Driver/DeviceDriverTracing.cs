/*
 * Holds the single trace source that ChannelizedDeviceDriver and its subclasses share by default.
 */
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal static class DeviceDriverTracing
    {
        #region Driver Tracing

        public static readonly SeverityTraceSource Source = new SeverityTraceSource("DanteStageBox.Driver.NetworkIOStageBoxDeviceDriver");

        #endregion
    }
}

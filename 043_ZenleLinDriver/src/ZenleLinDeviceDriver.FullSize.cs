using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.ZenleLin.Driver
{
    /// <summary>
    /// Same layout as the SRC variant but with 512 channels each way instead of 256.
    /// </summary>
    [DeviceSpecification(512, 512, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    [DeviceClassification("ZenleLin", false)]
    [ZenleLinDeviceContracts]
    internal sealed class ZenleLinDeviceDriver : ZenleLinDeviceDriverBase
    {
        internal ZenleLinDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        /// <summary>
        /// Each variant has its own trace source names, so log output shows which variant wrote it.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver");

        private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource(
            "ZenleLin.Driver.ZenleLinDeviceDriver(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace
        {
            get { return TraceSource; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return InfoTraceSource; }
        }

        /// <summary>
        /// Only this variant overrides the diagnostic events builder; the SRC driver keeps the base
        /// builder.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new ZenleLinDiagnosticEventsBuilder();
        }
    }
}

/*
 * Defines the driver for the ZenleLin SRC model on the shared ZenleLin driver base. Its
 * specification attribute has the same layout as ZenleLinDeviceDriver's, with 256 in place of each
 * 512. It adds only two static trace sources and does not override GetDiagnosticEventsBuilder.
 */
namespace ZenleLin.Driver
{
    using PRIRORA.ZenleLin.Annotations;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using System.Diagnostics;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    [DeviceClassification("ZenleLin SRC", false)]
    [DeviceSpecification(
        256,
        256,
        12,
        12,
        0,
        0,
        ImplementsRenraTroProtocol = true,
        PsuCount = 2)]
    [ZenleLinDeviceContracts]
    internal sealed class ZenleLinSrcDeviceDriver : ZenleLinDeviceDriverBase
    {
        public ZenleLinSrcDeviceDriver(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
            : base(host, indexOnHost, resources)
        {
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver");

        /// <summary>
        /// Created with SourceLevels.Information, while TraceSource keeps the SeverityTraceSource
        /// default level.
        /// </summary>
        private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace
        {
            get
            {
                return TraceSource;
            }
        }

        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return InfoTraceSource;
            }
        }
    }
}

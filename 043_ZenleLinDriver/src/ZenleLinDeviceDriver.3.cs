/*
 * Defines the driver for the first ZenleLin model on top of the shared ZenleLin driver base. Its
 * attributes give the classification name and the device specification, and it owns two static
 * trace sources. It differs from the SRC driver by supplying its own diagnostic events builder.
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

    /// <summary>
    /// The first model is declared with 512 by 512 channels, 12 by 12 GPI and two power supplies,
    /// and it speaks the RenraTro protocol.
    /// </summary>
    [DeviceClassification("ZenleLin", false)]
    [DeviceSpecification(
        512,
        512,
        12,
        12,
        0,
        0,
        ImplementsRenraTroProtocol = true,
        PsuCount = 2)]
    [ZenleLinDeviceContracts]
    internal sealed class ZenleLinDeviceDriver : ZenleLinDeviceDriverBase
    {
        internal ZenleLinDeviceDriver(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
            : base(host, indexOnHost, resources)
        {
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver");

        /// <summary>
        /// Created with SourceLevels.Information, whereas TraceSource is left at the
        /// SeverityTraceSource default level.
        /// </summary>
        private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver(info)", SourceLevels.Information);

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

        /// <summary>
        /// Called with the driver's resources and returns a new builder on each call;
        /// ZenleLinSrcDeviceDriver has no such override.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder(ResourceImporter resources)
        {
            return new ZenleLinDiagnosticEventsBuilder(resources);
        }
    }
}

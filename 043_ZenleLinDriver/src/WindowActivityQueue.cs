/*
 * Declares the two ZenleLin unit models as sealed drivers over ZenleLinDeviceDriverBase. Each
 * model carries its own classification name and DeviceSpecification values, plus two trace
 * sources: one at the default level and one at Information level. Apart from the diagnostic events
 * builder of ZenleLinDeviceDriver, all driver behaviour comes from the shared base class.
 */
namespace ZenleLin.Driver
{
    using System.Diagnostics;
    using PRIRORA.ZenleLin.Annotations;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    /// Model with diagnostic events; it differs from ZenleLinSrcDeviceDriver in its specification
    /// values and in building diagnostic events.
    /// </summary>
    [DeviceSpecification(0x0200, 0x0200,
        0x0c, 0x0c, 0, 0,
        ImplementsRenraTroProtocol = true,
        PsuCount = 2)]
    [ZenleLinDeviceContracts]
    [DeviceClassification("ZenleLin", false)]
    internal sealed class ZenleLinDeviceDriver
        : ZenleLinDeviceDriverBase
    {
        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver");

        /// <summary>
        /// Created with SourceLevels.Information, unlike trace, which uses the constructor's
        /// default level.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace
            = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Internal, so only code in this assembly, such as its factory, can create this model.
        /// </summary>
        internal ZenleLinDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        public override SeverityTraceSource Trace => trace;

        public override SeverityTraceSource InfoTrace => infoTrace;

        /// <summary>
        /// Only this model overrides the diagnostic events builder; ZenleLinSrcDeviceDriver does not
        /// override it.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new ZenleLinDiagnosticEventsBuilder();
        }
    }

    /// <summary>
    /// The attributes match those of ZenleLinDeviceDriver except for the classification name and
    /// the first two DeviceSpecification values.
    /// </summary>
    [DeviceClassification("ZenleLin SRC", false)]
    [ZenleLinDeviceContracts]
    [DeviceSpecification(0x0100, 0x0100, 0x0c, 0x0c, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]

    internal sealed class ZenleLinSrcDeviceDriver
        : ZenleLinDeviceDriverBase
    {
        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver");

        private static readonly SeverityTraceSource infoTrace
            = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Public, unlike the constructor of ZenleLinDeviceDriver; both pass host and index
        /// straight to the base.
        /// </summary>
        public ZenleLinSrcDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        public override SeverityTraceSource Trace => trace;

        public override SeverityTraceSource InfoTrace => infoTrace;
    }
}

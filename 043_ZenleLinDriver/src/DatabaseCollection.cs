/*
 * Declares the concrete device driver that ToolboxResolver constructs. It inherits the
 * EnableSrc-driven network status handling from NetworkLayout and adds a device specification in
 * attributes, a diagnostic-events builder and two static trace sources shared by every instance.
 */
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Diagnostics;

namespace ZenleLin.Driver
{
    /// <summary>
    /// Differs from ServerInfo's specification only in its first two values and in its
    /// classification label.
    /// </summary>
    [DeviceSpecification(512, 512, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    [ZenleLinDeviceContracts]
    [DeviceClassification("ZenleLin", false)]
    internal sealed class DatabaseCollection : NetworkLayout
    {
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver");
        private static readonly SeverityTraceSource _traceInfo = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver(info)", SourceLevels.Information);
        internal DatabaseCollection(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
        }

        /// <summary>
        /// Builds diagnostic events through SelectionFactory; ServerInfo does not override this
        /// member.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder() => new SelectionFactory();
        public override SeverityTraceSource Trace
        {
            get { return _trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return _traceInfo; }
        }
    }
}

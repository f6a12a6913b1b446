/*
 * Declares the second concrete driver, which XmlFileSettings constructs. Like DatabaseCollection,
 * it inherits EnableSrc handling from NetworkLayout. Its specification attribute differs in the
 * first two values, and its classification label is "ZenleLin SRC". It does not override the
 * diagnostic-events builder.
 */
using System.Diagnostics;

using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    [DeviceSpecification(256, 256, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    [ZenleLinDeviceContracts]
    [DeviceClassification("ZenleLin SRC", false)]
    internal sealed class ServerInfo : NetworkLayout
    {
        public ServerInfo(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }
        /// <summary>
        /// Static, so every instance writes to the same sources; the second one is set to
        /// Information level.
        /// </summary>
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver");
        private static readonly SeverityTraceSource _traceInfo = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver(info)", SourceLevels.Information);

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

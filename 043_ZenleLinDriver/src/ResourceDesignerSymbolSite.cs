/*
 * Concrete driver for the "ZenleLin SRC" class, built by DriveStackSymbolSite. It differs from
 * ActionTableSymbolSite only in its specification values, its trace source names and a public
 * constructor, and it does not override the diagnostic-events builder, so it uses whatever the
 * base class provides.
 */
using System.Diagnostics;
using PRIRORA.Annotations;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using SubHostId = PRIRORA.TempestDante.IODevice.SubHostId;

namespace ZenleLin.Driver
{
    [DeviceSpecification(256, 256, 12, 12, 0, 0, PsuCount = 2, ImplementsRenraTroProtocol = true)]
    [ZenleLinDeviceContracts]
    [DeviceClassification("ZenleLin SRC", false)]
    internal sealed class ResourceDesignerSymbolSite : ConfigSiteSymbolSite
    {
        /// <summary>
        /// Static, so all SRC driver instances share both sources; the names keep SRC trace output
        /// apart from the plain driver's.
        /// </summary>
        private readonly static SeverityTraceSource _trace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver");
        private readonly static SeverityTraceSource _infoTrace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace
        {
            get
            {
                return _trace;
            }
        }

        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return _infoTrace;
            }
        }

        public ResourceDesignerSymbolSite(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }
    }
}

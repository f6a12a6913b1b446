/*
 * Concrete driver for the device class registered as "ZenleLin", created by RegistrySymbolSite
 * with a host and an index on that host. It takes its ownership, GPIO and parameter wiring from
 * ConfigSiteSymbolSite, adds its own pair of trace sources and supplies a diagnostic-events
 * builder.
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
using PRIRORA.UtilsLib;

namespace ZenleLin.Driver
{
    [DeviceSpecification(512, 512, 12, 12, 0, 0, PsuCount = 2, ImplementsRenraTroProtocol = true)]
    [DeviceClassification("ZenleLin", false)]
    [ZenleLinDeviceContracts]
    internal sealed class ActionTableSymbolSite : ConfigSiteSymbolSite
    {
        /// <summary>
        /// Static, so every instance of this driver shares both sources; the info source is created
        /// at Information level.
        /// </summary>
        private readonly static SeverityTraceSource _trace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver");
        private readonly static SeverityTraceSource _infoTrace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver(info)", SourceLevels.Information);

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

        internal ActionTableSymbolSite(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        /// <summary>
        /// Each call returns a new SolutionOptionsSymbolSite, which wraps each event id and slot in
        /// a plain DiagnosticEvent.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new SolutionOptionsSymbolSite();
        }
    }
}

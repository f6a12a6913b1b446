/*
 * Defines the Dante device driver that the factory builds for a host and index. The base
 * DanteDeviceDriver does the device work. This class only adds the specification and
 * classification attributes and the two trace sources it returns through the overridden
 * properties.
 */
using System.Diagnostics;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice;

namespace LiveDanteExpansion.Driver
{
    [DeviceSpecification(64, 64, 0, 0, 0, 0)]
    [DeviceClassification("Live Dante Expansion", false)]
    sealed class LiveDanteExpansionDeviceDriver : DanteDeviceDriver
    {
        /// <summary>
        /// Both trace sources are static, so every driver instance logs through the same two
        /// sources. The info source is created at the Information level.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver");
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver(info)", SourceLevels.Information);
        public LiveDanteExpansionDeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
            // The base constructor has already stored the host and index when FinishInit runs,
            // because it always runs first.
            base.FinishInit();
        }
        public override SeverityTraceSource Trace => trace;
        public override SeverityTraceSource InfoTrace => infoTrace;
    }
}

/*
 * Driver for the Live Dante Expansion device class, a DanteDeviceDriver that adds only its own
 * trace sources; attributes supply its specification and classification, and the constructor
 * completes base setup.
 */
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using SourceLevels = System.Diagnostics.SourceLevels;

namespace LiveDanteExpansion.Driver
{
    [DeviceSpecification(64, 64, 0, 0, 0, 0)]
    [DeviceClassification("Live Dante Expansion", false)]
    internal sealed class ProjectTokenConditionSet : DanteDeviceDriver
    {
        /// <summary>
        /// Both sources are static, so every driver instance shares them; the info source has its
        /// own name and a fixed Information level.
        /// </summary>
        private static readonly SeverityTraceSource TRACE =
            new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver");

        private static readonly SeverityTraceSource INFO_TRACE =
            new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver(info)", SourceLevels.Information);

        public ProjectTokenConditionSet(IHostsDevices host, ushort indexOnHost)
              : base(host, indexOnHost)
        {
            // Called last, once the base constructor has received host and indexOnHost.
            FinishInit();
        }

        /// <summary>
        /// These overrides hand the base the shared static sources.
        /// </summary>
        public override SeverityTraceSource Trace => TRACE;

        public override SeverityTraceSource InfoTrace => INFO_TRACE;
    }
}

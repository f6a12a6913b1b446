/*
 * Defines the Dante device driver for the expansion, with its specification and
 * crosspoint-disabled classification declared by attributes and a trace source of its own.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace LiveDanteExpansion.Driver
{
    [DeviceSpecification(64, 64, 0, 0, 0, 0)]
    [DeviceClassification("Live Dante Expansion", enableCrosspoints: false)]
    sealed class LDEDeviceDriver : DanteDeviceDriver
    {
        /// <summary>
        /// Static, so every driver instance logs through this one source, which Trace returns.
        /// </summary>
        private static readonly SeverityTraceSource _lgr = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver", true);

        public LDEDeviceDriver(PRIRORA.IODevice.IHostsDevices parent, ushort indexOnHost, ResourceImporter sharedResourceWrapper)
            : base(parent, indexOnHost, sharedResourceWrapper)
        {
            // Runs in the constructor body, so it executes only after the base constructor has
            // completed.
            FinishInit();
        }

        public override SeverityTraceSource Trace
        {
            get { return _lgr; }
        }
    }
}

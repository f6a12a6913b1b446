/*
 * Defines the driver for the bridge device, with its classification and channel counts declared in
 * attributes. The constructor passes the host and index to the Dante base and then calls
 * FinishInit. IO registration runs the base registration before LoadServerAndPublishLine. The GPI
 * and diagnostic-event builders are supplied through overrides.
 */
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver
{
    [DeviceClassification("MADI Bridge", false)]
    [DeviceSpecification(64, 64, 4, 4, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    [MadiBridgeDeviceContracts()]
    internal sealed partial class MadiBridgeDeviceDriver : DanteDeviceDriver<DeviceParameterId>
    {
        /// <summary>
        /// Both trace sources are static, so every driver instance shares them.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver");
        /// <summary>
        /// This second source is created at Information level for informational output.
        /// </summary>
        private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace => TraceSource;

        public override SeverityTraceSource InfoTrace => InfoTraceSource;

        public MadiBridgeDeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
            // Runs only after the base constructor has completed, so FinishInit can rely on base
            // state being set.
            FinishInit();
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Kept before LoadServerAndPublishLine so that call runs only after the base
            // registration has finished.
            base.BuildAndRegisterIO(netHost);

            LoadServerAndPublishLine();
        }

        /// <summary>
        /// Each call returns a new builder, which makes four inputs or four outputs per slot.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder() => new GpiChannelsBuilder();

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder() => new MadiBridgeDiagnosticEventsBuilder();
    }
}

using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Devices;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.MadiBridge.Snapshotting;

namespace MadiBridge.Driver
{
    /// <summary>
    /// Device driver for the MADI bridge.
    /// </summary>
    /// <seealso cref="DanteDeviceDriver{TParameter}" />
    [DeviceSpecification(64,
        64,
        4,
        4,
        0,
        0,
        ImplementsRenraTroProtocol = true,
        PsuCount = 2)]
    [MadiBridgeDeviceContracts]
    [DeviceClassification(
        "MADI Bridge", false)]
    internal sealed partial class MadiBridgeDeviceDriver : DanteDeviceDriver<DeviceParameterId>
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver");
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver(info)",
            SourceLevels.Information);

        /// <summary>
        /// Initializes a new instance of the <see cref="MadiBridgeDeviceDriver"/> class.
        /// </summary>
        /// <param name="host">
        /// The Device I/O instance that is responsible for managing this device.
        /// </param>
        /// <param name="instanceOnHost">
        /// The ID of the device, position in host's list of attached devices.
        /// </param>
        /// <param name="resources">
        /// Provides importable dependencies.
        /// </param>
        public MadiBridgeDeviceDriver(IHostsDevices host, ushort instanceOnHost, ResourceImporter resources)
            : base(host, instanceOnHost, resources)
        {
            // Called last, after the base constructor has finished with host, index and resources.
            FinishInit();
        }

        /// <see cref="DeviceDriverBase.Trace" />
        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        /// <see cref="DeviceDriverBase.InfoTrace" />
        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        /// <see cref="DeviceDriverBase.BuildAndRegisterIO" />
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base builds and registers the standard IO first; the batch build then works on
            // what it registered.
            base.BuildAndRegisterIO(netHost);
            BatchBuildAssemblyAndJoinDirectory();
        }

        /// <see cref="DeviceDriverBase.GetGpiChannelsBuilder" />
        protected override DeviceIOBuilder GetGpiChannelsBuilder(ResourceImporter resources)
        {
            // A new builder per call, creating four GPI inputs and four GPI outputs per slot.
            return new GpiChannelsBuilder(resources);
        }
        
        /// <see cref="DanteDeviceDriver{TParameter}.GetDiagnosticEventsBuilder(ResourceImporter)" />
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder(ResourceImporter resources)
        {
            // Supplies this device's diagnostic events in place of the base class's default.
            return new MadiBridgeDiagnosticEventsBuilder(resources);
        }
    }
}

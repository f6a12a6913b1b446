/*
 * Drives a MADI bridge unit on a Dante host, with its capabilities declared by the class
 * attributes. The framework calls the overrides to get the GPI channel and diagnostic event
 * builders, to attach parameters and to react once I/O is built. After the I/O is built and
 * registered, each ownable channel in the broadcast domain hands its ownership context to every
 * non-null ownership macro, and only then does the base handling run. Device parameters are
 * attached after the base class has attached its own.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.MadiBridge;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;


namespace MadiBridge.Driver
{
    /// <summary>
    /// Declares the unit's capabilities to the framework, including two power supplies and PRIRORA
    /// ConMon protocol support.
    /// </summary>
    [DeviceSpecification(0x40, 0x40, 4, 4,
        PsuCount = 2,
        ImplementsRenraTroProtocol = true)]
    [MadiBridgeDeviceContracts]
    [DeviceClassification("MADI Bridge")]
    internal sealed class MadiBridgeDeviceDriver : PriroraDanteDeviceDriver, IOwnable
    {
        private static readonly SeverityTraceSource DriverTrace =
            new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver");


        /// <summary>
        /// Second trace source fixed at Information level, exposed through InfoTrace.
        /// </summary>
        private static readonly SeverityTraceSource DriverInfoTrace =
            new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver(info)", SourceLevels.Information);


        private LocalOwnershipEnforcer ownershipEnforcer;


        private List<DeviceParameter> deviceParameters;


        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;


        private EnumeratedParametersCollection<DeviceParameterId> snapshotParameters;


        private OwnershipMacroDeviceParameter firstOwnershipMacro;


        private OwnershipMacroDeviceParameter secondOwnershipMacro;


        private OwnershipMacroDeviceParameter thirdOwnershipMacro;


        private LocalOwnershipStateDeviceParameter localOwnershipState;


        public MadiBridgeDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
            this.FinishInit();
        }


        /// <summary>
        /// Throws if no enforcer is set, unlike GpiOutput's null-tolerant version.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => this.ownershipEnforcer.OwnershipContext;


        public override string ParameterNamePrefix { get; } = "MadiBridge.Device.";


        public override SeverityTraceSource Trace => DriverTrace;


        public override SeverityTraceSource InfoTrace => DriverInfoTrace;


        private void RegisterOwnershipContextsWithMacros()
        {
            // Null macros are dropped, so anywhere from zero to three macros get registered.
            var macros =
                new[]
                {
                    this.firstOwnershipMacro, this.secondOwnershipMacro, this.thirdOwnershipMacro
                }
                    .WhereNotNull()
                    .ToArray();
            // Both filters must pass. GpiOutput reports the broadcast domain and is IOwnable,
            // while GpiInput is never included because it is not IOwnable.
            var contexts =
                this.DanteDeviceIO
                    .Where(io => io.OwnershipDomainId == DomainId.Broadcast)
                    .OfType<IOwnable>()
                    .Select(ownable => ownable.OwnershipContext).ToArray();
            foreach (var macro in macros)
            {
                // Every macro receives the same contexts array, which can hold null entries from
                // output channels that have no enforcer.
                macro.RegisterOwnershipContexts(contexts);
            }
        }


        protected override DeviceIOBuilder GetGpiChannelsBuilder() => new GpiChannelsBuilder();


        protected override DeviceIOBuilder GetDiagnosticEventsBuilder() => new MadiBridgeDiagnosticEventsBuilder();


        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
            => this.renraTroParametersBuilder;


        protected override void HandleBuiltAndRegisteredIO()
        {

            // Runs before base.HandleBuiltAndRegisteredIO, so the macros already hold the contexts
            // when the base handling starts.
            this.RegisterOwnershipContextsWithMacros();

            base.HandleBuiltAndRegisteredIO();
        }


        protected override void AttachDeviceParameters(PRIRORA.SolraLor.Domains.Host netHost)
        {

            base.AttachDeviceParameters(netHost);

            // Null entries in the list are skipped.
            foreach (var parameter in this.deviceParameters.WhereNotNull())
            {
                this.AttachParameter(parameter);
            }
        }
    }
}

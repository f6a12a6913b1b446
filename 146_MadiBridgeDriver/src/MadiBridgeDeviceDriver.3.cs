/*
 * Driver for the MADI Bridge device, created from a host and an index on that host, with
 * FinishInit run after the base constructor. It hands its own builders for GPI channels and
 * diagnostic events to the base class. Once the base reports that device IO is built and
 * registered, the driver takes the ownership contexts of its device-exclusive IO and passes them
 * to its ownership macro parameters, and only then lets the base class carry on. When parameters
 * are attached to the network host, the base parameters are attached first and the ID parameters
 * after them.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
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
    /// <summary>Driver for the Madi Bridge device.</summary>
    [
        MadiBridgeDeviceContracts,
        DeviceClassification("MADI Bridge", false),
        DeviceSpecification(
            64,
            64,
            4,
            4,
            0,
            0,
            PsuCount = 2,
            ImplementsRenraTroProtocol = true)
    ]
    internal sealed class MadiBridgeDeviceDriver : PriroraDanteDeviceDriver, IOwnable
    {
        /// <summary>
        /// Backs the explicit IOwnable.OwnershipContext property, so the driver's context comes
        /// from this enforcer.
        /// </summary>
        [NotNull]
        private readonly LocalOwnershipEnforcer ownershipEnforcer;

        /// <summary>List of ID parameters.</summary>
        [NotNull]
        private readonly List<DeviceParameter> idParameters;

        /// <summary>
        /// Returned as is by GetRenraTroDeviceParametersBuilder.
        /// </summary>
        [NotNull]
        private readonly IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        [NotNull]
        private readonly EnumeratedParametersCollection<PRIRORA.MadiBridge.DeviceParameterId> snapshotParameters;

        /// <summary>
        /// One of three ownership macros that RegisterOwnershipContextsWithMacros fills with
        /// contexts; a null macro is skipped there.
        /// </summary>
        [NotNull]
        private readonly OwnershipMacroDeviceParameter firstOwnershipMacro;

        [NotNull]
        private readonly OwnershipMacroDeviceParameter secondOwnershipMacro;

        [NotNull]
        private readonly OwnershipMacroDeviceParameter thirdOwnershipMacro;

        [NotNull]
        private readonly LocalOwnershipStateDeviceParameter localOwnershipState;

        public MadiBridgeDeviceDriver(
            IHostsDevices host,
            ushort indexOnHost)
            : base(host, indexOnHost)
        {
            FinishInit();
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            "MadiBridge.Driver.MadiBridgeDeviceDriver");

        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource(
            "MadiBridge.Driver.MadiBridgeDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Explicit interface member, so it can only be reached through an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        public override string ParameterNamePrefix
        {
            get
            {
                // Fixed prefix for the driver's parameter names; the GPI input and output classes
                // return their own prefixes.
                return "MadiBridge.Device.";
            }
        }

        public override SeverityTraceSource Trace => trace;

        public override SeverityTraceSource InfoTrace => infoTrace;

        private void RegisterOwnershipContextsWithMacros()
        {
            // WhereNotNull drops macros that are not set, so the loop below never calls a null
            // parameter.
            OwnershipMacroDeviceParameter[] parameters = new[]
            {
                firstOwnershipMacro, secondOwnershipMacro, thirdOwnershipMacro
            }.WhereNotNull().ToArray();

            // Keeps only IO whose domain is DeviceExclusive and that implements IOwnable.
            // GpiOutput meets both tests, and GpiInput implements neither member here. ToArray
            // builds the list once, so every macro gets the same contexts.
            var ownershipContexts = DanteDeviceIO
                .Where(deviceIO => deviceIO.OwnershipDomainId == DomainId.DeviceExclusive)
                .OfType<IOwnable>()
                .Select(ownable => ownable.OwnershipContext)
                .ToArray();

            foreach (var parameter in parameters)
            {
                // Every macro receives the full array of contexts, not a share of it.
                parameter.RegisterOwnershipContexts(ownershipContexts);
            }
        }

        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            return new MadiBridgeGpiChannelsBuilder();
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new MadiBridgeDiagnosticEventsBuilder();
        }

        /// <summary>Returns the device parameter builder.</summary>
        [NotNull]
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }

        protected override void HandleBuiltAndRegisteredIO()
        {
            // Runs here because DanteDeviceIO is only filled once IO is built and registered, and
            // it runs before the base call so the macros already hold their contexts when base
            // handling continues.
            RegisterOwnershipContextsWithMacros();
            base.HandleBuiltAndRegisteredIO();
        }

        protected override void AttachDeviceParameters([NotNull] Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            // Runs after the base attach, so ID parameters come after the base parameters; null
            // entries are skipped.
            foreach (DeviceParameter parameter in this.idParameters.WhereNotNull())
            {
                this.AttachParameter(parameter);
            }
        }
    }
}

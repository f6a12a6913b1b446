/*
 * Implements a bridge device driver on a base device-driver framework, together with the
 * general-purpose input and output channel objects it creates, a factory that constructs the
 * driver, and tables mapping parameter ids to parameter factory types. The driver overrides base
 * hooks to supply its own GPI channel builder and diagnostic events builder. The GPI builder reads
 * an I/O family profile's direction and returns four input channels or four output channels for
 * the profile's slot. Output channels also hold a local ownership enforcer, expose its context
 * through IOwnable, and dispose it before the base disposal runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using EventArgs = System.EventArgs;

namespace MadiBridge.Driver {
    /// <summary>
    /// Receive-side GPI channel whose domains come from a builder created with IoStyle.Rx; unlike
    /// the output channel it holds no ownership enforcer and does not override OwnershipDomainId.
    /// </summary>
    internal sealed class GpiInputIO : DanteDeviceIO<GpiInputParameterId> {
        public GpiInputIO(Slot slot, int number) : base(new GpiChannelDomainsBuilder(
            slot,
            number,
            IoStyle.Rx
        )) { }

        /// <summary>
        /// Static, so every input channel instance returns the same trace source from Trace.
        /// </summary>
        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MadiBridge.Driver.GpiInput");

        public override SeverityTraceSource Trace {
            get { return trace; }
        }
    }

    /// <summary>
    /// Transmit-side GPI channel that can be owned; ownership state lives in the enforcer, and
    /// IOwnable exposes it.
    /// </summary>
    internal sealed class GpiOutputIO : DanteDeviceIO<GpiOutputParameterId>, IOwnable {
        readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        public GpiOutputIO(
            Slot slot,
            int number)
            : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.Tx)) {
            // Assigned in the constructor body, which C# runs after the base constructor, so the
            // enforcer is built on an object whose base state is already initialized.
            ownershipEnforcer =
                this.BuildLocalOwnershipEnforcer();
        }

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MadiBridge.Driver.GpiOutput");

        public override SeverityTraceSource Trace {
            get { return trace; }
        }

        /// <summary>
        /// Places ownership of this channel in the Gpo domain.
        /// </summary>
        public override DomainId? OwnershipDomainId {
            get { return DomainId.Gpo; }
        }

        /// <summary>
        /// Explicit interface implementation, so the context is reachable only through an IOwnable
        /// reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext {
            get { return ownershipEnforcer.OwnershipContext; }
        }

        /// <summary>
        /// The enforcer is disposed only on the disposing path, and the finally block makes sure
        /// base disposal still runs if disposing the enforcer throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) ownershipEnforcer.Dispose();
            }
            finally {
                base.Dispose(disposing);
            }
        }
    }

    [MadiBridgeDeviceContracts]
    [DeviceSpecification(
        64,
        64,
        4,
        4,
        0,
        0,

        PsuCount = 2,
        ImplementsRenraTroProtocol = true
    )]
    [DeviceClassification("MADI Bridge", false)]
    internal sealed partial class MadiBridgeDeviceDriver : DanteDeviceDriver<DeviceParameterId> {
        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver");

        /// <summary>
        /// Separate source created at Information level for informational output, distinct from the
        /// general trace above.
        /// </summary>
        static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver(info)", SourceLevels.Information);

        public MadiBridgeDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost) {
            // Called as the last step of construction, after the base constructor has run with
            // host and index.
            FinishInit();
        }

        public override SeverityTraceSource Trace {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace {
            get { return infoTrace; }
        }

        /// <summary>
        /// Base registration runs first, and UnregisterSymbolAndReplaceBuilder is called only after
        /// it has finished.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost) {
            base.BuildAndRegisterIO(netHost);
            UnregisterSymbolAndReplaceBuilder();
        }

        /// <summary>
        /// Hook through which the base obtains this device's GPI builder, which decides input or
        /// output by the profile's direction.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder() {
            return new GpiChannelsBuilder();
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder() {
            return new MadiBridgeDiagnosticEventsBuilder();
        }
    }

    internal sealed class MadiBridgeDiagnosticEventsBuilder :
        DiagnosticEventsBuilder<DiagnosticEvent> {
        /// <summary>
        /// Creates one diagnostic event for each requested event id and slot pair.
        /// </summary>
        protected override DiagnosticEvent BuildOne(
            EventId eventId,
            Slot slot) {
            return new DiagnosticEvent(
                eventId,
                slot);
        }
    }

    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId> {
        /// <summary>
        /// DiagnosticCount is the only diagnostic event parameter id with a factory type in this
        /// table.
        /// </summary>
        static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories =

            new Dictionary<DiagnosticEventParameterId, Type>() {
                {
                    DiagnosticEventParameterId.DiagnosticCount,
                    typeof(EventCountDeviceParameter.Factory)
                }
            };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories {
            get { return parameterFactories; }
        }
    }

    /// <summary>
    /// Holds the classification passed in and returns a new driver for each CreateDevice call.
    /// </summary>
    internal class MadiBridgeDeviceDriverFactory : DeviceDriverFactory {
        readonly MadiBridgeDeviceClassification classification;

        internal MadiBridgeDeviceDriverFactory(MadiBridgeDeviceClassification classification) {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification {
            get { return classification; }
        }

        public override Type DeviceType {
            get { return typeof(MadiBridgeDeviceDriver); }
        }

        /// <summary>
        /// Each call constructs a separate driver bound to the given host and index on that host.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(
            IHostsDevices host,
            ushort indexOnHost)
        {
            return new MadiBridgeDeviceDriver(
                host,
                indexOnHost);
        }
    }

    internal sealed class GpiChannelsBuilder : DeviceIOBuilder {
        /// <summary>
        /// Undefined throws ArgumentException, and any value other than Rx or Tx throws
        /// ArgumentOutOfRangeException. For an Rx profile on slot s, the result is inputs numbered
        /// 1, 2, 3 and 4, all on s. ToArray&lt;DeviceIO&gt; makes the array's element type DeviceIO
        /// rather than the concrete channel type.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile) {
            return ioFamilyProfile.IoStyle
                switch {
                    IoStyle.Undefined => throw new ArgumentException(),
                    IoStyle.Rx => Enumerable
                        .Range(1, 4)
                        .Select(number =>
                            new GpiInputIO(ioFamilyProfile.Slot, number))
                        .ToArray<DeviceIO>(),
                    IoStyle.Tx => Enumerable
                        .Range(1, 4)
                        .Select(number =>
                            new GpiOutputIO(ioFamilyProfile.Slot, number))
                        .ToArray<DeviceIO>(),
                    _ => throw new ArgumentOutOfRangeException(),
                };
        }
    }

    internal sealed class GpiInputParameterFactoryLookup : ParameterFactoryLookup<GpiInputParameterId> {
        /// <summary>
        /// Switch is the only input parameter id with a factory type here.
        /// </summary>
        static readonly Dictionary<GpiInputParameterId, Type> parameterFactories =

            new Dictionary<GpiInputParameterId, Type>() { { GpiInputParameterId.Switch, typeof(SwitchParameterFactory) } };

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories {
            get { return parameterFactories; }
        }
    }

    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId> {
        /// <summary>
        /// Besides Switch, output channels map owner name and local ownership state, in line with
        /// the ownership enforcer that GpiOutputIO holds.
        /// </summary>
        static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories =

            new Dictionary<GpiOutputParameterId, Type>() {
                { GpiOutputParameterId.Switch, typeof(SwitchParameterFactory) },
                { GpiOutputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                {
                    GpiOutputParameterId.LocalOwnershipState,
                    typeof(LocalOwnershipStateDeviceParameter.Factory)
                }
            };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories {
            get { return parameterFactories; }
        }
    }

    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId> {
        /// <summary>
        /// Device-level table mapping the owner name, ownership state, three bulk domain ownership
        /// operations and the reset macro to their factory types.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, Type> parameterFactories =

            new Dictionary<DeviceParameterId, Type>() {
                { DeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                { DeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
                { DeviceParameterId.OwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
                { DeviceParameterId.OwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
                {
                    DeviceParameterId.ReleaseAllOwnedDomains,
                    typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)
                },
                { DeviceParameterId.ResetDeviceMacro, typeof(ResetDeviceMacroDeviceParameter.Factory) }
            };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories {
            get { return parameterFactories; }
        }
    }
}

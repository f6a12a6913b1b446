/*
 * Abstract Dante device driver that also takes part in ownership through IOwnable, exposing the
 * context of a local ownership enforcer built in the constructor before FinishInit runs. Its
 * overrides pick the builders for the RENSAVIA and diagnostic collections. BuildAndRegisterMiscIO
 * adds Dante modules and then channel switches, each sized from the SB_16_12 specification and
 * each wired to the ownership-state parameter that the subclass returns from
 * ReduceVectorAndExtractControl. Metering covers the routing-mapped channels of the input provider
 * followed by those of the output provider.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_16_12.Driver.Construction;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_16_12.Driver {
    abstract class ServerProviderDatabaseEditor<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable where TParameterId : struct {
        /// <summary>
        /// Created in the constructor and disposed only in Dispose(true); IOwnable.OwnershipContext
        /// reads through it.
        /// </summary>
        private readonly LocalOwnershipEnforcer<TParameterId> ownershipEnforcer;

        protected ServerProviderDatabaseEditor(IHostsDevices host, ushort deviceId)
        : base(host, deviceId) {
            // Assigned before FinishInit, so any read of IOwnable.OwnershipContext during that
            // call finds the field set rather than null.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            FinishInit();
        }

        /// <summary>
        /// Subclasses supply the ownership-state parameter. It is requested once by each of the
        /// Dante module and channel switch builds whose count is nonzero, and every module or
        /// switch input gets its enforcer built from that one parameter.
        /// </summary>
        protected abstract LocalOwnershipStateDeviceParameter ReduceVectorAndExtractControl();

        /// <summary>
        /// Explicit implementation, so the context is reachable only through an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        /// <summary>
        /// The RENSAVIA channel slots carry this device's analogue channels, which is why
        /// NameFromSubHostId renames that sub-host "Analogue".
        /// </summary>
        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder() {
            return new OutlineDatabaseEditor();
        }

        /// <summary>
        /// Returns a new RegistryInfoDatabaseEditor on each call.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder() {
            return new RegistryInfoDatabaseEditor();
        }

        private void BuildAndRegisterChannelSwitches() {
            // One switch per pair of RENSAVIA inputs, so 16 inputs give 8 switches; an odd count rounds
            // down, e.g. 5 gives 2.
            var inputCount = (ushort)(SB_16_12_SpecificationAttribute.GetValue(this, spec => spec.RensaviaInputCount)/2);
            // A device with fewer than two RENSAVIA inputs gets no switch collection registered at all.
            if(inputCount == 0){
                return;
            }

            // The builder is disposed when the using block ends, after the collection is attached
            // and every input has its enforcer.
            using (var switchInputs = new AddinConverterDatabaseEditor {
                Count = inputCount
            }){
                // Attaches the built collection under SubHostId.Switch.
                var ioCollection = BuildAndAttachDeviceIOCollection(SubHostId.Switch, switchInputs);
                var ownershipState = ReduceVectorAndExtractControl();
                // Cast rather than OfType, so every input must be a ChannelSwitchInput, as
                // AddinConverterDatabaseEditor builds; any other type would throw
                // InvalidCastException here.
                ioCollection.Inputs.Cast<ChannelSwitchInput>().ForEach(input => input.BuildLocalOwnershipEnforcer(ownershipState));
            }
        }

        private void BuildAndRegisterDanteModules() {
            // With a DanteModuleCount of zero, no User collection is attached and
            // ReduceVectorAndExtractControl is not called.
            var count = SB_16_12_SpecificationAttribute.GetValue(this, spec => spec.DanteModuleCount);
            if(count == 0) {
                return;
            }

            using(var switchInputs = new MethodTypeDatabaseEditor { Count = count }) {
                var ioCollection = BuildAndAttachDeviceIOCollection(SubHostId.User, switchInputs);
                var ownershipState = ReduceVectorAndExtractControl();
                // Both module kinds get an enforcer from the same ownership-state parameter,
                // because MethodTypeDatabaseEditor builds a DanteModuleWithSrc for number 2 and a
                // DanteModule for the rest.
                ioCollection.Inputs.OfType<DanteModule>().ForEach(module => module.BuildLocalOwnershipEnforcer(ownershipState));
                ioCollection.Inputs.OfType<DanteModuleWithSrc>().ForEach(module => module.BuildLocalOwnershipEnforcer(ownershipState));
            }
        }

        /// <summary>
        /// Dante modules are built first, then channel switches; each step returns early when its
        /// count is zero.
        /// </summary>
        protected override void BuildAndRegisterMiscIO() {
            BuildAndRegisterDanteModules();
            BuildAndRegisterChannelSwitches();
        }

        protected override string NameFromSubHostId(SubHostId subHostId) {
            // Only RensaviaInputs is renamed; every other sub-host keeps the base name.
            return subHostId == SubHostId.RensaviaInputs ? "Analogue" : base.NameFromSubHostId(subHostId);
        }

        /// <summary>
        /// A new provider is created on each call.
        /// </summary>
        public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers() {
            return new InputAudioChannelDriversProvider(this);
        }

        public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers() {
            return new OutputAudioChannelDriversProvider(this);
        }

        /// <summary>
        /// Each read builds two new providers, inputs first and then outputs. The Cast throws when
        /// enumerated if any routing-mapped channel is not IMeterable.
        /// </summary>
        public override IEnumerable<IMeterable> MeteredComponents => 
            GetInputAudioChannelDrivers().RoutingMappedChannels
                                        .Concat(GetOutputAudioChannelDrivers().RoutingMappedChannels)
                                        .Cast<IMeterable>();

        protected override void Dispose(bool disposing) {
            // The finally makes base.Dispose run even if disposing the enforcer throws; with
            // disposing false, only the base is called.
            try {
                if(disposing) {
                    ownershipEnforcer.Dispose();
                }
            } finally {
                base.Dispose(disposing);
            }
        }
    }
}

/*
 * Gives every SB_32_24 driver its shared behaviour on top of the Dante driver base. The
 * constructor builds a local ownership enforcer and then finishes initialisation. While misc IO is
 * built, Dante modules come first and channel switches second, with counts taken from the
 * specification attribute. Each module and switch gets its own local ownership enforcer, tied to
 * the state parameter that the derived class supplies. The driver also names the audio sub-host,
 * builds fresh channel providers on request, and disposes its enforcer before the base.
 */
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace SB_32_24.Driver
{
    internal abstract class SB_32_24_DeviceDriverBase<TParameterId>
        : DanteDeviceDriver<TParameterId>, IOwnable
        where TParameterId : struct
    {
        /// <summary>
        /// Created once in the constructor and disposed in Dispose. It backs the explicit IOwnable
        /// context.
        /// </summary>
        private readonly LocalOwnershipEnforcer<TParameterId> ownershipEnforcer;

        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return ownershipEnforcer.OwnershipContext;
            }
        }

        protected SB_32_24_DeviceDriverBase(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
            // Built before FinishInit, so it exists by the time initialisation runs.
            ownershipEnforcer = OwnershipExtensions.BuildLocalOwnershipEnforcer<TParameterId>(this);
            FinishInit();
        }

        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            return new DigitalIOBuilder();
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new DeviceDiagnosticEventsBuilder();
        }

        private void BuildChannelSwitches()
        {
            // Reads the count from this driver's specification attribute; a zero count builds no
            // collection.
            ushort count = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, (SB_32_24_SpecificationAttribute specification) => specification.ChannelSwitchCount);
            if (count != 0)
            {
                // The using block disposes the builder once the collection is attached and bound.
                using (var builder = new ChannelSwitchInputBuilder() { Count = count })
                {
                    var binder = new ChannelSwitchOwnershipBinder();
                    DeviceIOCollection collection = base.BuildAndAttachDeviceIOCollection(SubHostId.ChannelSwitch,
                        builder);
                    // Fetched only after the collection is built, because the derived class reads
                    // it from the driver's parameters.
                    binder.ownershipState = GetLocalOwnershipStateParameter();
                    (from ChannelSwitchInput input in collection.Inputs.Cast<ChannelSwitchInput>()
                        select input).ForEach(binder.Bind);
                }
            }
        }

        /// <summary>
        /// Holds the ownership state so the ForEach call can bind each input through a method
        /// group.
        /// </summary>
        private sealed class ChannelSwitchOwnershipBinder
        {
            public LocalOwnershipStateDeviceParameter ownershipState;

            internal void Bind(ChannelSwitchInput input)
            {
                input.BuildLocalOwnershipEnforcer(this.ownershipState);
            }
        }

        private void BuildDanteModules()
        {
            ushort count = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, (SB_32_24_SpecificationAttribute specification) => specification.DanteModuleCount);
            if (count != 0)
            {
                using (var builder = new DanteModuleBuilder() { Count = count })
                {
                    var binder = new DanteModuleOwnershipBinder();
                    // Each module type is bound by its own OfType pass, and inputs of neither type
                    // get no enforcer.
                    DeviceIOCollection collection = base.BuildAndAttachDeviceIOCollection(SubHostId.DanteModule,
                        builder);
                    binder.ownershipState = GetLocalOwnershipStateParameter();
                    (from DanteModule module in collection.Inputs.OfType<DanteModule>()
                        select module).ForEach(binder.BindModule);
                    (from DanteModuleWithSrc module in collection.Inputs.OfType<DanteModuleWithSrc>()
                        select module).ForEach(binder.BindModuleWithSrc);
                }
            }
        }

        private sealed class DanteModuleOwnershipBinder
        {
            public LocalOwnershipStateDeviceParameter ownershipState;

            internal void BindModule(DanteModule module)
            {
                module.BuildLocalOwnershipEnforcer(this.ownershipState);
            }

            internal void BindModuleWithSrc(DanteModuleWithSrc module)
            {
                module.BuildLocalOwnershipEnforcer(this.ownershipState);
            }
        }

        /// <summary>
        /// Dante modules are built before channel switches.
        /// </summary>
        protected override void BuildAndRegisterMiscIO()
        {
            BuildDanteModules();
            BuildChannelSwitches();
        }

        protected abstract LocalOwnershipStateDeviceParameter GetLocalOwnershipStateParameter();

        /// <summary>
        /// The Audio sub-host is named "Analogue", and every other id falls back to the base name.
        /// </summary>
        protected override string NameFromSubHostId(SubHostId subHostId)
        {
            if (subHostId == SubHostId.Audio)
            {
                return "Analogue";
            }
            else
            {
                return base.NameFromSubHostId(subHostId);
            }
        }

        /// <summary>
        /// Returns a new provider on each call.
        /// </summary>
        public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers()
        {
            return new InputAudioChannelDriversProvider(this);
        }

        public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers()
        {
            return new OutputAudioChannelDriversProvider(this);
        }

        public override IEnumerable<IMeterable> MeteredComponents
        {
            get
            {
                // Builds two new providers on every read. The cast throws if a routing-mapped
                // channel is not IMeterable.
                return GetInputAudioChannelDrivers().RoutingMappedChannels.Concat(GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<IMeterable>();
            }
        }

        /// <summary>
        /// The finally block runs base disposal even if disposing the enforcer throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

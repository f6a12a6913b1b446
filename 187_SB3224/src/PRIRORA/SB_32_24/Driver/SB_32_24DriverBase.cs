/*
 * Abstract base driver for the device family, layered on DanteDeviceDriver. Construction creates a
 * local ownership enforcer and then calls FinishInit. The base driver's hooks get the builders for
 * channels and diagnostic events. The misc IO hook builds Dante modules and then channel switches,
 * each sized from SB_32_24_SpecificationAttribute. All channel switch inputs share one ownership
 * state parameter supplied by the derived class, and disposal releases the enforcer before handing
 * over to the base.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24.Driver
{
    internal abstract class SB_32_24DriverBase<TDevice> : DanteDeviceDriver<TDevice>
        , IOwnable where TDevice : struct
    {
        readonly LocalOwnershipEnforcer<TDevice> ownershipEnforcer;

        protected SB_32_24DriverBase(IHostsDevices host, ushort id, ResourceImporter resources)
            : base(host, id, resources)
        {
            // The enforcer is created before FinishInit, so the field is already set for the rest
            // of initialization.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            FinishInit();
        }

        /// <summary>
        /// This is an explicit implementation, so the ownership context is reached only through an
        /// IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            return new EmulatorConverterMemoryResolver(Resources);
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder(ResourceImporter resources)
        {
            return new SB_32_24DiagnosticEventsBuilder(resources);
        }

        private void BuildChannelSwitches()
        {
            ushort channelSwitchCount = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, specification => specification.ChannelSwitchCount);

            // The count is a ushort, so this is true only for zero. A specification count of 0
            // creates no routing collection, while 4 passes Count = 4 to the builder.
            if (channelSwitchCount <= 0)
            {
                return;
            }

            using (var builder = new PackageTreeMemoryResolver { Count = channelSwitchCount, Resources = Resources })
            {
                var collection = BuildAndAttachDeviceIOCollection(SB_32_24.SubHostIds.Routing, builder);

                // Built once and passed to every switch input, so all channel switches share a
                // single ownership state. Cast throws if any input is not a ChannelSwitchInput.
                var ownershipState = BuildLocalOwnershipStateParameter();

                collection.Inputs.Cast<ChannelSwitchInput>().ForEach(input => input.BuildLocalOwnershipEnforcer(ownershipState));
            }
        }

        private void BuildDanteModules()
        {
            ushort danteModuleCount = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, specification => specification.DanteModuleCount);

            if (danteModuleCount <= 0)
            {
                return;
            }

            using (var builder = new MemoryEditorMemoryResolver { Count = danteModuleCount, Resources = Resources })
            {
                BuildAndAttachDeviceIOCollection(SB_32_24.SubHostIds.Miscellaneous, builder);
            }
        }

        protected abstract LocalOwnershipStateDeviceParameter BuildLocalOwnershipStateParameter();

        protected override void BuildAndRegisterMiscIO()
        {
            // Dante modules are attached under the Miscellaneous sub-host before channel switches
            // are attached under Routing.
            BuildDanteModules();

            BuildChannelSwitches();
        }

        protected override string NameFromSubHostId(SubHostId subHostId)
        {
            if (subHostId == SB_32_24.SubHostIds.Analogue)
            {
                return "Analogue";
            }

            return base.NameFromSubHostId(subHostId);
        }

        public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers()
        {
            return new InputAudioChannelDriversProvider(this);
        }

        public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers()
        {
            return new OutputAudioChannelDriversProvider(this);
        }

        public override System.Collections.Generic.IEnumerable<IMeterable> MeteredComponents
        {
            get
            {
                // Each read creates new input and output providers and concatenates their
                // routing-mapped channels lazily. Cast fails during enumeration on any channel
                // that is not IMeterable.
                return GetInputAudioChannelDrivers().RoutingMappedChannels.Concat(GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<IMeterable>();
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The enforcer is disposed only on the managed path. The finally block makes
                    // base disposal run even if that call throws.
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

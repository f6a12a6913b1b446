/*
 * Abstract Dante device driver for this device that also implements IOwnable through a local
 * ownership enforcer. The constructor creates the enforcer and then calls FinishInit. The
 * overrides supply the RENSAVIA channel and diagnostic event builders and the extra IO, which
 * covers Dante modules and channel-switch inputs, each sized from the device specification. Every
 * channel-switch input gets an ownership enforcer bound to the one parameter that the subclass
 * returns from DisposeConditionAndClearServer. Dispose releases the enforcer before the base is
 * disposed.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24.Driver
{
    internal abstract class FileListGroupAttribute<TParameterId> : TempestDante.IODevice.DanteDeviceDriver<TParameterId>,
        TempestDante.IODevice.Ownership.IOwnable
        where TParameterId : struct
    {
        private readonly TempestDante.IODevice.Ownership.LocalOwnershipEnforcer<TParameterId> ownershipEnforcer;

        /// <summary>
        /// Subclasses return the local ownership state parameter that all channel-switch inputs are
        /// bound to. It is called once, after the inputs are attached, and only when the channel
        /// switch count is non-zero.
        /// </summary>
        protected abstract TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter DisposeConditionAndClearServer();

        protected FileListGroupAttribute(IODevice.IHostsDevices host, ushort id)
            : base(host, id)
        {
            // The enforcer is created before FinishInit, so it already exists for anything
            // FinishInit reaches, including OwnershipContext.
            ownershipEnforcer = TempestDante.IODevice.Ownership.OwnershipExtensions.BuildLocalOwnershipEnforcer(this);
            FinishInit();
        }

        /// <summary>
        /// Explicit interface member, reachable only through an IOwnable reference; it forwards the
        /// enforcer's context.
        /// </summary>
        TempestDante.IODevice.Ownership.IOwnershipContext TempestDante.IODevice.Ownership.IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        protected override TempestDante.IODevice.Construction.AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            // Each call returns a new builder.
            return new StoreDesignerGroupAttribute();
        }

        protected override IODevice.DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new MethodEventArgsGroupAttribute();
        }

        private void BuildAndAttachChannelSwitchInputs()
        {
            var count = SB_32_24_SpecificationAttribute.GetValue(this, _ => _.ChannelSwitchCount);
            // A zero count attaches no Group collection, and DisposeConditionAndClearServer is
            // never called.
            if (count == 0) return;
            using (var builder = new QueueSettingsGroupAttribute { Count = count })
            {
                var ioCollection = BuildAndAttachDeviceIOCollection(TempestDante.IODevice.SubHostId.Group, builder);
                var externalLocalOwnershipStateDeviceParameter = DisposeConditionAndClearServer();
                // The Cast throws if any input is not a ChannelSwitchInput. Every input shares the
                // same external state parameter, so a single ownership state governs all switch
                // inputs.
                ioCollection.Inputs.Cast<ChannelSwitchInput>()
                    .ForEach(_ => _.BuildLocalOwnershipEnforcer(externalLocalOwnershipStateDeviceParameter));
            }
        }

        private void BuildAndAttachDanteModules()
        {
            var count = SB_32_24_SpecificationAttribute.GetValue(this, _ => _.DanteModuleCount);
            // A zero count attaches no Module collection. The using block disposes the builder
            // once the collection has been attached.
            if (count == 0) return;
            using (var builder = new RegistryListGroupAttribute { Count = count })
                BuildAndAttachDeviceIOCollection(TempestDante.IODevice.SubHostId.Module, builder);
        }

        protected override void BuildAndRegisterMiscIO()
        {
            // Dante modules are attached before channel-switch inputs, which fixes the order in
            // which the two collections are built.
            BuildAndAttachDanteModules();
            BuildAndAttachChannelSwitchInputs();
        }

        protected override string NameFromSubHostId(TempestDante.IODevice.SubHostId subHostId)
        {
            // Only AnalogPorts is renamed, to "Analogue"; every other id keeps the base name.
            if (subHostId == TempestDante.IODevice.SubHostId.AnalogPorts)
                return "Analogue";

            return base.NameFromSubHostId(subHostId);
        }

        public override TempestDante.IODevice.IProvidesAudioChannelDrivers GetInputAudioChannelDrivers()
        {
            // Each call creates a new provider that wraps this driver.
            return new InputAudioChannelDriversProvider(this);
        }

        public override TempestDante.IODevice.IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers()
        {
            return new OutputAudioChannelDriversProvider(this);
        }

        public override IEnumerable<TempestDante.IODevice.IMeterable> MeteredComponents
        {
            get
            {
                // Input channels come before output channels. Each read of the property builds two
                // new providers, and Cast throws on enumeration if a routing-mapped channel is not
                // IMeterable.
                return Enumerable.Concat(GetInputAudioChannelDrivers().RoutingMappedChannels,
                    GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<TempestDante.IODevice.IMeterable>();
            }
        }

        /// <summary>
        /// The finally makes base.Dispose run even if disposing the enforcer throws. When disposing
        /// is false, only the base runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                    ownershipEnforcer.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

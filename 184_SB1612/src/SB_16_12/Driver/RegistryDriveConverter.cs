/*
 * Abstract base for SB_16_12 Dante drivers. It supplies the RENSAVIA and diagnostic builders,
 * builds Dante modules and channel switch inputs from the SB_16_12 specification attribute, and
 * exposes input and output channel providers for metering. Ownership is handled through the
 * dataPosition enforcer, which backs the IOwnable context and is disposed with the driver.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal abstract class RegistryDriveConverter : PriroraDanteDeviceDriver, IOwnable
    {
        /// <summary>
        /// Subclasses must assign this; both the IOwnable context and Dispose(true) read it.
        /// </summary>
        protected LocalOwnershipEnforcer dataPosition;

        protected abstract LocalOwnershipStateDeviceParameter GenerateMethodAndAddCommand();

        protected RegistryDriveConverter(IHostsDevices host, ushort productId) : base(host, productId)
        {
            // FinishInit runs inside this constructor, before any subclass constructor body, so it
            // cannot see fields a subclass sets in its own constructor.
            FinishInit();
        }

        public override bool ShouldAnnounceOverheating => false;

        /// <summary>
        /// Read from dataPosition on every access, so it follows whichever enforcer is currently
        /// assigned.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => dataPosition.OwnershipContext;

        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            return new ClientInvokerDriveConverter();
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new MenuAttributeDriveConverter();
        }

        private void BuildChannelSwitchInputs()
        {

            // One switch input per pair of RENSAVIA inputs; an RENSAVIA count of 5 gives 2, and a count of 0
            // or 1 builds none.
            var count = (ushort)(SB_16_12_SpecificationAttribute.GetValue<ushort>(this, spec => spec.RensaviaInputCount) / 2);

            if (count != 0)
            {
                // The builder is disposed when this if block ends, after
                // BuildAndAttachDeviceIOCollection has used it.
                using var _ = new ControlLoaderDriveConverter
                {
                    Count = count
                };
                BuildAndAttachDeviceIOCollection(SubHostId.DanteMonitor0, _);
            }
        }

        private void BuildDanteModules()
        {
            // With no specification attribute, or a Dante module count of 0, no module collection
            // is built or attached.
            var count = SB_16_12_SpecificationAttribute.GetValue<ushort>(this, spec => spec.DanteModuleCount);

            if (count != 0)
            {
                using var _ = new EditorCollectionDriveConverter
                {
                    Count = count
                };
                BuildAndAttachDeviceIOCollection(SubHostId.DanteChannel0, _);
            }
        }

        protected override void BuildAndRegisterMiscIO()
        {
            // Dante modules are built and attached before the switch inputs, so their collection
            // is attached first.
            BuildDanteModules();
            BuildChannelSwitchInputs();
        }

        protected override string NameFromSubHostId(SubHostId subHostId)
        {
            if (subHostId == SubHostId.Audio)
            {
                // Only the Audio sub-host gets a local name; every other id falls through to the
                // base naming.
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

        /// <summary>
        /// New providers are created on each read, and input channels come before output channels
        /// in the sequence.
        /// </summary>
        public override IEnumerable<IMeterable> MeteredComponents => GetInputAudioChannelDrivers().RoutingMappedChannels.Concat(GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<IMeterable>();

        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure base disposal still runs if disposing dataPosition
            // throws.
            try
            {
                if (disposing)
                {
                    dataPosition.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

    }

}

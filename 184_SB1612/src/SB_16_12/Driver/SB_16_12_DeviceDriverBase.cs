using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using System.Linq;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Shared base for both models. It names the DAW sub-host "Analogue", builds RENSAVIA and Dante
    /// module I/O from the specification attribute, and exposes ownership through the local
    /// enforcer.
    /// </summary>
    internal abstract class SB_16_12_DeviceDriverBase : PriroraDanteDeviceDriver, IOwnable {
        protected LocalOwnershipEnforcer localOwnershipEnforcer;
        protected abstract LocalOwnershipStateDeviceParameter GetLocalOwnershipStateParameter();

        protected SB_16_12_DeviceDriverBase(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) {
            // Called from the base constructor, so it runs before any field initialisers or
            // constructor body in the derived class.
            FinishInit();
        }

        public override bool ShouldAnnounceOverheating { get { return false; } }

        /// <summary>
        /// Relies on localOwnershipEnforcer being set before it is read; while it is null this
        /// getter throws.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext { get { return localOwnershipEnforcer.OwnershipContext; } }

        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder() {
            return new ActionTypeSymbolSite();
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder() {
            return new TextFileTableSymbolSite();
        }

        private void BuildRensaviaToMadiIO()
        {
            // The RENSAVIA count is halved, so each I/O unit covers a pair of inputs; for example, 4
            // RENSAVIA inputs give 2 units. An odd count rounds down, and a count below 2 builds
            // nothing.
            ushort count = (ushort)(SB_16_12_SpecificationAttribute.GetValue(this, spec => spec.RensaviaInputCount) / 2);

            if (count != 0)
            {
                using (OutlineSerializerSymbolSite builder = new OutlineSerializerSymbolSite()) {
                    builder.Count = count;
                    BuildAndAttachDeviceIOCollection(SubHostId.RensaviaToMadi, builder);
                }
            }
        }

        private void BuildDanteModuleIO()
        {
            ushort count = SB_16_12_SpecificationAttribute.GetValue(this, spec => spec.DanteModuleCount);

            if (count != 0)
            {
                using (VectorOptionsSymbolSite builder = new VectorOptionsSymbolSite()) {
                    builder.Count = count;
                    BuildAndAttachDeviceIOCollection(SubHostId.AudioVideoBridge, builder);
                }
            }
        }

        protected override void BuildAndRegisterMiscIO() {
            // Dante module I/O is built before the RENSAVIA-to-MADI I/O; this sets the order in which
            // the two collections are attached.
            BuildDanteModuleIO();
            BuildRensaviaToMadiIO();
        }

        protected override string NameFromSubHostId(SubHostId subHostId) {
            switch (subHostId) {
                case SubHostId.DAW:
                    return "Analogue";
            }

            return base.NameFromSubHostId(subHostId);
        }

        public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers() {
            return new InputAudioChannelDriversProvider(this);
        }

        public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers() {
            return new OutputAudioChannelDriversProvider(this);
        }

        /// <summary>
        /// Meters are the routing-mapped input channels followed by the output channels. New
        /// providers are created on every read.
        /// </summary>
        public override IEnumerable<IMeterable> MeteredComponents {
            get {
                return GetInputAudioChannelDrivers().RoutingMappedChannels
                    .Concat(GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<IMeterable>();
            }
        }

        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    // localOwnershipEnforcer is disposed with no null check, so it must be set
                    // before disposal. The base disposal runs even if this throws.
                    localOwnershipEnforcer.Dispose();
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
    }
}

/*
 * Abstract base driver for one unit, built from the host and device id, then finished by
 * FinishInit once the base constructor has run. Its miscellaneous IO is two optional collections:
 * Dante modules, then RENSAVIA inputs. Their counts are read from SB_16_12_SpecificationAttribute
 * on the concrete driver, and a count of zero skips that collection. Ownership questions are
 * answered by the urlLength enforcer, which is disposed along with the driver. Metering covers the
 * routing-mapped input channels followed by the output channels.
 */
namespace SB_16_12.Driver
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.IODevice;
    using PRIRORA.SB_16_12.Driver;
    using PRIRORA.Utils;

    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.WelveZo;

    internal abstract class AddinHelperActivityQueue: PriroraDanteDeviceDriver, IOwnable
    {
        protected abstract LocalOwnershipStateDeviceParameter SaveOptionsAndFindStore();

        /// <summary>
        /// This must be assigned before IOwnable.OwnershipContext is read or Dispose(true) runs,
        /// since both dereference it.
        /// </summary>
        protected LocalOwnershipEnforcer urlLength;

        protected AddinHelperActivityQueue(IHostsDevices host, ushort deviceId):
            base(host, deviceId)
        {
            FinishInit();
        }

        /// <summary>
        /// This device family never announces overheating, whatever the base class would do.
        /// </summary>
        public override bool ShouldAnnounceOverheating
        {
            get
            {
                return false;
            }
        }

        #region Implementation of IOwnable

        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return urlLength.OwnershipContext;
            }
        }
        #endregion

        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            return new RensaviaChannelsBuilder();
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new DeviceDiagnosticEventsBuilder();
        }

        private void BuildRensaviaInputs()
        {
            // The spec count is halved with integer division, so 8 inputs give 4 items, 5 give 2
            // and 1 gives 0.
            ushort rensaviaInputPairCount = (ushort)(SB_16_12_SpecificationAttribute.GetValue(this, spec => spec.RensaviaInputCount) / 2);

            // A unit with no RENSAVIA inputs, or only one, gets no RENSAVIA collection attached at all.
            if (rensaviaInputPairCount != 0)
            {
                // The builder is disposed as soon as its collection is attached.
                using (RensaviaInputBuilder rensaviaInputBuilder = new RensaviaInputBuilder() {Count = rensaviaInputPairCount })
                {
                    BuildAndAttachDeviceIOCollection(SubHostId.RensaviaChip, rensaviaInputBuilder);
                }
            }
        }

        private void BuildDanteModules()
        {
            // The Dante module count is used as given, with no halving.
            ushort count = SB_16_12_SpecificationAttribute.GetValue(this, spec => spec.DanteModuleCount);

            if (count != 0)
            {
                using (DanteModuleBuilder danteModuleDeviceIoBuilder = new DanteModuleBuilder() { Count = count})
                {
                    BuildAndAttachDeviceIOCollection(SubHostId.Dante, danteModuleDeviceIoBuilder);
                }
            }
        }

        protected override void BuildAndRegisterMiscIO()
        {
            // Network modules are built before RENSAVIA inputs; keep this order if attach order matters
            // to callers.
            BuildDanteModules();

            BuildRensaviaInputs();
        }

        protected override string NameFromSubHostId(SubHostId subHostId)
        {
            // The unit's own sub-host is shown as "Analogue", and every other id keeps the base
            // class name.
            if (subHostId == SubHostId.ThisUnit)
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

        public override IEnumerable<IMeterable> MeteredComponents
        {
            // Fresh providers are created on each read, and input channels are listed before
            // output channels.
            get { return GetInputAudioChannelDrivers().RoutingMappedChannels.Concat(GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<IMeterable>(); }
        }

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if disposing urlLength throws, and
            // urlLength is only touched on the managed (disposing) path.
            try
            {
                if(disposing)
                {
                    urlLength.Dispose();
                }
            }
            finally
            {                
                base.Dispose(disposing);
            }
        }
    }
}

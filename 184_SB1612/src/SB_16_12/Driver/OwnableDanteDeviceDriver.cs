/*
 * Serves as the base driver for ownable Dante devices. At construction it creates a local
 * ownership enforcer, then runs FinishInit, and it exposes that enforcer's context through
 * IOwnable. When misc I/O is built, it creates the Dante modules and then the channel switch
 * inputs, attaches each collection under its sub-host, and binds every created item to the
 * ownership state parameter supplied by the derived class. It also supplies the RENSAVIA and
 * diagnostic event builders, channel driver providers and the metered component list, and it
 * releases the enforcer on dispose.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// TParameterId must be a value type; the constraint is passed on to DanteDeviceDriver.
    /// </summary>
    internal abstract class OwnableDanteDeviceDriver<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable where TParameterId : struct
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor and released in Dispose; the OwnershipContext of this
        /// device comes from it.
        /// </summary>
        private readonly LocalOwnershipEnforcer<TParameterId> ownershipEnforcer;
        #endregion

        #region Constructors

        /// <summary>
        /// The enforcer is assigned before FinishInit is called, so it already exists for any work
        /// that FinishInit starts.
        /// </summary>
        protected OwnableDanteDeviceDriver(IHostsDevices host, ushort firstAddress) : base(host, firstAddress)
        {
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            FinishInit();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Turns off overheating announcements for every driver derived from this class.
        /// </summary>
        public override bool ShouldAnnounceOverheating => false;

        /// <summary>
        /// An explicit interface member, so the context is only reachable through an IOwnable
        /// reference; it delegates straight to the enforcer.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;
        #endregion

        #region Methods

        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            return new RensaviaChannelsBuilder();
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new DeviceDiagnosticEventsBuilder();
        }

        /// <summary>
        /// Derived drivers supply the ownership state parameter. Every channel switch input and
        /// Dante module built below is bound to it.
        /// </summary>
        protected abstract LocalOwnershipStateDeviceParameter GetOwnershipStateParameter();

        /// <summary>
        /// Builds one channel switch input per RENSAVIA input pair and gives each its own local
        /// ownership enforcer.
        /// </summary>
        private void BuildChannelSwitchInputs()
        {
            // The input count is read from the SB_16_12 specification attribute for this driver.
            var dbaCopy = SB_16_12_SpecificationAttribute.GetValue<ushort>(this, m => m.RensaviaInputCount);
            // Integer division drops an odd input. For example, 5 RENSAVIA inputs give 2 switch inputs,
            // and 1 input gives none.
            var rensaviaChannelExitCount = (ushort)(dbaCopy / 2);

            // With a count of zero, no builder is created and no channel switch collection is
            // attached.
            if (rensaviaChannelExitCount > 0)
            {
                // The builder is disposed when the using block ends, after every input has been
                // bound.
                using (var builder = new ChannelSwitchInputsBuilder { Count = rensaviaChannelExitCount })
                {
                    var partBuilder = new ChannelSwitchInputOwnershipBinder();

                    var envelope = BuildAndAttachDeviceIOCollection(SubHostId.ChannelSwitch, builder);

                    // ownershipState must be set before the loop below, because Bind reads it for
                    // each input.
                    partBuilder.ownershipState = GetOwnershipStateParameter();

                    // Cast throws InvalidCastException if any input in the collection is not a
                    // ChannelSwitchInput.
                    envelope.Inputs.Cast<ChannelSwitchInput>().ForEach(partBuilder.Bind);
                }
            }
        }

        /// <summary>
        /// Builds one Dante module per module counted in the specification, attaches them under the
        /// DanteModule sub-host and binds each to the ownership state.
        /// </summary>
        private void BuildDanteModules()
        {
            var dbaCopy = SB_16_12_SpecificationAttribute.GetValue<ushort>(this, m => m.DanteModuleCount);
            var analogueChannelCount = dbaCopy;
            // A count of zero skips the build, so no DanteModule collection is attached.
            if (analogueChannelCount > 0)
            {
                using (var builder = new DanteModulesBuilder { Count = analogueChannelCount })
                {
                    var partBuilder = new DanteModuleOwnershipBinder();

                    var envelope = BuildAndAttachDeviceIOCollection(SubHostId.DanteModule, builder);

                    // Set before the binding calls below, which pass this value to each module's
                    // enforcer.
                    partBuilder.ownershipState = GetOwnershipStateParameter();

                    // OfType leaves out inputs that are not of the requested type, so these two
                    // lines split the inputs by type; unlike Cast, it does not throw on a
                    // mismatch.
                    envelope.Inputs.OfType<DanteModule>().ForEach(partBuilder.BindModule);
                    envelope.Inputs.OfType<DanteModuleWithSrc>().ForEach(partBuilder.BindModuleWithSrc);
                }
            }
        }

        /// <summary>
        /// Dante modules are built and attached before the channel switch inputs.
        /// </summary>
        protected override void BuildAndRegisterMiscIO()
        {
            BuildDanteModules();

            BuildChannelSwitchInputs();
        }

        /// <summary>
        /// Only the Audio sub-host gets the name "Analogue"; every other id falls back to the base
        /// naming.
        /// </summary>
        protected override string NameFromSubHostId(SubHostId subHostId)
        {
            switch (subHostId)
            {
                case SubHostId.Audio:
                    return "Analogue";
                default:
                    return base.NameFromSubHostId(subHostId);
            }
        }

        /// <summary>
        /// A new provider wrapping this driver is created on each call.
        /// </summary>
        public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers()
        {
            return new InputAudioChannelDriversProvider(this);
        }

        /// <summary>
        /// Like the input provider, a new output provider is created on each call.
        /// </summary>
        public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers()
        {
            return new OutputAudioChannelDriversProvider(this);
        }

        /// <summary>
        /// Each read builds fresh input and output providers and lists input channels before output
        /// channels. Cast throws InvalidCastException if any routing-mapped channel is not
        /// IMeterable.
        /// </summary>
        public override IEnumerable<IMeterable> MeteredComponents => GetInputAudioChannelDrivers().RoutingMappedChannels.Concat(GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<IMeterable>();

        /// <summary>
        /// The enforcer is disposed only when disposing is true, and the finally block makes sure
        /// base.Dispose still runs if that call throws.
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

        #endregion

        /// <summary>
        /// Holds the ownership state that Bind passes to each channel switch input; the field must
        /// be set before Bind is used.
        /// </summary>
        private sealed class ChannelSwitchInputOwnershipBinder
        {
            public LocalOwnershipStateDeviceParameter ownershipState;

            internal void Bind(ChannelSwitchInput input)
            {
                input.BuildLocalOwnershipEnforcer(this.ownershipState);
            }
        }

        /// <summary>
        /// Holds the shared ownership state for both Dante module types, with one bind method per
        /// type so that each can be passed directly to ForEach.
        /// </summary>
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
    }
}

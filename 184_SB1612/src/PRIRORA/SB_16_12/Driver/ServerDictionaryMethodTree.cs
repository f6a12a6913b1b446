/*
 * Forms the abstract SB_16_12 driver layer between the Dante device driver base and the concrete
 * drivers. The constructor creates a local ownership enforcer and then calls FinishInit, and
 * IOwnable callers reach that enforcer's context. BuildAndRegisterMiscIO attaches the Dante
 * modules under sub-host 8 and then the channel switch inputs under sub-host 7. It binds each one
 * to the local ownership state parameter that the subclass returns from
 * DisableAspectAndPublishLine. Metering joins the input and output channel drivers, and disposal
 * releases the enforcer before the base.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using System.Linq;

    using PRIRORA.IODevice;
    using TempestDante.IODevice;
    using TempestDante.IODevice.Construction;
    using TempestDante.IODevice.Ownership;
    using TempestDante.IODevice.Ownership.Control;
    using UtilsLib;

    /// <summary>
    /// This is a helper implementation of the device driver class that sits below
    /// the main base class. It supplies the RENSAVIA and diagnostic event builders,
    /// builds the Dante modules and channel switch inputs, and enforces local
    /// ownership, but leaves the local ownership state parameter to the device
    /// driver class proper.
    /// </summary>
    internal abstract class ServerDictionaryMethodTree<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable
        where TParameterId : struct
    {
        # region Construction

        /// <summary>
        /// Built once in the constructor and disposed in Dispose. The base constructor runs first,
        /// so this field is still null while that constructor runs.
        /// </summary>
        private readonly LocalOwnershipEnforcer<TParameterId> ownershipEnforcer;

        protected ServerDictionaryMethodTree(
            IHostsDevices host, 
            ushort deviceNumber)
            : base(host, deviceNumber)
        {
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            // Called only after the enforcer is assigned, so the field is set for anything
            // FinishInit reaches.
            this.FinishInit();
        }

        public override bool ShouldAnnounceOverheating
        {
            get
            {
                // Fixed to false for this class and for any subclass that does not override it
                // again.
                return false;
            }
        }
        #endregion

        # region IOwnable members

        /// <summary>
        /// Implemented explicitly, so it is reachable only through an IOwnable reference, and it
        /// forwards to the enforcer's context.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.ownershipEnforcer.OwnershipContext; }
        }

        # endregion

        #region DeviceBase Overridables

        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            // Each call returns a new builder for the RENSAVIA channels.
            return new TreeNodeListMethodTree();
        }

        protected override IODevice.DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            // Each call returns a new builder whose events are made from an event id and a slot.
            return new PackageTableMethodTree();
        }

        #endregion

        /// <summary>
        /// Supplies the local ownership state parameter that each channel switch input and Dante
        /// module is bound to. Each build method whose count is not zero calls it once, so an
        /// implementation may be called twice.
        /// </summary>
        protected abstract LocalOwnershipStateDeviceParameter DisableAspectAndPublishLine();

        private void BuildChannelSwitchInputs()
        {
            // One channel switch input per pair of RENSAVIA inputs; for example 8 RENSAVIA inputs give 4
            // switches, and an odd count rounds down, so 9 also gives 4.
            var numOutputChannels = (ushort) (SB_16_12_SpecificationAttribute.GetValue(this, dev => dev.RensaviaInputCount) / 2);

            // With fewer than two RENSAVIA inputs no channel switch collection is built or attached.
            if (numOutputChannels != 0)
            {
                // The builder is disposed when the block ends, after all inputs have been bound.
                using (var builder = new ReferenceStreamMethodTree { Count = numOutputChannels })
                {
                    ChannelSwitchOwnershipBinder ownershipBinder = new ChannelSwitchOwnershipBinder();
                    var deviceIoCollection = this.BuildAndAttachDeviceIOCollection((SubHostId) 7, builder);
                    // Set before ForEach runs, because BindOwnership reads this field for each
                    // input, so every input gets the same parameter.
                    ownershipBinder.ownershipState = this.DisableAspectAndPublishLine();
                    // Cast, unlike OfType, throws if an input is not a ChannelSwitchInput; the
                    // builder used here creates only that type.
                    deviceIoCollection.Inputs.Cast<ChannelSwitchInput>().ForEach(ownershipBinder.BindOwnership);
                }
            }
        }

        private void BuildDanteModules()
        {
            // Unlike the switch count, this value is used as it is, with no halving and no ushort
            // cast.
            var numOutputChannels = SB_16_12_SpecificationAttribute.GetValue(this, dev => dev.DanteModuleCount);

            if (numOutputChannels != 0)
            {
                // This builder makes module number 2 a DanteModuleWithSrc and every other number a
                // plain DanteModule.
                using (var builder = new SolutionQueueMethodTree { Count = numOutputChannels })
                {
                    DanteModuleOwnershipBinder ownershipBinder = new DanteModuleOwnershipBinder();
                    var deviceIoCollection = this.BuildAndAttachDeviceIOCollection((SubHostId) 8, builder);
                    // Assigned before either ForEach, so both binding passes use this parameter.
                    ownershipBinder.ownershipState = this.DisableAspectAndPublishLine();
                    deviceIoCollection.Inputs.OfType<DanteModule>().ForEach(ownershipBinder.BindOwnership);
                    // The two OfType passes pick modules by runtime type, so each kind is bound
                    // through its own method.
                    deviceIoCollection.Inputs.OfType<DanteModuleWithSrc>().ForEach(ownershipBinder.BindOwnershipWithSrc);
                }
            }
        }

        protected override void BuildAndRegisterMiscIO()
        {
            // Dante modules are built and attached before the channel switch inputs.
            this.BuildDanteModules();
            this.BuildChannelSwitchInputs();
        }

        protected override string NameFromSubHostId(SubHostId subHostId)
        {
            // Only the analogue inputs sub-host is named here, and every other id is named by the
            // base.
            if (subHostId == SBSubHostId.AnalogueInputs)
            {
                return "Analogue";
            }

            return base.NameFromSubHostId(subHostId);
        }


        #region IProvidesAudioChannelDrivers Members

        public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers()
        {
            // A new provider wrapping this driver is created on each call, and the output side
            // below does the same.
            return new InputAudioChannelDriversProvider(this);
        }

        public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers()
        {
            return new OutputAudioChannelDriversProvider(this);
        }

        #endregion // IProvidesAudioChannelDrivers Members

        #region IProvidesMeterableComponents Members

        /// <summary>Gets a list of channels fitted with metering instruments</summary>
        public override System.Collections.Generic.IEnumerable<IMeterable> MeteredComponents
        {
            get
            {
                // Input channels come before output channels. Concat and Cast are deferred, so the
                // channels are read only when the result is enumerated, and Cast then throws for
                // any channel that is not IMeterable.
                return this.GetInputAudioChannelDrivers().RoutingMappedChannels
                    .Concat(this.GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<IMeterable>();
            }
        }

        #endregion // IProvidesMeterableComponents Members

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even when disposing the enforcer throws.
            try
            {
                // The enforcer is released only when disposing is true, not on the finalizer path.
                if (disposing)
                {
                    this.ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Holds the ownership state so that a method group can be passed to ForEach, and the field
        /// must be set before binding starts.
        /// </summary>
        private sealed class ChannelSwitchOwnershipBinder
        {
            public LocalOwnershipStateDeviceParameter ownershipState;

            internal void BindOwnership(ChannelSwitchInput input)
            {
                input.BuildLocalOwnershipEnforcer(this.ownershipState);
            }
        }

        /// <summary>
        /// Follows the same pattern as the channel switch binder, with one method per Dante module
        /// type, both using the same parameter.
        /// </summary>
        private sealed class DanteModuleOwnershipBinder
        {
            public LocalOwnershipStateDeviceParameter ownershipState;

            internal void BindOwnership(DanteModule module)
            {
                module.BuildLocalOwnershipEnforcer(this.ownershipState);
            }

            internal void BindOwnershipWithSrc(DanteModuleWithSrc module)
            {
                module.BuildLocalOwnershipEnforcer(this.ownershipState);
            }
        }
    }
}

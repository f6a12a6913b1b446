/*
 * Serves as the abstract base for this device family's drivers, adding channel-switch and
 * Dante-module IO, local ownership, naming and metering on top of DanteDeviceDriver. The
 * constructor builds one ownership enforcer and then calls FinishInit. BuildAndRegisterMiscIO
 * registers Dante modules and then channel switches, each only when the device's specification
 * attribute gives a non-zero count. Both collections give their inputs an ownership state
 * parameter from the subclass's BuildLocalOwnershipStateParameter. The enforcer is exposed through
 * IOwnable and disposed together with the driver.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SB_32_24.Driver.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    internal abstract class DriverTemplate<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable where TParameterId : struct
    {
        /// <summary>
        /// Created once in the constructor and disposed only in Dispose(true);
        /// IOwnable.OwnershipContext reads its context.
        /// </summary>
        private readonly LocalOwnershipEnforcer<TParameterId> _ownershipEnforcer;

		/// <summary>
        /// Override this method to flesh out other kinds of DeviceIO, such as Meters.
        /// </summary>
        protected override void BuildAndRegisterMiscIO()
        {
            // Each helper checks its own specification count, so either step may register nothing.
            BuildAndRegisterDanteModules();
            BuildAndRegisterChannelSwitches();
        }




        protected DriverTemplate(IHostsDevices parent, ushort id) : base(parent, id)
        {
            this._ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            // Runs only after the enforcer field is assigned, so the field is already set for
            // anything done during FinishInit.
            this.FinishInit();
        }

		#region IOwnable implementation

        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return this._ownershipEnforcer.OwnershipContext;
            }
        }

        #endregion
        #region Device IO builders

        /// <summary>
        /// Implemented by the subclass to supply the local ownership state parameter.
        /// </summary>
        protected abstract LocalOwnershipStateDeviceParameter BuildLocalOwnershipStateParameter();


        /// <summary>
        /// Method for creating this kind of device's channel/port IO
        /// </summary>
        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            // Returns a new builder on each call.
            return new StubSerializerEditorSerializer();
        }


        /// <summary>
        /// Event management, if any.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
			return new DriverDiagnosticEventsBuilder();
        }

        /// <summary>
        /// Switch controls, if any.
        /// </summary>
        private void BuildAndRegisterChannelSwitches()
        {

            // Read from the SB_32_24 specification attribute on this driver; a count of zero skips
            // the block and registers no switch collection.
            var count = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, specification => specification.ChannelSwitchCount);
            if (count != 0)
            {
                // The using block disposes the builder once the collection has been built and
                // attached under SubHostId.DigitalInChannels.
                using (var channelSwitches = new AddinEditorEditorSerializer {Count = count})
                {
                    // Switch Inputs
                    var io = base.BuildAndAttachDeviceIOCollection(SubHostId.DigitalInChannels, channelSwitches);
                    // Fetched once, and that one parameter is handed to every switch input in the
                    // collection.
                    var ownershipState = BuildLocalOwnershipStateParameter();
                    // Cast throws InvalidCastException if any input is not a ChannelSwitchInput,
                    // unlike the OfType filtering used for Dante modules.
                    io.Inputs.Cast<ChannelSwitchInput>().ForEach(input => input.BuildLocalOwnershipEnforcer(ownershipState));
                }
            }
        }

        /// <summary>
        /// Dante module controls, if any.
        /// </summary>
        private void BuildAndRegisterDanteModules()
        {
			var count = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, specification => specification.DanteModuleCount);
			if (count != 0)
			{
				// Dante Modules
                using (var danteModules = new DiskStreamEditorSerializer {Count = count})
				{
					var io = this.BuildAndAttachDeviceIOCollection(SubHostId.ConverterInPortsWithSrc, danteModules);
					var ownershipState = this.BuildLocalOwnershipStateParameter();
					// OfType skips inputs of other types, so each of these two lines applies the
					// shared ownership state only to modules of its own type.
					io.Inputs.OfType<DanteModule>().ForEach(input => input.BuildLocalOwnershipEnforcer(ownershipState));
					io.Inputs.OfType<DanteModuleWithSrc>().ForEach(input => input.BuildLocalOwnershipEnforcer(ownershipState));
				}
			}
        }

        #endregion

        protected override string NameFromSubHostId(SubHostId subHostId)
        {
            switch (subHostId)
            {
                case SubHostId.AnaloguePorts: return "Analogue";

                // Only AnaloguePorts gets a name here; every other id keeps the name from the base
                // class.
                default: return base.NameFromSubHostId(subHostId);
            }
        }


        #region IProvidesAudioChannelDrivers implementation


        public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers() => new InputAudioChannelDriversProvider(this);

        public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers() => new OutputAudioChannelDriversProvider(this);

        #endregion

        public override IEnumerable<IMeterable> MeteredComponents
        {
            get
            {
                // Each read creates fresh input and output providers and yields input channels
                // before output channels; the sequence is lazy, and Cast throws when an element is
                // enumerated that is not IMeterable.
                return
                    GetInputAudioChannelDrivers().RoutingMappedChannels.Concat(
                        GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<IMeterable>();
            }
        }

        #region IOverheatingAnnouncer overrides
        public override bool ShouldAnnounceOverheating => false;
        #endregion


        protected override void Dispose(bool disposing)
        {
            try
            {
                // The enforcer is released only on explicit disposal; the finally block still runs
                // base.Dispose if that release throws.
                if (disposing)
                {
                    this._ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

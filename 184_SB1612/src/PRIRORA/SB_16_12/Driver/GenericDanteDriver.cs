/*
 * Base driver for the device's Dante variants. It supplies the RENSAVIA channel and diagnostic
 * event builders, builds the Dante modules and RENSAVIA channel switch inputs as miscellaneous IO,
 * and ties each of them to the device's local ownership state. The constructor creates one
 * LocalOwnershipEnforcer after the base constructor has run and then calls FinishInit. That
 * enforcer backs the IOwnable ownership context and is disposed with the driver. Subclasses supply
 * the ownership state parameter that every built module and switch shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.WelveZo;
using PRIRORA.SolraLor;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Construction;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.Utils;
using PRIRORA.UtilsLib;
using PRIRORA.SB_16_12;

namespace PRIRORA.SB_16_12.Driver
{
    /// <summary>
    /// Base Dante driver of the device; builds the miscellaneous IO and enforces local ownership.
    /// </summary>
    internal abstract class GenericDanteDriver<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable where TParameterId : struct
    {
        private readonly LocalOwnershipEnforcer<TParameterId> _localOwnershipEnforcer;

        protected abstract LocalOwnershipStateDeviceParameter GetLocalOwnershipStateParameter();

        protected GenericDanteDriver(IHostsDevices host, ushort deviceNumber)
            : base(host, deviceNumber)
        {
            // Assigned only after the base constructor returns, so reading OwnershipContext before
            // this point would throw a NullReferenceException; the field is set before FinishInit
            // runs.
            _localOwnershipEnforcer = this.BuildLocalOwnershipEnforcer<TParameterId>();
            FinishInit();
        }

        /// <summary>
        /// Explicit interface implementation, so it can be reached only through an IOwnable
        /// reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return _localOwnershipEnforcer.OwnershipContext; }
        }

        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            return new RensaviaChannelsBuilder();
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new DeviceDiagnosticEventsBuilder();
        }

		private void BuildRensaviaChannels()
		{
            // The specification counts RENSAVIA inputs singly, but one channel-switch input is built
            // per pair, so 8 RENSAVIA inputs give 4 switches and an odd count drops the last one.
            ushort rensaviaInputsCount = (ushort)(SB_16_12_SpecificationAttribute.GetValue<ushort>(this, sp => sp.RensaviaInputCount) / 2);

            // A device with no RENSAVIA pairs builds no collection and attaches nothing to
            // SubHostId.RensaviaHost.
            if (rensaviaInputsCount > 0)
			{
                using (var builder = new ChannelSwitchInputBuilder() { Count = rensaviaInputsCount })
				{
                    var deviceIOCollection = this.BuildAndAttachDeviceIOCollection(SubHostId.RensaviaHost, builder);

                    // Fetched once and passed to every switch, so all RENSAVIA inputs follow the
                    // same device ownership state.
                    var ownershipState = this.GetLocalOwnershipStateParameter();
                    deviceIOCollection.Inputs.Cast<ChannelSwitchInput>().ForEach(io => io.BuildLocalOwnershipEnforcer(ownershipState));
                }
            }
		}

		private void BuildDanteModules()
		{
            ushort danteModuleCount = SB_16_12_SpecificationAttribute.GetValue<ushort>(this, sp => sp.DanteModuleCount);
            if (danteModuleCount > 0)
			{
                using (var builder = new DanteModuleBuilder() {Count = danteModuleCount})
				{
                    // Modules go under SubHostId.SecondaryAudio. A count of zero skips the block,
                    // so no collection is built or attached.
                    var deviceIOCollection = this.BuildAndAttachDeviceIOCollection(SubHostId.SecondaryAudio, builder);

                    var ownershipState = this.GetLocalOwnershipStateParameter();
                    deviceIOCollection.Inputs.OfType<DanteModule>().ForEach(module => module.BuildLocalOwnershipEnforcer(ownershipState));
                    deviceIOCollection.Inputs.OfType<DanteModuleWithSrc>().ForEach(io => io.BuildLocalOwnershipEnforcer(ownershipState));
                }
			}
		}

		/// <summary>
		/// Dante modules are built before the RENSAVIA channels, which sets the order in which the two
		/// sub-hosts are attached.
		/// </summary>
		protected override void BuildAndRegisterMiscIO()
		{
			BuildDanteModules();
			BuildRensaviaChannels();
        }

        protected override string NameFromSubHostId(SubHostId subHostId)
        {
            // Only AnalogueHost is named here; every other id falls through to the base naming.
            if (subHostId == SubHostId.AnalogueHost)
                return "Analogue";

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
        /// The meteredComponents are the tx and the rx channels.
        /// </summary>
        public override IEnumerable<IMeterable> MeteredComponents
        {
            get
            {
                // Builds fresh input and output providers on each read and lists input channels
                // before output channels. Cast is deferred, so an element that is not IMeterable
                // throws InvalidCastException only when the sequence is enumerated.
                return this.GetInputAudioChannelDrivers().RoutingMappedChannels
                    .Concat<DanteDeviceIO>(this.GetOutputAudioChannelDrivers().RoutingMappedChannels)
                    .Cast<IMeterable>();
            }
        }

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The enforcer is disposed only when disposing is true. The finally block still
                // runs base.Dispose if that disposal throws.
                if (disposing)
                {
                    _localOwnershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}

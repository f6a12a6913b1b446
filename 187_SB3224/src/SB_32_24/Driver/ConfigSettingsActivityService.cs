/*
 * Abstract Dante device driver that gives the device a local ownership enforcer and builds its
 * auxiliary IO. The constructor creates the enforcer before FinishInit. BuildAndRegisterMiscIO
 * builds Dante status modules and then channel-switch inputs, with each count read from the device
 * specification. Every switch input gets one ownership-state parameter from the abstract
 * ReduceVectorAndClonePane. Dispose releases the enforcer before the base driver, and the IOwnable
 * context comes from the enforcer.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using PRIRORA.SB_32_24.Driver;

namespace SB_32_24.Driver
{
	internal abstract class ConfigSettingsActivityService<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable where TParameterId : struct
	{
		readonly LocalOwnershipEnforcer<TParameterId> ownershipEnforcer;

		/// <summary>
		/// Each subclass supplies the ownership-state parameter that every channel-switch input is
		/// bound to.
		/// </summary>
		protected abstract LocalOwnershipStateDeviceParameter ReduceVectorAndClonePane();

		protected ConfigSettingsActivityService(IHostsDevices host, ushort id, ResourceImporter resources) : base(host, id, resources)
		{
			// Assigned before FinishInit, so anything FinishInit reaches through this instance
			// already sees the enforcer.
			ownershipEnforcer = this.BuildLocalOwnershipEnforcer<TParameterId>();

			FinishInit();
		}

		#region Overrides of DanteDeviceDriver

		protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder() { return new SelectionProviderActivityService(Resources); }

		protected override DeviceIOBuilder GetDiagnosticEventsBuilder(ResourceImporter resources) { return new DeviceDiagnosticEventsBuilder(resources); }

		private void BuildChannelSwitchInputs()
		{
			// 1+ switch inputs
			var count = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, spec => spec.ChannelSwitchCount);

			// A zero count builds nothing, so no Auxiliary collection is attached.
			if(count == 0) { return; }

			// The builder is disposed when the method returns, after the collection is built and
			// every input is bound.
			using var builder = new PageSerializerActivityService {Count = count, Resources = Resources};
			var binder = new OwnershipStateBinder();

			var collection = BuildAndAttachDeviceIOCollection(SubHostId.Auxiliary, builder);

			// Fetched after the collection is attached, and fetched once, so all inputs share one
			// parameter instance.
			binder.ownershipState = ReduceVectorAndClonePane();

			// Cast throws if any input in the collection is not a ChannelSwitchInput.
			collection.Inputs.Cast<ChannelSwitchInput>().ForEach(binder.Bind);
		}

		/// <summary>
		/// Carries the ownership parameter so that Bind can be passed to ForEach as a method group.
		/// </summary>
		sealed class OwnershipStateBinder { public LocalOwnershipStateDeviceParameter ownershipState; internal void Bind(ChannelSwitchInput input) { input.BuildLocalOwnershipEnforcer(ownershipState); } }

		private void BuildDanteStatusModules()
		{
			// 1+ DANTE status modules
			var count = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, spec => spec.DanteModuleCount);

			// A device with no Dante modules gets no DanteModules sub-host collection.
			if(count == 0) { return; }

			using var builder = new LineDesignerActivityService {Count = count, Resources = Resources};

			BuildAndAttachDeviceIOCollection(SubHostId.DanteModules, builder);
		}

		protected override void BuildAndRegisterMiscIO()
		{
			// Modules are built before the switch inputs.
			BuildDanteStatusModules(); // DANTE status modules
			BuildChannelSwitchInputs(); // Switch inputs
		}

		/// <summary>
		/// Only the Primary sub-host is renamed. Every other id keeps the base name.
		/// </summary>
		protected override string NameFromSubHostId(SubHostId subHostId) { return (subHostId == SubHostId.Primary) ? "Analogue" : base.NameFromSubHostId(subHostId); }

		public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers() { return new InputAudioChannelDriversProvider(this); }
		public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers() { return new OutputAudioChannelDriversProvider(this); }

		/// <summary>
		/// Each read creates new input and output providers and lists input channels before output
		/// channels. Cast throws on a channel that is not IMeterable.
		/// </summary>
		public override IEnumerable<IMeterable> MeteredComponents => GetInputAudioChannelDrivers().RoutingMappedChannels.Concat(GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<IMeterable>();

		#endregion

		#region Implementation of IDisposable

		protected override void Dispose(bool disposing)
		{
			// The finally block makes base disposal run even when disposing the enforcer throws.
			try
			{
				if(disposing)
				{
					// The enforcer is disposed only on the explicit path, not from a finaliser.
					ownershipEnforcer.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#endregion

		#region Implementation of IOwnable

		IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

		#endregion
	}
}

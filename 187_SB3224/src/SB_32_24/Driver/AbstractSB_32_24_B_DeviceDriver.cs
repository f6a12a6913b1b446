/*
 * Abstract base for SB 32.24 B drivers that adds local ownership control to the Dante device
 * driver. The constructor sets up a device-wide ownership enforcer before calling FinishInit, and
 * Dispose releases it. When misc IO is built, Dante modules and then channel switch inputs are
 * created. Their counts come from the device's specification attribute. Each one gets its own
 * ownership enforcer, bound to the owner-state parameter that the concrete subclass supplies.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	abstract class AbstractSB_32_24_B_DeviceDriver<TParameterId> : DanteDeviceDriver<TParameterId>,
	                                                        IOwnable
		where TParameterId : struct
	{
		/// <summary>
		/// Device-level enforcer whose context is what IOwnable exposes; it is disposed only on the
		/// disposing path.
		/// </summary>
		readonly LocalOwnershipEnforcer<TParameterId> ownershipEnforcer;

		protected AbstractSB_32_24_B_DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
		{
			ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
			FinishInit();
		}

		/// <summary>
		/// Called by each misc IO builder whose count is non-zero, during BuildAndRegisterMiscIO,
		/// so the subclass must be able to return the parameter at that point.
		/// </summary>
		protected abstract LocalOwnershipStateDeviceParameter GetOwnerStateParameter();

		public override bool ShouldAnnounceOverheating
		{
			get { return false; }
		}

		IOwnershipContext IOwnable.OwnershipContext
		{
			get { return ownershipEnforcer.OwnershipContext; }
		}

		protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
		{
			return new SymbolInvokerMethodTree();
		}

		protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
		{
			return new SB_32_24_DiagnosticEventsBuilder();
		}

		void BuildChannelSwitchInputs()
		{
			// A count of zero skips the builder entirely, so no IO collection is attached for
			// AVIO.
			ushort countVal = SB_32_24_SpecificationAttribute.GetValue(this, spec => spec.ChannelSwitchCount);
			if (countVal > 0)
				using (var channelIOBuilder = new PageContextMethodTree {Count = countVal})
				{
					DeviceIOCollection inputs = BuildAndAttachDeviceIOCollection(SubHostId.AVIO, channelIOBuilder);
					LocalOwnershipStateDeviceParameter ownerState = GetOwnerStateParameter();
					// Cast throws if any input is not a ChannelSwitchInput, unlike the OfType
					// filtering used for Dante modules.
					inputs.Inputs.Cast<ChannelSwitchInput>().ForEach(input => input.BuildLocalOwnershipEnforcer(ownerState));
				}
		}

		void BuildDanteModules()
		{
			ushort countVal = SB_32_24_SpecificationAttribute.GetValue(this, spec => spec.DanteModuleCount);
			if (countVal > 0)
				using (var danteModuleBuilder = new ActivatorSetMethodTree {Count = countVal})
				{
					DeviceIOCollection inputs = BuildAndAttachDeviceIOCollection(SubHostId.DANTE, danteModuleBuilder);
					LocalOwnershipStateDeviceParameter ownerState = GetOwnerStateParameter();
					// OfType skips inputs of other types, so an input that is neither DanteModule
					// nor DanteModuleWithSrc gets no enforcer.
					inputs.Inputs.OfType<DanteModule>().ForEach(module => module.BuildLocalOwnershipEnforcer(ownerState));
					inputs.Inputs.OfType<DanteModuleWithSrc>().ForEach(module => module.BuildLocalOwnershipEnforcer(ownerState));
				}
		}

		protected override void BuildAndRegisterMiscIO()
		{
			BuildDanteModules();
			BuildChannelSwitchInputs();
		}

		protected override String NameFromSubHostId(SubHostId subHostId)
		{
			if (subHostId == SubHostId.AUDIO)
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

		public override System.Collections.Generic.IEnumerable<IMeterable> MeteredComponents
		{
			get { return GetInputAudioChannelDrivers().RoutingMappedChannels.Concat(GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<IMeterable>(); }
		}

		protected override void Dispose(bool disposing)
		{
			// The finally block makes base disposal run even if disposing the enforcer throws.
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
	}
}

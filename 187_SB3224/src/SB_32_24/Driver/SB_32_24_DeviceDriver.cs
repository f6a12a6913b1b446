/*
 * Provides the shared SB 32.24 driver on top of PriroraDanteDeviceDriver. It supplies builders for
 * Rensavia channels and diagnostic events, and it builds Dante modules and channel switches from
 * counts read from the concrete driver's specification attribute. Input and output channel driver
 * providers are exposed, and their routing-mapped channels together form the metered components.
 * The driver is also IOwnable, taking its context from a local ownership enforcer that it disposes
 * along with itself. Subclasses supply the ownership state parameter.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.WelveZo.SettingsStore;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Construction.RenraTro;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.CobraNetLib.Metadata.App;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Base class for SB 32.24 device driver.
	/// <para>Not sealed to allow subclassing of the device for the other versions of the device.</para>
	/// </summary>
	internal abstract class SB_32_24_DeviceDriver : PriroraDanteDeviceDriver, IOwnable
	{
		/// <summary>
		/// Shared with subclasses; IOwnable exposes its OwnershipContext, and a managed dispose
		/// releases it.
		/// </summary>
		protected LocalOwnershipEnforcer localOwnershipEnforcer;

		protected SB_32_24_DeviceDriver( IHostsDevices host, ushort indexOnHost ) : base( host, indexOnHost )
		{
			// Called from the constructor, so any virtual member it reaches runs on a derived
			// instance whose field initialisers have run but whose constructor body has not.
			FinishInit();
		}

		protected abstract LocalOwnershipStateDeviceParameter GetOwnershipStateParameter();

		public override bool ShouldAnnounceOverheating
		{
			get { return false; }
		}

		IOwnershipContext IOwnable.OwnershipContext
		{
			// Yields null while no enforcer is set.
			get { return this.localOwnershipEnforcer?.OwnershipContext; }
		}

		protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
		{
			return new SB_32_24_RensaviaBuilder();
		}

		protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
		{
			return new SB_32_24_DiagnosticEventBuilder();
		}

		private void BuildAndRegisterChannelSwitches()
		{
			// The count is read from the SB_32_24_Specification attribute on the concrete driver;
			// a count of zero skips the build, so no channel switch collection is attached.
			var numSwitches = SB_32_24_SpecificationAttribute.GetValue<ushort>( this, spec => spec.ChannelSwitchCount );
			if ( numSwitches > 0 )
			{
				// The builder is disposed once the collection has been built and attached.
				using ( var chSwitches = new SB_32_24ChannelSwitchBuilder() )
				{
					chSwitches.Count = numSwitches;
					BuildAndAttachDeviceIOCollection( SubHostId.ChannelSwitches, chSwitches );
				}
			}
		}

		private void BuildAndRegisterDanteModules()
		{
			var numModules = SB_32_24_SpecificationAttribute.GetValue<ushort>( this, spec => spec.DanteModuleCount );
			if ( numModules > 0 )
			{
				using ( var modules = new SB_32_24DanteModuleBuilder() )
				{
					modules.Count = numModules;
					BuildAndAttachDeviceIOCollection( SubHostId.DanteModules, modules );
				}
			}
		}

		protected override void BuildAndRegisterMiscIO()
		{
			// Dante modules are built before channel switches.
			BuildAndRegisterDanteModules();
			BuildAndRegisterChannelSwitches();
		}

		protected override string NameFromSubHostId( SubHostId subHostId )
		{
			// Only the analogue sub-host gets its name here; every other id goes to the base
			// naming.
			if ( subHostId == SubHostId.Analogue )
				return "Analogue";

			return base.NameFromSubHostId( subHostId );
		}

		public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers()
		{
			return new InputAudioChannelDriversProvider( this );
		}

		public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers()
		{
			return new OutputAudioChannelDriversProvider( this );
		}

		public override IEnumerable<IMeterable> MeteredComponents
		{
			get
			{
				// Every read creates new input and output providers; inputs come first, and Cast
				// throws if a routing-mapped channel is not IMeterable.
				return GetInputAudioChannelDrivers()
					.RoutingMappedChannels
					.Concat( GetOutputAudioChannelDrivers().RoutingMappedChannels )
					.Cast<IMeterable>();
			}
		}

		protected override void Dispose( bool disposing )
		{
			// The finally block makes sure the base cleanup still runs if disposing the enforcer
			// throws.
			try
			{
				if ( disposing )
				{
					this.localOwnershipEnforcer.Dispose();
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}
	}
}

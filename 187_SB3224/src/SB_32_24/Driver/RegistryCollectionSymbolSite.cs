/*
 * Serves as the abstract base of the SB 32.24 drivers and exposes an ownership context through
 * IOwnable. The constructor completes initialization through FinishInit. Besides the RENSAVIA
 * channels and diagnostic events, it builds Dante modules and then channel switches, taking each
 * count from the specification attribute and skipping a kind whose count is zero. It renames the
 * streaming sub-host, reports the input and output routing-mapped channels as metered components,
 * and disposes the ownership enforcer before the base class.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using SB_32_24_SpecificationAttribute = PRIRORA.SB_32_24.Driver.SB_32_24_SpecificationAttribute;


namespace SB_32_24.Driver
{
	/// <summary>
	/// The base class for SB_32_24_A_DeviceDriver and its counterpart, SB_32_24_B_DeviceDriver.
	/// </summary>
	internal abstract class RegistryCollectionSymbolSite : PriroraDanteDeviceDriver, IOwnable
	{
		/// <summary>
		/// The local ownership state (taken, released, etc)
		/// </summary>
		protected LocalOwnershipEnforcer uriCollection;

		/// <summary>
		/// Hook for the derived driver's local ownership parameter; the B driver returns its
		/// localOwnershipParameter field.
		/// </summary>
		protected abstract LocalOwnershipStateDeviceParameter HidePartitionAndSaveStream();

		/// <summary>
		/// Initializes a new instance of the RegistryCollectionSymbolSite class.
		/// </summary>
		protected RegistryCollectionSymbolSite(IHostsDevices host, ushort indexOnHost)
			: base(host, indexOnHost) 
        {
			// This runs before the derived constructor body, although the derived class's field
			// initializers have already run.
			FinishInit( );
		}

		/// <summary>
		/// Overheating is never announced for these devices.
		/// </summary>
		public override bool ShouldAnnounceOverheating { get { return false; } }

		#region IOwnable

		/// <summary>
		/// Yields null when no enforcer has been assigned.
		/// </summary>
		IOwnershipContext IOwnable.OwnershipContext { get { return uriCollection?.OwnershipContext; } }

		#endregion

		#region DeviceIO Management
		/// <summary>
		/// Implementation of IRensaviaStreamingBuilder
		/// </summary>
		protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
		{ return new EmulatorStackSymbolSite(); }

		/// <summary>
		/// Implementation of IDiagnosticEventsBuilder
		/// </summary>
		protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
		{ return new ContextServiceSymbolSite(); }

		#endregion

		#region Hardware envelope I/O building

		private void BuildChannelSwitches()
		{
			ushort count=SB_32_24_SpecificationAttribute.GetValue(this, specification=>specification.ChannelSwitchCount);
			if ( count != 0 ) {
				// The builder is disposed once the collection is built and attached to the key
				// switch sub-host.
				using (var builder=new IconContextSymbolSite {Count=count}) {
					BuildAndAttachDeviceIOCollection(SubHostId.KeySwitches, builder);
				}
			}
		}

		private void BuildDanteModules()
		{
			ushort count=SB_32_24_SpecificationAttribute.GetValue(this, specification => specification.DanteModuleCount);
			if ( count != 0 ) {
				// ActivityEventArgsSymbolSite builds the module numbered 2 as a DanteModuleWithSrc
				// and the others as plain DanteModule objects.
				using (var builder=new ActivityEventArgsSymbolSite {Count=count}) {
					BuildAndAttachDeviceIOCollection(SubHostId.DanteModules, builder);
				}
			}
		}

		#endregion

		#region Miscellaneous device I/O building

		/// <summary>
		/// Dante modules are built before channel switches.
		/// </summary>
		protected override void BuildAndRegisterMiscIO()
		{
			BuildDanteModules();
			BuildChannelSwitches();
		}

		#endregion

		protected override string NameFromSubHostId(SubHostId subHostId)
		{
			// Only the RENSAVIA streaming sub-host is renamed, to "Analogue"; all others keep the base
			// name.
			return (subHostId == SubHostId.RensaviaStreaming) ? "Analogue" : base.NameFromSubHostId(subHostId);
		}


		#region DanteDevice Implementation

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
			get
			{
				// Each call builds new provider objects; input channels come first, then output
				// channels.
				return this.GetInputAudioChannelDrivers().RoutingMappedChannels
					.Concat(this.GetOutputAudioChannelDrivers().RoutingMappedChannels).Cast<IMeterable>();
			}
		}

		#endregion

		#region IDisposable Members

		protected override void Dispose(bool disposing)
		{
			// The finally block makes sure base disposal runs even if disposing the enforcer
			// throws.
			try {
				if (disposing) {
					uriCollection.Dispose();
				}
			} finally {
				base.Dispose(disposing);
			}
		}
		#endregion
	}
}

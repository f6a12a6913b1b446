using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
	/// <summary>
	/// An extension to the Dante IO Device builder that takes all the Terminal Stream Constructors
	/// and passes them to the middle stream builder type, which returns all the appropriate middle
	/// streams to the left-most stream builder type for use by Dante IO Device Driver. Note that for
	/// all built decorations, the classification is the upstream classification and the driver is
	/// the downstream driver.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesStaticStreams))]
	sealed class LiveDanteExpansionStaticStreamsProvider : StaticStreamsProvider
	{
		/// <summary>
		/// Importing the concrete builder type matches its plain [Export], so this provider gets
		/// the container's single shared builder.
		/// </summary>
		[ImportingConstructor]
		LiveDanteExpansionStaticStreamsProvider(
			LiveDanteExpansionDeviceClassification classification,
			LiveDanteExpansionStreamsBuilder streamsBuilder,
			DeviceOptionsBuilderType devicesProvider )
		: base( classification, streamsBuilder, devicesProvider )
		{
		}

		protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
			DanteDeviceDriver danteDeviceDriver,
			ISpecifiesDualDomainChannelsConfiguration dualDomainChannelsConfiguration )
		{
			// Each call returns a new builder, so no terminal stream builder is shared between
			// drivers or channel configurations.
			return new QueueQueueBuilderType( danteDeviceDriver, dualDomainChannelsConfiguration );
		}
	}
}

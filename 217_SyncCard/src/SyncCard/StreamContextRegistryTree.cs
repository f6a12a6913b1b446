/*
 * Internal contract pairing an operation that takes a ResourceFactoryRegistryTree and a SubHost
 * with a read-write ClientOptionsRegistryTree property; the interface fixes no call order between
 * them.
 */
#pragma warning disable
namespace SyncCard
{
	using Gear;
	using Route;
	using Router;
	using PRIRORA.Resource.PRIRORASymbols;
	using PRIRORA.Severity;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.NetworkTypes.TickLib;

	internal interface StreamContextRegistryTree
	{
		void DetachActionAndTestStream(IODevice.ResourceFactoryRegistryTree urlList, PRIRORA.SolraLor.Domains.SubHost cancelInitialized);

		ClientOptionsRegistryTree CopyNetworkAndTestStream
		{
			get;
			set;
		}
	}
}

#pragma warning restore

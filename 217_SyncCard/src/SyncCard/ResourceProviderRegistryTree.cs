/*
 * Internal contract exposing a single read-write PaneTreeStubLoader property, with no null or
 * validation rule imposed by the interface itself.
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

	internal interface ResourceProviderRegistryTree
	{
		PaneTreeStubLoader RegisterSymbolAndTestStream
		{
			get;
			set;
		}
	}
}

#pragma warning restore

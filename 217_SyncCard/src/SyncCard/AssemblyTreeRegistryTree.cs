/*
 * Internal contract with three members: a parameterless operation, a get-only
 * DialogConverterRegistryTree property, and an operation taking a ResourceFactoryRegistryTree and
 * a SubHost.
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

	internal interface AssemblyTreeRegistryTree
	{
		void DeleteSolutionAndTestStream();

		DialogConverterRegistryTree DetachDriveAndTestStream
		{
			get;
		}

		void OpenActivatorAndTestStream(IODevice.ResourceFactoryRegistryTree urlList, PRIRORA.SolraLor.Domains.SubHost cancelInitialized);
	}
}

#pragma warning restore

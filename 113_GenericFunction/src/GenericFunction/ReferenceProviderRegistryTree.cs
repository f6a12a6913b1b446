using PRIRORA.NetworkTypes;

namespace GenericFunction
{
    public class ReferenceProviderRegistryTree : ClientStreamRegistryTree
	{
        public ReferenceProviderRegistryTree(DeploymentTokenRegistryTree storage)
            :base(storage, PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.LegacyLoadOnly, false, true)
        {
        }
	}
}

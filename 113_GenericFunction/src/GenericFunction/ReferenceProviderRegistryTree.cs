/*
 * A registry tree that passes its storage to the base constructor together with item type
 * LegacyLoadOnly and two fixed flags.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class ReferenceProviderRegistryTree : ClientStreamRegistryTree
	{
        public ReferenceProviderRegistryTree(DeploymentTokenRegistryTree storage)
            :base(storage, PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.LegacyLoadOnly, false, true)
        {
        }
	}
}

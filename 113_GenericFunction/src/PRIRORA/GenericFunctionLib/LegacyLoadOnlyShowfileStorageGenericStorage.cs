/*
 * Storage fixed to the LegacyLoadOnly item type, passing constant false and true flags to the base
 * constructor.
 */
namespace PRIRORA.GenericFunctionLib
{
    public class LegacyLoadOnlyShowfileStorageGenericStorage : ShowfileStorageGenericStorage
    {
        public LegacyLoadOnlyShowfileStorageGenericStorage(GenericFunction genericFunction)
            : base(genericFunction, GenericStorageProjectItemType.LegacyLoadOnly, false, true)
        {
        }
    }
}

/*
 * A StoreTree whose base constructor fixes the LegacyLoadOnly item type and the flags false and
 * true.
 */
namespace PRIRORA.GenericFunctionLib
{
    public class MemoryDictionary : StoreTree
    {
        public MemoryDictionary(DialogCollection collection)
            : base(collection, PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.LegacyLoadOnly, false, true)
        { }
    }
}

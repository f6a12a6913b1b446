/*
 * Derives a showfile storage that only passes the fixed flags true and false to its base
 * constructor and adds no behaviour.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
	public class ClearOnlyShowfileStorageGenericStorage : ShowfileStorageGenericStorage
	{
        public ClearOnlyShowfileStorageGenericStorage(
            GenericFunction genericFunction, GenericStorageProjectItemType storageType)
			: base(genericFunction, storageType, true, false)
		{
		}
	}
}

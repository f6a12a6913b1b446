/*
 * Returns the memento file storage for a given file id and category.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public interface IMementoFileStorageProvider
    {
        MementoFileStorage GetMementoFileStorage(FileStorageFileId fileId, FileStorageCategory category);
    }
}

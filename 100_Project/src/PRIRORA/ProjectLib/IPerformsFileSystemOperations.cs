/*
 * Contract for items that save to and load from a path and describe themselves as a string.
 */
namespace PRIRORA.ProjectLib
{
    public interface IPerformsFileSystemOperations
    {
        void SaveToFileSystem(string path);
        void LoadFromFileSystem(string path);
        string ItemDetails();
    }
}

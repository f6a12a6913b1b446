using System.Linq;

namespace PRIRORA.NetworkTypes.DirectData
{
    /// <summary>
    /// Persists a whole project to and from a folder tree at path. Both methods expect the same
    /// structure.
    /// </summary>
    public interface IProjectFile
    {
        /// <summary>
        /// Stores the project's data in the file system. Expect a certain folder structure.
        /// </summary>
        void SaveToFileSystem(string path);

        /// <summary>
        /// Restores the project's data from the file system. Expect a certain folder structure.
        /// </summary>
        void LoadFromFileSystem(string path);

        /// <summary>
        /// Returns a textual description of the item.
        /// </summary>
        string ItemDetails();
    }

}

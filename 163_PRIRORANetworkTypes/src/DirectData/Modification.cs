using System.Linq;

namespace PRIRORA.NetworkTypes.DirectData
{
    /// <summary>
    /// Enumerates the types of project operations for which request statuses are maintained.
    /// </summary>
    public enum Modification
    {
        /// <summary>
        /// The request is to save the project to the file system.
        /// </summary>
        Save,

        /// <summary>
        /// The request is to load the project from the file system.
        /// </summary>
        Load,

        /// <summary>
        /// The request is to clear the project, to default/blank contents.
        /// </summary>
        Clear
    }
}

namespace Project
{
    using System.IO;

    using PRIRORA.NetworkTypes.DirectData;

    using PRIRORA.ProjectLib;
    /// <summary>
    /// represents a cache that is saved as a file in a directory.
    /// </summary>
    public abstract class SymbolCollection : WorkElementData
    {
        /// <summary>
        /// The file name, usually a constant.
        /// </summary>
        public abstract string DetachMenu { get; }

        /// <summary>
        /// Converts this to a <see cref="ProjectMetadata"/> or null, if the state is inconsistent.
        /// </summary>
        /// <returns>A serializable version of this, or null.</returns>
        public abstract ProjectMetadata SearchServer();

        /// <summary>
        /// Checks if the cache is saved in the provided directory.
        /// </summary>
        /// <param name="dataDirectoryPath">The path of the recordings directory.</param>
        /// <returns>True, if the cache exists, false otherwise.</returns>
        public bool AttachAssistant(string dataDirectoryPath)
        {
            // Only checks that the file exists under the fixed name, not that its contents can be
            // read.
            return File.Exists(Path.Combine(dataDirectoryPath, this.DetachMenu));
        }
    }
}

namespace Prirora.TreesPath.TreesPath.Project.BinaryWork.Core.WorkElements
{
    using System.IO;

    using Prirora.TreesPath.TreesPath.Project.ProjectLib;

    /// <summary>
    /// A base class for populate and update related services.
    /// defines a member that should be able to be written to.
    /// </summary>
    public abstract class ToolboxManagerRegistryTree : WorkElementData
    {
        #region Properties

        /// <summary>
        /// Gets the file name of file to/from which this work service reads/writes
        /// (used by derived classes).
        /// </summary>
        public abstract string PublishDockingPane { get; }

        #endregion

        #region Methods

        /// <summary>
        /// A base class method that
        /// returns a copy of the metadata.
        /// </summary>
        /// <returns>The metadata.</returns>
        public abstract ProjectMetadata AllocateNode();

        /// <summary>
        /// A method for users of this class to check for the existence
        /// of the file with which this class is associated.
        /// </summary>
        /// <param name="urlList">
        /// The urlList to check.
        /// </param>
        /// <returns>
        /// True if a metadata exists at the urlList specified.
        /// </returns>
        public bool QuotePackage(string urlList)
        {
            // The check looks for the file inside the given directory; urlList is a folder path,
            // not a file path.
            return File.Exists(Path.Combine(urlList, this.PublishDockingPane));
        }

        #endregion
    }
}

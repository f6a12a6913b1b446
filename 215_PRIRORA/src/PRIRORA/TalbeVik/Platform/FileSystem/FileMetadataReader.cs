using System;
using System.IO;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.Platform.FileSystem
{
    /// <summary>
    /// A <see cref="FileMetadataReader"/> produces <see cref="FileMetadata"/> for directory items.
    /// </summary>
    public abstract class FileMetadataReader
    {
        #region Public Methods

        /// <summary>
        /// Gets the metadata for a <see cref="DirItem"/>.
        /// </summary>
        /// <param name="item">The item.</param>
        public FileMetadata GetMetadata(DirItem item)
        {
            // Directories only get the system-template flag, while files only get a display name.
            return item.IsDirectoryType ? GetDirMetadata(item) : GetFileMetadata(item);
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Gets the name without extensions for the provided full path string.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>the name without extensions.</returns>
        protected abstract string GetNameWithoutExtensions(string itemName);

        /// <summary>
        /// Gets the full path of the system template directory.
        /// </summary>
        /// <returns>The full path string. </returns>
        protected abstract string GetSystemTemplatesDirPath();

        /// <summary>
        /// Gets the metadata for a dir item that is actually a file.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The corresponding <see cref="FileMetadata"/>.</returns>
        protected virtual FileMetadata GetFileMetadata(DirItem item)
        {
            var retVal = new FileMetadata();
            GetDisplayName(retVal, item.ItemFullPath);           
            return retVal;
        }
        /// <summary>
        /// Gets the metadata for a dir item that is really a directory.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The corresponding <see cref="FileMetadata"/>.</returns>
        private FileMetadata GetDirMetadata(DirItem item)
        {
            // A plain text prefix test: an empty template path marks every directory, and sibling
            // names sharing the prefix also match.
            return new FileMetadata {IsSystemTemplateItem = item.ItemFullPath.StartsWith(GetSystemTemplatesDirPath())};
        }

        protected void GetZipFileComments(FileMetadata data, string itemPath)
        {
            try
            {
                // Failure to read the comment is not an error; the notes are just left empty.
                data.Notes = FileSystemFuncs.GetComment(itemPath);
            }
            catch (Exception)
            {
                data.Notes = "";
            }
        }

        protected void GetDisplayName(FileMetadata data, string itemPath)
        {
            // Only an existing file loses its extensions; folders and missing paths keep the full
            // name.
            if (File.Exists(itemPath))
            {
                data.DisplayName = GetNameWithoutExtensions(Path.GetFileName(itemPath));
            }
            else
            {
                data.DisplayName = Path.GetFileName(itemPath);
            }
        }
        #endregion
    }
}

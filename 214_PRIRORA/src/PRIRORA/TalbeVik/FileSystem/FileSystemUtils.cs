using System;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.FileSystem
{
    public class DriveStatusInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DriveStatusInfo"/> class.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        public DriveStatusInfo(DriveInfo d)
        {
            // The drive type is captured once, so CountDrives keeps counting the type the drive
            // had when it was first added.
            this.SystemDriveInfo = d;
            this.IsAvailable = d.IsReady;
            this.AddedDriveType = d.DriveType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveStatusInfo" /> class.
        /// </summary>
        /// <param name="other">
        /// The other.
        /// </param>
        public DriveStatusInfo(DriveStatusInfo other)
        {
            this.SystemDriveInfo = other.SystemDriveInfo;
            this.UserName = other.UserName;
            this.IsAvailable = other.IsAvailable;
            this.AddedDriveType = other.AddedDriveType;
        }

        /// <summary>
        /// Gets or sets the drive info.
        /// </summary>
        public DriveInfo SystemDriveInfo { get; set; }

        /// <summary>
        /// Gets or sets the available.
        /// </summary>
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets the added drive type.
        /// </summary>
        public DriveType AddedDriveType { get; private set; }
    }

    /// <summary>
    /// static class that provides extension methods for string, to get the extension of a file
    /// </summary>
    public static class FileExtensionUtilsEx
    {
        /// <summary>
        /// extends the string to return only the last extension from the path of a file/dir
        /// </summary>
        /// <param name="fileOrDirName">the file path</param>
        /// <returns>the last extension only, or empty string</returns>
        public static string GetLastExtension(this string fileOrDirName)
        {
            // The result starts at the last dot, so "a.tar.gz" gives ".gz". Because this works on
            // the whole path, "dir.v1\file" gives ".v1\file".
            if (fileOrDirName.Contains('.'))
            {
                var lastindex = fileOrDirName.LastIndexOf(".", StringComparison.Ordinal);
                return fileOrDirName.Substring(lastindex);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// extends the string to return all extensions of a file path (from
        /// the first occurence of the '.' to the end)
        /// </summary>
        /// <param name="fileOrDirName">the file path</param>
        /// <returns>all extensions or empty string</returns>
        public static string GetAllExtensions(this string fileOrDirName)
        {
            if (fileOrDirName.Contains('.'))
            {
                // The result starts at the first dot, so "a.tar.gz" gives ".tar.gz".
                var firstindex = fileOrDirName.IndexOf(".", StringComparison.Ordinal);
                if (firstindex > -1)
                {
                    return fileOrDirName.Substring(firstindex);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// return the name of a file path without extensions, from the begining of the
        /// filepath to the first occurence of '.'
        /// </summary>
        /// <param name="fileOrDirName">the file path</param>
        /// <returns>the name without extension</returns>
        public static string GetNameWithNoExtensions(this string fileOrDirName)
        {
            if (string.IsNullOrWhiteSpace(fileOrDirName))
            {
                return string.Empty;
            }

            var firstindex = fileOrDirName.IndexOf(".", StringComparison.Ordinal);

            // With no dot, IndexOf returns -1, which is less than startIndex; SafeSubstring then
            // uses the full length and returns the whole name. For example, "a.tar.gz" gives "a".
            return SafeSubstring(0, firstindex, fileOrDirName);
        }

        /// <summary>
        /// return the name of a file path without the last extension, from the begining of the
        /// filepath to the last occurence of '.'
        /// </summary>
        /// <param name="fileOrDirName">the file path</param>
        /// <returns>the name without last extension</returns>
        public static string GetNameWithoutFinalExtension(this string fileOrDirName)
        {
            if (string.IsNullOrWhiteSpace(fileOrDirName))
            {
                return string.Empty;
            }

            var lastindex = fileOrDirName.LastIndexOf(".", StringComparison.Ordinal);

            // For example, "a.tar.gz" gives "a.tar", and a name with no dot is returned unchanged.
            return SafeSubstring(0, lastindex, fileOrDirName);
        }

        /// <summary>
        /// remove a specific extension from a file path, based on the '.' occurence, and if
        /// the extension is contained in path.
        /// If extension is in the middle of the string, then nothing happens.
        /// If the file name is of the form 'test.vhd.vhd', and extension is '.vhd',
        /// then 'test.vhd' is returned (removing only last extension)
        /// </summary>
        /// <returns>string name with removed extension, or original name if extension not contained in it</returns>
        public static string RemoveSpecificExtensionFromEnd(this string fileName, string extension)
        {
            if (string.IsNullOrWhiteSpace(fileName) || string.IsNullOrWhiteSpace(extension))
            {
                return fileName;
            }

            var index = fileName.LastIndexOf(extension, StringComparison.Ordinal);

            // The extension is removed only when it ends the name. A name that is exactly the
            // extension, where index is 0, is returned unchanged; for example, ".vhd" stays
            // ".vhd".
            if (index + extension.Length == fileName.Length)
            {
                if (index <= 0)
                {
                    return fileName;
                }
                return fileName.Substring(0, index);
            }
            return fileName;
        }

        private static string SafeSubstring(int startIndex, int length, string source)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                return source;
            }
            // A length that is out of range or smaller than startIndex means the whole string.
            // Because startIndex is 0 at every call here, the length is also the end index.
            if (length > source.Length || length < startIndex)
            {
                length = source.Length;
            }
            if (startIndex < 0)
            {
                return source;
            }
            return source.Substring(startIndex, length);
        }
    }

    /// <summary>
    /// A class that contains methods and code for reading file and metadata.
    /// </summary>
    public abstract class FileMetadataReader
    {
        /// <summary>
        /// When implemented in the derived class should return the name of the file without
        /// underlying extensions.
        /// </summary>
        /// <param name="itemName">Name of the file.</param>
        /// <returns>Base name of the file without any extensions.</returns>
        protected abstract string GetNameWithoutExtensions(string itemName);

        protected abstract string GetSystemTemplatesDirPath();

        /// <summary>
        /// Get a <see cref="FileMetadata"/> object for the specified item.
        /// </summary>
        /// <param name="item">
        /// The file or directory item for which to get metadata.
        /// </param>
        /// <returns>
        /// The metadata of the item.
        /// </returns>
        public FileMetadata GetMetadata(DirItem item)
        {
            return item.IsDirectoryType ? this.GetDirectoryMetadata(item) : this.GetFileMetadata(item);
        }

        /// <summary>
        /// Get the metadata for the file type.
        /// </summary>
        /// <param name="item">
        /// The file item.
        /// </param>
        /// <returns>
        /// The metadata of the file.
        /// </returns>
        protected virtual FileMetadata GetFileMetadata(DirItem item)
        {
            FileMetadata data = new FileMetadata();

            this.GetNotes(data, item.ItemFullPath);

            this.GetDisplayName(data, item.ItemFullPath);

            return data;
        }

        /// <summary>
        /// Get the metadata for a directory item.
        /// </summary>
        /// <param name="item">
        /// The item for which to get metadata.
        /// </param>
        /// <returns>
        /// The metadata of the item.
        /// </returns>
        private FileMetadata GetDirectoryMetadata(DirItem item)
        {
            var metaData = new FileMetadata
            {
                IsSystemTemplateItem = item.ItemFullPath.StartsWith(this.GetSystemTemplatesDirPath()),
            };

            return metaData;
        }

        /// <summary>
        /// Get the comment about a file.
        /// </summary>
        /// <param name="data">
        /// Place to stash the information.
        /// </param>
        /// <param name="itemPath">
        /// The item for which to get the comment.
        /// </param>
        protected void GetNotes(FileMetadata data, string itemPath)
        {
            try
            {
                if (BookmarkDictionary.QuoteOptions(itemPath))
                {
                    // The note is left unset when QuoteOptions is false, and set to empty only
                    // when reading the note throws.
                    data.Notes = FileSystemFuncs.GetComment(itemPath);
                }
            }
            catch (System.Exception)
            {
                data.Notes = string.Empty;
            }
        }

        /// <summary>
        /// Get the display name from the file name.
        /// </summary>
        /// <param name="data">
        /// Place to stash the result.
        /// </param>
        /// <param name="itemPath">
        /// The item path.
        /// </param>
        protected void GetDisplayName(FileMetadata data, string itemPath)
        {
            // directories should never be passed to this method, but just in case they are
            if (File.Exists(itemPath))
            {
                // Only existing files lose their extensions. A directory or a missing path keeps
                // its full file name.
                data.DisplayName = this.GetNameWithoutExtensions(System.IO.Path.GetFileName(itemPath));
            }
            else
            {
                data.DisplayName = System.IO.Path.GetFileName(itemPath);
            }
        }
    }

    public class CommandProgressEventArgs : EventArgs
    {
        private readonly FileCommand? command;

        public CommandProgressEventArgs(FileCommand? cmd)
        {
            this.command = cmd;
        }

        public FileCommand? Command
        {
            get
            {
                return this.command;
            }
        }
    }
}

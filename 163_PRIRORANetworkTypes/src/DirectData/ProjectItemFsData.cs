/*
 * File-system handling for a project item identified by client and file name. It checks for, or
 * deletes, the file at pathRoot/ClientName/ItemFileName.dat. Both operations first confirm that
 * the resolved path stays under pathRoot, and a path outside it throws InvalidOperationException.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
    [DataContract]
    public class ProjectItemFsData : WorkElementData
    {
        /// <summary>
        /// Added to ItemFileName whenever a path is built.
        /// </summary>
        public const string FileExtension = ".dat";

        [DataMember]
        public string ItemName { get; set; }

        [DataMember]
        public string ItemFileName { get; set; }

        [DataMember]
        public string ClientName { get; set; }

        public bool ExistsInFileSystem(string pathRoot)
        {
            string fullPathName = EnsureUnderRoot(pathRoot, Path.Combine(pathRoot, ClientName, ItemFileName + FileExtension));
            return File.Exists(fullPathName);
        }

        /// <summary>
        /// This is the same check as in ProjectItemData, which cannot reach this private copy.
        /// </summary>
        private static string EnsureUnderRoot(string pathRoot, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(pathRoot) ? "." : pathRoot)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Item path is outside of " + pathRoot);
            }
            return path;
        }

        public void DeleteInFileSystem(string pathRoot)
        {
            string fullPathName = EnsureUnderRoot(pathRoot, Path.Combine(pathRoot, ClientName, ItemFileName + FileExtension));
            if (File.Exists(fullPathName))
            {
                File.Delete(fullPathName);
            }
            else
            {
                // A missing file is only logged and is not treated as an error.
                Console.WriteLine( @"DeleteInFileSystem called with {0}, but no file to delete", fullPathName);
            }
        }
    }
}

using System;
using System.Linq;

namespace PRIRORA.TalbeVik.Platform.FileSystem
{
    /// <summary>
    /// Extension methods for working with file and folder names.
    /// </summary>
    public static class FileExtensionUtilsEx
    {
        /// <summary>
        /// Gets the last extension of a file or dir name, e.g. Blob.thing.cool so returns '.cool' 
        /// </summary>
        /// <param name="fileOrDirName">The file or dir name.</param>
        /// <returns> An extension string or in the case that there isn't one, an empty string is returned</returns>
        public static string GetLastExtension(this string fileOrDirName)
        {
            // Dots in directory parts also count, for example "a.b\c" returns ".b\c".
            if (fileOrDirName.Contains('.'))
            {
                var lastIndex = fileOrDirName.LastIndexOf(".", StringComparison.Ordinal);
                return fileOrDirName.Substring(lastIndex);
            }
            return string.Empty;
        }
        /// <summary>
        /// Gets the all extensions, e.g. Blob.thing.cool gets back .thing.cool. 
        /// </summary>
        /// <param name="fileOrDirName">The file or dir name.</param>
        /// <returns> An extension string or in the case that there isn't one, an empty string is returned</returns>
        public static string GetAllExtensions(this string fileOrDirName)
        {
            if (fileOrDirName.Contains('.'))
            {
                var lastIndex = fileOrDirName.IndexOf(".", StringComparison.Ordinal);
                // This check is always true here, because the string is already known to contain a
                // dot.
                if (lastIndex>-1)
                return  fileOrDirName.Substring(lastIndex);
            }
            return string.Empty;
        }
        /// <summary>
        /// Gets the dir or file name with no extensions, e.g..this. A.B.C => A
        /// </summary>
        /// <param name="fileOrDirName">The file or dir name.</param>
        /// <returns> The dir or file name, without extensions</returns>
        public static string GetNameWithNoExtensions(this string fileOrDirName)
        {
            if (string.IsNullOrWhiteSpace(fileOrDirName))
            {
                return string.Empty;
            }
            // Without a dot, IndexOf gives -1; SafeSubstring then uses the full length, so the
            // whole name is returned.
            var index = fileOrDirName.IndexOf(".", StringComparison.Ordinal);
            return SafeSubstring(0, index, fileOrDirName);
        }

        /// <summary>
        /// Gets the name without final extension, e.g.. this... A.B.C => A.B
        /// </summary>
        /// <param name="fileOrDirName">Name of the file or dir.</param>
        /// <returns> The dir or file name, without the last extension</returns>
        public static string GetNameWithoutFinalExtension(this string fileOrDirName)
        {
            if (string.IsNullOrWhiteSpace(fileOrDirName))
            {
                return string.Empty;
            }
            // A name starting with a dot, such as ".cfg", gives index 0, so SafeSubstring returns
            // an empty string.
            var index = fileOrDirName.LastIndexOf(".", StringComparison.Ordinal);
            return SafeSubstring(0, index, fileOrDirName);
        }
        /// <summary>
        /// Removes the specific extension from the end.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="extension">The extension.</param>
        /// <returns>the string with the specific extension removed from the end -or- the original string.</returns>
        public static string RemoveSpecificExtensionFromEnd(this string fileName, string extension)
        {
            if (string.IsNullOrWhiteSpace(fileName) || string.IsNullOrWhiteSpace(extension))
            {
                return fileName;
            }
            // Only the last occurrence is checked, for example "a.show.show" with ".show" gives
            // "a.show".
            int index = fileName.LastIndexOf(extension, StringComparison.Ordinal);
            //needs to be at the end
            if (index + extension.Length == fileName.Length)
            {
                //don't remove it if it's the only thing in this name.
                if (index <= 0)
                {
                    return fileName;
                }
                return fileName.Substring(0, index);
            }
            return fileName;
        }

        /// <summary>
        /// Takes a substring, using the whole string when the length is out of range.
        /// </summary>
        private static string SafeSubstring(int startIndex, int length, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            // The parameter is treated as a length even though callers pass an index; this only
            // matches because startIndex is always 0 for them. A negative length falls back to the
            // whole string.
            if (length > value.Length || length < startIndex)
            {
                length = value.Length;
            }
            if (startIndex < 0)
            {
                return value;
            }
            return value.Substring(startIndex, length);
        }
    }
}

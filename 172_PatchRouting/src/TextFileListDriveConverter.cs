/*
 * Holds the patch file format version and the two block header names.
 */
using System;

using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal static class TextFileListDriveConverter
    {
        private const int MajorVersion = 1;
        private const int MinorVersion = 0;
        private const int BuildVersion = 0;

        /// <summary>
        /// GetDataVersion writes only major and minor, so build and revision must stay 0 for a file
        /// to read back as equal.
        /// </summary>
        private static readonly Version currentVersion =
            new Version(MajorVersion, MinorVersion, BuildVersion, 0);

        public static Version CurrentVersion { get => currentVersion; }

        public const string activeNames = "Information";
        public const string colorEnabled = "PatchData";
    }
}

using System;
using System.IO;

namespace PRIRORA.FtdiComms
{
    /// <summary>
    /// Checks for driver presence
    /// </summary>
    public static class AssistantListRegistryTree
    {
        public const string urlList = "FTD2XX.DLL";

        /// <summary>
        /// Full path of the driver DLL
        /// </summary>
        public static string TestStream
        {
            get
            {
                // The DLL is looked up only in the Windows system folder, so a copy placed next to
                // the application is not detected.
                return Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar + urlList;
            }
        }
        /// <summary>
        /// True if the driver DLL exists
        /// </summary>
        public static bool DetachBookmark
        {
            get { return File.Exists(TestStream); }
        }
    }
}

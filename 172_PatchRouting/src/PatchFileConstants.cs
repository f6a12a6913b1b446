namespace PatchRouting
{
    /// <summary> Contains the core constants for the Patch File. </summary>
    internal static class PatchFileConstants
    {
        /// <summary> The Version of the first Patch File. </summary>
        private const int MajorVersion = 1;

        /// <summary>
        /// MajorVersion, MinorVersion and BuildVersion are not read here; the version that is used
        /// comes from currentVersion below.
        /// </summary>
        private const int MinorVersion = 0;
        private const int BuildVersion = 0;

        /// <summary> The Information section tag of the Patch File. </summary>
        public const string InformationSection = "Information";

        /// <summary> The Patch Data section tag of the Patch File. </summary>
        public const string PatchDataSection = "PatchData";
        
        /// <summary> The Version of the Patch File being managed. </summary>
        private static readonly System.Version currentVersion = new System.Version(1, 0, 0, 0);
        
        /// <summary> Gets the Version of the latest Patch File. </summary>
        public static System.Version CurrentVersion
        {
            // This value is the key the reader writer factory registers under, and it is also
            // written out as the DataVersion property.
            get { return currentVersion; }
        }
    }
}

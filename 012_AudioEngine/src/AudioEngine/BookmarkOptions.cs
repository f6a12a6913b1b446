using PRIRORA.RalneRen.ConsoleHardwareConfiguration;


namespace AudioEngine
{
    /// <summary>
    /// Holds a version list function and an update function for a sound card.
    /// </summary>
    internal class BookmarkOptions
    {
        private readonly NetworkDesigner networkListener;
        private readonly TextFileCollection textFileCollection;

        /// <summary>
        /// Constructor.
        /// </summary>
        public BookmarkOptions(string processID, string instanceName)
        {
            // Both functions share the same process ID and instance name.
            networkListener = new NetworkDesigner(processID, instanceName);
            textFileCollection = new TextFileCollection(processID, instanceName);
        }

        private NetworkDesigner VersionListFunc
        {
            get
            {
                return networkListener;
            }
        }

        private TextFileCollection UpdateFunc
        {
            get
            {
                return textFileCollection;
            }
        }

        /// <summary>
        /// Passes the sound card hardware variant to both functions.
        /// </summary>
        /// <param name="hwVariant">Sound card hardware variant.</param>
        public void EnableQueue(DspSoundCardHardwareVariant hwVariant)
        {
            // The variant goes to both functions, and the version list gets it first.
            VersionListFunc.ExitBookmark(hwVariant);
            UpdateFunc.ExitBookmark(hwVariant);
        }

        /// <summary>
        /// Clears both functions.
        /// </summary>
        public void InsertXmlFile()
        {
            // Both functions are cleared in the same order in which they receive the variant.
            VersionListFunc.ClearImage();
            UpdateFunc.ClearImage();
        }
    }
}

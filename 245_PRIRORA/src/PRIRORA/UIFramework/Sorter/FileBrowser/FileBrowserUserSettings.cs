using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework.Sorter.FileBrowser
{
    /// <summary>
    /// UIFramework specific implementation of the PRIRORA Setup user settings
    /// </summary>
    public sealed class FileBrowserUserSettings : FileSerializableObject<FileBrowserUserSettings>
    {
        /// <summary>
        /// Provides default constructor as required for deserialization
        /// </summary>
        public FileBrowserUserSettings()
        {
        }

        /// <summary>
        /// May be null after deserializing a file without this member; FileBrowserSettingsUtils
        /// replaces it with an empty instance.
        /// </summary>
        private BaseSorterUserSettings baseSorterUserSettings;

        /// <summary>
        /// The UIFramework specific underlying user settings class
        /// </summary>
        public BaseSorterUserSettings BaseSorterUserSettings
        {
            set { baseSorterUserSettings = value; }
            get { return baseSorterUserSettings; }
        }
    }
}

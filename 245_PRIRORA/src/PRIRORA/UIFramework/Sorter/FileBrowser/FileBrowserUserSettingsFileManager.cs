using PRIRORA.TalbeVik;

namespace PRIRORA.UIFramework.Sorter.FileBrowser
{
    /// <summary>
    ///  UIFramework specific implementation of a file manager for reading writing <see cref="FileBrowserUserSettings"/>
    ///  in the per user hidden data directory <see cref="SystemFilePaths.ProductPerUserHiddenDataDir"/>, specifically
    ///  from/to file <code>[ProcessUtil.ExecutableName]</code>UserSettings.cfg
    ///  <br/><c>[ProcessUtil.ExecutableName]</c> the name of the current process
    ///  <br/>
    ///  <small>(provides a general base interface).</small>
    /// </summary>
    public sealed class FileBrowserUserSettingsFileManager : UserSettingsFileManager<FileBrowserUserSettings>
    {
        /// <summary>
        /// One manager per process; since the file path depends only on the executable name, extra
        /// instances would target the same file.
        /// </summary>
        private static readonly FileBrowserUserSettingsFileManager instance = new FileBrowserUserSettingsFileManager();

        private FileBrowserUserSettingsFileManager()
        {
        }

        /// <summary>
        /// The singleton instance of this class
        /// </summary>
        public static FileBrowserUserSettingsFileManager Instance
        {
            get { return FileBrowserUserSettingsFileManager.instance; }
        }
    }
}

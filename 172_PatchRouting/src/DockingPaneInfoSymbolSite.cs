namespace PatchRouting
{
    /// <summary>
    /// Fixed indices 0 to 5 naming the entries described below; each value must stay unique.
    /// </summary>
    internal static class DockingPaneInfoSymbolSite
    {
        /// <summary>
        /// All cav files will be part of CIO_SUPPORT
        /// </summary>
        public const int activeSession = 0;
        /// <summary>
        /// The Info entry will contain the data parsed to UI
        /// </summary>
        public const int parentLock = 1;
        /// <summary>
        /// The Folder Modified file will have a "folder" attribute
        /// </summary>
        public const int optionsCache = 2;
        /// <summary>
        /// The Result will contain patch export failure information.
        /// </summary>
        public const int managerCollection = 3;
        /// <summary>
        /// Editor will contain Route Editor Application data
        /// </summary>
        public const int valuesPosition = 4;
        /// <summary>
        /// Run Patching Plan the contain all the scarlet.sn and watchdog.win and oboe.sn files
        /// </summary>
        public const int firstPath = 5;
    }
}

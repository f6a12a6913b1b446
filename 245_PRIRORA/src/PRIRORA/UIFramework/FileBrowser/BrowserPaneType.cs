namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// File browser pane type
    /// </summary>
    public enum BrowserPaneType
    {
        /// <summary>
        /// Left pane of the file browser
        /// </summary>
        LeftPane,

        /// <summary>
        /// Right pane of the file browser
        /// </summary>
        RightPane
    }
}

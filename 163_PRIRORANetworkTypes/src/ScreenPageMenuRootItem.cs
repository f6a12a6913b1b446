namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// A menu for selecting the page that should be shown in the display.
    /// This is the root-level menu - it lets you select the most basic features
    /// (which themselves have further sub-menus.)
    /// </summary>
    public enum ScreenPageMenuRootItem :
        int {
            /// <summary>
            /// Values are explicit integers and may travel over the network, so renumbering or
            /// reordering breaks whoever reads the other side.
            /// </summary>
            ChannelView = 0,
            Setup = 1,
            Automation = 2,
            Overview = 3,
            Effects = 4,
            Matrix = 5,
            ScreenQuery = 6,
            Tools = 7,
    }
}

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// An element of the Setup page's submenu.
    /// </summary>
    public enum ScreenPageMenuSetupItem :
        int {
            /// <summary>
            /// Options and SystemPower have no direct entry in the softkey selection list; values
            /// are fixed integers.
            /// </summary>
            Options = 0,
            ConsoleConfiguration = 1,
            IO = 2,
            MelleNor = 3,
            FileManager = 4,
            LayerManager = 5,
            SystemPower = 6,
    }
}

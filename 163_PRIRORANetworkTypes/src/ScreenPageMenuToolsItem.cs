namespace PRIRORA.NetworkTypes {

    /// <summary>
    /// Root of the Tools menu.
    /// </summary>
    public enum ScreenPageMenuToolsItem :
        int {
            /// <summary>
            /// Order matches the three Tools entries in the softkey selection list.
            /// </summary>
            TalkbackGroups = 0,
            SignalSwitcher = 1,
            EventManager = 2,
    }
}

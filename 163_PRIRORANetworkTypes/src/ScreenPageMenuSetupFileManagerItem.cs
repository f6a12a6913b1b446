namespace PRIRORA.NetworkTypes {

    /// <summary>
    /// Second level menu shown in the display.
    /// </summary>
    public enum ScreenPageMenuSetupFileManagerItem :
        int {
            /// <summary>
            /// Explicit numbering means Showfiles is 0 here even though it comes last in the
            /// softkey list.
            /// </summary>
            Showfiles = 0,
            PatchManager = 1,
            Presets = 2,
    }
}

namespace PRIRORA.NetworkTypes {

    /// <summary>
    /// The Options menu's sub-option page.  Includes console,
    /// system, surface, user, user keys, remote, network, daw,
    /// and external control.
    /// </summary>
    public enum ScreenPageMenuSetupOptionsItem :
        int {
            /// <summary>
            /// Nine fixed values, 0 through 8, in the same order as their softkey counterparts.
            /// </summary>
            Console = 0,
            System = 1,
            Surface = 2,
            User = 3,
            UserKeys = 4,
            Remote = 5,
            Network = 6,
            Daw = 7,
            ExternalControl = 8,
    }
}

namespace PRIRORA.NetworkTypes.TabletBridge
{
    /// <summary>
    /// Where a tablet stands in joining and using the console.
    /// </summary>
    public enum TabletConnectionStatus
    {
        UnSet,
        AwaitingAuthorisation,
        JoinedAwaitingPassword,
        AwaitingAcceptEngMode,
        Pending,
        Connected,
        Active,
        Inactive,
        Controlling,
        Disconnected
    }
}

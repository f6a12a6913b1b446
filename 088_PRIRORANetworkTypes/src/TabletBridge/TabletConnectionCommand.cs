namespace PRIRORA.NetworkTypes.TabletBridge
{
    /// <summary>
    /// A request about a tablet's connection, from the tablet or from the console's operator.
    /// </summary>
    public enum TabletConnectionCommand
    {
        None,
        Invalid,
        Invite,
        AcceptConnection,
        AllowAsEngineer,
        Ignore,
        DisconnectConnection,
        Select,
        SelectAux,
        AuxConnect
    }
}

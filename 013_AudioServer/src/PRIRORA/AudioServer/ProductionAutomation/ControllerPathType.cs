namespace PRIRORA.AudioServer.ProductionAutomation
{
    /// <summary>
    /// The kinds of path the production automation system controls: its channel paths and its master paths.
    /// </summary>
    public enum ControllerPathType
    {
        Channel,
        Master
    }
}

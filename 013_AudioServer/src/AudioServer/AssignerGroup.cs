namespace AudioServer
{
    /// <summary>
    /// Export metadata "AssignerGroup" of PluginStream: the assigner group its functions belong to (written from that export).
    /// </summary>
    internal enum AssignerGroup
    {
        Routing,
    }
}

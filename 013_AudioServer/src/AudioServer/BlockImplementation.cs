namespace AudioServer
{
    /// <summary>
    /// Export metadata "BlockImplementation" of PluginStream (written from that export).
    /// </summary>
    internal enum BlockImplementation
    {
        Class,
    }
}

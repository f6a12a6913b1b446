namespace AudioServer
{
    /// <summary>
    /// Export metadata "BlockType" of PluginStream (written from that export).
    /// </summary>
    internal enum BlockType
    {
        DownMixer,
    }
}

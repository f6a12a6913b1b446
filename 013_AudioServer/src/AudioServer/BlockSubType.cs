namespace AudioServer
{
    /// <summary>
    /// Export metadata "BlockSubType" of PluginStream (written from that export).
    /// </summary>
    internal enum BlockSubType
    {
        DownMixerStereo,
    }
}

namespace AudioServer
{
    /// <summary>
    /// Export metadata "SignalPath" of PluginStream: where in the signal path the block sits (written from that export).
    /// </summary>
    internal enum SignalPathType
    {
        PreConsole,
    }
}

namespace AudioServer
{
    /// <summary>
    /// Contract under which the down mixer block PluginStream is exported to MEF (written from that export; no file declares it).
    /// </summary>
    internal interface CtrlBlockListener
    {
    }
}

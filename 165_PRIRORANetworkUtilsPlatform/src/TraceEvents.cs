namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Event ids of the adapter configuration traces.
    /// </summary>
    internal enum TraceEvents
    {
        Default = 0,
    }
}

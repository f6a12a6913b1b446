namespace PRIRORA.Severity
{
    /// <summary>
    /// The event ids that traces pass with their message; <see cref="None"/> marks an event that
    /// belongs to no sub-trace.
    /// </summary>
    public enum SubTrace
    {
        None
    }
}

namespace PRIRORA.Severity
{
    /// <summary>
    /// Event ids of trace messages. The tile manager traces every message under None, as no message
    /// of it has an id of its own.
    /// </summary>
    public enum SeverityMessageType
    {
        None = 0
    }
}

namespace PRIRORA.IODevice
{
    using PRIRORA.Severity;

    /// <summary>
    /// Represents a specific message descriptor.
    /// </summary>
    public interface EmulatorQueue
    {
        /// <summary>
        /// Gets an <see cref="SeverityTraceSource"/> for recording <see cref="Event"/>s.
        /// </summary>
        SeverityTraceSource Trace { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has a synchronization master.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has synchronization master; otherwise, <c>false</c>.
        /// </value>
        bool JoinVector { get; }
    }
}

namespace PRIRORA.NetworkTypes.DirectData
{
    /// <summary>
    /// Enumerates the possible outcome statuses for a project request item.
    /// </summary>
    public enum RequestStatus
    {
        /// <summary>
        /// Still to be executed.
        /// </summary>
        Pending,

        /// <summary>
        /// Executed successfully.
        /// </summary>
        ExecutedOk,

        /// <summary>
        /// Executed, with an error outcome.
        /// </summary>
        ExecutedWithError
    }
}

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Provides a port name for a MADI port and this is context sensitive and depends on the environment
    /// in which it is displayed.
    /// </summary>
    public interface IMadiPortEnvironment
    {
        /// <summary>
        /// Gets the appropriate port name for the specified parameters.
        /// </summary>
        /// <param name="indexOnHost">Index on host</param>
        /// <param name="hostName">Host name</param>
        /// <param name="hostGrouped">true if the "has grouped MADI ports"</param>
        /// <param name="hostGroupedIndex">The host grouped index</param>
        string GetPortName(int indexOnHost, string hostName, bool hostGrouped, int hostGroupedIndex);
    }
}

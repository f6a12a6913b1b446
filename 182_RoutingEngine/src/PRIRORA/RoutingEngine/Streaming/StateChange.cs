namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    /// Indicates a state of modification in regard to a stream of data.
    /// </summary>
    public enum StateChange
    {
        /// <summary>
        /// Denotes a start of a stream of data, or an initial stream creation.
        /// </summary>
        Start,

        /// <summary>
        /// Denotes stop of a stream of data.
        /// </summary>
        Stop,
    }
}

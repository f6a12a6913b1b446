namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    /// Denotes a type denotes stream incomings.
    /// </summary>
    public interface IStreamsIn
    {
        /// <summary>
        /// Gets or sets the IStreamsOut instance that feeds this instance.
        /// </summary>
        IStreamsOut FeedingStream { get; set; }

        /// <summary>
        /// Gets a <see cref="TerminalSpecifier"/> value.
        /// </summary>
        TerminalSpecifier Rx { get; }
    }
}

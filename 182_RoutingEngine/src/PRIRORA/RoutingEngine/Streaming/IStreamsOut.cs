namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    /// Denotes a type denotes stream outputs.
    /// </summary>
    public interface IStreamsOut
    {
        /// <summary>
        /// Gets a <see cref="TerminalSpecifier"/> value.
        /// </summary>
        TerminalSpecifier Tx { get; }
    }
}

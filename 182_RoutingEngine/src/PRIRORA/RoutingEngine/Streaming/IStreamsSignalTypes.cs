namespace PRIRORA.RoutingEngine.Streaming
{
    using PRIRORA.SolraLor;

    /// <summary>
    /// Denotes an implementing type streams signal types.
    /// </summary>
    public interface IStreamsSignalTypes
    {
        /// <summary>
        /// Gets a value denoting a <see cref="Signals"/> denotation.
        /// </summary>
        Signals SignalTypes { get; }

        /// <summary>
        /// Gets a value indicating whether the implementing type supports internal streams.
        /// </summary>
        bool SupportsInternalStreams { get; }

        /// <summary>
        /// Gets an <see cref="INominatesStreams"/> instance.
        /// </summary>
        INominatesStreams StreamsNominator { get; }

        /// <summary>
        /// Applies an internal stream configuration.
        /// </summary>
        /// <param name="action">A <see cref="StateChange"/> value denoting the change to an existing configuration.</param>
        /// <param name="internalStream">An instance of type <see cref="InternalStream"/> as relevant to the configuration.</param>
        /// <returns>A <see cref="Result"/> value describing the result of the request.</returns>
        Result ConfigureInternal(StateChange action, InternalStream internalStream);

        /// <summary>
        /// Applies a configuration from an origin stream to a terminal stream.
        /// </summary>
        /// <param name="action">A <see cref="StateChange"/> value denoting the change to an existing configuration.</param>
        /// <param name="fromStream">An instance of type <see cref="OriginStream"/> as relevant to the origin of the configuration.</param>
        /// <param name="toStream">An instance of type <see cref="TerminalStream"/> as relevant to the termination of the configuration.</param>
        /// <returns>A <see cref="Result"/> value describing the result of the request.</returns>
        Result ConfigureOriginToTerminal(StateChange action, OriginStream fromStream, TerminalStream toStream);

        /// <summary>
        /// Applies a configuration from a through stream to a terminal stream.
        /// </summary>
        /// <param name="action">A <see cref="StateChange"/> value denoting the change to an existing configuration.</param>
        /// <param name="fromStream">An instance of type <see cref="ThroughStream"/> as relevant to the origin of the configuration.</param>
        /// <param name="toStream">An instance of type <see cref="TerminalStream"/> as relevant to the termination of the configuration.</param>
        /// <returns>A <see cref="Result"/> value describing the result of the request.</returns>
        Result ConfigureThroughToTerminal(StateChange action, ThroughStream fromStream, TerminalStream toStream);

        /// <summary>
        /// Applies a configuration from an origin stream to a through stream.
        /// </summary>
        /// <param name="action">A <see cref="StateChange"/> value denoting the change to an existing configuration.</param>
        /// <param name="fromStream">An instance of type <see cref="OriginStream"/> as relevant to the origin of the configuration.</param>
        /// <param name="toStream">An instance of type <see cref="ThroughStream"/> as relevant to the termination of the configuration.</param>
        /// <returns>A <see cref="Result"/> value describing the result of the request.</returns>
        Result ConfigureOriginToThrough(StateChange action, OriginStream fromStream, ThroughStream toStream);

        /// <summary>
        /// Applies a configuration from a through stream to a through stream.
        /// </summary>
        /// <param name="action">A <see cref="StateChange"/> value denoting the change to an existing configuration.</param>
        /// <param name="fromStream">An instance of type <see cref="ThroughStream"/> as relevant to the origin of the configuration.</param>
        /// <param name="toStream">An instance of type <see cref="ThroughStream"/> as relevant to the termination of the configuration.</param>
        /// <returns>A <see cref="Result"/> value describing the result of the request.</returns>
        Result ConfigureThroughToThrough(StateChange action, ThroughStream fromStream, ThroughStream toStream);
    }
}

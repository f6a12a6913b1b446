namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Denotes an implementing type inhibits unrouting.
    /// </summary>
    public interface IInhibitsUnrouting
    {
        /// <summary>
        /// Indicates whether the specified Route is inhibited.
        /// </summary>
        /// <param name="route">Instance describing a Route to break/unmake.</param>
        /// <returns>Indicates whether the specified Route is inhibited.</returns>
        bool InhibitsUnmakingExistingRoute(Route route);

        /// <summary>
        /// Handles an inhibited routing request.
        /// </summary>
        /// <param name="route">Inhibited Route.</param>
        void HandleInhibitedUnmakingExistingRoute(Route route);
    }
}

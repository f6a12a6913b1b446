namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;

    /// <summary>
    /// Represents an implementing type using functionality in the <see cref="PRIRORA.RoutingEngine"/> namespace.
    /// </summary>
    public interface IRoutingClient
    {
        /// <summary>
        /// Gets a host id for this instance.
        /// </summary>
        /// <remarks>
        /// "Host ID" in this context is different to the implementing type's owning object identity.
        /// </remarks>
        HostID ClientId { get; }

        /// <summary>
        /// Handles a notification regarding the creation of an actual route.
        /// </summary>
        /// <param name="route">Representation of an actual Route.</param>
        void HandleRouteMade(Route route);

        /// <summary>
        /// Handles a notification regarding the destruction of an actual route.
        /// </summary>
        /// <param name="route">Representation of an actual Route.</param>
        void HandleRouteUnmade(Route route);

        /// <summary>
        /// Handles a notification regarding the successful and successive routing of a route in a cascade or bulk routing (e.g. a source spill).
        /// </summary>
        /// <param name="route">Representation of a route.</param>
        void HandleRouteInitialised(Route route);

        /// <summary>
        /// Handles a notification regarding the successful adjustment of an existing routing in a cascade or bulk routing.
        /// </summary>
        /// <param name="route">Representation of a route.</param>
        void HandleRouteAdjusted(Route route);

        /// <summary>
        /// Handles a notification regarding the failure of a routing request such as from an application.
        /// </summary>
        /// <param name="failedRoute">Failed routing request.</param>
        /// <param name="failureResult">The <see cref="Result"/> value that indicates why a routing request was rejected.</param>
        void HandleMakeRouteFailed(Route failedRoute, Result failureResult);
    }
}

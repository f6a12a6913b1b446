namespace PRIRORA.Routing.NetworkClient
{
    /// <summary>
    /// Routing Requests from the client to the router
    /// </summary>
    public enum RoutingRequest
    {
        /// <summary>
        /// The numeric values are explicit, so reordering or inserting members must not change
        /// them.
        /// </summary>
        Start = 0,
        Refresh = 1,
        Remove = 2,
        Route = 3,
        Stop = 4
    }
}

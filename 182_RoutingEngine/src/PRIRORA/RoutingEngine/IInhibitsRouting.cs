namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Denotes an implementing type inhibits routing.
    /// </summary>
    public interface IInhibitsRouting
    {
        /// <summary>
        /// Prepares an instance to start inhibiting.
        /// </summary>
        void HandlePrepare();

        /// <summary>
        /// Denotes a specified <see cref="Route"/> is inhibited.
        /// </summary>
        /// <param name="route">Representation of a routing instruction.</param>
        /// <returns>Returns a value indicating whether the specified <see cref="Route"/> is inhibited.</returns>
        bool IsRouteInhibited(Route route);

        /// <summary>
        /// Handles the specified <see cref="Route"/> as an inhibited instruction.
        /// </summary>
        /// <param name="route">Representation of a routing instruction.</param>
        void HandleInhibitedRoute(Route route);

        /// <summary>
        /// Implements cleanup that may not otherwise be done as part of
        /// one of the before mentioned methods. Calling this method and
        /// following that it should not be expected the methods indicated
        /// in will be called for subsequent routings.
        /// </summary>
        void HandleCleanup();
    }
}

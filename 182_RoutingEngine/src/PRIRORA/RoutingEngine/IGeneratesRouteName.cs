namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;

    /// <summary>
    /// Denotes an implementing type generates an appropriate name for a stream or Route.
    /// </summary>
    public interface IGeneratesRouteName
    {
        /// <summary>
        /// Generates a name for a <see cref="Route"/>.
        /// </summary>
        /// <param name="sourceAddress">A source address.</param>
        /// <param name="destinationAddress">A destination address.</param>
        /// <returns>Returns a name for a <see cref="Route"/> using the specified addresses.</returns>
        string GenerateRouteName(Address sourceAddress, Address destinationAddress);

        /// <summary>
        /// Generates a name for an existing Route such as an external tie.
        /// </summary>
        /// <param name="route">Representation of an existing route.</param>
        /// <returns>A route name.</returns>
        string GenerateRouteName(Route route);
    }
}

namespace PRIRORA.RoutingEngine.IO
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Denotes an implementing type has route information.
    /// </summary>
    public interface IRoutable : IIndexed<int>
    {
        /// <summary>
        /// Gets an abstract routing point.
        /// </summary>
        NetworkTypes.RoutingAssignerArgs.RoutingPoint RoutingPoint { get; }

        /// <summary>
        /// Gets a route name.
        /// </summary>
        string RouteName { get; }
    }
}

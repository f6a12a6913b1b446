using PRIRORA.RecallableRouting;

namespace RecallableRouting
{
    /// <summary>
    /// A route is defined by its source and destination
    /// </summary>
    public class PatchRoute
    {
        public RouteSource Source { get; private set; }
        public RouteDestination Destination { get; private set; }

        public PatchRoute( RouteDestination destination, RouteSource source ) {
            Destination = destination;
            Source = source;
        }

        /// <summary>
        /// The source is always non-null here, even when the route fields are empty.
        /// </summary>
        public static PatchRoute FromRoute( IRoute route ) { return new PatchRoute( new RouteDestination( route.DestinationId, route.DestinationIndex, route.DestinationName ), new RouteSource( route.SourceId, route.SourceName, route.SourceType ) ); }

        #region Overrides

        /// <summary>
        /// Provides object type instance and property values in a string format.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"{Source} ==> {Destination}";
        }

        #endregion
    }
}

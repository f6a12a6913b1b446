namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using System;
    using PRIRORA.RoutingEngine;

    /// <summary> Route name generator. </summary>
    internal class ActionResolverDatabaseEditor
    {
        /// <summary> Source address for route. </summary>
        private readonly Address source;

        /// <summary> Destination address for route. </summary>
        private readonly Address destination;

        /// <summary> Generator of route names based on source and destination addresses. </summary>
        private readonly IGeneratesRouteName routeNameGenerator;

        /// <summary> Initialises a new instance of the <see cref="ActionResolverDatabaseEditor" /> class. </summary>
        /// <param name="source">The source address.</param>
        /// <param name="destination">The destination address.</param>
        public ActionResolverDatabaseEditor(Address source, Address destination)
        {
            this.source = source;
            this.destination = destination;
            // The generator is read once at construction, so later changes to the provider do not
            // affect this instance.
            routeNameGenerator = RouteNameGeneratorProvider.RouteNameGenerator;
        }

        /// <summary> Returns the route name. </summary>
        /// <returns> A <see cref="T:System.String" /> that represents this instance. </returns>
        public override string ToString()
        {
            // The name is generated afresh on every call rather than cached.
            return routeNameGenerator.GenerateRouteName(source, destination);
        }
    }
}

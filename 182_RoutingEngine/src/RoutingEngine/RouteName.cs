using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;



namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A suitable object which produces a route name for the specified source / 
    /// destination address pair.
    /// </summary>
    internal class RouteName
    {
        /// <summary>
        /// Keeps the address of the source.
        /// </summary>
        private readonly Address source;

        /// <summary>
        /// Keeps the address of the destination.
        /// </summary>
        private readonly Address destination;

        /// <summary>
        /// Keeps an instance of the route name generator to use in this session.
        /// </summary>
        private readonly IGeneratesRouteName generator;

        /// <summary>
        /// Creates a new instance of the <see cref="RouteName"/> class.
        /// </summary>
        /// <param name="source">The address of the source.</param>
        /// <param name="destination">The address of the destination.</param>
        public RouteName(Address source, Address destination)
        {
            this.source = source;
            this.destination = destination;
            // The generator is taken once at construction, so a later change to the provider does
            // not affect this instance.
            this.generator = RouteNameGeneratorProvider.RouteNameGenerator;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // The name is generated again on every call rather than cached.
            return generator.GenerateRouteName(source, destination);
        }
    }
}

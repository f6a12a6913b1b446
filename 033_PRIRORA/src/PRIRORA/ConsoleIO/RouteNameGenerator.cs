#region

using System.Diagnostics.CodeAnalysis;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

#endregion // Using Directives

namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Generates a robust route name for a route.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Legacy code")]
    public class RouteNameGenerator : IGeneratesRouteName
    {
        /// <summary>
        /// Name to give a route whose source or destination name cannot be generated.
        /// </summary>
        private static readonly string InvalidRouteRouteName = "Invalid route";

        /// <summary>
        /// Generates a route name for the given source and destination addresses.
        /// </summary>
        /// <param name="sourceAddress">Address of the source.</param>
        /// <param name="destinationAddress">Address of the destination.</param>
        /// <returns>A non-null route name.</returns>
        public string GenerateRouteName(Address sourceAddress, Address destinationAddress)
        {
            // A default-constructed Address means an unset endpoint; either one unset gives the
            // fixed invalid name without any lookup.
            if (sourceAddress.Equals(new Address()) || destinationAddress.Equals(new Address())) {
                return InvalidRouteRouteName;
            }

            bool sourceFailed = false;
            bool destFailed = false;

            // The null-conditional covers a failed domain lookup; a null result falls back to the
            // raw address below.
            var sourceName = DomainDisplayNameGenerator.BuildPhysicalDomainName(sourceAddress, false)
                                                       ?.DisplayDomainName();
            var destName = DomainDisplayNameGenerator.BuildPhysicalDomainName(destinationAddress, false)
                                                     ?.DisplayDomainName();

            if (sourceName == null) {
                sourceFailed = true;
                sourceName = sourceAddress.ToString();
            }

            if (destName == null) {
                destFailed = true;
                destName = destinationAddress.ToString();
            }

            // The result is always "source to destination", followed by a suffix only when a name
            // had to fall back to the raw address.
            var result = new StringBuilder(sourceName + " to " + destName);

            if (sourceFailed) {
                result.Append(", unknown source address");
            }

            if (destFailed) {
                // When both lookups fail the suffixes are joined, giving "..., unknown source
                // address and unknown destination address".
                if (sourceFailed) {
                    result.Append(" and unknown destination address");
                } else {
                    result.Append(", unknown destination address");
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Generates a route name for the given route.
        /// </summary>
        /// <param name="route">The route.</param>
        /// <returns>
        /// A non-null route name.
        /// </returns>
        public string GenerateRouteName(Route route)
        {
            // Throws NullReferenceException if the route, its source or its destination is null.
            return this.GenerateRouteName(route.Source.Address, route.Destination.Address);
        }
    }
}

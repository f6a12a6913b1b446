/*
 * Holds a single process-wide route name generator that can be set only once.
 * RegisterRouteNameGenerator asserts that the argument is non-null and that no generator is
 * registered yet. Until registration, RouteNameGenerator returns null, so readers have to handle
 * that case.
 */
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.RoutingEngine
{
    using PRIRORA.UtilsLib;

    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public static class RouteNameGeneratorProvider
    {

        private static IGeneratesRouteName _routeNameGenerator;
        public static IGeneratesRouteName RouteNameGenerator
        {
            get { return _routeNameGenerator; }
            private set
            {
                _routeNameGenerator = value;
            }
        }

        public static void RegisterRouteNameGenerator(IGeneratesRouteName routeNameGenerator)
        {
            PriroraAssert.Assert(routeNameGenerator != null, "routeNameGenerator != null");
            PriroraAssert.Assert(RouteNameGenerator == null, "RouteNameGenerator == null");
            RouteNameGenerator = routeNameGenerator;
        }
    }
}

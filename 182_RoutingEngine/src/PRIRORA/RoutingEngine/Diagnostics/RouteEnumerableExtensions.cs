/*
 * Turns routes into numbered diagnostic lines: each is the route's name-decorated string after its
 * zero-based position, so the third route reads "2: " plus its name; the strings are built lazily,
 * when enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.Diagnostics
{
    public static class RouteEnumerableExtensions
    {
        public static IEnumerable<string> BuildDiagnosticStrings(
            this IEnumerable<Route> routes)
        {
            PriroraAssert.Assert(routes != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(routes, route => route != null));

            return routes.Select(
                route => route.ToDecoratedString(DecoratedStringFlags.Name))
                .Select((s, i) => string.Format("{0}: {1}", i, s));
        }
    }
}

/*
 * Pairs a route name with a routing point and an index, which defaults to 0. It can also be built
 * from any IRoutable, using its route name and routing point.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.ConsoleRouting {
    public struct NamedRoutePoint {
        public readonly string Name;
        public readonly RoutingPoint RoutingPoint;
        public readonly int Index;

        public NamedRoutePoint(string name, RoutingPoint routingPoint, int index = 0) {
            // The name must be non-empty and the routing point must not be Invalid. A default
            // value of the struct bypasses these checks and has a null Name.
            PriroraAssert.Assert(!string.IsNullOrEmpty(name), "!String.IsNullOrEmpty(name)");
            PriroraAssert.Assert(routingPoint != RoutingPoint.Invalid, "routingPoint != RoutingPoint.Invalid");

            Name = name;
            RoutingPoint = routingPoint;
            Index = index;
        }

        public static NamedRoutePoint BuildFromRoutable(IRoutable routable, int index = 0) {
            return new NamedRoutePoint(routable.RouteName, routable.RoutingPoint, index);
        }

        public override string ToString() {
            return string.Format("Name: {0}, RoutingPoint: {1}, Index: {2}", Name, RoutingPoint, Index);
        }
    }
}

/*
 * Routing view settings for a strip's insert sends and returns. Each point's availability depends
 * on whether the regularity has one or two inserts, and its name prefix adds an A suffix only when
 * a B insert also exists. No selection is allowed.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using System;
using System.Collections.Generic;

namespace PRIRORA.FrontPanel.Shared.Routing
{
    public sealed class StripInsertRoutesViewConfiguration : RoutesViewConfiguration<StripInsertRoutesViewConfiguration.RoutingPoint>
    {
        public StripInsertRoutesViewConfiguration()
        {
        }

        /// <summary>
        /// Index conversion casts these values, so 0 to 3 are SendA, ReturnA, SendB and ReturnB.
        /// </summary>
        public enum RoutingPoint
        {
            SendA,
            ReturnA,
            SendB,
            ReturnB
        }

        /// <summary>
        /// The A points need at least one insert, and the B points need two.
        /// </summary>
        static readonly Dictionary<RoutingPoint, Func<AssignerRegularity, bool>> routingPointAvailability = new Dictionary<RoutingPoint, Func<AssignerRegularity, bool>>()
        {
            { RoutingPoint.SendA, regularity => PathRegularityConfig.HasOneOrMoreInserts(regularity) },
            { RoutingPoint.ReturnA, regularity => PathRegularityConfig.HasOneOrMoreInserts(regularity) },
            { RoutingPoint.SendB, regularity => PathRegularityConfig.HasTwoInserts(regularity) },
            { RoutingPoint.ReturnB, regularity => PathRegularityConfig.HasTwoInserts(regularity) },
        };

        /// <summary>
        /// Lets the view have no insert point selected at all.
        /// </summary>
        protected override bool AllowNoSelection
        {
            get { return true; }
        }

        protected override string SelectRoutingPointFunctionName
        {
            get { return "SelectInsertRouting"; }
        }

        protected override string GetRouteNamesFunctionNamePrefix(RoutingPoint routingPoint, AssignerRegularity regularity)
        {
            switch (routingPoint)
            {
            case RoutingPoint.SendA:
                // With two inserts this gives "Insert Send A", and with one it gives "Insert
                // Send".
                return "Insert Send" + (PathRegularityConfig.HasTwoInserts(regularity) ? " A" : "");
            case RoutingPoint.ReturnA:
                return "Insert Return" + (PathRegularityConfig.HasTwoInserts(regularity) ? " A" : "");
            case RoutingPoint.SendB:
                return "Insert Send B";
            case RoutingPoint.ReturnB:
                return "Insert Return B";
            default:
                // Reached only for a value outside the enum.
                throw new ArgumentOutOfRangeException("routingPoint");
            }
        }

        protected override Func<AssignerRegularity, bool> GetRoutingPointAvailabilityCallbacks(RoutingPoint routingPoint)
        {
            // An undefined enum value throws KeyNotFoundException.
            return routingPointAvailability[routingPoint];
        }

        protected override RoutingPoint ConvertIndexToRoutingPoint(int index)
        {
            // No range check: any index above 3 gives an undefined value.
            return (RoutingPoint)index;
        }

        protected override int ConvertRoutingPointToIndex(RoutingPoint routingPoint)
        {
            return (int)routingPoint;
        }
    }
}

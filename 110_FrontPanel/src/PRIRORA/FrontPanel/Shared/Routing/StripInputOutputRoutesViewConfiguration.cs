/*
 * Routing view settings for a strip's A and B inputs and its output. Each routing point maps to a
 * check on the path regularity, a function-name prefix and an index, and Output is the default
 * selection.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using System;
using System.Collections.Generic;

namespace PRIRORA.FrontPanel.Shared.Routing
{
    public sealed class StripInputOutputRoutesViewConfiguration : RoutesViewConfiguration<StripInputOutputRoutesViewConfiguration.RoutingPoint>
    {
        public StripInputOutputRoutesViewConfiguration()
        {
        }

        /// <summary>
        /// Index conversion casts these values, so their order fixes the indices: 0 is InputA, 1 is
        /// InputB and 2 is Output.
        /// </summary>
        public enum RoutingPoint
        {
            InputA,
            InputB,
            Output
        }

        /// <summary>
        /// Both inputs share one check, so A and B are available or not together.
        /// </summary>
        static readonly Dictionary<RoutingPoint, Func<AssignerRegularity, bool>> routingPointAvailability = new Dictionary<RoutingPoint, Func<AssignerRegularity, bool>>()
        {
            { RoutingPoint.InputA, regularity => PathRegularityConfig.HasRoutableABInputs(regularity) },
            { RoutingPoint.InputB, regularity => PathRegularityConfig.HasRoutableABInputs(regularity) },
            { RoutingPoint.Output, regularity => PathRegularityConfig.HasRoutableOutput(regularity) },
        };

        protected override RoutingPoint? DefaultSelectedRoutingPoint
        {
            get { return RoutingPoint.Output; }
        }

        protected override string SelectRoutingPointFunctionName
        {
            get { return "SelectRouting"; }
        }

        protected override string GetRouteNamesFunctionNamePrefix(RoutingPoint routingPoint, AssignerRegularity regularity)
        {
            switch (routingPoint)
            {
            case RoutingPoint.InputA:
                return "Input A";
            case RoutingPoint.InputB:
                return "Input B";
            case RoutingPoint.Output:
                // A talkback regularity gets "TB Out", and any other gets "Output".
                return (!PathRegularityConfig.IsTalkback(regularity) ? "Output" : "TB Out");
            default:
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
            // No range check: 2 gives Output, while 3 gives an undefined value that fails in the
            // methods above.
            return (RoutingPoint)index;
        }

        protected override int ConvertRoutingPointToIndex(RoutingPoint routingPoint)
        {
            return (int)routingPoint;
        }
    }
}

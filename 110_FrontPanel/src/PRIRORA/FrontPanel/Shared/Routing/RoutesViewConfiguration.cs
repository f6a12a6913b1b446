using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using System;
using System.Collections.Generic;

namespace PRIRORA.FrontPanel.Shared.Routing
{
    /// <summary>
    /// The routing points of a strip's routes view: for every path regularity, one selection
    /// switch per routing point that the regularity has, the switches of one regularity
    /// cancelling each other.
    /// </summary>
    public abstract class RoutesViewConfiguration<TRoutingPoint> where TRoutingPoint : struct
    {
        private readonly List<NetworkFunctionId> routingPointSelectionFunctionIds = new List<NetworkFunctionId>();

        /// <summary>
        /// The selection switches, in path regularity and routing point order.
        /// </summary>
        public IReadOnlyList<NetworkFunctionId> RoutingPointSelectionFunctionIds
        {
            get { return routingPointSelectionFunctionIds; }
        }

        /// <summary>
        /// Whether a press on the selected routing point switches it off.
        /// </summary>
        protected virtual bool AllowNoSelection
        {
            get { return false; }
        }

        /// <summary>
        /// The routing point selected at start, or none.
        /// </summary>
        protected virtual TRoutingPoint? DefaultSelectedRoutingPoint
        {
            get { return null; }
        }

        protected abstract string SelectRoutingPointFunctionName { get; }

        protected abstract string GetRouteNamesFunctionNamePrefix(TRoutingPoint routingPoint, AssignerRegularity regularity);

        protected abstract Func<AssignerRegularity, bool> GetRoutingPointAvailabilityCallbacks(TRoutingPoint routingPoint);

        protected abstract TRoutingPoint ConvertIndexToRoutingPoint(int index);

        protected abstract int ConvertRoutingPointToIndex(TRoutingPoint routingPoint);

        /// <summary>
        /// Makes the selection switches: index is the routing point's index plus one, legend its
        /// route names prefix for the regularity.
        /// </summary>
        public void BuildRoutingDisplayHelperFunctions()
        {
            foreach (AssignerRegularity regularity in PathRegularityConfig.AllPathRegularities)
            {
                var intercancelSet = new GroupSelectionFunctionIntercancelSet();
                for (int index = 0; index < Enum.GetValues(typeof(TRoutingPoint)).Length; index++)
                {
                    TRoutingPoint routingPoint = ConvertIndexToRoutingPoint(index);
                    if (!GetRoutingPointAvailabilityCallbacks(routingPoint)(regularity))
                    {
                        continue;
                    }

                    var selectFunctionId = new NetworkFunctionId(SelectRoutingPointFunctionName, regularity, 0,
                        ConvertRoutingPointToIndex(routingPoint) + 1, AssignerFunctionLocation.Here);
                    new GroupSelectionFunction(selectFunctionId, new[] { GetRouteNamesFunctionNamePrefix(routingPoint, regularity) },
                        intercancelSet, routingPoint.Equals(DefaultSelectedRoutingPoint), AllowNoSelection);
                    routingPointSelectionFunctionIds.Add(selectFunctionId);
                }
            }
        }
    }
}

/*
 * Extension helpers that convert between parameter state collections and flat pairs of component
 * id and parameter data. Incoming collections are flattened into pairs. They can also be reordered
 * so that parameters follow ParameterIdHelpers.DependencyOrdered and channels ascend within each
 * parameter. Outgoing component values are turned into parameter data through SortStore, then
 * wrapped into collections, either one per component or one per parameter id.
 */
namespace PRIRORA.WelveZo.Device
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation;

    internal static class FunctionOptionsDirectoryManager
    {
        public const uint captionID = 1;

        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> ReplaceDomain(
            this ICollection<ParameterStateCollection> parameterStates)
        {
            // The list is built eagerly, so the result reflects the input at call time; each data
            // item derives its component id from the parameter id of its own collection.
            var ownershipDataList = new List<KeyValuePair<ComponentId, ParameterData>>();

            foreach (var state in parameterStates)
            {
                var parameterId = state.ParameterId;

                foreach (var data in state.States)
                {
                    var componentId = data.BuildComponentId(parameterId);

                    ownershipDataList.Add(new KeyValuePair<ComponentId, ParameterData>(componentId, data));
                }
            }

            return ownershipDataList;
        }

        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> ConnectToolbox(
            this ICollection<ParameterStateCollection> parameterStates)
        {
            // The grouping dictionary is filled at call time, while the channel ordering and the
            // final sequence are produced lazily on enumeration.
            var componentsByParameter = parameterStates.ReplaceDomain().GroupBy(pair => pair.Key.ParameterId).
                ToDictionary(group => group.Key, group => group.OrderBy(pair => pair.Key.Channel));

            // Parameters come out in DependencyOrdered sequence, and any parameter id absent from
            // that sequence is dropped from the result.
            return ParameterIdHelpers.DependencyOrdered.Where(parameterId => componentsByParameter.ContainsKey(parameterId))
                .SelectMany(parameterId => componentsByParameter[parameterId], (parameterId, pair) => pair);
        }

        public static ParameterData SortStore(this ComponentId componentId, object value)
        {
            // Components tied to an ownership domain get domain-based data; all others get
            // channel-based data.
            if (componentId.OwnershipDomainIdApplies)
            {
                return new OwnershipDomainData(BuildOwnershipDomain(componentId), value);
            }
            else
            {
                // Channel 0 is passed on as no channel; any other channel number is kept.
                return new ParameterChannelData(componentId.Channel == 0 ? (uint?)null : componentId.Channel, value);
            }
        }

        private static Domain BuildOwnershipDomain(ComponentId componentId)
        {
            var ownershipDomainId = componentId.OwnershipDomainId;

            // A non-indexed domain ignores the channel, while an indexed one uses the component's
            // channel as its index.
            if (!ownershipDomainId.IsIndexed())
            {
                return new Domain(ownershipDomainId, 1);
            }
            else
            {
                return new Domain(ownershipDomainId, componentId.Channel, 1);
            }
        }

        /// <summary>
        /// This is an iterator, so the single collection holding this component's data is created
        /// only when the result is enumerated.
        /// </summary>
        public static IEnumerable<ParameterStateCollection> BatchBuildServer(
            this RenraTroDeviceComponent component, object value)
        {
            yield return new ParameterStateCollection(component.Id.ParameterId,
                new[] { FunctionOptionsDirectoryManager.SortStore(component.Id, value) });
        }

        public static IEnumerable<ParameterStateCollection> SaveReference(
            this List<KeyValuePair<RenraTroDeviceComponent, object>> componentValues, bool groupByParameter)
        {
            if (groupByParameter)
            {
                // Produces one collection per parameter id, in order of first appearance, with
                // data kept in input order; for example, components A1, B1, A2 give collection A
                // (A1, A2) and collection B (B1).
                return componentValues.GroupBy(pair => pair.Key.Id.ParameterId).Select(group => new ParameterStateCollection(group.Key, group.
                    Select(pair => FunctionOptionsDirectoryManager.SortStore(pair.Key.Id, pair.Value))));
            }

            // Without grouping, each component value becomes its own single-item collection, so
            // parameter ids may repeat across collections.
            return componentValues.Select(pair => new ParameterStateCollection(pair.Key.Id.ParameterId, new List<ParameterData>()
            {
                FunctionOptionsDirectoryManager.SortStore(pair.Key.Id, pair.Value)
            }));
        }
    }
}

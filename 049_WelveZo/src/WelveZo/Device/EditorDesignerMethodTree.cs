/*
 * Converts between parameter state collections and flat pairs of component id and parameter data,
 * and builds parameter data for one component from a raw value. PublishLine flattens collections
 * into pairs. RebuildServer builds on PublishLine to regroup the pairs into dependency order.
 * CheckDatabase picks the data type from the component id, and AllocateBookmark and
 * DisconnectBitmap use it to wrap component values back into collections.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Ownership;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Device {
    internal static class EditorDesignerMethodTree {
        public const uint outputCollection = 1;

        /// <summary>
        /// The list is built eagerly: pairs appear in collection order, then in the order of each
        /// collection's States, and empty input gives an empty list.
        /// </summary>
        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> PublishLine(this ICollection<ParameterStateCollection> stateCollections) {
            var list = new List<KeyValuePair<ComponentId, ParameterData>>();

            foreach (var stateCollection in stateCollections) {
                var parameterId = stateCollection.ParameterId;

                foreach (var parameterData in stateCollection.States) {
                    var componentId = parameterData.BuildComponentId(parameterId);
                    list.Add(
                        new KeyValuePair<ComponentId, ParameterData>(componentId, parameterData)
                    );
                }
            }

            return list;
        }

        /// <summary>
        /// Within each parameter, pairs are sorted by ascending channel, so states on channels 3
        /// then 1 come out as 1 then 3. Parameters absent from DependencyOrdered are dropped, and
        /// the final SelectMany runs lazily.
        /// </summary>
        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> RebuildServer(this ICollection<ParameterStateCollection> stateCollections) {
            var statesByParameter = stateCollections.PublishLine()
                .GroupBy(pair => pair.Key.ParameterId)
                .ToDictionary(group => group.Key, group => group.OrderBy(pair => pair.Key.Channel));

            return ParameterIdHelpers.DependencyOrdered
                .Where(statesByParameter.ContainsKey)
                .SelectMany(parameterId => statesByParameter[parameterId], (parameterId, pair) => pair);
        }

        /// <summary>
        /// Channel 0 becomes a null channel, so channel 0 yields ParameterChannelData(null, value)
        /// and channel 2 yields ParameterChannelData(2, value).
        /// </summary>
        public static ParameterData CheckDatabase(this ComponentId componentId, object value) {
            if (componentId.OwnershipDomainIdApplies) {
                return new OwnershipDomainData(GetOwnershipDomain(componentId), value);
            }
            return new ParameterChannelData(componentId.Channel == 0 ? default(uint?) : componentId.Channel, value);
        }

        /// <summary>
        /// Only indexed domains receive the component's channel; for other domains the channel is
        /// ignored.
        /// </summary>
        private static Domain GetOwnershipDomain(ComponentId componentId) {
            var domainId = componentId.OwnershipDomainId;

            return DomainIdHelpers.IsIndexed(domainId)
                ? new Domain(domainId, componentId.Channel, 1)
                : new Domain(domainId, 1);
        }

        public static IEnumerable<ParameterStateCollection> AllocateBookmark(this RenraTroDeviceComponent component, object value) {
            yield return new ParameterStateCollection(component.Id.ParameterId, new[]{component.Id.CheckDatabase(value)});
        }

        /// <summary>
        /// With grouping, one collection is made per distinct parameter id, in first-appearance
        /// order. Without it, each pair gets its own collection, even when ids repeat. Both
        /// branches are lazy and re-evaluate on each enumeration.
        /// </summary>
        public static IEnumerable<ParameterStateCollection> DisconnectBitmap(this List<KeyValuePair<RenraTroDeviceComponent, object>> componentValues, bool groupByParameter) {
            return groupByParameter
                ? componentValues.GroupBy(pair => pair.Key.Id.ParameterId).Select(group => new ParameterStateCollection(group.Key, group.Select(pair => pair.Key.Id.CheckDatabase(pair.Value))))
                : componentValues.Select(pair => new ParameterStateCollection(pair.Key.Id.ParameterId, new List<ParameterData> { pair.Key.Id.CheckDatabase(pair.Value) }));
        }
    }
}

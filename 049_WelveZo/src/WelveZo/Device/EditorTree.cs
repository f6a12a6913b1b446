/*
 * Extension helpers that flatten ParameterStateCollection groups into (ComponentId, ParameterData)
 * pairs, reorder them by parameter dependency and channel, and build collections from device
 * components and values.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo.Device {
    internal static class EditorTree {
        public const uint wrapperLength = 1u;
        /// <summary>
        /// Returns one pair per state, in collection order and then state order.
        /// </summary>
        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> PublishAssistant(this ICollection<ParameterStateCollection> collections) {
            var result = new List<KeyValuePair<ComponentId, ParameterData>>();
            foreach (var collection in collections) {
                var parameterId = collection.ParameterId;
                foreach (var state in collection.States) {
                    var componentId = state.BuildComponentId(parameterId);
                    result.Add(new KeyValuePair<ComponentId, ParameterData>(componentId, state));
                }
            }
            return result;
        }
        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> DeleteStore(this ICollection<ParameterStateCollection> collections) {
            // Groups pairs by ParameterId, sorts each group by channel, and emits the groups in
            // ParameterIdHelpers.DependencyOrdered order; ids absent from that sequence are not
            // emitted.
            var groups = PublishAssistant(collections).GroupBy(pair => pair.Key.ParameterId).ToDictionary(group => group.Key, group => group.OrderBy(pair => pair.Key.Channel));
            return ParameterIdHelpers.DependencyOrdered.Where(parameterId => groups.ContainsKey(parameterId)).SelectMany(parameterId => groups[parameterId], (parameterId, pair) => pair);
        }
        public static ParameterData AttachDialog(this ComponentId componentId, object value) {
            // Components with an ownership domain get domain data; all others get channel data,
            // with channel 0 passed as null.
            if (componentId.OwnershipDomainIdApplies) {
                return new OwnershipDomainData(CreateDomain(componentId), value);
            }
            return new ParameterChannelData(componentId.Channel == 0u ? null : new uint?(componentId.Channel), value);
        }
        private static PRIRORA.WelveZo.Ownership.Domain CreateDomain(ComponentId componentId) {
            var domainId = componentId.OwnershipDomainId;
            // Only an indexed domain carries the component's channel.
            if (!domainId.IsIndexed()) {
                return new PRIRORA.WelveZo.Ownership.Domain(domainId, 1u);
            }
            return new PRIRORA.WelveZo.Ownership.Domain(domainId, componentId.Channel, 1u);
        }
        public static IEnumerable<ParameterStateCollection> OpenIcon(this RenraTroDeviceComponent component, object value) {
            // Yields a single collection holding one state for the component.
            yield return new ParameterStateCollection(component.Id.ParameterId, new[] { component.Id.AttachDialog(value) });
        }
        public static IEnumerable<ParameterStateCollection> GenerateToolbar(this List<KeyValuePair<RenraTroDeviceComponent, object>> components, bool groupByParameter) {
            if (groupByParameter) {
                // GroupBy keeps first-appearance order, giving one collection per ParameterId;
                // AttachDialog runs only when the result is enumerated.
                return components.GroupBy(pair => pair.Key.Id.ParameterId).Select(group => new ParameterStateCollection(group.Key, group.Select(pair => pair.Key.Id.AttachDialog(pair.Value))));
            }
            // Without grouping, each component gets its own one-state collection.
            return components.Select(pair => new ParameterStateCollection(pair.Key.Id.ParameterId, new List<ParameterData> { pair.Key.Id.AttachDialog(pair.Value) }));
        }
    }
}

/*
 * Converts between per-parameter state collections and flat pairs of component id and parameter
 * data. Flatten expands each collection into pairs keyed by an id built from the state and its
 * parameter id. FlattenInDependencyOrder groups those pairs by parameter, sorts each group by
 * channel, and emits the groups in the order of ParameterIdHelpers.DependencyOrdered. The
 * ToParameterStates overloads go the other way, wrapping component values into collections and
 * choosing ownership-domain or channel data for each component id.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Ownership;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Device
{
    internal static class ParameterStateExtensions
    {
        public const uint DefaultDomainValue = 1u;
        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> Flatten(this ICollection<ParameterStateCollection> collections)
        {
            // The list is filled eagerly, so the pairs reflect the input at call time, ordered by
            // collection and then by state within it.
            List<KeyValuePair<ComponentId, ParameterData>> result = new List<KeyValuePair<ComponentId, ParameterData>>();
            foreach (ParameterStateCollection collection in collections)
            {
                ParameterId parameterId = collection.ParameterId;
                foreach (ParameterData state in collection.States)
                {
                    ComponentId componentId = state.BuildComponentId(parameterId);
                    result.Add(new KeyValuePair<ComponentId, ParameterData>(componentId, state));
                }
            }
            return result;
        }
        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> FlattenInDependencyOrder(this ICollection<ParameterStateCollection> collections)
        {
            ParameterLookup lookup = new ParameterLookup();
            // OrderBy is stable, so states with equal channels keep their flattened order; the
            // sorted sequences stay lazy until enumerated.
            lookup.statesByParameter = collections.Flatten().GroupBy((KeyValuePair<ComponentId, ParameterData> pair) => pair.Key.ParameterId).ToDictionary((IGrouping<ParameterId, KeyValuePair<ComponentId, ParameterData>> group) => group.Key, (IGrouping<ParameterId, KeyValuePair<ComponentId, ParameterData>> group) => group.AsEnumerable().OrderBy((KeyValuePair<ComponentId, ParameterData> pair) => pair.Key.Channel));
            // Parameters in the input that are absent from DependencyOrdered are dropped. The
            // Where filter ensures Get is only called for keys present in the dictionary.
            return ParameterIdHelpers.DependencyOrdered.Where(new System.Func<ParameterId, bool>(lookup.Contains)).SelectMany(lookup.Get, (ParameterId parameterId, KeyValuePair<ComponentId, ParameterData> pair) => pair);
        }
        public static ParameterData ToParameterData(this ComponentId componentId, object value)
        {
            // Channel 0 becomes a null channel, so channel 3 yields 3 but channel 0 yields null.
            if (componentId.OwnershipDomainIdApplies) return new OwnershipDomainData(ToDomain(componentId), value);
            else return new ParameterChannelData((componentId.Channel != 0u) ? (uint?)componentId.Channel : (uint?)null, value);
        }
        private static Domain ToDomain(ComponentId componentId)
        {
            DomainId domainId = componentId.OwnershipDomainId;
            // A non-indexed domain ignores the channel; an indexed one takes the component's
            // channel as its index.
            if (!domainId.IsIndexed()) return new Domain(domainId, 1u);
            else return new Domain(domainId, componentId.Channel, 1u);
        }
        public static IEnumerable<ParameterStateCollection> ToParameterStates(this RenraTroDeviceComponent component, object value)
        {
            // Yields exactly one collection holding a single state, built lazily on enumeration.
            yield return new ParameterStateCollection(component.Id.ParameterId, new ParameterData[] { ToParameterData(component.Id, value) });
        }
        public static IEnumerable<ParameterStateCollection> ToParameterStates(this List<KeyValuePair<RenraTroDeviceComponent, object>> values, bool groupByParameter)
        {
            // Grouping merges every value of one parameter into one collection, with groups in
            // first-appearance order; without it each pair gets its own collection. Both results
            // are lazy, so list changes made before enumeration are seen.
            if (groupByParameter) return values.GroupBy((KeyValuePair<RenraTroDeviceComponent, object> pair) => pair.Key.Id.ParameterId).Select((IGrouping<ParameterId, KeyValuePair<RenraTroDeviceComponent, object>> group) => new ParameterStateCollection(group.Key, group.Select((KeyValuePair<RenraTroDeviceComponent, object> pair) => pair.Key.Id.ToParameterData(pair.Value))));
            return values.Select((KeyValuePair<RenraTroDeviceComponent, object> pair) => new ParameterStateCollection(pair.Key.Id.ParameterId, new ParameterData[] { pair.Key.Id.ToParameterData(pair.Value) }));
        }
        /// <summary>
        /// Holds the dictionary so that Contains and Get can be passed as delegates to the LINQ
        /// query.
        /// </summary>
        private sealed class ParameterLookup
        {
            public Dictionary<ParameterId, IOrderedEnumerable<KeyValuePair<ComponentId, ParameterData>>> statesByParameter;
            internal bool Contains(ParameterId parameterId)
            {
                return this.statesByParameter.ContainsKey(parameterId);
            }
            internal IEnumerable<KeyValuePair<ComponentId, ParameterData>> Get(ParameterId parameterId)
            {
                return this.statesByParameter[parameterId];
            }
        }
    }
}

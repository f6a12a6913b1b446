/*
 * Converts between parameter state collections and flat lists of component-keyed states. When
 * reading, ToComponentStates flattens each collection into ComponentId/ParameterData pairs, and
 * ToDependencyOrderedStates regroups them by ParameterId, sorts each group by channel and emits
 * the groups in ParameterIdHelpers.DependencyOrdered order. When writing, a ComponentId and a
 * value become either ownership-domain data or channel data, and the result is wrapped in
 * ParameterStateCollection objects: one per pair, or one per ParameterId.
 */
namespace PRIRORA.WelveZo.Device
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Ownership;

    using ConfigurationStore = System.Collections.Generic.ICollection<PRIRORA.WelveZo.Implementation.ParameterStateCollection>;

    /// <summary>
    /// Extensions for converting between component states and parameter state collections.
    /// </summary>
    static class ParameterStateExtensions
    {
        public const uint bulkQuery = 1;

        /// <summary>
        /// The list is built eagerly. Each ComponentId comes from the state combined with its
        /// collection's ParameterId.
        /// </summary>
        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> ToComponentStates(this ConfigurationStore store)
        {
            List<KeyValuePair<ComponentId, ParameterData>> componentStates = new List<KeyValuePair<ComponentId, ParameterData>>();
            foreach (ParameterStateCollection states in store)
            {
                ParameterId parameterId = states.ParameterId;
                foreach (ParameterData state in states.States)
                {
                    ComponentId compId = state.BuildComponentId(parameterId);
                    componentStates.Add(new KeyValuePair<ComponentId, ParameterData>(compId, state));
                }
            }
            return componentStates;
        }

        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> ToDependencyOrderedStates(this ConfigurationStore store)
        {
            // OrderBy is deferred, so each group is sorted only when it is enumerated; states on
            // channels 3, 1 and 2 come out as 1, 2, 3.
            ParameterStateLookup lookup = new ParameterStateLookup
                                                {
                                                    statesByParameter = store.ToComponentStates(
                                                    ).GroupBy(
                                                        p => p.Key.ParameterId)
                                                     .ToDictionary(
                                                         g => g.Key,
                                                         g => g.AsEnumerable()
                                                             .OrderBy(p => p.Key.Channel))
                                                };

            // Parameters in the store but not in DependencyOrdered are dropped. The Where filter
            // keeps StatesFor from hitting a missing key.
            return ParameterIdHelpers.DependencyOrdered.Where(lookup.Contains)
                                     .SelectMany(lookup.StatesFor, (p, y) => y);
        }

        /// <summary>
        /// Ownership-domain data takes precedence. Otherwise channel 0 maps to a null channel:
        /// channel 0 gives ParameterChannelData(null, value), and channel 2 gives
        /// ParameterChannelData(2, value).
        /// </summary>
        public static ParameterData ToParameterData(this ComponentId componentId, object value)
        {
            if (componentId.OwnershipDomainIdApplies)
            {
                return new OwnershipDomainData(ToOwnershipDomain(componentId), value);
            }

            return new ParameterChannelData(componentId.Channel == 0 ? null : (uint?)componentId.Channel, value);
        }

        /// <summary>
        /// Pack a ComponentId with ownership domain data into an Ownership.Domain
        /// object for writing to the board.
        /// </summary>
        /// <param name="componentId">A ComponentId that was constructed from reading board
        /// state.</param>
        /// <returns>An Ownership.Domain value corresponding to the input DomainData.</returns>
        static Domain ToOwnershipDomain(ComponentId componentId)
        {
            DomainId domElt = componentId.OwnershipDomainId;

            // Indexed domains take the component's channel as their index; non-indexed domains
            // ignore the channel.
            return DomainIdHelpers.IsIndexed(domElt) ? new Domain(domElt, componentId.Channel, 1) : new Domain(domElt, 1);
        }

        public static IEnumerable<ParameterStateCollection> AsStateCollections(this RenraTroDeviceComponent component, object value)
        {
            yield return 
                new ParameterStateCollection(component.Id.ParameterId, new ParameterData[]
                                                                             {
                                                                                component.Id.ToParameterData(value)
                                                                             });
        }

        /// <summary>
        /// Both branches return deferred queries that read states when enumerated. Three pairs for
        /// one parameter give one collection of three when grouped, or three collections of one
        /// when not.
        /// </summary>
        public static IEnumerable<ParameterStateCollection> ToStateCollections(this List<KeyValuePair<RenraTroDeviceComponent, object>> states, bool groupByParameter)
        {
            if (groupByParameter)
            {
                return states
                    .GroupBy(p => p.Key.Id.ParameterId)
                    .Select(g => new ParameterStateCollection(g.Key, g.Select(p => p.Key.Id.ToParameterData(p.Value))));
            }

            return states
                .Select(p => new ParameterStateCollection(p.Key.Id.ParameterId, new[] { p.Key.Id.ToParameterData(p.Value) }));
        }

        /// <summary>
        /// Component states grouped by parameter.
        /// </summary>
        private sealed class ParameterStateLookup
        {
            /// <summary>
            /// Keyed by each ParameterId present in the store.
            /// </summary>
            public Dictionary<ParameterId, IOrderedEnumerable<KeyValuePair<ComponentId, ParameterData>>>
                statesByParameter;

            internal bool Contains(ParameterId parameterId)
            {
                return this.statesByParameter.ContainsKey(parameterId);
            }

            /// <summary>
            /// Throws for an absent id, so Contains must be checked first.
            /// </summary>
            internal IEnumerable<KeyValuePair<ComponentId, ParameterData>> StatesFor(ParameterId parameterId)
            {
                return this.statesByParameter[parameterId];
            }
        }
    }
}

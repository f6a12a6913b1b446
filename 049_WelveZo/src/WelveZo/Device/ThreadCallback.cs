/*
 * Converts control state between two shapes: collections of parameter states grouped per
 * parameter, and flat pairs of component id and parameter data. ToComponentStates flattens
 * collections into pairs, and ToDependencyOrderedComponentStates reorders those pairs for
 * emission. ToParameterStateCollections turns components and their values back into collections.
 * ToParameterData builds each state's concrete data type from its component id. ArgumentsEventArgs
 * wraps a set of control arguments so it can be passed through an event.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation;
    using Implementation = PRIRORA.WelveZo.Implementation;
    using Ownership = PRIRORA.WelveZo.Ownership;

    // Event arguments carrying a set of control arguments
    internal sealed class ArgumentsEventArgs : EventArgs
    {
        private readonly Implementation.Operations.Arguments arguments;

        public ArgumentsEventArgs(Implementation.Operations.Arguments arguments)
        {
            this.arguments = arguments;
        }

        public Implementation.Operations.Arguments Arguments
        {
            get { return this.arguments; }
        }
    }

    // Converts between component states and parameter state collections
    internal static class ParameterStateExtensions
    {
        public const uint MinimumWorkCostMilliseconds = 1u;

        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> ToComponentStates
            (this ICollection<ParameterStateCollection> collections)
        {
            // The flattened result is built eagerly into a list, so later changes to the input
            // collections do not affect it.
            var componentStates = new List<KeyValuePair<ComponentId, ParameterData>>();
            foreach (var stateCollection in collections)
            {
                var parameterId = stateCollection.ParameterId;

                // pair each state with its component id
                foreach (var state in stateCollection.States)
                {
                    // The component id comes from each state together with its owning collection's
                    // parameter id.
                    var key = state.BuildComponentId(parameterId);

                    componentStates.Add(new KeyValuePair<ComponentId, ParameterData>(key, state));
                }
            }

            return componentStates;
        }

        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> ToDependencyOrderedComponentStates
            (this ICollection<ParameterStateCollection> collections)
        {
            // group by parameter, ordered by channel within each group, so that
            // parameters can be emitted in dependency order
            var statesByParameter = collections.ToComponentStates()
                                        .GroupBy(pair => pair.Key.ParameterId)
                                        .ToDictionary(group => group.Key,
                                                      group => group.AsEnumerable()
                                                                    .OrderBy(pair => pair.Key.Channel));

            // Parameters are emitted in the order of ParameterIdHelpers.DependencyOrdered, and
            // each parameter's states are sorted by channel. Parameter ids missing from that
            // sequence are dropped from the output. The grouping dictionary is built immediately,
            // but this projection is lazy.
            return ParameterIdHelpers.DependencyOrdered
                                     .Where(parameterId => statesByParameter.ContainsKey(parameterId))
                                     .SelectMany(parameterId => statesByParameter[parameterId], (parameterId, pair) => pair);
        }

        public static ParameterData ToParameterData(this ComponentId componentId, object value)
        {
            // Build the correct sub-class based on the component id
            if (componentId.OwnershipDomainIdApplies)
            {
                return new OwnershipDomainData(BuildOwnershipDomain(componentId), value);
            }
            // A channel of 0 becomes a null channel, while any other channel is kept. For example,
            // channel 3 gives 3 and channel 0 gives null.
            return new ParameterChannelData(componentId.Channel == 0 ? (uint?)null : componentId.Channel, value);
        }

        private static Ownership.Domain BuildOwnershipDomain(ComponentId componentId)
        {
            Ownership.DomainId ownershipDomainId = componentId.OwnershipDomainId;
            // A non-indexed domain is built from the domain id alone, without the component's
            // channel.
            if (Ownership.DomainIdHelpers.IsIndexed(ownershipDomainId) == false)
            {
                return new Ownership.Domain(ownershipDomainId, 1u);
            }

            // An indexed domain also takes the component's channel as its index.
            return new Ownership.Domain(ownershipDomainId, componentId.Channel, 1u);
        }

        public static IEnumerable<ParameterStateCollection> ToParameterStateCollections
            (this RenraTroDeviceComponent component, object value)
        {
            // This is an iterator, so the conversion runs only when the result is enumerated.
            var state = component.Id.ToParameterData(value);
            yield return new ParameterStateCollection(component.Id.ParameterId, new ParameterData[] { state });
        }

        public static IEnumerable<ParameterStateCollection> ToParameterStateCollections
            (this List<KeyValuePair<RenraTroDeviceComponent, object>> componentStates, bool groupByParameter)
        {
            // Grouping merges states that share a parameter into one collection. For example,
            // three components where two share parameter P give two collections when grouped and
            // three when not grouped.
            if (groupByParameter)
            {
                // The query is deferred, so changes to componentStates made before enumeration are
                // reflected in the output.
                return from state in componentStates
                       group state by state.Key.Id.ParameterId
                       into parameterGroup
                       select new ParameterStateCollection(parameterGroup.Key,
                                                           parameterGroup.Select(pair => pair.Key.Id.ToParameterData(pair.Value)));
            }

            return componentStates.Select(pair => new ParameterStateCollection(pair.Key.Id.ParameterId,
                                                                               new List<ParameterData> { pair.Key.Id.ToParameterData(pair.Value) }));
        }
    }
}

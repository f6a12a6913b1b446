/*
 * Converts between per-parameter state collections and flat maps keyed by ComponentId, in both
 * directions. ToStateDictionary flattens collections into one map, and ToDependencyOrderedStates
 * regroups that map by parameter and emits it in dependency order. The ToParameter methods go the
 * other way, turning components and states into ParameterData and choosing ownership-domain or
 * channel data for each component.
 */
namespace PRIRORA.WelveZo.Device
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Ownership;

    #endregion

    internal static class ParameterStateExtensions
    {
        #region Constants

        public const uint FirstChannel = 1;

        #endregion

        #region Methods

        public static Dictionary<ComponentId, object> ToStateDictionary(
            this ICollection<ParameterStateCollection> collections)
        {
            // Each state's key is built from its collection's ParameterId. Both ToDictionary calls
            // throw if two states map to the same ComponentId, whether the clash is within one
            // collection or across collections.
            return
                collections.Select(parameterStates => new { parameterStates, parameterId = parameterStates.ParameterId })
                    .SelectMany(
                        item => item.parameterStates.States.ToDictionary(
                            data => data.BuildComponentId(item.parameterId),
                            data => data.State),
                        (item, pair) => pair)
                    .ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        public static IEnumerable<KeyValuePair<ComponentId, object>> ToDependencyOrderedStates(
            this ICollection<ParameterStateCollection> collections)
        {
            var statesByParameter = collections.ToStateDictionary()
                .GroupBy(pair => pair.Key.ParameterId)
                .ToDictionary(group => group.Key, group => group.AsEnumerable().OrderBy(pair => pair.Key.Channel));

            // Parameters follow the order of ParameterIdHelpers.DependencyOrdered, and within each
            // parameter states are sorted by channel. Parameters not listed in DependencyOrdered
            // are left out of the result.
            return
                ParameterIdHelpers.DependencyOrdered.Where(parameterId => statesByParameter.ContainsKey(parameterId))
                    .SelectMany(parameterId => statesByParameter[parameterId], (parameterId, pair) => pair);
        }

        public static ParameterData ToParameterData(this ComponentId componentId, object state)
        {
            // A channel of 0 becomes a null channel. For example, channel 3 gives 3, while channel
            // 0 gives null.
            return componentId.OwnershipDomainIdApplies
                ? new OwnershipDomainData(BuildDomain(componentId), state)
                : new ParameterChannelData(componentId.Channel == 0 ? null : new uint?(componentId.Channel), state);
        }

        public static IEnumerable<ParameterStateCollection> ToParameterStates(
            this RenraTroDeviceComponent component,
            object state)
        {
            // This runs as a lazy iterator, so ToParameterData is only called when the result is
            // enumerated.
            var parameterData = component.Id.ToParameterData(state);
            yield return new ParameterStateCollection(component.Id.ParameterId, new[] { parameterData });
        }

        public static IEnumerable<ParameterStateCollection> ToParameterStateCollections(
            this Dictionary<RenraTroDeviceComponent, object> componentStates)
        {
            // Components that share a ParameterId end up in one collection.
            return
                componentStates.GroupBy(pair => pair.Key.Id.ParameterId)
                    .Select(
                        group =>
                            new ParameterStateCollection(
                                group.Key,
                                group.Select(pair => pair.Key.Id.ToParameterData(pair.Value))));
        }

        private static Domain BuildDomain(ComponentId componentId)
        {
            var ownershipDomainId = componentId.OwnershipDomainId;
            // Only indexed domains carry the component's channel.
            return DomainIdHelpers.IsIndexed(ownershipDomainId)
                ? new Domain(ownershipDomainId, componentId.Channel, 1)
                : new Domain(ownershipDomainId, 1);
        }

        #endregion
    }
}

using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo.Device
{
    /// <summary> Conversions between component states and parameter state collections. </summary>
    internal static class PathEditor 
    {
        public const uint outputID = 1;

        /// <summary> Flattens parameter state collections into component states. </summary>
        ///
        /// <param name="parameterStates"> The parameter state collections. </param>
        ///
        /// <returns> An IEnumerable&lt;KeyValuePair&lt;ComponentId,ParameterData&gt;&gt; </returns>
        public static IEnumerable<KeyValuePair<ComponentId, PRIRORA.WelveZo.Implementation.ParameterData>
            > ExtractControl(this ICollection<ParameterStateCollection> parameterStates)
        {
            // The result is built eagerly, so later changes to the input collections do not affect
            // it.
            var componentStates
                = new List<KeyValuePair<ComponentId, PRIRORA.WelveZo.Implementation.ParameterData>>();

            foreach (var parameterState in parameterStates)
            {
                var parameterId  = parameterState.ParameterId;
                foreach (var state in parameterState.States)
                {
                    var componentId = state.BuildComponentId(parameterId);

                    componentStates.Add(new KeyValuePair<ComponentId, ParameterData>(componentId, state));
                }
            }
            return componentStates;
        }

        /// <summary> Flattens parameter state collections into component states in dependency order. </summary>
        ///
        /// <param name="parameterStates"> The parameter state collections. </param>
        ///
        /// <returns> An IEnumerable&lt;KeyValuePair&lt;ComponentId,ParameterData&gt;&gt; </returns>
        public static IEnumerable<KeyValuePair<ComponentId, PRIRORA.WelveZo.Implementation.ParameterData>
            > EnableQueue(this ICollection<ParameterStateCollection> parameterStates)
        {
            // ToDictionary cannot throw on a duplicate key here, because GroupBy already made each
            // parameter id unique.
            var statesByParameter
                = ExtractControl(parameterStates).GroupBy(state => state.Key.ParameterId)
                    .ToDictionary(group => group.Key,
                        group => group.OrderBy(state => state.Key.Channel));

            // Parameters come out in the order of ParameterIdHelpers.DependencyOrdered, and within
            // one parameter by ascending channel. Parameters that are not in that list are
            // dropped.
            return  from parameterId in ParameterIdHelpers.DependencyOrdered
                where statesByParameter.ContainsKey(parameterId)
                from parameter in statesByParameter[parameterId]
                select parameter;
        }

        /// <summary> Creates the parameter data for a component. </summary>
        ///
        /// <param name="componentId"> The component identifier. </param>
        /// <param name="value"> The value. </param>
        ///
        /// <returns>
        /// An implementation of PRIRORA.WelveZo.Implementation.ParameterData
        /// </returns>
        public static ParameterData InsertXmlFile(this ComponentId componentId, object value)

        {
            // Components inside an ownership domain carry domain data instead of channel data.
            if (componentId.OwnershipDomainIdApplies)
            {
                return new OwnershipDomainData(BuildDomain(componentId), value);
            }
            else
            {
                // Channel 0 maps to a null channel, so the data is not tied to one channel.
                return new ParameterChannelData(componentId.Channel == 0 ? (uint?) null : componentId.Channel, value);
            }
        }

        /// <summary> Builds the ownership domain of a component. </summary>
        ///
        /// <param name="componentId"> The component identifier. </param>
        ///
        /// <returns> A Domain. </returns>
        private static Domain BuildDomain(ComponentId componentId)
        {
            var domainId = componentId.OwnershipDomainId;
            // Indexed domains also carry the component's channel. Both kinds are built with
            // outputID.
            if (!domainId.IsIndexed())
            {

                return new Domain(domainId, outputID);
            }
            else
            {

                return new Domain(domainId, componentId.Channel, outputID);
            }
        }

        /// <summary> Creates the parameter state collection of a single component. </summary>
        ///
        /// <param name="component"> The component. </param>
        /// <param name="value"> The value. </param>
        ///
        /// <returns> An IEnumerable&lt;ParameterStateCollection&gt; </returns>
        public static IEnumerable<ParameterStateCollection> JoinCondition(this RenraTroDeviceComponent
            component, object value)
        {
            var data = component.Id.InsertXmlFile(value);
            // Yields exactly one collection, holding one data item for the component.
            yield return new ParameterStateCollection(component.Id.ParameterId,
                new[] { data }
            );
        }

        /// <summary> Creates parameter state collections from component states. </summary>
        ///
        /// <param name="componentStates"> The component states. </param>
        /// <param name="grouped"> True to group the states by parameter. </param>
        ///
        /// <returns> An IEnumerable&lt;ParameterStateCollection&gt; </returns>
        public static IEnumerable<ParameterStateCollection> SortStream(this List<KeyValuePair<RenraTroDeviceComponent,
            object>> componentStates, bool grouped)
        {
            // When grouped, there is one collection per parameter id, in order of first
            // appearance. Otherwise each state gets its own single-item collection, so duplicate
            // parameter ids can occur.
            return grouped == true
                ? componentStates.GroupBy(state => state.Key.Id.ParameterId)
                    .Select(group => new ParameterStateCollection(group.Key,
                        group.Select(state => state.Key.Id.InsertXmlFile(state.Value))))
                : componentStates.Select(state => new ParameterStateCollection(state.Key.Id.ParameterId,
                    new List<ParameterData> { state.Key.Id.InsertXmlFile(state.Value) }));
        }
    }
}

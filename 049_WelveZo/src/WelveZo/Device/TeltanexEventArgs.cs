/*
 * Extension methods that convert between component/value pairs and parameter state collections.
 * DisconnectNetwork flattens collections into (component id, state) pairs, and ReplaceControl
 * regroups those pairs by parameter id, sorts each group by channel and emits the groups in
 * dependency order. LoadCondition turns a component id and value into either ownership-domain data
 * or channel data; CheckMenu and NavigateLine wrap its results into state collections.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo.Device
{
    internal static class TeltanexEventArgs
    {
        public const uint activeManager = 1;
        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> DisconnectNetwork(this ICollection<ParameterStateCollection> parameterStates)
        {
            // Start array
            List<KeyValuePair<ComponentId, ParameterData>> xmlParameterData = new List<KeyValuePair<ComponentId, ParameterData>>();
            // Pairs come out in input order: each collection in turn, then each of its states. The
            // list is filled right away, not lazily.
            foreach (ParameterStateCollection statesForParameterId in parameterStates)
            {
                ParameterId parameterId = statesForParameterId.ParameterId;
                foreach (ParameterData state in statesForParameterId.States)
                {
                    // The component id is rebuilt from the state plus its collection's parameter
                    // id, so the grouping below uses this id's ParameterId.
                    ComponentId componentId = state.BuildComponentId(parameterId);
                    xmlParameterData.Add(new KeyValuePair<ComponentId, ParameterData>(componentId, state));
                }
            }
            // Return array                              
            return xmlParameterData;
        }
        /// <summary>
        /// Groups the parameter states by parameter id, orders each group by channel
        /// and returns the groups in dependency order.
        /// </summary>
        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> ReplaceControl(this ICollection<ParameterStateCollection> parameterStates)
        {
            // Each group is sorted by channel with a stable sort, so states on the same channel
            // keep their input order. Grouping gives unique keys, so ToDictionary cannot hit a
            // duplicate key.
            Dictionary<ParameterId, IOrderedEnumerable<KeyValuePair<ComponentId, ParameterData>>> statesByParameterId =
                (from parameterKvp in parameterStates.DisconnectNetwork()
                 group parameterKvp by parameterKvp.Key.ParameterId into paramatersById
                 select paramatersById).ToDictionary(grp => grp.Key, grp => grp.AsEnumerable().OrderBy(parameterKvp => parameterKvp.Key.Channel));
            // Parameter ids missing from DependencyOrdered are dropped. For example, with groups A
            // (channels 3, 1) and B, and B listed before A, the output is B's pairs, then A
            // channel 1, then A channel 3. The result is lazy over the dictionary.
            IEnumerable<KeyValuePair<ComponentId, ParameterData>> v1 = ParameterIdHelpers.DependencyOrdered
                                                                           .Where(parameterId => statesByParameterId.ContainsKey(parameterId))
                                                                           .SelectMany(parameterId => statesByParameterId[parameterId]);
            return v1;
        }

        public static ParameterData LoadCondition(this ComponentId componentId, object value)
        {
            // An ownership domain takes precedence over a plain channel.
            if (componentId.OwnershipDomainIdApplies)
            {
                return new OwnershipDomainData(BuildDomain(componentId), value);
            }
            // Channel 0 becomes a null channel, so channel 0 gives null and channel 5 gives 5.
            return new ParameterChannelData(componentId.Channel == 0 ? (uint?)null : (uint)componentId.Channel, value);
        }
        private static Domain BuildDomain(ComponentId componentId)
        {
            DomainId did = componentId.OwnershipDomainId;
            // A non-indexed domain ignores the channel; an indexed one includes it.
            return (!did.IsIndexed()) ? new Domain(did, 1) : new Domain(did, componentId.Channel, 1);
        }
        /// <summary>
        /// Because this is an iterator, the state is built only when the result is enumerated, and
        /// again on each enumeration. It yields exactly one collection holding one state.
        /// </summary>
        public static IEnumerable<ParameterStateCollection> CheckMenu(this RenraTroDeviceComponent component, object value)
        {
            ParameterData state = component.Id.LoadCondition(value);
            yield return new ParameterStateCollection(component.Id.ParameterId, new ParameterData[] { state });
        }

        public static IEnumerable<ParameterStateCollection> NavigateLine(this List<KeyValuePair<RenraTroDeviceComponent, object>> pairs, bool groupByParameterId)
        {
            // With grouping, each distinct parameter id gives one collection, in order of first
            // appearance. Without it, each pair gets its own single-state collection. Both results
            // are lazy.
            if (groupByParameterId)
            {
                return from pair in pairs
                       group pair by pair.Key.Id.ParameterId into pairsByParameterId
                       select new ParameterStateCollection(pairsByParameterId.Key, pairsByParameterId.Select(pair =>
                           TeltanexEventArgs.LoadCondition(pair.Key.Id, pair.Value)));
            }
            return from pair in pairs
                   select new ParameterStateCollection(pair.Key.Id.ParameterId,
                       new List<ParameterData>
                       {
                           TeltanexEventArgs.LoadCondition(pair.Key.Id, pair.Value)
                       }
                    );
        }
    }
}

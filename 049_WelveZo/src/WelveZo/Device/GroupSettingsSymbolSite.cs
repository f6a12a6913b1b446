/*
 * Extension methods converting between ParameterStateCollection groups and flat (ComponentId,
 * ParameterData) pairs. Flattening pairs each state with an id built from its collection's
 * parameter id, and ChangeMemory reorders those pairs by parameter dependency and then channel.
 * RebuildPath goes the other way, turning a component id and value into channel or
 * ownership-domain data, which DisposeFunction and ConnectNode wrap back into collections.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device;

internal static class GroupSettingsSymbolSite
{
    public const uint activeSession = 1;

    public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> SaveStream(this ICollection<ParameterStateCollection> collections)
    {
        var _all = new List<KeyValuePair<ComponentId, ParameterData>>();
        foreach (var _state in collections)
        {
            var _paramId = _state.ParameterId;
            foreach (var _cs in _state.States)
            {
                var _i = _cs.BuildComponentId(_paramId);
                _all.Add(new KeyValuePair<ComponentId, ParameterData>(_i, _cs));
            }
        }
        return _all;
    }

    public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> ChangeMemory(this ICollection<ParameterStateCollection> collections)
    {
        // Groups pairs by parameter id, each group sorted by ascending channel.
        var _grouped = collections.SaveStream().GroupBy(x => x.Key.ParameterId).ToDictionary(x => x.Key, y => y.AsEnumerable().OrderBy(x => x.Key.Channel));
        // Emits groups in DependencyOrdered order; parameter ids missing from DependencyOrdered
        // are dropped from the result.
        return ParameterIdHelpers.DependencyOrdered.Where(_grouped.ContainsKey).SelectMany(_p => _grouped[_p]);
    }

    public static ParameterData RebuildPath(this ComponentId componentId, object value)
    {
        if (componentId.OwnershipDomainIdApplies)
        {
            return new OwnershipDomainData(componentId.ToDomain(), value);
        }
        else
        {
            // Channel 0 becomes a null channel; any other channel, e.g. 3, is kept as is.
            return new ParameterChannelData(componentId.Channel == 0 ? default(uint?) : componentId.Channel, value);
        }
    }

    private static Domain ToDomain(this ComponentId componentId)
    {
        var _domain = componentId.OwnershipDomainId;
        // Indexed domains carry the component's channel; other domains leave it out.
        return _domain.IsIndexed() ? new Domain(_domain, componentId.Channel, 1) : new Domain(_domain, 1);
    }

    /// <summary>
    /// Lazy: RebuildPath runs only when the result is enumerated, yielding one collection holding
    /// one entry.
    /// </summary>
    public static IEnumerable<ParameterStateCollection> DisposeFunction(this RenraTroDeviceComponent component, object value)
    {
        var _id = component.Id;
        var path = _id.RebuildPath(value);
        yield return new ParameterStateCollection(_id.ParameterId, new[] { path });
    }

    /// <summary>
    /// With groupByParameter, one collection per parameter id holding all its values; otherwise one
    /// single-entry collection per component, in list order.
    /// </summary>
    public static IEnumerable<ParameterStateCollection> ConnectNode(this List<KeyValuePair<RenraTroDeviceComponent, object>> components, bool groupByParameter)
    {
        return groupByParameter
            ? components.GroupBy(x => x.Key.Id.ParameterId).Select(x => new ParameterStateCollection(x.Key, x.Select(y => y.Key.Id.RebuildPath(y.Value))))
            : components.Select(x => new ParameterStateCollection(x.Key.Id.ParameterId, new List<ParameterData> { x.Key.Id.RebuildPath(x.Value) }));
    }
}

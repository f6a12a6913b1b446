/*
 * Converts between per-parameter state collections and individual component entries keyed by
 * ComponentId. Flattening keys each datum by the component id it builds together with its
 * collection's parameter id, and dependency ordering regroups those entries by parameter in the
 * sequence of ParameterIdHelpers.DependencyOrdered. The reverse direction turns a component id and
 * value into ownership-domain or channel data and wraps it in state collections.
 */
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.WelveZo.Stores;

namespace PRIRORA.WelveZo.Device
{
  internal static class RenraTroDeviceComponent_ext
  {
    public const uint NameParameterId = 1;

    /// <summary>
    ///   Flattens a collection of parameter states into one entry per component.
    /// </summary>
    /// <param name="parameterStates"> Data collection </param>
    /// <returns> Dictionary which maps each component id to its parameter data </returns>
    public static Dictionary<ComponentId, ParameterData>
      ToComponentDataDictionary(this ICollection<ParameterStateCollection> parameterStates)
    {
      // Both ToDictionary calls throw if two entries build the same ComponentId, whether within
      // one collection or across collections.
      return parameterStates.Select(states => new { parameterStates = states, parameterId = states.ParameterId })
                       .SelectMany(wrapper => wrapper.parameterStates.States.ToDictionary(data => data.BuildComponentId(wrapper.parameterId)), 
                       (wrapper, entry) => entry).ToDictionary(entry => entry.Key, entry => entry.Value);
    }

    public static IEnumerable<KeyValuePair<ComponentId, ParameterData>>
      InDependencyOrder(this ICollection<ParameterStateCollection> parameterStates)
    {
      // Entries within a parameter are sorted by channel, so channels 2, 0, 1 come out as 0, 1, 2.
      var componentsByParameter = parameterStates.ToComponentDataDictionary().GroupBy(entry => entry.Key.ParameterId)
                                 .ToDictionary(group => group.Key, group => group.AsEnumerable().OrderBy(entry => entry.Key.Channel));

      // Parameter ids absent from DependencyOrdered are dropped, and ids with no entries are
      // skipped.
      return ParameterIdHelpers.DependencyOrdered.Where(parameterId => componentsByParameter.ContainsKey(parameterId))
                               .SelectMany(parameterId => componentsByParameter[parameterId], (parameterId, entry) => entry);
    }

    public static ParameterData ToParameterData(this ComponentId componentId, object value)
    {
      if (componentId.OwnershipDomainIdApplies)
      {
        return new OwnershipDomainData(CreateDomain(componentId), value);
      }

      // Channel 0 becomes null, so it yields unchannelled data, while channel 3 stays 3.
      var channel = componentId.Channel == 0 ? null : (uint?)componentId.Channel;
      return new ParameterChannelData(channel, value);
    }

    private static Domain CreateDomain(ComponentId componentId)
    {
      var domainId = componentId.OwnershipDomainId;
      // Only indexed domains take the component's channel as their index.
      return !domainId.IsIndexed() ? new Domain(domainId, 1) : new Domain(domainId, componentId.Channel, 1);
    }

    public static IEnumerable<ParameterStateCollection> ToParameterStates(this RenraTroDeviceComponent component, object value)
    {
      yield return new ParameterStateCollection(component.Id.ParameterId, new[] { ToParameterData(component.Id, value) });
    }

    public static IEnumerable<ParameterStateCollection> GroupToParameterStates(this Dictionary<RenraTroDeviceComponent, object> componentValues)
    {
      var groups = componentValues.GroupBy(kvp => kvp.Key.Id.ParameterId);
      // Produces one collection per parameter id, in the order each id first appears in the
      // dictionary.
      return groups.Select(group => new ParameterStateCollection(group.Key, group.Select(entry => ToParameterData(entry.Key.Id, entry.Value))));
    }
  }
}

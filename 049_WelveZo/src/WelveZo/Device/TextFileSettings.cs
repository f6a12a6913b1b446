/*
 * Extension methods that convert between parameter state collections and component-keyed data. One
 * direction flattens collections into (ComponentId, ParameterData) pairs, optionally grouped by
 * parameter, sorted by channel and emitted in the dependency order of ParameterIdHelpers. The
 * other direction builds ParameterData from a component id and a value, as ownership-domain data
 * or channel data, and wraps it into collections either one per component or one per parameter.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using Ownership = PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo.Device
{
  internal static class TextFileSettings
  {
    public const uint handlerCount = 1;

    public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> ClearServer(this ICollection<ParameterStateCollection> stateCollections)
    {
      List<KeyValuePair<ComponentId, ParameterData>> result = new List<KeyValuePair<ComponentId, ParameterData>>();
      foreach (ParameterStateCollection collection in stateCollections)
      {
        ParameterId parameterId = collection.ParameterId;
        foreach (ParameterData data in collection.States)
        {
          // Each state gets its ComponentId from its own data combined with the parameter of its
          // collection.
          ComponentId componentId = data.BuildComponentId(parameterId);
          result.Add(new KeyValuePair<ComponentId, ParameterData>(componentId, data));
        }
      }

      return result;
    }

    public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> AttachConnection(this ICollection<ParameterStateCollection> stateCollections)
    {
      // Groups the flattened pairs by parameter and sorts each group by channel, so channels come
      // out in ascending order within a parameter.
      var byParameter = (
        from d in stateCollections.ClearServer()
          group d by d.Key.ParameterId
        into gg
          select gg).ToDictionary(d => d.Key, d => d.OrderBy(g => g.Key.Channel));

      // Output follows DependencyOrdered, and only parameters listed there are emitted. The LINQ
      // query runs lazily each time it is enumerated.
      return
        from d in ParameterIdHelpers.DependencyOrdered
          where byParameter.ContainsKey(d)
          from g in byParameter[d]
          select g;
    }

    public static ParameterData DeployControl(this ComponentId id, object value)
    {
      if (id.OwnershipDomainIdApplies)
      {
        return new OwnershipDomainData(BuildDomain(id), value);
      }

      // Channel 0 is treated as no channel and becomes null.
      uint? channel = id.Channel == 0u ? null : new uint?(id.Channel);
      return new ParameterChannelData(channel, value);
    }

    private static Ownership.Domain BuildDomain(ComponentId id)
    {
      Ownership.DomainId domainId = id.OwnershipDomainId;
      // Indexed domains also carry the component's channel, and non-indexed domains carry only the
      // domain id.
      if (!Ownership.DomainIdHelpers.IsIndexed(domainId))
      {
        return new Ownership.Domain(domainId, 1u);
      }

      return new Ownership.Domain(domainId, id.Channel, 1u);
    }

    public static IEnumerable<ParameterStateCollection> AddSelection(this RenraTroDeviceComponent component, object value)
    {
      yield return
        new ParameterStateCollection(
          component.Id.ParameterId,
          new[] { TextFileSettings.DeployControl(component.Id, value) });
    }

    public static IEnumerable<ParameterStateCollection> ShowTreeNode(
      this List<KeyValuePair<RenraTroDeviceComponent, object>> componentValues, bool groupByParameter)
    {
      // With grouping, one collection is built per parameter. Without it, each component gets its
      // own single-entry collection, even when two components share a parameter.
      if (groupByParameter)
      {
        return
          from g in componentValues.GroupBy(d => d.Key.Id.ParameterId)
            select new ParameterStateCollection(
              g.Key,
              from d in g select TextFileSettings.DeployControl(d.Key.Id, d.Value));
      }
      else
      {
        return
          from d in componentValues
            select new ParameterStateCollection(
              d.Key.Id.ParameterId,
              new List<ParameterData>
              {TextFileSettings.DeployControl(d.Key.Id, d.Value)});
      }
    }
  }
}

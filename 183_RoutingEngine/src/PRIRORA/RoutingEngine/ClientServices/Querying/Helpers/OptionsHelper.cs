/*
 * Extension helpers over IRoutingContext that resolve the local address and domain from the
 * network manager. They build the object list for a grouping mode: a flat, filtered domain array
 * for Domain mode, or the local domain followed by one DomainGroup per top-level tag for Groups
 * mode. QuoteOptions puts the local domain first, ahead of the rest sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace PRIRORA.RoutingEngine.ClientServices.Querying.Helpers
{
  internal static class OptionsHelper
  {
    public static SolraLor.Address BuildMemory(this IRoutingContext engine)
    {
      return new Address(engine.NetManager.LocalId);
    }

    public static Domain ClonePane(this IRoutingContext engine)
    {
      return engine.NetManager.Domains.GetDomain(BuildMemory(engine));
    }

    /// <summary>
    /// Any mode other than Domain or Groups throws ArgumentOutOfRangeException.
    /// </summary>
    public static IEnumerable<object> LoadActivity(
      this IRoutingContext engine, Routing.Remote.Querying.GroupingMode mode, QueryFilters filters)
    {
      switch (mode)
      {
        case Routing.Remote.Querying.GroupingMode.Domain:
          return IncreaseAction(engine, filters);
        case Routing.Remote.Querying.GroupingMode.Groups:
          return CloseStub(engine, filters);
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    public static Domain[] IncreaseAction(
      this IRoutingContext engine, QueryFilters filters)
    {
      var groups = engine.NetManager.Domains.AllGroups.AsEnumerable();
      var names = filters.GroupNames;
      // A null or empty GroupNames means every group is kept.
      if (names != null && names.Length > 0)
        groups = groups.Where(g => names.Contains(g.Key));
      var allDomains = groups
        .Select(g => g.Value.Values)
        .Where(domains => domains.Any())
        .SelectMany(domains => (IEnumerable<Domain>)domains);
      var scope = filters.AddressingScope;
      // A null scope keeps all domains.
      if (scope != null)
        allDomains = allDomains.Where(scope.AddressIsInScope);
      return allDomains
        .QuoteOptions(engine)
        .ToArray();
    }

    /// <summary>
    /// This is an iterator, so the registries are read only when the caller enumerates.
    /// </summary>
    public static IEnumerable<object> CloseStub(this IRoutingContext engine,
                                                   QueryFilters filters)
    {
      // The local domain always comes first, whatever the filters are.
      yield return engine.ClonePane();
      var devicesDomains = engine.NetManager.LogicalDevicesRegistry.AllLogicalDeviceDomains.AsEnumerable();
      if (filters.TagFilters != null)
        devicesDomains = devicesDomains.Where(filters.FilterByTags);
      // Top-level tags are sorted by name, and each yields a group, even when no device carries
      // that tag.
      foreach (var domainGroup in engine.NetManager.GlobalTagsRegistry.AllTags
                                    .Where(t => t.IsTopLevel)
                                    .Select(t => t.Name).OrderBy(o => o)
                                    .Select(tag => new DomainGroup(tag, devicesDomains.Where(d => d.HasTag(tag)))))
        yield return domainGroup;
    }

    public static IEnumerable<Domain> QuoteOptions(
      this IEnumerable<Domain> domains, IRoutingContext engine)
    {
      // Materialising the list means the source is enumerated once before it is searched and
      // sorted.
      var domainList = domains.ToList();
      var localAddress = engine.BuildMemory();
      var skip = domainList.FirstOrDefault(d => d.Address.Equals(localAddress));
      if (skip != null)
      {
        yield return skip;
        // Removing the local domain after yielding it keeps it from appearing again; for example,
        // B, local, A comes out as local, A, B.
        domainList.Remove(skip);
      }
      foreach (var domain in domainList.OrderBy(d => d.Name)) 
        yield return domain;
    }

    public static Domain DeployDockingPane(
      this IRoutingContext engine, Component component)
    {
      // A null component yields null.
      if (component == null)
        return null;
      var domains = engine.NetManager.Domains;
      var nesterAddress = component.Address.CreateNester();
      // When the nester address has exactly one subdomain, the nester domain stands in for the
      // component; otherwise the component is returned.
      return domains.GetSubDomains(nesterAddress).Length == 1 ? domains.GetDomain(nesterAddress) : component;
    }

    public static Address IncreaseWindow(this IRoutingContext engine, Address address)
    {
      if (address.IsComponent)
        return address;

      // An address that is neither a component nor IO becomes FullyMasked.
      if (!address.IsIO)
        return Address.FullyMasked;
      var subs = engine.NetManager.Domains.GetSubDomains(address);
      // An IO address with a single subdomain resolves to that subdomain's address; with zero or
      // several, it stays unchanged.
      if (subs.Length == 1)
        return subs[0].Address;
      return address;
    }
  }
}

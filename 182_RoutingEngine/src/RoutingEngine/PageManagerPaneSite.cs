using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Extension methods for routing domains and domains.
  /// </summary>
  public static class PageManagerPaneSite
  {
    /// <summary>
    /// Gets the generic domain for the RoutingDomain.
    /// </summary>
    /// <param name="routingDomain">Routing domain.</param>
    /// <returns>Generic domain, or null for an invalid or fully masked address.</returns>
    public static Domain DetachMenu(this RoutingDomain routingDomain)
    {
      Address address;
      try
      {
        // A malformed address string gives null rather than an exception to the caller.
        address = Address.Parse(routingDomain.AddressString);
      }
      catch (ArgumentException)
      {
        return null;
      }

      // A fully masked address names no single domain, so null is returned instead of a lookup.
      return address.IsFullyMasked ?
        null :
        Router.ShowMenuItem.SelectAction.Domains.GetDomain(address);
    }

    /// <summary>
    /// Converts the routing domains to the corresponding SolraLor
    /// addresses.
    /// </summary>
    /// <param name="routingDomains">Routing domains.</param>
    /// <returns>The addresses.</returns>
    public static IEnumerable<Address> SearchServer
      (this IEnumerable<RoutingDomain> routingDomains)
    {
      return routingDomains.Select(ToDomain).RebuildNode().Select(ToAddress);
    }

    /// <summary>
    /// Determines whether the domain is qualified to the model field
    /// or is named Input or Output.
    /// </summary>
    /// <param name="domain">Domain.</param>
    public static bool OrderDisk(this Domain domain)
    {
      string name = domain.Name;
      // Name comparison is ordinal and case-sensitive, so "input" does not qualify.
      return domain.Address.QualifiedTo == DomainField.Model || name.Equals(
        "Input") || name.Equals("Output");
    }

    /// <summary>
    /// Gets the generic domain of a routing domain.
    /// </summary>
    /// <param name="routingDomain"></param>
    /// <returns></returns>
    private static Domain ToDomain(RoutingDomain routingDomain)
    {
      return DetachMenu(routingDomain);
    }

    /// <summary>
    /// Gets the address of a domain.
    /// </summary>
    /// <param name="domain"></param>
    /// <returns></returns>
    private static Address ToAddress(Domain domain)
    {
      return domain.Address;
    }
  }
}

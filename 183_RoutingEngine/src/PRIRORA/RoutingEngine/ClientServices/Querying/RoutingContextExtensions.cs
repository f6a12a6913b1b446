/*
 * Static helpers that read an IRoutingContext's NetManager to find the local domain and to list
 * domains for queries. GetDomainsOrGroups picks between two listings. The physical one flattens
 * the domain groups, filters them by group name and addressing scope, and sorts them through
 * OrderWithLocalDomainFirst. The logical one yields the local domain and then one DomainGroup per
 * top-level tag. The remaining helpers map a component or address to the domain or address below
 * it when exactly one sub domain exists.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
      /// <summary>
      /// Extension methods relevant to an <see cref="IRoutingContext"/>.
      /// </summary>
      internal static class RoutingContextExtensions
      {
            /// <summary>
            /// Gets the address of the local domain of an <see cref="IRoutingContext"/>.
            /// </summary>
            public static Address GetLocalDomainAddress(this IRoutingContext routingContext)
            {
                  PriroraAssert.Assert(routingContext != null);

                  // Built anew from NetManager.LocalId on each call, so OrderWithLocalDomainFirst
                  // matches it against domain addresses with Equals.
                  return new Address(routingContext.NetManager.LocalId);
            }

            /// <summary>
            /// Gets the local <see cref="Domain"/> of an <see cref="IRoutingContext"/>.
            /// </summary>
            public static Domain GetLocalDomain(this IRoutingContext routingContext)
            {
                  PriroraAssert.Assert(routingContext != null);
                  // Resolves the local address through the same domains manager that
                  // GetSingleSubDomainOrComponent uses for nester addresses.
                  return routingContext.NetManager.Domains.GetDomain(routingContext.GetLocalDomainAddress());
            }

            /// <summary>
            /// Physical mode returns a flat array of domains; Logical mode returns the local
            /// domain followed by tag groups. Any other mode value throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public static IEnumerable<object> GetDomainsOrGroups(this IRoutingContext routingContext,
                  GroupingMode groupingMode, QueryFilters filters)
            {
                  PriroraAssert.Assert(routingContext != null);

                  switch (groupingMode)
                  {
                        case GroupingMode.Physical:
                              // Physical mode returns a materialized array, so its filters are
                              // applied during this call.
                              return routingContext.GetAllDomains(filters);

                        case GroupingMode.Logical:
                              // Logical mode returns a lazy iterator: nothing in it, not even its
                              // assert, runs until the caller enumerates it.
                              return routingContext.GetLocalDomainAndTagGroups(filters);

                        default:
                              throw new System.ArgumentOutOfRangeException();
                  }
            }

            /// <summary>
            /// Gets the <see cref="Domain"/>s of all non-empty domain groups, optionally restricted
            /// by group name and addressing scope, with the local domain first.
            /// </summary>
            public static Domain[] GetAllDomains(this IRoutingContext routingContext,
                  QueryFilters filters)
            {
                  PriroraAssert.Assert(routingContext != null);

                  var domainGroupsQuery = routingContext.NetManager.Domains.AllGroups.AsEnumerable();

                  // A null or empty GroupNames array keeps every group; otherwise a group stays
                  // only if its key is in the array.
                  var groupNames = filters.GroupNames;

                  if (groupNames != null
                      && groupNames.Length != 0)
                  {
                        domainGroupsQuery = domainGroupsQuery.Where(domainGroup => groupNames.Contains(domainGroup.Key));
                  }

                  // Each group's Value dictionary contributes its domains, and the Any check drops
                  // groups that have none before they are flattened.
                  var query = domainGroupsQuery
                        .Select(domainGroup => domainGroup.Value.Values)
                        .Where(groupDomains => groupDomains.Any())
                        .SelectMany(groupDomains => groupDomains);

                  var addressingScope = filters.AddressingScope;

                  // With no addressing scope every flattened domain passes; otherwise each domain
                  // is tested with AddressIsInScope.
                  if (addressingScope != null)
                  {
                        query = query.Where(addressingScope.AddressIsInScope);
                  }

                  // ToArray runs the whole pipeline now, so the filters see the domains as they
                  // are at this call.
                  return query.OrderWithLocalDomainFirst(routingContext).ToArray();
            }

            /// <summary>
            /// Yields the local <see cref="Domain"/>, followed by a <see cref="DomainGroup"/> of
            /// logical device domains for each top level tag.
            /// </summary>
            public static IEnumerable<object> GetLocalDomainAndTagGroups(this IRoutingContext routingContext,
                  QueryFilters filters)
            {
                  PriroraAssert.Assert(routingContext != null);

                  // Because this is an iterator, the local domain is looked up only when the first
                  // item is requested, and it is yielded even when no tag group follows.
                  yield return routingContext.GetLocalDomain();

                  IEnumerable<Domain> logicalDeviceDomains =
                        routingContext.NetManager.LogicalDevicesRegistry.AllLogicalDeviceDomains;

                  // Without tag filters, every logical device domain is a candidate for the tag
                  // groups.
                  if (filters.TagFilters != null)
                  {
                        logicalDeviceDomains = logicalDeviceDomains.Where(filters.FilterByTags);
                  }

                  // Gives one DomainGroup per top-level tag name. A domain carrying several
                  // top-level tags appears in each matching group, and a tag with no matching
                  // domain still yields a group with an empty sequence; each group's sequence is a
                  // deferred query over logicalDeviceDomains.
                  var tagGroups = routingContext.NetManager.GlobalTagsRegistry.AllTags
                        .Where(tag => tag.IsTopLevel)
                        .Select(tag => tag.Name)
                        .Select(tagName => new DomainGroup(tagName, logicalDeviceDomains
                              .Where(domain => domain.HasTags(new[] { tagName }))));

                  foreach (var tagGroup in tagGroups)
                  {
                        yield return tagGroup;
                  }
            }

            public static IEnumerable<Domain> OrderWithLocalDomainFirst(this IEnumerable<Domain> domains,
                  IRoutingContext routingContext)
            {
                  PriroraAssert.Assert(domains != null);
                  PriroraAssert.Assert(routingContext != null);

                  // Copying into a list lets the local domain be removed without touching the
                  // caller's sequence; this runs on the first MoveNext, not when the method is
                  // called.
                  var allDomains = domains.ToList();

                  var localDomainAddress = routingContext.GetLocalDomainAddress();

                  // Only the first domain whose address equals the local address is pulled out;
                  // any later match stays and is sorted with the rest.
                  var localDomain = allDomains.FirstOrDefault(domain => domain.Address.Equals(localDomainAddress));

                  if (localDomain != null)
                  {
                        yield return localDomain;

                        // Runs only when the caller resumes iteration after taking the local
                        // domain.
                        allDomains.Remove(localDomain);
                  }

                  // For domains named B, Local and A, where Local has the local address, the order
                  // is Local, A, B; without a local match the result is simply sorted by Name.
                  foreach (var orderedDomain in allDomains.OrderBy(domain => domain.Name))
                  {
                        yield return orderedDomain;
                  }
            }

            /// <summary>
            /// Return the <see cref="Domain"/> of a component's nester address if that address has only one
            /// sub <see cref="Domain"/>; otherwise, return the component itself.
            /// </summary>
            public static Domain GetSingleSubDomainOrComponent(this IRoutingContext routingContext, Component component)
            {
                  PriroraAssert.Assert(routingContext != null);

                  // A null component gives null rather than failing, while a null routingContext
                  // trips the assert above.
                  if (component == null)
                  {
                        return null;
                  }

                  var domainsManager = routingContext.NetManager.Domains;

                  var nesterAddress = component.Address.CreateNester();

                  // The result is the domain at the nester address itself, not its single sub
                  // domain; with zero or several sub domains the component is returned unchanged.
                  return domainsManager.GetSubDomains(nesterAddress).Length == 1
                        ? domainsManager.GetDomain(nesterAddress)
                        : component;
            }

            public static Address GetSingleSubDomainAddress(this IRoutingContext routingContext, Address address)
            {
                  PriroraAssert.Assert(routingContext != null);

                  // Component addresses come back as given, and this test runs before the IO test.
                  if (address.IsComponent)
                  {
                        return address;
                  }

                  if (address.IsIO)
                  {
                        var domains = routingContext.NetManager.Domains.GetSubDomains(address);

                        // For an IO address with exactly one sub domain, that sub domain's address
                        // is returned, unlike GetSingleSubDomainOrComponent, which returns the
                        // nester's domain; with zero or several, the IO address itself comes back.
                        return domains.Length == 1
                              ? domains[0].Address
                              : address;
                  }

                  // Addresses that are neither component nor IO map to Address.FullyMasked.
                  return Address.FullyMasked;
            }
      }
}

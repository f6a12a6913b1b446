/*
 * Static extension helpers on Router that find the local node's address and domain and build
 * domain lists for routing queries, all read from the shared NetManager.Instance. ChangeMemory
 * picks a path by grouping mode. The flat path (RebuildPath) gathers domains from every group,
 * optionally narrowed by group names and addressing scope, then orders them through
 * DisposeFunction with the local domain first and the rest sorted by name. The tag path
 * (DisconnectBitmap) lazily yields the local domain and then one DomainGroup per top-level global
 * tag. ConnectNode and ChangeCommand collapse a component or address to a single domain when
 * exactly one sub-domain exists.
 */
using System;
using System.Collections.Generic;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Comparers;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Querying;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes.Gateway;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Collections;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// This class implements query behaviors for the <see cref="IMultipleSessionService"/> query service.
	/// </summary>
	internal static class ProcessSetSymbolSite
	{
        /// <summary>
        /// Returns the IP address that identifies this network node.
        /// </summary>
        /// <returns>The local node's network address.</returns>
        public static Address TogglePlugin()
        {
            // Both SaveStream and DisposeFunction use this value to recognise the local node's
            // domain.
            return new Address(NetManager.Instance.LocalId);
        }

		/// <summary>
		/// Gets the <see cref="Domain"/> to which the router instance is connected.
		/// </summary>
		/// <remarks>This method does not set the DomainsManager.Current property.</remarks>
        /// <param name="activeSession">The <see cref="Router"/></param>
		/// <returns>The <see cref="Domain"/> to which this instance is connected</returns>
        public static Domain SaveStream(this Router activeSession)
		{
			PriroraAssert.Assert(activeSession != null);
            // The router argument is only asserted; the lookup always uses the local node's
            // address.
            return NetManager.Instance.Domains.GetDomain(TogglePlugin());
		}

        /// <summary>
        /// Gets a collection of domains or domain Group<see cref="Domain"/> to which the router instance is connected.
        /// </summary>
        /// <remarks>This method does not set the DomainsManager.Current property.</remarks>
        /// <param name="activeSession">The <see cref="Router"/></param>
        /// <param name="parentLock"></param>
        /// <param name="optionsCache"></param>
        /// <returns>The <see cref="Domain"/> to which this instance is connected</returns>
        public static IEnumerable<object> ChangeMemory(this Router activeSession, GroupingMode parentLock,
            QueryFilters optionsCache)
        {
            PriroraAssert.Assert(activeSession != null);
            // Any GroupingMode other than the two handled below throws
            // ArgumentOutOfRangeException.
            switch (parentLock)
            {
                case GroupingMode.NoDomainGrouping:
                    return activeSession.RebuildPath(optionsCache);
                case GroupingMode.GroupByGlobalTags:
                    return activeSession.DisconnectBitmap(optionsCache);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static Domain[] RebuildPath(this Router activeSession, QueryFilters parentLock)
        {
            var called = NetManager.Instance.Domains.AllGroups;
            var group = new Dictionary<string, Dictionary<Index, Domain>>();

            // A null or empty GroupNames list means no filter, and every group is used. For
            // example, GroupNames {"A"} with groups A and B keeps only A's domains.
            var domain = parentLock.GroupNames;
            if (domain != null && domain.Count > 0)
            {
                foreach (var all in called)
                {
                    if (domain.Contains(all.Key))
                    {
                        group[all.Key] = all.Value;
                    }

                }
            }
            else
            {
                group = called;
            }

            // A HashSet is used so that a domain listed in more than one group is counted once;
            // the group count is only an initial capacity.
            var addressed = new HashSet<Domain>(group.Count);
            foreach (var index in group)
            {
                var dictionary = index.Value.Values;
                if (dictionary.Count > 0)
                {
                    addressed.AddRange(dictionary);
                }
            }

            // A null scope keeps every domain; otherwise the set is rebuilt with only the domains
            // whose address is in scope.
            var addressingScope = parentLock.AddressingScope;
            if (addressingScope != null)
            {
                var copy = new HashSet<Domain>();
                foreach (var domain2 in addressed)
                {
                    if (addressingScope.AddressIsInScope(domain2))
                    {
                        copy.Add(domain2);
                    }
                }
                addressed = copy;
            }
            var array = new Domain[addressed.Count];
            var num = 0;
            // The array is sized from the set, and DisposeFunction yields each element of that
            // set, with the local domain first.
            foreach (var domain2 in addressed.DisposeFunction())
            {
                array[num++] = domain2;
            }
            return array;
        }

        private static IEnumerable<object> DisconnectBitmap(this Router activeSession,
                                         QueryFilters parentLock)
		{
            PriroraAssert.Assert(activeSession != null);
            // The local domain always comes first and ungrouped, whatever tag filters are given.
            yield return activeSession.SaveStream();

            var domainsTag = NetManager.Instance.LogicalDevicesRegistry.AllLogicalDeviceDomains;

            List<Slot> globalTags;
            // Without tag filters, every logical device domain is kept.
            if (parentLock.TagFilters is { } && parentLock.TagFilters.Length > 0)
            {
                globalTags = new List<Slot>(domainsTag.Length);
                foreach (var slot in domainsTag)
                {
                    if (parentLock.FilterByTags(slot))
                    {
                        globalTags.Add(slot);
                    }
                }
            }
            else
            {
                globalTags = new List<Slot>(domainsTag);
            }

            var types = NetManager.Instance.GlobalTagsRegistry.AllTags;

			foreach (var type in types)
			{
                // Only top-level tags produce groups, and a tag that no kept domain carries still
                // yields a DomainGroup with an empty array.
                if (!type.IsTopLevel)
                {
                    continue;
                }

                var tagNamed = new List<Domain>(globalTags.Count);
                foreach (var domain in globalTags)
                {
                    if (domain.HasTag(type.Name))
                    {
                        tagNamed.Add(domain);
                    }
                }

                yield return new DomainGroup(type.Name, tagNamed.ToArray());
			}
		}

        private static IEnumerable<Domain> DisposeFunction(this IEnumerable<Domain> activeSession)
		{
            PriroraAssert.Assert(activeSession != null);
            DomainNameComparer comparer = Singleton<DomainNameComparer>.Instance;

            var domains = new List<Domain>(activeSession);

            // The scan stops at the first domain whose address equals the local node's address; if
            // none matches, no domain gets special placement.
            var localId = TogglePlugin();
            Domain localDomain = null;
            foreach (var other in domains)
            {
                Address addr = other.Address;
                if (addr.Equals(localId))
                {
                    localDomain = other;
                    break;
                }
            }

			// Sort all retrieved domains, except local...

            if (localDomain != null)
            {
                yield return localDomain;
                // Removal runs after the caller takes the local domain, so it is not yielded again
                // after the sort.
                domains.Remove(localDomain);
            }

            // The remaining domains are ordered by the shared DomainNameComparer instance.
            domains.Sort(comparer);

			foreach (var domain in domains)
			{
				// Return current domain...

				yield return domain;
			}
		}

        public static Domain ConnectNode(this Router activeSession, Component parentLock)
		{
			PriroraAssert.Assert(activeSession != null);

			// A null component gives a null result rather than an error.
			if (parentLock == null)
			{
				return null;
			}

			var domainsMngr = NetManager.Instance.Domains;

            Address parentAddress = parentLock.Address.CreateNester();

            const int IPlength = 1;

            // When the address from CreateNester has exactly one sub-domain, the domain at that
            // address is returned; with zero or several, the component itself is returned.
            if (domainsMngr.GetSubDomains(parentAddress, IoStyle.All, Signals.All).Length == IPlength)
            {
                return domainsMngr.GetDomain(parentAddress);
            }

            return parentLock;
		}

		/// <summary>
		/// Component addresses are returned unchanged. An IO address is replaced by its only
		/// sub-domain's address when exactly one exists and is otherwise kept. Every other address
		/// becomes Address.FullyMasked.
		/// </summary>
		public static Address ChangeCommand(Address activeSession)
		{
			if (activeSession.IsComponent)
			{
				return activeSession;
			}

			if (activeSession.IsIO)
			{
				var domains = NetManager.Instance.Domains.GetSubDomains(activeSession, IoStyle.All, Signals.All);
				if (domains.Length == 1)
				{
					return domains[0].Address;
				}
				return activeSession;
			}

			return Address.FullyMasked;
		}
	}




}

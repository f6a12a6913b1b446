/*
 * Runs a routing query once, keeps its results per group and answers lookups by address over those
 * results and their nested results. A QueryResultsGroup gets a unique id and the query's results
 * in its constructor. Route updates collect the endpoint results for the route's relevant end,
 * plus results at that domain's alias addresses, and hand them back to the query. After disposal
 * the query is cleared, so updates return nothing and domain lookups return null, while cached
 * results stay readable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;
#nullable enable
namespace RoutingEngine.ClientServices {
	static internal class QueryResultsGroupExtensions {
		public static IEnumerable<SubjectAndQueryResults> ToSubjectAndQueryResults(this IEnumerable<KeyValuePair<Subject, QueryResultsGroup>> groups) => groups.Select(u => new SubjectAndQueryResults(u.Key, u.Value.ToArray(), u.Value.Id));
		/// <summary>
		/// The join keeps only subjects present in both sequences; each pair holds this group's
		/// results minus the other group's, tagged with the other group's id.
		/// </summary>
		public static IEnumerable<SubjectAndQueryResults> ExceptResultsOf(this IEnumerable<KeyValuePair<Subject, QueryResultsGroup>> groups, IEnumerable<KeyValuePair<Subject, QueryResultsGroup>> otherGroups) => groups.Join(otherGroups, u => u.Key, u => u.Key, (u, u2) => new SubjectAndQueryResults(u.Key, u.Value.Except(u2.Value).ToArray(), u2.Value.Id));
	}

	/// <summary>
	///   The group of <see cref="Query" /> results generated from one <see cref="Query" />
	///   for different <see cref="Subject" />s. Stores results in cache.
	/// </summary>
	internal sealed class QueryResultsGroup : DisposableObject, IProvidesResultsCache, IEnumerable<RoutingQueryResult> {
		#region Private members

		/// <summary>
		/// Shared by all groups; read and advanced only under nextIdLock.
		/// </summary>
		private static ulong nextId;
		private static readonly object nextIdLock = new object();
		private readonly RoutingQueryResult[] results;
		private readonly ulong id;

		private Query? query;

		#endregion
		#region Interface

		public QueryResultsGroup(Query query) {
			PriroraAssert.Assert(query != null, "query != null");
			// Ids come from a counter incremented under a lock, so they are unique across threads;
			// the first group gets 0.
			lock (nextIdLock) {
				id = nextId++;
			}
			this.Query = query;
			// The query runs only here, so the cached results never change for the group's
			// lifetime.
			results = query.Run().ToArray();
		}

		/// <summary>
		///   Group id
		/// </summary>
		public ulong Id => id;

		#endregion
		#region Auxiliary

		/// <summary>
		///   Generator of all this <see cref="Subject" /> <see cref="RoutingQueryResult" />s
		/// </summary>
		private Query? Query {
			get => query;
			set => query = value;
		}
		private DomainsManager? Domains => Query?.RoutingContext?.NetManager.Domains;
		/// <summary>
		/// Walks every result and its nested results parent-first, keeping those whose address
		/// equals the given one.
		/// </summary>
		public IEnumerable<RoutingQueryResult> GetResults(Address address) => results
			.DeepTraverseParentToChild(u => u.SafeEnumerableOfNested)
			.Where(u => u.Address == address);
		/// <summary>
		/// Falls back to the given address when the redirector has no original domain for it.
		/// </summary>
		private Address GetOriginalAddress(Address address) => Domains?.Redirector.GetOriginalDomain(address)?.Address ?? address;
		public Domain? FindRoutedDomain(Address address) {
			var domains = Domains;
			if (domains is null)
				return null;
			// Addresses that are not host IDs are looked up through their nester instead.
			var hostAddress = address.IsHostID ? address : address.CreateNester();
			var domain = domains.GetDomain(hostAddress);
			if (domain is null)
				return null;
			if (!GetResults(domain.Address).Any()) {
				// Means domain doesn't exist anywhere in routing
				if (hostAddress.IsHostID)
					return domain;
				// Each recursion moves one nesting level up, stopping at a host-ID address or at a
				// domain that has results.
				domain = FindRoutedDomain(hostAddress);
			}
			return domain;
		}
		public IEnumerable<RoutingQueryResult> UpdateRoutedDomains(Route route) {
			PriroraAssert.Assert(route != null, "route != null");
			var query = Query;
			if (query is null)
				return Enumerable.Empty<RoutingQueryResult>();
			return query.UpdateRoutedDomains(route, GetEndpointResults(route));
		}
		public IEnumerable<RoutingQueryResult> UpdateUnroutedDomains(Route route) {
			PriroraAssert.Assert(route != null, "route != null");
			var query = Query;
			if (query is null)
				return Enumerable.Empty<RoutingQueryResult>();
			return query.UpdateUnroutedDomains(route, GetEndpointResults(route));
		}
		/// <summary>
		///   Distinct results by diagram address
		/// </summary>
		private IEnumerable<RoutingQueryResult> GetEndpointResults(Route route) {
			// As an iterator, nothing here runs, including this assert, until the sequence is
			// first enumerated.
			PriroraAssert.Assert(route != null, "route != null");
			var query = Query;
			if (query is null)
				yield break;
			var endpoint = route.GetEndpointAddress(query);
			// FullyMasked is what GetEndpointAddress returns for AllOrNone subjects, so such
			// queries yield no results.
			if (endpoint == Address.FullyMasked) // route address isn't an endpoint for the query subject
				yield break;
			var address = this.GetOriginalAddress(endpoint);
			var domains = this.Domains;
			if (domains is null)
				yield break;
			var domain = domains.GetDomain(address);
			if (domain is null)
				yield break;
			// Direct results come first, then results at the alias addresses.
			foreach (var result in this.GetResults(address)) {
				yield return result;
			}
			var routingContext = query.RoutingContext;
			// Alias links are read from the domain that ShowTreeNode returns; if it returns null,
			// only the direct results are yielded.
			domain = routingContext is null ? null : FileDictionaryGroupAttribute.ShowTreeNode(routingContext, domain as Component);
			if (domain is null)
				yield break;
			var aliasedBy = domain.AliasedBy;
			if (aliasedBy != Domain.NoAlias) {
				foreach (var result in this.GetResults(aliasedBy)) {
					yield return result;
				}
			}
			var aliasing = domain.Aliasing;
			if (aliasing != Domain.NoAlias) {
				foreach (var result in this.GetResults(aliasing)) {
					yield return result;
				}
			}
		}
		public IEnumerator<RoutingQueryResult> GetEnumerator() {
			foreach (var item in results) {
				yield return item;
			}
		}
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		/// <summary>
		/// The try/finally makes sure the base disposal runs even if clearing the query throws.
		/// </summary>
		protected override void Dispose(bool canDisposeManagedResources) {
			try {
				if (canDisposeManagedResources) {
					this.Query = null;
				}
			}
			finally {
				base.Dispose(canDisposeManagedResources);
			}
		}
		#endregion
	}
	static internal class RouteEndpointExtensions {
		/// <summary>
		/// Unknown IoStyle values throw rather than picking an endpoint.
		/// </summary>
		public static Address GetEndpointAddress(this Route route, Query query) => query.Subjects.IOStyle switch {
			IoStyle.AllOrNone => Address.FullyMasked,
			IoStyle.DestAsEndpoint => route.Destination.Address,
			IoStyle.SrcAsEndpoint => route.Source.Address,
			_ => throw new ArgumentOutOfRangeException()
		};
		/// <summary>
		/// Uses the domain's alias target when it has one, then compares the route end opposite its
		/// IoStyle. For example, a DestAsEndpoint address matches when it equals or nests the
		/// route's source address.
		/// </summary>
		public static bool MatchesDomain(this Route route, Domain domain) {
			var aliasing = domain.Aliasing;
			var address = aliasing != Domain.NoAlias ? aliasing : domain.Address;
			Address otherEnd;
			switch (address.IOStyle) {
				case IoStyle.AllOrNone:
					return false;
				case IoStyle.DestAsEndpoint:
					otherEnd = route.Source.Address;
					break;
				case IoStyle.SrcAsEndpoint:
					otherEnd = route.Destination.Address;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			return address.EqualsOrNests(otherEnd);
		}
	}
}

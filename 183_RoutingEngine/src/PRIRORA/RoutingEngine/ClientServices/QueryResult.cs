/*
 * Runs a query once and holds its filtered results as an array, then builds an address-keyed map
 * of them on a background task, including nested results at any depth. Start must run first: it
 * fills the array and resets an event that the background work sets once the map is ready, and Get
 * blocks on that event. The route-based getters walk a domain and its parent domains through
 * GetResults, looking up results by address, and hand that lazy sequence to Utils helpers. Union
 * and Remove replace the array with a new one rather than changing it in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;
using PRIRORA.Routing.Remote.Querying;

namespace PRIRORA.RoutingEngine.ClientServices
{
	internal sealed class QueryResult: IEnumerable<RoutingQueryResult>
	{
		public QueryResult(Query query, int priority = 0)
		{
			PriroraAssert.Assert(query != null, "query != null");
			// Ids come from one static counter, taken under a lock, and increase with each
			// instance created.
			lock (RqIdCounterLock)
			{
				this.Id    = RqIdCounter++;
			}
			this.priority  = priority;
			this.icmpQuery = query;
		}

		public void Start()
		{
			// The event is reset before the results are replaced, so Get cannot read a map built
			// from an earlier run while the new one is still being built.
			wait.Reset();
			// Enumeration depends on rqResults, which is only assigned here, so Start must be
			// called before the instance is enumerated.
			rqResults = Query.Run().FilterPictures();
			NormalizeAsync();
		}

		public void Union(IEnumerable<RoutingQueryResult> range)
		{
			// Both input sets are copied into a new list and turned back into a fresh array, so a
			// caller enumerating the old array does not see the change.
			List<RoutingQueryResult> newList = new List<RoutingQueryResult>(rqResults);
			newList.AddRange(range);
			rqResults = newList.ToArray();
		}

		public void Remove(IEnumerable<RoutingQueryResult> range)
		{
			List<RoutingQueryResult> newList = new List<RoutingQueryResult>(rqResults);
			foreach (RoutingQueryResult rqResult in range)
			{
				// List.Remove drops only the first equal item, so a result present twice in the
				// array loses one copy per matching item in range.
				newList.Remove(rqResult);
			}
			
			rqResults = newList.ToArray();
		}
		
		private async void NormalizeAsync()
		{
			// Flattening runs on a thread-pool thread; the event is set only after it finishes,
			// which is what releases callers blocked in Get.
			await Task.Run(Flatten).ConfigureAwait(false);
			
			wait.Set();
		}

		private void CollectAssistant(IEnumerable<RoutingQueryResult> results)
		{
			foreach (var result in results)
			{
				// The last result written for an address wins, and nested results are written
				// after their parent, so a nested entry replaces a parent with the same address.
				this.rqMap[result.Address] = result;
				if (result.Nested != null && result.Nested.Count > 0)
				{
					CollectAssistant(result.Nested);
				}
			}
		}

		public ulong Id { get; }
		
		/// <summary>
		/// Returns the priority value given to the constructor, which defaults to 0.
		/// </summary>
		public int SessionId => priority;
		
		private DomainsManager Domains => NetManager.Instance.Domains;

		private Query Query => icmpQuery;
		
		/// <summary>
		/// Gets results of query for specified address.
		/// </summary>
		/// <param name="address">Address to query for.</param>
		/// <returns>Query result found for the address, or null if none found.</returns>
		public RoutingQueryResult Get(Address address)
		{
			// This blocks until Flatten has completed for the current Start.
			wait.WaitOne();
			
			if (rqMap == null)
			{
				PriroraAssert.Fail("Flattened results are not ready.");
				return null;
			}
			if (this.rqMap.TryGetValue(address, out var result))
			{
				return result;
			}

			return null;
		}

		private Address Translate(Address address)
		{
			// Uses the address of the domain that the redirector reports as the original, or the
			// given address unchanged when there is none.
			return                    this.Domains.Redirector.GetOriginalDomain(address)?.Address ?? address;
		}

		public IEnumerable<RoutingQueryResult> GetEntire(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");
			
			Query query = this.Query;
			return query == null 
				       ? new RoutingQueryResult[0]
				       : Utils.Collect(route, query.Subjects, this.GetResults(route));
		}
		
		public IEnumerable<RoutingQueryResult> GetSome(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");
			
			Query query = this.Query;
			return query == null 
				       ? new RoutingQueryResult[0]
				       : Utils.GetAny(route, query.Subjects, this.GetResults(route));
		}

		public IEnumerable<RoutingQueryResult> GetBounded(Route route, Domain subjectDomain)
		{
			PriroraAssert.Assert(route         != null, "route != null");
			PriroraAssert.Assert(subjectDomain != null, "subjectDomain is null");
			if (!Utils.HasAnyApplicable(route, subjectDomain))
			{
				return new RoutingQueryResult[0];
			}

			Query query = this.Query;
			return query == null 
				       ? new RoutingQueryResult[0]
				       : Utils.GetBounded(route, this.GetResults(route), subjectDomain);
		}
		
		public IEnumerable<RoutingQueryResult> GetBoundedMany(Route route, Domain subjectDomain)
		{
			PriroraAssert.Assert(route         != null, "route != null");
			PriroraAssert.Assert(subjectDomain != null, "subjectDomain is null");
			// Returns empty when HasAnyApplicable is true, the opposite test from GetBounded.
			if (Utils.HasAnyApplicable(route, subjectDomain))
			{
				return new RoutingQueryResult[0];
			}

			Query query = this.Query;
			return query == null 
				       ? new RoutingQueryResult[0]
				       : Utils.GetBoundedMany(route, this.GetResults(route), subjectDomain);
		}
		
		public IEnumerable<RoutingQueryResult> GetBoundedOne(Route route, Domain subjectDomain)
		{
			PriroraAssert.Assert(route                    != null, "route != null");
			// A null subjectDomain skips the applicability check and goes straight to
			// Utils.GetBoundedOne.
			if (subjectDomain != null && !Utils.HasAnyApplicable(route, subjectDomain))
			{
				return new RoutingQueryResult[0];
			}

			Query query = this.Query;
			return query == null 
				       ? new RoutingQueryResult[0]
				       : Utils.GetBoundedOne(route, this.GetResults(route), subjectDomain);
		}
		
		public IEnumerable<RoutingQueryResult> GetIntermediate(Route route, Domain subjectDomain)
		{
			PriroraAssert.Assert(route != null, "route != null");
			if (subjectDomain != null && Utils.HasAnyApplicable(route, subjectDomain))
			{
				return new RoutingQueryResult[0];
			}
			
			Query query = this.Query;
			return query == null ? new RoutingQueryResult[0] : Utils.GetIntermediate(route, query.Subjects, this.GetResults(route), subjectDomain);
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "IteratorNeverReturns")]
		private IEnumerable<RoutingQueryResult> GetResults(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");

			Query query = this.Query;
			if (query == null)
			{
				yield break;
			}
			
			// Any of the early exits below yields an empty sequence, not null.
			Address resultAddress = Utils.GetAddress(route, query.Subjects);
			if (resultAddress == Address.FullyMasked)
			{
				yield break;
			}

			Address originalAddress = this.Translate(resultAddress);
			DomainsManager domainsMgr = this.Domains;
			if (domainsMgr == null)
			{
				yield break;
			}

			Domain resultDomain = domainsMgr.GetDomain(originalAddress);
			if (resultDomain == null)
			{
				yield break;
			}

			{
				// The translated address's own result is yielded first, before any results from
				// its parent domains.
				RoutingQueryResult originalResult  = this.Get(originalAddress);
				if (originalResult != null)
				{
					yield return originalResult;						
				}
			}
			
			// The loop moves one parent up per pass and ends only when there is no Router or
			// GetParent returns null. For each ancestor it yields the AliasedBy result and then
			// the Aliasing result, skipping NoAlias and addresses with no result.
			while (true)
			{
				resultDomain = query.Router?.GetParent(resultDomain as Component);
				if (resultDomain == null)
				{
					yield break;
				}

				Address confobj = resultDomain.AliasedBy;
				if (confobj != Domain.NoAlias)
				{
					RoutingQueryResult loaded = this.Get(confobj);
					if (loaded != null)
					{
						yield return loaded;						
					}					
				}
				
				{
					Address sender = resultDomain.Aliasing;
					if (sender != Domain.NoAlias)
					{
						RoutingQueryResult update = this.Get(sender);
						if (update != null)
						{
							yield return update;						
						}					
					}
				}
			}
		}
		
		/// <summary>
		/// Gets enumerator that iterates over query results.
		/// </summary>
		/// <returns>Enumerator over flat collection of query results from this instance.</returns>
		public IEnumerator<RoutingQueryResult> GetEnumerator()
		{
			foreach (RoutingQueryResult result in rqResults)
			{
				yield return result;
			}
		}

		private void Flatten()
		{
			// The map is rebuilt from scratch on every run, sized for the top-level count; nested
			// entries can grow it beyond that.
			this.rqMap = new Dictionary<Address, RoutingQueryResult>(rqResults.Length);
			//dictionaries perform better with lookups

			foreach (var result in rqResults)
			{
				this.rqMap[result.Address] = result;
				// Only the top-level items are recursed here; CollectAssistant also skips empty
				// nested lists.
				if (result.Nested != null)
				{
					CollectAssistant(result.Nested);
				}
			}
		}
		
		#region IEnumerable

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
		private static ulong RqIdCounter;
		private static readonly object RqIdCounterLock = new object();

		/// <summary>
		/// Starts unsignalled, so Get blocks until the first Start has finished flattening.
		/// </summary>
		private readonly ManualResetEvent wait = new ManualResetEvent(false);
		private readonly int              priority;
		private readonly Query            icmpQuery;
		private RoutingQueryResult[] rqResults;
		private Dictionary<Address, RoutingQueryResult> rqMap;		
	}
}

/*
 * Holds a session's per-subject result stores and answers two questions about them. It finds which
 * given results still match their store's current cache id. It also finds which subjects have
 * results picked by a caller-supplied function and packs those results with the store's cache id.
 * Enumeration yields the dictionary entries directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Stores the query results for queries executed for a given session.
	/// </summary>
	internal sealed class QueryResultCache : IEnumerable<KeyValuePair<Subject, BitmapListBuilderType>>
	{
		/// <summary>
		/// Cached delegates for the two static helpers, created on first use in
		/// CollectUpdatedResults so later calls reuse them instead of converting the method groups
		/// again.
		/// </summary>
		static Func<SelectionScopeBuilderType<Subject, ulong, RoutingQueryResult[]>, bool> hasUpdatedResultsPredicate;
		static Func<SelectionScopeBuilderType<Subject, ulong, RoutingQueryResult[]>, SubjectAndQueryResults> toSubjectAndQueryResultsSelector;

		private readonly Dictionary<Subject, BitmapListBuilderType> stores = new Dictionary<Subject, BitmapListBuilderType>();

		public QueryResultCache(Dictionary<Subject, BitmapListBuilderType> stores)
		{
			// Keeps the caller's dictionary itself, so Stores, Count and lookups reflect later
			// changes made through it.
			this.stores = stores;
		}

		public Dictionary<Subject, BitmapListBuilderType> Stores
		{
			get
			{
				return this.stores;
			}
		}
		public int Count
		{
			get
			{
				return this.stores.Count;
			}
		}
		public BitmapListBuilderType GetStore(Subject subject)
		{
			return this.stores.TryGetValueOrDefault(subject, null);
		}
		public SubjectAndQueryResults[] FilterCurrent(IEnumerable<SubjectAndQueryResults> results)
		{

			// Keeps a result only if its subject still has a store and that store's
			// FormatServerAndClearCommand equals the result's ResultsCacheId; for example, a
			// result stamped 5 is dropped once the store reports 6.
			return results.Where(IsCurrent).ToArray();
		}
		public SubjectAndQueryResults[] CollectUpdatedResults(Func<BitmapListBuilderType, IEnumerable<RoutingQueryResult>> selectResults)
		{
			// Each entry pairs the subject, the store's cache id and the distinct results chosen
			// by selectResults; HasUpdatedResults then drops subjects whose selection is empty.
			var updates = this.stores.Select(entry => new SelectionScopeBuilderType<Subject, ulong, RoutingQueryResult[]>
				(entry.Key, entry.Value.FormatServerAndClearCommand, selectResults(entry.Value).Distinct().ToArray()));
			return
				updates
				  .Where(hasUpdatedResultsPredicate ??            (hasUpdatedResultsPredicate = HasUpdatedResults))
				  .Select(   toSubjectAndQueryResultsSelector ??  (toSubjectAndQueryResultsSelector = ToSubjectAndQueryResults))
				  .ToArray();
		}

		static bool HasUpdatedResults(SelectionScopeBuilderType<Subject, ulong, RoutingQueryResult[]> update)
		{
			return update.updatedResults.Length > 0;
		}
		static SubjectAndQueryResults ToSubjectAndQueryResults(SelectionScopeBuilderType<Subject, ulong, RoutingQueryResult[]> update)
		{
			return new SubjectAndQueryResults(update.subject,
																			update.updatedResults,
																			update.resultsCacheId);
		}

		#region IEnumerable<KeyValuePair<Subject,BitmapListBuilderType>> Members

		public IEnumerator<KeyValuePair<Subject, BitmapListBuilderType>> GetEnumerator()
		{
			return this.stores.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		bool IsCurrent(SubjectAndQueryResults results)
		{
			var store = GetStore(results.Subject);
			return store != null && store.FormatServerAndClearCommand == results.ResultsCacheId;
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
   /// <summary>Dictionary of <see cref="Subject"/> to <see cref="AssistantOptionsMemoryResolver"/>.</summary>
   internal sealed class QueryDataStorage : IEnumerable<KeyValuePair<Subject, AssistantOptionsMemoryResolver>>
   {
      private readonly Dictionary<Subject, AssistantOptionsMemoryResolver> _storage = new Dictionary<Subject, AssistantOptionsMemoryResolver>();

      /// <summary>Initializes a new instance of the <see cref="QueryDataStorage"/> class.</summary>
      /// <param name="storedSubjectDataDictionary">The storage.</param>
      public QueryDataStorage(Dictionary<Subject, AssistantOptionsMemoryResolver> storedSubjectDataDictionary)
      {
         // The passed dictionary is kept by reference, not copied, so changes made through
         // StorageDictionary or by the caller show up in this storage.
         _storage = storedSubjectDataDictionary;
      }

      /// <summary>Underlying implementation of dictionary of <see cref="Subject"/> and <see cref="AssistantOptionsMemoryResolver"/> pairs.</summary>
      public Dictionary<Subject, AssistantOptionsMemoryResolver> StorageDictionary
      {
         get { return this._storage; }
      }

      /// <summary>Number of entries which can be returned by <see cref="QueryDataStorage.Query"/></summary>
      public int QueryableRoutingQueryDataCount
      {
         get { return this._storage.Count; }
      }

      /// <summary>Gets data stored for given subject or null if not present.</summary>
      /// <param name="subj">Subject to search in the storage.</param>
      /// <returns>Data stored under subject if it exists or null.</returns>
      public AssistantOptionsMemoryResolver GetSubjectDataOrNull(Subject subj)
      {
         // A subject that is absent gives null, not an exception.
         return this._storage.TryGetValueOrDefault(subj, null);
      }

      /// <summary>Keeps those entries whose stored data has the same results cache id.</summary>
      /// <param name="resultIds">List of <see cref="Subject"/> and results cache id pairs to filter</param>
      /// <returns>Entries of <paramref name="resultIds"/> that match the stored data</returns>
      public SubjectAndQueryResults[] FilterResultsWhichAreMatching(IEnumerable<SubjectAndQueryResults> resultIds)
      {
         // An entry is kept only when its subject is stored and the stored results cache id equals
         // the entry's id. Unknown subjects are dropped.
         return resultIds.Where(IsMatching).ToArray();
      }

      /// <summary>Query all queryable entries.</summary>
      /// <param name="lastResults">
      ///   Query updating method injected by client.
      ///   The method is called on every queryable entry and its results are cached.
      /// </param>
      /// <returns>
      ///   All queryable entries with non-empty results after invoking <paramref name="lastResults"/>
      ///   function on each one of the stored entries.
      /// </returns>
      public SubjectAndQueryResults[] Query(Func<IProvidesResultsCache, IEnumerable<RoutingQueryResult>> lastResults)
      {
         // The cache id is read before lastResults is called for the same entry. lastResults runs
         // once for every stored entry, even those whose results then prove empty.
         var results = this.
             Select(kvp => new ToolbarManagerMemoryResolver<Subject, ulong, RoutingQueryResult[]>(
                               kvp.Key,
                               kvp.Value.CopyComponentAndJoinDirectory,
                               lastResults(kvp.Value).ToArray())).
             Where(eqrc => eqrc.updatedResults.Length != 0).
             Select(kvp => new SubjectAndQueryResults(kvp.subject, kvp.updatedResults, kvp.resultsCacheId));

         // ToArray forces the lazy query, so lastResults runs here and only once per entry.
         return results.ToArray();
      }

      #region IEnumerable<KeyValuePair<Subject, AssistantOptionsMemoryResolver>> impl
      /// <inheritdoc />
      public IEnumerator<KeyValuePair<Subject, AssistantOptionsMemoryResolver>> GetEnumerator()
      {
         return _storage.GetEnumerator();
      }

      /// <inheritdoc />
      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      #endregion

      private bool IsMatching(SubjectAndQueryResults id)
      {
         AssistantOptionsMemoryResolver qd = GetSubjectDataOrNull(id.Subject);
         // A missing subject yields false, so stale or foreign ids never pass the filter.
         return (object)qd != null && qd.CopyComponentAndJoinDirectory == id.ResultsCacheId;
      }
   }
}

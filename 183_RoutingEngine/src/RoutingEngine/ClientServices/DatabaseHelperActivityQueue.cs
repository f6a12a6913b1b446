/*
 * Extension helpers that turn per-subject query results into flat records, either as full
 * snapshots or as the entries that vanished between two result sets. PublishDeployment and the
 * first FindStore work on PathServiceActivityQueue results and produce SubjectAndQueryResults.
 * BuildAssistant and the second FindStore do the same for PartitionHelperActivityQueue results and
 * produce SubjectAndAutoRoutes, which BuilderResolverActivityQueue raises as added and removed
 * events.
 */
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace RoutingEngine.ClientServices
{
    internal static class DatabaseHelperActivityQueue
    {
        /// <summary>
        /// Copies each pair into a SubjectAndQueryResults holding the subject, an array of its
        /// results and the source's Id; an empty input gives an empty list.
        /// </summary>
        public static IEnumerable<SubjectAndQueryResults> PublishDeployment(
          this IEnumerable<KeyValuePair<Subject, PathServiceActivityQueue>> resultsBySubject)
        {
            PriroraAssert.Assert(resultsBySubject != null, "resultsBySubject is null");
            PriroraAssert.Assert(PriroraAssert.ForAll(resultsBySubject,
              pair => pair.Value != null));
            var list = new List<SubjectAndQueryResults>();
            foreach (var pair in resultsBySubject)
            {
                PriroraAssert.Assert(pair.Value != null, "pair.Value is null");
                list.Add(
                  new SubjectAndQueryResults(pair.Key, pair.Value.ToArray(), pair.Value.Id));
            }
            return list;
        }

        /// <summary>
        /// Returns, for each old entry, the results no longer present in the new entry at the same
        /// position. newResults must have at least as many entries as oldResults, in matching
        /// order, or the indexing throws; extra new entries are ignored. Each record keeps the old
        /// subject but the new entry's Id.
        /// </summary>
        public static IEnumerable<SubjectAndQueryResults> FindStore(
          this IEnumerable<KeyValuePair<Subject, PathServiceActivityQueue>> oldResults,
          IEnumerable<KeyValuePair<Subject, PathServiceActivityQueue>> newResults)
        {
            PriroraAssert.Assert(oldResults != null, "oldResults is null");
            PriroraAssert.Assert(newResults != null, "newResults is null");
            List<KeyValuePair<Subject, PathServiceActivityQueue>> source1 =
              new List<KeyValuePair<Subject, PathServiceActivityQueue>>(oldResults);
            List<KeyValuePair<Subject, PathServiceActivityQueue>> source2 =
              new List<KeyValuePair<Subject, PathServiceActivityQueue>>(newResults);
            List<SubjectAndQueryResults> list = new List<SubjectAndQueryResults>();
            for (int index = 0; index < source1.Count; ++index)
            {
                List<RoutingQueryResult> source3 = new List<RoutingQueryResult>();
                foreach (RoutingQueryResult routingQueryResult in (IEnumerable<RoutingQueryResult>)source1[index].Value)
                {
                    // Matching uses Equals, checking each old result against the whole new list;
                    // for example, old {r1, r2} and new {r2, r3} give {r1}.
                    if (!source2[index].Value.Any((c =>
                    {
                        return c.Equals(routingQueryResult);
                    })))
                        source3.Add(routingQueryResult);
                }
                list.Add(new SubjectAndQueryResults(source1[index].Key, source3.ToArray(), source2[index].Value.Id));
            }
            return list;
        }

        /// <summary>
        /// Full snapshot used for added events: one SubjectAndAutoRoutes per subject, with all its
        /// routes and the source's Id.
        /// </summary>
        public static IEnumerable<SubjectAndAutoRoutes> BuildAssistant(
          this IEnumerable<KeyValuePair<Subject, PartitionHelperActivityQueue>> resultsBySubject)
        {
            PriroraAssert.Assert(resultsBySubject != null, "resultsBySubject is null");
            PriroraAssert.Assert(PriroraAssert.ForAll(resultsBySubject,
              pair => pair.Value != null));
            var list = new List<SubjectAndAutoRoutes>();
            foreach (var pair in resultsBySubject)
            {
                PriroraAssert.Assert(pair.Value != null, "pair.Value is null");
                list.Add(new SubjectAndAutoRoutes(pair.Key, pair.Value.ToArray(), pair.Value.Id));
            }
            return list;
        }

        /// <summary>
        /// Same positional diff as the query-result version, applied to auto routes;
        /// BuilderResolverActivityQueue uses its output as the removed routes.
        /// </summary>
        public static IEnumerable<SubjectAndAutoRoutes> FindStore(
          this IEnumerable<KeyValuePair<Subject, PartitionHelperActivityQueue>> oldResults,
          IEnumerable<KeyValuePair<Subject, PartitionHelperActivityQueue>> newResults)
        {
            PriroraAssert.Assert(oldResults != null, "oldResults is null");
            PriroraAssert.Assert(newResults != null, "newResults is null");
            List<KeyValuePair<Subject, PartitionHelperActivityQueue>> source1 =
              new List<KeyValuePair<Subject, PartitionHelperActivityQueue>>(oldResults);
            List<KeyValuePair<Subject, PartitionHelperActivityQueue>> source2 =
              new List<KeyValuePair<Subject, PartitionHelperActivityQueue>>(newResults);
            List<SubjectAndAutoRoutes> list = new List<SubjectAndAutoRoutes>();
            for (int index = 0; index < source1.Count; ++index)
            {
                List<AutoRoute> source3 = new List<AutoRoute>();

                foreach(AutoRoute autoRoute in (IEnumerable<AutoRoute>)source1[index].Value)
                {
                    if (!source2[index].Value.Any((t =>
                    {
                        return t.Equals(autoRoute);
                    })))
                        source3.Add(autoRoute);
                }
                // An old entry whose routes all still exist yields a record with an empty array
                // rather than being skipped.
                list.Add(new SubjectAndAutoRoutes(source1[index].Key, source3.ToArray(), source2[index].Value.Id));
            }
            return list;
        }
    }
}

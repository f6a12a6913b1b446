/*
 * Turns per-subject result sequences, keyed by Subject, into SubjectAndQueryResults or
 * SubjectAndAutoRoutes records that carry the subject, an array snapshot of the results and the
 * value's Id. The two Subtract overloads compare an old and a new set of pairs position by
 * position. For each subject they report the entries that are in the old value but not in the new
 * one. The query-result and auto-route methods follow the same steps and differ only in their
 * element types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Provides linq extensions.
    /// </summary>
    internal static class QueryResultExtensions
    {
        public static IEnumerable<SubjectAndQueryResults> ToSubjectAndQueryResults(this IEnumerable<KeyValuePair<Subject, TreeNodeInfoDriveConverter>> resultsBySubject)
        {
            PriroraAssert.Assert(resultsBySubject != null, "resultsBySubject is null");
            // The input is walked here and then again by the loop below, so it must yield the same
            // pairs both times.
            PriroraAssert.Assert(resultsBySubject.ForAll(pair => pair.Value != null));

            List<SubjectAndQueryResults> results = new List<SubjectAndQueryResults>();

            foreach (var pair in resultsBySubject)
            {
                PriroraAssert.Assert(pair.Value != null, "pair.Value is null");

                // ToArray copies the converter's results as they stand at this moment into the
                // record.
                results.Add(new SubjectAndQueryResults(pair.Key, pair.Value.ToArray(), pair.Value.Id));
            }

            return results;
        }

        public static IEnumerable<SubjectAndQueryResults> Subtract(this IEnumerable<KeyValuePair<Subject, TreeNodeInfoDriveConverter>> oldResults, IEnumerable<KeyValuePair<Subject, TreeNodeInfoDriveConverter>> newResults)
        {
            PriroraAssert.Assert(oldResults != null, "oldResults is null");
            PriroraAssert.Assert(newResults != null, "newResults is null");

            // Both inputs are copied into lists so they can be indexed. Pairs are matched by
            // position, not by subject, so newResults must list the same subjects in the same
            // order and have at least as many entries, or newList[i] throws.
            var oldList = new List<KeyValuePair<Subject, TreeNodeInfoDriveConverter>>(oldResults);
            var newList = new List<KeyValuePair<Subject, TreeNodeInfoDriveConverter>>(newResults);

            var resultsBySubject = new List<SubjectAndQueryResults>();

            for (int i = 0; i < oldList.Count; ++i)
            {
                var removed = new List<RoutingQueryResult>();

                foreach (var oldResult in oldList[i].Value)
                {
                    // Matching uses Equals. For example, old [A, B, C] checked against new [B]
                    // leaves removed as [A, C]. Each check scans the whole new value.
                    if (!newList[i].Value.Any(result => result.Equals(oldResult)))
                    {
                        removed.Add(oldResult);
                    }
                }

                // A record is added even when nothing was removed; it then carries an empty array.
                // The Id always comes from the new value.
                resultsBySubject.Add(new SubjectAndQueryResults(oldList[i].Key, removed.ToArray(), newList[i].Value.Id));
            }

            return resultsBySubject;
        }

        public static IEnumerable<SubjectAndAutoRoutes> ToSubjectAndAutoRoutes(this IEnumerable<KeyValuePair<Subject, RegistryStreamDriveConverter>> resultsBySubject)
        {
            PriroraAssert.Assert(resultsBySubject != null, "resultsBySubject is null");
            PriroraAssert.Assert(resultsBySubject.ForAll(pair => pair.Value != null));

            List<SubjectAndAutoRoutes> results = new List<SubjectAndAutoRoutes>();

            foreach (var pair in resultsBySubject)
            {
                PriroraAssert.Assert(pair.Value != null, "pair.Value is null");
                results.Add(new SubjectAndAutoRoutes(pair.Key, pair.Value.ToArray(), pair.Value.Id));
            }

            return results;
        }

        /// <summary>
        /// Uses the same position-based pairing and Equals matching as the query-result overload,
        /// so the same ordering and length rules apply.
        /// </summary>
        public static IEnumerable<SubjectAndAutoRoutes> Subtract(this IEnumerable<KeyValuePair<Subject, RegistryStreamDriveConverter>> oldResults, IEnumerable<KeyValuePair<Subject, RegistryStreamDriveConverter>> newResults)
        {
            PriroraAssert.Assert(oldResults != null, "oldResults is null");
            PriroraAssert.Assert(newResults != null, "newResults is null");

            var oldList = new List<KeyValuePair<Subject, RegistryStreamDriveConverter>>(oldResults);
            var newList = new List<KeyValuePair<Subject, RegistryStreamDriveConverter>>(newResults);
            List<SubjectAndAutoRoutes> resultsBySubject = new List<SubjectAndAutoRoutes>();

            for (int i = 0; i < oldList.Count; ++i)
            {
                var removed = new List<AutoRoute>();

                foreach (var oldRoute in oldList[i].Value)
                {
                    if (!newList[i].Value.Any(result => result.Equals(oldRoute)))
                    {
                        removed.Add(oldRoute);
                    }
                }

                // As above, a record is added for every old entry, and it takes the new value's
                // Id.
                resultsBySubject.Add(new SubjectAndAutoRoutes(oldList[i].Key, removed.ToArray(), newList[i].Value.Id));
            }

            return resultsBySubject;
        }
    }
}

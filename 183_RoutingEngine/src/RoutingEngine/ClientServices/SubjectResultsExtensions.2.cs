/*
 * Converts per-subject result collections into SubjectAndQueryResults and SubjectAndAutoRoutes
 * records. There are two parallel pairs of methods: one for ResultGenerator values holding
 * RoutingQueryResult items and one for GroupHelper values holding AutoRoute items. The To methods
 * copy each pair's key, items and Id straight across. The WithoutIdenticalResults methods pair old
 * and new collections by position, keep only the old items that no new item equals, and tag each
 * record with the new collection's Id. Input sequences are enumerated more than once: once by the
 * ForAll assertion and again for the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.StringUtils;
using PRIRORA.SolraLor.Querying;
using PRIRORA.Routing.Remote;

namespace RoutingEngine.ClientServices
{
    static class SubjectResultsExtensions
    {
        /// <summary>
        /// Output order follows input order; each ResultGenerator is materialised with ToArray, and
        /// its Id is stored in the record.
        /// </summary>
        public static IEnumerable<SubjectAndQueryResults> ToSubjectAndQueryResults(
            this IEnumerable<KeyValuePair<Subject, ResultGenerator>> resultsBySubject)
        {
            PriroraAssert.Assert(resultsBySubject != null, "resultsBySubject is null");
            PriroraAssert.Assert(PriroraAssert.ForAll(resultsBySubject, q => q.Value != null));
            var returnValue = new List<SubjectAndQueryResults>();
            foreach (KeyValuePair<Subject, ResultGenerator> pair in resultsBySubject)
            {
                PriroraAssert.Assert(pair.Value != null, "pair.Value is null");
                returnValue.Add(new SubjectAndQueryResults(pair.Key, pair.Value.ToArray(), pair.Value.Id));
            }

            return returnValue;
        }

        public static IEnumerable<SubjectAndQueryResults> WithoutIdenticalResults(
            this IEnumerable<KeyValuePair<Subject, ResultGenerator>> oldResults,
            IEnumerable<KeyValuePair<Subject, ResultGenerator>> newResults)
        {
            PriroraAssert.Assert(oldResults != null, "oldResults is null");
            PriroraAssert.Assert(newResults != null, "newResults is null");
            var oldList = new List<KeyValuePair<Subject, ResultGenerator>>(oldResults);
            var newList = new List<KeyValuePair<Subject, ResultGenerator>>(newResults);
            var returnValue = new List<SubjectAndQueryResults>();
            // Pairs are matched by index, not by subject key, so newResults must list at least as
            // many pairs as oldResults, in the same subject order; extra new pairs are ignored.
            for (int x = 0; x < oldList.Count; x++)
            {
                var resultsMinusIdenticals = new List<RoutingQueryResult>();
                foreach (RoutingQueryResult oldResult in oldList[x].Value)
                {
                    // Comparison uses RoutingQueryResult.Equals, and any equal new item drops the
                    // old one: old {A, B} against new {B, C} keeps only A.
                    if (!newList[x].Value.Any(q => q.Equals(oldResult)))
                        resultsMinusIdenticals.Add(oldResult);
                }

                // The Id comes from the new collection, so the record names the newer generator
                // while holding the items that are no longer in it.
                returnValue.Add(new SubjectAndQueryResults(oldList[x].Key, resultsMinusIdenticals.ToArray(),
                    newList[x].Value.Id));
            }

            return returnValue;
        }

        /// <summary>
        /// Copies pairs in the same way as ToSubjectAndQueryResults, here for GroupHelper values
        /// holding AutoRoute items.
        /// </summary>
        public static IEnumerable<SubjectAndAutoRoutes> ToSubjectAndAutoRoutes(
            this IEnumerable<KeyValuePair<Subject, GroupHelper>> resultsBySubject)
        {
            PriroraAssert.Assert(resultsBySubject != null, "resultsBySubject is null");
            PriroraAssert.Assert(PriroraAssert.ForAll(resultsBySubject, q => q.Value != null));
            var returnValue = new List<SubjectAndAutoRoutes>();
            foreach (KeyValuePair<Subject, GroupHelper> pair in resultsBySubject)
            {
                PriroraAssert.Assert(pair.Value != null, "pair.Value is null");
                returnValue.Add(new SubjectAndAutoRoutes(pair.Key, pair.Value.ToArray(), pair.Value.Id));
            }

            return returnValue;
        }

        public static IEnumerable<SubjectAndAutoRoutes> WithoutIdenticalResults(
            this IEnumerable<KeyValuePair<Subject, GroupHelper>> oldResults,
            IEnumerable<KeyValuePair<Subject, GroupHelper>> newResults)
        {
            PriroraAssert.Assert(oldResults != null, "oldResults is null");
            PriroraAssert.Assert(newResults != null, "newResults is null");
            var oldList = new List<KeyValuePair<Subject, GroupHelper>>(oldResults);
            var newList = new List<KeyValuePair<Subject, GroupHelper>>(newResults);
            var returnValue = new List<SubjectAndAutoRoutes>();
            // Works like the ResultGenerator version: pairs are matched by index, items are
            // compared with AutoRoute.Equals, and the new collection's Id is attached.
            for (int x = 0; x < oldList.Count; x++)
            {
                var resultsMinusIdenticals = new List<AutoRoute>();
                foreach (AutoRoute oldResult in oldList[x].Value)
                {
                    if (!newList[x].Value.Any(q => q.Equals(oldResult)))
                        resultsMinusIdenticals.Add(oldResult);
                }

                // Each old subject yields one record, even when every one of its routes is still
                // present and the array is empty.
                returnValue.Add(new SubjectAndAutoRoutes(oldList[x].Key, resultsMinusIdenticals.ToArray(),
                    newList[x].Value.Id));
            }

            return returnValue;
        }
    }
}

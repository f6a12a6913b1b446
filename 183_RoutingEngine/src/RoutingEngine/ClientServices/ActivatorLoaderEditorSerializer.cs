/*
 * Turns pairs of a Subject and its MemoryLayoutEditorSerializer into SubjectAndQueryResults
 * records. ChangeProcess converts each pair directly, taking the results from
 * TreeNodeConverterEditorSerializer.GenerateAssembly and the id from the pair's value.
 * ReplaceBuilder walks old and new pairs side by side. It keeps only the old results that fail the
 * check against the new value, and tags them with the new value's id. ResultMatcher supplies the
 * per-result predicate for that check.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkUtils.Platform;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.UtilsLib;

    using SubjectAndQueryResults = PRIRORA.Routing.Remote.Querying.SubjectAndQueryResults;

    internal static class ActivatorLoaderEditorSerializer
    {
        public static IEnumerable<SubjectAndQueryResults> ChangeProcess(
            this IEnumerable<KeyValuePair<Subject, MemoryLayoutEditorSerializer>> resultsBySubject)
        {
            PriroraAssert.Assert(resultsBySubject != null, "resultsBySubject is null");
            // The assert walks the whole sequence, and the loop below walks it again, so the
            // sequence must give the same pairs on each pass.
            PriroraAssert.Assert(PriroraAssert.ForAll(resultsBySubject, pair => pair.Value != null));

            var results = new List<SubjectAndQueryResults>();
            foreach (var pair in resultsBySubject)
            {
                PriroraAssert.Assert(pair.Value != null, "pair.Value is null");
                results.Add(
                    new SubjectAndQueryResults(
                        pair.Key,
                        TreeNodeConverterEditorSerializer.GenerateAssembly<RoutingQueryResult>(pair.Value),
                        pair.Value.Id));
            }

            return results;
        }

        public static IEnumerable<SubjectAndQueryResults> ReplaceBuilder(
            this IEnumerable<KeyValuePair<Subject, MemoryLayoutEditorSerializer>> oldResults,
            IEnumerable<KeyValuePair<Subject, MemoryLayoutEditorSerializer>> newResults)
        {
            PriroraAssert.Assert(oldResults != null, "oldResults is null");
            PriroraAssert.Assert(newResults != null, "newResults is null");

            // Both inputs are copied to lists so they can be indexed. Pairs are matched by
            // position, not by subject, so newResults must hold at least as many pairs as
            // oldResults, in the same order. Any extra new pairs are ignored.
            var oldPairs = new List<KeyValuePair<Subject, MemoryLayoutEditorSerializer>>(oldResults);
            var newPairs = new List<KeyValuePair<Subject, MemoryLayoutEditorSerializer>>(newResults);

            var ret = new List<SubjectAndQueryResults>();

            for (var i = 0; i < oldPairs.Count; i++)
            {
                var res = new List<RoutingQueryResult>();
                foreach (var queryResult in oldPairs[i].Value)
                {
                    var matcher = new ResultMatcher { result = queryResult };
                    // An old result is dropped when the check against the new pair's value, using
                    // this result's Matches predicate, returns true; every other old result is
                    // kept.
                    if (TreeNodeConverterEditorSerializer.ChangeProcess<RoutingQueryResult>(newPairs[i].Value, matcher.Matches))
                    {
                        continue;
                    }

                    res.Add(matcher.result);
                }

                ret.Add(new SubjectAndQueryResults(oldPairs[i].Key, res.ToArray(), newPairs[i].Value.Id));
            }

            return ret;
        }

        /// <summary>
        /// Captures the current old result so that its Matches method can be passed as a predicate;
        /// the comparison calls Equals on the candidate with the captured result.
        /// </summary>
        private sealed class ResultMatcher
        {
            public RoutingQueryResult result;

            public bool Matches(RoutingQueryResult other)
            {
                return other.Equals(this.result);
            }
        }
    }
}

/*
 * Turns pairs of a subject and its result set into SubjectAndQueryResults records, carrying either
 * the whole set or only the results dropped between an old and a new set. Both extension methods
 * fill a list eagerly and return it.
 */
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace RoutingEngine.ClientServices
{
    internal static class GroupDictionaryDirectoryManager
    {
        public static IEnumerable<SubjectAndQueryResults> AttachComponent(this IEnumerable<KeyValuePair<Subject, PageTokenDirectoryManager>> resultsBySubject)
        {
            PriroraAssert.Assert(resultsBySubject != null, "resultsBySubject is null");
            // Every value must be non-null because the loop reads its Id.
            PriroraAssert.Assert(PriroraAssert.ForAll(resultsBySubject, pair => pair.Value != null));

            var subjectResults = new List<SubjectAndQueryResults>();
            foreach (var pair in resultsBySubject)
            {
                PriroraAssert.Assert(pair.Value != null, "pair.Value is null");
                subjectResults.Add(new SubjectAndQueryResults(pair.Key, MemoryQueueDirectoryManager.BatchBuildServer(pair.Value), pair.Value.Id));
            }

            return subjectResults;
        }

        public static IEnumerable<SubjectAndQueryResults> ReplaceDomain(this IEnumerable<KeyValuePair<Subject, PageTokenDirectoryManager>> oldResults,
            IEnumerable<KeyValuePair<Subject, PageTokenDirectoryManager>> newResults)
        {
            PriroraAssert.Assert(oldResults != null, "oldResults is null");
            PriroraAssert.Assert(newResults != null, "newResults is null");

            // Entries are paired by position, so newList needs at least as many entries as
            // oldList, in the same subject order; each output entry keeps the old subject but
            // takes the new set's Id.
            var oldList = new List<KeyValuePair<Subject, PageTokenDirectoryManager>>(oldResults);
            var newList = new List<KeyValuePair<Subject, PageTokenDirectoryManager>>(newResults);

            var subjectResults = new List<SubjectAndQueryResults>();
            for (var i = 0; i < oldList.Count; i++)
            {
                var removed = new List<RoutingQueryResult>();
                foreach (var result in oldList[i].Value)
                {
                    var matcher = new ResultMatcher();
                    matcher.Result = result;
                    // An old result is added to removed when the call returns false for its
                    // predicate over the new set; for example, old {A, B, C} against new {A, C}
                    // yields [B].
                    if (!MemoryQueueDirectoryManager.AttachComponent<RoutingQueryResult>(newList[i].Value, matcher.Matches))
                    {
                        removed.Add(matcher.Result);
                    }
                }

                subjectResults.Add(new SubjectAndQueryResults(oldList[i].Key, removed.ToArray(), newList[i].Value.Id));
            }

            return subjectResults;
        }

        /// <summary>
        /// Equality is RoutingQueryResult.Equals called on the candidate, so candidates must be
        /// non-null.
        /// </summary>
        private class ResultMatcher
        {
            public RoutingQueryResult Result;

            public bool Matches(RoutingQueryResult other)
            {
                return other.Equals(Result);
            }
        }
    }
}

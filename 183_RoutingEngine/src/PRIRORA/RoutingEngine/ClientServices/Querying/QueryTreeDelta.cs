using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// The results of query trees and what one tree lost against the next.
    /// </summary>
    internal static class QueryTreeDelta
    {
        public static IEnumerable<SubjectAndQueryResults> GetAllResults(QueryTree tree)
        {
            return tree.Select(pair => new SubjectAndQueryResults(pair.Key, pair.Value.ToArray(), pair.Value.Id));
        }

        /// <summary>
        /// For each subject of the old tree, its old results that the new tree does not hold,
        /// under the id of the subject's cache in the new tree, which now holds the subject.
        /// </summary>
        public static IEnumerable<SubjectAndQueryResults> GetRemovedResults(QueryTree oldTree, QueryTree newTree)
        {
            foreach (KeyValuePair<Subject, ProviderQuerySingle> oldPair in oldTree)
            {
                ProviderQuerySingle newCache = newTree.GetResultsCache(oldPair.Key);
                RoutingQueryResult[] removed = oldPair.Value
                    .Where(result => newCache == null || !newCache.Contains(result))
                    .ToArray();
                if (removed.Length > 0)
                {
                    yield return new SubjectAndQueryResults(oldPair.Key, removed, newCache?.Id ?? oldPair.Value.Id);
                }
            }
        }
    }
}

/*
 * Turns pairs of subjects and results caches into SubjectAndQueryResults, either for a whole cache
 * or for the results that an update removed.
 */
namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;

    internal static class SubjectResultsCacheExtensions
    {
        #region Public Methods and Operators

        public static IEnumerable<SubjectAndQueryResults> ToSubjectAndQueryResults(this IEnumerable<KeyValuePair<Subject, ProjectSettingsMethodTree>> caches)
        {
            return caches.Select(e => new SubjectAndQueryResults(e.Key, e.Value.ToArray(), e.Value.Id));
        }

        public static IEnumerable<SubjectAndQueryResults> ToRemovedResults(this IEnumerable<KeyValuePair<Subject, ProjectSettingsMethodTree>> oldCaches, IEnumerable<KeyValuePair<Subject, ProjectSettingsMethodTree>> updatedCaches)
        {
            // Subjects present in only one of the two sequences are dropped. Except removes
            // duplicates and compares results by their default equality. Each entry carries the
            // updated cache's Id.
            return oldCaches.Join(updatedCaches, e => e.Key, e => e.Key, (oldResult, updatedResult) => new SubjectAndQueryResults(oldResult.Key, oldResult.Value.Except(updatedResult.Value).ToArray(), updatedResult.Value.Id));
        }

        #endregion
    }
}

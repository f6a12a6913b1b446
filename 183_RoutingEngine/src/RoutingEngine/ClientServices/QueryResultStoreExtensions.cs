/*
 * Builds SubjectAndQueryResults records from per-subject result collections, either one for one or
 * as a per-subject difference against a second set. Both methods are deferred LINQ queries, so
 * each collection is copied into an array only when the output is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Utils;

namespace RoutingEngine.ClientServices
{
    static class QueryResultStoreExtensions
    {
        public static IEnumerable<SubjectAndQueryResults> ToSubjectAndQueryResults(this IEnumerable<KeyValuePair<Subject, FileSettingsActivityService>> results) =>
            results.Select(subjectAndRR => new SubjectAndQueryResults(subjectAndRR.Key, subjectAndRR.Value.ToArray(), subjectAndRR.Value.ExitSolutionAndClonePane));

        /// <summary>
        /// This is an inner join on Subject: a subject missing from either side is dropped, and a
        /// subject repeated in others gives one record per match. Except also removes duplicates
        /// from the left results.
        /// </summary>
        public static IEnumerable<SubjectAndQueryResults> ExceptBySubject(this IEnumerable<KeyValuePair<Subject, FileSettingsActivityService>> results, IEnumerable<KeyValuePair<Subject, FileSettingsActivityService>> others) =>
             results
             .Join
             (
                others,
                l => l.Key,
                r => r.Key,
                (l, r) => new SubjectAndQueryResults(l.Key, l.Value.Except(r.Value).ToArray(), r.Value.ExitSolutionAndClonePane)
             );
    }
}

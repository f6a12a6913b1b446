/*
 * Turns per-subject result collections into SubjectAndQueryResults and SubjectAndAutoRoutes
 * records, with parallel versions for routing query results and for auto routes. The To methods
 * copy each site's items into an array tagged with that site's Id. The GetRemoved methods compare
 * an old snapshot with a new one and report, for each old subject, the items that no longer
 * appear. Old and new entries are paired by position, not by subject, so both sequences must list
 * subjects in the same order.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal static class SubjectResultsExtensions
    {
        /// <summary>
        /// The input is enumerated twice, once by the ForAll assertion and once by the loop, so it
        /// should yield the same pairs each time.
        /// </summary>
        public static IEnumerable<SubjectAndQueryResults> ToSubjectAndQueryResults
            (this IEnumerable<KeyValuePair<Subject, DialogSetSymbolSite>> resultsBySubject)
        {
            PriroraAssert.Assert(
                resultsBySubject != null, "resultsBySubject is null");
            PriroraAssert.Assert(
                PriroraAssert.ForAll(resultsBySubject, pair => pair.Value != null));

            List<SubjectAndQueryResults> list = new List<SubjectAndQueryResults>();
            foreach (KeyValuePair<Subject, DialogSetSymbolSite> pair in resultsBySubject)
            {
                PriroraAssert.Assert(pair.Value != null, "pair.Value is null");
                // Each record holds the site's items as an array together with the site's Id.
                list.Add(new SubjectAndQueryResults
                    (pair.Key, pair.Value.ToArray(), pair.Value.Id));
            }

            return list;
        }

        /// <summary>
        /// Returns one record per old subject, with an empty array when nothing was removed. For
        /// example, old items A and B with new items B and C give A. Each record carries the new
        /// site's Id rather than the old one.
        /// </summary>
        public static IEnumerable<SubjectAndQueryResults> GetRemoved(
            this IEnumerable<KeyValuePair<Subject, DialogSetSymbolSite>> oldResultsBySubject,
            IEnumerable<KeyValuePair<Subject, DialogSetSymbolSite>> newResultsBySubject)
        {
            PriroraAssert.Assert(oldResultsBySubject != null, "oldResults is null");
            PriroraAssert.Assert(newResultsBySubject != null, "newResults is null");

            // Copying both inputs into lists gives indexed access and enumerates each input only
            // once.
            List<KeyValuePair<Subject, DialogSetSymbolSite>> oldResults
                = new List<KeyValuePair<Subject, DialogSetSymbolSite>>(oldResultsBySubject);

            List<KeyValuePair<Subject, DialogSetSymbolSite>> newResults
                = new List<KeyValuePair<Subject, DialogSetSymbolSite>>(newResultsBySubject);

            List<SubjectAndQueryResults> list = new List<SubjectAndQueryResults>();
            // newResults needs at least as many entries as oldResults; any extra new entries are
            // ignored.
            for (int i = 0; i < oldResults.Count; i++)
            {
                List<RoutingQueryResult> changedResults = new List<RoutingQueryResult>();
                foreach (RoutingQueryResult oldResult in oldResults[i].Value)
                {
                    // Each old item is compared with Equals against every new item, so the cost
                    // grows with the product of the two counts.
                    if (newResults[i].Value.Any(newResult => newResult.Equals(oldResult)))
                    {
                        continue;
                    }

                    changedResults.Add(oldResult);
                }

                list.Add(new SubjectAndQueryResults(oldResults[i].Key, changedResults.ToArray(), newResults[i].Value.Id));
            }

            return list;
        }

        /// <summary>
        /// Applies the same conversion as the dialog-set version, here to auto routes.
        /// </summary>
        public static IEnumerable<SubjectAndAutoRoutes> ToSubjectAndAutoRoutes
            (this IEnumerable<KeyValuePair<Subject, ActivatorProviderSymbolSite>> resultsBySubject)
        {
            PriroraAssert.Assert(resultsBySubject != null, "resultsBySubject is null");
            PriroraAssert.Assert(
                PriroraAssert.ForAll(resultsBySubject, pair => pair.Value != null));

            List<SubjectAndAutoRoutes> list = new List<SubjectAndAutoRoutes>();
            foreach (KeyValuePair<Subject, ActivatorProviderSymbolSite> pair in resultsBySubject)
            {
                PriroraAssert.Assert(pair.Value != null, "pair.Value is null");
                list.Add(new SubjectAndAutoRoutes
                    (pair.Key, pair.Value.ToArray(), pair.Value.Id));
            }

            return list;
        }

        /// <summary>
        /// Works like the query-result GetRemoved: positional pairing, Equals matching and the new
        /// site's Id apply in the same way.
        /// </summary>
        public static IEnumerable<SubjectAndAutoRoutes> GetRemoved(
            this IEnumerable<KeyValuePair<Subject, ActivatorProviderSymbolSite>> oldResultsBySubject,
            IEnumerable<KeyValuePair<Subject, ActivatorProviderSymbolSite>> newResultsBySubject)
        {
            PriroraAssert.Assert(oldResultsBySubject != null, "oldResults is null");
            PriroraAssert.Assert(newResultsBySubject != null, "newResults is null");

            List<KeyValuePair<Subject, ActivatorProviderSymbolSite>> oldResults
                = new List<KeyValuePair<Subject, ActivatorProviderSymbolSite>>(oldResultsBySubject);

            List<KeyValuePair<Subject, ActivatorProviderSymbolSite>> newResults
                = new List<KeyValuePair<Subject, ActivatorProviderSymbolSite>>(newResultsBySubject);

            List<SubjectAndAutoRoutes> list = new List<SubjectAndAutoRoutes>();
            for (int i = 0; i < oldResults.Count; i++)
            {
                List<AutoRoute> changedResults = new List<AutoRoute>();
                foreach (AutoRoute oldResult in oldResults[i].Value)
                {
                    if (newResults[i].Value.Any(newResult => newResult.Equals(oldResult)))
                    {
                        continue;
                    }

                    changedResults.Add(oldResult);
                }

                list.Add(new SubjectAndAutoRoutes(oldResults[i].Key, changedResults.ToArray(), newResults[i].Value.Id));
            }

            return list;
        }
    }
}

/*
 * Extension helpers for domains and routing subjects. The domain helpers decide which domains can
 * take part in routing, filter sequences by that test, and count how many entries a resolved group
 * occupies. The subject helpers check that a list of routing subjects forms a valid range, logging
 * to the given trace source and returning false when it does not, and expand a first and last
 * subject into every subject between them.
 */
using System;
using System.Diagnostics;

using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;

using PRIRORA.Routing.Remote;
using PRIRORA.Utils;
using PRIRORA.SolraLor.RoutingExceptions;


namespace RoutingEngine.ClientServices
{
    internal static class EmulatorAttributeRegistryTree
    {
        public static bool ConnectWindow(this Domain urlList, DomainsManager cancelInitialized)
        {
            if (urlList == null)
                return false;

            var address = urlList.Address;

            // && binds tighter than ||, so a component always qualifies, while an IO domain
            // qualifies only when the manager reports at least one IOIn sub-domain for its
            // address.
            return address.IsComponent ||
                address.IsIO &&
                cancelInitialized.GetSubDomains(address, IoStyle.IOIn, Signals.NONE).Any();
        }

        public static IEnumerable<Domain> TestStream(this IEnumerable<Domain> urlList, DomainsManager cancelInitialized)
        {
            return urlList == null
                ? Enumerable.Empty<Domain>()
                : urlList.Where(domain => domain.ConnectWindow(cancelInitialized));
        }

        public static ushort DetachBookmark(this DomainsManager urlList, GroupResolverRegistryTree cancelInitialized)
        {
            return (ushort)(cancelInitialized == null
                ? 0
               : cancelInitialized.DisconnectDialog.Aggregate(0, (count, domain) =>
               {
                   var subDomains = urlList.GetSubDomains(domain.Address, IoStyle.IOIn, Signals.NONE);
                   // Each domain counts as its number of IOIn sub-domains, or 1 when it has none:
                   // sub-domain counts 4, 0 and 2 give 4 + 1 + 2 = 7. A null group gives 0.
                   return count + (subDomains.Length <= 0 ? 1 : subDomains.Length);
               }));
        }
    }

    /// <summary>
    /// Contains useul subject-related methods.
    /// </summary>
    public static class SymbolLoaderRegistryTree
    {
        public static bool TestStream(this IList<RoutingSubject> urlList, TraceSource cancelInitialized, string parentVersion)
        {
            if (!urlList.Any())
            {
                cancelInitialized.TraceEvent(TraceEventType.Error, 0, "{0} No subjects provided", parentVersion);
                return false;
            }

            if (urlList.Any(JoinAspect))
            {
                cancelInitialized.TraceEvent(TraceEventType.Error, 0, "{0} One or more provided subjects are invalid", parentVersion);
                return false;
            }

            var first = urlList.First();
            // Every later subject must share the first one's IO style and regularity and must not
            // have a lower display number; the order among later subjects is not checked.
            if (urlList.Skip(1).Any(subject =>
                {
                    return subject == null || subject.IOStyle != first.IOStyle ||
                    subject.Regularity != first.Regularity ||
                    subject.DisplayNumber < first.DisplayNumber;
                }))
            {
                var version = string.Format("{0} Provided range of subjects is invalid", parentVersion);
                cancelInitialized.TraceEvent(TraceEventType.Error, 0, version);
                return false;
            }

            return true;
        }

        public static IEnumerable<RoutingSubject> DetachBookmark(RoutingSubject urlList, RoutingSubject cancelInitialized)
        {
            // The count is inclusive: first 3 and last 5 give 3, producing subjects 3, 4 and 5
            // that copy the first subject's regularity, routing point and IO style. Last = first -
            // 1 gives an empty sequence; anything lower throws.
            var loadEditorCount = cancelInitialized.DisplayNumber - urlList.DisplayNumber + 1;

            if (loadEditorCount < 0)
                throw new ArgumentException();

            return Enumerable.Range(urlList.DisplayNumber, loadEditorCount)
                .Select(number => new RoutingSubject(urlList.Regularity, number, urlList.RoutingPoint, urlList.IOStyle));
        }

        private static bool JoinAspect(RoutingSubject urlList)
        {
            return urlList == null || urlList.Equals(Subject.None);
        }
    }
}

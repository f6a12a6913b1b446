/*
 * Validates a list of routing subjects as a range and expands two endpoints into every subject
 * between them; DomainContextServerLayout calls LoadPage first and then passes the list's first
 * and last items to SearchPartition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    public static class SelectionCollectionServerLayout
    {
        public static bool LoadPage(this IList<RoutingSubject> subjects, 
            TraceSource traceSource, 
            string validatorName)
        {
            if (!subjects.Any()) 
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "{0} No subjects provided", validatorName);
                return false;
            }
            if (subjects.Any(dsn => dsn == null || dsn.Equals(RoutingSubject.None)))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "{0} One or more provided subjects are invalid", validatorName);
                return false;
            }

            // The first subject is the reference: each later one must match its IOStyle and
            // Regularity and have a DisplayNumber at least as large, so 4, 9, 6 passes because
            // each is compared with the first only.
            var reference = subjects.First();

            if (subjects.Skip(1).Any(next => next == null || 
                                              next.IOStyle != reference.IOStyle
                                              || next.Regularity != reference.Regularity
                                              || next.DisplayNumber < reference.DisplayNumber))
            {
                string msg = String.Format("{0} Provided range of subjects is invalid", validatorName);

                traceSource.TraceEvent(TraceEventType.Error, 0, msg);
                return false;
            }

            return true;
        }

        public static IEnumerable<RoutingSubject> SearchPartition(RoutingSubject first, RoutingSubject last)
        {
           // For numbers 5 and 8 the count is 4, yielding 5, 6, 7 and 8; last one below first
           // gives zero and an empty result.
           int count = last.DisplayNumber - first.DisplayNumber + 1;

            if (count < 0) throw new ArgumentException();

            // Each generated subject copies Regularity, RoutingPoint and IOStyle from first, while
            // last contributes only its number.
            return Enumerable.Range(first.DisplayNumber, count)
                             .Select(number => new RoutingSubject(first.Regularity,
                                                                  number,
                                                                  first.RoutingPoint,
                                                                  first.IOStyle));
        }
    }
}

/*
 * Builds a routing state for a contiguous run of subjects. HideMemory first validates the input
 * through ValidateImpliedRange, then passes only the first and last elements to ExpandRange to
 * generate every DisplayNumber between them. It looks up each generated subject's domain and keeps
 * those that resolve. Failures are traced and answered with null, and null is also returned when
 * nothing resolves, because ServerProviderPaneSite rejects an empty map.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    //
    // Summary:
    //     Routing session for a contiguous range of routing subjects
    public class ProjectHelperPaneSite : StoreEditorPaneSite
    {
        //
        // Summary:
        //     Initializes a new instance of the ProjectHelperPaneSite class
        //
        // Parameters:
        //   routingAssigner:
        //     The routing assigner associated with this routing session
        public ProjectHelperPaneSite(DeploymentStreamPaneSite.PackageSetPaneSite routingAssigner)
            : base(routingAssigner)
        {
        }

        /// <summary>
        /// Accepts the list only when it is non-empty and has no null or None entries, and when
        /// every entry after the first has the first's IOStyle and Regularity and a DisplayNumber
        /// not below the first's; order among the later entries is not checked.
        /// </summary>
        private bool ValidateImpliedRange(IList<RoutingSubject> subjectsWithLocalSchandle)
        {
            //enforce preconditions
            if (!subjectsWithLocalSchandle.Any())
            {
                ResolveConfig.RebuildStore.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} No subjects provided", "SubjectRangeRoutingSession.ValidateImpliedRange:");
                return false;
            }

            if (subjectsWithLocalSchandle.Any(subject => subject == null || subject.Equals(RoutingSubject.None)))
            {
                ResolveConfig.RebuildStore.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} One or more provided subjects are invalid", "SubjectRangeRoutingSession.ValidateImpliedRange:");
                return false;
            }

            //verify that range is actually a range
            //extract first subject
            var first = subjectsWithLocalSchandle.First();

            //verify that all others are within the range
            if (subjectsWithLocalSchandle.Skip(1).Any(subject => subject == null || subject.IOStyle != first.IOStyle || subject.Regularity != first.Regularity || subject.DisplayNumber < first.DisplayNumber))
            {
                var message = string.Format("{0} Provided range of subjects is invalid", "SubjectRangeRoutingSession.ValidateImpliedRange:");
                ResolveConfig.RebuildStore.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, message);
                // Only this failure is also reported through ResolveConfig.AttachContext; the two
                // earlier failures are only traced.
                ResolveConfig.AttachContext(new ErrorMsgEventArgs(message, 15));
                return false;
            }
            return true;

        }

        /// <summary>
        /// Generated subjects copy Regularity, IOStyle and RoutingPoint from first, and last
        /// contributes only its DisplayNumber. For first 3 and last 7, count is 5 and the offsets
        /// run from 3 to 7. The method is not an iterator, so the count check runs at call time,
        /// while the Select projection runs only as the result is enumerated.
        /// </summary>
        private static IEnumerable<RoutingSubject> ExpandRange(RoutingSubject first, RoutingSubject last)
        {
            var regularity = first.Regularity;
            var ioStyle = first.IOStyle;
            var routingPoint = first.RoutingPoint;

            int count = last.DisplayNumber - first.DisplayNumber + 1;

            if (count < 0)
            {
                throw new ArgumentException();
            }

            var offsetsInRange = Enumerable.Range(first.DisplayNumber, count);

            return offsetsInRange.Select(offset => new RoutingSubject(regularity, offset, routingPoint, ioStyle));
        }

        internal override ServerProviderPaneSite HideMemory(RoutingSubject[] subjectsWithLocalSchandle)
        {

            if (!ValidateImpliedRange(subjectsWithLocalSchandle))
            {
                return null;
            }

            //for each subject lookup corresponding datacenter domain
            var domainsByRoutingSubject = new Dictionary<RoutingSubject, Domain>();

            try
            {
                // Entries between first and last take part only in validation; since validation
                // keeps last from falling below first, count here is at least 1.
                foreach (RoutingSubject subject in ExpandRange(subjectsWithLocalSchandle.First(), subjectsWithLocalSchandle.Last()))
                 {
                     // All generated subjects share one IOStyle, so when it is 0 nothing is looked
                     // up and the method returns null.
                     var dcDomain = subject.IOStyle != 0 ? ResolveConfig.CloseConfig(subject) : null;

                     if (dcDomain != null)
                         domainsByRoutingSubject.Add(subject, dcDomain);
                 }
            }
            catch (ArgumentException)
            {

                throw;
            }

            return domainsByRoutingSubject.Count > 0 ? new ServerProviderPaneSite(domainsByRoutingSubject) : null; //store results
        }
    }
}

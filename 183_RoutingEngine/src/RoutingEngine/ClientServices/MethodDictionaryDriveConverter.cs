/*
 * Keeps a static registry of active sessions keyed by Id. ToggleVectorAndAddCommand adds this
 * instance and RebuildMenuAndAddCommand removes it, and LoadViewAndAddCommand returns a snapshot
 * of every registered session's InputSubjects. Queries are built as a RoutesQuery over the
 * session's routing context. Both reply overrides share BuildSubjectResults. For each subject in
 * LastQueryResults, it matches the replies against the subject's domain and builds rows for the
 * domain at the far end of each matching route. It then appends those rows to, or replaces the
 * page of, that subject's query result. The TRACE symbol keeps the TraceSource.TraceEvent calls
 * compiled in, since that method is conditional on it.
 */
#define TRACE

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Querying;

using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;

using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Query session for routes: keeps the query results of each subject up to date
    /// as routes are made or unmade.
    /// </summary>
    internal sealed class MethodDictionaryDriveConverter : QueueInvokerDriveConverter
    {
        #region Active sessions

        /// <summary>
        /// Guards ActiveSessions, which is static and therefore shared by every session instance.
        /// </summary>
        private static readonly object SessionsLock = new object();
        private static readonly Dictionary<int, MethodDictionaryDriveConverter> ActiveSessions = new Dictionary<int, MethodDictionaryDriveConverter>();

        internal static Dictionary<int, SubjectCollection> LoadViewAndAddCommand
        {
            get
            {
                // The copy is made under the lock, so callers can iterate the returned dictionary
                // while sessions start or end.
                var result = new Dictionary<int, SubjectCollection>();

                lock (SessionsLock)
                {
                    foreach (var keyAndValue in ActiveSessions)
                    {
                        result[keyAndValue.Key] = keyAndValue.Value.InputSubjects;
                    }
                }

                return result;
            }
        }

        #endregion

		internal MethodDictionaryDriveConverter(ISessionContext sessionContext, int id, SubjectsToDomainsMapper subjectsToDomainsMapper)
			: base(sessionContext, id, subjectsToDomainsMapper)
		{

		}

        /// <summary>
        /// Overrides the implementation to create a routes query from the search object.
        /// </summary>
        /// <param name="searchSubject"></param>
        /// <returns></returns>
        protected override PRIRORA.RoutingEngine.ClientServices.Querying.Query SplitDialogAndAddCommand(QuerySubjects searchSubject)
        {
            return new RoutesQuery(searchSubject, Context.RoutingContext);
        }

        protected override List<SubjectAndQueryResults> PrintGroupAndAddCommand(IEnumerable<Route> repliesResult, out List<SubjectAndQueryResults> replyGroupResultsGroup)
        {
            replyGroupResultsGroup = null;
            // Both reply overrides set their out list to null and differ only in appendResults:
            // true appends rows to each subject's query result, false replaces its page.
            return BuildSubjectResults(repliesResult, true);
        }

        protected override List<SubjectAndQueryResults> AllocateIconAndAddCommand(IEnumerable<Route> repliesResult, out List<SubjectAndQueryResults> subjectsReplyResults)
        {
            subjectsReplyResults = null;
            return BuildSubjectResults(repliesResult, false);
        }

        private List<SubjectAndQueryResults> BuildSubjectResults(IEnumerable<Route> repliesResult, bool appendResults)
        {
            var replies = QueueDictionaryDriveConverter.DisposeGroup(repliesResult);

            // LastQueryResults and SubjectDomainMap are read once into locals so the whole pass
            // uses one pair; if either is missing, the method returns null rather than an empty
            // list.
            PluginStackDriveConverter queryResults = LastQueryResults;
            SubjectDomainMap subjectDomainMap = SubjectDomainMap;

            if (queryResults == null || subjectDomainMap == null) return null;

            var repliesGroup = new List<SubjectAndQueryResults>();

            var redirector = NetManager.Instance.Domains.Redirector;
            foreach (var keyAndValue in queryResults)
            {
                var subRepliesGroup = new List<RoutingQueryResult>();

                var subject = keyAndValue.Key;
                var queryResult = keyAndValue.Value;
                var subjectDomain = subjectDomainMap.GetDomain(subject);
                var subjectDomainQueryAddress = QuerySubjects.BuildFromDomain(subjectDomain);

                foreach (var reply in replies)
                {
                    // Only replies for which ImageCollectionDriveConverter.AddCommand accepts the
                    // subject's domain produce rows.
                    if (ImageCollectionDriveConverter.AddCommand(reply, subjectDomain))
                    {
                        // Takes the route end opposite the subject: a source subject uses the
                        // destination address, and any other subject uses the source address. The
                        // redirector then maps that address back to its original domain.
                        var originalDomain = redirector.GetOriginalDomain(
                            subjectDomain.Address.IsSource
                            ? reply.Destination.Address
                            : reply.Source.Address);

                        var resultGroup = new List<RoutingQueryResult>();
                        // RoutesQuery.DisposeGroup receives a fresh resultGroup for this reply.
                        // Whatever it holds afterwards is stored in the query result and also
                        // collected into the subject's reply list.
                        RoutesQuery.DisposeGroup(
                            originalDomain, resultGroup, subjectDomainQueryAddress);

                        if (appendResults)
                        {
                            queryResult.DeployCommand(resultGroup);
                        }
                        else
                        {
                            queryResult.ReplacePage(resultGroup);
                        }

                        subRepliesGroup.AddRange(resultGroup);
                    }
                }

                // One entry per subject in LastQueryResults, even when no reply matched and its
                // array is empty.
                repliesGroup.Add(new SubjectAndQueryResults(
                    subject, subRepliesGroup.ToArray(), queryResult.Id
                    ));
            }

            return repliesGroup;
        }

        public override bool ToggleVectorAndAddCommand(SubjectCollection library)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "RoutesQuerySession.Begin");
            lock (SessionsLock)
            {
                // Registering under Id replaces any session already stored with the same Id.
                ActiveSessions[Id] = this;
            }
            return base.ToggleVectorAndAddCommand(library);
        }

        public override void RebuildMenuAndAddCommand()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "RoutesQuerySession.End");
            lock (SessionsLock)
            {
                // Removal is by Id only, so it removes whichever session is currently stored under
                // this Id.
                ActiveSessions.Remove(Id);
            }
            base.RebuildMenuAndAddCommand();
        }

        protected override bool HideMethodAndAddCommand { get { return true; } }
    }
}

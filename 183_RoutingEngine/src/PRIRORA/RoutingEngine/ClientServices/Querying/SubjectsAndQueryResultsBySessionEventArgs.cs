using System;
using System.Linq;

using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// Holds the subject-query results for a given session.
    /// </summary>
    public class SubjectsAndQueryResultsBySessionEventArgs : EventArgs
    {
        readonly SubjectAndQueryResults[] results;
        readonly int sessionId;

        /// <summary>
        /// Constructs a new instance of the <see cref="SubjectsAndQueryResultsBySessionEventArgs"/> class.
        /// </summary>
        /// <param name="subjectsAndQueryResults">
        /// The array of routing results for a subject.
        /// </param>
        /// <param name="sessionId">
        /// The unique id associated with the session to receive the event notification.
        /// </param>
        public SubjectsAndQueryResultsBySessionEventArgs(SubjectAndQueryResults[] subjectsAndQueryResults, int sessionId)
        {
            // Both the array and every element must be non-null; an empty array passes.
            PriroraAssert.Assert(subjectsAndQueryResults != null, "subjectsAndQueryResults is null");
            PriroraAssert.Assert(subjectsAndQueryResults.ForAll(r => r != null));

            this.sessionId = sessionId;
            // The caller's array is kept as passed, so the caller should not change it after
            // raising the event.
            this.results = subjectsAndQueryResults;
        }

        /// <summary>
        /// Gets the unique id associated with the session.
        /// </summary>
        public int SessionId { get { return this.sessionId; } }

        /// <summary>
        /// Gets the <see cref="SubjectAndQueryResults"/> results.
        /// </summary>
        public SubjectAndQueryResults[] SubjectsAndQueryResults { get { return (SubjectAndQueryResults[])results.Clone(); } }
    }
}

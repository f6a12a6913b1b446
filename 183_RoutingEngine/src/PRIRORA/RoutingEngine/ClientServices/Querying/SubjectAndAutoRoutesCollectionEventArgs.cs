using System;
using System.Linq;

using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// Holds the subject-auto route results.
    /// </summary>
    public class SubjectAndAutoRoutesCollectionEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor keeps the caller's array without copying it, while the getter hands out
        /// copies.
        /// </summary>
        readonly SubjectAndAutoRoutes[] results;

        /// <summary>
        /// Constructs a new instance of the <see cref="SubjectAndAutoRoutesCollectionEventArgs"/> class.
        /// </summary>
        /// <param name="subjectAndQueryResultsCollection">
        /// The array of routing results for a subject.
        /// </param>
        public SubjectAndAutoRoutesCollectionEventArgs(SubjectAndAutoRoutes[] subjectAndQueryResultsCollection)
        {
            // Both the array and every element must be non-null; ForAll passes for an empty array.
            PriroraAssert.Assert(subjectAndQueryResultsCollection != null);
            PriroraAssert.Assert(subjectAndQueryResultsCollection.ForAll(r => r != null));

            this.results = subjectAndQueryResultsCollection;
        }

        /// <summary>
        /// Gets the <see cref="SubjectAndAutoRoutes"/> results.
        /// </summary>
        public SubjectAndAutoRoutes[] AutoRouteSubjectAndQueryResults { get { return (SubjectAndAutoRoutes[])results.Clone(); } }
    }
}

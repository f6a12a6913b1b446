/*
 * A query session variant that answers with AutoRoutablesQuery instances built through an
 * AutoRoutingSubjectsToDomainsMapper. Route additions and removals produce no incremental results
 * here: both route-change hooks just call DeleteWindowAndReplaceBuilder, and both incremental
 * result builders assert if they are reached.
 */
using System.Collections.Generic;

using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.SolraLor.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal sealed class ActivatorLayoutEditorSerializer : VectorLayoutEditorSerializer
    {
        #region Constructors

        internal ActivatorLayoutEditorSerializer(ISessionContext context, int id)
            : base(context, id, new AutoRoutingSubjectsToDomainsMapper(context))
        {
        }

        #endregion

        #region Overrides

        protected override Query RebuildServerAndReplaceBuilder(QuerySubjects subjects)
        {
            return new AutoRoutablesQuery(subjects, Context.RoutingContext, false);
        }

        /// <summary>
        /// The routes argument is ignored; every route change goes through the same call.
        /// </summary>
        internal override void DisconnectConnectionAndReplaceBuilder(IList<Route> routes)
        {
            DeleteWindowAndReplaceBuilder();
        }

        internal override void UnregisterDiskAndReplaceBuilder(IList<Route> routes)
        {
            DeleteWindowAndReplaceBuilder();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// This is expected never to run. If it is reached and the assertion does not stop
        /// execution, it returns the shared empty list and a null non-subject list.
        /// </summary>
        protected override List<SubjectAndQueryResults> QuoteTextFileAndReplaceBuilder(IEnumerable<Route> routes,
            out List<SubjectAndQueryResults> nonSubjectResults)
        {
            PriroraAssert.Assert(false, "This shouldn't be getting called.");
            nonSubjectResults = null;
            return (emptyResults);
        }

        protected override List<SubjectAndQueryResults> ProcessLineAndReplaceBuilder(IEnumerable<Route> routes,
            out List<SubjectAndQueryResults> nonSubjectResults)
        {
            PriroraAssert.Assert(false, "This shouldn't be getting called.");
            nonSubjectResults = null;
            return (emptyResults);
        }

        /// <summary>
        /// A single static empty list shared by all instances instead of allocating one per call.
        /// </summary>
        private static readonly List<SubjectAndQueryResults> emptyResults = new List<SubjectAndQueryResults>();

        #endregion
    }
}

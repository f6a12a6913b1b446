/*
 * A query session variant that builds ManualRoutablesQuery instances from the session's filter
 * settings and turns route changes into incremental results. Both result hooks share
 * UpdateResults. It visits every subject of the last query in parallel and splits each subject's
 * updates into subject results and routable (non-subject) results. The recompute flag selects
 * whether every route is re-evaluated or only removals are reported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;
using Subject = PRIRORA.Routing.Remote.Subject;

namespace RoutingEngine.ClientServices
{
    internal sealed class EditorDesignerEditorSerializer : VectorLayoutEditorSerializer
    {
        private readonly ISpecifiesGroupNames groupNamesSpecifier;

        internal EditorDesignerEditorSerializer(ISessionContext context, int id,
            SubjectsToDomainsMapper subjectsMapper, ISpecifiesGroupNames groupNamesSpecifier)
            : base(context, id, subjectsMapper)
        {
            PriroraAssert.Assert(context != null, "context != null");
            PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");

            this.groupNamesSpecifier = groupNamesSpecifier;
        }

        /// <summary>
        /// The recompute path re-evaluates each subject's subject and non-subject results against
        /// every given route.
        /// </summary>
        protected override List<SubjectAndQueryResults> QuoteTextFileAndReplaceBuilder(IEnumerable<Route> routes,
            out List<SubjectAndQueryResults> nonSubjectResults)
        {
            return (UpdateResults(routes, true, out nonSubjectResults));
        }

        /// <summary>
        /// The removal path reports only the domains unrouted from each subject by the given
        /// routes.
        /// </summary>
        protected override List<SubjectAndQueryResults> ProcessLineAndReplaceBuilder(IEnumerable<Route> routes,
            out List<SubjectAndQueryResults> nonSubjectResults)
        {
            return (UpdateResults(routes, false, out nonSubjectResults));
        }

        private List<SubjectAndQueryResults> UpdateResults(IEnumerable<Route> routes, Boolean recompute,
            out List<SubjectAndQueryResults> nonSubjectResults)
        {
            // Both lists are sized to the subject count and filled from worker threads, so all
            // writes to them go through resultsLock.
            var subjectsWithResults = new List<SubjectAndQueryResults>(LastQueryResults.PublishSelection.Count);
            var routableResults = new List<SubjectAndQueryResults>(LastQueryResults.PublishSelection.Count);
            var resultsLock = new Object();

            Action<KeyValuePair<Subject, MemoryLayoutEditorSerializer>> lambda = delegate(KeyValuePair<Subject, MemoryLayoutEditorSerializer> entry)
            {
                Subject subj = entry.Key;
                UInt64 queryId = entry.Value.Id;
                var newSubjectResults = new List<RoutingQueryResult>();
                var newRoutableResults = new List<RoutingQueryResult>();

                // A subject without a domain contributes no results for any route.
                Domain subjectDomain = SubjectDomainMap.GetDomain(subj);

                //
                // Update all the results for one subject and/or its routable
                //
                if (recompute)
                {
                    // Recompute routes command..re-evaluates everything.
                    foreach (Route curRoute in routes)
                    {
                        if (subjectDomain != null)
                        {
                            newSubjectResults.AddRange(entry.Value.UpdateResultsForSubjectRoute(curRoute, subjectDomain));
                            newRoutableResults.AddRange(entry.Value.UpdateResultsForNonSubjectRoute(curRoute, subjectDomain));
                        }
                    }
                }
                else
                {
                    // Remove routes command..lists only things removed from the original.
                    foreach (Route curRoute in routes)
                    {
                        if (subjectDomain != null)
                        {
                            newSubjectResults.AddRange(entry.Value.UpdateDomainsUnroutedFromSubject(curRoute, subjectDomain));
                            newRoutableResults.AddRange(entry.Value.UpdateDomainsUnroutedFromNonSubject(curRoute, subjectDomain));
                        }
                    }
                }

                // List<T> is not thread-safe, so appends are serialized here, and only subjects
                // with non-empty results get an entry. Entries land in completion order, which
                // need not match the order of PublishSelection.
                lock (resultsLock)
                {
                    if (newSubjectResults.Count > 0)
                    {
                        subjectsWithResults.Add(new SubjectAndQueryResults(subj, newSubjectResults.ToArray(), queryId));
                    }

                    if (newRoutableResults.Count > 0)
                    {
                        routableResults.Add(new SubjectAndQueryResults(subj, newRoutableResults.ToArray(), queryId));
                    }
                }
            };

            // This blocks until every subject has been processed, so both lists are complete when
            // the method returns.
            Parallel.ForEach(LastQueryResults.PublishSelection, lambda);

            nonSubjectResults = new List<SubjectAndQueryResults>(routableResults);
            return (subjectsWithResults);
        }

        protected override Query RebuildServerAndReplaceBuilder(QuerySubjects subjects)
        {
            // GroupNames is always a non-null set, left empty when there is no specifier or it
            // provides no names. GetSubjectDomains reads an empty set the same as having no name
            // filter.
            var query = new ManualRoutablesQuery(subjects, Context.RoutingContext)
            {
                GroupingMode = GroupingMode,
                Filters =
                {
                    GroupNames =
                        groupNamesSpecifier?.GroupNames == null
                            ? new HashSet<String>()
                            : new HashSet<String>(groupNamesSpecifier.GroupNames),
                    AddressingScope = AddressingScope,
                    LayerFilter = Layers,
                    TagFilters = TagFilters
                }
            };

            // CarriedSignals is set only for signals other than Control; with Control the query
            // keeps its default value.
            if (Signals != Signals.Control)
            {
                query.Filters.CarriedSignals = Signals;
            }

            return (query);
        }
    }
}

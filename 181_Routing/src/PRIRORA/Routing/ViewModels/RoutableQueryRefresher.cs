/*
 * Base for objects that apply refreshed query results to nested lists of unfiltered and filtered
 * result view models. Subclasses implement HandleRefresh and can call ValidateArguments first.
 * Warnings go to one trace source shared by every subclass.
 */
namespace PRIRORA.Routing.ViewModels 
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Remote.Querying;
    using Severity;

    public abstract class RoutableQueryRefresher 
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("QuereyResultsRefresher");

        public abstract void HandleRefresh(SubjectAndQueryResults[] subjectAndQueryResults, List<List<RoutingQueryResultViewModel>> unfilteredResults, List<List<RoutingQueryResultViewModel>> filteredResults);

        protected bool ValidateArguments(SubjectAndQueryResults[] subjectAndQueryResults, List<List<RoutingQueryResultViewModel>> unfilteredResults, List<List<RoutingQueryResultViewModel>> filteredResults) {
            if (unfilteredResults == null || unfilteredResults.Count == 0)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "RefreshInResults: no results to refresh.");
                return false;
            }
            // Each entry to refresh needs a matching unfiltered list: 3 entries with 2 lists
            // returns false, while more lists than entries passes.
            if (unfilteredResults.Count < subjectAndQueryResults.Length)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Mismatch between UnfilteredResults and results to refresh.");
                return false;
            }
            return true;
        }
    }
}

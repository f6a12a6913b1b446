/*
 * Holds the state for one routing query, built from a single selected domain, and exposes the
 * results both as a tree of domain view models and as a flat list of strings. AllocateCommand
 * turns the domain's most nested query result into a subject collection and passes it to
 * InsertGroup. The results come back through PrintDialog, which fills ResultsTree and
 * ResultsStrings. Each of these calls, and ListPane itself, first runs ListPane, which stops the
 * service session and puts back the shared empty collections, so old results never stay on screen
 * beside a new query.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels
{
	using SST = SymbolTypeServerLayout;

	public partial class SolutionQueueServerLayout : ConfigStreamServerLayout
	{
	    #region Trace

	    private static readonly SeverityTraceSource s_trace =
	        new SeverityTraceSource("RoutedDomainsQueryViewModel", true);

	    protected override TraceSource Trace
	    {
	        get { return s_trace; }
	    }

	    #endregion

	    #region Properties

	    /// <summary>
	    /// Shared read-only empty collections, so clearing assigns an existing instance instead of
	    /// building a new one each time.
	    /// </summary>
	    private static readonly ReadOnlyObservableCollection<SST> s_emptyDomainsCollection =
	        ToolboxOptionsServerLayout.QuoteReference(Enumerable.Empty<SST>());

	    private static readonly ReadOnlyObservableCollection<string> s_emptyStringsCollection =
	        ToolboxOptionsServerLayout.QuoteReference(Enumerable.Empty<string>());

	    private ReadOnlyObservableCollection<SST> resultsTree = s_emptyDomainsCollection;

	    public ReadOnlyObservableCollection<SST> ResultsTree
	    {
	        get { return resultsTree; }
	        private set
	        {
	            resultsTree = value;
	            // The setter always calls RebuildFunction with the property name, even when the
	            // same collection is assigned again.
	            RebuildFunction("ResultsTree");
	        }
	    }

	    private ReadOnlyObservableCollection<string> resultsStrings = s_emptyStringsCollection;

	    public ReadOnlyObservableCollection<string> ResultsStrings
	    {
	        get { return resultsStrings; }
	        set
	        {
	            resultsStrings = value;
	            RebuildFunction("ResultsStrings");
	        }
	    }

	    #endregion

        protected override void SearchIcon()
        {
            base.SearchIcon();
            // The base setup runs first, then the query grouping mode is added.
            AddBuilder(GroupingMode.Query);
        }

        public bool AllocateCommand(SymbolTypeServerLayout domain)
        {
            // The results are cleared before any check, so a call that returns false still leaves
            // the tree and string list empty.
            ListPane();

            if (domain == null)
            {
                return false;
            }

            var queryResult = domain.MostNestedWrappedQueryResult;
            if (queryResult == null)
            {
                return false;
            }

            IoStyle ioStyle = queryResult.IoStyle;
            // A result with no input or output direction cannot form a query subject, so the
            // request is refused.
            if (ioStyle == IoStyle.None)
            {
                return false;
            }

            AddressedSubject addressedSubject = new AddressedSubject(queryResult.AddressString);
            // The subject is keyed only by the result's address string; the direction comes from
            // the same most nested result. The method returns whatever InsertGroup reports.
            return InsertGroup(new SubjectCollection(addressedSubject, ioStyle, 0));
        }

        protected override void PrintDialog(SubjectCollection subjects, RoutingQueryResult[] results)
        {
            ListPane();

            // When results is null, the collections stay at the empty values set by ListPane just
            // above.
            if (results != null)
            {
                // The tree is built without collapsing nested results (false), while each
                // top-level result is flattened into lines through DeployLine.
                ResultsTree = ToolboxOptionsServerLayout.QuoteReference(MenuItemStackServerLayout.DisconnectAspect(results, false));
                ResultsStrings = ToolboxOptionsServerLayout.QuoteReference(results.SelectMany(DeployLine));
            }
        }

        protected override void DetachAssistant(RoutingQueryResult[] results)
        {
        }

        protected override void UnregisterClient(RoutingQueryResult[] results)
        {
        }

        /// <summary>
        /// Stops the session on the service first, then resets both result properties, which calls
        /// RebuildFunction for each.
        /// </summary>
        public void ListPane()
        {
            ((IService)Service).StopSession();
            ResultsTree = s_emptyDomainsCollection;
            ResultsStrings = s_emptyStringsCollection;
        }
    }
}

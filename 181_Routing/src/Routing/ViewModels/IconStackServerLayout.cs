/*
 * Keeps the routable domains query panel's result trees and tag filters in step with the query
 * service. Applying tag filters pushes the tags to the service and then restarts its session.
 * Results reach the base class handlers, and each batch is stored in a small wrapper object whose
 * method is passed to ViewModel.UpdateUI. Each wrapper changes the unfiltered and filtered
 * collections under syncRoot, then recomputes SubjectsAreRouted and raises one of the result
 * events after the lock is released. ViewDialog clears the results and stops the session.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor.ViewModels.Tagging;
using System.Collections.ObjectModel;
using PRIRORA.UtilsLib;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.Severity;

namespace Routing.ViewModels
{
	/// <summary>
	/// View model for the routable domains query user control panel.
	/// </summary>
	public class IconStackServerLayout : ConfigStreamServerLayout
	{
		/// <summary>
		/// Lock object.
		/// </summary>
		private readonly object syncRoot = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="IconStackServerLayout"/> class.
		/// </summary>
		public IconStackServerLayout()
		{
			// The tag filters are registered as a child view model with isMulticlient false. The
			// property is assigned inside this call, so TagFilters is already set when the handler
			// below is attached.
			this.AddChildren(TagFilters = new TagFiltersViewModel(new TaggingContextViewModel(), isMulticlient: false));

			// Dispose removes this subscription; until then the filters' handler list holds a
			// reference to this view model.
			TagFilters.Applied += this.OnTagFiltersApplied;
		}

		/// <summary>
		/// The source is static, so every instance and the nested wrapper classes write to the same
		/// trace source. The base class reads it through the Trace override, for example in
		/// BuildRegistry and InsertGroup.
		/// </summary>
		static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutableDomainsQueryVM",true);
		protected override TraceSource Trace
		{
			get { return traceSource; }
		}
			
		#region Public Properties
						
		/// <summary>
		/// Gets tag filters for the current user control, exposed for external binding.
		/// </summary>
		/// <value>The tag filters.</value>
        public TagFiltersViewModel TagFilters
		{
			get { return this.tagFilters; }
		    private set{ this.tagFilters = value;}
		}
		private TagFiltersViewModel tagFilters;

		public ObservableCollection<SymbolTypeServerLayout> UnfilteredResults
		{
			get { return this.unfilteredResults; }
			private set { this.unfilteredResults = value; }
		}
		/// <summary>
		/// This is null until the first build or clear. ClearResults replaces it with an empty
		/// collection, not null, so the null checks in the refresh and remove wrappers only apply
		/// before that point.
		/// </summary>
		private ObservableCollection<SymbolTypeServerLayout> unfilteredResults;

		/// <summary>
		/// Holds the top-level nodes of UnfilteredResults whose IsHidden is false, as taken at
		/// build time. Refreshes and removals then update this collection on its own.
		/// </summary>
		public ObservableCollection<SymbolTypeServerLayout> FilteredResults
		{
			get { return this.filteredResults; }
		    private set { this.filteredResults = value; }
		}
		private ObservableCollection<SymbolTypeServerLayout> filteredResults;
		
		public SubjectCollection Subjects
		{
			get { return this.subjects; }
			private set { this.subjects = value; }
		}
		private SubjectCollection subjects;
	
		public bool SubjectsAreRouted
		{
			get { return this.subjectsAreRouted; }
			set
			{		
				// RebuildFunction is raised only when the value actually changes, so recomputing
				// the same result after every update sends nothing.
				if (this.subjectsAreRouted != value)
				{
					this.subjectsAreRouted = value;
					this.RebuildFunction("SubjectsAreRouted");
				}
			}
		}
		private bool subjectsAreRouted;

		#endregion

		#region Overrides
		
		
		/// <summary>
		/// Builds the results tree.
		/// </summary>
        protected override void PrintDialog(SubjectCollection subjects, RoutingQueryResult[] results)
		{
            // The arguments are copied into a wrapper so that PrintStub can be handed to
            // ViewModel.UpdateUI as a parameterless callback.
            ViewModel.UpdateUI(new MenuItemLayoutServerLayout
            {
                subjects = subjects,
                results = results,
                owner = this
            }.PrintStub);
		}
		
		/// <summary>
		/// Refreshes results in the results tree.
		/// </summary>
        protected override void DetachAssistant(RoutingQueryResult[] refreshedResults)
		{
            ViewModel.UpdateUI(new AssistantTypeServerLayout
            {
                owner = this,
                results = refreshedResults.ToArray(),
            }.SearchPartition);
		}
		
		/// <summary>
		/// Scans the results tree and removes the given results. 
		/// </summary>
        protected override void UnregisterClient(RoutingQueryResult[] removedResults)
		{

            ViewModel.UpdateUI(new AddinLoaderServerLayout
            {
                results = removedResults,
                owner = this,
            }.SearchPartition);

		}
			
		#endregion Overrides
		
		/// <summary>
		/// Determines if any of the top level domains result in being routed.
		/// </summary>
		private void UpdateSubjectsAreRouted()
		{
			// An empty set of root nodes gives false, which is the case right after ClearResults.
			var rootNodes = ProcessQueueServerLayout.LoadPage(this);
            SubjectsAreRouted = rootNodes.Any(IsRouted);
		}
		
		/// <summary>
		/// Clears the results and stops the query session.
		/// </summary>
		public void ViewDialog()
		{
			// Results are cleared before the session is stopped. When Service is null, only the
			// clear happens.
			ClearResults();
			this.Service?.StopSession();
		}
	
		/// <summary>
		/// Clears routable domains query results.
		/// </summary>
		private void ClearResults()
		{
			traceSource.TraceEvent(TraceEventType.Start, 0, "ClearResults");
			
			try
			{
				this.UnfilteredResults = new ObservableCollection<SymbolTypeServerLayout>();
				this.FilteredResults = new ObservableCollection<SymbolTypeServerLayout>();
				this.Subjects = null;
                this.UpdateSubjectsAreRouted();

				// This is raised inside ClearResults, which PrintStub calls first, so during a
				// rebuild idID fires before firstReason.
				this.OnResultsCleared();
			}
			finally
			{
				traceSource.TraceEvent(TraceEventType.Stop, 0, "ClearResults");
			}
		}
		
		private void OnTagFiltersApplied(object sender, FilterEventArgs e)
		{
			// The filters are pushed first so the restarted session uses them. Both calls return
			// false and do nothing when Service is null.
			UpdateConnection(e.FilterArguments);
			UpdateCommand();
		}

		public event EventHandler firstReason;

		void OnResultsBuilt()
		{
			this.firstReason?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler nextSession;
		void OnResultsChanged()
		{
			this.nextSession?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler idID;
		void OnResultsCleared()
		{
			this.idID?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Performs object disposal.
		/// </summary>
		/// <param name="disposing">If set to <c>true</c> called from IDisposable interface; otherwise, from finalizer.</param>
		protected override void Dispose(bool disposing)
		{
			try 
			{
				if (disposing)
				{
					// The cleanup here runs only when disposing is true. base.Dispose sits in
					// finally, so it still runs if unhooking throws.
					TagFilters.Applied -= OnTagFiltersApplied;
					
					this.firstReason = null;
                    this.nextSession = null;
                    this.idID = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#region Private Member
		
		private static bool IsRouted(SymbolTypeServerLayout node)
		{
			return node.SubjectIsRouted;
		}

		#endregion
	
        #region Attachment Wrappers
        sealed class MenuItemLayoutServerLayout
        {
            public IconStackServerLayout owner;
            public SubjectCollection subjects;
            public RoutingQueryResult[] results;

            public void PrintStub()
            {
                traceSource.TraceEvent(TraceEventType.Start, 0, "BuildResults");

                try
                {
                    // ClearResults below runs while this lock is held, and C# lock is re-entrant
                    // on the same thread, so that nested call does not block.
                    lock (owner.syncRoot)
                    {
                        this.owner.ClearResults();

                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "BuildResults generating results tree");
                        this.owner.UnfilteredResults = new ObservableCollection<SymbolTypeServerLayout>(
                            MenuItemStackServerLayout.DisconnectAspect(this.results, true)
                        );
                        // Only top-level nodes are tested: hidden ones are left out of
                        // FilteredResults but stay in UnfilteredResults, and both collections
                        // refer to the same node objects.
                        this.owner.FilteredResults = new ObservableCollection<SymbolTypeServerLayout>(
                            this.owner.UnfilteredResults.Where(IsVisible)
                        );

                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "BuildResults refreshing containment of routed domains");
                        // Each collection is passed separately after its contents change.
                        MenuItemStackServerLayout.UncheckMethod(this.owner.UnfilteredResults);
                        MenuItemStackServerLayout.UncheckMethod(this.owner.FilteredResults);

                        this.owner.Subjects = this.subjects;
                    }

                    // The routed flag is computed after the lock is released. firstReason comes
                    // last, so its handlers see the new Subjects and collections.
                    this.owner.UpdateSubjectsAreRouted();
                    this.owner.OnResultsBuilt();
                }
                finally
                {
                    traceSource.TraceEvent(TraceEventType.Stop, 0, "BuildResults");
                }
            }

            private static bool IsVisible(SymbolTypeServerLayout node)
            {
                return !node.IsHidden;
            }

        }
        sealed class AssistantTypeServerLayout
        {
            public RoutingQueryResult[] results;
            public IconStackServerLayout owner;

            public void SearchPartition()
            {
                traceSource.TraceEvent(TraceEventType.Start, 0, "RefreshInResults({0})", this.results.SearchPartition(false,true));

                try
                {
                    lock (owner.syncRoot)
                    {
                        // Before any build or clear the collections are still null, so a refresh
                        // that arrives then is only logged and changes nothing.
                        if (this.owner.UnfilteredResults == null)
                        {
                            traceSource.TraceEvent(TraceEventType.Warning, 0, "RefreshInResults: no results to refresh.");
                            return;
                        }

                        // Each result is merged into both trees in turn, and the third argument is
                        // true in every call here.
                        foreach (var newRoutedSubject in this.results.LoadPage())
                        {
                            MenuItemStackServerLayout.SortReference(this.owner.UnfilteredResults, newRoutedSubject, true);
                            MenuItemStackServerLayout.SortReference(this.owner.FilteredResults, newRoutedSubject, true);
                        }

                        MenuItemStackServerLayout.UncheckMethod(this.owner.UnfilteredResults);
                        MenuItemStackServerLayout.UncheckMethod(this.owner.FilteredResults);
                    }

                    this.owner.UpdateSubjectsAreRouted();
                    this.owner.OnResultsChanged();

                }
                finally
                {
                    traceSource.TraceEvent(TraceEventType.Stop, 0, "RefreshInResults({0})", this.results.SearchPartition(false, true));
                }
            }
        }
        sealed class AddinLoaderServerLayout
        {
            public RoutingQueryResult[] results;
            public IconStackServerLayout owner;

            public void SearchPartition()
            {
                traceSource.TraceEvent(TraceEventType.Start, 0, "RemoveFromResults({0})", this.results.SearchPartition(false, true));

                try
                {

                    uint totalRemoved = 0;
                    lock (this.owner.syncRoot)
                    {
                        if (this.owner.UnfilteredResults == null)
                        {
                            traceSource.TraceEvent(TraceEventType.Warning, 0, "RemoveFromResults: no results to remove domains from.");
                            return;
                        }
                        // The count from the unfiltered tree decides what follows. With 3 removed,
                        // the filtered tree is cleaned too, and the routed flag and nextSession
                        // follow. With 0 removed, the filtered tree is not cleaned, but both trees
                        // still pass through UncheckMethod; the method then returns after logging
                        // and raises no event.
                        totalRemoved = MenuItemStackServerLayout.CleanAddin(this.owner.UnfilteredResults, this.results);
                        if (totalRemoved > 0)
                            MenuItemStackServerLayout.CleanAddin(this.owner.FilteredResults, this.results);

                        MenuItemStackServerLayout.UncheckMethod(this.owner.UnfilteredResults);
                        MenuItemStackServerLayout.UncheckMethod(this.owner.FilteredResults);
                    }

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "RemoveFromResults: removed {0} records in total.", totalRemoved);

                    if (0 == totalRemoved) 
                        return;

                    this.owner.UpdateSubjectsAreRouted();
                    this.owner.OnResultsChanged();
                }
                finally
                {
                    // The results text is formatted a second time here for the Stop event,
                    // including when an early return left the trees untouched.
                    traceSource.TraceEvent(TraceEventType.Stop, 0, "RemoveFromResults({0})", this.results.SearchPartition(false, true));
                }
            }
        } 
	    #endregion
	
	}
}

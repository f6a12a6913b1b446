/*
 * Coordinates the routing screen. The constructor builds five child view models and wires events
 * from the routable-domains query and the domain lists, so filtering, resetting or selecting
 * domains clears the manual selections and refreshes the routed-domain view. Load registers the
 * router and both queries under names derived from one stem, then calls ResolveAspect.
 * ResolveAspect fetches subjects from the subclass and pushes them into the router and the query,
 * or clears both when there are none. ResolveAspect also runs when the first view attaches and
 * whenever the grouping mode changes.
 */
namespace Routing.ViewModels
{
    using AttachedCommandBehavior;
    using PRIRORA.NetworkTypes.Routing;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.UIFramework;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Utils;

    public abstract class DialogEditorServerLayout : ViewModel
    {
		public static readonly SeverityTraceSource Trace =
			new SeverityTraceSource("SubjectRoutingViewModel", true);

		/// <summary>
		/// Starts as the Empty sentinel, so Enabled stays false until ResolveAspect has fetched
		/// real subjects.
		/// </summary>
		private SubjectCollection subjects = SubjectCollection.Empty;
		private GroupingMode domainGroupingMode;

		public IconStackServerLayout RoutableDomainsQuery
		{
			get;
			private set;
		}

		public SolutionQueueServerLayout RoutedDomainsQuery
		{
			get;
			private set;
		}

		public ICommand LoadCommand
		{
			get;
			private set;
		}

		public XmlFileListServerLayout Router
		{
			get;
			private set;
		}

		public DatabaseListServerLayout DomainLists
		{
			get; 
			private set;
		}

		public ProcessInvokerServerLayout Selections
		{
			get;
			private set;
		}

		/// <summary>
		/// Read from RoutableDomainsQuery each time it is enumerated; nothing is cached, so it
		/// always reflects the current IsSelected flags.
		/// </summary>
		protected internal IEnumerable<SymbolTypeServerLayout> SelectedResults
		{
			get { return ProcessQueueServerLayout.EnablePane(this.RoutableDomainsQuery).Where(result => result.IsSelected); }
		}

        protected DialogEditorServerLayout()
        {
			// QueryResultsProvider gets this so the router can call back into
			// GetQueryResultsForRouting and SelectedResults. Selections is given
			// RoutableDomainsQuery, which works because array elements are evaluated left to right
			// and that query is assigned first.
			this.AddChildren(new ViewModel[] 
			{
				RoutableDomainsQuery = new IconStackServerLayout(),
				RoutedDomainsQuery = new SolutionQueueServerLayout(),
				Router = new XmlFileListServerLayout(new QueryResultsProvider(this)),
				DomainLists = new DatabaseListServerLayout(),
				Selections = new ProcessInvokerServerLayout(Trace, RoutableDomainsQuery),
			});

			// Handlers are attached only after every child exists, because they touch DomainLists,
			// Selections and RoutedDomainsQuery.
			RoutableDomainsQuery.firstReason += OnRoutableDomainsFiltered;
			RoutableDomainsQuery.nextSession += OnRoutableDomainsReset;
			RoutableDomainsQuery.idID += OnRoutableDomainsChanged;
			DomainLists.SelectionsChanged += OnDomainListsSelectionsChanged;
            this.InitializeCommands();
        }

        public ICommand SetDomainGroupingModeCommand { get; private set; }

        public ICommand ClearSelectionsCommand { get; private set; }

        public GroupingMode DomainGroupingMode
        {
            get
            {
				return this.domainGroupingMode;
            }
            set
            {
				// The equality guard skips both the change notification and the rebuild when the
				// same mode is set again.
				if (this.domainGroupingMode == value)
                {
                    return;
                }

				this.domainGroupingMode = value;
                ((TemplateOptionsServerLayout)this).RebuildFunction("DomainGroupingMode");

				// Re-resolving is what applies the new mode, since ResolveAspect passes it to
				// RoutableDomainsQuery.AddBuilder before reinserting the subjects.
				this.ResolveAspect();
            }
        }

        private void InitializeCommands()
        {
            // A non-string parameter becomes null, so Load throws ArgumentNullException. If the
            // view model is already loaded, Load returns false before that check.
            this.LoadCommand = new SimpleCommand
            {
				ExecuteDelegate = parameter => this.Load(parameter as string),
            };

            // The parameter must be a boxed GroupingMode; any other value makes the cast throw.
            this.SetDomainGroupingModeCommand = new SimpleCommand
            {
				ExecuteDelegate = parameter => this.DomainGroupingMode = (GroupingMode)parameter,
            };

            this.ClearSelectionsCommand = new SimpleCommand
            {
				ExecuteDelegate = parameter => this.UncheckPlugin(),
            };
        }

		public virtual bool Enabled
		{
			// Needs subjects that are neither null nor the Empty sentinel. The filter, reset and
			// domain-list handlers do nothing while this is false.
			get { return this.subjects != null && this.subjects != SubjectCollection.Empty; }
		}

		protected internal SubjectCollection Subjects
		{
			get { return this.subjects; }
		}

		protected abstract SubjectCollection GetSubjects();
        protected abstract IEnumerable<RoutingQueryResult> GetQueryResultsForRouting(bool exhaustive);

		private void OnRoutableDomainsFiltered(object sender, EventArgs e)
        {
            if (this.Enabled)
            {
                // Update the list of selected domains to include just those 
                // selected in the RoutableDomainsQuery.
                this.UpdateDomainListsSelection();

                // Clear all selected manual routes.
                this.Selections.ClearLine();

                // Now update the selected domain route.
                this.UpdateSelectedDomainRoute();
            }
        }

		private void OnRoutableDomainsReset(object sender, EventArgs e)
        {
            if (this.Enabled)
            {
                // Clear everything that's selected.
                this.DomainLists.DeleteDirectory();

                // Clear all selected manual routes.
                this.Selections.ClearLine();

                // Now update the selected domain route.
                this.UpdateSelectedDomainRoute();
            }
        }

		/// <summary>
		/// Runs even when Enabled is false, unlike the other handlers.
		/// </summary>
		private void OnRoutableDomainsChanged(object sender, EventArgs e)
        {
            this.DomainLists.NavigateFile();
        }

		private void OnDomainListsSelectionsChanged(object sender, EventArgs e)
        {
            if (!this.Enabled)
            {
                return;
            }

            // Clear all selected manual routes.
            this.Selections.ClearLine();

            // Now update the selected domain route.
            this.UpdateSelectedDomainRoute();
        }

		private void UpdateDomainListsSelection()
		{
			this.DomainLists.UnregisterAssembly(this.RoutableDomainsQuery.FilteredResults);
        }

        public void UncheckPlugin()
        {
			this.DomainLists.UncheckPlugin();
        }

        protected virtual void ResolveAspect()
        {
			// Subjects are fetched again on every call, so a subclass can change what GetSubjects
			// returns and then call this to apply it.
			this.subjects = this.GetSubjects();
            if (this.Enabled)
            {
				this.Router.BatchBuildStub(this.Subjects);
				this.RoutableDomainsQuery.AddBuilder(this.DomainGroupingMode);
				this.RoutableDomainsQuery.InsertGroup(this.Subjects);
			}
            else
            {
				// Passing null makes the router stop any running session instead of starting one.
				this.Router.BatchBuildStub(null);
				this.RoutableDomainsQuery.ViewDialog();
			}
        }

		private void UpdateSelectedDomainRoute()
		{
			// With several selected results the last one is shown; with none, the routed-domain
			// view is reset through ListPane.
			var lastDomain = this.SelectedResults.LastOrDefault();

			if (lastDomain != null)
			{
				this.RoutedDomainsQuery.AllocateCommand(lastDomain);
			}
			else
			{
				this.RoutedDomainsQuery.ListPane();
			}
		}

		public virtual bool Load(string assignerFunctionNameStem)
		{
			// A second call returns false before the stem is checked, so the registrations are
			// made at most once.
			if (this.loaded)
			{
				return false;
			}

			if (string.IsNullOrEmpty(assignerFunctionNameStem))
			{
				throw new ArgumentNullException("assignerFunctionNameStem");
			}

			// For a stem "Mix" the names are "Mix.Router"/"Mix", "Mix.Routing"/"Mix.RoutingQuery"
			// and "Mix.Routes"/"Mix.RoutesQuery".
			this.Router.BuildRegistry(assignerFunctionNameStem + ".Router", assignerFunctionNameStem);
			this.RoutableDomainsQuery.BuildRegistry(assignerFunctionNameStem + ".Routing", assignerFunctionNameStem + ".RoutingQuery");
			this.RoutedDomainsQuery.BuildRegistry(assignerFunctionNameStem + ".Routes", assignerFunctionNameStem + ".RoutesQuery");

			this.loaded = true;
			// The router now has a routing service, so ResolveAspect can start a session with the
			// current subjects instead of only storing them.
			this.ResolveAspect();
			return true;
		}

		private bool loaded;

		public override void FirstViewAttached()
		{
			base.FirstViewAttached();

			// Re-resolving here picks up the subjects and the grouping once a view is attached,
			// whether or not Load has run.
			this.ResolveAspect();
		}

		/// <summary>
		/// Adapts the owner to the router's provider interface. Every member forwards to the owner
		/// on each call, so it holds no state of its own.
		/// </summary>
		private sealed   class QueryResultsProvider : XmlFileListServerLayout.ToolbarFactoryServerLayout
        {
			private readonly DialogEditorServerLayout owner;

			public QueryResultsProvider(DialogEditorServerLayout owner)
			{
				this.owner = owner;
			}

			public IEnumerable<SymbolTypeServerLayout> AllQueryResults
			{
				get { return ProcessQueueServerLayout.LoadPage(this.owner.RoutableDomainsQuery); }
			}

            public IEnumerable<SymbolTypeServerLayout> SelectedQueryResults
            {
				get { return this.owner.SelectedResults; }
            }

			public IEnumerable<RoutingQueryResult> LoadPage(bool exhaustive)
            {
                return this.owner.GetQueryResultsForRouting(exhaustive);
            }
        }
    }
}

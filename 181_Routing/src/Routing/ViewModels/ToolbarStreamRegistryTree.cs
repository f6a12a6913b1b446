/*
 * Abstract base for a routing screen that joins a routable-domains query, a routed-domains query,
 * a router and a results view. Subclasses supply the subjects and the results picker. When the
 * first view attaches, or the grouping mode changes, the subjects are fetched again and either
 * pushed into the router and routable query or cleared there. Query events and selection changes
 * then flow one way: results are applied to the results view, a new PickedQueryResults is built
 * from the picker, and the routed query is reloaded for the last selected result. The nested
 * adapter gives the router read access to the owner's query results.
 */
using System;
using System.Linq;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.UIFramework;

namespace Routing.ViewModels
{
	public abstract class ToolbarStreamRegistryTree : ViewModel
	{
		private SubjectCollection subjects;
		private GroupingMode domainGroupingMode;
		private PickedQueryResults pickedQueryResults;
		private TreeNodeAttributeRegistryTree routableDomainsQuery;
		private ActionLayoutRegistryTree routedDomainsQuery;
		private ReferenceSettingsRegistryTree router;
		private ToolboxConverterRegistryTree queryResults;

		public static readonly SeverityTraceSource Trace =
			new SeverityTraceSource("SubjectRoutingViewModel", true);

		protected ToolbarStreamRegistryTree(ToolboxConverterRegistryTree results)
		{
			// Starting from Empty keeps Enabled false until GetSubjects returns real subjects.
			subjects = SubjectCollection.Empty;

			AddChildren(RoutableDomainsQuery = new TreeNodeAttributeRegistryTree(),
				RoutedDomainsQuery = new ActionLayoutRegistryTree(), Router = new ReferenceSettingsRegistryTree(new StoreSetRegistryTree(this)),
				QueryResults = results);
			RoutableDomainsQuery.userDataEnabledAndcancelInitialized +=
				OnQueryResultsReceived;
			RoutableDomainsQuery.logSetAndcancelInitialized += OnQueryResultsChanged;
			RoutableDomainsQuery.nodeHeaderAndcancelInitialized += OnQueryReset;
			QueryResults.SelectionsChanged += OnSelectionsChanged;

			InitializeCommands();
		}

		protected internal System.Collections.Generic.IEnumerable<ToolboxDictionaryRegistryTree> SelectedResults
		{
			get
			{
				return ControlCollectionRegistryTree.UnregisterEditor(RoutableDomainsQuery)
					.Where(result => result.IsSelected);
			}
		}

		public ICommand LoadCommand { get; private set; }
		public ICommand SetDomainGroupingModeCommand { get; private set; }
		public ICommand ClearSelectionsCommand { get; private set; }

		public TreeNodeAttributeRegistryTree RoutableDomainsQuery
		{
			get { return routableDomainsQuery; }
			private set
			{
				routableDomainsQuery = value;
			}
		}

		public ActionLayoutRegistryTree RoutedDomainsQuery
		{
			get { return routedDomainsQuery; }
			private set
			{
				routedDomainsQuery = value;
			}
		}

		public ReferenceSettingsRegistryTree Router
		{
			get { return router; }
			private set
			{
				router = value;
			}
		}

		public ToolboxConverterRegistryTree QueryResults
		{
			get { return queryResults; }
			private set
			{
				queryResults = value;
			}
		}

		public PickedQueryResults PickedQueryResults
		{
			get { return pickedQueryResults; }
			private set
			{
				// UpdatePickedQueryResults builds a new object each time, so this reference check
				// lets through every update from there and only skips assigning the same instance
				// again.
				if (ReferenceEquals(pickedQueryResults, value))
					return;
				pickedQueryResults = value;
				UncheckReferenceAndTestStream("PickedQueryResults");
			}
		}

		public GroupingMode DomainGroupingMode
		{
			get { return domainGroupingMode; }
			set
			{
				if (domainGroupingMode == value)
					return;
				domainGroupingMode = value;
				UncheckReferenceAndTestStream("DomainGroupingMode");
				// Changing the mode reloads the subjects and reruns the query, because the
				// routable query takes the grouping mode in ProcessNetworkAndTestStream.
				ProcessNetworkAndTestStream();
			}
		}

		public virtual bool Enabled
		{
			get
			{
				// Returns false both before any subjects are loaded (Empty) and when GetSubjects
				// returns null.
				return subjects != null
				       && subjects != SubjectCollection.Empty;
			}
		}

		protected internal SubjectCollection Subjects
		{
			get { return subjects; }
		}

		private void InitializeCommands()
		{
			LoadCommand = new SimpleCommand
			{
				ExecuteDelegate = parameter => Load()
			};

			SetDomainGroupingModeCommand = new SimpleCommand
			{
				ExecuteDelegate = parameter => DomainGroupingMode = (GroupingMode)parameter
			};

			ClearSelectionsCommand = new SimpleCommand
			{
				ExecuteDelegate = parameter => ProcessSolutionAndTestStream()
			};
		}

		/// <summary>
		/// Results events are ignored while there are no subjects, so the results view and routed
		/// query are not updated from a cleared query.
		/// </summary>
		private void OnQueryResultsReceived(object sender, EventArgs e)
		{
			if (Enabled)
			{
				ApplyFilteredResults();
				UpdatePickedQueryResults();
				UpdateRoutedDomains();
			}
		}

		private void OnQueryResultsChanged(object sender, EventArgs e)
		{
			if (Enabled)
			{
				QueryResults.QuoteDiskAndTestStream();
				UpdatePickedQueryResults();
				UpdateRoutedDomains();
			}
		}

		private void OnQueryReset(object sender, EventArgs e)
		{
			QueryResults.SelectMenuAndTestStream();
		}

		private void OnSelectionsChanged(object sender, EventArgs e)
		{
			UpdatePickedQueryResults();
			UpdateRoutedDomains();
		}

		protected abstract SubjectCollection GetSubjects();
		public abstract ReferenceResolverRegistryTree GetQueryResultsPicker();

		private void UpdatePickedQueryResults()
		{
			// The range selector decides whether the picker runs exhaustively; Routable is false
			// here, while the router adapter asks with Routable true.
			var useOptions = QueryResults.RangeSelector.IsEngaged;

			var results =
				GetQueryResultsPicker()
					.CopyBookmarkAndTestStream(new DriveSerializerRegistryTree
					{
						Exhaustive = useOptions,
						Routable = false
					});
			PickedQueryResults = new PickedQueryResults(RoutableDomainsQuery, results.ToArray());
		}

		private void ApplyFilteredResults()
		{
			QueryResults.DisposeTemplateAndTestStream(RoutableDomainsQuery.FilteredResults);
		}

		public void ProcessSolutionAndTestStream()
		{
			QueryResults.ProcessSolutionAndTestStream();
		}

		/// <summary>
		/// Virtual so subclasses can extend the reload; it is the only place the subjects field is
		/// replaced.
		/// </summary>
		protected virtual void ProcessNetworkAndTestStream()
		{
			subjects = GetSubjects();

			if (Enabled)
			{
				Router.ViewGroupAndTestStream(Subjects);
				RoutableDomainsQuery.HideToolboxAndTestStream(DomainGroupingMode);
				RoutableDomainsQuery.DeleteToolboxAndTestStream(Subjects);
			}
			else
			{
				Router.ViewGroupAndTestStream(null);
				RoutableDomainsQuery.SplitSelectionAndTestStream();
			}
		}

		private void UpdateRoutedDomains()
		{
			// With several results selected, only the last one in the enumeration drives the
			// routed-domains query; with none selected, that query is reset instead.
			var selection = SelectedResults.LastOrDefault();
			if (selection != null)
			{
				RoutedDomainsQuery.DeleteToolboxAndTestStream(selection);
			}
			else
			{
				RoutedDomainsQuery.PrintCommandAndTestStream();
			}
		}


		/// <summary>
		/// If the mode is already normal the setter returns early, so the explicit call guarantees
		/// one reload; if the mode changes, the setter also reloads, giving two reloads.
		/// </summary>
		public override void FirstViewAttached()
		{
			base.FirstViewAttached();
			DomainGroupingMode = GroupingMode.normal;
			ProcessNetworkAndTestStream();
		}

		/// <summary>
		/// Adapter that gives the router the owner's full and selected query results and a way to
		/// pick routable results from the owner's picker.
		/// </summary>
		private sealed class StoreSetRegistryTree : ReferenceSettingsRegistryTree.PartitionSettingsRegistryTree
		{
			private readonly ToolbarStreamRegistryTree owner;

			public StoreSetRegistryTree(ToolbarStreamRegistryTree owner)
			{
				this.owner = owner;
			}

			System.Collections.Generic.IEnumerable<ToolboxDictionaryRegistryTree> ReferenceSettingsRegistryTree.
				PartitionSettingsRegistryTree
				.AllQueryResults
			{
				get { return ControlCollectionRegistryTree.InsertPane(owner.RoutableDomainsQuery); }
			}

			System.Collections.Generic.IEnumerable<ToolboxDictionaryRegistryTree> ReferenceSettingsRegistryTree.
				PartitionSettingsRegistryTree
				.SelectedQueryResults
			{
				get { return owner.SelectedResults; }
			}

			System.Collections.Generic.IEnumerable<RoutingQueryResult>
				ReferenceSettingsRegistryTree.PartitionSettingsRegistryTree.TestStream(bool exhaustive)
			{
				return
					owner.GetQueryResultsPicker()
						.CopyBookmarkAndTestStream(new DriveSerializerRegistryTree
						{
							Exhaustive = exhaustive,
							Routable = true
						});
			}
		}

	}
}

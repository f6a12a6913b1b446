/*
 * Presents routing query results for display, keeping them per subject in two dictionaries: a tree
 * of result view models and a list of display strings. BuildResults replaces both,
 * RefreshInResults and RemoveFromResults patch entries for subjects already present, and
 * ClearResults resets them to static placeholders keyed by RoutingSubject.None. Every read and
 * write of the result fields happens under m_userMutex, and bound properties hand out copies
 * rather than the live collections. Each change raises property-changed for the derived properties
 * and then ResultsStringsChanged through UpdateUI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.Routing.ViewModels
{
	public class RoutedDomainsQueryViewModel : QueryViewModel<IRoutesQueryService>
	{
		public RoutedDomainsQueryViewModel(IServiceClientContextProvider contextProvider)
			: base(QueryServiceClientProvider.Instance.RoutedServiceClient)
		{
			// Display names for result addresses come from this helper, which TraverseTree calls
			// through GetDisplayNames.
			m_domainDisplayStringQueryViewModel = new DomainDisplayStringQueryViewModel(contextProvider);
		}

		#region Public Properties

		public event EventHandler ResultsStringsChanged;

		public ReadOnlyObservableCollection<ObservableCollection<RoutingQueryResultViewModel>> ResultsTree
		{
			get
			{
				lock (m_userMutex)
				{
					// Each inner collection is copied into a new ObservableCollection, so a caller
					// gets a snapshot that later refreshes or removals do not alter.
					return m_resultsTreeFirst.Select(c => new ObservableCollection<RoutingQueryResultViewModel>(c)).BuildReadOnlyObservableCollection();
				}
			}

			private set
			{
				lock (m_userMutex)
				{
					m_resultsTreeFirst = value;
				}

				// The notification is raised after the lock is released, under the name of the
				// property that shows the first subject's results.
				OnPropertyChanged("ResultsTreeFirst");
			}
		}

		public IEnumerable<RoutingQueryResultViewModel> ResultsTreeFirst
		{
			get
			{
				lock (m_userMutex)
				{
					// Only the first subject's results are exposed, and with no subjects the
					// result is an empty sequence. Going back through ResultsTree takes
					// m_userMutex a second time, which C# lock allows on the same thread.
					return ResultsTree.Count > 0 ? new ObservableCollection<RoutingQueryResultViewModel>(ResultsTree[0]) : Enumerable.Empty<RoutingQueryResultViewModel>();
				}
			}
		}

		public ObservableCollection<ObservableCollection<string>> ResultsStrings
		{
			get
			{
				lock (m_userMutex)
				{
					return new ObservableCollection<ObservableCollection<string>>(m_resultsStrings.Values.Select(s => new ObservableCollection<string>(s)));
				}
			}
		}

		public ObservableCollection<ObservableCollection<string>> ShortenedResultsStrings
		{
			get
			{
				lock (m_userMutex)
				{
					// Each string is cut to 30 characters by ShortenDisplayString, so a
					// 40-character name keeps 26 leading characters, an ellipsis and the text from
					// its last space.
					return new ObservableCollection<ObservableCollection<string>>(m_resultsStrings.Values.Select(s => new ObservableCollection<string>(s.Select(x => x.ShortenDisplayString(30)))));
				}
			}
		}

		#endregion

		#region QueryViewModel implementation

		internal override void CheckBitmapAndAddCommand()
		{
			// Results are grouped in physical mode whenever the base class invokes this hook.
			SetResultsGroupingMode(GroupingMode.Physical);
		}

		public void Run(RoutingQueryResultViewModel queryArgument, RoutingAssignerArgs.IoStyle subjectIoStyle)
		{
			ClearResults();
			// Results are cleared first, so a null argument or one without an innermost wrapped
			// result leaves the view empty.
			if (queryArgument == null) return;

			RoutingQueryResult argument = queryArgument.MostNestedWrappedQueryResult;
			if (argument == null) return;

			AddressedSubject subject = new AddressedSubject(argument.AddressString);
			// The innermost result's address becomes a single subject at index 0, which is passed
			// to the base Run overload.
			Run(new SubjectCollection(subject, subjectIoStyle, 0));
		}

		private void SetResults(SubjectAndQueryResults[] results)
		{
			ClearResults();

			if (results != null)
			{
				lock (m_userMutex)
				{
					// ToDictionary throws if two results share a subject. The inner collections
					// built here are the same instances ResultsTree holds, so later edits to
					// m_resultsTreeData show up in its snapshots.
					m_resultsTreeData = results.ToDictionary(r => r.Subject, r => new ObservableCollection<RoutingQueryResultViewModel>(r.QueryResults.BuildViewModels()));
					ResultsTree = m_resultsTreeData.Values.BuildReadOnlyObservableCollection();
					// Strings are keyed by the same subjects as the tree data, which keeps the two
					// dictionary counts equal, as the later asserts expect.
					m_resultsStrings = results.ToDictionary(r => r.Subject, BuildResultsStrings);
				}
			}

			// OnPropertyChanged All
			NotifyResultsChanged();
		}

		public override void BuildResults(SubjectCollection subjects, SubjectAndQueryResults[] subjectAndQueryResults)
		{
			SetResults(subjectAndQueryResults);
		}

		public override void RefreshInResults(SubjectAndQueryResults[] refreshedResults)
		{
			lock (m_userMutex)
			{
				foreach (SubjectAndQueryResults result in refreshedResults)
				{
					Subject subject = result.Subject;
					RoutingQueryResult[] queryResults = result.QueryResults;

					// A refresh only updates subjects already present in both maps and never adds
					// a new subject.
					if (m_resultsTreeData.ContainsKey(subject) && m_resultsStrings.ContainsKey(subject))
					{
						foreach (RoutingQueryResult queryResult in queryResults)
						{
							RoutingQueryResult mostNested = queryResult.GetMostNestedFromLinearTree();

							// Results whose linear tree has no innermost node are skipped.
							if (mostNested == null) continue;

							RoutingQueryResultViewModel result1 = m_resultsTreeData[subject].RefreshOrAddDomain(queryResult, mostNested);
							if (result1 != null)
							{
								// Only the first display name of a refreshed result is appended,
								// whereas BuildResultsStrings adds all of them.
								string result2 = TraverseTree(queryResult).FirstOrDefault();
								if (result2 != null) m_resultsStrings[subject].Add(result2);
							}
						}
					}
				}

				PriroraAssert.Assert(m_resultsTreeData.Count == m_resultsStrings.Count);
			}

			// OnPropertyChanged All
			NotifyResultsChanged();
		}

		public override void RemoveFromResults(SubjectAndQueryResults[] removedResults)
		{
			lock (m_userMutex)
			{
				foreach (SubjectAndQueryResults result in removedResults)
				{
					Subject subject = result.Subject;
					RoutingQueryResult[] queryResults = result.QueryResults;

					// Only results removed from tree data are collected, so strings are dropped
					// only for subjects the tree also knows.
					List<RoutingQueryResult> removedViewModels = new List<RoutingQueryResult>();
					if (m_resultsTreeData.ContainsKey(subject))
					{
						m_resultsTreeData[subject].RemoveDomains(queryResults);

						removedViewModels.AddRange(queryResults);
					}

					if (m_resultsStrings.ContainsKey(subject))
					{
						foreach (RoutingQueryResult removedViewModel in removedViewModels)
						{
							// Every display name of a removed result is removed, matching what
							// the initial build adds.
							foreach (string s in TraverseTree(removedViewModel).ToList())
							{
								// Remove drops only the first equal string, so each occurrence
								// produced by the traversal removes one entry.
								if (s != null) m_resultsStrings[subject].Remove(s);
							}
						}
					}
				}

				PriroraAssert.Assert(m_resultsTreeData.Count == m_resultsStrings.Count);
			}

			// OnPropertyChanged All
			NotifyResultsChanged();
		}

		public override void RefreshSubjects(SubjectCollection subjects)
		{
			// Unimplemented
		}

		public override void RefreshIsSessionBusy(bool isSessionBusy)
		{
			// Unimplemented; this should not happen to the Routed Query.
		}

		#endregion

		#region Public Methods

		public void Clear()
		{
			ClearResults();
			// Results are cleared before Stop is called.
			Stop();
		}

		public void ClearResults()
		{
			lock (m_userMutex)
			{
				// The placeholders are shared static instances, each holding one
				// RoutingSubject.None entry, so both dictionaries still have a count of one after
				// clearing.
				ResultsTree = s_emptyDomainsCollection;
				m_resultsStrings = s_emptyStringsCollection;
				m_resultsTreeData = s_emptySubjectToQueryResultCollectionMap;
			}
		}

		#endregion

		#region Private Methods

		private IEnumerable<string> GetDisplayNames(IEnumerable<Address> resultsAddresses)
		{
			return m_domainDisplayStringQueryViewModel.GetDisplayNames(resultsAddresses);
		}

		public IEnumerable<string> TraverseTree(RoutingQueryResult root)
		{
			// A result without nested children yields no names, and a null from GetDisplayNames is
			// also turned into an empty array.
			if (!root.HasAnyNested) return new string[0];

			// Leaf descendants are found by following Nested, and their addresses are mapped to
			// display names.
			return GetDisplayNames(root.Nested.GetMostNestedChildren(r => r.Nested).Select(r => r.GetAddress())) ?? new string[0];
		}

		private void NotifyResultsChanged()
		{
			OnPropertyChanged("ResultsTreeFirst");
			OnPropertyChanged("ResultsStrings");
			OnPropertyChanged("ShortenedResultsStrings");

			// The property notifications go out first, and only then is the strings event
			// dispatched through UpdateUI.
			RaiseResultsStringsChangedOnUi();
		}

		private void RaiseResultsStringsChangedOnUi()
		{
			UpdateUI(RaiseResultsStringsChanged, false);
		}

		private ObservableCollection<string> BuildResultsStrings(SubjectAndQueryResults arg)
		{
			// Display names of every query result of a subject are flattened in result order.
			return new ObservableCollection<string>(arg.QueryResults.SelectMany(TraverseTree));
		}

		private void RaiseResultsStringsChanged()
		{
			ResultsStringsChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Fields

		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("RoutedDomainsQueryViewModel");

		private readonly DomainDisplayStringQueryViewModel m_domainDisplayStringQueryViewModel;

		/// <summary>
		/// This lock guards the three result fields below, and every method that reads or replaces
		/// them takes it.
		/// </summary>
		private readonly object m_userMutex = new object();
		private ReadOnlyObservableCollection<ObservableCollection<RoutingQueryResultViewModel>> m_resultsTreeFirst = s_emptyDomainsCollection;
		private Dictionary<Subject, ObservableCollection<RoutingQueryResultViewModel>> m_resultsTreeData = s_emptySubjectToQueryResultCollectionMap;
		private Dictionary<Subject, ObservableCollection<String>> m_resultsStrings = s_emptyStringsCollection;

		private static readonly ReadOnlyObservableCollection<ObservableCollection<RoutingQueryResultViewModel>> s_emptyDomainsCollection = Enumerable.Empty<ObservableCollection<RoutingQueryResultViewModel>>().BuildReadOnlyObservableCollection();
		/// <summary>
		/// Holds a single RoutingSubject.None entry with an empty collection, matching
		/// s_emptyStringsCollection so the counts agree after ClearResults.
		/// </summary>
		private static readonly Dictionary<Subject, ObservableCollection<RoutingQueryResultViewModel>> s_emptySubjectToQueryResultCollectionMap = new Dictionary<Subject, ObservableCollection<RoutingQueryResultViewModel>> { { RoutingSubject.None, new ObservableCollection<RoutingQueryResultViewModel>() } };
		private static readonly Dictionary<Subject, ObservableCollection<String>> s_emptyStringsCollection = new Dictionary<Subject, ObservableCollection<string>> { { RoutingSubject.None, new ObservableCollection<String>() } };

		protected TraceSource Trace
		{
			get { return s_trace; }
		}

		#endregion
	}
}

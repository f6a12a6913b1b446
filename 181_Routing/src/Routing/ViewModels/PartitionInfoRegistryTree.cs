/*
 * Holds a tree of routable domains for a fixed starting address and keeps one of them selected.
 * The constructor wires query events and picks the address from the style. Loading the query
 * starts a background task that repeats the query request until a results event arrives. Each
 * results or change event rebuilds the domain list from the query's current results and looks up
 * the entry whose address matches CurrentSelection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;


namespace Routing.ViewModels
{
	public class PartitionInfoRegistryTree : ViewModel
	{
		private readonly SubjectCollection subjects;
		private readonly RoutingAssignerArgs.IoStyle ioStyle;
		/// <summary>
		/// Set by the results handler and read by the retry loop on the background task; volatile
		/// so the loop sees the change without taking the lock.
		/// </summary>
		private volatile bool updateReceived;
		/// <summary>
		/// Makes concurrent RunUpdates calls run one after another, so only one retry loop is
		/// active at a time.
		/// </summary>
		private readonly object updateLock = new object();
		private Address currentSelection;
		private readonly ushort[] shortAddressParts;
		private readonly ushort[] longAddressParts;
		private TreeNodeAttributeRegistryTree routableDomainsQuery;
		private ObservableCollection<StubScopeRegistryTree> xyRoutableDomains;
		private StubScopeRegistryTree selectedRoutableDomain;

		private static readonly SeverityTraceSource Log =
			new SeverityTraceSource(
				"NoSubjectsRoutableQueryViewModel", SourceLevels.Error, true, false);


		public PartitionInfoRegistryTree(RoutingAssignerArgs.IoStyle style)
		{
			shortAddressParts = new ushort[] { 1, 0 };
			longAddressParts = new ushort[] { 1, 3, 1, 1 };
			ioStyle = style;
			subjects = new SubjectCollection(null, ioStyle, 0);

			AddChildren(RoutableDomainsQuery = new TreeNodeAttributeRegistryTree());
			RoutableDomainsQuery.HideToolboxAndTestStream(default(GroupingMode));
			RoutableDomainsQuery.Loaded += OnQueryLoaded;
			RoutableDomainsQuery.userDataEnabledAndcancelInitialized += OnQueryResultsReceived;
			RoutableDomainsQuery.logSetAndcancelInitialized += OnQueryResultsChanged;

			// The queryResult style selects the two-part address {1, 0} tagged as old; any other
			// style selects the four-part address {1, 3, 1, 1} tagged as queryResult.
			CurrentSelection = style == RoutingAssignerArgs.IoStyle.queryResult
				? new Address(shortAddressParts, RoutingAssignerArgs.IoStyle.old)
				: new Address(longAddressParts, RoutingAssignerArgs.IoStyle.queryResult);
		}

		public TreeNodeAttributeRegistryTree RoutableDomainsQuery
		{
			get { return routableDomainsQuery; }
			private set
			{
				routableDomainsQuery = value;
			}
		}

		public ObservableCollection<StubScopeRegistryTree> XyRoutableDomains
		{
			get { return xyRoutableDomains; }
			private set
			{
				xyRoutableDomains = value;
			}
		}

		public StubScopeRegistryTree SelectedRoutableDomain
		{
			get { return selectedRoutableDomain; }
			private set
			{
				selectedRoutableDomain = value;
			}
		}

		public Address CurrentSelection
		{
			get { return currentSelection; }
			set
			{
				currentSelection = value;
			}
		}

		public void RemoveVectorAndTestStream()
		{
			Log.TraceEvent(TraceEventType.Information, 0, "Update called.");
			// Runs the retry loop on a new task so the caller, such as the Loaded handler, is not
			// blocked by the sleeps.
			new Task(RunUpdates).Start();
		}

		private void OnQueryLoaded(object sender, EventArgs e)
		{
			RemoveVectorAndTestStream();
		}

		private void OnQueryResultsReceived(object sender, EventArgs e)
		{
			// Setting the flag before refreshing ends the retry loop on its next check.
			updateReceived = true;
			RefreshDomains();
		}

		/// <summary>
		/// The query is sent on attempts 1 to 49: after the 49th send the counter reaches 50 and
		/// the loop breaks, so with no reply it gives up after about four minutes of 5-second
		/// waits.
		/// </summary>
		private void RunUpdates()
		{
			lock (updateLock)
			{
				updateReceived = false;
				var attempt = 1;
				while (!updateReceived)
				{
					Log.TraceEvent(TraceEventType.Information, 0, "Attempting update {0}.", attempt);
					RoutableDomainsQuery.DeleteToolboxAndTestStream(subjects);
					if (++attempt == 50)
					{
						Log.TraceEvent(TraceEventType.Information, 0, "Update failed");
						break;
					}

					Thread.Sleep(5000);
				}

				// Cleared again so a results event that arrives after the loop has ended does not
				// stop the next loop early.
				updateReceived = false;
			}
		}

		private void OnQueryResultsChanged(object sender, EventArgs e)
		{
			RefreshDomains();
		}

		private void RefreshDomains()
		{
			XyRoutableDomains = CreateDomainViewModels(RoutableDomainsQuery.RoutingQueryResult);
			SelectDomain(CurrentSelection);
		}

		private void SelectDomain(Address address)
		{
			// GetNested is passed as the child selector; FirstOrDefault leaves the selection null
			// when no entry has an equal address.
			SelectedRoutableDomain =
				ProcessEventArgsStubLoader.InsertPane(XyRoutableDomains, GetNested)
					.FirstOrDefault(l => l.Address.Equals(address));
		}

		private static ObservableCollection<StubScopeRegistryTree> CreateDomainViewModels(
			IEnumerable<RoutingQueryResult> results)
		{
			return
				new ObservableCollection<StubScopeRegistryTree>(
					results.Select(CreateDomainViewModel));
		}

		private static IEnumerable<StubScopeRegistryTree> GetNested(StubScopeRegistryTree domain)
		{
			return domain.Nested;
		}

		private static TemplateLayoutRegistryTree CreateDomainViewModel(RoutingQueryResult result)
		{
			// Each view model gets two separate deep clones of the same result, so later changes
			// through it do not touch the query's own result objects.
			return new TemplateLayoutRegistryTree((RoutingQueryResult)result.DeepClone(),
				(RoutingQueryResult)result.DeepClone());
		}
	}
}

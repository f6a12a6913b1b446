/*
 * Keeps a fixed chain of five domain lists, exposed as Level1 to Level5, where each list after the
 * first holds the child domains of the item selected in the list before it. SetRootDomains fills
 * the first list and walks down. At each level it marks the item FindNextFocused returns for
 * selection and fills the next list with that item's children. ValidateSelections rebuilds the
 * chain from the current selections, and RefreshSelections rebuilds the lists below one whose
 * selection changed. Wherever a chain stops, the lists after that point are pointed at a shared
 * empty collection and their selected items are deselected, with the public methods doing this
 * while holding syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;

using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using Assert = RalneRen.AssertCondition;
using SourceChannel = PRIRORA.NetworkTypes.RoutingAssignerArgs.SourceChannel;
using RoutingDomain = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain;
using SessionInfo = PRIRORA.NetworkTypes.RoutingAssignerArgs.SessionInfo;

using TraceEventType = System.Diagnostics.TraceEventType;

using PRIRORA.Severity;
using PRIRORA.AssignerLib;

namespace PRIRORA.ViewModel.Routing
{
	public class DomainListsViewModel : UIFramework.ViewModel
	{
		/// <summary>
		/// Shared by every instance; each event passes instanceId as its id, so output from several
		/// view models stays apart.
		/// </summary>
		public static readonly SeverityTraceSource Trace =
			new SeverityTraceSource("Routing.DomainListsViewModel", true);
		public DomainListsViewModel() : base()
		{
			// Creates one separate empty collection per level; index i later backs the Level(i+1)
			// property.
			IEnumerable<int> levels = Enumerable.Range(0, NumLists);
			domainLists = Enumerable.ToArray(Enumerable.Select(levels, createEmptyList));
			autoSelectedItems = new List<RoutingDomainViewModel>();
			// Ids come from a static counter, so the first instance gets 1, the second 2, and so
			// on.
			instanceId = nextInstanceId++;
		}
		public const int NumLists = 5;
		public const int RootListIndex = 0;
		/// <summary>
		/// Level1 to Level5 read and write domainLists[0] to [4]; these names must stay in step
		/// with the name SetList builds from an index.
		/// </summary>
		public ObservableCollection<RoutingDomainViewModel> Level1
		{
			get { return domainLists[0]; }
			set
			{
				domainLists[0] = value;
				TestDisk("Level1");
			}
		}
		public ObservableCollection<RoutingDomainViewModel> Level2
		{
			get { return domainLists[1]; }
			set
			{
				domainLists[1] = value;
				TestDisk("Level2");
			}
		}
		public ObservableCollection<RoutingDomainViewModel> Level3
		{
			get { return domainLists[2]; }
			set
			{
				domainLists[2] = value;
				TestDisk("Level3");
			}
		}
		public ObservableCollection<RoutingDomainViewModel> Level4
		{
			get { return domainLists[3]; }
			set
			{
				domainLists[3] = value;
				TestDisk("Level4");
			}
		}
		public ObservableCollection<RoutingDomainViewModel> Level5
		{
			get { return domainLists[4]; }
			set
			{
				domainLists[4] = value;
				TestDisk("Level5");
			}
		}

		private readonly int instanceId;
		private readonly object syncRoot = new object();

		internal void ResetAll()
		{
			Trace.TraceEvent(TraceEventType.Start,
				instanceId, "ResetAll()");
			try
			{
				// Resets from the last list back to the root, so deeper lists are emptied before
				// their parents.
				lock (syncRoot)
					for (int listIndex = NumLists - 1; listIndex >= 0; --listIndex)
						ResetList(listIndex);
			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop,
					instanceId, "ResetAll()");
			}
		}
		public void SetRootDomains(ObservableCollection<RoutingDomainViewModel> rootDomains)
		{
			Trace.TraceEvent(TraceEventType.Start,
				instanceId, "SetRootDomains");
			RoutingDomainViewModel[] autoSelect;
			try
			{
				lock (syncRoot)
				{
					// Marks left from an earlier call are dropped, so RefreshSelections only
					// ignores the items this call selects.
					autoSelectedItems.Clear();
					SetList(RootListIndex, rootDomains);
					// Walks down from the root: each successful AutoPopulateList call replaces
					// childDomains with the list it just filled, and the first failure ends the
					// chain after resetting the lists that follow.
					ObservableCollection<RoutingDomainViewModel> childDomains = rootDomains;
					for (int nextList = 1; nextList < NumLists; ++nextList)
						if (!AutoPopulateList(nextList, ref childDomains))
							break;
					// A copy is taken inside the lock because the selections below are applied
					// after it is released.
					autoSelect = autoSelectedItems.ToArray();
				}
				Trace.TraceEvent(TraceEventType.Verbose,
					instanceId,
					"SetRootDomains: Auto-selecting \"{0}\".",
					Utils.PaneTokenPaneSite.DetachMenu<RoutingDomainViewModel>(autoSelect, false));
				// If setting IsSelected leads to a RefreshSelections call, that call finds the
				// item in autoSelectedItems, removes it and returns, leaving the chain just built
				// in place.
				foreach (RoutingDomainViewModel v in autoSelect)
					v.IsSelected = true;
			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop,
					instanceId, "SetRootDomains");
			}
		}

		/// <returns>False to break from loop</returns>
		private bool AutoPopulateList(int listIndex, ref ObservableCollection<RoutingDomainViewModel> childDomains)
		{
			// Disregard and reset lists that don't have selected items
			RoutingDomainViewModel selectedItem = RoutingDomainViewModelExtensions
				.FindNextFocused(childDomains, Trace);
			// listIndex is the list to fill and childDomains the list before it; with no item
			// found, ResetAllListsAboveIndex(listIndex - 1) empties listIndex and every later
			// list, so listIndex 2 resets lists 4, 3 and 2.
			if (selectedItem == null)
			{
				ResetAllListsAboveIndex(listIndex - 1);
				return false;
			}
			Trace.TraceEvent(TraceEventType.Verbose,
				instanceId, "AutoPopulateList: marking \"{0}\" for auto-select.",
				selectedItem);
			autoSelectedItems.Add(selectedItem);
			// Disregard and reset lists with selected items that don't have children
			List<RoutingDomainViewModel> newDomains = selectedItem.ChildDomains;
			// The selected item is still marked for auto-select; this list and the lists after it
			// are emptied.
			if (newDomains == null || newDomains.Count == 0)
			{
				ResetAllListsAboveIndex(listIndex - 1);
				return false;
			}
			// The ObservableCollection constructor copies the child items, so the view gets its
			// own collection rather than selectedItem.ChildDomains itself.
			ObservableCollection<RoutingDomainViewModel> newChildDomains =
				new ObservableCollection<RoutingDomainViewModel>(newDomains);
			SetList(listIndex, newChildDomains);
			// Handing the new list back through ref lets the next iteration in SetRootDomains look
			// for a selection among these children.
			childDomains = newChildDomains;
			return true;
		}
		public void ValidateSelections()
		{
			Trace.TraceEvent(TraceEventType.Start,
				instanceId, "ValidateSelections");
			try
			{
				// List listIndex is filled from the selection in list listIndex - 1; the first
				// level that fails stops the loop, and that list and all after it are reset. With
				// a childless item selected in the root list, listIndex 1 fails and lists 4 down
				// to 1 are reset.
				lock (syncRoot)
					for (int listIndex = 1; listIndex < NumLists; ++listIndex)
						if (!PopulateListFromSelection(listIndex, domainLists[listIndex - 1]))
						{
							ResetAllListsAboveIndex(listIndex - 1);
							break;
						}
			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop,
					instanceId, "ValidateSelections");
			}
		}

		/// <summary>
		/// Updates the selections of the list at listIndex
		/// according to the changes to the selections of list[listIndex - 1].
		/// </summary>
		public void RefreshSelections(int listIndex,
			System.Collections.IList added, System.Collections.IList removed)
		{
			// For the last list (4) nothing follows, so ResetAllListsAboveIndex returns at once
			// and PopulateListFromSelection(5, ...) returns false.
			if (listIndex >= NumLists)
				throw new ArgumentException("Invalid list index", "listIndex");
			Trace.TraceEvent(TraceEventType.Start,
				instanceId,
				"RefreshSelections(listIndex={0}, added={1}, removed={2})",
				listIndex, Utils.PaneTokenPaneSite.DetachMenu(added),
				Utils.PaneTokenPaneSite.DetachMenu(removed));
			// Returns without touching any list when there are only deselections, or when added
			// and removed hold the same items; two empty lists also take the second branch, since
			// 0 equals 0 and All over nothing is true. These returns come before the try, so no
			// Stop trace is logged for them.
			if (added.Count == 0 && removed.Count > 0)
			{
				Trace.TraceEvent(TraceEventType.Verbose, instanceId,
					"RefreshSelections: Nothing newly selected: returning.");
				// Nothing newly selected (i.e. there are only deselections): do nothing
				return;
			}
			else if (added.Count == removed.Count
				&& added.Cast<object>().All(removed.Contains))
			{
				// Newly selected and previously selected items are equal:
				// deselected and reselected same items: simply return;
				return;
			}
			ObservableCollection<RoutingDomainViewModel> childDomains;
			try
			{
				lock (syncRoot)
				{
					// If added item is an auto-select item, ignore and keep things as they are.
					if (autoSelectedItems.Any(added.Contains))
					{
						Trace.TraceEvent(TraceEventType.Verbose, instanceId,
							"RefreshSelections: ignoring {0} (previously auto-selected).",
							Utils.PaneTokenPaneSite.DetachMenu(added));
						// Each matched item is dropped from autoSelectedItems, so only its first
						// echo is ignored; SelectionsChanged is not raised on this path.
						autoSelectedItems.RemoveAll(added.Contains);
						return;
					}
					// Here listIndex names the list whose selection changed: lists after it are
					// reset and list listIndex + 1 is filled from its selected item.
					childDomains = domainLists[listIndex];
					// Do nothing for empty list at listIndex
					if (childDomains == null || childDomains.Count == 0)
					{
						Trace.TraceEvent(TraceEventType.Verbose, instanceId,
							"RefreshSelections: list {0} is empty: returning.", listIndex);
						return;
					}
					// Empty all lists after listIndex
					ResetAllListsAboveIndex(listIndex);
					// Build child list from selection at of last non-empty list
					PopulateListFromSelection(listIndex + 1, childDomains);
				}
				// Raised outside the lock, and only on the path that rebuilt the lists after
				// listIndex.
				OnSelectionsChanged();
			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop,
					instanceId,
					"RefreshSelections(listIndex={0}, added={1}, removed={2})",
					listIndex, Utils.PaneTokenPaneSite.DetachMenu(added),
					Utils.PaneTokenPaneSite.DetachMenu(removed));
			}
		}
		/// <returns>True iff auto-select should continue</returns>
		private bool PopulateListFromSelection(int listIndex, IEnumerable<RoutingDomainViewModel> seenList)
		{
			// RootListIndex + NumLists - 1 is 4, the last valid index; asking for list 5 from the
			// last list ends the chain.
			if (listIndex > RootListIndex + NumLists - 1)
				return false;
			// When several items are selected, only the first in list order is used.
			RoutingDomainViewModel[] _selectedItem = seenList.Where(selectedForPopulatePredicate).ToArray();
			// Do nothing if nothing is selected
			if (_selectedItem.Length == 0)
			{
				Trace.TraceEvent(TraceEventType.Verbose, instanceId,
					"PopulateListFromSelection({0}): no children to populate with.", listIndex);
				return false;
			}
			// Get current selected
			RoutingDomainViewModel selectedItem = _selectedItem.First();
			// Reset lists if no children found
			List<RoutingDomainViewModel> selectedList = selectedItem.ChildDomains;
			// A selected leaf ends the chain without changing list listIndex; the caller decides
			// what to reset.
			if (selectedList == null || selectedList.Count == 0)
			{
				Trace.TraceEvent(TraceEventType.Verbose, instanceId,
					"PopulateListFromSelection({0}): no children of selected parent \"{1}\".",
					listIndex, selectedItem.Name);
				return false;
			}
			Trace.TraceEvent(TraceEventType.Verbose, instanceId,
				"PopulateListFromSelection({0}): populating with children of \"{1}\".",
				listIndex, selectedItem.Name);
			// Update next list to contain corresponding children
			SetList(listIndex, new ObservableCollection<RoutingDomainViewModel>(selectedList));
			return true;
		}
		private void ResetList(int listIndex)
		{
			Trace.TraceEvent(TraceEventType.Start, instanceId,
				"ResetList({0})", listIndex);
			try
			{
				// Only iterate over non-empty lists
				ObservableCollection<RoutingDomainViewModel> childDomains = domainLists[listIndex];
				// The old collection is captured first, then the slot is pointed at the static
				// emptyList, and only then are selections in the old collection cleared.
				SetList(listIndex, emptyList);
				if (childDomains.Count > 0)
					foreach (RoutingDomainViewModel item in childDomains.Where(selectedForResetPredicate))
					{
						Trace.TraceEvent(TraceEventType.Verbose,
							instanceId, "ResetList({0}): Clearing selection of \"{1}\"", listIndex, item.Name);
						item.IsSelected = false;
					}
			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop, instanceId,
					"ResetList({0})", listIndex);
			}
		}
		private void ResetAllListsAboveIndex(int listIndex)
		{
			Trace.TraceEvent(TraceEventType.Start, instanceId,
				"ResetAllListsAboveIndex({0})", listIndex);
			try
			{
				// Resets every list with an index greater than listIndex, last first: listIndex 1
				// resets lists 4, 3 and 2, and the last index resets none.
				if (listIndex == NumLists - 1) return;
				for (int cur = NumLists - 1; cur > listIndex; --cur)
					ResetList(cur);
			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop, instanceId,
					"ResetAllListsAboveIndex({0})", listIndex);
			}
		}

		private void SetList(int listIndex,
			ObservableCollection<RoutingDomainViewModel> childDomains)
		{
			// The property name is built from the index, so index 0 reports "Level1" and index 4
			// "Level5".
			domainLists[listIndex] = childDomains;
			// Fire property changed for the list setter at this index.
			TestDisk(("Level" + (listIndex + 1)));
		}

		public event EventHandler SelectionsChanged;
		private void OnSelectionsChanged()
		{
			// Copying the handler to a local before the null check means a subscriber removed
			// between the check and the call cannot leave a null to invoke.
			EventHandler handler = SelectionsChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// One static collection that every reset slot in every instance points to.
		/// </summary>
		private static readonly ObservableCollection<RoutingDomainViewModel> emptyList =
			new ObservableCollection<RoutingDomainViewModel>();
		private static int nextInstanceId = 1; // 1-based ids

		/// <summary>
		/// Cached delegate for the constructor's Select; CreateEmptyList ignores the index and
		/// returns a fresh collection on each call.
		/// </summary>
		private static Func<int, ObservableCollection<RoutingDomainViewModel>> createEmptyList =
			CreateEmptyList;
		private static ObservableCollection<RoutingDomainViewModel> CreateEmptyList(int listIndex)
		{
			return new ObservableCollection<RoutingDomainViewModel>();
		}

		/// <summary>
		/// Holds NumLists slots, one per level; the code replaces slots but never resizes the
		/// array.
		/// </summary>
		private readonly ObservableCollection<RoutingDomainViewModel>[] domainLists;
		/// <remarks>Never null</remarks>
		private readonly List<RoutingDomainViewModel> autoSelectedItems;

		// Used in the PopulateListFromSelection() Where() clause
		private static Func<RoutingDomainViewModel, bool> selectedForPopulatePredicate = IsSelectedForPopulate;
		/// <summary>
		/// Both predicates test only IsSelected.
		/// </summary>
		private static bool IsSelectedForPopulate(RoutingDomainViewModel item)
		{
			return item.IsSelected;
		}

		// Used in the ResetList() for-each loop.
		private static Func<RoutingDomainViewModel, bool> selectedForResetPredicate = IsSelectedForReset;
		private static bool IsSelectedForReset(RoutingDomainViewModel item)
		{
			return item.IsSelected;
		}
	}
}

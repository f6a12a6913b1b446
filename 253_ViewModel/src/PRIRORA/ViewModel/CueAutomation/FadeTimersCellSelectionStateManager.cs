/*
 * Tracks which numbered regulars are selected in each pair of section and regularity, and reports
 * every change to listeners as one batch. RebuildSectionDictionary builds one storage per pair and
 * takes its list of valid regulars from the path-number viewer, which resets all selections to
 * empty. The edit methods take syncLock and apply each item through
 * EditSectionRegularsForRegularity, which records every affected cell in a change map. Once the
 * lock is released, FireSelectionChanged raises SelectionChanged with that map. An item with a
 * null regular stands for the whole regularity row.
 */
namespace PRIRORA.ViewModel.CueAutomation
{
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;
using NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using UtilsLib;

public class FadeTimersCellSelectionStateManager
{
	private static readonly SeverityTraceSource traceSource =
		new("SelectionStateManager", SourceLevels.Information);

	private readonly string contextStr;

	private readonly object syncLock = new();

	/// <summary>
	/// Keyed by section and then by regularity. After a rebuild, every section holds the same set
	/// of regularity keys.
	/// </summary>
	private readonly Dictionary<AutoSection, Dictionary<AssignerRegularity, RegularityStorage>>
		selectionStorage = new();

	public FadeTimersCellSelectionStateManager(string contextStr) => this.contextStr = contextStr;

	public string DiagStr => contextStr;

	public event EventHandler<FilterSelectionChangedEventArgs>? SelectionChanged;

	public void RebuildSectionDictionary(IReadOnlyList<AutoSection> sections,
		IReadOnlyList<AssignerRegularity> regularities)
	{
		lock (syncLock)
		{
			// Rebuilding drops all current selections without raising SelectionChanged. A
			// duplicate section or regularity in the input makes Dictionary.Add throw and leaves a
			// partly built map.
			selectionStorage.Clear();
			foreach (AutoSection section in sections)
			{
				Dictionary<AssignerRegularity, RegularityStorage> dictionary = new();
				foreach (AssignerRegularity regularity in regularities)
				{
					IReadOnlyList<int> visibleNumbers =
						RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleRegulars(regularity);
					dictionary.Add(regularity, new RegularityStorage(section, regularity, visibleNumbers));
				}

				selectionStorage.Add(section, dictionary);
			}
		}
	}

	/// <summary>
	/// A fully selected row is reported as one null-regular item. When rollUpSelections is false,
	/// its individual regulars follow that item as well.
	/// </summary>
	public List<FilterUpdateItem> GetAllCurrentSelectedFilterCellItems(bool rollUpSelections = true)
	{
		List<FilterUpdateItem> list = new();
		lock (syncLock)
		{
			foreach (KeyValuePair<AutoSection, Dictionary<AssignerRegularity, RegularityStorage>> item in
			         selectionStorage)
			{
				foreach (RegularityStorage storage in item.Value.Values)
				{
					// This guard matters because AllSelected is also true for a row with no valid
					// regulars (0 == 0). Without it, an empty row would be reported as fully
					// selected.
					if (storage.CurRegulars.Count > 0)
					{
						if (storage.AllSelected)
						{
							list.Add(new FilterUpdateItem(regular: null, regularity: storage.Regularity,
								section: storage.Section));
							if (!rollUpSelections)
							{
								list.AddRange(
									storage.CurRegulars.Select(regular =>
										new FilterUpdateItem(regular, storage.Regularity, storage.Section)));
							}

							continue;
						}

						list.AddRange(
							storage.CurRegulars.Select(regular =>
								new FilterUpdateItem(regular, storage.Regularity, storage.Section)));
					}
				}
			}
		}

		traceSource.TraceEvent(TraceEventType.Verbose,
			$"{DiagStr} GetAllCurrentSelectedFilterCellItems returning {list.Count} items");
		return list;
	}

	public bool GetSelectionState(FilterUpdateItem item)
	{
		lock (syncLock)
		{
			if (selectionStorage.TryGetValue(item.Section, out Dictionary<AssignerRegularity, RegularityStorage>? value2))
			{
				if (value2.TryGetValue(item.Regularity, out RegularityStorage? value3))
				{
					// A null raw regular asks whether the whole row is selected. Otherwise the
					// call asks whether that one regular is in the set. Unregistered pairs fall
					// through and return false.
					return item.RawRegular == null ? value3.AllSelected : value3.CurRegulars.Contains(item.Regular);
				}

				traceSource.TraceEvent(TraceEventType.Error,
					$"{DiagStr} GetSelectionState Bad Section for item: {item}");
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Error,
					$"{DiagStr} GetSelectionState Bad Regularity for item: {item}");
			}
		}

		return false;
	}

	public void EditSelectionState(FilterUpdateItem item, EditType cmdType)
	{
		traceSource.TraceEvent(TraceEventType.Verbose,
			$"{DiagStr} EditSelectionState called with {item}");
		EditSelectionStates(new[] { item }, cmdType);
	}

	public void EditSelectionStates(IReadOnlyList<FilterUpdateItem> bulkItems, EditType cmdType)
	{
		traceSource.TraceEvent(TraceEventType.Verbose,
			$"{DiagStr} EditSelectionStates editing {bulkItems.Count} with {cmdType}");
		// The change map is filled under the lock but passed to FireSelectionChanged only after
		// the lock is released, so handlers run without holding syncLock.
		Dictionary<FilterUpdateItem, EditType> dictionary = new();
		lock (syncLock)
		{
			// Items that lack a section or regularity are logged and dropped before lookup.
			foreach (var validatedItem in GetValidatedItems(bulkItems))
			{
				if (selectionStorage.TryGetValue(validatedItem.Section,
					    out Dictionary<AssignerRegularity, RegularityStorage>? value2))
				{
					if (value2.TryGetValue(validatedItem.Regularity,
						    out RegularityStorage? value3))
					{
						EditSectionRegularsForRegularity(validatedItem, value3, cmdType, dictionary);
					}
					else
					{
						traceSource.TraceEvent(TraceEventType.Error,
							$"{DiagStr} EditSelectionStates Bad Section for item: {validatedItem}");
					}
				}
				else
				{
					traceSource.TraceEvent(TraceEventType.Error,
						$"{DiagStr} EditSelectionStates Bad Regularity for item: {validatedItem}");
				}
			}
		}

		FireSelectionChanged(dictionary);
	}

	/// <summary>
	/// Applies the command to each registered row as a whole-row edit, so Toggle flips each row
	/// independently: full rows are cleared and all others are filled.
	/// </summary>
	public void ChangeAllSelections(EditType cmdType)
	{
		Dictionary<FilterUpdateItem, EditType> dictionary = new();
		lock (syncLock)
		{
			foreach (KeyValuePair<AutoSection, Dictionary<AssignerRegularity, RegularityStorage>> item in
			         selectionStorage)
			{
				foreach (RegularityStorage value2 in item.Value.Values)
				{
					EditSectionRegularsForRegularity(
						new FilterUpdateItem(regular: null, regularity: value2.Regularity, section: value2.Section), value2, cmdType,
						dictionary);
				}
			}
		}

		FireSelectionChanged(dictionary);
	}

	public void Show()
	{
		lock (syncLock)
		{
			Console.WriteLine("Selection info for " + DiagStr);
			foreach (KeyValuePair<AutoSection, Dictionary<AssignerRegularity, RegularityStorage>> item in
			         selectionStorage)
			{
				foreach (RegularityStorage value in item.Value.Values)
				{
					if (value.CurRegulars.Count > 0)
					{
						Console.WriteLine(value);
					}
				}
			}
		}
	}

	public void ShowRegistered()
	{
		Console.WriteLine("Registered sections/regularities for " + DiagStr);
		lock (syncLock)
		{
			Console.WriteLine("SECTIONS:");
			// Only the first section's regularity keys are printed, because a rebuild gives every
			// section the same ones.
			Console.WriteLine(selectionStorage.Keys.AsString());
			if (selectionStorage.Count > 0)
			{
				Console.WriteLine("REGULARITIES:");
				Console.WriteLine(selectionStorage.First().Value.Keys.AsString());
			}
		}
	}


	/// <summary>
	/// Applies one command to one row and records each changed cell in dict. For example, with
	/// AllRegulars {1,2,3} and a current set of {1,2}, Set on regular 3 records (3, Set). Because
	/// the row becomes full, it also records (null-row, Set).
	/// </summary>
	private void EditSectionRegularsForRegularity(FilterUpdateItem item, RegularityStorage storage, EditType cmdType,
		IDictionary<FilterUpdateItem, EditType> dict)
	{
		bool isNullRegular = item.RawRegular == null;
		bool allSelected = storage.AllSelected;
		traceSource.TraceEvent(TraceEventType.Verbose,
			$"{DiagStr} EditSectionRegularsForRegularity called with {item} {cmdType}");
		// A regular outside the row's visible list is rejected with an error, and nothing is
		// recorded.
		if (item.RawRegular != null && !storage.AllRegulars.Contains(item.Regular))
		{
			traceSource.TraceEvent(TraceEventType.Error,
				$"{DiagStr} EditSectionRegularsForRegularity: bad regular: {item} {cmdType}");
		}
		else
		{
			switch (cmdType)
			{
			case EditType.Clear:
				if (isNullRegular)
				{
					// This skips an already empty row, so no change entries are produced for it.
					if (!storage.NoneSelected)
					{
						storage.CurRegulars.Clear();
						AddActivity(dict, item, EditType.Clear);
						foreach (int allRegular in storage.AllRegulars)
						{
							AddActivity(dict,
								new FilterUpdateItem(allRegular, storage.Regularity, storage.Section),
								EditType.Clear);
						}
					}
				}
				else if (storage.CurRegulars.Remove(item.Regular))
				{
					AddActivity(dict, item, EditType.Clear);
				}

				break;
			case EditType.Set:
				if (isNullRegular)
				{
					// An already full row is skipped, which includes a row with no regulars.
					if (!storage.AllSelected)
					{
						storage.CurRegulars.AddRange(storage.AllRegulars);
						AddActivity(dict, item, EditType.Set);
						foreach (int allRegular2 in storage.AllRegulars)
						{
							AddActivity(dict,
								new FilterUpdateItem(allRegular2, storage.Regularity, storage.Section),
								EditType.Set);
						}
					}
				}
				else if (storage.CurRegulars.Add(item.Regular))
				{
					AddActivity(dict, item, EditType.Set);
				}

				break;
			case EditType.Toggle:
				if (isNullRegular)
				{
					// The row state is read once, before the loop, so every regular moves in the
					// same direction. A full row is emptied. A partly filled row is filled, and
					// regulars already selected are still reported as Set.
					bool flag = storage.AllSelected;
					AddActivity(dict, item, EditType.Toggle);
					foreach (int allRegular3 in storage.AllRegulars)
					{
						EditType activity2;
						if (flag)
						{
							storage.CurRegulars.Remove(allRegular3);
							activity2 = EditType.Clear;
						}
						else
						{
							storage.CurRegulars.Add(allRegular3);
							activity2 = EditType.Set;
						}

						AddActivity(dict,
							new FilterUpdateItem(allRegular3, storage.Regularity, storage.Section), activity2);
					}
				}
				else
				{
					storage.ToggleRegular(item.Regular);
					AddActivity(dict, item, EditType.Toggle);
				}

				break;
			}

			// A single-regular edit that moves the row into or out of full selection also records
			// the row item. Whole-row edits already recorded it above.
			bool flag2 = storage.AllSelected;
			if (!isNullRegular && flag2 != allSelected)
			{
				AddActivity(dict,
					new FilterUpdateItem(regular: null, regularity: item.Regularity, section: item.Section),
					flag2 ? EditType.Set : EditType.Clear);
			}
		}
	}

	/// <summary>
	/// The first activity recorded for a cell in a batch is kept. If the same regular is toggled
	/// twice in one bulk call, one Toggle entry is reported while the state ends up unchanged.
	/// </summary>
	private void AddActivity(IDictionary<FilterUpdateItem, EditType> dict, FilterUpdateItem item, EditType activity)
	{
		if (!dict.ContainsKey(item))
		{
			dict.Add(item, activity);
		}
	}

	private IReadOnlyList<FilterUpdateItem> GetValidatedItems(IReadOnlyList<FilterUpdateItem> bulkItems)
	{
		List<FilterUpdateItem> list = new();
		foreach (var bulkItem in bulkItems)
		{
			if (bulkItem.RawRegularity != null && bulkItem.RawSection != null)
			{
				list.Add(bulkItem);
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Error,
					$"{DiagStr} GetValidatedItems Bad item for selection: {bulkItem}");
			}
		}

		return list;
	}

	private void FireSelectionChanged(Dictionary<FilterUpdateItem, EditType> bulk)
	{
		traceSource.TraceEvent(TraceEventType.Verbose,
			$"{DiagStr} FireSelectionChanged called with {bulk.Count} items");
		FilterSelectionChangedEventArgs filterSelectionChangedEventArgs = new(bulk);
		// The check avoids formatting the whole event-args string when verbose tracing is off.
		if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
		{
			traceSource.TraceEvent(TraceEventType.Verbose,
				$"FireSelectionChanged: {filterSelectionChangedEventArgs}");
		}

		// When nothing changed, no event is raised.
		if (bulk.Count > 0)
		{
			SelectionChanged?.Invoke(this, filterSelectionChangedEventArgs);
		}
	}

	/// <summary>
	/// Holds one row's valid regulars, fixed at construction, and the mutable set of those
	/// currently selected.
	/// </summary>
	private class RegularityStorage
	{
		private readonly AutoSection section;

		private readonly AssignerRegularity regularity;

		private readonly HashSet<int> curRegulars;

		private readonly IReadOnlyList<int> allRegulars;

		public RegularityStorage(AutoSection section, AssignerRegularity regularity,
			IReadOnlyList<int> allRegulars)
		{
			this.section = section;
			curRegulars = new HashSet<int>();
			this.regularity = regularity;
			this.allRegulars = allRegulars;
		}

		public AutoSection Section => section;

		public AssignerRegularity Regularity => regularity;

		public int MaxRegulars => AllRegulars.Count;

		public HashSet<int> CurRegulars => curRegulars;

		public IReadOnlyList<int> AllRegulars => allRegulars;

		/// <summary>
		/// This is true when the row has no valid regulars, because both counts are zero.
		/// </summary>
		public bool AllSelected => CurRegulars.Count == MaxRegulars;

		public bool NoneSelected => CurRegulars.Count == 0;

		public void ToggleRegular(int regular)
		{
			if (CurRegulars.Contains(regular))
			{
				CurRegulars.Remove(regular);
			}
			else
			{
				CurRegulars.Add(regular);
			}
		}

		public override string ToString()
		{
			System.Text.StringBuilder stringBuilder = new($"{Section}.{Regularity}");
			if (!NoneSelected)
			{
				stringBuilder.Append(CurRegulars.AsString()).AppendLine();
			}

			return stringBuilder.ToString();
		}
	}
}
}

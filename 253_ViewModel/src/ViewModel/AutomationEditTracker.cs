/*
 * Keeps edit flags for the Store and Recall filters, separately for rows keyed by
 * AssignerRegularity, columns keyed by AutoSection and cells keyed by regularity plus an int
 * column, where column -1 stands for the whole row. Single toggles flip one flag, and a manual
 * toggle also records the target so the toggle-all methods skip it later. The toggle-all methods
 * walk the Store map returned by the host, flip every flag that was not set manually, ask the host
 * to refresh that filter and then flip the filter's all-toggled flag. A manual toggle made while
 * that flag is set first runs the toggle-all again, then forces its own target on. The query
 * methods only read the flags, and two scratch lists are shared and cleared at the start of each
 * use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.CueAutomation;

namespace ViewModel
{
	/// <summary>
	/// Tracks the row, column and cell edit selections made on the store and recall
	/// automation filters.
	/// </summary>
	internal class AutomationEditTracker
	{
		/// <summary>
		/// Supplies the tracker with the current scene filter values, a way to redraw a filter
		/// after a bulk toggle, and the trace source used when an operation fails.
		/// </summary>
		public interface IAutomationEditHost
		{
			/// <summary>
			/// A null result is treated by every toggle-all and update method as nothing to do, and
			/// they return before changing any state.
			/// </summary>
			PRIRORA.NetworkTypes.SceneFilterValueEventArgs GetSceneFilterValues();

			/// <summary>
			/// The bool result is ignored by the callers in this class.
			/// </summary>
			bool RefreshFilter(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType);

			/// <summary>
			/// Trace source for tracing.
			/// </summary>
			PRIRORA.Severity.SeverityTraceSource Trace { get; }
		}

		/// <summary>
		/// Column value used for an edit that applies to the whole row.
		/// </summary>
		public const int WholeRowColumn = -1;

		/// <summary>
		/// Not checked for null in the constructor, so every method that traces or reads filter
		/// values depends on a non-null host.
		/// </summary>
		private readonly IAutomationEditHost host;

		/// <summary>
		/// Starts false for both filters and is inverted only at the end of a ToggleAllColumnEdit
		/// run that completes, so an early return or exception leaves it unchanged.
		/// </summary>
		private readonly Dictionary<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType, bool> allColumnsToggled = new Dictionary
			<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType, bool>
		{
			{PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Store, false},
			{PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false}
		};

		/// <summary>
		/// Same rule as allColumnsToggled, but flipped by ToggleAllRowsEdit.
		/// </summary>
		private readonly Dictionary
			<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType, bool> allRowsToggled = new Dictionary
			<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType, bool>
		{
			{PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Store, false},
			{PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false}
		};

		/// <summary>
		/// Each inner entry is added with false the first time its regularity is toggled and is
		/// never removed here. Only Store and Recall exist as keys, so any other FilterType makes
		/// the indexers throw KeyNotFoundException.
		/// </summary>
		private readonly
			Dictionary
				<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
			rowEdits =
				new Dictionary
					<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType,
						Dictionary<AssignerRegularity, bool>>
				{
					{
						PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Store,
						new Dictionary<AssignerRegularity, bool>()
					},
					{
						PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
						new Dictionary<AssignerRegularity, bool>()
					}
				};

		/// <summary>
		/// The innermost map holds column numbers other than -1. Whole-row flags live in rowEdits
		/// instead.
		/// </summary>
		private readonly
			Dictionary
				<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType,
					Dictionary<AssignerRegularity, Dictionary<int, bool>>> cellEdits =
						new Dictionary
							<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType,
								Dictionary<AssignerRegularity, Dictionary<int, bool>>>
						{
							{
								PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Store,
								new Dictionary<AssignerRegularity, Dictionary<int, bool>>()
							},
							{
								PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
								new Dictionary<AssignerRegularity, Dictionary<int, bool>>()
							}
						};

		private readonly Dictionary
			<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
			columnEdits =
				new Dictionary
					<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
				{
					{
						PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Store,
						new Dictionary<AutoSection, bool>()
					},
					{
						PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
						new Dictionary<AutoSection, bool>()
					}
				};

		/// <summary>
		/// Sections switched on by a manual column toggle. ToggleAllColumnEdit skips them, so a
		/// bulk toggle does not undo a choice made by hand.
		/// </summary>
		private readonly Dictionary
			<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> manualColumnEdits =
				new Dictionary
					<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
				{
					{
						PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Store,
						new List<AutoSection>()
					},
					{
						PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
						new List<AutoSection>()
					}
				};

		/// <summary>
		/// Per regularity, the columns switched on by a manual toggle, including -1 for a manual
		/// whole-row toggle. ToggleRowCells skips these, and UpdateManualSetRowEdits prunes them.
		/// </summary>
		private readonly Dictionary
			<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
			manualRowEdits =
				new Dictionary
					<PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
				{
					{
						PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Store,
						new Dictionary<AssignerRegularity, List<int>>()
					},
					{
						PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
						new Dictionary<AssignerRegularity, List<int>>()
					}
				};

		/// <summary>
		/// Used only during a single ToggleAllColumnEdit run, so that a section that appears in
		/// several rows is flipped once instead of once per row.
		/// </summary>
		private readonly List<AutoSection> toggledColumns = new List<AutoSection>();

		/// <summary>
		/// Shared by ToggleRowCells and UpdateManualSetRowEdits, and each clears it before use.
		/// </summary>
		private readonly List<int> columnNumbers = new List<int>();

		public AutomationEditTracker(IAutomationEditHost host)
		{
			this.host = host;
		}

		/// <summary>
		/// Combines the row, column and cell flags of one filter. Unlike the toggle-all methods, it
		/// rethrows after tracing, so a bad filter type reaches the caller.
		/// </summary>
		public bool AnyEdits(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			try
			{
				return rowEdits[filterType].Values.Contains(true) || columnEdits[filterType].Values.Contains(true) ||
						cellEdits[filterType].Values.Any(ContainsEdit);
			}
			catch (Exception Ex)
			{
				host.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", Ex);
				throw;
			}
		}

		/// <summary>
		/// Example: all columns are on and the user clicks section S by hand. ToggleAllColumnEdit
		/// flips every non-manual section, S included, to off and clears allColumnsToggled. S is
		/// then set on and recorded as manual, which leaves S as the only column edited.
		/// </summary>
		public bool ToggleColumnEdit(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AutoSection section, bool manual = false)
		{
			bool edited;
			// The reference is taken before a possible ToggleAllColumnEdit call. That call writes
			// to this same dictionary, so the final assignment below overwrites whatever it left
			// for the section.
			var edits = columnEdits[filterType];

			if (!edits.ContainsKey(section))
				edits.Add(section, false);

			// If ToggleAllColumnEdit returns early because the host gave null values, edited is
			// still forced to true.
			if (manual && allColumnsToggled[filterType])
			{
				ToggleAllColumnEdit(filterType);
				edited = true;
			}
			else
				edited = edits[section] == false;

			if (manual)
			{
				// Adding only when absent keeps each section in the list at most once.
				if (edited && !manualColumnEdits[filterType].Contains(section))
				{
					manualColumnEdits[filterType].Add(section);
				}
				else if (!edited && manualColumnEdits[filterType].Contains(section))
					manualColumnEdits[filterType].Remove(section);
			}

			// The toggled value is stored and returned in one step.
			return (edits[section] = edited);
		}

		public bool ToggleCellEdit(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity regularity, int column, bool manual = false)
		{
			// Whole-row toggles go to rowEdits, so cellEdits never gets a -1 key.
			if (column == WholeRowColumn)
				return ToggleRowEdit(filterType, regularity, manual);

			if (!cellEdits[filterType].ContainsKey(regularity))
				cellEdits[filterType].Add(regularity, new Dictionary<int, bool>());

			if (!cellEdits[filterType][regularity].ContainsKey(column))
				cellEdits[filterType][regularity].Add(column, false);

			bool edited;
			// Mirrors ToggleColumnEdit, using the row-level toggle-all flag.
			if (manual && allRowsToggled[filterType])
			{
				ToggleAllRowsEdit(filterType);
				edited = true;
			}
			else
				edited = cellEdits[filterType][regularity][column] == false;

			// A manual cell that is turned off loses its manual record, so the next bulk toggle
			// affects it again.
			if (manual)
			{
				var manualEdits = manualRowEdits[filterType];
				if (edited)
				{
					if (!manualEdits.ContainsKey(regularity))
						manualEdits.Add(regularity, new List<int>());

					if (!manualEdits[regularity].Contains(column))
						manualEdits[regularity].Add(column);
				}
				else if (manualEdits.ContainsKey(regularity) && manualEdits[regularity].Contains(column))
					manualEdits[regularity].Remove(column);
			}

			return (cellEdits[filterType][regularity][column] = edited);
		}

		/// <summary>
		/// Same pattern as ToggleCellEdit, but the flag is in rowEdits and the manual record uses
		/// -1 as its column.
		/// </summary>
		private bool ToggleRowEdit(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity regularity, bool manual)
		{
			bool edited;

			var edits = rowEdits[filterType];

			if (!edits.ContainsKey(regularity))
				edits.Add(regularity, false);

			if (manual && allRowsToggled[filterType])
			{
				ToggleAllRowsEdit(filterType);
				edited = true;
			}
			else
				edited = edits[regularity] == false;

			if (manual)
			{
				var manualEdits = manualRowEdits[filterType];
				if (edited)
				{
					if (!manualEdits.ContainsKey(regularity))
						manualEdits.Add(regularity, new List<int>());
					if (!manualEdits[regularity].Contains(WholeRowColumn))
						manualEdits[regularity].Add(WholeRowColumn);
				}
				else if (manualEdits.ContainsKey(regularity) && manualEdits[regularity].Contains(WholeRowColumn))
					manualEdits[regularity].Remove(WholeRowColumn);
			}

			return (edits[regularity] = edited);
		}

		public void ToggleAllColumnEdit(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			try
			{
				SceneFilterValueEventArgs filterValues;
				// Cleared before the null check, so it is also empty after an early return.
				toggledColumns.Clear();

				if ((filterValues = host.GetSceneFilterValues()) == null) return;
				// Columns are gathered from the Store map for either filter type, and each section
				// key is toggled once unless it was set manually.
				foreach (var row in filterValues.Store)
				{
					foreach (var section in row.Value)
						if (!toggledColumns.Contains(section.Key) && !manualColumnEdits[filterType].Contains(section.Key))
						{
							toggledColumns.Add(section.Key);
							ToggleColumnEdit(filterType, section.Key);
						}
				}

				host.RefreshFilter(filterType);

				allColumnsToggled[filterType] = !allColumnsToggled[filterType];
			}
			catch (Exception Ex)
			{
				host.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", Ex);
			}
		}

		public void ToggleAllRowsEdit(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			try
			{
				SceneFilterValueEventArgs filterValues;

				if ((filterValues = host.GetSceneFilterValues()) == null) return;
				// Each row of the Store map has its whole-row flag and all its non-manual cells
				// flipped.
				foreach (var row in filterValues.Store)
				{
					ToggleRowCells(filterType, row.Key, row.Value);
				}

				host.RefreshFilter(filterType);

				allRowsToggled[filterType] = !allRowsToggled[filterType];
			}
			catch (Exception Ex)
			{
				host.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", Ex);
			}
		}

		/// <summary>
		/// Reduces the manual records for one regularity, in both filters, to the columns that
		/// still have a display number, plus -1. If no row matches, only the -1 record can remain.
		/// </summary>
		public void UpdateManualSetRowEdits(AssignerRegularity regularity)
		{
			try
			{
				SceneFilterValueEventArgs filterValues;

				if ((filterValues = host.GetSceneFilterValues()) == null) return;
				columnNumbers.Clear();

				// Only the first matching row is read, because the loop ends with break.
				foreach (var row in filterValues.Store.Where(pair => regularity == pair.Key))
				{
					foreach (var section in row.Value)
					{
						foreach (var cell in section.Value)
						{
							// A display number of -1 marks the column as one to leave out of the
							// valid set.
							if (PRIRORA.ViewModel.PathNumMapViewModel.Instance.GetDisplayNumber(row.Key, cell.Key) == -1)
								continue;
							if (!columnNumbers.Contains(cell.Key))
								columnNumbers.Add(cell.Key);
						}
					}
					break;
				}

				// columnNumbers also holds WholeRowColumn, so a manual whole-row record for this
				// regularity is kept here.
				columnNumbers.Add(WholeRowColumn);
				// Store and Recall are pruned against the same column set.
				RemoveStaleManualEdits(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Store,
					regularity, columnNumbers);
				RemoveStaleManualEdits(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
					regularity, columnNumbers);
			}
			catch (Exception Ex)
			{
				host.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", Ex);
			}
		}

		/// <summary>
		/// Columns that are absent from validColumns are dropped from the manual record. The loop
		/// runs over a ToArray copy because removing from the list while enumerating it directly
		/// would throw InvalidOperationException.
		/// </summary>
		private void RemoveStaleManualEdits(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity regularity, ICollection<int> validColumns)
		{
			if (!manualRowEdits[filterType].ContainsKey(regularity)) return;
			foreach (var column in manualRowEdits[filterType][regularity].ToArray())
			{
				if (!validColumns.Contains(column))
					manualRowEdits[filterType][regularity].Remove(column);
			}
		}

		private void ToggleRowCells(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity regularity, Dictionary<AutoSection, Dictionary<int, bool>> sections)
		{
			// The whole-row flag is flipped through ToggleCellEdit with -1, which passes it on to
			// ToggleRowEdit in non-manual mode.
			var isManual = IsManualEdit(filterType, regularity, WholeRowColumn);
			if (!isManual)
				ToggleCellEdit(filterType, regularity, WholeRowColumn);

			columnNumbers.Clear();
			// ToArray evaluates the query before toggling, so columnNumbers stays empty while the
			// filter runs and duplicate keys are not removed by it; Distinct removes them instead.
			foreach (var column in sections.SelectMany(section => section.Value.Keys
				.Where(key => !columnNumbers.Contains(key))
				.Where(key => !IsManualEdit(filterType, regularity, key))).Distinct().ToArray())
			{
				columnNumbers.Add(column);
				ToggleCellEdit(filterType, regularity, column);
			}
		}

		/// <summary>
		/// A false result for a regularity with no record means the toggle-all methods treat the
		/// cell as free to flip.
		/// </summary>
		private bool IsManualEdit(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity regularity, int column)
		{
			return manualRowEdits[filterType].ContainsKey(regularity) && manualRowEdits[filterType][regularity].Contains(column);
		}

		/// <summary>
		/// Returns true when either the row lookup or the section lookup returns true. The section
		/// lookup is not made when the row lookup already returns true.
		/// </summary>
		public bool IsEdited(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity regularity, AutoSection section)
		{
			return Utils.AssemblyResolverStubLoader.ConnectWindow(rowEdits[filterType], regularity, false) ||
					Utils.AssemblyResolverStubLoader.ConnectWindow(columnEdits[filterType], section, false);
		}

		/// <summary>
		/// Because cell entries are never removed, this stays true after a cell has been toggled on
		/// and back off.
		/// </summary>
		public bool HasCellEdits(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity regularity)
		{
			return cellEdits[filterType].ContainsKey(regularity);
		}

		public bool IsCellEdited(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity regularity, int column)
		{
			// The ContainsKey guard stops the nested indexer from throwing for a regularity that
			// has never had a cell toggled.
			return cellEdits[filterType].ContainsKey(regularity) &&
					Utils.AssemblyResolverStubLoader.ConnectWindow(cellEdits[filterType][regularity], column, false);
		}

		public bool IsColumnEdited(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AutoSection section)
		{
			return Utils.AssemblyResolverStubLoader.ConnectWindow(columnEdits[filterType], section, false);
		}

		public bool IsRowEdited(PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity regularity)
		{
			return Utils.AssemblyResolverStubLoader.ConnectWindow(rowEdits[filterType], regularity, false);
		}

		/// <summary>
		/// Passed as the predicate for Any in AnyEdits, so one true cell in any row is enough.
		/// </summary>
		private static bool ContainsEdit(Dictionary<int, bool> cells)
		{
			return cells.Values.Contains(true);
		}
	}
}

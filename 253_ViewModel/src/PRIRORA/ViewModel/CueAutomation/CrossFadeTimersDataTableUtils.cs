/*
 * Builds and refreshes the DataTables behind a two-level crossfade timer grid. The path-type table
 * has one row per regularity, and each of its section cells holds the largest start, duration and
 * switch-at times among that regularity's displayed regulars. The details table has one row per
 * displayed regular of a single regularity. Each create method first deregisters every cell in its
 * own cell store before making new ones, and the path-type create also empties the shared
 * row/column selection store. UpdatePathTypeDataTable then rewrites the rolled-up values inside
 * the cells of an existing path-type table, finding each row by its Type text through
 * GetRegularityRowFromDataTable.
 */
namespace PRIRORA.ViewModel.CueAutomation
{
    using System;
	using PRIRORA.DisplayUtils;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using PRIRORA.RalneRen.Platform;
	using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
	using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
	using PRIRORA.UtilsLib;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;

    public class CrossFadeTimersDataTableUtils
    {
        /// <summary>
        /// Sink for every Verbose and Error event written by this class.
        /// </summary>
        private readonly SeverityTraceSource m_tctsRef;
        /// <summary>
        /// Holds the caller's prefix with ".DataTableUtils" appended in the constructor; each
        /// public method further appends the current thread's debug name.
        /// </summary>
        private readonly string m_diagStr;
        /// <summary>
        /// Owns the cells of the path-type table; CreateNewPathTypeDataTable deregisters all of
        /// them before building new ones.
        /// </summary>
        private readonly CrossfadeFilterCellDataStore m_pathTypeCrossfadeFilterCellDataStore;
	    /// <summary>
	    /// Owns the cells of the details table, which CreateNewPathDetailsDataTable deregisters
	    /// wholesale on every rebuild.
	    /// </summary>
	    private readonly CrossfadeFilterCellDataStore m_detailsCrossfadeFilterCellDataStore;
        /// <summary>
        /// Shared by both tables for column and row selection view models; it is emptied only when
        /// the path-type table is rebuilt.
        /// </summary>
        private readonly RowColumnSelectionViewModelStore m_rowColumnSelectionViewModelStore;
        /// <summary>
        /// Keeps the edit selection of each cell by FilterId, so a rebuilt details table can show
        /// the same cells selected.
        /// </summary>
        private readonly FadeTimersCellSelectionStateManager m_selStateManager;

	    public CrossFadeTimersDataTableUtils(
		    SeverityTraceSource trace,
			string diagStr,
			CrossfadeFilterCellDataStore pathTypeCrossfadeFilterCellDataStore,
			CrossfadeFilterCellDataStore detailsCrossfadeFilterCellDataStore,
			RowColumnSelectionViewModelStore rowColumnSelectionViewModelStore, 
			FadeTimersCellSelectionStateManager selStateManager
	    )
	    {
		    m_tctsRef = trace ;
		    m_diagStr = diagStr + ".DataTableUtils" ;
		    m_pathTypeCrossfadeFilterCellDataStore = pathTypeCrossfadeFilterCellDataStore ;
		    m_detailsCrossfadeFilterCellDataStore = detailsCrossfadeFilterCellDataStore;
		    m_rowColumnSelectionViewModelStore = rowColumnSelectionViewModelStore ;
		    m_selStateManager = selStateManager;
	    }

        private string DiagStr
        {
            get { return m_diagStr; }
        }

        /// <summary>
        /// Section cell columns are named by the two enum names joined with one space, e.g. a
        /// section with NotSet gives "&lt;section&gt; NotSet". Both create methods,
        /// UpdatePathTypeDataTable and TryGetSectionAndRegularityFromInfoStr all rely on this exact
        /// format.
        /// </summary>
        private static string MakeColumnName(AutoSection section, AssignerRegularity regularity)
        {
            return $"{section} {regularity}";
        }

        /// <summary>
        /// Reverses MakeColumnName: the string must split on spaces into exactly two parts, section
        /// then regularity. With any other part count both outputs stay NotSet and the result is
        /// false. If only one part parses, the result is still false, but the outputs hold whatever
        /// Enum.TryParse left in them. A null infoStr throws NullReferenceException at Split.
        /// </summary>
        public static bool TryGetSectionAndRegularityFromInfoStr(string infoStr, out AutoSection section, out AssignerRegularity regularity)
        {
            section = AutoSection.NotSet;
            regularity = AssignerRegularity.NotSet;
            string[] components = infoStr.Split(' ');
            if (components.Length == 2)
            {
                bool sectGood = Enum.TryParse(components[0], out section);
                bool regularGood = Enum.TryParse(components[1], out regularity);
                return sectGood && regularGood;
            }
            return false;
        }

        public ObservableDataTable CreateNewPathTypeDataTable(CrossfadeFilterServerDataCache serverData)
        {
            string diagStr = DiagStr + "." + ThreadManager.GetCurrentThreadDebugName();

            m_tctsRef.TraceEvent(TraceEventType.Verbose, diagStr + " CreateNewPathTypeDataTable called...");

            // Always delete the cell data - we know all data needed to recreate it anyway, and
            // not to do so is a way to get huge memory leaks!
            m_pathTypeCrossfadeFilterCellDataStore.DeRegisterAllFilterCellData(diagStr);
            // Cleared after the cell deregistration and before any FindOrCreate call below, so the
            // store ends up holding only this table's view models; view models made for a details
            // table are dropped too.
            m_rowColumnSelectionViewModelStore.ClearAll();

            var table = new ObservableDataTable();
            table.Columns.Add("Type", typeof(string));
            table.Columns.Add("Parameter", typeof(string));
            // Columns follow SectionOrder, not the server data's order, and disabled sections get
            // no column at all. UpdatePathTypeDataTable returns false if it later meets an enabled
            // section that has no column here.
            foreach (var section in global::ViewModel.AutomationDataTableHelper.SectionOrder)
            {
                if (serverData.AutoSectionIsEnabled(section))
                {
                    // Path-type columns are always keyed with AssignerRegularity.NotSet whatever
                    // the row's type; UpdatePathTypeDataTable builds the same name to find them.
                    table.Columns.Add(MakeColumnName(section, AssignerRegularity.NotSet), typeof(CrossfadeFilterCellData));
                    m_rowColumnSelectionViewModelStore.FindOrCreateColumnSelectionViewModel(section, AssignerRegularity.NotSet);
                }
            }

            table.Columns.Add("View", typeof(string));
            table.Columns.Add("Alternation", typeof(int));
            table.Columns.Add("Edit", typeof(RowSelectionViewModel));

            // In filter state I have a list of regulartity, AL , CC , DIRECT and then 
            // argument list of indices, 0-15, if all is set to zero or if it is non zero number 
            // then only those indices should be displayed 
            foreach (var regularity in global::ViewModel.AutomationDataTableHelper.FilterRegularities)
            {
                // Only regularities in FilterRegularities that the current args contain get a row,
                // so the table can hold fewer rows than the server settings;
                // UpdatePathTypeDataTable logs an error for the rest.
                if (serverData.CurrentArgsContainRegularity(regularity))
                {
                    KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>> rowKvp = serverData.GetKvpForRegularity(regularity);
                
                    // Type
                    DataRow row = table.NewRow();
					// This display name is also the lookup key used by
					// GetRegularityRowFromDataTable, so each row's name must be distinct for that
					// lookup to find exactly one row.
					row["Type"] = AssignerRegularityNamesHelper.FullDisplayName(rowKvp.Key);

                    foreach (KeyValuePair<AutoSection, Dictionary<int, CrossfadeSettings>> outer in rowKvp.Value)
                    {
                        // Sections are visited in the server data's order, but each cell is
                        // written into the column named for its section, so this order does not
                        // affect where values land.
                        if (serverData.AutoSectionIsEnabled(outer.Key))
                        {
                            // START, DUR & STA columns - these are the rollup of the subordinate columns.
                            bool enabled = false;

                            // Create the rolled-up columns.
                            double startTime = 0.0;
                            double duration = 0.0;
                            double switchAt = 0.0;

                            foreach (KeyValuePair<int, CrossfadeSettings> data in outer.Value)
                            {
                                // A display number of -1 marks a regular that is not shown. Such a
                                // regular neither enables the cell nor feeds the maxima, so with
                                // no regular shown the cell is disabled and holds all zeros.
                                if (PathNumMapViewModel.Instance.GetDisplayNumber(rowKvp.Key, data.Key) != -1)
                                {
                                    enabled = true;
                                    if (data.Value.StartTime > startTime)
                                    {
                                        startTime = data.Value.StartTime;
                                    }
                                    if (data.Value.Duration > duration)
                                    {
                                        duration = data.Value.Duration;
                                    }
                                    if (data.Value.SwitchAt > switchAt)
                                    {
                                        switchAt = data.Value.SwitchAt;
                                    }
                                }
                            }

                            // Single display number for each path type.
                            CrossfadeFilterCellData cell = m_pathTypeCrossfadeFilterCellDataStore.CreateFilterCellData(
                                
                                rowKvp.Key, null, outer.Key, startTime, duration, switchAt, enabled);
                            row[MakeColumnName(outer.Key, AssignerRegularity.NotSet)] = cell;
                            // View and Alternation are written only inside the enabled-section
                            // branch, so a row with no enabled section leaves them DBNull.
                            row["View"] = AssignerRegularityNamesHelper.FullDisplayName(rowKvp.Key);
                            // Rows.Count is read before this row is added, so rows alternate 0, 1,
                            // 0, 1 in insertion order.
                            row["Alternation"] = table.Rows.Count & 1;
                        }
                    }
                    // Path-type rows pass a null regular to the selection store, whereas details
                    // rows pass the regular found from their display number.
                    row["Edit"] = m_rowColumnSelectionViewModelStore.FindOrCreateRowSelectionViewModel(regularity, null);
                    table.Rows.Add(row);
                }
            }

            // Marks every new row Unchanged, so the returned table starts with no pending edits.
            table.AcceptChanges();

            m_tctsRef.TraceEvent(TraceEventType.Verbose, diagStr + " CreateNewCrossfadeFilterDataTable finished.");
            return table;
        }

        public ObservableDataTable CreateNewPathDetailsDataTable(AssignerRegularity regularity, CrossfadeFilterServerDataCache serverData)
        {
            string diagStr = DiagStr + "." + ThreadManager.GetCurrentThreadDebugName();
            m_tctsRef.TraceEvent(TraceEventType.Verbose, 0, diagStr + " CreateNewPathDetailsDataTable with expanded row " +
                AssignerRegularityNamesHelper.FullDisplayName(regularity)) ;

            // Only the details store is cleared here; the shared selection store keeps its
            // entries, and the FindOrCreate calls below add to it.
            m_detailsCrossfadeFilterCellDataStore.DeRegisterAllFilterCellData(diagStr);

            // If the row we want to expand has no content, we just return an empty table
            KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>> rowKvp = serverData.GetKvpForRegularity(regularity);

            var table = new ObservableDataTable();
            table.Columns.Add("RegularType", typeof(string));
            table.Columns.Add("Type", typeof(string));
            table.Columns.Add("Parameter", typeof(string));
            foreach (var section in global::ViewModel.AutomationDataTableHelper.SectionOrder)
            {
                if (serverData.AutoSectionIsEnabled(section))
                {
                    // Details columns carry the expanded regularity in their name, unlike the
                    // NotSet names of the path-type table.
                    table.Columns.Add(MakeColumnName(section, regularity), typeof(CrossfadeFilterCellData));
                    m_rowColumnSelectionViewModelStore.FindOrCreateColumnSelectionViewModel(section, regularity);
                }
            }
            table.Columns.Add("View", typeof(string));
            table.Columns.Add("Alternation", typeof(int));
            table.Columns.Add("Edit", typeof(RowSelectionViewModel));

            int numRegulars = 0;
            var validRegulars = new List<Tuple<int, int>>();  //tuple of ID, display number

            // Valid regulars are taken from the first enabled section only, hence the break; the
            // later loop looks up the same regular keys in every other enabled section.
            foreach (KeyValuePair<AutoSection, Dictionary<int, CrossfadeSettings>> outer in rowKvp.Value)
            {
                if (serverData.AutoSectionIsEnabled(outer.Key))
                {
                    foreach (KeyValuePair<int, CrossfadeSettings> data in outer.Value)
                    {
                        // For PerBay, regulars whose tile is not a channel tile are dropped. A
                        // regular with no tile id uses 0 as its tile type for this test.
                        if (regularity == AssignerRegularity.PerBay)
                        {
                            int? tileId = ConsoleHardwareConfigStore.GetTileIdFromBayRegular(data.Key);
                            var tileType = tileId == null ? 0 : ConsoleHardwareConfigStore.GetTileTypeFromTileId((int) tileId);
                            if (tileType.IsChannelTileType() == false)
                            {
                                continue;
                            }
                        }
                        var displayNumber = PathNumMapViewModel.Instance.GetDisplayNumber(regularity, data.Key);
                        if (displayNumber != -1)
                        {
                            validRegulars.Add(new Tuple<int, int>(data.Key, displayNumber));
                        }
                    }
                    // Counts every regular in that section, including ones dropped above, so it
                    // only tells whether the section had any entries.
                    numRegulars = outer.Value.Count;
                    break;
                }
            }

            m_tctsRef.TraceEvent(TraceEventType.Verbose, 0,
                $"{diagStr} CreateDetailsTable: Num regulars={numRegulars}  Num valid regulars={validRegulars.Count}");

            // If either count is zero, the table is returned with its columns but no rows.
            if (numRegulars > 0 && validRegulars.Count > 0)
            {
                // Filled in validRegulars order, which lets the section loop below reach each
                // regular's row by the same index before the list is sorted.
                var tupleList = new List<Tuple<int, DataRow>>();

                foreach (var tuple in validRegulars)
                {
                    var row = table.NewRow();
                    var regularType = AutomationPathNamesStore.MakeControlName(regularity, tuple.Item1);
                    row["RegularType"] = regularType;
                    // RegularType holds the control name, and Type holds the path name looked up
                    // from it.
                    row["Type"] = AutomationPathNamesStore.Instance.GetPathNameForControlName(regularType);

                    // store it and it's display number, so we can construct and sort it in a vector-based way.
                    tupleList.Add(new Tuple<int, DataRow>(tuple.Item2, row));
                }

                // Add the data by subsection
                foreach (KeyValuePair<AutoSection, Dictionary<int, CrossfadeSettings>> outer in rowKvp.Value)
                {
                    if (serverData.AutoSectionIsEnabled(outer.Key))
                    {
                        int outerIndex = 0;
                        foreach (var tuple in validRegulars)
                        {
                            // The indexer throws KeyNotFoundException if this section lacks a
                            // regular taken from the first enabled section, so every enabled
                            // section must hold those keys.
                            var cfSettings = outer.Value[tuple.Item1];
                            CrossfadeFilterCellData cell = m_detailsCrossfadeFilterCellDataStore.CreateFilterCellData(regularity, tuple.Item1, outer.Key,
                                cfSettings.StartTime, cfSettings.Duration, cfSettings.SwitchAt, true);
                            // Restoring selection by FilterId keeps cells chosen for edit selected
                            // when the table is rebuilt.
                            cell.IsSelectedForEdit = m_selStateManager.GetSelectionState(cell.FilterId);
                            tupleList[outerIndex].Item2[MakeColumnName(outer.Key, regularity)] = cell;
                            outerIndex++;
                        }
                    }
                } // end foreach (KeyValuePair<AutoSection, Dictionary<int, CrossfadeSettings>> outer in rowKvp.Value)

                // Now sort the list into display order
                if (regularity == AssignerRegularity.PerConsole)
                {
                    tupleList.Sort(CompareByRackPosition);
                }
                else
                {
                    tupleList.Sort(CompareByDisplayNumber);
                }

                foreach (var tuple in tupleList)
                {
                    // Set after sorting, so the alternating banding follows the displayed order.
                    tuple.Item2["Alternation"] = table.Rows.Count & 1;
                    // The display number is mapped back to a regular. When that gives null, the
                    // row's Edit cell stays DBNull and no selection view model is made for it.
                    var regNo = PathNumMapViewer.TheViewer.GetRegular(regularity, tuple.Item1);
                    if (regNo != null)
                    {
                        tuple.Item2["Edit"] =
                            m_rowColumnSelectionViewModelStore.FindOrCreateRowSelectionViewModel(regularity, regNo);
                    }
                    table.Rows.Add(tuple.Item2);
                }
            }

            table.AcceptChanges();

            return table;
        }

        /// <summary>
        /// Orders rows by rack * 16 + element from EffectsRackMap, so rack 0 element 15 (key 15)
        /// sorts before rack 1 element 3 (key 19). This matches rack-then-element order while
        /// element numbers stay below 16.
        /// </summary>
        private static int CompareByRackPosition(Tuple<int, DataRow> first, Tuple<int, DataRow> second)
        {
            int firstRack, firstElement;
            EffectsRackMap.GetRackAndRackElement(first.Item1, out firstRack, out firstElement);
            int secondRack, secondElement;
            EffectsRackMap.GetRackAndRackElement(second.Item1, out secondRack, out secondElement);
            return (firstRack * 16 + firstElement).CompareTo(secondRack * 16 + secondElement);
        }

        /// <summary>
        /// Item1 is the display number, so rows sort in ascending display order.
        /// </summary>
        private static int CompareByDisplayNumber(Tuple<int, DataRow> first, Tuple<int, DataRow> second)
        {
            return first.Item1.CompareTo(second.Item1);
        }

        /// <summary>
        /// Returns true after refreshing every matched cell and accepting changes. It returns false
        /// as soon as an enabled section has no column or no cell; cells already visited stay
        /// updated and AcceptChanges is skipped. Rows are never replaced: new values go into the
        /// cell objects already in them.
        /// </summary>
        public bool UpdatePathTypeDataTable(CrossfadeFilterServerDataCache serverData, ObservableDataTable pathTypeTable)
        {
            string diagStr = DiagStr + "." + ThreadManager.GetCurrentThreadDebugName();

            // Now update the table.
            foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>> currentArgs in 
                serverData.CurrentServerArgs.Settings)
            {
                // Unlike creation, every regularity in the server settings is visited; one that
                // got no row is logged as an error and skipped without failing the update.
                DataRow row = GetRegularityRowFromDataTable(pathTypeTable, currentArgs.Key);
                if (row == null)
                {
                    m_tctsRef.TraceEvent(TraceEventType.Error, 0, $"{diagStr} UpdatePathTypeDataTable No data row defined for {currentArgs}") ;
                    continue;
                }

                foreach (KeyValuePair<AutoSection, Dictionary<int, CrossfadeSettings>> outerArg in currentArgs.Value)
                {
                    AutoSection section = outerArg.Key;
                    // Disabled sections get no column at creation, so they are skipped here too.
                    if (!serverData.AutoSectionIsEnabled(section))
                    {
                        continue;
                    }
                    string columnName = MakeColumnName(section, AssignerRegularity.NotSet);
                    if (!row.Table.Columns.Contains(columnName))
                    {
                        m_tctsRef.TraceEvent(TraceEventType.Verbose, 0,
                            diagStr + " UpdatePathTypeDataTable Data row section " + columnName +
                            " is not a column in the table so aborting...");
                        return false;
                    }
                    // A DBNull or any other non-cell value makes the as-cast yield null.
                    CrossfadeFilterCellData cell = row[columnName] as CrossfadeFilterCellData;
                    if (cell == null)
                    {
                        m_tctsRef.TraceEvent(TraceEventType.Verbose, 0,
                            diagStr + " UpdatePathTypeDataTable  Data row section " + columnName +
                            " is not crossfade cell data so aborting...");
                        return false;
                    }

                    // Recalculate these after the section, below.
                    bool shouldEnable = false;
                    double startTime = 0.0;
                    double duration = 0.0;
                    double switchAt = 0.0;
                    // Uses the same rollup rule as CreateNewPathTypeDataTable, separate maxima
                    // from 0.0 over regulars with a display number, so updated cells match freshly
                    // built ones.
                    foreach (KeyValuePair<int, CrossfadeSettings> innerArg in outerArg.Value)
                    {
                        if (PathNumMapViewModel.Instance.GetDisplayNumber(currentArgs.Key, innerArg.Key) != -1)
                        {
                            shouldEnable = true;
                            if (innerArg.Value.StartTime > startTime)
                            {
                                startTime = innerArg.Value.StartTime;
                            }
                            if (innerArg.Value.Duration > duration)
                            {
                                duration = innerArg.Value.Duration;
                            }
                            if (innerArg.Value.SwitchAt > switchAt)
                            {
                                switchAt = innerArg.Value.SwitchAt;
                            }
                        }
                    }

                    m_tctsRef.TraceEvent(TraceEventType.Verbose, 0,
                        $"{diagStr} UpdatePathTypeDataTable Updated rolled up one [{currentArgs.Key} {section}]");

                    // The existing cell instance is changed in place, so the row keeps the same
                    // object and only its values differ.
                    cell.MyStartTime = startTime;
                    cell.MyDuration = duration;
                    cell.MySwitchAt = switchAt;
                    cell.Enabled = shouldEnable;
                } // end foreach (KeyValuePair<AutoSection, Dictionary<int, CrossfadeSettings>> outerArg in currentArgs.Value)
            } // end foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>> currentArgs in serverData.CurrentServerArgs.Settings)

            pathTypeTable.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Returns the single row whose Type equals the regularity's display name, or null when the
        /// table is null or the match count is not exactly one.
        /// </summary>
        internal DataRow GetRegularityRowFromDataTable(ObservableDataTable fadeTable,
			AssignerRegularity regularity)
        {
            if (fadeTable == null)
            {
                return null;
            }
            // The display name is placed in single quotes inside a DataTable filter expression on
            // the Type column, the column both create methods fill with that name.
            string fadeSelectionList = "Type = '" + AssignerRegularityNamesHelper.FullDisplayName(regularity) + "'";
            m_tctsRef.TraceEvent(TraceEventType.Verbose, 0, 
				DiagStr + " GetRegularityRowFromDataTable Select query=\"" +fadeSelectionList + "\"");
            var results = fadeTable.Select(fadeSelectionList);
            if (results.Length == 1)
            {
				// only one should be returned, because only one regularity
                return results[0];
            }
            m_tctsRef.TraceEvent(TraceEventType.Verbose, 0, 
				$"{DiagStr} GetRegularityRowFromDataTable: table len {results.Length}, so aborting...");
            return null;
        }
    }
}

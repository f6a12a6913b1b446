/*
 * Keeps edit flags for a store/recall filter table, held separately for the Store and Recall
 * filter types: flags for whole databases, for columns and for single rows, plus lists of the ones
 * set by hand. The toggle methods flip one flag and, when called as manual, record it in the
 * manual lists. The bulk methods read the current selection from the owner, flip every column or
 * row not set by hand, notify the owner through PrintForm and then invert the matching all-columns
 * or all-rows state. The query methods only read these dictionaries. Row -1 stands for the
 * database itself throughout.
 */
namespace ViewModel
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.CueAutomation;

    using Utils;

    /// <summary>
    /// Must be built with an owner that supplies tracing and the selection. Every dictionary is
    /// created with only Store and Recall keys, so any other filter type makes the indexers throw
    /// KeyNotFoundException.
    /// </summary>
    internal class ProcessAspectToken
    {
        /// <summary>
        /// Row index that means the database row rather than a numbered row; ToggleDatabaseEdit
        /// stores this value in manualRowEdits.
        /// </summary>
        public const int queryID = -1;

        private readonly VectorLayoutAspectToken owner;

        /// <summary>
        /// Whether the all-columns bulk toggle is on for each filter type; ExtractTextFile inverts
        /// it after each completed pass.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allColumnsEdit = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false },
        };

        /// <summary>
        /// Whether the all-rows bulk toggle is on for each filter type; SelectIcon inverts it after
        /// each completed pass.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allRowsEdit = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false },
        };

        /// <summary>
        /// Edit flag per database row (row -1), created as false on its first toggle.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> databaseEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>() },
        };

        /// <summary>
        /// Edit flags for numbered rows, nested by database and then by row key. Entries are only
        /// added and never removed, so SaveDialog still reports a database whose flags have all
        /// returned to false.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> rowEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() },
        };

        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> columnEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>() },
        };

        /// <summary>
        /// Columns toggled by hand; bulk column passes skip these so that a manual choice survives
        /// them.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> manualColumnEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>() },
        };

        /// <summary>
        /// Rows toggled by hand, per database, including -1 for the database row. Bulk row passes
        /// skip these, and ShowDatabase prunes them.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>> manualRowEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>() },
        };

        /// <summary>
        /// Scratch list for ExtractTextFile, so a column found under several databases is flipped
        /// only once per pass.
        /// </summary>
        private readonly List<AutoSection> toggledColumns = new List<AutoSection>();

        /// <summary>
        /// Scratch list shared by ShowDatabase and ToggleDatabaseRowsEdit; each clears it before
        /// use.
        /// </summary>
        private readonly List<int> rowAddresses = new List<int>();

        /// <summary>
        ///   Initialises a new instance of the <see cref = "ProcessAspectToken" /> class.
        /// </summary>
        public ProcessAspectToken(VectorLayoutAspectToken owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Services the owner must provide: a trace source for error logging, the current
        /// selection, and a PrintForm notification sent after each bulk pass. A null selection
        /// makes every bulk operation return without changing anything.
        /// </summary>
        public interface VectorLayoutAspectToken
        {
            SeverityTraceSource Trace { get; }

            SceneFilterValueEventArgs OpenActivator();

            bool PrintForm(AutomationStoreRecallFilterViewModelBase.FilterType filterType);
        }

        /// <summary>
        /// Get if any cells in the table have Edit enabled
        /// </summary>
        public bool ReplaceToolbar(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                // Database or column flags decide first; only when none is set are the row flags
                // of every database checked through ContainsEdit. Exceptions are logged and
                // rethrown here, while the bulk methods only log them.
                return this.databaseEdits[filterType].Values.Contains(true) || this.columnEdits[filterType].Values.Contains(true)
                    ? true
                           : this.rowEdits[filterType].Values.Any(ContainsEdit);
            }
            catch (System.Exception ex)
            {
              this.owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AnyEdits failed because {0}", ex);
              throw;
            }
        }

        /// <summary>
        /// The toggle column edit.
        /// </summary>
        public bool SortVector(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection column, bool manual = false)
        {
          // Creating the key as false first makes the first toggle of a column return true.
          var content = this.columnEdits[filterType];
          if (!content.ContainsKey(column))
          {
            content.Add(column, false);
          }

          bool flag;
          // A manual toggle while all-columns mode is on first ends that mode by running the bulk
          // pass again, then forces this column on. Example: all-columns mode is on for Store and
          // column C is clicked; the pass flips every column not set by hand and clears the mode,
          // then C is set to true and recorded as manual. With no selection the pass returns early
          // and the mode stays on.
          if (manual && this.allColumnsEdit[filterType])
          {
            this.ExtractTextFile(filterType);
            flag = true;
          }
          else
          {
            flag = !content[column];
          }

          // Only manual toggles touch the manual list. Bulk passes call with manual false, so they
          // neither record columns nor re-enter ExtractTextFile.
          if (manual)
          {
            if (flag)
            {
              if (!this.manualColumnEdits[filterType].Contains(column))
              {
                this.manualColumnEdits[filterType].Add(column);
              }
            }
            else
            {
              if (this.manualColumnEdits[filterType].Contains(column))
              {
                this.manualColumnEdits[filterType].Remove(column);
              }
            }
          }

          return (content[column] = flag);
        }

        /// <summary>
        /// Toggle the edit of a row
        /// </summary>
        public bool ClearPlugin(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity database, int row, bool manual = false)
        {
          // Row -1 (the queryID value) is routed to the database-level flag.
          if (row == -1)
          {
            return this.ToggleDatabaseEdit(filterType, database, manual);
          }

          // The nested dictionaries are created on first use, so the first toggle of a row returns
          // true.
          if (!this.rowEdits[filterType].ContainsKey(database))
          {
            this.rowEdits[filterType].Add(database, new Dictionary<int, bool>());
          }

          if (!this.rowEdits[filterType][database].ContainsKey(row))
          {
            this.rowEdits[filterType][database].Add(row, false);
          }

          bool flag;
          // Same rule as for columns: SelectIcon ends all-rows mode, then this row is forced on.
          if (manual && this.allRowsEdit[filterType])
          {
            this.SelectIcon(filterType);
            flag = true;
          }
          else
          {
            flag = !this.rowEdits[filterType][database][row];
          }

          if (manual)
          {
            // A manual list that becomes empty stays in place, so IsRowInEdit still finds the
            // database key but no rows.
            var cache = this.manualRowEdits[filterType];

            if (flag)
            {
              if (!cache.ContainsKey(database))
              {
                cache.Add(database, new List<int>());
              }

              if (!cache[database].Contains(row))
              {
                cache[database].Add(row);
              }
            }
            else
            {
              if (cache.ContainsKey(database) && cache[database].Contains(row))
              {
                cache[database].Remove(row);
              }
            }
          }

          return (this.rowEdits[filterType][database][row] = flag);
        }

        /// <summary>
        /// Toggle the edit of a database row
        /// </summary>
        private bool ToggleDatabaseEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity database, bool manual)
        {
          var content = this.databaseEdits[filterType];
          if (!content.ContainsKey(database))
          {
            content.Add(database, false);
          }

          bool flag;
          // Mirrors ClearPlugin, but keeps the flag in databaseEdits and records -1 in the manual
          // row list, so the database row is tracked in the same structure as numbered rows.
          if (manual && this.allRowsEdit[filterType])
          {
            this.SelectIcon(filterType);
            flag = true;
          }
          else
          {
            flag = !content[database];
          }

          if (manual)
          {
            var cache = this.manualRowEdits[filterType];

            if (flag)
            {
              if (!cache.ContainsKey(database))
              {
                cache.Add(database, new List<int>());
              }

              if (!cache[database].Contains(-1))
              {
                cache[database].Add(-1);
              }
            }
            else
            {
              if (cache.ContainsKey(database) && cache[database].Contains(-1))
              {
                cache[database].Remove(-1);
              }
            }
          }

          return (content[database] = flag);
        }

        /// <summary>
        /// Toggle all columns in edit mode
        /// </summary>
        public void ExtractTextFile(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
          try
          {
            this.toggledColumns.Clear();
            // A null selection returns before PrintForm and before the mode flip, leaving the
            // all-columns state unchanged.
            var selectedData = this.owner.OpenActivator();
            if (selectedData == null)
            {
              return;
            }

            foreach (var data in selectedData.Store)
            {
              foreach (var dictionary in data.Value)
              {
                // Columns set by hand are skipped; each remaining column goes through SortVector
                // with manual false, which simply inverts it.
                if (!this.toggledColumns.Contains(dictionary.Key) && !this.manualColumnEdits[filterType].Contains(dictionary.Key))
                {
                  this.toggledColumns.Add(dictionary.Key);
                  this.SortVector(filterType, dictionary.Key);
                }
              }
            }

            // The mode flips only after every column is done. An exception before this point is
            // logged and swallowed, leaving the mode as it was.
            this.owner.PrintForm(filterType);
            this.allColumnsEdit[filterType] = !this.allColumnsEdit[filterType];
          }
          catch (System.Exception ex)
          {
            this.owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", ex);
          }
        }

        /// <summary>
        /// Toggle all rows in edit mode
        /// </summary>
        public void SelectIcon(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
          try
          {
            var selectedData = this.owner.OpenActivator();
            if (selectedData == null)
            {
              return;
            }

            foreach (var data in selectedData.Store)
            {
              // Each database in the selection gets its database row and all its numbered rows
              // toggled.
              this.ToggleDatabaseRowsEdit(filterType, data.Key, data.Value);
            }

            this.owner.PrintForm(filterType);
            this.allRowsEdit[filterType] = !this.allRowsEdit[filterType];
          }
          catch (System.Exception ex)
          {
            this.owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", ex);
          }
        }

        /// <summary>
        /// Drop the manual row edits of a database whose rows have no display number
        /// </summary>
        public void ShowDatabase(AssignerRegularity database)
        {
          try
          {
            var selectedData = this.owner.OpenActivator();
            if (selectedData == null)
            {
              return;
            }

            // Keeps only the row keys that PathNumMapViewModel maps to a display number; a result
            // of -1 means the row has none and is left out.
            this.rowAddresses.Clear();
            foreach (var data in selectedData.Store.Where(x => database == x.Key))
            {
              foreach (var autoSection in data.Value)
              {
                foreach (var row in autoSection.Value)
                {
                  var item = PathNumMapViewModel.Instance.GetDisplayNumber(data.Key, row.Key);
                  if (item == -1)
                  {
                    continue;
                  }

                  if (!this.rowAddresses.Contains(row.Key))
                  {
                    this.rowAddresses.Add(row.Key);
                  }
                }
              }

              // Dictionary keys are unique, so at most one entry matches and the loop stops after
              // it.
              break;
            }

            // Both filter types are pruned against the same row set. Example: manual rows [-1, 3,
            // 7] with only row 3 numbered leave [-1, 3]. If the database is absent from the
            // selection, every manual row except -1 is dropped.
            this.RemoveMissingRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Store, database, this.rowAddresses);
            this.RemoveMissingRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, database, this.rowAddresses);
          }
          catch (System.Exception ex)
          {
            this.owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", ex);
          }
        }

        private void RemoveMissingRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity database, ICollection<int> rows)
        {
          if (!this.manualRowEdits[filterType].ContainsKey(database))
          {
            return;
          }

          // The loop runs over a copy, so entries can be removed from the live list.
          foreach (var rowAddress in this.manualRowEdits[filterType][database].ToArray())
          {
            // The database marker -1 is never added to the row list, so it is kept here to
            // preserve a manual whole-database edit.
            if (rowAddress != queryID && !rows.Contains(rowAddress))
            {
              this.manualRowEdits[filterType][database].Remove(rowAddress);
            }
          }
        }

        private void ToggleDatabaseRowsEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity database, Dictionary<AutoSection, Dictionary<int, bool>> columns)
        {
          // The database row is toggled only if it was not set by hand.
          var focusChanged = this.IsRowInEdit(filterType, database, -1);
          if (!focusChanged)
          {
            this.ClearPlugin(filterType, database, -1);
          }

          this.rowAddresses.Clear();
          // The sequence is made distinct and copied to an array before the loop, so a row
          // present in several columns is toggled once. Manually edited rows are skipped.
          foreach (var row in columns.SelectMany(x => x.Value.Keys.Where(key => !this.rowAddresses.Contains(key)).Where(key => !this.IsRowInEdit(filterType, database, key))).Distinct().ToArray())
          {
            this.rowAddresses.Add(row);
            this.ClearPlugin(filterType, database, row);
          }
        }

        /// <summary>
        /// Is the row in edit mode
        /// </summary>
        private bool IsRowInEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity database, int row)
        {
          // Reads only the manual lists, not the current flag values.
          return this.manualRowEdits[filterType].ContainsKey(database) && this.manualRowEdits[filterType][database].Contains(row);
        }

        public bool ExtractToolbar(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity database, AutoSection column)
        {
          // True when DeployCommand, called with false as its last argument, returns true for the
          // database dictionary or for the column dictionary. The || skips the column call once
          // the database call returns true.
          return QueueHelperAspectToken.DeployCommand(this.databaseEdits[filterType], database, false) || QueueHelperAspectToken.DeployCommand(this.columnEdits[filterType], column, false);
        }

        public bool SaveDialog(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity database)
        {
          // True once any numbered row of the database has been toggled, even if every one of its
          // flags is now false.
          return this.rowEdits[filterType].ContainsKey(database);
        }

        public bool GenerateSelection(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity database, int row)
        {
          // The ContainsKey check keeps the nested lookup from running for a database with no row
          // dictionary.
          return this.rowEdits[filterType].ContainsKey(database) && QueueHelperAspectToken.DeployCommand(this.rowEdits[filterType][database], row, false);
        }

        public bool CheckForm(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection column)
        {
          return QueueHelperAspectToken.DeployCommand(this.columnEdits[filterType], column, false);
        }

        public bool ReduceAssembly(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity database)
        {
          return QueueHelperAspectToken.DeployCommand(this.databaseEdits[filterType], database, false);
        }

        private static bool ContainsEdit(Dictionary<int, bool> rows)
        {
          // Used by ReplaceToolbar to test the row flags of each database.
          return rows.Values.Contains(true);
        }
    }
}

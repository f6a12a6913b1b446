/*
 * Hands out one selection view model per row key and per column key, creating each on first
 * request and reusing it after that, and tracks which of them are selected for edit. The lookup,
 * toggle, reset and clear methods read and write both dictionaries under one shared lock. After
 * they change selection, DoPostSelectionProcessing recomputes AnyRowColumnIsSelected under the
 * lock and then raises RowOrColumnSelectionChanged with no lock held.
 * GetFilterUpdateItemsForSelectedRowsColumns turns the current selection into a list of
 * FilterUpdateItem values with no duplicates. It does this by crossing selected columns with rows,
 * and selected rows with columns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.DisplayUtils;

namespace PRIRORA.ViewModel.CueAutomation
{
    public class RowColumnSelectionViewModelStore
    {
        /// <summary>
        /// Each trace message from this store starts with _contextStr, so messages from different
        /// instances can be told apart in one log.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("RowColumnSelectionViewModelStore", SourceLevels.Information);
        private readonly string _contextStr;
        /// <summary>
        /// Guards both dictionaries. DoPostSelectionProcessing also takes it, because the counting
        /// properties take no lock of their own.
        /// </summary>
        private readonly object _syncObject = new object();
        /// <summary>
        /// Keyed by row number, regularity and AutoSection.NotSet. A null row number is a valid key
        /// and is distinct from every number.
        /// </summary>
        private readonly Dictionary<FilterUpdateItem, RowSelectionViewModel> _rowVmsByRegularityAndRegularAssigner = new Dictionary<FilterUpdateItem, RowSelectionViewModel>();
        /// <summary>
        /// The first part of the key is always null here, so there is at most one column per
        /// regularity and section pair.
        /// </summary>
        private readonly Dictionary<FilterUpdateItem, ColumnSelectionViewModel> _columnVmsByRegularityAndSection = new Dictionary<FilterUpdateItem, ColumnSelectionViewModel>();
        /// <summary>
        /// Raised after a toggle that found its key, and after ClearAll, ResetAllSelectionStates
        /// and both toggle-all methods. It fires even when no selection actually changed.
        /// </summary>
        public event EventHandler RowOrColumnSelectionChanged;

        public RowColumnSelectionViewModelStore(string contextStr) { _contextStr = contextStr; }

        /// <summary>
        /// Set only in DoPostSelectionProcessing. Setting IsSelectedForEdit on a view model
        /// directly is not reflected here until one of this store's selection methods runs.
        /// </summary>
        public bool AnyRowColumnIsSelected { get; private set; }

        /// <summary>
        /// Counts every column view model created since the last ClearAll, whether it is selected
        /// or not.
        /// </summary>
        public int CurColumnCount
        {
            get { return _columnVmsByRegularityAndSection.Count; }
        }
        /// <summary>
        /// Only checks that the key is present. The instance passed in is the one that is flipped,
        /// not the value found in the dictionary.
        /// </summary>
        public void ToggleRowVmSelectionState(RowSelectionViewModel vm)
        {
            // Carries the result out of the lock so that post-processing and the event run only
            // after the lock is released.
            bool bDidSomething = false;
            lock (_syncObject)
            {
                // This key must match the key used by FindOrCreateRowSelectionViewModel: row
                // number, regularity and AutoSection.NotSet. A view model that is not in the store is
                // left unchanged and raises no event.
                var key = new FilterUpdateItem(vm.Regular, vm.Regularity, AutoSection.NotSet);
                if (_rowVmsByRegularityAndRegularAssigner.TryGetValue(key, out var value))
                {
                    vm.IsSelectedForEdit = !vm.IsSelectedForEdit;
                    bDidSomething = true;
                }
            }

            if (bDidSomething)
                DoPostSelectionProcessing();
        }

        public void ToggleColumnVmSelectionState(ColumnSelectionViewModel vm)
        {
            bool bDidSomething = false;
            lock (_syncObject)
            {
                // The row number is null here to match the key built by
                // FindOrCreateColumnSelectionViewModel.
                var key = new FilterUpdateItem(null, vm.Regularity, vm.Section);
                if (_columnVmsByRegularityAndSection.TryGetValue(key, out var value))
                {
                    vm.IsSelectedForEdit = !vm.IsSelectedForEdit;
                    bDidSomething = true;
                }
            }

            if (bDidSomething)
                DoPostSelectionProcessing();
        }

        /// <summary>
        /// This takes the lock again to read both dictionaries, after the caller has released it.
        /// </summary>
        private void DoPostSelectionProcessing()
        {
            lock (_syncObject)
            {
                // Example: no selected rows and one selected column gives 0 > 0 false, then 1 > 0
                // true, so the flag is true.
                this.AnyRowColumnIsSelected = NumSelectedRows > 0 || NumSelectedColumns > 0;
            }
            RowOrColumnSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Repeated calls with the same regularity and row number return the same instance. A new
        /// instance starts unselected, because the backing field defaults to false.
        /// </summary>
        public RowSelectionViewModel FindOrCreateRowSelectionViewModel(
            AssignerRegularity regularity,
            int? regular)
        {
            lock (_syncObject)
            {
                var key = new FilterUpdateItem(regular, regularity, AutoSection.NotSet);
                Trace.TraceEvent(TraceEventType.Verbose, _contextStr + " FindOrCreateRowSelectionViewModel " + key);
                if (!_rowVmsByRegularityAndRegularAssigner.TryGetValue(key, out var rowSelectionViewModel))
                {
                    rowSelectionViewModel = new RowSelectionViewModel(regularity, regular);
                    _rowVmsByRegularityAndRegularAssigner.Add(key, rowSelectionViewModel);
                }

                return rowSelectionViewModel;
            }
        }

        /// <summary>
        /// When regularity is omitted it defaults to PerConsole, which
        /// GetFilterUpdateItemsForSelectedRowsColumns treats as a column spanning the rows that
        /// have no row number.
        /// </summary>
        public ColumnSelectionViewModel FindOrCreateColumnSelectionViewModel(AutoSection section, AssignerRegularity regularity = AssignerRegularity.PerConsole)
        {
            lock (_syncObject)
            {
                var key = new FilterUpdateItem(null, regularity, section);
                Trace.TraceEvent(TraceEventType.Verbose, _contextStr + " FindOrCreateColumnSelectionViewModel " + key);
                if (!_columnVmsByRegularityAndSection.TryGetValue(key, out var columnSelectionViewModel))
                {
                    columnSelectionViewModel = new ColumnSelectionViewModel(section, regularity);
                    _columnVmsByRegularityAndSection.Add(key, columnSelectionViewModel);
                }

                return columnSelectionViewModel;
            }
        }

        /// <summary>
        /// Returns null when the string cannot be parsed, and also when no column exists yet for
        /// that section and regularity. Only the parse failure is logged. This lookup takes the
        /// lock.
        /// </summary>
        public ColumnSelectionViewModel GetColumnVmFromSectionRegularityInfoStr(string sectRegInfoStr)
        {
            Trace.TraceEvent(TraceEventType.Verbose, _contextStr + " GetColumnVmFromSectionRegularityInfoStr " + sectRegInfoStr);
            // On success this builds the same key shape as FindOrCreateColumnSelectionViewModel,
            // with a null row number, so the lookup can match.
            if (CrossFadeTimersDataTableUtils.TryGetSectionAndRegularityFromInfoStr(sectRegInfoStr, out var section, out var regularityFromInfoStr))
            {
                var key = new FilterUpdateItem(null, regularityFromInfoStr, section);
                lock (_syncObject)
                {
                    if (_columnVmsByRegularityAndSection.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, _contextStr + " GetColumnVmFromSectionRegularityInfoStr failed for info str: " + sectRegInfoStr);
            }

            return null;
        }

        /// <summary>
        /// Instances handed out earlier keep their own state, but toggles no longer find their
        /// keys. Toggling one of them afterwards does nothing and raises no event.
        /// AnyRowColumnIsSelected ends up false.
        /// </summary>
        public void ClearAll()
        {
            lock (_syncObject)
            {
                _rowVmsByRegularityAndRegularAssigner.Clear();
                _columnVmsByRegularityAndSection.Clear();
            }

            DoPostSelectionProcessing();
        }

        public IReadOnlyList<FilterUpdateItem> GetFilterUpdateItemsForSelectedRowsColumns()
        {
            // A set, so items reached from both a column and a row collapse into one, using
            // FilterUpdateItem's own equality.
            var filterUpdateItems = new HashSet<FilterUpdateItem>();
            lock (_syncObject)
            {
                foreach (var selectedColumnVm in _columnVmsByRegularityAndSection.Values.Where(x => x.IsSelectedForEdit))
                {
                    // Example: a selected PerConsole column for section S, plus rows of
                    // regularities A and B that have no row number, gives (null, A, S) and (null,
                    // B, S). The rows are used whether or not they are selected.
                    if (selectedColumnVm.Regularity == AssignerRegularity.PerConsole)
                    {
                        // Get the regularities of all rows without a regular value
                        foreach (var regularAssigner in _rowVmsByRegularityAndRegularAssigner.Values.Where(x => !x.Regular.HasValue).Select(x => x.Regularity))
                        {
                            filterUpdateItems.Add(new FilterUpdateItem(null, regularAssigner, selectedColumnVm.Section));
                        }
                    }
                    else
                    {
                        // else: create and push FilterUpdateItem with the column regularity and null
                        FilterUpdateItem fui = new FilterUpdateItem(null, selectedColumnVm.Regularity, selectedColumnVm.Section);
                        // Example: a selected column of regularity R and section S gives the
                        // single item (null, R, S).
                        filterUpdateItems.Add(fui);
                    }
                }

                // For each row vm
                foreach (var rowVm in _rowVmsByRegularityAndRegularAssigner.Values.Where(x => x.IsSelectedForEdit))
                {
                    // A row with no row number is crossed with every PerConsole column, selected
                    // or not. Regularity A with column sections S1 and S2 gives (null, A, S1) and
                    // (null, A, S2).
                    if (!rowVm.Regular.HasValue)
                    {
                        foreach (var column in _columnVmsByRegularityAndSection.Values
                                     .Where(x => x.Regularity == AssignerRegularity.PerConsole))
                        {
                            // create an FUI with the row regularity and the column section and no channel
                            filterUpdateItems.Add(new FilterUpdateItem(null, rowVm.Regularity, column.Section));
                        }
                    }
                    else
                    {
                        // A numbered row is crossed only with columns of its own regularity,
                        // whether or not those columns are selected.
                        foreach (var maskedColumn in _columnVmsByRegularityAndSection.Values.Where(x => x.Regularity == rowVm.Regularity))
                        {
                            FilterUpdateItem fui = new FilterUpdateItem(null, rowVm.Regularity, maskedColumn.Section);
                            // Columns are processed first, so a selected column of the same
                            // regularity and section has already added (null, R, S). In that case
                            // the per-row item (5, R, S) for row 5 is not added.
                            if (!filterUpdateItems.Contains(fui))
                            {
                                filterUpdateItems.Add(new FilterUpdateItem(rowVm.Regular, rowVm.Regularity, maskedColumn.Section));
                            }
                        }
                    }
                }
            }

            Trace.TraceEvent(TraceEventType.Verbose, $"{_contextStr} GetFilterUpdateItemsForSelectedRowsColumns returning {filterUpdateItems.Count} items");
            // Copies the set into a new list. The order follows set enumeration, which is not
            // sorted.
            return filterUpdateItems.ToList();
        }

        /// <summary>
        /// Keeps every view model in the store and only deselects it. The event is raised even if
        /// nothing was selected.
        /// </summary>
        public void ResetAllSelectionStates()
        {
            lock (_syncObject)
            {
                foreach (var vm in _columnVmsByRegularityAndSection.Values)
                {
                    vm.IsSelectedForEdit = false;
                }

                foreach (var vm in _rowVmsByRegularityAndRegularAssigner.Values)
                {
                    vm.IsSelectedForEdit = false;
                }
            }

            DoPostSelectionProcessing();
        }

        /// <summary>
        /// PerConsole selects every row regardless of regularity. Any other value selects only rows
        /// of that regularity.
        /// </summary>
        public void ToggleAllRowsState(AssignerRegularity regularity)
        {
            lock (_syncObject)
            {
                // ToList takes one snapshot, so All and the loop below see the same rows.
                var vms = regularity != AssignerRegularity.PerConsole
                        ? _rowVmsByRegularityAndRegularAssigner.Values.Where(x => x.Regularity == regularity).ToList()
                        : _rowVmsByRegularityAndRegularAssigner.Values.ToList()
                    ;

                // If every row is selected, all become deselected. Otherwise all become selected.
                // Example: with 3 rows of which 2 are selected, All is false, so all 3 become
                // selected. With no rows, All is true and nothing changes.
                var isSelectedForEdit = vms.All(x => x.IsSelectedForEdit);
                foreach (var vm in vms)
                {
                    vm.IsSelectedForEdit = !isSelectedForEdit;
                }
            }

            DoPostSelectionProcessing();
        }

        /// <summary>
        /// Same rule as ToggleAllRowsState, applied to columns: PerConsole means every column, and
        /// otherwise only columns of that regularity. All selected means deselect all, otherwise
        /// select all.
        /// </summary>
        public void ToggleAllColumnsState(AssignerRegularity regularity)
        {
            lock (_syncObject)
            {
                var vms = regularity != AssignerRegularity.PerConsole
                        ? _columnVmsByRegularityAndSection.Values.Where(x => x.Regularity == regularity).ToList()
                        : _columnVmsByRegularityAndSection.Values.ToList()
                    ;

                var isSelectedForEdit = vms.All(x => x.IsSelectedForEdit);
                foreach (var vm in vms)
                {
                    vm.IsSelectedForEdit = !isSelectedForEdit;
                }
            }

            DoPostSelectionProcessing();
        }

        /// <summary>
        /// Reads the dictionary without locking, so callers must hold _syncObject, as
        /// DoPostSelectionProcessing does.
        /// </summary>
        private int NumSelectedRows
        {
            get => _rowVmsByRegularityAndRegularAssigner.Values.Count(x => x.IsSelectedForEdit);
        }
        private int NumSelectedColumns
        {
            get => _columnVmsByRegularityAndSection.Values.Count(x => x.IsSelectedForEdit);
        }
    }

    /// <summary>
    /// Base for row and column view models. It holds the selection flag and reports changes to it.
    /// </summary>
    public class SelectionViewModel : PRIRORA.UIFramework.ViewModel
    {
        private bool _isSelectedForEdit;

        public bool IsSelectedForEdit
        {
            get => _isSelectedForEdit;
            set
            {
                // Assigning the current value raises no PropertyChanged. In a toggle-all that
                // selects everything, only the items that were unselected notify.
                if (value == _isSelectedForEdit)
                    return;

                _isSelectedForEdit = value;
                this.OnPropertyChanged(nameof(IsSelectedForEdit));
            }
        }
    }

    public class ColumnSelectionViewModel : SelectionViewModel
    {
        private readonly AutoSection _section;
        private readonly AssignerRegularity _regularity;
        private readonly string _sectionDisplayName;

        public ColumnSelectionViewModel(AutoSection section, AssignerRegularity regularity)
        {
            _section = section;
            _sectionDisplayName = AutoSectionNamesHelper.FullDisplayName(section);
            _regularity = regularity;
        }

        public AutoSection Section => _section;
        public AssignerRegularity Regularity => _regularity;

        public string SectionDisplayName => _sectionDisplayName;

        /// <summary>
        /// Requires the exact same runtime type, then compares section and regularity.
        /// </summary>
        public bool Equals(ColumnSelectionViewModel other)
        {
            if (ReferenceEquals(other, null)) return false;

            if (other.GetType() != this.GetType()) return false;

            return Section.Equals(other.Section) && Regularity.Equals(other.Regularity);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
                return true;

            return Equals(obj as ColumnSelectionViewModel);
        }

        /// <summary>
        /// Only the section is hashed. Equal columns always share a section, so the hash is
        /// consistent with Equals, but columns that differ only in regularity share a hash.
        /// </summary>
        public override int GetHashCode() => (int)Section;

        public override string ToString()
        {
            return Section.ToString();
        }
    }

    public class RowSelectionViewModel : SelectionViewModel
    {
        private readonly AssignerRegularity _regularity;
        private readonly int? _regular;
        public RowSelectionViewModel(AssignerRegularity regularity, int? regular)
        {
            _regularity = regularity;
            _regular = regular;
        }

        public AssignerRegularity Regularity => _regularity;

        public int? Regular => _regular;
        public bool Equals(RowSelectionViewModel other)
        {
            if (ReferenceEquals(other, null)) return false;

            if (other.GetType() != this.GetType()) return false;

            // Nullable equality treats two null row numbers as equal, and treats null as different
            // from any number.
            return Regularity.Equals(other.Regularity) && Regular.Equals(other.Regular);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
                return true;

            return Equals(obj as RowSelectionViewModel);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: a regularity with value 2 and row number 5 gives 2 << 10 = 2048, then
                // 2048 ^ 5 = 2053. A null row number counts as 0, so it hashes like 0 but is still
                // unequal under Equals.
                var hash = (int)Regularity << 10;
                hash = hash ^ Regular.GetValueOrDefault();
                return hash;
            }
        }

        public override string ToString()
        {
            return Regularity.ToString() + " " + Regular.ToString();
        }
    }
}

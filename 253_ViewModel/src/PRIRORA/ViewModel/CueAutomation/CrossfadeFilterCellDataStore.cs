/*
 * Holds the view models for crossfade timing cells: a column header wrapper, a per-cell data
 * object and a store that tracks the live cells. Callers create cells through
 * CrossfadeFilterCellDataStore.CreateFilterCellData, which builds a CrossfadeFilterCellData and
 * registers it in a dictionary keyed by its FilterUpdateItem; a key that is already present is
 * logged as an error and not added. The store subscribes to the selection state manager's
 * SelectionChanged event in its constructor. On each event it sets or toggles IsSelectedForEdit on
 * every registered, enabled cell whose key appears in the event's ItemStates. Each cell keeps its
 * numeric timings and their formatted text in step through property setters that raise change
 * notifications for the text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ViewModel;
using System.ComponentModel;

namespace PRIRORA.ViewModel.CueAutomation
{
    public class ColumnHeaderViewModel
    {
        private readonly ColumnSelectionViewModel _selViewModel ;
        private readonly FadeTimersEditor _editor ;


        public ColumnHeaderViewModel(ColumnSelectionViewModel selViewModel, FadeTimersEditor editor)
        {
            _selViewModel = selViewModel ;
            _editor = editor ;
        }

        public ColumnSelectionViewModel SelViewModel => _selViewModel ;
        /// <summary>
        /// Falls back to "?" when no selection view model was supplied, so the header always has
        /// text to show.
        /// </summary>
        public string HeaderName => SelViewModel == null ? "?" : SelViewModel.SectionDisplayName ;

        public FadeTimersEditor Editor => _editor ;
    }
    public class CrossfadeFilterCellData : SelectionViewModel
    {
        private readonly FilterUpdateItem _filterId;
        private readonly FadeTimersEditor _editor ;
        private readonly bool _isDetailsView;
        private readonly FilterValidity _validityChecker;

        /// <summary>
        /// Shared by all instances: each constructor takes the current value as its id and then
        /// increments it, so the first cell gets 1. The id is read only by ToString, for tracing.
        /// </summary>
        private static int s_instanceCount = 1 ;
        private readonly int _myInstanceId;

        public CrossfadeFilterCellData(AssignerRegularity regularity,int? regular, AutoSection autoSection, double startTime,
                              double duration, double switchAt, FadeTimersEditor editor)
        {
            _myInstanceId = s_instanceCount++ ;
            _filterId = new FilterUpdateItem(regular, regularity, autoSection);
            _editor = editor;
            // Section reads _filterId, so this call has to come after _filterId is assigned on the
            // line above.
            _validityChecker = global::ViewModel.AutomationDataTableHelper.IsSectionValid(Section);
            // A cell whose section has no valid time at all is treated as a details view, and that
            // forces Enabled to read false whatever flag is stored.
            _isDetailsView = !_validityChecker.AnyTimeValid;
            _myStartTime = startTime ;
            _myDuration = duration ;
            _mySwitchAt = switchAt ;
            // The backing text fields are set directly here rather than through the Text
            // properties, so construction raises no change notifications.
            _myStartTimeText = _myStartTime.GetFormattedString() ;
            _myDurationText = _myDuration.GetFormattedString() ;
            _mySwitchAtText = _mySwitchAt.GetFormattedString() ;
        }

        public FilterUpdateItem FilterId => _filterId;

        public FadeTimersEditor Editor => _editor;

        public AssignerRegularity Regularity => FilterId.Regularity ;
        public AutoSection Section => FilterId.Section ;

        public int? Regular => FilterId.RawRegular ;

        /// <summary>
        /// A null Regular marks a path-type cell. Any value, including -1, makes it a path-instance
        /// cell.
        /// </summary>
        public bool IsPathTypeCell => !Regular.HasValue ;

        public bool IsPathInstanceCell => Regular.HasValue ;

        private double _myStartTime;
        private double _myDuration;
        private double _mySwitchAt;
        private bool _enabled;

        private string _myStartTimeText;
        private string _myDurationText ;
        private string _mySwitchAtText;

        /// <summary>
        /// The numeric setters reformat the value and assign it through the matching Text property.
        /// That raises the change for the text property only, never for the numeric one.
        /// </summary>
        public double MyStartTime
        {
            get { return _myStartTime; }
            set
            {
                _myStartTime = value;
                StartTimeText = _myStartTime.GetFormattedString() ;
            }
        }

        public double MyDuration
        {
            get { return _myDuration; }
            set
            {
                _myDuration = value;
                DurationText = _myDuration.GetFormattedString() ;
            }
        }

        public double MySwitchAt
        {
            get { return _mySwitchAt; }
            set
            {
                _mySwitchAt = value;
                SwitchAtText = _mySwitchAt.GetFormattedString() ;
            }
        }

        /// <summary>
        /// The text setters store the string as given and do not parse it back, so setting text
        /// directly leaves the numeric field unchanged.
        /// </summary>
        public string StartTimeText
        {
            get { return _myStartTimeText; }
            set
            {
                _myStartTimeText = value;
                OnPropertyChanged("StartTimeText");
            }
        }

        public string DurationText
        {
            get { return _myDurationText; }
            set
            {
                _myDurationText = value;
                OnPropertyChanged("DurationText");
            }
        }

        public string SwitchAtText
        {
            get { return _mySwitchAtText; }
            set
            {
                _mySwitchAtText = value;
                OnPropertyChanged("SwitchAtText");
            }
        }

        public bool Enabled
        {
            // The getter gates the stored flag on the details view. The setter compares against
            // the stored flag, so in a details view, setting true still stores it and notifies,
            // yet Enabled keeps reading false.
            get { return !_isDetailsView && _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        public bool StartTimeValid => _validityChecker.StartTimeValid;
        public bool DurationValid => _validityChecker.DurationValid;
        public bool SwitchAtValid => _validityChecker.SwitchAtValid;

        public string Description
        {
            get
            {
                // For example, Regular = 3 gives "<regularity name> 3 / <section name>". A null or
                // -1 Regular leaves the number out.
                var text = Regularity.FullDisplayName();
                if (Regular.HasValue && Regular != -1)
                {
                    text += $" {Regular}";
                }
                text += " / " + Section.FullDisplayName();

                return text;
            }
        }

        public override string ToString()
        {
            return
                $"{Regularity} {Regular} {Section} Enabled={Enabled} Start={_myStartTime} Dur={_myDuration} Sw@={_mySwitchAt} [{_myStartTimeText} {_myDurationText} {_mySwitchAtText}] {IsSelectedForEdit} {_myInstanceId}";
        }
    }

    /// <summary>
    /// Owns the set of live cells for one editor, in either the details or the path-type mode, and
    /// routes selection changes from the selection state manager to them.
    /// </summary>
    public class CrossfadeFilterCellDataStore
    {
        private static readonly SeverityTraceSource MyTrace = new SeverityTraceSource("CrossfadeFilterCellDataStore", SourceLevels.Information) ;
        private readonly FadeTimersCellSelectionStateManager _selStateManager;
        /// <summary>
        /// Every member that reads or writes this dictionary locks on the dictionary object itself.
        /// Uniqueness of cells depends on FilterUpdateItem equality.
        /// </summary>
        private readonly Dictionary<FilterUpdateItem, CrossfadeFilterCellData> _activeCellData = new Dictionary<FilterUpdateItem, CrossfadeFilterCellData>() ;
        private readonly FadeTimersEditor _editor;
        private readonly bool _isDetails;

        public CrossfadeFilterCellDataStore(FadeTimersCellSelectionStateManager selStateManager,FadeTimersEditor fadeTimersEditor, bool isDetails)
      {
          _isDetails = isDetails;
          _selStateManager = selStateManager;
          _editor = fadeTimersEditor;
          // Subscribing here means a cell receives selection events from the moment it is
          // registered.
          _selStateManager.SelectionChanged += SelStateManagerOnSelectionChanged ;
      }

        /// <summary>
        /// Tags trace lines with the manager's diagnostic string plus the mode, for example
        /// "&lt;manager&gt;.Details".
        /// </summary>
        private string DiagStr => _selStateManager.DiagStr + (_isDetails ? ".Details" : ".PathType" ) ;

        public CrossfadeFilterCellData CreateFilterCellData(AssignerRegularity regularity,int? regular, AutoSection autoSection,double startTime,
            double duration, double switchAt, bool enabled)
        {
            // Enabled is applied through the initializer after the constructor has worked out
            // details-view status, so for a details-view cell it still reads false.
            var filterCellData = new CrossfadeFilterCellData(regularity, regular, autoSection, startTime, duration, switchAt, _editor) {Enabled = enabled};
          RegisterCellData(filterCellData);
          return filterCellData;
      }

        private void RegisterCellData(CrossfadeFilterCellData cellData)
        {
            lock (_activeCellData)
            {
                // TryGetGeneratorForFilter takes the same lock again. Monitor locks are reentrant,
                // so this nested acquire on the same thread does not block.
                var metaData = TryGetGeneratorForFilter(cellData.FilterId);
                if (metaData == null)
                {
                    MyTrace.TraceEvent(TraceEventType.Verbose, DiagStr + " RegisterCellData adding " + cellData);
                    _activeCellData.Add(cellData.FilterId, cellData);
                }
                else
                {
                    // On a duplicate key, the cell already registered stays in place. The new cell
                    // is still returned to the caller but never receives selection updates.
                    MyTrace.TraceEvent(TraceEventType.Error, DiagStr + " RegisterCellData failed for " + cellData);
                }
            }
        }

        /// <summary>
        /// Returns the registered cell for the key, or null when none is registered.
        /// </summary>
        internal CrossfadeFilterCellData TryGetGeneratorForFilter(FilterUpdateItem filterId)
        {
            lock (_activeCellData)
            {
                CrossfadeFilterCellData val;
                if ( _activeCellData.TryGetValue(filterId, out val))
                {
                    return val ;
                }
                    
                return null ;
            }
        }

        internal List<CrossfadeFilterCellData> GetCellDataFor(AutoSection section, AssignerRegularity regularity)
        {
            lock (_activeCellData)
            {
                // The result is copied into a list while the lock is held, so callers can
                // enumerate it after the lock is released.
                return
                    _activeCellData.Values.Where(x => x.Section == section && x.Regularity == regularity)
                        .ToList();
            }
        }
        internal List<FilterUpdateItem> GetFilterIdsFor(AutoSection section, AssignerRegularity regularity)
        {
            // Relies on GetCellDataFor for locking. The projection runs over the copied list.
            return GetCellDataFor(section, regularity)
                        .Select(x => x.FilterId)
                        .ToList();
        }

        public void DeRegisterAllFilterCellData(string traceContext)
        {
            lock (_activeCellData)
            {
                MyTrace.TraceEvent(TraceEventType.Verbose,traceContext + " DeRegisterAllCellData for count=" + _activeCellData.Count);
                // Cells still held elsewhere stay usable, but they no longer receive selection
                // changes and their keys can be registered again.
                _activeCellData.Clear();
            }
        }

        private void SelStateManagerOnSelectionChanged(object sender, FilterSelectionChangedEventArgs args)
        {
            lock (_activeCellData)
            {
                CrossfadeFilterCellDataStore.MyTrace.TraceEvent(TraceEventType.Verbose, DiagStr + " SelStateManagerOnSelectionChanged called: " + _activeCellData.Count) ;
                // The event is raised by the manager and handled under the store lock. Registered
                // cells that are absent from ItemStates keep their current selection.
                foreach (var value in _activeCellData.Values)
                {
                    EditType editType;
                    if ( args.ItemStates.TryGetValue (value.FilterId, out editType) )
                    {
                        ApplyNewSelState(value, editType) ;
                    }
                }
            }
        }

        private void ApplyNewSelState(CrossfadeFilterCellData cell, EditType newEditState)
        {
            CrossfadeFilterCellDataStore.MyTrace.TraceEvent(TraceEventType.Verbose, string.Format("{0} ApplyNewSelState called with {1} {2}", DiagStr,cell,newEditState));
            // Disabled cells, which include every details-view cell, ignore selection changes
            // entirely.
            if (!cell.Enabled)
            {
                return ;
            }
            
            // Toggle flips the current selection. Any other value selects only when it is Set: Set
            // gives true, and every other non-Toggle value gives false.
            if (newEditState == EditType.Toggle)
            {
                cell.IsSelectedForEdit = !cell.IsSelectedForEdit;
            }
            else
            {
                cell.IsSelectedForEdit = newEditState == EditType.Set;
            }
        }

        public void Show()
        {
            lock (_activeCellData)
            {
                // Writes the count and each cell's ToString to the console, under the lock so the
                // list is stable while printing.
                Console.WriteLine(DiagStr + " Registered items: " + _activeCellData.Count);
                foreach (var value in _activeCellData.Values)
                {
                    Console.WriteLine($"{value}");
                }
            }
        }
    }
}

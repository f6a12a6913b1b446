namespace PRIRORA.ViewModel.CueAutomation
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The automation screen's cross-fade filter (written from its callers: 253's FadeTimersViewModel
    /// and FadeTimersEditor, 110's fade timers view base and header converter): the assigner control of
    /// the audio server's "Default Crossfade Filter" or "Selected Cue Crossfade Filter" display. It keeps
    /// the filter the server shows in a server data cache, builds the path type table and the expanded
    /// row's details table from it, and sends the editor's cell edits back with its update mode.
    /// </summary>
    public class AutomationCrossfadeFilterViewModel : AssignerControlViewModel
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AutomationCrossfadeFilterViewModel", SourceLevels.Information);

        private readonly string m_name;
        private readonly FadeTimersCellSelectionStateManager m_selectionStateManager;
        private readonly RowColumnSelectionViewModelStore m_rowColumnSelectionViewModelStore;
        private readonly CrossFadeTimersDataTableUtils m_dataTableUtils;
        private FilterUpdateMode m_filterUpdateMode = FilterUpdateMode.EditSingle;
        private ObservableDataTable m_pathTypeTable;
        private ObservableDataTable m_detailsTable;
        private string m_expandedRowName;
        private AssignerRegularity m_expandedRowRegularity = AssignerRegularity.NotSet;

        /// <summary>Makes the filter named "Default" or "Scene" for the given automation modifiers.</summary>
        public AutomationCrossfadeFilterViewModel(string name, IReportsAutomationModifiers automationModifierReporter)
        {
            m_name = name;
            m_selectionStateManager = new FadeTimersCellSelectionStateManager(name);
            m_rowColumnSelectionViewModelStore = new RowColumnSelectionViewModelStore(name);
            Editor = new FadeTimersEditor(this, m_selectionStateManager, m_rowColumnSelectionViewModelStore, automationModifierReporter);
            Editor.PathTypeCellStore = new CrossfadeFilterCellDataStore(m_selectionStateManager, Editor, false);
            Editor.DetailsCellStore = new CrossfadeFilterCellDataStore(m_selectionStateManager, Editor, true);
            m_dataTableUtils = new CrossFadeTimersDataTableUtils(s_trace, name, Editor.PathTypeCellStore, Editor.DetailsCellStore,
                                                                 m_rowColumnSelectionViewModelStore, m_selectionStateManager);
            new FadeTimersDiagCommands(m_selectionStateManager, Editor, Editor.PathTypeCellStore, Editor.DetailsCellStore);
        }

        /// <summary>Gets the editor of this filter's cells.</summary>
        public FadeTimersEditor Editor { get; }

        /// <summary>Gets the latest filter the server sent.</summary>
        public CrossfadeFilterServerDataCache ServerDataCache { get; } = new CrossfadeFilterServerDataCache();

        /// <summary>Gets or sets how an edit is applied (selected cue, its group or all cues).</summary>
        public FilterUpdateMode FilterUpdateMode
        {
            get { return m_filterUpdateMode; }
            set
            {
                if (m_filterUpdateMode != value)
                {
                    m_filterUpdateMode = value;
                    OnPropertyChanged(nameof(FilterUpdateMode));
                }
            }
        }

        /// <summary>Gets the table of path types (one row per regularity, one cell per section).</summary>
        public ObservableDataTable PathTypeTable
        {
            get { return m_pathTypeTable; }
            private set
            {
                m_pathTypeTable = value;
                OnPropertyChanged(nameof(PathTypeTable));
            }
        }

        /// <summary>Gets the table of the expanded row's paths.</summary>
        public ObservableDataTable DetailsTable
        {
            get { return m_detailsTable; }
            private set
            {
                m_detailsTable = value;
                OnPropertyChanged(nameof(DetailsTable));
            }
        }

        /// <summary>Gets the name of the expanded path type row.</summary>
        public string ExpandedRowName => m_expandedRowName;

        /// <summary>Gets the regularity of the expanded path type row.</summary>
        public AssignerRegularity ExpandedRowRegularity => m_expandedRowRegularity;

        /// <summary>Expands the path type row of that name and builds its details table.</summary>
        public void SetExpandedRowName(string rowName)
        {
            m_expandedRowName = rowName;
            m_expandedRowRegularity = AssignerRegularity.NotSet;
            foreach (var regularity in ServerDataCache.AllRegularities())
            {
                if (AssignerRegularityNamesHelper.FullDisplayName(regularity) == rowName)
                {
                    m_expandedRowRegularity = regularity;
                }
            }

            OnPropertyChanged(nameof(ExpandedRowName));
            OnPropertyChanged(nameof(ExpandedRowRegularity));
            RebuildDetailsTable();
        }

        /// <summary>Gets the column header of a path type column ("section regularity").</summary>
        public ColumnHeaderViewModel GetColumnHeaderVmBySectionAndRegularityNames(string headerName)
        {
            return new ColumnHeaderViewModel(m_rowColumnSelectionViewModelStore.GetColumnVmFromSectionRegularityInfoStr(headerName), Editor);
        }

        /// <summary>Sends the edited cells' settings to the server's filter, with this filter's update mode.</summary>
        public void DeployVectorAndAddCommand(List<ItemAndSettings> itemAndSettingsList)
        {
            s_trace.TraceEvent(TraceEventType.Information, $"{m_name} sending {itemAndSettingsList.Count} cross-fade settings, {FilterUpdateMode}");
            EventAssignerControl?.Send(new SetCrossfadeFilterValueEventArgs(itemAndSettingsList, FilterUpdateMode));
        }

        /// <summary>The server's filter arrives: the cache takes it, and the tables follow.</summary>
        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            var args = valueEventArgs as CrossfadeFilterValueEventArgs;
            if (args != null)
            {
                UpdateUI(() => SetServerArgs(args));
            }
        }

        private void SetServerArgs(CrossfadeFilterValueEventArgs args)
        {
            ServerDataCache.SetNewDataArgs(args);
            // A new table is made when the server asks for it or when rows or columns came or went;
            // otherwise the rolled-up cells are updated in place.
            if (m_pathTypeTable == null || args.RefreshDataTable || ServerDataCache.RegularityCountChanged || ServerDataCache.SectionCountChanged
                || !m_dataTableUtils.UpdatePathTypeDataTable(ServerDataCache, m_pathTypeTable))
            {
                m_selectionStateManager.RebuildSectionDictionary(ServerDataCache.AllAutoSections(), ServerDataCache.AllRegularities());
                PathTypeTable = m_dataTableUtils.CreateNewPathTypeDataTable(ServerDataCache);
            }

            RebuildDetailsTable();
        }

        private void RebuildDetailsTable()
        {
            if (m_expandedRowRegularity != AssignerRegularity.NotSet && ServerDataCache.CurrentServerArgs != null)
            {
                DetailsTable = m_dataTableUtils.CreateNewPathDetailsDataTable(m_expandedRowRegularity, ServerDataCache);
            }
        }
    }
}

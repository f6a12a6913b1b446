namespace PRIRORA.ViewModel.CueAutomation
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;

    /// <summary>
    /// The automation screen's store/recall filter (written from its callers: 109's automation view
    /// model and store/recall filter panel): the filter's update mode, which the screen's mode keys set
    /// and cycle, with change notification. The global and the selected cue's filter derive from it.
    /// </summary>
    public abstract class AutomationStoreRecallFilterViewModelBase : ViewModel
    {
        private FilterUpdateMode m_filterUpdateMode = FilterUpdateMode.EditSingle;

        /// <summary>Which half of the store/recall filter is shown.</summary>
        public enum FilterType
        {
            Store,
            Recall
        }

        /// <summary>Gets or sets how a filter edit is applied (single scene, group or all).</summary>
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
    }
}

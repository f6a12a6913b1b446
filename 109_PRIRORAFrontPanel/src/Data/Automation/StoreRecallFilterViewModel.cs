using System;
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.CueAutomation;

namespace PRIRORA.FrontPanel.Data.Automation
{
    /// <summary>
    /// The automation screen's store/recall filter panel (written from its callers: the automation
    /// view model and its left-out filter grid view). Its root buttons "StoreFilterSelected" and
    /// "RecallFilterSelected" select it; in global mode it shows the global filter, in scene mode the
    /// selected cue's filter.
    /// </summary>
    public class StoreRecallFilterViewModel : SelectablePanelViewModel
    {
        private AutomationStoreRecallFilterViewModelBase m_filterViewModel;
        private IReportsCueListSelected m_selectedCueReporter;

        public StoreRecallFilterViewModel()
        {
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "StoreFilterSelected", StoreSelected = new LedSwitchAssignerControlViewModel() },
                { "RecallFilterSelected", RecallSelected = new LedSwitchAssignerControlViewModel() }
            };
            SetGlobalMode();
        }

        public LedSwitchAssignerControlViewModel StoreSelected { get; }

        public LedSwitchAssignerControlViewModel RecallSelected { get; }

        /// <summary>The filter shown: the global one or the selected cue's.</summary>
        public AutomationStoreRecallFilterViewModelBase FilterViewModel
        {
            get { return m_filterViewModel; }
            private set
            {
                m_filterViewModel = value;
                OnPropertyChanged(nameof(FilterViewModel));
                OnPropertyChanged(nameof(IsGlobal));
            }
        }

        public bool IsGlobal => FilterViewModel == AutomationGlobalFilterViewModel.Instance;

        public IReportsAutomationModifiers AutomationModifierReporter { get; set; }

        /// <summary>The selected cue's filter is the one shown in scene mode, so a new cue is told on.</summary>
        public IReportsCueListSelected SelectedCueReporter
        {
            get { return m_selectedCueReporter; }
            set
            {
                if (m_selectedCueReporter != null)
                {
                    m_selectedCueReporter.SelectedCueChanged -= SelectedCueChanged;
                }

                m_selectedCueReporter = value;

                if (m_selectedCueReporter != null)
                {
                    m_selectedCueReporter.SelectedCueChanged += SelectedCueChanged;
                }

                OnPropertyChanged(nameof(SelectedCueReporter));
            }
        }

        public void SetGlobalMode()
        {
            FilterViewModel = AutomationGlobalFilterViewModel.Instance;
        }

        public void SetSceneMode()
        {
            FilterViewModel = AutomationSceneFilterViewModel.Instance;
        }

        /// <summary>Whether cells can be edited follows the edit mode, so the shown filter is told again.</summary>
        public void EditModeEnabledChanged()
        {
            OnPropertyChanged(nameof(FilterViewModel));
        }

        private void SelectedCueChanged(object sender, EventArgs e)
        {
            if (!IsGlobal)
            {
                OnPropertyChanged(nameof(FilterViewModel));
            }
        }
    }
}

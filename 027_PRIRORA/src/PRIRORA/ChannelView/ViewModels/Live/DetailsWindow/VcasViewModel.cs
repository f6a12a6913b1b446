/*
 * Provides a selectable panel holding a fixed-size collection of numbered VCA entries, sized
 * either by the caller or by the PerVca maximum, and loads its scoped children into a given
 * assigner scope.
 */
using System.Linq;
using System.Collections.ObjectModel;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    public class VcasViewModel : SelectablePanelViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Each constructor sets this before the shared setup runs, because that setup reads it to
        /// size the collection.
        /// </summary>
        private readonly int m_VcasPerPage;
        private LedSwitchAssignerControlViewModel m_SelectedLedSwitch;
        private ObservableCollection<VcaDetailsViewModel> m_VcaDetails;

        public VcasViewModel()
        {
            // Without an explicit count, the entry count is the value AssignerRegularityHelper.Max
            // returns for PerVca.
            m_VcasPerPage = AssignerRegularityHelper.Max(AssignerRegularity.PerVca);
            RegisterLedSelectedNotificationAndAddChildren();
        }

        public VcasViewModel(int count)
        {
            m_VcasPerPage = count;
            RegisterLedSelectedNotificationAndAddChildren();
        }

        public LedSwitchAssignerControlViewModel Selected
        {
            get { return m_SelectedLedSwitch; }
            private set { m_SelectedLedSwitch = value; }
        }

        public ObservableCollection<VcaDetailsViewModel> Vcas
        {
            get { return m_VcaDetails; }
            private set { m_VcaDetails = value; }
        }

        private void RegisterLedSelectedNotificationAndAddChildren()
        {
            SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>{{ "VcasSelected", Selected = new LedSwitchAssignerControlViewModel() }};

            // Entries are numbered 1 to m_VcasPerPage; a count of 0 gives an empty collection, and
            // a negative count makes Enumerable.Range throw ArgumentOutOfRangeException.
            AddChildren(Vcas = new ObservableCollection<VcaDetailsViewModel>(
                            from num in Enumerable.Range(1, m_VcasPerPage)
                            select new VcaDetailsViewModel { Number = num }));
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Hands the scope unchanged to the container's LoadAllScopedChildren.
            LoadAllScopedChildren(assignerScope);
        }
    }
}

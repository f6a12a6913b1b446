/*
 * Backs a small-screen panel that shows a paged VCA view, built with 36, beside a mute groups
 * view, with one selection LED control. The constructor registers that LED under "VcaMgSelected"
 * and adds both views as children. Load then binds every scoped child inside one per-console scope
 * at regular 1, index 0.
 */
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Data
{
    public class SSVcaMgVm : SelectablePanelViewModel
    {
        private LedSwitchAssignerControlViewModel _panelSelect;
        private PagedVcasViewModel _vcasVm;
        private MuteGroupsViewModel _muteGroupVm;

        public SSVcaMgVm()
        {
            // Load reads this field to build its scope, so changing it here changes where all
            // children bind.
            m_rootRegularity = NetworkTypes.AssignerRegularity.PerConsole;
            SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                {"VcaMgSelected", PanelSelect = new LedSwitchAssignerControlViewModel()}
            };

            AddChildren(VcasVm = new PagedVcasViewModel(36),
                        MuteGroupVm = new MuteGroupsViewModel());
        }

        public LedSwitchAssignerControlViewModel PanelSelect
        {
            get { return _panelSelect; }
            private set { _panelSelect = value; }
        }

        public PagedVcasViewModel VcasVm
        {
            get { return _vcasVm; }
            private set { _vcasVm = value; }
        }

        public MuteGroupsViewModel MuteGroupVm
        {
            get { return _muteGroupVm; }
            private set { _muteGroupVm = value; }
        }

        public override void Load()
        {
            base.Load();

            // The using block disposes the scope only after every child has loaded inside it.
            using (var d = new AssignerScope {Regularity = m_rootRegularity, Regular = 1, Index = 0})
            {
                LoadAllScopedChildren(d);
            }
        }
    }
}

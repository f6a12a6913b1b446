/*
 * Combines the paged VCA list and the mute groups into one selectable details panel. Both children
 * are created in the constructor and loaded into one shared per-console scope in Load, and
 * selecting the panel clears the path presets' highlights.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Channel;
using PRIRORA.ViewModel.Presets;
using System.Collections.Generic;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    public class MgsVcasViewModel : SelectablePanelViewModel
    {
        private readonly PathPresetsViewModel m_PathPresets;
        private readonly LedSwitchAssignerControlViewModel m_SelectedLedSwitch;
        private readonly PagedVcasViewModel m_Vcas;
        private readonly MuteGroupsViewModel m_MuteGroups;

        public MgsVcasViewModel(PathPresetsViewModel presets)
        {
            m_PathPresets = presets;
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>{{ "MGVCASelected", m_SelectedLedSwitch = new LedSwitchAssignerControlViewModel()}};
            // VcasPerPage, 36, is passed as the paged list's count, so the panel holds 36 VCA
            // entries numbered 1 to 36.
            AddChildren(m_Vcas = new PagedVcasViewModel(PagedVcasViewModel.VcasPerPage),
                        m_MuteGroups = new MuteGroupsViewModel());

            Selected.BoolLedStateChanged += HandleSelectedBoolLedStateChanged;
        }

        public LedSwitchAssignerControlViewModel Selected
        {
            get { return m_SelectedLedSwitch; }
        }

        public PagedVcasViewModel Vcas
        {
            get { return m_Vcas; }
        }

        public MuteGroupsViewModel MuteGroups
        {
            get { return m_MuteGroups; }
        }

        private void HandleSelectedBoolLedStateChanged(object sender, EventArgs e)
        {
            // Reacts only when the switch turns on; turning it off changes nothing.
            if (!Selected.BoolLedState)
                return;

            // Clear selection hilights
            m_PathPresets.SetAvailableSection(PresetUISection.WholePath, "");
        }

        public override void Load()
        {
            base.Load();

            using (var assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 1,
                Index = 0,
                NamePrefix = "",
            })
            {
                // Both children load into the same scope, Vcas first, each applying its own naming
                // inside its LoadInScope.
                Vcas.LoadInScope(assignerScope);
                MuteGroups.LoadInScope(assignerScope);
            }
        }
    }
}

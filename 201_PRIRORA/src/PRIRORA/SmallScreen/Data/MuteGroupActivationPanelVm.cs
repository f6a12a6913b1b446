/*
 * Holds one recall switch per mute group plus a panel-select switch. The group count is read once
 * at construction from the PerMuteGroup regularity, and LoadInScope binds every switch under the
 * same name, "MuteGroupRecall", telling them apart by a 1-based index.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SmallScreen.Data
{
    public class MuteGroupActivationPanelVm : SelectablePanelViewModel, ILoadsInAssignerScope
    {
        private readonly int m_muteGroupMaxCount;
        private LedSwitchAssignerControlViewModel m_panelSelectLed;
        private LedSwitchAssignerControlViewModel[] m_muteGroups;

        public MuteGroupActivationPanelVm()
        {
            // Fixes the array length, and so the number of switches bound, when the panel is
            // constructed.
            m_muteGroupMaxCount = AssignerRegularity.PerMuteGroup.Max();

            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>() { { "MuteGroupsViewSelected", PanelSelect = new LedSwitchAssignerControlViewModel() } };

            MuteGroups = new LedSwitchAssignerControlViewModel[m_muteGroupMaxCount];

            for (int i = 0; i < MuteGroups.Length; i++) { MuteGroups[i] = new LedSwitchAssignerControlViewModel(); }

            AddChildren(MuteGroups.AsEnumerable());
        }

        public LedSwitchAssignerControlViewModel PanelSelect
        {
            get => m_panelSelectLed;
            private set => m_panelSelectLed = value;
        }

        public LedSwitchAssignerControlViewModel[] MuteGroups
        {
            get => m_muteGroups;
            set => m_muteGroups = value;
        }

        #region IAssignable

        public void LoadInScope(AssignerScope assignerScope)
        {
            for (int i = 1; i <= MuteGroups.Length; i++)
            {
                // A new scope is built from the caller's for each group and disposed after one
                // binding, and only that new scope's Index is set; slot 0 binds at index 1.
                using (AssignerScope muteGroupActivationScope = new AssignerScope(assignerScope))
                {
                    muteGroupActivationScope.Index = i;
                    MuteGroups[i - 1].BuildAssignerControl(muteGroupActivationScope, "MuteGroupRecall");
                }
            }
        }
        #endregion
    }
}

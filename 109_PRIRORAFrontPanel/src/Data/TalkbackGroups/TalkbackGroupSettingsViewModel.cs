/*
 * Holds the assign switch, name, assigned paths list and input switch for one talkback group. On
 * Load it binds each to its assigner name inside a per-talkback-group scope keyed by the group
 * number passed to the constructor.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Data.TalkbackGroups {
    public class TalkbackGroupSettingsViewModel : ContainerViewModel
    {   
        /// <summary>
        /// The group number, used as the scope's Regular so each instance binds to its own group's
        /// values.
        /// </summary>
        private readonly int m_regular;
        
        public TalkbackGroupSettingsViewModel(int regular)
        {
            m_regular = regular;
            // Registered as children so the container handles them along with itself.
            AddChildren(
                GroupAssign = new LedSwitchAssignerControlViewModel(),
                GroupName = new StringAssignerControlViewModel(),
                GroupAssignedPaths = new TalkbackGroupAssignedPathsViewModel(),
                GroupIn = new LedSwitchAssignerControlViewModel()
            );
        }
        
        public LedSwitchAssignerControlViewModel GroupAssign { get; }

        public StringAssignerControlViewModel GroupName { get; }

        public TalkbackGroupAssignedPathsViewModel GroupAssignedPaths { get; }
        
        public LedSwitchAssignerControlViewModel GroupIn { get; }

        public override void Load() {
            // The base container loads first, before these controls are bound.
            base.Load();
            using (var scope = new AssignerScope() {
                Regularity = AssignerRegularity.PerTalkbackGroup,
                Regular = m_regular
            }) {
                // Every control in the dictionary is bound under the same per-talkback-group scope
                // and group number.
                scope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        {GroupAssign, "TalkbackGroupingAssign"},
                        {GroupName, "TalkbackGroupName"},
                        {GroupAssignedPaths, "TalkbackGroupAssignedPaths"},
                        {GroupIn, "TalkbackGroupIn"},
                    }
                );
            }
        }
    }
}

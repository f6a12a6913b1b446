/*
 * Creates one settings view model per talkback group number and a console-wide on-screen LED
 * control. When that LED goes off, each group whose assign switch is lit is sent off.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Data.TalkbackGroups {
    public class TalkbackGroupsViewModel : ContainerViewModel
    {
        public List<TalkbackGroupSettingsViewModel> TalkbackGroups { get; }
        public LedAssignerControlViewModel UiOnScreen { get; }

        public TalkbackGroupsViewModel()
        {
            TalkbackGroups = new List<TalkbackGroupSettingsViewModel>();
            // One child per regular the helper yields for PerTalkbackGroup: four regulars would
            // give four children, in that order.
            foreach (int regular in AssignerRegularityHelper.AllRegulars(
                AssignerRegularity.PerTalkbackGroup))
            {
                TalkbackGroups.Add(new TalkbackGroupSettingsViewModel(regular));
            }
            AddChildren(TalkbackGroups);
            AddChildren(UiOnScreen = new LedAssignerControlViewModel());
            UiOnScreen.BoolLedStateChanged += UiOnScreenOnBoolStateChanged;
        }

        private void UiOnScreenOnBoolStateChanged(object sender, System.EventArgs eventArgs) {
            // Only the off state acts; turning the LED on changes no group.
            if (!UiOnScreen.BoolLedState) {
                foreach (var group in TalkbackGroups) {
                    // Groups whose assign LED is already off are skipped, so no redundant off is
                    // sent.
                    if (group.GroupAssign.BoolLedState) {
                        group.GroupAssign.SendOff();
                    }
                }
            }
        }

        public override void Load() {
            base.Load();
            // The visibility value is console-wide, so it is bound with PerConsole and regular 0
            // rather than per group.
            using (var scope = new AssignerScope() {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 0
            }) {
                scope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        {UiOnScreen, "TalkbackGroupUiIsVisible"},
                    }
                );
            }
        }
    }
}

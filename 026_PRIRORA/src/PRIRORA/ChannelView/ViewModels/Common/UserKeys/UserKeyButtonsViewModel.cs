using System;
using System.Linq;

namespace PRIRORA.ChannelView.ViewModels.Common.UserKeys
{
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework;
    using GraphicsAssignerLib.SoftKeys;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The user key buttons sub view model.
    /// </summary>
    public class UserKeyButtonsViewModel : SelectablePanelViewModel, ILoadsInAssignerScope
    {
        private const string scopePrefix = "ChannelViewUserButton.";

        private const AssignerRegularity userKeyRegularity = AssignerRegularity.PerSoftKey;

        private const int userKeyRegular = 0;

        private SoftKeyLedSwitchAndLabelAssignerControlViewModel[] userKeyButtons;

        /// <summary>
        /// Initialise with all of the user key buttons on initialisation
        /// </summary>
        public UserKeyButtonsViewModel()
        {
            // One button per user key slot, so the array length follows the slot count; zero slots
            // gives an empty array and nothing is loaded.
            UserKeyButtons = new SoftKeyLedSwitchAndLabelAssignerControlViewModel[SoftKeyGroupIdUtils.SoftKeySlotIndices[SoftKeyGroupId.ChannelViewUserKeys].Count];
            for (int i = 0; i < UserKeyButtons.Length; i++)
                UserKeyButtons[i] = new SoftKeyLedSwitchAndLabelAssignerControlViewModel();
            // Buttons are registered as children once here; replacing the array through the setter
            // later does not register the new buttons.
            AddChildren(UserKeyButtons.AsEnumerable<SoftKeyLedSwitchAndLabelAssignerControlViewModel>());
        }

        /// <summary>
        /// The assigner control view models for all of the soft key buttons
        /// </summary>
        public SoftKeyLedSwitchAndLabelAssignerControlViewModel[] UserKeyButtons
        {
            get
            {
                return userKeyButtons;
            }

            set
            {
                userKeyButtons = value;
            }
        }

        /// <summary>
        /// Load the items that this panel covers into the assigner
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The extended scope is disposed when the loop ends, so every button must be loaded
            // inside this block.
            using (AssignerScope newScope = assignerScope.Extend(scopePrefix))
            {
                newScope.Regularity = AssignerRegularity.PerSoftKey;
                newScope.Regular = userKeyRegular;
                for (int index = 1; index <= UserKeyButtons.Length; index++)
                {
                    newScope.Index = index;
                    // Assigner indices are one-based while the array is zero-based, so slot index
                    // N maps to array element N - 1; for three slots, indices 1, 2, 3 load
                    // elements 0, 1, 2.
                    UserKeyButtons[index - 1].LoadInScope(newScope);
                }
            }
        }
    }
}

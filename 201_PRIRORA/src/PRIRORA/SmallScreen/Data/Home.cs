/*
 * Builds the small screen's home panel, which groups a channel-select switch, six favourite
 * switches, an automation view model and three sub-panels for mute groups, keypad buttons and user
 * buttons. The constructor creates them and adds all but the panel-select switch as children.
 * LoadInScope binds them inside a scope the caller supplies: automation loads on its own, the
 * three sub-panels get the caller's scope, and the switches bind under "Select." and "Favourite."
 * extensions of a "Home." extension. LoadSelectionComponents separately forwards a selection scope
 * to each child that is itself a selectable panel.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.Data.PathDetails;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.CueAutomation;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SmallScreen.Data
{
    public class Home : SelectablePanelViewModel, ILoadsInAssignerScope
    {
        private LedSwitchAssignerControlViewModel m_panelSelectorEvent;
        private LedSwitchAssignerControlViewModel m_favoriteChannel;
        private LedSwitchAssignerControlViewModel m_goToFavoriteChannel;
        private LedSwitchAssignerControlViewModel m_favoriteKeypadButtons;
        private LedSwitchAssignerControlViewModel m_favoriteUserButtons;
        private LedSwitchAssignerControlViewModel m_favoriteMuteGroups;
        private LedSwitchAssignerControlViewModel m_selectChannel;
        private LedSwitchAssignerControlViewModel m_favoriteAutomation;
        private SmallAutomationViewModel m_automation;
        private UserButtonsViewModel m_userButtons;
        private KeypadButtonsViewModel m_keypadButtons;
        private MuteGroupActivationPanelVm m_muteGroupActivationPanel;

        public Home()
        {
            // The panel-select switch is stored in SelectableViewControls under "HomeSelected" and
            // kept out of the children list.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel> { { "HomeSelected", PanelSelect = new LedSwitchAssignerControlViewModel() } };

            AddChildren(SelectChannel = new LedSwitchAssignerControlViewModel(),
                        Automation = new SmallAutomationViewModel(true),
                        UserButtons = new UserButtonsViewModel(), 
                        KeypadButtons = new KeypadButtonsViewModel(),
                        MuteGroupActivationPanel = new MuteGroupActivationPanelVm(),
                        GotoFavourite = new LedSwitchAssignerControlViewModel(),
                        FavouriteChannel = new LedSwitchAssignerControlViewModel(),
                        FavouriteKeypadButtons = new LedSwitchAssignerControlViewModel(),
                        FavouriteUserButtons = new LedSwitchAssignerControlViewModel(),
                        FavouriteMuteGroups = new LedSwitchAssignerControlViewModel(),
                        FavouriteAutomation = new LedSwitchAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel PanelSelect
        {
            get => m_panelSelectorEvent;
            private set => m_panelSelectorEvent = value;
        }

        /// <summary>
        /// Evaluated afresh on each read, in the order the children were added; of the children
        /// created here, KeypadButtons and MuteGroupActivationPanel are selectable panels.
        /// </summary>
        public IEnumerable<SelectablePanelViewModel> SelectablePanelViewModels => Children.OfType<SelectablePanelViewModel>();

        public LedSwitchAssignerControlViewModel SelectChannel
        {
            get => m_selectChannel;
            private set => m_selectChannel = value;
        }

        public LedSwitchAssignerControlViewModel GotoFavourite
        {
            get => m_goToFavoriteChannel;
            private set => m_goToFavoriteChannel = value;
        }

        public LedSwitchAssignerControlViewModel FavouriteChannel
        {
            get => m_favoriteChannel;
            private set => m_favoriteChannel = value;
        }

        public LedSwitchAssignerControlViewModel FavouriteKeypadButtons
        {
            get => m_favoriteKeypadButtons;
            private set => m_favoriteKeypadButtons = value;
        }

        public LedSwitchAssignerControlViewModel FavouriteUserButtons
        {
            get => m_favoriteUserButtons;
            private set => m_favoriteUserButtons = value;
        }

        public LedSwitchAssignerControlViewModel FavouriteMuteGroups
        {
            get => m_favoriteMuteGroups;
            private set => m_favoriteMuteGroups = value;
        }

        public LedSwitchAssignerControlViewModel FavouriteAutomation
        {
            get => m_favoriteAutomation;
            private set => m_favoriteAutomation = value;
        }

        /// <summary>
        /// These four setters are public; LoadInScope reads the properties at call time, whereas
        /// SelectablePanelViewModels walks Children.
        /// </summary>
        public SmallAutomationViewModel Automation
        {
            get => m_automation;
            set => m_automation = value;
        }

        public UserButtonsViewModel UserButtons
        {
            get => m_userButtons;
            set => m_userButtons = value;
        }

        public KeypadButtonsViewModel KeypadButtons
        {
            get => m_keypadButtons;
            set => m_keypadButtons = value;
        }

        public MuteGroupActivationPanelVm MuteGroupActivationPanel
        {
            get => m_muteGroupActivationPanel;
            set => m_muteGroupActivationPanel = value;
        }

        #region ILoadsInAssignerScope implementation

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Automation is loaded through its own Load and is not handed the caller's assigner
            // scope.
            Automation.Load();

            // The three sub-panels are given the caller's scope itself, before the "Home."
            // extension is made below.
            assignerScope.Load(MuteGroupActivationPanel, KeypadButtons, UserButtons);

            // The two switch groups bind in separate extensions of the "Home." scope, so the name
            // "Channel" is used once under "Select." and once under "Favourite." for two different
            // switches.
            using (AssignerScope homeAssignerScope = assignerScope.Extend("Home."))
            {
                using (AssignerScope selectAssignerScope = homeAssignerScope.Extend("Select."))
                {
                    selectAssignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>() { { SelectChannel, "Channel" } });
                }

                using (AssignerScope favouriteAssignerScope = homeAssignerScope.Extend("Favourite."))
                {
                    // GotoFavourite binds as "Go"; the other five use their property names with
                    // the "Favourite" word dropped.
                    favouriteAssignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>() { { GotoFavourite, "Go" },
                                                                                                                    { FavouriteChannel, "Channel" },
                                                                                                                    { FavouriteKeypadButtons, "KeypadButtons" },
                                                                                                                    { FavouriteUserButtons, "UserButtons" },
                                                                                                                    { FavouriteMuteGroups, "MuteGroups" },
                                                                                                                    { FavouriteAutomation, "Automation" }});
                }
            }
        }

        #endregion

        /// <summary>
        /// Hands the same scope to every selectable child in turn; Home's own PanelSelect is not
        /// bound by this method, and with no selectable children the loop does nothing.
        /// </summary>
        public void LoadSelectionComponents(AssignerScope selectablePanelAssignerScope)
        {
            foreach (SelectablePanelViewModel assignerControlViewModel in SelectablePanelViewModels)
            {
                assignerControlViewModel.LoadSelectionComponents(selectablePanelAssignerScope);
            }
        }
    }
}

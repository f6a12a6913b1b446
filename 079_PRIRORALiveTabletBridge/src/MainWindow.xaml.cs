/*
 * Builds the tablet bridge's root view model and a window that drops invalid key presses. The root
 * creates the strip, path-processing, screen-query and layer-menu child view models, plus four
 * regularity selector collections, all under one instance prefix. The selector collections call
 * back into OnNewAuxAssignment, OnNewScreenQueryed and OnChooseInitialAuxSelection. These pass the
 * chosen mix to the layer menu's strip assigner and keep the mix name and bank buttons current.
 * The AdminMode, UserLayerMode, MixMenuActive and FollowsSmallScreen flags decide which branches
 * run, and their setters update the layer button, the layer menu and the follow target. Load must
 * run after construction to create the cue list control behind the current cue text.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.TabletBridge;
using PRIRORA.UIFramework.Assigner;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static PRIRORA.LiveTabletBridge.MVVM.ScreenQueryionControl;

namespace PRIRORA.LiveTabletBridge
{
    public class LiveTabletRootVm : BaseRootViewModel
    {
        /// <summary>
        /// Owns the instance prefix shared by every child view model and assigner name built here,
        /// so it is created before any of them.
        /// </summary>
        private readonly LiveTabletBridgeGroupCreator m_groupCreator;
        /// <summary>
        /// Stays null until Load runs, which is why RefreshCurrentSceneDisplayText reaches it
        /// through a null-conditional.
        /// </summary>
        private ViewModel.CueAutomation.CueListDetailsAssignerControl m_cueListDetailsAssignerControl;

        /// <summary>
        /// Passed to the group creator at construction and switched between selected-path sources
        /// by OnFollowSmallScreenChanged.
        /// </summary>
        private TabletSelectedPathBlock m_tabletSelectionPathBlock;

        private string m_currentCueDisplayName;
        private bool m_isInFadersView;
        private bool m_isInPathProcessingView;
        private bool m_channelsFirst;
        private bool m_userLayerMode;
        private bool m_displayAsQueryMode;
        private bool m_showLayerButton;
        private bool m_mixMenuActive;
        private string m_currentMixSelectionName;
        private bool m_adminMode;
        private bool m_followsSmallScreen;
        /// <summary>
        /// Filled once in the constructor and only read through GetSupportedFeaturesAsString.
        /// </summary>
        private List<string> m_supportedFeatures = new List<string>();

        public ObservableCollection<TabletRegularityButtonVmCollection> RegularitySelectors { get; private set; }
        public StripsViewModel StripsVm { get; private set; }
        public MVVM.LayerMenu LayerMenuVM { get; private set; }
        public MVVM.PathProcessing.PathProcessingRootVm PathProcessingVm { get; private set; }
        public MVVM.ScreenQuery.ScreenQueryPageVm ScreenQueryPage { get; private set; }

        public String CurrentCueDisplayName
        {
            get => m_currentCueDisplayName;
            // Raises a change on every set; RefreshCurrentSceneDisplayText compares before
            // assigning to avoid redundant notifications.
            set
            {
                m_currentCueDisplayName = value;
                OnPropertyChanged("CurrentCueDisplayName");
            }
        }

        public bool IsInFadersView
        {
            get => m_isInFadersView;
            set
            {
                if (m_isInFadersView != value)
                {
                    m_isInFadersView = value;
                    OnPropertyChanged("IsInFadersView");
                }
            }
        }

        public bool IsInPathProcessingView
        {
            get => m_isInPathProcessingView;
            set
            {
                if (m_isInPathProcessingView != value)
                {
                    m_isInPathProcessingView = value;
                    OnPropertyChanged("IsInPathProcessingView");
                }
            }
        }

        public bool ChannelsFirst
        {
            get => m_channelsFirst;
            private set
            {
                if (Equals(value, m_channelsFirst)) return;
                m_channelsFirst = value;
                OnPropertyChanged("ChannelsFirst");
            }
        }

        public bool UserLayerMode
        {
            get => m_userLayerMode;
            // The two modes are kept as exact opposites: turning user layers on turns query
            // display off, and the reverse. The layer button is recomputed because it depends on
            // this flag.
            private set
            {
                if (Equals(value, m_userLayerMode)) return;
                m_userLayerMode = value;
                DisplayAsQueryMode = !m_userLayerMode;
                OnPropertyChanged("UserLayerMode");
                UpdateLayerMenuButton();
            }
        }

        public bool DisplayAsQueryMode
        {
            get => m_displayAsQueryMode;
            private set
            {
                if (Equals(value, m_displayAsQueryMode)) return;
                m_displayAsQueryMode = value;
                OnPropertyChanged("DisplayAsQueryMode");
            }
        }

        public bool ShowLayerButton
        {
            get => m_showLayerButton;
            private set
            {
                if (Equals(value, m_showLayerButton)) return;
                m_showLayerButton = value;
                OnPropertyChanged("ShowLayerButton");
            }
        }

        public bool MixMenuActive
        {
            get => m_mixMenuActive;
            // Besides notifying, this pushes the new state into the layer menu, so LayerMenuVM
            // must already exist; the constructor creates it before any caller can reach this
            // setter.
            private set
            {
                if (Equals(value, m_mixMenuActive)) return;
                m_mixMenuActive = value;
                OnPropertyChanged("MixMenuActive");
                UpdateLayerMenuButton();
                LayerMenuVM.UpdateMixMenuState(m_mixMenuActive);
            }
        }

        public string CurrentMixSelectionName
        {
            get => m_currentMixSelectionName;
            private set
            {
                m_currentMixSelectionName = value;
                OnPropertyChanged("CurrentMixSelectionName");
            }
        }

        public bool AdminMode
        {
            get => m_adminMode;
            // Leaving or entering admin mode changes both the layer button rule and whether
            // following the small screen takes effect, so both are recomputed here.
            set
            {
                if (m_adminMode == value) return;
                m_adminMode = value;
                OnPropertyChanged("AdminMode");
                UpdateLayerMenuButton();
                OnFollowSmallScreenChanged();
            }
        }

        public bool FollowsSmallScreen
        {
            get => m_followsSmallScreen;
            // The follow state only takes effect together with admin mode; see
            // OnFollowSmallScreenChanged.
            private set
            {
                if (Equals(value, m_followsSmallScreen)) return;
                m_followsSmallScreen = value;
                OnPropertyChanged("FollowsSmallScreen");

                OnFollowSmallScreenChanged();
            }
        }

        /// <summary>
        /// Child view models are created before the group creator builds groups, because
        /// BuildGroups takes the selection path block. The selector collections are added in the
        /// fixed order master, stem, aux, dry aux. Loops that stop at the first match therefore
        /// favour earlier regularities.
        /// </summary>
        public LiveTabletRootVm(int numStrips)
        {
            List<AssignerRegularity> regularitiesWithLabels;
            // Path labels are always monitored for PerAux, and also for PerDryAux only when dry
            // paths exist.
            if (Options.Options.HasDryPaths)
            {
                regularitiesWithLabels = new List<AssignerRegularity> { AssignerRegularity.PerAux, AssignerRegularity.PerDryAux };
            }
            else
            {
                regularitiesWithLabels = new List<AssignerRegularity> { AssignerRegularity.PerAux };
            }

            PathLabelsMonitor.MonitorRegularities(regularitiesWithLabels.ToArray());

            CompileListOfSupportedFeatures();
            
            m_groupCreator = new LiveTabletBridgeGroupCreator(numStrips);

            StripsVm = new StripsViewModel(numStrips, m_groupCreator.InstancePrefix);
            AddChildren(StripsVm);

            PathProcessingVm = new MVVM.PathProcessing.PathProcessingRootVm(m_groupCreator.InstancePrefix);
            AddChildren(PathProcessingVm);

            ScreenQueryPage = new MVVM.ScreenQuery.ScreenQueryPageVm(m_groupCreator.InstancePrefix, 36);
            AddChildren(ScreenQueryPage);

            LayerMenuVM = new MVVM.LayerMenu(m_groupCreator.InstancePrefix);
            AddChildren(LayerMenuVM);

            m_tabletSelectionPathBlock = new TabletSelectedPathBlock(m_groupCreator.InstancePrefix);

            m_groupCreator.BuildGroups(m_tabletSelectionPathBlock);

            RegularitySelectors = new ObservableCollection<TabletRegularityButtonVmCollection>();

            var selectorVm = new TabletRegularityButtonVmCollection(m_groupCreator.InstancePrefix, numStrips, AssignerRegularity.PerMaster, OnNewAuxAssignment, OnNewScreenQueryed, OnChooseInitialAuxSelection);
            AddChildren(selectorVm);
            RegularitySelectors.Add(selectorVm);

            selectorVm = new TabletRegularityButtonVmCollection(m_groupCreator.InstancePrefix, numStrips, AssignerRegularity.PerStem, OnNewAuxAssignment, OnNewScreenQueryed, OnChooseInitialAuxSelection);
            AddChildren(selectorVm);
            RegularitySelectors.Add(selectorVm);

            selectorVm = new TabletRegularityButtonVmCollection(m_groupCreator.InstancePrefix, numStrips, AssignerRegularity.PerAux, OnNewAuxAssignment, OnNewScreenQueryed, OnChooseInitialAuxSelection);
            AddChildren(selectorVm);
            RegularitySelectors.Add(selectorVm);

            selectorVm = new TabletRegularityButtonVmCollection(m_groupCreator.InstancePrefix, numStrips, AssignerRegularity.PerDryAux, OnNewAuxAssignment, OnNewScreenQueryed, OnChooseInitialAuxSelection);
            AddChildren(selectorVm);
            RegularitySelectors.Add(selectorVm);
        }

        /// <summary>
        /// Runs after the base load so the cue list control and the automation group assignment are
        /// set up once the children are loaded. Subscribing to CurrentCueChanged keeps the cue text
        /// current from then on.
        /// </summary>
        public override void Load()
        {
            base.Load();

            m_cueListDetailsAssignerControl = new ViewModel.CueAutomation.CueListDetailsAssignerControl(m_groupCreator.InstancePrefix + "CueListDetails", AssignerRegularity.PerConsole, 1, 0);

            m_cueListDetailsAssignerControl.CurrentCueChanged += CurrentMainCueChanged;

            var person = UtilsLib.Singleton<AssignerGroups.GroupManager>.Instance;
            person.Assign(new ControlGroupId(m_groupCreator.InstancePrefix + "AutomationControls", AssignerRegularity.PerConsole, 0, 0), new FunctionGroupId("AutomationFunctions", AssignerRegularity.PerConsole, 0, 0));
        }

        public void CurrentMainCueChanged(object sender, EventArgs e)
        {
            RefreshCurrentSceneDisplayText();
        }

        /// <summary>
        /// Shows the cue number and scene name joined by a space, for example number 5 and scene
        /// "Act" give "5 Act". The text is empty outside admin mode or when there is no current cue
        /// yet, including before Load.
        /// </summary>
        private void RefreshCurrentSceneDisplayText()
        {
            String value;
            if (AdminMode)
            {
                if (m_cueListDetailsAssignerControl?.CurrentCue != null)
                {
                    value = m_cueListDetailsAssignerControl.CurrentCue.Number + " " + m_cueListDetailsAssignerControl.CurrentCue.SceneName;
                }
                else
                {
                    value = "";
                }
            }
            else
            {
                value = "";
            }

            if (CurrentCueDisplayName != value) CurrentCueDisplayName = value;
        }

        /// <summary>
        /// When the mix menu is open, main faders are not forced, so the displayed mix stays as
        /// chosen.
        /// </summary>
        private void ShowMainFaders()
        {
            if (!MixMenuActive)
            {
                LayerMenuVM.ShowMainFaders();
            }
        }

        private void UpdateLayerMenuButton()
        {
            // For example, in admin mode with the mix menu open and user layers off, the result is
            // false; with the mix menu closed it is true.
            ShowLayerButton = m_adminMode && (UserLayerMode || !MixMenuActive);
        }

        /// <summary>
        /// In admin mode with the mix menu closed, only assignments coming from the main faders
        /// pass. Metadata reaches the strip assigner except when admin user layers are active, but
        /// the bank buttons are refreshed in every case that passes the first check.
        /// </summary>
        public void OnNewAuxAssignment(List<LayerData> metadata, AssignerRegularity functionRegularity, int indexOfAux, bool isFromMainFaders = false)
        {
            if (AdminMode && !MixMenuActive && !isFromMainFaders)
            {
                return;
            }

            if (!UserLayerMode || !AdminMode)
            {
                LayerMenuVM.StripAssigner.UpdateMetaData(metadata, functionRegularity, indexOfAux, !isFromMainFaders);
            }

            LayerMenuVM.UpdateBankButtons();
        }

        /// <summary>
        /// Flags are reset first, then the mix is shown with user layers only in admin user-layer
        /// mode and with query layers otherwise. Every selector collection is told of the new
        /// selection. The mix name is updated only by the collection whose regularity matches and
        /// only when the index is above zero, so index 0 leaves the current name.
        /// </summary>
        public void OnNewScreenQueryed(List<LayerData> metadata, AssignerRegularity functionRegularity, int indexOfAux, bool isFromMainFaders = false)
        {
            LayerMenuVM.ResetLayerMenuFlags();

            if (UserLayerMode && AdminMode)
            {
                LayerMenuVM.StripAssigner.ShowMix_WithUserLayers(functionRegularity, indexOfAux, !isFromMainFaders);
            }
            else
            {
                LayerMenuVM.StripAssigner.ShowMix_WithQueryLayers(metadata, functionRegularity, indexOfAux, !isFromMainFaders);
            }

            foreach (var regularitySelectorCollection in RegularitySelectors)
            {
                regularitySelectorCollection.SelectionChanged(functionRegularity, indexOfAux);

                if (regularitySelectorCollection.TargetContent == functionRegularity && indexOfAux > 0)
                {
                    UpdateCurrentMixSelectionName(regularitySelectorCollection, indexOfAux);
                }
            }

            // Outside admin user-layer mode, the bank is reset to its first entry (0, 0) whenever
            // a new mix is shown.
            if (!UserLayerMode || !AdminMode)
            {
                LayerMenuVM.OnNewBankSelected(0, 0);
            }

            LayerMenuVM.UpdateBankButtons();
        }

        /// <summary>
        /// Leaving admin mode while user layers are on calls ToggleUserLayers, which, seeing
        /// non-admin mode, forces UserLayerMode back to false.
        /// </summary>
        public void SetAdminMode(bool isAdminMode)
        {
            AdminMode = isAdminMode;
            if (!AdminMode && UserLayerMode)
            {
                ToggleUserLayers();
            }
        }

        /// <summary>
        /// The name is set to "Main" first and only replaced when a selection is actually made.
        /// Admin mode with the mix menu closed just shows main faders. With it open, collections
        /// are tried in order until MakeSelection succeeds. Outside admin mode the requested path
        /// must be one of the active paths.
        /// </summary>
        public void OnChooseInitialAuxSelection(AssignerRegularity regularity, int regular)
        {
            CurrentMixSelectionName = "Main";

            if (AdminMode)
            {
                if (!MixMenuActive)
                {
                    ShowMainFaders();
                }
                else
                {
                    foreach (var regularitySelectorCollection in RegularitySelectors)
                    {
                        if (regularitySelectorCollection.MakeSelection(regular, AdminMode))
                        {
                            UpdateCurrentMixSelectionName(regularitySelectorCollection, regular);
                            break;
                        }
                    }
                }
            }
            else
            {
                // A path not offered to this tablet ends the session through
                // App.StopServerByLiveTabletRootVm instead of being selected.
                if (!CanAssignRegularityRegular(regularity, regular))
                {
                    App.StopServerByLiveTabletRootVm(this);
                    return;
                }

                ShowMainFaders();
                foreach (var regularitySelectorCollection in RegularitySelectors)
                {
                    if (regularitySelectorCollection.TargetContent == regularity)
                    {
                        regularitySelectorCollection.MakeSelection(regular, AdminMode);
                        break;
                    }
                }
            }

            RefreshCurrentSceneDisplayText();
        }

        /// <summary>
        /// Admin mode accepts any path. Otherwise the result is true only when a collection of the
        /// same regularity has an active path with that regular; an empty or non-matching set gives
        /// false.
        /// </summary>
        public bool CanAssignRegularityRegular(AssignerRegularity regularity, int regular)
        {
            if (AdminMode)
            {
                return true;
            }

            foreach (var regularitySelectorCollection in RegularitySelectors)
            {
                if (regularitySelectorCollection.TargetContent == regularity)
                {
                    foreach (var selector in regularitySelectorCollection.ActivePathRegulars)
                    {
                        if (selector.RegularityRegular.Regular == regular)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Flips the channel/stem priority and pushes the new value to every selector collection.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true, Feature = "all")]
        public void ToggleStems()
        {
            ChannelsFirst = !ChannelsFirst;
            foreach (var regularitySelectorCollection in RegularitySelectors)
            {
                regularitySelectorCollection.OnChannelPriorityChanged(ChannelsFirst);
            }
        }

        /// <summary>
        /// The flag is toggled before the admin check, so outside admin mode it is immediately
        /// forced back to false. In admin mode, entering user layers shows main faders. Leaving
        /// them with the mix menu open re-presses the first selected bus button so that mix is
        /// shown again with query layers.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true, Feature = "all")]
        public void ToggleUserLayers()
        {
            UserLayerMode = !UserLayerMode;

            if (!AdminMode)
            {
                UserLayerMode = false;
                return;
            }

            if (UserLayerMode && AdminMode)
            {
                LayerMenuVM.ShowMainFaders();
            }
            else if (MixMenuActive)
            {
                bool selectionFound = false;
                foreach (var regularitySelectorCollection in RegularitySelectors)
                {
                    foreach (var regualrityTabletButtonVm in regularitySelectorCollection.ActivePathRegulars)
                    {
                        selectionFound = regualrityTabletButtonVm.BusSelect.Selected;
                        if (regualrityTabletButtonVm.BusSelect.Selected)
                        {
                            regualrityTabletButtonVm.BusSelect.SendPressRelease();
                            break;
                        }
                    }

                    if (selectionFound)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing outside admin mode. Closing the menu returns to main faders. Opening it
        /// re-presses the first selected bus button, or falls back to OnChooseInitialAuxSelection
        /// with NotSet and 0 when none is selected.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true, Feature = "all")]
        public void ToggleMixMenu()
        {
            if (AdminMode)
            {

                bool alreadySelected = MixMenuActive;
                MixMenuActive = !MixMenuActive;
                if (!MixMenuActive && alreadySelected)
                {
                    ShowMainFaders();
                }
                else
                {
                    bool selectionFound = false;
                    foreach (var regularitySelectorCollection in RegularitySelectors)
                    {
                        foreach (var regualrityTabletButtonVm in regularitySelectorCollection.ActivePathRegulars)
                        {
                            // The flag takes each button's state, but the inner break on a
                            // selected button leaves it true, so the outer loop can stop too.
                            selectionFound = regualrityTabletButtonVm.BusSelect.Selected;
                            if (regualrityTabletButtonVm.BusSelect.Selected)
                            {
                                regualrityTabletButtonVm.BusSelect.SendPressRelease();
                                break;
                            }
                        }

                        if (selectionFound)
                        {
                            break;
                        }
                    }

                    if (!selectionFound)
                    {
                        OnChooseInitialAuxSelection(AssignerRegularity.NotSet, 0);
                    }
                }
            }
        }

        [System.Reflection.Obfuscation(Exclude = true, Feature = "all")]
        public void OnSwitchedToFadersView()
        { 
            IsInFadersView = true;
            IsInPathProcessingView = false;
        }

        /// <summary>
        /// Entering path processing with no selected path presses the first strip's selection
        /// button, so at least one strip must exist here. The as-cast skips the press if that entry
        /// is not a StripViewModel.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true, Feature = "all")]
        public void OnSwitchedToPathProcessingView()
        {
            if (!PathProcessingVm.HasSelectedPath())
            {
                (StripsVm.Strips[0] as StripViewModel)?.SelectionButton.SendPress();
            }

            IsInFadersView = false;
            IsInPathProcessingView = true;
        }

        [System.Reflection.Obfuscation(Exclude = true, Feature = "all")]
        public void OnSwitchedToSettingsView()
        {
            IsInFadersView = false;
            IsInPathProcessingView = false;
        }

        [System.Reflection.Obfuscation(Exclude = true, Feature = "all")]
        public void ToggleFollowSmallScreen()
        {
            FollowsSmallScreen = !FollowsSmallScreen;
        }

        /// <summary>
        /// Following the small screen applies only in admin mode, so both targets receive false
        /// whenever admin mode is off, whatever FollowsSmallScreen holds.
        /// </summary>
        public void OnFollowSmallScreenChanged()
        {
            PathProcessingVm.SetFollowsSmallScreen(FollowsSmallScreen && AdminMode);
            m_tabletSelectionPathBlock.SwitchSelectedPathBase(FollowsSmallScreen && AdminMode);
        }

        /// <summary>
        /// Takes the name of the first active path whose regular matches; with no match, the
        /// current name is kept.
        /// </summary>
        private void UpdateCurrentMixSelectionName(TabletRegularityButtonVmCollection regularitySelector, int regular)
        {
            foreach (var regularityTabletButtonVm in regularitySelector.ActivePathRegulars)
            {
                if (regularityTabletButtonVm.RegularityRegular.Regular == regular)
                {
                    CurrentMixSelectionName = regularityTabletButtonVm.PathName.Value;
                    break;
                }
            }
        }

        private void CompileListOfSupportedFeatures()
        {
            m_supportedFeatures.Add("SelectionCanFollowConsole");
            m_supportedFeatures.Add("FadersUseEffectiveValues");
            m_supportedFeatures.Add("DynamicsHaveDuckMode");
            m_supportedFeatures.Add("DynamicEQV2");
            m_supportedFeatures.Add("FadersHaveSoloButton");
            m_supportedFeatures.Add("SendPressIsSendPressRelease");
        }

        /// <summary>
        /// Joins the features with semicolons, for example
        /// "SelectionCanFollowConsole;FadersUseEffectiveValues;…", in the order they were added.
        /// </summary>
        public override string GetSupportedFeaturesAsString()
        {
            return String.Join(";", m_supportedFeatures.ToArray());
        }
    }

    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Invalid keys are marked handled and never reach the base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (GUIUtils.HelperClasses.KeyPressedChecker.KeyIsInvalid(e))
            {
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
    }
}

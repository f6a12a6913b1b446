/*
 * Builds and wires the view model behind an automation screen: a cue navigator, front-panel
 * switches, labels, routing, filters and three selectable root panels (cue list, store/recall
 * filter, fade timers). Navigator property changes flow into the cue list, the selected cue and
 * progress display. Selecting a root panel decides what the main and details areas show, and the
 * global/scene LEDs retarget the filter panels. Bypass, lock and edit state are read from the
 * navigator's current cue list parameters, and the cue commands hand their work to the navigator,
 * with copy and move held as a pending mode until the next cue selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.FrontPanel.AssignerConfig.GroupBuilders;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.ViewModel.Routing;

namespace PRIRORA.FrontPanel.Data.Automation
{
    /// <summary>
    /// Passes itself into CueList, CueDetails, StoreRecallFilter and FadeTimers as the reporter
    /// behind several of these interfaces, so those panels read selection, bypass and modifier
    /// state from this instance.
    /// </summary>
    public class AutomationViewModel : ContainerViewModel, IUpdatesCueListSelected, IReportsCueListSelected, 
                                       IReportsCueListBypasses, IReportsAutomationModifiers, IReportsAutomationFilters, 
                                       IMakesInitialAssignments
    {
        /// <summary>
        /// Lists the three filter update modes in the same order that ToggleUpdateMode cycles
        /// through them: EditSingle, then EditGroup, then EditAll, then back to EditSingle.
        /// </summary>
        public static readonly IEnumerable<FilterUpdateMode> FilterUpdateModeValues = new List<FilterUpdateMode>
        {
            FilterUpdateMode.EditSingle,
            FilterUpdateMode.EditGroup,
            FilterUpdateMode.EditAll
        };

        /// <summary>
        /// A pending cue list action that SetCueSelected carries out on the next selection, and
        /// only while EditModeEnabled is true; None means nothing is pending.
        /// </summary>
        public enum CueListEditMode
        {
            None,
            Copy,
            Move
        };

        /// <summary>
        /// Set to true in the constructor, but the constructor then overwrites it with the
        /// ShowDetails LED state once that switch exists.
        /// </summary>
        private bool m_showDetailsPanel;
        private bool m_focusDetailsPanel;
        /// <summary>
        /// Changed only through ToggleEditMode and cleared by SetCueSelected after a copy or move
        /// is carried out.
        /// </summary>
        private CueListEditMode m_editMode = CueListEditMode.None;
        private SelectablePanelViewModel m_mainContentViewModel;
        private UIFramework.ViewModel m_detailsContentViewModel;
        private bool m_editModeEnabled;
        /// <summary>
        /// Replaced every time the navigator publishes new cue list parameters; null until the
        /// first such update.
        /// </summary>
        private CueValueEventArgs m_selectedCue;
        private bool m_selectedCueIsLocked;

        public AutomationViewModel()
        {
            // set the initial toggle value to show scene details
            // this means that the initial details control view
            // should display scene cue details
            m_showDetailsPanel = true;

            // we need to pre-init the name store, since it is referenced when the main mode
            // is initialised and that necessitates updating the filter's ui.
            AutomationPathNamesStore.Init();

            // Arguments are evaluated left to right, so NavigatorViewModel and Routing are already
            // assigned by the time CueDetails is constructed further down this same argument list;
            // moving CueDetails above them would pass nulls.
            AddChildren(

                    NavigatorViewModel = new CueNavigatorDisplayViewModel(),
                    New                = new LedSwitchAssignerControlViewModel(),
                    Store              = new LedSwitchAssignerControlViewModel(),
                    Up                 = new LedSwitchAssignerControlViewModel(),
                    Down               = new LedSwitchAssignerControlViewModel(),
                    Fire               = new LedSwitchAssignerControlViewModel(),
                    ModeName           = new LabelDisplayViewModel(), 
                    GlobalMode = new LedSwitchAssignerControlViewModel(),
                    SceneMode = new LedSwitchAssignerControlViewModel(), 
                    ShowDetails = new LedSwitchAssignerControlViewModel(),
                    PreviewModeEnabled = new BoolAssignerControlViewModel(),
                    Routing            = new SingleSubjectRoutingViewModel(new ServiceClientContextProvider(GetType().ToString()), PRIRORA.NetworkTypes.RoutingAssignerArgs.GroupingMode.Physical, null),
                    CueDetails         = new CueDetailsViewModel(this, NavigatorViewModel, NavigatorViewModel, NavigatorViewModel, NavigatorViewModel, Routing),

                    // new set of switches
                    DisableTileNavigation = new LedSwitchAssignerControlViewModel(),
                    DisableGuiNavigation = new LedSwitchAssignerControlViewModel(),
                    ExtendedLabels = new ExtendedLabelGroupViewModel(12, "AutomationLabel."),

                    AutomationGlobalFilterViewModel.Instance,
                    AutomationSceneFilterViewModel.Instance
                );

            // these are the roots of the imputed display structure.
            var rootPanels = new SelectablePanelViewModel[]
            {
               CueList = new CueListViewModel(this, NavigatorViewModel, NavigatorViewModel, NavigatorViewModel, this, this, this),
               StoreRecallFilter = new StoreRecallFilterViewModel { SelectedCueReporter = this, AutomationModifierReporter = this },
               FadeTimers = new FadeTimersViewModel(this){ SelectedCueReporter = this }
            };

            // The root panels are added as children here, after the other children, and Load later
            // finds them again through Children.OfType<SelectablePanelViewModel>().
            AddChildren(rootPanels.AsEnumerable());

            // These serve to keep track of which panel is currently shown
            foreach (var panel in rootPanels)
            {
                // Each panel's selection drives MainContentViewModel and DetailsContentViewModel
                // through one shared handler, so whichever panel was selected last is the one
                // shown.
                panel.DidBecomeSelected += RootPanel_OnDidBecomeSelected;
            }

            // Brings the details flag in line with the switch's current LED state; after this,
            // ShowDetails_BoolLedStateChanged keeps the two in step.
            ShowDetailsPanel = ShowDetails.BoolLedState;


            // These need to make sure that the filter modifies its target accordingly
            GlobalMode.BoolLedStateChanged += Mode_OnBoolLedStateChanged;
            // Both LEDs share one handler, which reads both states rather than the sender.
            SceneMode.BoolLedStateChanged += Mode_OnBoolLedStateChanged;


            // The display switcher flips along with a toggle button
            ShowDetails.BoolLedStateChanged += ShowDetails_BoolLedStateChanged;

            // Every navigator property change goes through this handler, not only changes to the
            // cue list parameters.
            NavigatorViewModel.PropertyChanged += NavigatorViewModel_OnPropertyChanged;

            // Purge the cue event list when the active connection is lost
            Singleton<Connectivity>.Instance.ActiveConnectionChanged += OnActiveConnectionChanged;
        }

        /// <summary>
        /// Clears the cue event list only when the connection goes away; regaining a connection
        /// does nothing here.
        /// </summary>
        private void OnActiveConnectionChanged(object sender, ConnectivitySetter.ActiveConnectionStateEventArgs e)
        {
            if (!e.ActiveConnection)
            {
                UpdateUI(() => CueDetails.EventList.PurgeList(), false);
            }
        }

        private void ShowDetails_BoolLedStateChanged(object sender, EventArgs e)
        {
            ShowDetailsPanel = ShowDetails.BoolLedState;
        }

        /// <summary>
        /// Global mode wins if both LEDs are lit; if neither is lit, the filter panels keep the
        /// mode they already had.
        /// </summary>
        private void Mode_OnBoolLedStateChanged(object sender, EventArgs eventArgs)
        {
            if (GlobalMode.BoolLedState)
            {
                StoreRecallFilter.SetGlobalMode();
                FadeTimers.SetGlobalMode();
            }
            else if (SceneMode.BoolLedState)
            {
                StoreRecallFilter.SetSceneMode();
                FadeTimers.SetSceneMode();
            }
        }

        /// <summary>
        /// Only the CueListParams branch depends on which property changed; the action index
        /// clamping and the progress update below run on every notification.
        /// </summary>
        private void NavigatorViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName.Equals(nameof(CueNavigatorDisplayViewModel.CueListParams)))
            {
                var cueNavigatorValueEventArgs = NavigatorViewModel.CueListParams;
                // The cue list is refreshed before the selection is set so that the selected id
                // can be matched against the new list contents.
                CueList.UpdateCueListFromEventArgs(cueNavigatorValueEventArgs);
                NavigatorViewModel.SetCueSelected(cueNavigatorValueEventArgs.SelectedCueId);
                // Assigned on every parameter update, so SelectedCueChanged fires even when the
                // same cue stays selected.
                SelectedCue = cueNavigatorValueEventArgs.CueList.Find(cue => cue.UniqueId == cueNavigatorValueEventArgs.SelectedCueId);
            }

            // Any index of zero or less is forced to 1; for example, an index of 0 or -1 becomes
            // 1, while 2 is left as it is.
            if ((((ActionsListViewModel)AutomationInputActionsListViewModel.Instance).SelectedActionIndex <= 0))
                ((ActionsListViewModel)AutomationInputActionsListViewModel.Instance).SelectedActionIndex = 1;

            if ((((ActionsListViewModel)AutomationOutputActionsListViewModel.Instance).SelectedActionIndex <= 0))
                ((ActionsListViewModel)AutomationOutputActionsListViewModel.Instance).SelectedActionIndex = 1;

            // Progress values are pushed on every navigator notification, which keeps the cue
            // list's progress display current as crossfade and transition progress change.
            CueList.UpdateCueListProgressValues(NavigatorViewModel.CurrentProgressCueId,
                                                NavigatorViewModel.CurrentCueCrossfadeProgress,
                                                NavigatorViewModel.CurrentCueTransitionProgress);
        }

        /// <summary>
        /// The sender is always one of the three root panels, because only those subscribe to this
        /// handler.
        /// </summary>
        private void RootPanel_OnDidBecomeSelected(object sender, EventArgs e)
        {
            MainContentViewModel = (SelectablePanelViewModel) sender;

            // The cue list's details area shows CueDetails; each of the other panels acts as its
            // own details content.
            DetailsContentViewModel = (MainContentViewModel == CueList) ? (UIFramework.ViewModel)CueDetails : MainContentViewModel;

            // Raised here as well because FadeTimersSelectedAndEditable depends on
            // MainContentViewModel, and that setter does not raise it.
            OnPropertyChanged(nameof(FadeTimersSelectedAndEditable));
        }

        /// <summary>
        /// base.Load runs first, then all scoped children are loaded before the root-button and
        /// navigator assignments are built inside the same outer scope.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // Both the outer scope and the extended scopes are disposed by their using blocks once
            // the assignments inside them are made.
            using (var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.NotSet,
                Regular = 1,
                Index = 0
            })
            {
                // recursively load all assigner controls in the scope
                LoadAllScopedChildren(scope);

                // special-case scope, overriding scopes of all the root panels
                using (var selectionScope = scope.Extend("AutomationRootButtons."))
                {
                    // Each root panel loads its selection controls under the
                    // "AutomationRootButtons." scope instead of its own, so all panel selection
                    // buttons share one assignment prefix.
                    foreach (var panel in Children.OfType<SelectablePanelViewModel>())
                    {
                        // load the assigner scopes of each panel selection mechanism
                        panel.LoadSelectionComponents(selectionScope);
                    }

                    // make button assignments
                    selectionScope
                        .BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                               {
                                                   {GlobalMode,         "GlobalModeSelected"},
                                                   {SceneMode,          "SceneModeSelected"},
                                                   {ShowDetails,        "ShowSceneDetails"},
                                                   {PreviewModeEnabled, "PreviewModeEnabled"}
                                               });
                }

                // make navigator button assignments
                scope.Extend("Navigator.")
                     .BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                            {
                                                {NavigatorViewModel, "CueListDisplay"},
                                                {New,                "New"},
                                                {Store,              "Store"},
                                                {Up,                 "Up"},
                                                {Down,               "Down"},
                                                {Fire,               "Fire"},
                                                {ModeName,           "ModeName"},
                                                {DisableTileNavigation, "DisableTileNavigation"},
                                                {DisableGuiNavigation, "DisableGuiNavigation"}
                                            });
            }
        }

        #region IMakesInitialAssignments

        /// <summary>
        /// Implemented explicitly, so it can be called only through the IMakesInitialAssignments
        /// interface; it asks the GroupManager singleton to assign the top-level control group to
        /// the top-level function group.
        /// </summary>
        void IMakesInitialAssignments.MakeInitialAssignments()
        {
            Singleton<GroupManager>.Instance.Assign(AutomationScreenGroups.TopLevelControlGroupId,
                                                    AutomationScreenGroups.TopLevelFunctionGroupId);
        }

        #endregion

        #region Exposed Viewmodels

        public CueListViewModel CueList { get; }

        public StoreRecallFilterViewModel StoreRecallFilter { get; }

        public FadeTimersViewModel FadeTimers { get; }

        public CueDetailsViewModel CueDetails { get; }

        /// <summary>
        /// Private, yet it is handed to CueList and CueDetails several times as different
        /// collaborator roles; the bypass, lock and edit properties below all read from it.
        /// </summary>
        private CueNavigatorDisplayViewModel NavigatorViewModel { get; }

        public LedSwitchAssignerControlViewModel New { get; }
        public LedSwitchAssignerControlViewModel Store { get; }
        public LedSwitchAssignerControlViewModel Up { get; }
        public LedSwitchAssignerControlViewModel Down { get; }
        public LedSwitchAssignerControlViewModel Fire { get; }
        public LabelDisplayViewModel ModeName { get; }

        public LedSwitchAssignerControlViewModel GlobalMode { get; }
        public LedSwitchAssignerControlViewModel SceneMode { get; }

        public BoolAssignerControlViewModel PreviewModeEnabled { get; }

        public SingleSubjectRoutingViewModel Routing { get; }

        public LedSwitchAssignerControlViewModel DisableTileNavigation { get; }
        public LedSwitchAssignerControlViewModel DisableGuiNavigation { get; }
        public ExtendedLabelGroupViewModel ExtendedLabels { get; }

        public LedSwitchAssignerControlViewModel ShowDetails { get; }

        /// <summary>
        /// Raises its own change and both derived selection flags only when the panel actually
        /// changes, so selecting the same panel twice stays silent.
        /// </summary>
        public SelectablePanelViewModel MainContentViewModel
        {
            get { return m_mainContentViewModel; }
            set
            {
                if (value != m_mainContentViewModel)
                {
                    m_mainContentViewModel = value;
                    OnPropertyChanged(nameof(MainContentViewModel));
                    // StoreRecallFilterSelected and FadeTimersFilterSelected are derived from this
                    // value, so their changes are raised too.
                    OnPropertyChanged(nameof(StoreRecallFilterSelected));
                    OnPropertyChanged(nameof(FadeTimersFilterSelected));
                }
            }
        }

        public UIFramework.ViewModel DetailsContentViewModel
        {
            get { return m_detailsContentViewModel; }
            set
            {
                if (value != m_detailsContentViewModel)
                {
                    m_detailsContentViewModel = value;
                    OnPropertyChanged(nameof(DetailsContentViewModel));
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises PropertyChanged on every assignment, including
        /// when the value is unchanged.
        /// </summary>
        public bool ShowDetailsPanel
        {
            get { return m_showDetailsPanel; }
            set
            {
                m_showDetailsPanel = value;
                OnPropertyChanged(nameof(ShowDetailsPanel));
            }
        }

        public bool FocusDetailsPanel
        {
            get { return m_focusDetailsPanel; }
            set
            {
                m_focusDetailsPanel = value;
                OnPropertyChanged(nameof(FocusDetailsPanel));
            }
        }

        /// <summary>
        /// The setter is private, so callers change the mode only through ToggleCopyEditMode and
        /// ToggleMoveEditMode, and SetCueSelected clears it.
        /// </summary>
        public CueListEditMode EditMode
        {
            get { return m_editMode; }
            private set
            {
                if (m_editMode != value)
                {
                    m_editMode = value;
                    OnPropertyChanged(nameof(EditMode));
                }
            }
        }

        /// <summary>
        /// True only when the fade timers panel is the main content and edit mode is on; both
        /// RootPanel_OnDidBecomeSelected and the EditModeEnabled setter raise its change.
        /// </summary>
        public bool FadeTimersSelectedAndEditable
        {
            get { return MainContentViewModel is FadeTimersViewModel && EditModeEnabled; }
        }

        #endregion

        #region IReportsCueListSelected

        public event EventHandler SelectedCueChanged;

        protected virtual void OnSelectedCueChanged()
        {
            SelectedCueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every assignment raises SelectedCueChanged first and PropertyChanged second, with no
        /// check for an unchanged value.
        /// </summary>
        public CueValueEventArgs SelectedCue
        {
            get { return m_selectedCue; }
            private set
            {
                m_selectedCue = value;
                OnSelectedCueChanged();
                OnPropertyChanged(nameof(SelectedCue));
            }
        }

        #endregion

        #region IReportsCueListBypasses

        /// <summary>
        /// Set only through this setter or SetSelectedCueIsLocked, and raises a change only when
        /// the value differs.
        /// </summary>
        public bool SelectedCueIsLocked
        {
            get { return m_selectedCueIsLocked; }
            set
            {
                if (m_selectedCueIsLocked == value)
                    return;

                m_selectedCueIsLocked = value;
                OnPropertyChanged(nameof(SelectedCueIsLocked));
            }
        }

        /// <summary>
        /// With no cue list parameters yet, a new one-element array holding false is returned, so
        /// the BypassAny properties give false instead of failing.
        /// </summary>
        public bool[] BypassInputActions => NavigatorViewModel.CueListParams == null ? new bool[1] : NavigatorViewModel.CueListParams.BypassInputActions;
        public bool[] BypassOutputActions => NavigatorViewModel.CueListParams == null ? new bool[1] : NavigatorViewModel.CueListParams.BypassOutputActions;

        /// <summary>
        /// ORs every entry together; an empty array gives false, and an array with any true entry,
        /// such as {false, true}, gives true.
        /// </summary>
        public bool BypassAnyInputAction
        {
            get
            {
                var bypassAny = false;
                foreach (var inputBypass in BypassInputActions)
                    bypassAny |= inputBypass;
                return bypassAny;
            }
        }

        public bool BypassAnyOutputAction
        {
            get
            {
                var bypassAny = false;
                foreach (var outputBypass in BypassOutputActions)
                    bypassAny |= outputBypass;
                return bypassAny;
            }
        }
        
        /// <summary>
        /// Each of these bypass flags reads false until the navigator has published cue list
        /// parameters.
        /// </summary>
        public bool BypassGo => NavigatorViewModel.CueListParams != null && NavigatorViewModel.CueListParams.GoBypass;
        public bool BypassSkip => NavigatorViewModel.CueListParams != null && NavigatorViewModel.CueListParams.SkipBypass;
        public bool BypassTriggerTimes => NavigatorViewModel.CueListParams != null && NavigatorViewModel.CueListParams.BypassTriggerTimes;
        public bool BypassTransition => NavigatorViewModel.CueListParams != null && NavigatorViewModel.CueListParams.TransitionBypass;
        public bool BypassCrossfade => NavigatorViewModel.CueListParams != null && NavigatorViewModel.CueListParams.CrossfadeBypass;
        public bool BypassGroupEdit => NavigatorViewModel.CueListParams != null && NavigatorViewModel.CueListParams.GroupEditBypass;
        public bool BypassSceneIdEdit => NavigatorViewModel.CueListParams != null && NavigatorViewModel.CueListParams.SceneIdBypass;

        public bool GroupEditAll => NavigatorViewModel.CueListParams != null && NavigatorViewModel.CueListParams.GroupEditAll;

        #endregion

        #region IReportsAutomationModifiers

        /// <summary>
        /// Also raises FadeTimersSelectedAndEditable because that property combines this flag with
        /// the current main panel.
        /// </summary>
        public bool EditModeEnabled
        {
            get { return m_editModeEnabled; }
            private set
            {
                if (m_editModeEnabled != value)
                {
                    m_editModeEnabled = value;
                    OnPropertyChanged(nameof(EditModeEnabled));
                    OnPropertyChanged(nameof(FadeTimersSelectedAndEditable));
                }
            }
        }

        public bool SelectedCueCanBeEdited => NavigatorViewModel.SelectedCueCanBeEdited;

        #endregion

        #region IReportsAutomationFilters

        /// <summary>
        /// With no cue list parameters, the cues are reported as AllUnlocked.
        /// </summary>
        public CueLockMode LockMode => NavigatorViewModel.CueListParams?.LockMode ?? CueLockMode.AllUnlocked;

        #endregion

        public bool StoreRecallFilterSelected => MainContentViewModel is StoreRecallFilterViewModel;
        public bool FadeTimersFilterSelected => MainContentViewModel is FadeTimersViewModel;

        #region Commands

        /// <summary>
        /// Ids of every cue marked as editing, in cue list order and including locked cues; copy
        /// and move use this list.
        /// </summary>
        private List<int> GenerateEditList()
        {
            return new List<int>(CueList.CueList.Where(item => item.IsEditing).Select(item => item.UniqueId));
        }

        /// <summary>
        /// Same as GenerateEditList but leaves out locked cues; only deletion uses it, so locked
        /// cues can be copied or moved but not deleted.
        /// </summary>
        private List<int> GenerateNonLockedEditList()
        {
            return new List<int>(CueList.CueList.Where(item => !item.IsLocked && item.IsEditing).Select(item => item.UniqueId));
        }

        /// <summary>
        /// Turning edit mode on only flips the flag; turning it off also tells the filter editors
        /// and resets the cue list edit cell. A pending copy or move in EditMode is not cleared
        /// here.
        /// </summary>
        public void ToggleEditModeEnabled()
        {
            EditModeEnabled = !EditModeEnabled;
            if (!EditModeEnabled)
            {
                StoreRecallFilter.EditModeEnabledChanged();
                CueList.ResetEditCell();
                FadeTimers.GlobalCrossfadeFilter.Editor.EditModeEnabledChanged();
                FadeTimers.SceneCrossfadeFilter.Editor.EditModeEnabledChanged();
            }
        }

        private void ToggleEditMode(CueListEditMode editMode)
        {
            // Choosing the mode already pending clears it, and choosing the other mode replaces
            // it; for example, with Copy pending, ToggleMoveEditMode gives Move and a second
            // ToggleMoveEditMode gives None.
            EditMode = (EditMode == editMode) ? CueListEditMode.None : editMode;
        }

        public void ToggleCopyEditMode()
        {
            ToggleEditMode(CueListEditMode.Copy);
        }

        public void ToggleMoveEditMode()
        {
            ToggleEditMode(CueListEditMode.Move);
        }

        public void DeleteEditingItems()
        {
            NavigatorViewModel.DeleteCue(GenerateNonLockedEditList());
        }

        public void SetCueName(string newCueName)
        {
            NavigatorViewModel.SetCueNewName(newCueName);
        }

        public void SetCueNumber(string newCueNumber)
        {
            NavigatorViewModel.SetCueNewNumber(newCueNumber);
        }

        /// <summary>
        /// The target filter depends on the fade timers panel's Selected LED, not on
        /// MainContentViewModel; when that LED is off, the store/recall filter is changed.
        /// </summary>
        public void SetFilterUpdateMode(FilterUpdateMode mode)
        {
            if (FadeTimers.Selected.BoolLedState)
            {
                FadeTimers.ActiveFilter.FilterUpdateMode = mode;
            }
            else
            {
                StoreRecallFilter.FilterViewModel.FilterUpdateMode = mode;
            }
        }

        /// <summary>
        /// Any mode other than EditSingle or EditGroup, including EditAll, moves back to
        /// EditSingle.
        /// </summary>
        public void ToggleUpdateMode()
        {
            if (FadeTimers.Selected.BoolLedState)
            {
                if (FadeTimers.ActiveFilter.FilterUpdateMode == FilterUpdateMode.EditSingle)
                {
                    FadeTimers.ActiveFilter.FilterUpdateMode = FilterUpdateMode.EditGroup;
                }
                else if (FadeTimers.ActiveFilter.FilterUpdateMode == FilterUpdateMode.EditGroup)
                {
                    FadeTimers.ActiveFilter.FilterUpdateMode = FilterUpdateMode.EditAll;
                }
                else
                {
                    FadeTimers.ActiveFilter.FilterUpdateMode = FilterUpdateMode.EditSingle;
                }
            }
            else
            {
                if (StoreRecallFilter.FilterViewModel.FilterUpdateMode == FilterUpdateMode.EditSingle)
                {
                    StoreRecallFilter.FilterViewModel.FilterUpdateMode = FilterUpdateMode.EditGroup;
                }
                else if (StoreRecallFilter.FilterViewModel.FilterUpdateMode == FilterUpdateMode.EditGroup)
                {
                    StoreRecallFilter.FilterViewModel.FilterUpdateMode = FilterUpdateMode.EditAll;
                }
                else
                {
                    StoreRecallFilter.FilterViewModel.FilterUpdateMode = FilterUpdateMode.EditSingle;
                }
            }
        }
        
        /// <summary>
        /// Selection is sent to the navigator first, and then any pending copy or move is carried
        /// out once on the editing cues. When edit mode is off, a pending mode is left in place for
        /// a later selection.
        /// </summary>
        public void SetCueSelected(int cueId)
        {
            NavigatorViewModel.SetCueSelected(cueId);
            if (EditModeEnabled && EditMode != CueListEditMode.None)
            {
                switch (EditMode)
                {
                    case CueListEditMode.Copy:
                        NavigatorViewModel.CopyCue(GenerateEditList());
                        break;
                    case CueListEditMode.Move:
                        NavigatorViewModel.MoveCue(GenerateEditList());
                        break;
                }

                // set the edit mode back to none
                EditMode = CueListEditMode.None;
            }
        }

        public void FireCue(int cueId)
        {
            NavigatorViewModel.FireCue(cueId);
        }

        /// <summary>
        /// Only updates the local flag and its change notification; the navigator is not told.
        /// </summary>
        public void SetSelectedCueIsLocked(bool isLocked)
        {
            SelectedCueIsLocked = isLocked;
        }

        #endregion
    }
}

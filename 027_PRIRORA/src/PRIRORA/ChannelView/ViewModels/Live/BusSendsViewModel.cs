/*
 * Drives a live bus-send panel that lets the user pick a master, stem or aux send and edit its
 * level, pan, on/off and copy-pan controls. Three assigner controls report the source path name,
 * the destination bus name and the effective feed point. Their prepare and display events cache
 * those values, and each change rebuilds the Selection summary and the copy-pan legend. Load binds
 * every child control to one per-aux assigner scope. A touch context menu is built from the
 * FeedPoints list, and choosing an item sends that feed point back through FeedPoints.
 */
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Presets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.Buses;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Auxes;
using PRIRORA.WpfCustomControls;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;


namespace PRIRORA.ChannelView.ViewModels.Live
{
    /// <summary>
    /// Each child assigner control is bound in Load to the same per-aux scope (regular 1, index 0)
    /// that the path-name event controls use.
    /// </summary>
    public class BusSendsViewModel : SelectablePanelViewModel
    {
        /// <summary>
        /// Shared by every instance; it records path and bus name events of a type other than
        /// NameDisplayValueEventArgs.
        /// </summary>
        private static readonly SeverityTraceSource s_logger = new SeverityTraceSource("BusCrosspointLabelControlAdaptor");

        private readonly PathPresetsViewModel m_presets;

        /// <summary>
        /// Event-only assigner controls; they are never added as children, and their prepare and
        /// display events feed the Selection text.
        /// </summary>
        private EventAssignerControl m_selectedSourcePathName;
        private EventAssignerControl m_selectedDestPathName;
        private EventAssignerControl m_selectedFeedPoint;

        /// <summary>
        /// Created on the UI thread by BuildContextMenu and reused for the life of the view model;
        /// only its items are rebuilt.
        /// </summary>
        private TouchContextMenu m_feedPointContextMenu;
        private string m_selectionSummary;
        private bool m_isSelected;

        private readonly LedSwitchAssignerControlViewModel m_selectableMasterRadioButtonViewModel;
        private readonly LedSwitchAssignerControlViewModel m_selectableStemRadioButtonViewModel;
        private readonly LedSwitchAssignerControlViewModel m_selectableAuxRadioButtonViewModel;
        private readonly SelectableRealAssignerControlData m_levelViewModel;
        private readonly SelectableRealAssignerControlData m_panLeftRightViewModel;
        private readonly SelectableRealAssignerControlData m_panWidthViewModel;
        private readonly SelectableRealAssignerControlData m_panDivergenceViewModel;
        private readonly SelectableRealAssignerControlData m_panFrontRearViewModel;
        private readonly SelectableRealAssignerControlData m_panDepthViewModel;
        private readonly SelectableRealAssignerControlData m_panLfeGainViewModel;
        private readonly AuxDetailsColumnViewModel m_stemDetailsColumn;
        private readonly MasterDetailsColumnViewModel m_masterDetailsColumn;
        private readonly AuxDetailsTableViewModel m_auxDetailsTable;
        private readonly AuxDetailsTableViewModel m_stemDetailsTable;
        private readonly MasterDetailsTableViewModel m_masterDetailsTable;
        private readonly LedSwitchAssignerControlViewModel m_sendOnOffViewModel;
        private readonly LedSwitchAssignerControlViewModel m_copyMainPanToSendPanViewModel;
        private readonly InputViewModel m_bayPagesInputViewModel;
        private readonly InputViewModel m_bayPagingViewModel;
        private readonly InputViewModel m_bayDryPagesInputViewModel;
        private readonly InputViewModel m_bayDryPagingViewModel;
        private readonly IntAssignerControlViewModel m_busRegularityMaxPathsViewModel;
        private readonly IntAssignerControlViewModel m_busRegularityMaxDryPathsViewModel;
        /// <summary>
        /// The list whose RouteFeedListDisplayList fills the context menu and whose Send receives
        /// the chosen feed point.
        /// </summary>
        private RouteFeedListViewModel m_feedPoints;
        private readonly PanShortcutsViewModel m_panShortcutsViewModel;

        public BusSendsViewModel(PathPresetsViewModel presets)
        {
            m_presets = presets;

            // The three radio-style switches are exposed by key through SelectableViewControls as
            // well as through their own properties.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "MasterSelected", m_selectableMasterRadioButtonViewModel = new LedSwitchAssignerControlViewModel() },
                { "StemSelected", m_selectableStemRadioButtonViewModel = new LedSwitchAssignerControlViewModel() },
                { "AuxSelected", m_selectableAuxRadioButtonViewModel = new LedSwitchAssignerControlViewModel() }
            };

            // Creates and hooks up the source, destination and feed-point event controls before
            // any child control exists.
            AssignSelectedSourcePathAssignerControl();

            // Arguments are evaluated left to right, so m_panLeftRightViewModel is already
            // assigned when PanShortcutsViewModel receives PanLeftRight as the last argument.
            AddChildren(
                m_levelViewModel = new SelectableRealAssignerControlData(),
                m_panLeftRightViewModel = new SelectableRealAssignerControlData(),
                m_panWidthViewModel = new SelectableRealAssignerControlData(),
                m_panDivergenceViewModel = new SelectableRealAssignerControlData(),
                m_panFrontRearViewModel = new SelectableRealAssignerControlData(),
                m_panDepthViewModel = new SelectableRealAssignerControlData(),
                m_panLfeGainViewModel = new SelectableRealAssignerControlData(),
                m_stemDetailsColumn = new AuxDetailsColumnViewModel("StemDetailsDry."),
                m_masterDetailsColumn = new MasterDetailsColumnViewModel("MasterDetailsDry."),
                m_auxDetailsTable = new AuxDetailsTableViewModel("AuxDetails."),
                m_stemDetailsTable = new AuxDetailsTableViewModel("StemDetails."),
                m_masterDetailsTable = new MasterDetailsTableViewModel("MasterDetails."),
                m_sendOnOffViewModel = new LedSwitchAssignerControlViewModel(),
                m_copyMainPanToSendPanViewModel = new LedSwitchAssignerControlViewModel(),
                m_bayPagesInputViewModel = new InputViewModel(),
                m_bayPagingViewModel = new InputViewModel(),
                m_bayDryPagesInputViewModel = new InputViewModel(),
                m_bayDryPagingViewModel = new InputViewModel(),
                m_busRegularityMaxPathsViewModel = new IntAssignerControlViewModel(0),
                m_busRegularityMaxDryPathsViewModel = new IntAssignerControlViewModel(0),
                m_panShortcutsViewModel = new PanShortcutsViewModel(PanLeftRight)
            );

            // All three switches share one rule: Selected is true while any of them is lit, and
            // the handler of the switch that turned on sets the preset section and shortcut
            // colours.
            m_selectableAuxRadioButtonViewModel
                .BoolLedStateChanged += OnAuxSelectedChanged;
            m_selectableStemRadioButtonViewModel
                .BoolLedStateChanged += OnStemSelectedChanged;
            m_selectableMasterRadioButtonViewModel
                .BoolLedStateChanged += OnMasterSelectedChanged;

            // May defer menu creation to the UI thread, so the menu can still be null for a short
            // time after construction.
            CreateContextMenu();
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the text is unchanged.
        /// </summary>
        public string Selection
        {
            get => m_selectionSummary;
            private set
            {
                m_selectionSummary = value;
                OnPropertyChanged(nameof(Selection));
            }
        }

        public bool Selected
        {
            get => m_isSelected;
            private set
            {
                m_isSelected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        public string CopyMainPanToSendPanSwitchLegend
        {
            get => m_copyMainPanToSendPanSwitchLegend;
            private set
            {
                m_copyMainPanToSendPanSwitchLegend = value;
                OnPropertyChanged(nameof(CopyMainPanToSendPanSwitchLegend));
            }
        }

        public LedSwitchAssignerControlViewModel MasterSelected => m_selectableMasterRadioButtonViewModel;
        public LedSwitchAssignerControlViewModel StemSelected => m_selectableStemRadioButtonViewModel;
        public LedSwitchAssignerControlViewModel AuxSelected => m_selectableAuxRadioButtonViewModel;
        public SelectableRealAssignerControlData Level => m_levelViewModel;
        public SelectableRealAssignerControlData PanLeftRight => m_panLeftRightViewModel;
        public SelectableRealAssignerControlData PanWidth => m_panWidthViewModel;
        public SelectableRealAssignerControlData PanDivergence => m_panDivergenceViewModel;
        public SelectableRealAssignerControlData PanFrontRear => m_panFrontRearViewModel;
        public SelectableRealAssignerControlData PanDepth => m_panDepthViewModel;
        public SelectableRealAssignerControlData PanLfeGain => m_panLfeGainViewModel;

        public AuxDetailsColumnViewModel StemDetailsColumn => m_stemDetailsColumn;
        public MasterDetailsColumnViewModel MasterDetailsColumn => m_masterDetailsColumn;
        public AuxDetailsTableViewModel AuxDetailsTable => m_auxDetailsTable;
        public AuxDetailsTableViewModel StemDetailsTable => m_stemDetailsTable;
        public MasterDetailsTableViewModel MasterDetailsTable => m_masterDetailsTable;
        public LedSwitchAssignerControlViewModel SendOnOff => m_sendOnOffViewModel;

        public LedSwitchAssignerControlViewModel CopyMainPanToSendPan => m_copyMainPanToSendPanViewModel;
        public InputViewModel BayPagesInput => m_bayPagesInputViewModel;
        public InputViewModel BayPaging => m_bayPagingViewModel;
        public InputViewModel BayDryPagesInput => m_bayDryPagesInputViewModel;
        public InputViewModel BayDryPaging => m_bayDryPagingViewModel;
        public IntAssignerControlViewModel BusRegularityMaxPaths => m_busRegularityMaxPathsViewModel;
        public IntAssignerControlViewModel BusRegularityMaxDryPaths => m_busRegularityMaxDryPathsViewModel;

        /// <summary>
        /// Moves the PropertyChanged subscription from the old list to the new one, so only the
        /// current list rebuilds the menu. Setting the same instance again unsubscribes and
        /// resubscribes once, so no handler is doubled.
        /// </summary>
        public RouteFeedListViewModel FeedPoints
        {
            get => m_feedPoints;
            internal set
            {
                if (m_feedPoints != null)
                {
                    m_feedPoints.PropertyChanged -= RoutingViewModelOnPropertyChanged;
                }
                m_feedPoints = value;
                if (m_feedPoints != null)
                {
                    m_feedPoints.PropertyChanged += RoutingViewModelOnPropertyChanged;
                }
            }
        }

        public PanShortcutsViewModel PanShortcuts=> m_panShortcutsViewModel;

        /// <summary>
        /// Runs whenever the aux switch state changes. Turning it off only recomputes Selected and
        /// leaves presets and colours as they were.
        /// </summary>
        private void OnAuxSelectedChanged(object sender, EventArgs e)
        {
            Selected = AuxSelected.BoolLedState || StemSelected.BoolLedState || MasterSelected.BoolLedState;

            // When aux becomes the selected kind, the handler clears the available preset section
            // and colours the pan shortcuts with the per-aux regularity colour.
            if (AuxSelected.BoolLedState)
            {
                m_presets.SetAvailableSection(PresetUISection.None, string.Empty);
                PanShortcuts.SetFunctionBaseColours(ColourConstants
                    .GetRegularityColour(AssignerRegularity.PerAux));
            }
        }

        private void OnStemSelectedChanged(object sender, EventArgs e)
        {
            Selected = AuxSelected.BoolLedState || StemSelected.BoolLedState || MasterSelected.BoolLedState;

            // Same as the aux case, using the per-stem regularity colour.
            if (StemSelected.BoolLedState)
            {
                m_presets.SetAvailableSection(PresetUISection.None, string.Empty);
                PanShortcuts.SetFunctionBaseColours(ColourConstants
                    .GetRegularityColour(AssignerRegularity.PerStem));
            }
        }

        private void OnMasterSelectedChanged(object sender, EventArgs e)
        {
            Selected = AuxSelected.BoolLedState || StemSelected.BoolLedState || MasterSelected.BoolLedState;

            // Same as the aux case, using the per-master regularity colour.
            if (MasterSelected.BoolLedState)
            {
                m_presets.SetAvailableSection(PresetUISection.None, string.Empty);
                PanShortcuts.SetFunctionBaseColours(ColourConstants
                    .GetRegularityColour(AssignerRegularity.PerMaster));
            }
        }

        #region Source Path

        private void AssignSelectedSourcePathAssignerControl()
        {
            // Both name controls listen on per-aux regularity, regular 1, index 0. This matches
            // the scope Load builds, so they follow the same selected aux.
            m_selectedSourcePathName = new EventAssignerControl("AuxDetailsSourcePathName", AssignerRegularity.PerAux, 1, 0);
            m_selectedSourcePathName.PrepareChanged += ProcessSourcePrepareChangedEvent;
            m_selectedSourcePathName.DisplayChanged += ProcessSourceDisplayValueChangedEvent;

            m_selectedDestPathName = new EventAssignerControl("AuxDetailsDestPathName", AssignerRegularity.PerAux, 1, 0);
            m_selectedDestPathName.PrepareChanged += ProcessDestinationPrepareChangedEvent;
            m_selectedDestPathName.DisplayChanged += ProcessDestinationDisplayValueChangedEvent;

            // The feed-point control reports its value as BusEffectiveFeedValueEventArgs, which
            // ValueSetInControl keeps.
            m_selectedFeedPoint = new AutoEventAssignerControl("AuxDetailsFeedPoint", AssignerRegularity.PerAux, 1);
            m_selectedFeedPoint.PrepareChanged += FeedPointPrepared;
            m_selectedFeedPoint.DisplayChanged += ValueSetInControl;
        }

        /// <summary>
        /// Each value below is paired with its last prepare event. Display events are ignored
        /// unless that prepare reported OutputValid.
        /// </summary>
        private string m_selectedSourcePathNominal;
        private PrepareEventArgs m_lastSourcePrepare;

        private string m_selectedDestPathNominal;
        private PrepareEventArgs m_lastDestPrepare;

        private BusEffectiveFeedValueEventArgs m_effectiveFeedInfo;
        private PrepareEventArgs m_lastFeedPrepare;
        /// <summary>
        /// Backing field for CopyMainPanToSendPanSwitchLegend, written only by UpdateCopyLegend.
        /// </summary>
        private string m_copyMainPanToSendPanSwitchLegend;

        /// <summary>
        /// Builds the summary only when both source and destination names are known; otherwise
        /// Selection becomes empty. For example, source "Vocal" and destination "Aux 1" give "Vocal
        /// &gt; Aux 1", and a known feed point appends " &gt; " and its full display name. Each
        /// name first passes through Truncate(20).
        /// </summary>
        private void UpdateSelection()
        {
            string source = m_selectedSourcePathNominal;
            string destination = m_selectedDestPathNominal;
            var feedPoint = m_effectiveFeedInfo;

            string selectionDescription = String.Empty;
            if (source != null && destination != null)
            {
                var sb = new StringBuilder();
                sb.AppendFormat("{0} > {1}", source.Truncate(20), destination.Truncate(20));

                if (feedPoint != null)
                {
                    sb.AppendFormat(" > {0}", feedPoint.GetEffectiveFeedPoint().FullDisplayName());
                }

                selectionDescription = sb.ToString();
            }
            Selection = selectionDescription;
        }

        /// <summary>
        /// Stores every prepare event so the later display event can check it. An invalid output
        /// drops the source name at once, which empties Selection.
        /// </summary>
        private void ProcessSourcePrepareChangedEvent(object sender, PrepareEventArgs e)
        {
            m_lastSourcePrepare = e;

            if (e.OutputValid != OutputValidity.OutputValid)
            {
                m_selectedSourcePathNominal = null;
                UpdateSelection();
            }
        }

        /// <summary>
        /// A display value is accepted only after a valid prepare. Only NameDisplayValueEventArgs
        /// carry a usable LongName; other types are logged and the previous name is kept.
        /// </summary>
        private void ProcessSourceDisplayValueChangedEvent(object sender, ValueEventArgs e)
        {
            if (m_lastSourcePrepare.OutputValid != OutputValidity.OutputValid)
            {
                return;
            }

            if (e is NameDisplayValueEventArgs pathName)
            {
                m_selectedSourcePathNominal = pathName.LongName;
                UpdateSelection();
            }
            else
            {
				s_logger.TraceEvent(TraceEventType.Error, 0, $"Given path name of unsupported type {e.GetType()}");
            }
        }

        /// <summary>
        /// An invalid destination clears the bus name through UpdatePaths, so both the summary and
        /// the copy-pan legend update.
        /// </summary>
        private void ProcessDestinationPrepareChangedEvent(object sender, PrepareEventArgs e)
        {
            m_lastDestPrepare = e;

            if (e.OutputValid != OutputValidity.OutputValid)
            {
                UpdatePaths(null);
            }
        }

        private void ProcessDestinationDisplayValueChangedEvent(object sender, ValueEventArgs e)
        {
            if (m_lastDestPrepare.OutputValid != OutputValidity.OutputValid)
            {
                return;
            }

            // The bus name goes through UpdatePaths, which also refreshes the legend. An
            // unsupported event type clears the name instead of keeping the old one.
            if (e is NameDisplayValueEventArgs busName)
            {
                UpdatePaths(busName.LongName);
                UpdateSelection();
            }
            else
            {
				s_logger.TraceEvent(TraceEventType.Error, 0, $"Given Bus name of unsupported type {e.GetType()}");
                UpdatePaths(null);
            }
        }

        /// <summary>
        /// The one place the destination name changes, so the summary and the legend always stay in
        /// step with it.
        /// </summary>
        private void UpdatePaths(string destinationPath)
        {
            m_selectedDestPathNominal = destinationPath;
            UpdateSelection();
            UpdateCopyLegend();
        }

        /// <summary>
        /// Mirrors the source handling. An invalid feed output forgets the effective feed point,
        /// and the summary drops its third part.
        /// </summary>
        private void FeedPointPrepared(object sender, PrepareEventArgs e)
        {
            m_lastFeedPrepare = e;
            if (e.OutputValid != OutputValidity.OutputValid)
            {
                m_effectiveFeedInfo = null;
                UpdateSelection();
            }
        }

        private void ValueSetInControl(object sender, ValueEventArgs e)
        {
            // Do nothing if the value we've been given isn't valid 
            if (m_lastFeedPrepare.OutputValid != OutputValidity.OutputValid)
            {
                return;
            }

            // Any event that is not BusEffectiveFeedValueEventArgs becomes null, which also
            // removes the feed point from the summary.
            m_effectiveFeedInfo = e as BusEffectiveFeedValueEventArgs;
            UpdateSelection();
        }
        #endregion

        /// <summary>
        /// Runs the base load first, then binds every control to one per-aux scope that is disposed
        /// when the using block ends.
        /// </summary>
        public override void Load()
        {
            base.Load();
            using (var uiScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerAux,
                Regular = 1,
                Index = 0
            })
            {
                // Load the complex 
                StemDetailsColumn.LoadInScope(uiScope);
                // The column and table models take the scope and apply their own name prefixes
                // given in the constructor, such as "MasterDetails.".
                MasterDetailsColumn.LoadInScope(uiScope);
                AuxDetailsTable.LoadInScope(uiScope);
                StemDetailsTable.LoadInScope(uiScope);
                MasterDetailsTable.LoadInScope(uiScope);

                // Load static controls
                uiScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
                {
                    { BayPagesInput, "BayPagesInput" },
                    { BayPaging, "BayPaging" },
                    { BayDryPagesInput, "BayDryPagesInput" },
                    { BayDryPaging, "BayDryPaging" },
                    { BusRegularityMaxPaths, "BusRegularityMaxPaths"},
                    { BusRegularityMaxDryPaths, "BusRegularityMaxDryPaths"}
                });

                // The send controls are built under a scope extended with "BusSend.". Each
                // dictionary maps a control to the name it is bound by within that scope.
                var busSendScope = uiScope.Extend("BusSend.");
                PanShortcuts.LoadInScope(busSendScope);
                busSendScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
                {
                    { Level, "Level" },
                    { PanLeftRight, "PanLeftRight" },
                    { PanWidth, "PanWidth" },
                    { PanDivergence, "PanDivergence" },
                    { PanFrontRear, "PanFrontRear" },
                    { PanDepth, "PanDepth" },
                    { PanLfeGain, "PanLfeGain" },
                    { SendOnOff, "SendOnOff" },
                    { CopyMainPanToSendPan, "CopyMainPanToSendPan" }
                });
            }
        }
        
#region Copy Pan Button

        /// <summary>
        /// WPF objects can only be created and used on the thread that owns them, so the menu is
        /// built on the application dispatcher thread. If called from another thread, BeginInvoke
        /// queues the build and returns before the menu exists.
        /// </summary>
        public void CreateContextMenu()
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;

            if (dispatcher.CheckAccess())
            {
                BuildContextMenu(); 
            }
            else
            {
                dispatcher.BeginInvoke(new Action(BuildContextMenu));
            }
        }

        /// <summary>
        /// StaysOpen false lets the menu close when focus leaves it. The Closed handler is attached
        /// once here and serves every later opening.
        /// </summary>
        private void BuildContextMenu()
        {
            m_feedPointContextMenu = new TouchContextMenu() { StaysOpen = false, };

            // Clean-up the Context Menu once it closes
            m_feedPointContextMenu.Closed += OnFeedPointContextMenuClosed;
        }

        /// <summary>
        /// Only a change to RouteFeedListDisplayList rebuilds the menu items; other property
        /// changes on the list are ignored.
        /// </summary>
        void RoutingViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(FeedPoints.RouteFeedListDisplayList)))
            {
                ApplyFeedListToCopyableContextMenu(FeedPoints.RouteFeedListDisplayList);
            }
        }

        /// <summary>
        /// Detaches the menu from the element it was opened on, so the element no longer holds the
        /// shared menu after it closes.
        /// </summary>
        private static void OnFeedPointContextMenuClosed(object sender, RoutedEventArgs e)
        {
            // Remove any reference of the Context Menu from its target (if potential memory leak)
            if (sender is TouchContextMenu tcm && tcm.PlacementTarget != null)
            {
                if (tcm.PlacementTarget is FrameworkElement fwe)
                {
                    fwe.ContextMenu = null;
                }
                tcm.PlacementTarget = null;
            }
        }

        /// <summary>
        /// Replaces all items each time. Each feed point becomes one MenuItem labelled with its
        /// full display name, and the Tag holds the feed point itself for the click and check-mark
        /// handlers.
        /// </summary>
        private void ApplyFeedListToCopyableContextMenu(IEnumerable<BusFeedPoint> feedList)
        {
            m_feedPointContextMenu.Items.Clear();

            foreach (var element in feedList)
            {
                var menuItem = new MenuItem { Header = element.FullDisplayName(), Tag = element };

                m_feedPointContextMenu.Items.Add(menuItem);
                // Assign the PreviewMouseLeftButtonUp event for Mouse 
                menuItem.PreviewMouseLeftButtonUp += OnFeedPointMenuItemReleased;
                // Assign the TouchUp event for Touch
                if (ProcessUtil.ShouldHandleTouchEvents) // Only when we have Touch capabilities...
                {
                    menuItem.TouchUp += OnFeedPointMenuItemReleased;
                }
            }
        }

        /// <summary>
        /// Mouse button-up and touch-up share this handler, so both input paths select a feed point
        /// the same way.
        /// </summary>
        private void OnFeedPointMenuItemReleased(object element, InputEventArgs e)
        {
            HandleFeedPointMenuItemClick(element);
        }

        /// <summary>
        /// Assumes the sender is one of the MenuItems built above, whose Tag is a BusFeedPoint.
        /// </summary>
        private void HandleFeedPointMenuItemClick(object element)
        {
            var menuItem = (MenuItem)element;

            // Push the user-selected Feed Point into the Current Feed Point
            FeedPoints.Send(menuItem.Tag);

            // You need to close the Context Menu manually for Touch because the framework
            // doesn't know that we've actually selected an option 
            m_feedPointContextMenu.IsOpen = false;
        }

        /// <summary>
        /// Closes any menu already open, refreshes the check marks, then attaches the menu to the
        /// element and opens it to its left. A null element only refreshes the check marks. The
        /// Closed handler later removes the element's ContextMenu.
        /// </summary>
        public void ApplyFeedContextMenuToElement(FrameworkElement element)
        {
            if (m_feedPointContextMenu.IsOpen) // Close the open context menu (if there is one)
            {
                m_feedPointContextMenu.IsOpen = false;
            }

            MarkSelectedFeedPoint();

            if (element != null)
            {
                element.ContextMenu = m_feedPointContextMenu;
                m_feedPointContextMenu.PlacementTarget = element;
                m_feedPointContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                element.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Checks only the item whose feed point equals FeedPoints.RouteFeedPoint under ==, and
        /// unchecks all other items.
        /// </summary>
        private void MarkSelectedFeedPoint()
        {
            foreach (MenuItem menuItem in m_feedPointContextMenu.Items.OfType<MenuItem>())
            {
                menuItem.IsChecked = ((BusFeedPoint)menuItem.Tag) == FeedPoints.RouteFeedPoint;
            }
        }

        /// <summary>
        /// The "\n" splits the legend over two lines. For bus "Aux 1" it reads "Copy Main Path Pan
        /// to" then "Aux 1 Send Pan". A null bus name interpolates as empty text.
        /// </summary>
        private void UpdateCopyLegend()
        {
            CopyMainPanToSendPanSwitchLegend = $"Copy Main Path Pan to\n{m_selectedDestPathNominal} Send Pan";
        }

#endregion
    }
}

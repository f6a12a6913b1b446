/*
 * Shows a scrolling window of cue rows over the cue list held in CueListParams, with a header row
 * whose borders switch column bypass and whole-column checking on and off. Setting CueListParams
 * copies it into m_ControllerParameters and runs UpdateFromCueListParams. That method brings the
 * static CueParamsCheckedList (cue ids, bypass columns, selection, current group) into line with
 * the incoming values, repaints the headers and rebinds every row through UpdateCueRows, starting
 * at m_BaseIndex. A mouse or touch press is stored in m_PressedSource and drawn with a shared
 * overlay rectangle or halo. HandleRelease acts only when the release lands on that same element,
 * then updates CueParamsCheckedList and raises StartCueEdit or ChangeSelectedCue for the host.
 * Mouse wheel and touch drags move m_BaseIndex and rebind the rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using PRIRORA.DisplayUtils;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.CustomControls;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.AssignerLib;

namespace PRIRORA.BrariTor.HelperUserControls
{
    public partial class CueList
    {
        #region Private Field

        /// <summary>
        /// Minimum time between two handled touch moves in OnPreviewTouchMove. It is turned into
        /// Stopwatch ticks there as TotalSeconds times Stopwatch.Frequency, so 0.15 s becomes 0.15
        /// × Frequency ticks.
        /// </summary>
        private static readonly TimeSpan c_ScrollThreshold = TimeSpan.FromMilliseconds(150);
        /// <summary>
        /// Pixel distance a touch must travel along one axis before it counts as a drag. It is also
        /// the divisor that turns vertical travel into rows: a 45-pixel move scrolls (int)(45 / 20)
        /// = 2 rows.
        /// </summary>
        private static readonly int c_MinMoveToScroll = 20;

        /// <summary>
        /// A single overlay shared by every press highlight. ShowPressHighlight moves it into the
        /// pressed element's grid and ClearPressHighlight takes it out again, because an element
        /// can sit in only one panel at a time.
        /// </summary>
        private readonly Rectangle m_OverlayRect = new Rectangle();
        /// <summary>
        /// Halo drawn around a pressed Ellipse. It is moved between parent grids in the same way as
        /// m_OverlayRect, with a larger negative margin so it rings the circle.
        /// </summary>
        private readonly Ellipse m_Cancelhalo = new Ellipse();
        /// <summary>
        /// The value copied from CueListParams by its change callback. Every row, scroll and index
        /// method reads this field and returns early while it is null.
        /// </summary>
        private CueNavigatorValueEventArgs m_ControllerParameters;
        private bool m_SkipAll;
        /// <summary>
        /// Set by header releases in HandleRelease just before StartCueEdit is raised, so handlers
        /// reading GetBypassStatus see whether that tap turned a bypass on (true) or reported it as
        /// off (false).
        /// </summary>
        private bool m_BypassStatus;
        /// <summary>
        /// Set only by taps on the group header in HandleRelease, then read back through
        /// GetGroupEditAllStatus by whoever handles the StartCueEdit raised right after.
        /// </summary>
        private bool m_GroupEditAllStatus;
        /// <summary>
        /// Original source of the last mouse or touch press. HandleRelease acts only when the
        /// release source is this same object, and a touch drag clears it, so a drag never ends in
        /// a click.
        /// </summary>
        private object m_PressedSource;
        /// <summary>
        /// Non-null while a press highlight is shown. ClearPressHighlight does nothing when it is
        /// null.
        /// </summary>
        private object m_HighlightedSource;
        /// <summary>
        /// True while no cue is checked. UpdateCueRows consumes it the first time the selected
        /// cue's row is bound: it checks that row's LastChecked cell and makes it m_CheckedCueId.
        /// </summary>
        private bool m_SelectPending = true;
        /// <summary>
        /// Position in CueList shown by the first row. Wheel and drag clamp it to the list, and
        /// UpdateCueRows moves it when the selected cue changes so that cue stays in view.
        /// </summary>
        private int m_BaseIndex;
        /// <summary>
        /// UniqueId of the cue whose cell is checked, or -1 for none. UpdateFromCueListParams
        /// resets it to -1 when that cue is no longer in the list.
        /// </summary>
        private int m_CheckedCueId = -1;
        /// <summary>
        /// Id of the one touch device being tracked, or -1. While it is set, touches from other
        /// fingers are ignored by the down, move and up handlers.
        /// </summary>
        private int m_TouchId = -1;
        /// <summary>
        /// SelectedCueId seen by the last UpdateCueRows. The visible window is moved only when
        /// SelectedCueId differs from this, so a rebind does not undo the user's own scrolling.
        /// </summary>
        private int m_LastSelectedCueId;
        /// <summary>
        /// Pending selection written by CueParams_SelectedCueChanged and applied at the end of the
        /// next UpdateCueRows, together with the border, row and cue id fields below.
        /// </summary>
        private bool m_PendingSelection;
        private CueParamBorder m_PendingBorder;
        private CueParams m_PendingCueParams;
        private int m_PendingCueId;
        /// <summary>
        /// Touch position relative to m_CueListGrid at touch-down or at the last drag step. Drag
        /// distances are measured from here.
        /// </summary>
        private TouchPoint m_LastTouchPosition;
        /// <summary>
        /// Loaded can be raised more than once for the same control, so this flag limits the brush,
        /// blur and assigner setup to the first time.
        /// </summary>
        private bool m_FirstLoad = true;
        /// <summary>
        /// Stopwatch timestamp of the last touch move that was processed. It starts at construction
        /// time, so the first move is throttled against that moment.
        /// </summary>
        private long m_LastScrollExecution = Stopwatch.GetTimestamp();

        #endregion

        #region Dependency Properties

        /// <summary>
        /// The cue list data shown by the control. It has no default, so it stays null until the
        /// host sets it, and every method guards on m_ControllerParameters for that case.
        /// </summary>
        public static readonly DependencyProperty CueListParamsProperty = DependencyProperty.Register("CueListParams", typeof(CueNavigatorValueEventArgs), typeof(CueList),
            new FrameworkPropertyMetadata(OnCueListParamsProperty));

        /// <summary>
        /// List of cue ids written by UpdateEditList. It is always assigned a new list, so every
        /// write counts as a change. UpdateFromCueListParams compares its Count with
        /// CueParamsCheckedList.EditList to decide whether to write it again.
        /// </summary>
        public static readonly DependencyProperty EditListProperty = DependencyProperty.Register("EditList", typeof(List<int>), typeof (CueList),
            new FrameworkPropertyMetadata(OnEditListProperty));

        /// <summary>
        /// True puts every current row into edit mode. It also makes selectHeader hit-testable,
        /// unless EditIsInhibited is set.
        /// </summary>
        public static readonly DependencyProperty EditIsCheckedProperty = DependencyProperty.Register("EditIsChecked", typeof (bool), typeof (CueList),
            new FrameworkPropertyMetadata(false, OnEditIsCheckedProperty));

        /// <summary>
        /// Has no change callback. UpdateParamsAndEditSelection sets it to true when the Select
        /// column is bypassed or the checked edit list is not empty, and to false otherwise.
        /// </summary>
        public static readonly DependencyProperty EditIsSelectedProperty = DependencyProperty.Register("EditIsSelected", typeof (bool), typeof (CueList),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// While true, selectHeader cannot be hit and every row is marked inhibited. Clearing it
        /// gives the header back its hit-testing from EditIsChecked.
        /// </summary>
        public static readonly DependencyProperty EditIsInhibitedProperty = DependencyProperty.Register("EditIsInhibited", typeof(bool), typeof(CueList),
            new FrameworkPropertyMetadata(false, OnEditIsInhibitedProperty));

        /// <summary>
        /// The cue that the two progress values belong to. The progress callbacks read it at the
        /// moment they run, so it must be set before the matching progress value.
        /// </summary>
        public static readonly DependencyProperty CurrentProgressCueIdProperty = DependencyProperty.Register("CurrentProgressCueId", typeof(int), typeof (CueList),
            new FrameworkPropertyMetadata(default(int), OnCurrentProgressCueIdProperty));

        /// <summary>
        /// Crossfade progress of CurrentProgressCueId. Each change is stored in
        /// CueParamsCheckedList and pushed to every row.
        /// </summary>
        public static readonly DependencyProperty CurrentCueCrossfadeProgressProperty = DependencyProperty.Register("CurrentCueCrossfadeProgress", typeof(double), typeof (CueList),
            new FrameworkPropertyMetadata(default(double), OnCurrentCueCrossfadeProgressProperty));

        /// <summary>
        /// Auto-transition progress of CurrentProgressCueId. It is handled like the crossfade
        /// value, through the transition methods.
        /// </summary>
        public static readonly DependencyProperty CurrentCueTransitionProgressProperty = DependencyProperty.Register("CurrentCueTransitionProgress", typeof(double), typeof (CueList),
            new FrameworkPropertyMetadata(default(double), OnCurrentCueTransitionProgressProperty));

        /// <summary>
        /// The column checked on m_CheckedCueId's row. WPF runs the callback only when the value
        /// actually changes, so setting the same column again does not re-run the refresh.
        /// </summary>
        public static readonly DependencyProperty CheckedCueParamProperty = DependencyProperty.Register("CheckedCueParam", typeof(CueElements), typeof(CueList),
            new FrameworkPropertyMetadata(CueElements.None, OnCheckedCueParamProperty));

        #endregion

        #region Dependency Property Callbacks

        private static void OnCueListParamsProperty(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var target = (CueList)source;
            // Kept in a field because the rest of the control reads m_ControllerParameters instead
            // of the dependency property.
            target.m_ControllerParameters = target.CueListParams;
            target.UpdateFromCueListParams();
        }

        public CueNavigatorValueEventArgs CueListParams
        {
            get { return (CueNavigatorValueEventArgs) GetValue(CueListParamsProperty); }
            set { SetValue(CueListParamsProperty, value); }
        }

        private static void OnEditListProperty(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var target = (CueList)source;
        }

        public List<int> EditList
        {
            get { return (List<int>) GetValue(EditListProperty); }
            set { SetValue(EditListProperty, value); }
        }

        /// <summary>
        /// Turning edit on or off only reaches the CueParams rows already in m_CueRowsGrid when the
        /// value changes.
        /// </summary>
        private static void OnEditIsCheckedProperty(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var target = (CueList)source;

            if (target.EditIsChecked)
            {
                // The inhibit flag wins: while inhibited, turning edit on leaves the select header
                // unreachable. OnEditIsInhibitedProperty restores it from EditIsChecked when the
                // inhibit is released.
                if(!target.EditIsInhibited)
                    target.selectHeader.IsHitTestVisible = true;
                target.EnableEdit();
            }
            else
            {
                // Turning edit off always disables the select header, whatever the inhibit state.
                target.selectHeader.IsHitTestVisible = false;
                target.DisableEdit();
            }
        }

        public bool EditIsChecked
        {
            get { return (bool) GetValue(EditIsCheckedProperty); }
            set { SetValue(EditIsCheckedProperty, value); }
        }

        public bool EditIsSelected
        {
            get { return (bool) GetValue(EditIsSelectedProperty); }
            set { SetValue(EditIsSelectedProperty, value); }
        }

        /// <summary>
        /// Keeps the select header's hit-testing and the rows' inhibit flag in step with
        /// EditIsInhibited.
        /// </summary>
        private static void OnEditIsInhibitedProperty(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            CueList target = (CueList) source;
            if (target.EditIsInhibited)
            {
                target.selectHeader.IsHitTestVisible = false;
                target.InhibitEdit();
            }
            else
            {
                // When the inhibit is released the header is only re-enabled if edit is still
                // checked; with EditIsChecked false it stays off.
                target.selectHeader.IsHitTestVisible = target.EditIsChecked;
                target.ReleaseEditInhibit();
            }
        }

        public bool EditIsInhibited
        {
            get { return (bool) GetValue(EditIsInhibitedProperty); }
            set { SetValue(EditIsInhibitedProperty, value); }
        }

        private static void OnCurrentProgressCueIdProperty(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var target = (CueList)source;
        }

        public int CurrentProgressCueId
        {
            get { return (int) GetValue(CurrentProgressCueIdProperty); }
            set { SetValue(CurrentProgressCueIdProperty, value); }
        }

        private static void OnCurrentCueCrossfadeProgressProperty(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var target = (CueList)source;
            // The value is recorded against the cue id first, then UpdateCrossfadeProgress passes
            // CurrentProgressCueId to every row, so each row is asked to refresh with that id.
            CueParamsCheckedList.SetCrossfadeValue(target.CurrentProgressCueId, (double) target.CurrentCueCrossfadeProgress);
            target.UpdateCrossfadeProgress();
        }

        public double CurrentCueCrossfadeProgress
        {
            get { return (double) GetValue(CurrentCueCrossfadeProgressProperty); }
            set {
                SetValue(CurrentCueCrossfadeProgressProperty, value);
            }
        }

        private static void OnCurrentCueTransitionProgressProperty(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var target = (CueList)source;
            // Same order as the crossfade callback: store the value per cue id, then ask every row
            // to refresh.
            CueParamsCheckedList.SetAutoTransitionValue(target.CurrentProgressCueId, (double) target.CurrentCueTransitionProgress);
            target.UpdateAutoTransitionProgress();
        }

        public double CurrentCueTransitionProgress
        {
            get { return (double) GetValue(CurrentCueTransitionProgressProperty); }
            set {
                SetValue(CurrentCueTransitionProgressProperty, value);
            }
        }

        /// <summary>
        /// Moves the single checked cell to the new column on m_CheckedCueId's row, updates
        /// column-check mode and the header highlight, then rebinds the rows.
        /// </summary>
        private static void OnCheckedCueParamProperty(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var target = (CueList)source;
            // With no checked cue (-1) the new value is stored as the property's value, but no
            // cell, header or row changes.
            if (target.m_CheckedCueId != -1)
            {
                // Only one cell stays checked: everything is unchecked, then the new column on the
                // checked cue is checked. That column is also stored as LastChecked, which
                // UpdateCueRows uses for the selected row.
                CueParamsCheckedList.UncheckAll();
                CueParamsCheckedList.CheckCueParam(target.m_CheckedCueId, target.CheckedCueParam);
                CueParamsCheckedList.LastChecked = target.CheckedCueParam;

                // Column-check mode (CheckedColumn not None) is entered from a non-editable
                // header. Moving to an editable column leaves the mode; for example, CheckedColumn
                // SceneName with a new value of CrossfadeTime gives None and plain headers. Moving
                // to another non-editable column stays in the mode; for example, a new value of
                // CueNumber makes it CheckedColumn and highlights the header whose name contains
                // "ID".
                if (CueParamsCheckedList.CheckedColumn != CueElements.None)
                {
                    if (target.IsEditableColumn(target.CheckedCueParam))
                    {
                        CueParamsCheckedList.CheckedColumn = CueElements.None;
                        target.ResetCheckedHeaders();
                    }
                    else
                    {
                        CueParamsCheckedList.CheckedColumn = target.CheckedCueParam;
                        target.ResetCheckedHeaders();
                        target.HighlightHeader(target.GetColumnName(target.CheckedCueParam));
                    }
                }
                // Rebinds the rows using the checked cue's position. That position only moves the
                // window when SelectedCueId has changed since the last rebind.
                target.RefreshToCheckedCue();
            }
        }

        public CueElements CheckedCueParam
        {
            get { return (CueElements) GetValue(CheckedCueParamProperty); }
            set { SetValue(CheckedCueParamProperty, value); }
        }

        #endregion

        #region Public Members
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public CueList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Result of the last header tap handled by HandleRelease, for StartCueEdit handlers.
        /// </summary>
        public bool GetBypassStatus
        {
            get { return m_BypassStatus; }
        }

        /// <summary>
        /// Value that HandleRelease computed for the last group-header tap.
        /// </summary>
        public bool GetGroupEditAllStatus
        {
            get { return m_GroupEditAllStatus; }
        }


        public bool SkipAll
        {
            get { return m_SkipAll; }
        }

        /// <summary>
        /// Returns -1 when the whole input group (InputActions) is bypassed. Otherwise it returns
        /// the 1-based position of the first bypassed input column, or 1 when none is bypassed. For
        /// example, if only InputRouterAction + 1 is bypassed it returns 2.
        /// </summary>
        public int GetInputActionBypassIndex()
        {
            if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.InputActions))
                return -1;

            // Walks the three input columns by adding i to InputRouterAction, so they are the enum
            // values InputRouterAction, +1 and +2.
            for (int i = 0; i < 3; i++)
            {
                if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.InputRouterAction + i))
                    return i + 1;
            }
            // No single input column is bypassed, so 1 is returned, the same value as when the
            // first one is.
            return 1;
        }

        /// <summary>
        /// Output version of GetInputActionBypassIndex: -1 when OutputActions is bypassed,
        /// otherwise the 1-based position of the first bypassed output column among the nine, or 1
        /// by default.
        /// </summary>
        public int GetOutputActionBypassIndex()
        {
            if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.OutputActions))
                return -1;

            // Walks the nine output columns as OutputRouterAction + 0 to + 8. For example,
            // OutputRouterAction + 4 bypassed returns 5.
            for (int i = 0; i < 9; i++)
            {
                if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.OutputRouterAction + i))
                    return i + 1;
            }
            return 1;
        }
        #endregion

        #region Routed Events

        /// <summary>
        /// Bubbling event raised through RaiseStartCueEdit whenever a tap or rebind asks the host
        /// to start editing. Source is the border, or other element, that the request concerns.
        /// </summary>
        public static readonly RoutedEvent StartCueEditEvent = EventManager.RegisterRoutedEvent("StartCueEdit", RoutingStrategy.Bubble,
                                                                                               typeof (RoutedEventHandler),
                                                                                               typeof (CueList));

        public event RoutedEventHandler StartCueEdit
        {
            add { AddHandler(StartCueEditEvent, value); }
            remove { RemoveHandler(StartCueEditEvent, value); }
        }

        /// <summary>
        /// Source is set to the given element, so handlers can read the column from e.Source.
        /// </summary>
        private void RaiseStartCueEdit(object source)
        {
            RoutedEventArgs args = new RoutedEventArgs(StartCueEditEvent);
            args.Source = source;
            RaiseEvent(args);
        }

        /// <summary>
        /// Bubbling event that reports which cue a tap selected. At every call in this control,
        /// Source is the cue's UniqueId as a boxed int, not an element.
        /// </summary>
        public static readonly RoutedEvent ChangeSelectedCueEvent = EventManager.RegisterRoutedEvent("ChangeSelectedCue", RoutingStrategy.Bubble,
                                                                                               typeof (RoutedEventHandler),
                                                                                               typeof (CueList));

        public event RoutedEventHandler ChangeSelectedCue
        {
            add { AddHandler(ChangeSelectedCueEvent, value); }
            remove { RemoveHandler(ChangeSelectedCueEvent, value); }
        }

        /// <summary>
        /// The int cue id travels in args.Source, so handlers must cast it back to int.
        /// </summary>
        private void RaiseChangeSelectedCue(object source)
        {
            RoutedEventArgs args = new RoutedEventArgs(ChangeSelectedCueEvent);
            args.Source = source;
            RaiseEvent(args);
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// On the first Loaded, builds the blurred press overlay and red cancel halo, then
        /// registers the group-mode trigger outside the designer.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_FirstLoad)
            {
                m_FirstLoad = false;

                BlurEffect overlayBlur = new BlurEffect();
                BlurEffect cancelBlur = new BlurEffect();
                m_OverlayRect.RadiusX = 5;
                m_OverlayRect.RadiusY = 5;
                // TryFindResource returns null when the key is missing. The cast then leaves the
                // stroke empty instead of failing.
                m_OverlayRect.Stroke = (SolidColorBrush)TryFindResource("HighlightBrush");
                m_OverlayRect.StrokeThickness = 10;
                m_OverlayRect.Opacity = 0.7;
                m_OverlayRect.IsHitTestVisible = false;
                overlayBlur.Radius = 5;
                m_OverlayRect.Effect = overlayBlur;
                m_Cancelhalo.Stroke = (SolidColorBrush)TryFindResource("CueRedBrush");
                m_Cancelhalo.StrokeThickness = 14;
                m_Cancelhalo.Opacity = 0.6;
                m_Cancelhalo.IsHitTestVisible = false;
                cancelBlur.Radius = 5;
                m_Cancelhalo.Effect = cancelBlur;

                // The assigner is not created in the designer, so the design surface can load the
                // control without it.
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    // Passes OnGroupModePressed as the callback of a global
                    // EventTriggerSwitchAssignerFunction. Because of m_FirstLoad this happens once
                    // per control.
                    new EventTriggerSwitchAssignerFunction("AutomationGroupMode", AssignerRegularity.Global, 0, 0, new string[] { "GpMd", "Group Mode" }, OnGroupModePressed,
                                                   null, null, LedStatus.LedOff);
                }
            }
        }


        /// <summary>
        /// Turns the group-mode trigger into a synthetic press and release on groupHeader. Both are
        /// queued on the application dispatcher at the same Render priority, so the down runs
        /// before the up, on the UI thread, after this method returns.
        /// </summary>
        private void OnGroupModePressed()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(RaiseGroupHeaderMouseDown), System.Windows.Threading.DispatcherPriority.Render);
            Application.Current.Dispatcher.BeginInvoke(new Action(RaiseGroupHeaderMouseUp), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Builds a left-button MouseDown with a timestamp of 0 and raises it directly on
        /// groupHeader, so groupHeader is its original source.
        /// </summary>
        private void RaiseGroupHeaderMouseDown()
        {
            groupHeader.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = UIElement.MouseDownEvent });
        }

        private void RaiseGroupHeaderMouseUp()
        {
            groupHeader.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = UIElement.MouseUpEvent });
        }

        /// <summary>
        /// Records a selection reported by a row's cell, without applying it. The end of the next
        /// UpdateCueRows checks that cell and raises StartCueEdit for it.
        /// </summary>
        private void CueParams_SelectedCueChanged(object sender, RoutedEventArgs e)
        {
            // Only events raised by a CueParams row that started at one of its CueParamBorder
            // cells are recorded; all others are ignored.
            if(sender is CueParams && e.OriginalSource is CueParamBorder)
            {
                m_PendingSelection = true;
                m_PendingBorder = (CueParamBorder)e.OriginalSource;
                m_PendingCueParams = (CueParams) sender;
                // The id is copied now because UpdateCueRows assigns a new UniqueCueID to every
                // row before the pending selection is applied.
                m_PendingCueId = m_PendingCueParams.UniqueCueID;
            }
        }


        /// <summary>
        /// Brings CueParamsCheckedList and the headers into line with m_ControllerParameters, in
        /// this order: cue ids, checked-cue reset, each bypass column with its header, the Select
        /// list, the edit list, the selected cue's position, the current group, and finally the row
        /// rebind.
        /// </summary>
        private void UpdateFromCueListParams()
        {
            int index = 0;
            if(m_ControllerParameters == null)
                return;

            // Every cue id is registered one by one, then the complete id list is passed to
            // CheckCueList.
            List<int> cueIds = new List<int>();
            foreach (CueValueEventArgs cue in m_ControllerParameters.CueList)
            {
                CueParamsCheckedList.AddCue(cue.UniqueId);
                cueIds.Add(cue.UniqueId);
            }
            CueParamsCheckedList.CheckCueList(cueIds);
            // The checked cue has left the list, so nothing is checked. m_SelectPending makes the
            // next rebind check the selected cue's LastChecked cell.
            if(!cueIds.Contains(m_CheckedCueId))
            {
                m_CheckedCueId = -1;
                m_SelectPending = true;
            }

            // Each single-column flag uses the same steps. The header is reset before it is
            // highlighted because ApplyHeaderHighlight inserts two more rectangles on every call,
            // and only ResetBorderAppearance removes them. For example, SkipBypass true twice in a
            // row still leaves a single highlight.
            if (m_ControllerParameters.SkipBypass)
            {
                ResetHeader(CueElements.Skip);
                CueParamsCheckedList.AddBypass(CueElements.Skip);
                HighlightHeader(CueElements.Skip);
            }
            else
            {
                CueParamsCheckedList.RemoveBypass(CueElements.Skip);
                ResetHeader(CueElements.Skip);
            }

            if (m_ControllerParameters.BypassTriggerTimes)
            {
                ResetHeader(CueElements.TriggerTime);
                CueParamsCheckedList.AddBypass(CueElements.TriggerTime);
                HighlightHeader(CueElements.TriggerTime);
            }
            else
            {
                CueParamsCheckedList.RemoveBypass(CueElements.TriggerTime);
                ResetHeader(CueElements.TriggerTime);
            }

            // BypassInputActions holds one flag per input column, with index i mapped to
            // InputRouterAction + i. Any false flag also removes the whole-group InputActions
            // bypass. For example, [false, true, false] leaves only InputRouterAction + 1 bypassed
            // and highlights the input header.
            int inputIndex = 0;
            bool inputBypassed = false;
            if (m_ControllerParameters.BypassInputActions != null)
            {
                // A null flag array leaves the input bypass entries as they were; inputBypassed
                // then stays false, so the header is only reset.
                ResetHeader("input");
                foreach (bool bypass in m_ControllerParameters.BypassInputActions)
                {
                    if (bypass)
                    {
                        CueParamsCheckedList.AddBypass(CueElements.InputRouterAction + inputIndex);
                        inputBypassed = true;
                    }
                    else
                    {
                        CueParamsCheckedList.RemoveBypass(CueElements.InputActions);
                        CueParamsCheckedList.RemoveBypass(CueElements.InputRouterAction + inputIndex);
                    }
                    inputIndex++;
                }
            }

            // The header name "input" is matched by substring, so every header border whose name
            // contains it is reset or highlighted together.
            if (!inputBypassed)
            {
                ResetHeader("input");
            }
            else
            {
                HighlightHeader("input");
            }

            // Same handling as the inputs, over the BypassOutputActions flags, OutputRouterAction
            // + i and the OutputActions group entry.
            int outputIndex = 0;
            bool outputBypassed = false;
            if (m_ControllerParameters.BypassOutputActions != null)
            {
                ResetHeader("output");
                foreach (bool bypass in m_ControllerParameters.BypassOutputActions)
                {
                    if (bypass)
                    {
                        CueParamsCheckedList.AddBypass(CueElements.OutputRouterAction + outputIndex);
                        outputBypassed = true;
                    }
                    else
                    {
                        CueParamsCheckedList.RemoveBypass(CueElements.OutputActions);
                        CueParamsCheckedList.RemoveBypass(CueElements.OutputRouterAction + outputIndex);
                    }
                    outputIndex++;
                }
            }

            if (!outputBypassed)
            {
                ResetHeader("output");
            }
            else
            {
                HighlightHeader("output");
            }
            // Crossfade and auto-transition bypass follow the reset-then-highlight steps used for
            // Skip and TriggerTime.
            if (m_ControllerParameters.CrossfadeBypass)
            {
                ResetHeader(CueElements.CrossfadeTime);
                CueParamsCheckedList.AddBypass(CueElements.CrossfadeTime);
                HighlightHeader(CueElements.CrossfadeTime);
            }
            else
            {
                CueParamsCheckedList.RemoveBypass(CueElements.CrossfadeTime);
                ResetHeader(CueElements.CrossfadeTime);
            }

            if (m_ControllerParameters.TransitionBypass)
            {
                ResetHeader(CueElements.AutoTransitionTime);
                CueParamsCheckedList.AddBypass(CueElements.AutoTransitionTime);
                HighlightHeader(CueElements.AutoTransitionTime);
            }
            else
            {
                CueParamsCheckedList.RemoveBypass(CueElements.AutoTransitionTime);
                ResetHeader(CueElements.AutoTransitionTime);
            }

            // GroupEditBypass takes precedence. While it is on, CueParamsCheckedList.GroupEditAll
            // is not touched and the header is highlighted; GetHighlightBrush then gives red, or
            // green when GroupEditAll is also set.
            if (m_ControllerParameters.GroupEditBypass)
            {
                ResetHeader(CueElements.GroupId);
                CueParamsCheckedList.AddBypass(CueElements.GroupId);
                HighlightHeader(CueElements.GroupId);
            }
            else
            {
                CueParamsCheckedList.RemoveBypass(CueElements.GroupId);
                ResetHeader(CueElements.GroupId);
                // Without the bypass, GroupEditAll is copied across. When it is true the group
                // header is highlighted, and GetHighlightBrush picks CueGreenBrush for it.
                if (m_ControllerParameters.GroupEditAll)
                {
                    CueParamsCheckedList.GroupEditAll = true;
                    HighlightHeader(CueElements.GroupId);
                }
                else
                {
                    CueParamsCheckedList.GroupEditAll = false;
                    ResetHeader(CueElements.GroupId);
                }
            }

            // The Select list is rebuilt from scratch. Each cue whose Select cell is checked is
            // added again with its current position in CueList; for example, a selected cue that
            // is now third gets index 2.
            CueParamsCheckedList.ClearSelectedList();
            foreach (CueValueEventArgs cue in m_ControllerParameters.CueList)
            {
                if (CueParamsCheckedList.GetCheckedParam(cue.UniqueId, CueElements.Select))
                {
                    CueParamsCheckedList.CheckCueSelectParam(cue.UniqueId, index);
                }
                index++;
            }

            // The edit list is rewritten when Select is bypassed, which means every cue. It is
            // also rewritten when the checked list's count differs from EditList's count; two
            // lists of equal size with different ids do not trigger a rewrite.
            if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.Select))
            {
                UpdateEditList();
            }
            else if (EditList != null &&
                     CueParamsCheckedList.EditList.Count != EditList.Count)
            {
                UpdateEditList();
            }

            // Finds the position of SelectedCueId. If no cue matches, index ends at CueList.Count.
            index = 0;
            foreach (CueValueEventArgs cueValueEventArgs in m_ControllerParameters.CueList)
            {
                if (cueValueEventArgs.UniqueId == m_ControllerParameters.SelectedCueId)
                    break;

                index++;
            }

            // -1 means no current group. It is only replaced when the current cue's group is
            // active and the current cue is found in the list.
            CueParamsCheckedList.CurrentGroup = -1;

            if (m_ControllerParameters.CurrentCuesGroupActive)
            {
                foreach (CueValueEventArgs cue in m_ControllerParameters.CueList)
                {
                    if (cue.UniqueId == m_ControllerParameters.CurrentCueId)
                    {
                        CueGroupId currentGroupId = cue.GroupId;
                        CueParamsCheckedList.CurrentGroup = currentGroupId.GroupId;
                        break;
                    }
                }
            }

            // The selected cue's position is passed so that UpdateCueRows can scroll to it if the
            // selection changed.
            UpdateCueRows(index);
        }


        /// <summary>
        /// Rebinds the rows at the checked cue's position. When m_CheckedCueId is -1 or missing,
        /// the position found is CueList.Count.
        /// </summary>
        private void RefreshToCheckedCue()
        {
            if (m_ControllerParameters == null)
                return;
            var index = 0;
            foreach (var _Cue in m_ControllerParameters.CueList)
            {
                if (_Cue.UniqueId == m_CheckedCueId)
                {
                    break;
                }
                index++;
            }
            UpdateCueRows(index);
        }

        /// <summary>
        /// Binds each CueParams child of m_CueRowsGrid, in child order, to consecutive cues
        /// starting at m_BaseIndex. It hides rows past the end of the list, shows CueEmpty
        /// placeholders after a hidden row, and applies any pending selection.
        /// </summary>
        private void UpdateCueRows(int cueIndex)
        {
            if (m_ControllerParameters == null)
                return;
            int index = 0;
            bool setIndex = false;
            // The window only moves when SelectedCueId is new. With 11 children, m_BaseIndex 0 and
            // the selected cue at index 12, 12 > 0 + 10 - 1, so m_BaseIndex becomes 12 + 1 - 10 =
            // 3 and the selected cue lands in the last slot.
            if (m_LastSelectedCueId != m_ControllerParameters.SelectedCueId)
            {
                // Scrolling up is direct: a selected cue above the window becomes the first row.
                if (cueIndex < m_BaseIndex)
                    m_BaseIndex = cueIndex;
                else if (cueIndex > m_BaseIndex + (m_CueRowsGrid.Children.Count - 1) - 1)
                    m_BaseIndex = cueIndex + 1 - (m_CueRowsGrid.Children.Count - 1);

                m_LastSelectedCueId = m_ControllerParameters.SelectedCueId;
            }
            // The parameter has now served its purpose. From here it is the running list position,
            // starting at m_BaseIndex.
            cueIndex = m_BaseIndex;
            foreach (UIElement element in m_CueRowsGrid.Children)
            {
                if (element is CueParams)
                {
                    // A row is bound only while its slot number is below the cue count and the
                    // list position is inside CueList. Any other row is hidden below.
                    if (index < m_ControllerParameters.CueList.Count && cueIndex < m_ControllerParameters.CueList.Count && cueIndex >= 0)
                    {
                        var _Cue = ((CueParams) element);
                        _Cue.UniqueCueID = m_ControllerParameters.CueList[cueIndex].UniqueId;
                        _Cue.CurrentCueID = m_ControllerParameters.CurrentCueId;
                        _Cue.SelectedCueID = m_ControllerParameters.SelectedCueId;
                        _Cue.Skip = m_ControllerParameters.CueList[cueIndex].Skip;
                        _Cue.SceneName = m_ControllerParameters.CueList[cueIndex].SceneName;
                        _Cue.Notes = m_ControllerParameters.CueList[cueIndex].Notes;
                        _Cue.ID = m_ControllerParameters.CueList[cueIndex].CueNumber;
                        _Cue.Group = m_ControllerParameters.CueList[cueIndex].GroupId.GroupId;
                        // GroupActiveStates is read at the same position as CueList, so the two
                        // lists must have matching lengths.
                        _Cue.GroupActive = m_ControllerParameters.GroupActiveStates[cueIndex];
                        _Cue.AllGroup = m_ControllerParameters.GroupEditAll;
                        _Cue.CurrentCuesGroupActive = m_ControllerParameters.CurrentCuesGroupActive;
                        // The "has changes" mark goes only on the current cue's row, and only when
                        // CurrentHasChanges is set.
                        _Cue.CueChanges = m_ControllerParameters.CurrentHasChanges && m_ControllerParameters.CueList[cueIndex].UniqueId == m_ControllerParameters.CurrentCueId;
                        // Formats with three integer digits and two decimals: 5.5 gives "005.50"
                        // and 123.456 gives "123.46".
                        _Cue.FadeTime =
                            String.Format("{0:000.00}", m_ControllerParameters.CueList[cueIndex].CrossfadeTime);
                        _Cue.TriggerTime = m_ControllerParameters.CueList[cueIndex].TriggerTime;
                        _Cue.TransitionTime =
                            m_ControllerParameters.CueList[cueIndex].AutoTransitionTime;
                        _Cue.InputActions = m_ControllerParameters.CueList[cueIndex].InputActions;
                        _Cue.OutputActions = m_ControllerParameters.CueList[cueIndex].OutputActions;

                        // Consumed once after a reset. The selected cue's row checks its
                        // LastChecked cell and becomes m_CheckedCueId. In that pass StartCueEdit
                        // is raised here and again by the next block.
                        if (m_SelectPending && _Cue.UniqueCueID == m_ControllerParameters.SelectedCueId)
                        {
                            m_SelectPending = false;

                            CueParamsCheckedList.CheckCueParam(_Cue.UniqueCueID, CueParamsCheckedList.LastChecked);
                            m_CheckedCueId = _Cue.UniqueCueID;
                            RaiseStartCueEdit(_Cue.GetBorderByType(CueParamsCheckedList.LastChecked));

                        }
                        // On every rebind where the selected cue is visible, StartCueEdit is
                        // raised for its LastChecked border.
                        if (_Cue.UniqueCueID == m_ControllerParameters.SelectedCueId)
                        {
                            RaiseStartCueEdit(_Cue.GetBorderByType(CueParamsCheckedList.LastChecked));
                        }

                        // UpdateParams runs after all the fields above are assigned, so the row
                        // refreshes from a complete set of values.
                        _Cue.UpdateParams();
                        _Cue.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ((CueParams) element).Skip = false;
                        // Hidden, unlike Collapsed, keeps the row's layout space. Its Skip is
                        // cleared first so no stale flag remains on the unused row.
                        element.Visibility = Visibility.Hidden;
                        setIndex = true;
                    }
                    index++;
                    cueIndex++;
                }

                // A CueEmpty is shown only after some earlier CueParams child in the grid was
                // hidden, that is, when the list ended before the window did. A CueEmpty placed
                // before the rows would always stay hidden.
                if (element is CueEmpty)
                {
                    if (setIndex)
                    {
                        element.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        element.Visibility = Visibility.Hidden;
                    }
                }
            }
            // A selection recorded by CueParams_SelectedCueChanged is applied only after the rows
            // have been rebound. The id is the one recorded when the selection was made.
            if (m_PendingSelection)
            {
                m_PendingSelection = false;
                // All checks are cleared so only the recorded cell is checked. This path does not
                // change LastChecked.
                CueParamsCheckedList.UncheckAll();
                CueParamsCheckedList.CheckCueParam(m_PendingCueId, m_PendingBorder.BorderType);
                RaiseStartCueEdit(m_PendingBorder);
                m_CheckedCueId = m_PendingCueId;
                UpdateParamsAndEditSelection();
            } 
        }

        /// <summary>
        /// Refreshes every row, then sets EditIsSelected from the Select bypass and the checked
        /// edit list.
        /// </summary>
        private void UpdateParamsAndEditSelection()
        {
            foreach (UIElement element in m_CueRowsGrid.Children)
            {
                if (element is CueParams)
                {
                    ((CueParams)element).UpdateParams();
                }
            }
            // A bypassed Select column counts as every cue selected, so EditIsSelected is true
            // even when the checked edit list is empty.
            if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.Select))
            {
                EditIsSelected = true;
            }
            else
            {
                if (CueParamsCheckedList.EditList.Count != 0)
                {
                    EditIsSelected = true;
                }
                else
                {
                    EditIsSelected = false;
                }
            }
        }

        /// <summary>
        /// Passes CurrentProgressCueId to each row's crossfade refresh.
        /// </summary>
        private void UpdateCrossfadeProgress()
        {
            foreach (UIElement element in m_CueRowsGrid.Children)
            {
                if (element is CueParams)
                {
                    ((CueParams)element).UpdateCrossfadeProgress(CurrentProgressCueId);
                }
            }
        }

        /// <summary>
        /// Passes CurrentProgressCueId to each row's auto-transition refresh.
        /// </summary>
        private void UpdateAutoTransitionProgress()
        {
            foreach (UIElement element in m_CueRowsGrid.Children)
            {
                if (element is CueParams)
                {
                    ((CueParams)element).UpdateAutoTransitionProgress(CurrentProgressCueId);
                }
            }
        }

        /// <summary>
        /// Builds the id list published through EditList. With Select bypassed it is every cue id
        /// in list order; otherwise it is the Value of each entry in CueParamsCheckedList.EditList.
        /// </summary>
        private void UpdateEditList()
        {
            if (m_ControllerParameters == null)
                return;
            List<int> editList = new List<int>();
            // Select bypassed stands for all cues, so the checked edit list is ignored here.
            if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.Select))
            {
                foreach (var cue in m_ControllerParameters.CueList)
                {
                    editList.Add(cue.UniqueId);
                }
            }
            else
            {
                foreach (var temp in CueParamsCheckedList.EditList)
                {
                    editList.Add(temp.Value);
                }
            }

            // A new list is assigned on every call, so the property change fires even when the ids
            // are the same.
            EditList = editList;
        }

        /// <summary>
        /// Records the pressed element and highlights it; the action itself waits for the matching
        /// release in HandleRelease.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            m_PressedSource = e.OriginalSource;

            ShowPressHighlight(e.OriginalSource);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            HandleRelease(e.OriginalSource);
        }

        /// <summary>
        /// Tracks only the first finger. It captures that touch on the pressed element so TouchUp
        /// is raised there even if the finger slides off it, then records the start point for drag
        /// measurement.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            if (m_TouchId != -1)
                return;
            m_TouchId = e.TouchDevice.Id;
            if(e.OriginalSource is UIElement)
                ((UIElement)e.OriginalSource).CaptureTouch(e.TouchDevice);

            m_LastTouchPosition = e.GetTouchPoint(m_CueListGrid);
            m_PressedSource = e.OriginalSource;
            ShowPressHighlight(e.OriginalSource);
            e.Handled = true;
        }

        /// <summary>
        /// Handles the release of the tracked touch only. The capture is released when that element
        /// still holds it, then the release goes through the same HandleRelease path as the mouse.
        /// </summary>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);

            if (m_TouchId != e.TouchDevice.Id)
                return;
            m_TouchId = -1;
            // The cast is done only when the captured element is the original source, so that
            // source is a UIElement.
            if (e.TouchDevice.Captured == e.OriginalSource)
            {
                ((UIElement) e.OriginalSource).ReleaseTouchCapture(e.TouchDevice);
            }
            HandleRelease(e.OriginalSource);
            e.Handled = true;
        }

        /// <summary>
        /// Scrolls by wheel delta / 60 rows: a typical notch of -120 moves the window two rows
        /// down. The result is clamped between 0 and CueList.Count - (Children.Count - 2).
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            if (m_ControllerParameters == null)
                return;

            // When the list fits in the window, the wheel only resets m_BaseIndex to 0.
            if (m_ControllerParameters.CueList.Count > m_CueRowsGrid.Children.Count - 2)
            {
                m_BaseIndex -= e.Delta / 60;
                // For example, with 30 cues and 12 children the first row can be at most position
                // 20, so 19 plus 2 is clamped to 20.
                if (m_BaseIndex > m_ControllerParameters.CueList.Count - (m_CueRowsGrid.Children.Count - 2))
                {
                    m_BaseIndex = m_ControllerParameters.CueList.Count -
                                  (m_CueRowsGrid.Children.Count - 2);
                }
                if (m_BaseIndex < 0)
                {
                    m_BaseIndex = 0;
                }
                UpdateCueRows(m_BaseIndex);
            }
            else
            {
                m_BaseIndex = 0;
                UpdateCueRows(m_BaseIndex);
            }
        }

        /// <summary>
        /// Turns a vertical drag of the tracked touch into row scrolling, and cancels the pending
        /// press once the finger moves more than c_MinMoveToScroll on either axis.
        /// </summary>
        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {
            TouchPoint touchPoint = null;
            double distanceY = 0.0;
            double distanceX = 0.0;
            base.OnPreviewTouchMove(e);

            if (m_TouchId != e.TouchDevice.Id)
                return;

            // Drops moves until c_ScrollThreshold has passed, in Stopwatch timestamp units,
            // since the last handled move, so scroll steps are spaced apart.
            if (Stopwatch.GetTimestamp() -
                m_LastScrollExecution <
                (long)(c_ScrollThreshold.TotalSeconds * Stopwatch.Frequency))
                return;
            if (m_ControllerParameters == null)
                return;
            // The timestamp is updated before the distance test, so even a small move starts the
            // next waiting period.
            m_LastScrollExecution = Stopwatch.GetTimestamp();


            // Null until the first touch-down, and then no distance can be measured.
            if (m_LastTouchPosition != null)
            {
                touchPoint = e.GetTouchPoint(m_CueListGrid);
                distanceY = m_LastTouchPosition.Position.Y - touchPoint.Position.Y;
                distanceX = m_LastTouchPosition.Position.X - touchPoint.Position.X;

                // distanceY is last Y minus new Y, so a finger moving up scrolls forward. A move
                // from 300 to 255 gives 45, so two rows. A move down of 45 gives (int)(-2.25) =
                // -2.
                if (Math.Abs(distanceY) > c_MinMoveToScroll)
                {
                    m_LastTouchPosition = touchPoint;
                    m_PressedSource = null;
                    ClearPressHighlight();

                    // The cast truncates toward zero, so any move between 20 and 39 pixels scrolls
                    // exactly one row in its direction.
                    m_BaseIndex += (int)(distanceY / c_MinMoveToScroll);
                    if (m_BaseIndex > m_ControllerParameters.CueList.Count - (m_CueRowsGrid.Children.Count - 2))
                    {
                        m_BaseIndex = m_ControllerParameters.CueList.Count - (m_CueRowsGrid.Children.Count - 2);
                    }
                    if (m_BaseIndex < 0)
                    {
                        m_BaseIndex = 0;
                    }
                    UpdateCueRows(m_BaseIndex);
                }
                // A horizontal move only cancels the press; it never scrolls.
                if (Math.Abs(distanceX) > c_MinMoveToScroll)
                {
                    m_LastTouchPosition = touchPoint;
                    m_PressedSource = null;
                    ClearPressHighlight();
                }
            }
        }

        /// <summary>
        /// Clears any old highlight, then attaches the overlay or halo to the pressed element
        /// according to its type: Border, Ellipse or Grid.
        /// </summary>
        private void ShowPressHighlight(object source)
        {
            ClearPressHighlight();

            m_HighlightedSource = source;
            if (source is Border)
            {
                Border border = (Border)source;
                // The current-cue cell is outlined in lime. Other cells use the application's
                // HighlightBrush, and other borders use GetHighlightBrush.
                if (source is CueParamBorder)
                {
                    if (((CueParamBorder) source).BorderType == CueElements.Current)
                    {
                        m_OverlayRect.Stroke = Brushes.Lime;
                    }
                    else
                    {
                        m_OverlayRect.Stroke = (SolidColorBrush)Application.Current.FindResource("HighlightBrush");
                    }
                }
                else
                {
                    m_OverlayRect.Stroke = GetHighlightBrush(border);
                }
                // An element already inside another panel cannot be inserted into a second one, so
                // the overlay is detached from any grid first.
                if (m_OverlayRect.Parent != null && m_OverlayRect.Parent is Grid)
                {
                    ((Grid)m_OverlayRect.Parent).Children.Remove(m_OverlayRect);
                }
                // The overlay is added last, so it draws over the cell's content. Clipping is
                // turned off and the margin is -8 so the glow spills past the cell;
                // ClearPressHighlight turns clipping back on.
                if (border.Child is Grid)
                {
                    ((Grid) border.Child).ClipToBounds = false;
                    ((Grid) border.Child).Children.Insert(((Grid) border.Child).Children.Count, m_OverlayRect);
                    m_OverlayRect.Margin = new Thickness(-8, -8, -8, -8);
                }
            }

            // A pressed Ellipse gets the red halo in its parent grid, with a -19 margin around it.
            if (source is Ellipse)
            {
                Ellipse elipse = (Ellipse)source;
                if (m_Cancelhalo.Parent != null && m_Cancelhalo.Parent is Grid)
                {
                    ((Grid)m_Cancelhalo.Parent).Children.Remove(m_Cancelhalo);
                }
                if (elipse.Parent is Grid)
                {
                    ((Grid) elipse.Parent).Children.Insert(((Grid) elipse.Parent).Children.Count, m_Cancelhalo);
                    m_Cancelhalo.Margin = new Thickness(-19, -19, -19, -19);
                }
            }

            // A pressed Grid gets the overlay at index 0, behind its other children.
            if(source is Grid)
            {
                m_OverlayRect.Stroke = (SolidColorBrush)Application.Current.FindResource("HighlightBrush");
                ((Grid)source).Children.Insert(0, m_OverlayRect);
                m_OverlayRect.Margin = new Thickness(-8, -8, -8, -8);
            }

        }

        /// <summary>
        /// Detaches the overlay and the halo from whatever grids hold them. It sets ClipToBounds
        /// back to true on the overlay's grid.
        /// </summary>
        private void ClearPressHighlight()
        {
            if (m_HighlightedSource != null)
            {
                m_HighlightedSource = null;
                if (m_OverlayRect.Parent != null && m_OverlayRect.Parent is Grid)
                {
                    ((Grid)m_OverlayRect.Parent).ClipToBounds = true;
                    ((Grid)m_OverlayRect.Parent).Children.Remove(m_OverlayRect);
                }
                if (m_Cancelhalo.Parent != null && m_Cancelhalo.Parent is Grid)
                {
                    ((Grid)m_Cancelhalo.Parent).Children.Remove(m_Cancelhalo);
                }
            }

        }

        /// <summary>
        /// Acts on a completed tap, where the release lands on the pressed element. Depending on
        /// its type the target is a cue cell, a header or filter border, a select circle, or a
        /// row's background grid.
        /// </summary>
        private void HandleRelease(object source)
        {
            ClearPressHighlight();

            // A drag sets m_PressedSource to null, and a release on a different element fails the
            // comparison; in both cases only the highlight is cleared.
            if (m_PressedSource != null && m_PressedSource == source)
            {
                if (source is CueParamBorder)
                {
                    CueParamBorder paramBorder = (CueParamBorder)source;
                    // The cell is cast to Grid and then to CueParams; these casts throw if the
                    // cell sits elsewhere in the visual tree.
                    Grid grid = (Grid)paramBorder.Parent;
                    CueParams parent = (CueParams)grid.Parent;
                    if (paramBorder.BorderType == CueElements.Current)//Clicked the current cue square, trigger edit mode
                    {
                        RaiseChangeSelectedCue(parent.UniqueCueID);
                        RaiseStartCueEdit(paramBorder);
                    }
                    else
                    {
                        // A tap on a cell that is already checked. A checked Skip cell toggles off
                        // a column-wide Skip bypass, or starts an edit when there is none. Any
                        // other checked cell is checked again and starts an edit, so the second
                        // tap on a cell opens editing.
                        if (CueParamsCheckedList.GetCheckedParam(parent.UniqueCueID, paramBorder.BorderType))
                        {
                            if (paramBorder.BorderType == CueElements.Skip)
                            {
                                if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.Skip))
                                {
                                    CueParamsCheckedList.RemoveBypass(CueElements.Skip);
                                }
                                else
                                {
                                    RaiseStartCueEdit(paramBorder);
                                }
                                return;
                            }
                            else 
                            {
                                this.ResetCheckedHeaders();
                                CueParamsCheckedList.CheckedColumn = CueElements.None;
                                RaiseChangeSelectedCue(parent.UniqueCueID);
                                if (paramBorder.BorderType != CueElements.Skip)
                                {
                                    CueParamsCheckedList.UncheckAll();
                                    CueParamsCheckedList.CheckCueParam(parent.UniqueCueID, paramBorder.BorderType);
                                    CueParamsCheckedList.LastChecked = paramBorder.BorderType;
                                    m_CheckedCueId = parent.UniqueCueID;
                                    RaiseStartCueEdit(paramBorder);
                                }
                            }
                        }
                        else if(paramBorder.BorderType != CueElements.Skip)
                        {
                            // First tap on an unchecked cell: it becomes the only checked cell and
                            // the selected cue. No edit is started here.
                            this.ResetCheckedHeaders();
                            CueParamsCheckedList.CheckedColumn = CueElements.None;
                            CueParamsCheckedList.UncheckAll();
                            CueParamsCheckedList.CheckCueParam(parent.UniqueCueID, paramBorder.BorderType);
                            CueParamsCheckedList.LastChecked = paramBorder.BorderType;
                            m_CheckedCueId = parent.UniqueCueID;
                            // Setting CheckedCueParam runs OnCheckedCueParamProperty only when the
                            // column changes. That callback checks the same cell again and rebinds
                            // the rows.
                            CheckedCueParam = CueParamsCheckedList.LastChecked;
                            RaiseChangeSelectedCue(m_CheckedCueId);
                        }
                        else
                        {
                            // An unchecked Skip cell clears any column-wide Skip bypass and starts
                            // an edit at once, without checking the cell.
                            if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.Skip))
                            {
                                CueParamsCheckedList.RemoveBypass(CueElements.Skip);
                            }
                            RaiseStartCueEdit(paramBorder);
                            return;
                        }
                        // Reached after a cell is checked, so every row and EditIsSelected reflect
                        // the new check.
                        UpdateParamsAndEditSelection();
                    }
                }
                else if (source is Border)
                {  
                    // For a border inside a row's FilterBaseElement, the row is selected with
                    // GroupId as LastChecked and CheckedCueParam, then the method returns.
                    Border border = (Border)source;
                    if (FindCueParent(border) is FilterBaseElement)
                    {
                        FilterBaseElement header = (FilterBaseElement)FindCueParent(border);
                        // The filter element is expected to sit in a Grid whose parent is the
                        // CueParams row; the casts throw otherwise.
                        Grid grid = (Grid)header.Parent;
                        CueParams parent = (CueParams)grid.Parent;
                        this.ResetCheckedHeaders();
                        CueParamsCheckedList.CheckedColumn = CueElements.None;
                        CueParamsCheckedList.UncheckAll();
                        CueParamsCheckedList.LastChecked = CueElements.GroupId;
                        m_CheckedCueId = parent.UniqueCueID;
                        RaiseChangeSelectedCue(m_CheckedCueId);
                        CheckedCueParam = CueParamsCheckedList.LastChecked;
                        return;
                    }
                    else if (border.Name.Contains("Header"))
                    {
                        // A header with any background other than HeadTableBrush is taken as
                        // highlighted, so this branch turns it off. ResetBorderAppearance assigns
                        // that same resource, so the reference comparison matches once the header
                        // is reset.
                        if (border.Background != (Brush)TryFindResource("HeadTableBrush"))
                        {
                            // Editable columns are every column except CueNumber, SceneName and
                            // None; the non-editable ones are handled as column checks in the else
                            // below.
                            if (IsEditableColumn(GetColumnType(border)))
                            {
                                if (GetColumnType(border) == CueElements.Skip)
                                {
                                    m_BypassStatus = false;
                                    RaiseStartCueEdit(border);
                                    return;
                                }
                                else if (GetColumnType(border) == CueElements.Select)
                                {
                                    // Un-bypassing Select goes straight back to the checked cues,
                                    // so the edit list is rebuilt right away.
                                    CueParamsCheckedList.RemoveBypass(GetColumnType(border));
                                    UpdateEditList();
                                }
                                else
                                {
                                    // The checked cell moves to this column on the checked cue's
                                    // row, and column-check mode ends.
                                    this.ResetCheckedHeaders();
                                    CueParamsCheckedList.UncheckAll();
                                    CueParamsCheckedList.CheckCueParam(m_CheckedCueId, GetColumnType(border));
                                    CueParamsCheckedList.LastChecked = GetColumnType(border);
                                    CueParamsCheckedList.CheckedColumn = CueElements.None;
                                    // If the whole input group is already bypassed, the tap only
                                    // reports false. Otherwise the three single-column input
                                    // bypasses become one InputActions bypass and true is
                                    // reported. For example, with InputGraphicsAction1 bypassed,
                                    // one tap leaves only InputActions.
                                    if (GetColumnType(border) == CueElements.InputRouterAction || GetColumnType(border) == CueElements.InputGraphicsAction1 || GetColumnType(border) == CueElements.InputGraphicsAction2)
                                    {
                                        if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.InputActions))
                                        {
                                            m_BypassStatus = false;
                                            RaiseStartCueEdit(border);
                                        }
                                        else
                                        {
                                            CueParamsCheckedList.RemoveBypass(CueElements.InputRouterAction);
                                            CueParamsCheckedList.RemoveBypass(CueElements.InputGraphicsAction1);
                                            CueParamsCheckedList.RemoveBypass(CueElements.InputGraphicsAction2);
                                            CueParamsCheckedList.AddBypass(CueElements.InputActions);
                                            m_BypassStatus = true;
                                            RaiseStartCueEdit(border);
                                        }
                                        return;
                                    }
                                    else if (GetColumnType(border) == CueElements.OutputRouterAction || GetColumnType(border) == CueElements.OutputGraphicsAction1 ||
                                        GetColumnType(border) == CueElements.OutputGraphicsAction2 || GetColumnType(border) == CueElements.OutputGraphicsAction3 ||
                                        GetColumnType(border) == CueElements.OutputGraphicsAction4 || GetColumnType(border) == CueElements.OutputGraphicsAction5 ||
                                        GetColumnType(border) == CueElements.OutputGraphicsAction6 || GetColumnType(border) == CueElements.OutputGraphicsAction7 ||
                                        GetColumnType(border) == CueElements.OutputHMIAction1)
                                    {
                                        // Same step for the output columns: the nine single-column
                                        // bypasses are folded into one OutputActions bypass unless
                                        // it is already set.
                                        if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.OutputActions))
                                        {
                                            m_BypassStatus = false;
                                            RaiseStartCueEdit(border);
                                        }
                                        else
                                        {
                                            CueParamsCheckedList.RemoveBypass(CueElements.OutputRouterAction);
                                            CueParamsCheckedList.RemoveBypass(CueElements.OutputGraphicsAction1);
                                            CueParamsCheckedList.RemoveBypass(CueElements.OutputGraphicsAction2);
                                            CueParamsCheckedList.RemoveBypass(CueElements.OutputGraphicsAction3);
                                            CueParamsCheckedList.RemoveBypass(CueElements.OutputGraphicsAction4);
                                            CueParamsCheckedList.RemoveBypass(CueElements.OutputGraphicsAction5);
                                            CueParamsCheckedList.RemoveBypass(CueElements.OutputGraphicsAction6);
                                            CueParamsCheckedList.RemoveBypass(CueElements.OutputGraphicsAction7);
                                            CueParamsCheckedList.RemoveBypass(CueElements.OutputHMIAction1);
                                            CueParamsCheckedList.AddBypass(CueElements.OutputActions);
                                            m_BypassStatus = true;
                                            RaiseStartCueEdit(border);
                                        }
                                        return;
                                    }
                                    else if(GetColumnType(border) == CueElements.GroupId)
                                    {
                                        // Each tap on a highlighted group header flips
                                        // m_BypassStatus. m_GroupEditAllStatus is the opposite of
                                        // CueParamsCheckedList.GroupEditAll.
                                        m_BypassStatus = !m_BypassStatus;
                                        m_GroupEditAllStatus = CueParamsCheckedList.GroupEditAll?false:true;
                                        RaiseStartCueEdit(border);
                                        return;
                                    }
                                    else if (GetColumnType(border) == CueElements.TriggerTime || GetColumnType(border) == CueElements.CrossfadeTime ||
                                        GetColumnType(border) == CueElements.AutoTransitionTime || GetColumnType(border) == CueElements.GroupId)
                                    {
                                        // For highlighted time columns the tap only reports false
                                        // and starts an edit; no bypass entry is removed here.
                                        m_BypassStatus = false;
                                        RaiseStartCueEdit(border);
                                        return;
                                    }
                                    else
                                    {
                                        // Any remaining editable column has its bypass removed
                                        // here, and execution falls through to
                                        // UpdateParamsAndEditSelection.
                                        CueParamsCheckedList.RemoveBypass(GetColumnType(border));
                                        m_BypassStatus = false;
                                    }
                                }
                            }
                            else
                            {
                                // A highlighted non-editable header ends column-check mode: the
                                // check moves to the checked cue's cell in that column, which
                                // becomes LastChecked.
                                this.ResetCheckedHeaders();
                                CueParamsCheckedList.UncheckAll();
                                CueParamsCheckedList.CheckCueParam(m_CheckedCueId, CueParamsCheckedList.CheckedColumn);
                                CueParamsCheckedList.LastChecked = CueParamsCheckedList.CheckedColumn;
                                CueParamsCheckedList.CheckedColumn = CueElements.None;
                            }
                        }
                        else
                        {
                            // This branch handles a plain header, so the tap turns the column's
                            // bypass on or enters column-check mode.
                            if (IsEditableColumn(GetColumnType(border)))
                            {
                                if (GetColumnType(border) == CueElements.Skip)
                                {
                                    // Bypassing Skip reports true and starts an edit without
                                    // moving the checked cell.
                                    CueParamsCheckedList.AddBypass(CueElements.Skip);
                                    m_BypassStatus = true;
                                    RaiseStartCueEdit(border);
                                    return;
                                }
                                else if (GetColumnType(border) == CueElements.Select)
                                {
                                    // Bypassing Select selects every cue, so the edit list is
                                    // rebuilt with all ids.
                                    CueParamsCheckedList.AddBypass(CueElements.Select);
                                    UpdateEditList();
                                }
                                else
                                {
                                    // As in the highlighted branch, the checked cell moves to this
                                    // column before the bypass is added.
                                    this.ResetCheckedHeaders();
                                    CueParamsCheckedList.UncheckAll();
                                    CueParamsCheckedList.CheckCueParam(m_CheckedCueId, GetColumnType(border));
                                    CueParamsCheckedList.LastChecked = GetColumnType(border);
                                    CueParamsCheckedList.CheckedColumn = CueElements.None;
                                    // Each time column adds its own bypass, reports true and
                                    // starts an edit.
                                    if (GetColumnType(border) == CueElements.TriggerTime)
                                    {
                                        CueParamsCheckedList.AddBypass(CueElements.TriggerTime);
                                        m_BypassStatus = true;
                                        RaiseStartCueEdit(border);
                                        return;
                                    }
                                    else if (GetColumnType(border) == CueElements.CrossfadeTime)
                                    {
                                        CueParamsCheckedList.AddBypass(CueElements.CrossfadeTime);
                                        m_BypassStatus = true;
                                        RaiseStartCueEdit(border);
                                        return;
                                    }
                                    else if (GetColumnType(border) == CueElements.AutoTransitionTime)
                                    {
                                        CueParamsCheckedList.AddBypass(CueElements.AutoTransitionTime);
                                        m_BypassStatus = true;
                                        RaiseStartCueEdit(border);
                                        return;
                                    }
                                    else if (GetColumnType(border) == CueElements.GroupId)
                                    {
                                        // Tapping a plain group header reports no bypass, but
                                        // GroupEditAll status true.
                                        m_BypassStatus = false;
                                        m_GroupEditAllStatus = true;
                                        RaiseStartCueEdit(border);
                                        return;
                                    }
                                    else if(GetColumnType(border) == CueElements.InputRouterAction || GetColumnType(border) == CueElements.InputGraphicsAction1 || 
                                        GetColumnType(border) == CueElements.InputGraphicsAction2)
                                    {
                                        // An input column is bypassed on its own here, not as the
                                        // whole InputActions group.
                                        CueParamsCheckedList.AddBypass(GetColumnType(border));
                                        m_BypassStatus = true;
                                        RaiseStartCueEdit(border);
                                        return;
                                    }
                                    else
                                    {
                                        // Output and other editable columns add their own bypass.
                                        // This path does not return, so it also reaches
                                        // UpdateParamsAndEditSelection.
                                        CueParamsCheckedList.AddBypass(GetColumnType(border));
                                        m_BypassStatus = true;
                                        RaiseStartCueEdit(border);
                                    }
                                }
                            }
                            else
                            {
                                // A non-editable header enters column-check mode. Setting
                                // CheckedCueParam runs its callback when the value changes and a
                                // cue is checked, and that callback highlights this header.
                                CueParamsCheckedList.CheckedColumn = GetColumnType(border);
                                CheckedCueParam = CueParamsCheckedList.CheckedColumn;
                                UpdateEditList();
                                RaiseStartCueEdit(border);
                            }
                        }
                    }
                    // Reached only by borders that did not return above; any whose name contains
                    // "empty" start an edit and skip the row refresh.
                    if (border.Name.Contains("empty"))
                    {
                        RaiseStartCueEdit(border);
                        return;
                    }

                    UpdateParamsAndEditSelection();
                }
                else if(source is Ellipse)
                {
                    // The select circle is expected four levels below its row (Grid, Border, Grid,
                    // CueParams); the casts throw if the tree differs.
                    Ellipse ellipse = (Ellipse)source;
                    Grid grid = (Grid)ellipse.Parent;
                    Border border1 = (Border)grid.Parent;
                    Grid grid1 = (Grid)border1.Parent;
                    CueParams parent = (CueParams)grid1.Parent;

                    // When every cue is selected through the bypass, a tap ends that bypass,
                    // resets the Select header and checks this cue's Select entry at its list
                    // position.
                    if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.Select))
                    {
                        CueParamsCheckedList.RemoveBypass(CueElements.Select);
                        ResetHeader(CueElements.Select);
                        CueParamsCheckedList.CheckCueSelectParam(parent.UniqueCueID, GetCueIndex(parent.UniqueCueID));
                    }
                    else if (CueParamsCheckedList.GetCheckedParam(parent.UniqueCueID, CueElements.Select))
                    {
                        // Without the bypass, the tap toggles this cue's own Select entry.
                        CueParamsCheckedList.UncheckCueSelectParam(parent.UniqueCueID);
                    }
                    else
                    {
                        CueParamsCheckedList.CheckCueSelectParam(parent.UniqueCueID, GetCueIndex(parent.UniqueCueID));
                    }

                    // Rows and EditIsSelected are refreshed from the new selection before EditList
                    // is rewritten.
                    UpdateParamsAndEditSelection();
                    UpdateEditList();
                }
                else if(source is Grid && ((Grid)source).Parent is CueParams)
                {
                    // A tap on a row's background grid only reports that cue as selected.
                    RaiseChangeSelectedCue(((CueParams)((Grid)source).Parent).UniqueCueID);
                }
            }
        }

        /// <summary>
        /// Returns the cue's position in CueList, CueList.Count when the id is absent, or 0 when no
        /// list is set.
        /// </summary>
        private int GetCueIndex(int cueId)
        {
            int index = 0;
            if (m_ControllerParameters == null)
                return 0;
            foreach (CueValueEventArgs cue in m_ControllerParameters.CueList)
            {
                if (cue.UniqueId == cueId)
                {
                    break;
                }
                index++;
            }
            return index;
        }

        /// <summary>
        /// Highlights a header: it paints the background and border with GetHighlightBrush, then
        /// adds a half-transparent CheckedOverBrush fill and a blurred rounded fill behind the
        /// text.
        /// </summary>
        private void ApplyHeaderHighlight(Border border)
        {
            Rectangle rect1 = new Rectangle();
            Rectangle rect2 = new Rectangle();
            BlurEffect bluref = new BlurEffect();
            // The brush depends on the column and on the group flags read from CueListParams, so a
            // header is red, green or HighlightBrush.
            Brush brush = GetHighlightBrush(border);
            border.Background = brush;
            border.BorderBrush = brush;

            rect1.Fill = (Brush)TryFindResource("CheckedOverBrush");
            rect1.IsHitTestVisible = false;
            rect1.Opacity = 0.5;
            rect2.RadiusX = 17;
            rect2.RadiusY = 17;
            rect2.IsHitTestVisible = false;
            rect2.Fill = brush;
            bluref.Radius = 10;
            rect2.Effect = bluref;
            // Both rectangles go in at index 0: rect2 first, then rect1 in front of it in order,
            // so rect1 draws beneath rect2 and both draw beneath the header's text.
            if (border.Child is Grid)
            {
                ((Grid) border.Child).Children.Insert(0, rect2);
                ((Grid) border.Child).Children.Insert(0, rect1);
                // Headers drawn red or green switch their TextBlocks to white;
                // ResetBorderAppearance turns them black again.
                if (UsesWhiteText(border))
                {
                    foreach(UIElement child in ((Grid) border.Child).Children)
                    {
                        if(child is TextBlock)
                        {
                            ((TextBlock)child).Foreground = Brushes.White;
                        }
                    }
                }

            }
            // rect1 covers the whole grid, while rect2 is inset by 5 so its blurred edge stays
            // inside the header.
            rect1.Margin = new Thickness(0, 0, 0, 0);
            rect2.Margin = new Thickness(5, 5, 5, 5);
        }

        /// <summary>
        /// Restores a border's plain look. Headers get HeadTableBrush, other borders the cue
        /// brushes. Every Rectangle in its child grid is removed and its text turns black.
        /// </summary>
        private void ResetBorderAppearance(Border border)
        {
            if (border.Name != null)
            {
                // Whether a border counts as a header is decided by "Header" in its Name, the same
                // test used by the highlight methods.
                if (border.Name.Contains("Header"))
                {
                    border.Background = (Brush)TryFindResource("HeadTableBrush");
                    border.BorderBrush = (Brush)TryFindResource("HeadElementsBorderBrush");
                }
                else
                {
                    border.Background = (Brush)TryFindResource("CueBackgroundBrush");
                    border.BorderBrush = (Brush)TryFindResource("CueBorderBrush");
                }
            }
            else
            {
                border.Background = (Brush)TryFindResource("CueBackgroundBrush");
                border.BorderBrush = (Brush)TryFindResource("CueBorderBrush");
            }

            // Every Rectangle child is removed, including the press overlay if it is attached at
            // that moment, not only the two added by ApplyHeaderHighlight.
            if (border.Child is Grid)
            {
                List<Rectangle> childs = new List<Rectangle>();
                foreach (var child in ((Grid)border.Child).Children)
                {
                    if (child is Rectangle)
                    {
                        childs.Add((Rectangle)child);
                    }
                    if (child is TextBlock)
                    {
                        ((TextBlock)child).Foreground = Brushes.Black;
                    }
                }

                // Rectangles are collected first and removed afterwards, so the children
                // collection is not changed while it is being enumerated.
                foreach (var whiteChild in childs)
                {
                    ((Grid)border.Child).Children.Remove(whiteChild);
                }
                childs.Clear();
            }
        }

        /// <summary>
        /// Mirrors GetHighlightBrush: CueNumber, SceneName and Select headers keep HighlightBrush
        /// and dark text. Every other header gets white text, including a group header that stays
        /// on HighlightBrush.
        /// </summary>
        private bool UsesWhiteText(Border border)
        {
            if (border.Name.Contains("Header"))
            {
                CueElements element = GetColumnType(border);
                switch (element)
                {
                    case CueElements.CueNumber:
                        return false;
                    case CueElements.SceneName:
                        return false;
                    case CueElements.Select:
                        return false;
                    default:
                        return true;
                }
            }
            else
            {
                return false;
            }
        }

        
        /// <summary>
        /// Chooses the highlight colour. Headers are red, except CueNumber, SceneName and Select,
        /// which use HighlightBrush, and GroupId, which depends on the group flags. A border inside
        /// a row's filter element uses that row's group LED colour.
        /// </summary>
        private Brush GetHighlightBrush(Border border)
        {
            Brush brush = (SolidColorBrush)TryFindResource("HighlightBrush");
            if (border.Name.Contains("Header"))
            {
                CueElements element= GetColumnType(border);
                switch (element)
                {
                    case CueElements.CueNumber:
                        break;
                    case CueElements.SceneName:
                        break;
                    case CueElements.Select:
                        break;
                    case CueElements.GroupId:
                        // GroupEditAll is checked before GroupEditBypass, so when both are set the
                        // header is green. When neither is set it keeps HighlightBrush.
                        if (CueListParams.GroupEditAll)
                        {
                            brush = (SolidColorBrush)TryFindResource("CueGreenBrush");
                        }
                        else if(CueListParams.GroupEditBypass)
                        {
                            brush = (SolidColorBrush)TryFindResource("CueRedBrush");
                        }
                        break;
                    default:
                        brush = (SolidColorBrush)TryFindResource("CueRedBrush");
                        break;
                }
            }
            else if (FindCueParent(border) is FilterBaseElement)
            {
                // The filter element is found first, then FindCueParent is run again from it,
                // upward to the owning row.
                FilterBaseElement header = (FilterBaseElement)FindCueParent(border);
                if (FindCueParent(header) is CueParams)
                {
                    CueParams parent = (CueParams)FindCueParent(header);
                    // Group 0 keeps HighlightBrush. Any other group indexes EditGroupLedColours
                    // directly and converts that colour to a brush.
                    if (parent.Group != 0)
                    {
                        LedColourType groupColour = ColourConstants.EditGroupLedColours[parent.Group];
                        brush =
                            (SolidColorBrush)
                            GUIUtils.ColorConverter.Instance.Convert(groupColour, typeof (SolidColorBrush), null,
                                                            CultureInfo.CurrentCulture);
                    }
                }
            }
            return brush;
        }


        /// <summary>
        /// Maps a border's Name to a column by case-sensitive substring. The tests run in a fixed
        /// order and the first match wins. Input and output headers return whichever of their
        /// columns is in play.
        /// </summary>
        public CueElements GetColumnType(Border header)
        {
            CueElements types = CueElements.None;
            if (header.Name != null)
            {
                if (header.Name.Contains("skip"))
                {
                    return types = CueElements.Skip;
                }
                if (header.Name.Contains("current"))
                {
                    return types = CueElements.Current;
                }
                if (header.Name.Contains("trigger"))
                {
                    return types = CueElements.TriggerTime;
                }
                // Input headers follow LastChecked when its enum name contains "Input". Otherwise
                // they use the first bypassed input column, then InputRouterAction. For example,
                // LastChecked TriggerTime with InputRouterAction + 1 bypassed gives
                // InputRouterAction + 1.
                if (header.Name.Contains("input"))
                {
                    if (CueParamsCheckedList.LastChecked.ToString().Contains("Input"))
                        return CueParamsCheckedList.LastChecked;

                    for (int i = 0; i < 3; i++)
                    {
                        if (CueParamsCheckedList.BypassOnColumns.Contains(
                            CueElements.InputRouterAction + i))
                        {
                            return CueElements.InputRouterAction + i;
                        }
                    }

                    return types = CueElements.InputRouterAction;
                }
                if (header.Name.Contains("fade"))
                {
                    return types = CueElements.CrossfadeTime;
                }
                // The match is case-sensitive, so only names containing capital "ID" map to
                // CueNumber.
                if (header.Name.Contains("ID"))
                {
                    return types = CueElements.CueNumber;
                }
                if (header.Name.Contains("scene"))
                {
                    return types = CueElements.SceneName;
                }
                // Output headers use the same order as input headers, over the nine output columns
                // starting at OutputRouterAction.
                if (header.Name.Contains("output"))
                {
                    if (CueParamsCheckedList.LastChecked.ToString().Contains("Output"))
                        return CueParamsCheckedList.LastChecked;

                    for (int i = 0; i < 9; i++)
                    {
                        if (CueParamsCheckedList.BypassOnColumns.Contains(
                            CueElements.OutputRouterAction + i))
                        {
                            return CueElements.OutputRouterAction + i;
                        }
                    }

                    return types = CueElements.OutputRouterAction;
                }
                if (header.Name.Contains("transition"))
                {
                    return types = CueElements.AutoTransitionTime;
                }
                if (header.Name.Contains("group"))
                {
                    return types = CueElements.GroupId;
                }
                if (header.Name.Contains("select"))
                {
                    return types = CueElements.Select;
                }
            }
            // A name with no known key, or a null name, gives None, which IsEditableColumn treats
            // as non-editable.
            return types;
        }

        /// <summary>
        /// Returns the name fragment that HighlightHeader(string) looks for. Every input column
        /// maps to "input" and every output column to "output", so one header stands for its whole
        /// group.
        /// </summary>
        private string GetColumnName(CueElements column)
        {
            switch (column)
            {
                case CueElements.Skip:
                    return "skip";
                case CueElements.Current:
                    return "current";
                case CueElements.TriggerTime:
                    return "trigger";
                case CueElements.InputRouterAction:
                    return "input";
                case CueElements.InputGraphicsAction1:
                    return "input";
                case CueElements.InputGraphicsAction2:
                    return "input";
                case CueElements.CrossfadeTime:
                    return "fade";
                case CueElements.CueNumber:
                    return "ID";
                case CueElements.SceneName:
                    return "scene";
                case CueElements.OutputRouterAction:
                    return "output";
                case CueElements.OutputGraphicsAction1:
                    return "output";
                case CueElements.OutputGraphicsAction2:
                    return "output";
                case CueElements.OutputGraphicsAction3:
                    return "output";
                case CueElements.OutputGraphicsAction4:
                    return "output";
                case CueElements.OutputGraphicsAction5:
                    return "output";
                case CueElements.OutputGraphicsAction6:
                    return "output";
                case CueElements.OutputGraphicsAction7:
                    return "output";
                case CueElements.OutputHMIAction1:
                    return "output";
                case CueElements.AutoTransitionTime:
                    return "transition";
                case CueElements.GroupId:
                    return "group";
                case CueElements.Select:
                    return "select";
                // None and any unlisted column give a single space.
                case CueElements.None:
                    return " ";
                default:
                    return " ";
            }
        }


        /// <summary>
        /// Walks up the visual tree until it reaches a FilterBaseElement or a CueParams row,
        /// returning null at the root. The first of the two found wins.
        /// </summary>
        private DependencyObject FindCueParent(DependencyObject child)
        {
            DependencyObject header = VisualTreeHelper.GetParent(child);
            if (header == null)
                return header;
            else if (header is FilterBaseElement)
                return header;
            else if (header is CueParams)
                return header;
            else
                return FindCueParent(header);
        }


        /// <summary>
        /// Resets only highlighted non-editable headers (CueNumber, SceneName, None), which mark
        /// column-check mode. Bypass highlights on editable headers stay as they are.
        /// </summary>
        private void ResetCheckedHeaders()
        {
            CueElements element = CueElements.None;
            foreach (var child in m_HeaderGrid.Children)
            {
                // A header counts as highlighted when its background is not HeadTableBrush, by the
                // same reference test used in HandleRelease.
                if (child is Border && ((Border)child).Background != (Brush)TryFindResource("HeadTableBrush") &&
                    ((Border)child).Name.Contains("Header"))
                {
                    element = GetColumnType((Border)child);
                    if (!IsEditableColumn(element))
                        ResetBorderAppearance((Border)child);
                }
            }
        }

        /// <summary>
        /// Matches headers through GetColumnType. An input or output header matches only the column
        /// it currently resolves to, which depends on LastChecked and the bypass set.
        /// </summary>
        private void ResetHeader(CueElements column)
        {
            foreach (var child in m_HeaderGrid.Children)
            {
                if (child is Border && ((Border)child).Name.Contains("Header") && (GetColumnType((Border)child) == column))
                {
                    ResetBorderAppearance((Border)child);
                }
            }
        }


        /// <summary>
        /// Uses the same matching as ResetHeader(CueElements). Calling it twice without a reset in
        /// between stacks a second pair of rectangles.
        /// </summary>
        private void HighlightHeader(CueElements column)
        {
            foreach (var child in m_HeaderGrid.Children)
            {
                if (child is Border && ((Border)child).Name.Contains("Header") && (GetColumnType((Border)child) == column))
                {
                    ApplyHeaderHighlight((Border)child);
                }
            }
        }

        /// <summary>
        /// Matches any border in the header grid whose Name contains the text, without also
        /// requiring "Header".
        /// </summary>
        private void ResetHeader(string name)
        {
            foreach (var child in m_HeaderGrid.Children)
            {
                if (child is Border && ((Border)child).Name.Contains(name))
                {
                    ResetBorderAppearance((Border)child);
                }
            }
        }

        /// <summary>
        /// Uses the same substring matching as ResetHeader(string), so every header whose name
        /// contains "input" or "output" is highlighted together.
        /// </summary>
        private void HighlightHeader(string name)
        {
            foreach (var child in m_HeaderGrid.Children)
            {
                if (child is Border && ((Border)child).Name.Contains(name))
                {
                    ApplyHeaderHighlight((Border)child);
                }
            }
        }

        /// <summary>
        /// Sets EditOn on the CueParams rows present now; rows are reused by UpdateCueRows, so the
        /// flag stays with each slot.
        /// </summary>
        private void EnableEdit()
        {
            foreach(var child in m_CueRowsGrid.Children)
            {
                if(child is CueParams)
                {
                    ((CueParams)child).EditOn = true;
                }
            }
        }

        private void DisableEdit()
        {
            foreach(var child in m_CueRowsGrid.Children)
            {
                if(child is CueParams)
                {
                    ((CueParams)child).EditOn = false;
                }
            }
        }

        /// <summary>
        /// Marks every current row as inhibited; ReleaseEditInhibit clears the same flag.
        /// </summary>
        private void InhibitEdit()
        {
            foreach(var child in m_CueRowsGrid.Children)
            {
                if(child is CueParams)
                {
                    ((CueParams)child).EditIsInhibited = true;
                }
            }
        }

        private void ReleaseEditInhibit()
        {
            foreach (var child in m_CueRowsGrid.Children)
            {
                if (child is CueParams)
                {
                    ((CueParams)child).EditIsInhibited = false;
                }
            }
        }

        /// <summary>
        /// Every column except CueNumber, SceneName and None counts as editable, including Current,
        /// Select and Skip.
        /// </summary>
        private bool IsEditableColumn(CueElements column)
        {
            if (column == CueElements.CueNumber || column == CueElements.SceneName || column == CueElements.None)
                return false;
            else
                return true;
        }

        #endregion
    }
}

/*
 * Converts a numeric Value, bounded by MinValue and MaxValue, into the Canvas position of an
 * enclosing EQThumbBox inside an EQThumbContainer. It also turns mouse, touch, pinch and wheel
 * input back into Value. On Loaded it walks up the tree to find the box and the container,
 * subscribes to their events, and then places the box. Orientation decides how input is handled:
 * Vertical, Horizontal and Diagonal map Value to a box position and back. HorizontalDrag and
 * VerticalDrag place the box from DragLocation and turn drag distance into Value changes, while
 * HorizontalScale and VerticalScale change Value only through pinches and the wheel while the box
 * is selected. A press records m_firstPos and m_pressedValue and sets the drag flags, each move
 * applies a delta, and the release clears the flags and reports the end through the box.
 */
namespace BrariTor {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.BrariTor.Helper;
    using PRIRORA.WpfCustomControls;
    using PRIRORA.GUIUtils;
    using PRIRORA.UtilsLib.Ranges;
    using System.ComponentModel;
    using PRIRORA.NetworkTypes;
    using PRIRORA.WpfCustomControls.PlotManipulation;

    /// <summary>
    /// A draggable thumb on a plot
    /// </summary>
    internal partial class PlotThumb : UserControl {

        #region Private Fields

        /// <summary>
        /// Marks that no drag is in progress when stored in m_pressedValue. UpdateValueFromDrag
        /// tests for the literal -1, so the two must stay equal.
        /// </summary>
        private const Double InvalidValue = -1;
        /// <summary>
        /// The mouse position on mouse down. 
        /// </summary>
        private Point m_firstPos = new Point(0, 0);


        /// <summary>
        /// Time that last mouse-up happened.
        /// </summary>
        private Int64 m_lastMouseUpTimestamp = Stopwatch.GetTimestamp();

        /// <summary>
        /// True while the thumb is being dragged with the mouse.
        /// </summary>
        private Boolean m_ignorePressedKnob;




        /// <summary>
        /// Distance threshold to not respond to user input. If it is moved less than the threshold.
        /// </summary>
        private const Int32 MouseMoveDeltaThreshold = 1;

        /// <summary>
        /// Last value computed for the thumb position.
        /// </summary>
        private double m_currentValue = -1;

        /// <summary>
        /// Value when the current drag started.
        /// </summary>
        private double m_pressedValue = InvalidValue;

        #endregion

        #region Public Static Fields
        /// <summary>
        /// Whether this thumb control is pannel mode (image thumb control)
        /// </summary>
        public static readonly DependencyProperty PannerModeProperty =
            DependencyProperty.Register(
            "PannerMode",
            typeof(Boolean),
            typeof(PlotThumb),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// Brush for the caption text while the box is unselected, used only when the
        /// CustomThumbStyle resource was found. Every change reruns UpdateSelectionVisual.
        /// </summary>
        public static readonly DependencyProperty ThumbColorProperty =
            DependencyProperty.Register("ThumbColor", typeof(Brush), typeof(PlotThumb), 
            new PropertyMetadata(OnThumbColorPropertyChanged));

        /// <summary>
        /// Input storage has been validated
        /// </summary>
        public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register(
            "InputValid",
            typeof(InputValidity),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(InputValidity.StorageValid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Output storage has been validated
        /// </summary>
        public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register(
            "OutputValid",
            typeof(OutputValidity),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(OutputValidity.StorageValid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Minimum value of our "Range" dependency
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue",
            typeof(Double),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (source, e) => ((PlotThumb)source).OnMinValueChanged())
            );

        /// <summary>
        /// Maximum value of our "Range" dependency
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue",
            typeof(Double),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (source, e) => ((PlotThumb)source).OnMaxValueChanged())
            );

        /// <summary>
        /// Pixel margin kept free at both the left and the right edge when MoveThumb or
        /// UpdateDragLocation places the box. For example, a limit of 10 with a 300 wide area and a
        /// 20 wide box keeps Canvas.Left between 10 and 270.
        /// </summary>
        public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register(
            "LeftRightLimit",
            typeof(Double),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            );

        /// <summary>
        /// Caption shown on the thumb; each change copies the string into m_textBlock.Content.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(String),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata("0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (source, e) => ((PlotThumb)source).OnTextChanged())
            );

        /// <summary>
        ///  Location & direction of over thumb control
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof(ControlOrientation),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata((source, e) => ((PlotThumb)source).OnOrientationChanged())
            );

        /// <summary>
        /// Make the thumb stick at the vertical center line
        /// </summary>
        public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register(
            "VCenter",
            typeof(Boolean),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(false,
            (source, e) => ((PlotThumb)source).UpdatePositionFromValue())
            );

        /// <summary>
        /// Make the thumb stick at the bottom (of the container)
        /// </summary>
        public static readonly DependencyProperty VBottomProperty = DependencyProperty.Register(
            "VBottom",
            typeof(Boolean),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(false,
            (source, e) => ((PlotThumb)source).UpdatePositionFromValue())
            );

        /// <summary>
        /// Make the thumb stick at the vertical right line
        /// </summary>
        public static readonly DependencyProperty HRightProperty = DependencyProperty.Register(
            "HRight",
            typeof(Boolean),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(false,
            (source, e) => ((PlotThumb)source).UpdatePositionFromValue())
            );

        /// <summary>
        /// When positive, replaces the container's actual height (Vertical) or width (Horizontal)
        /// as the travel length; see AvailableHeight and AvailableWidth. Changing it repositions
        /// the box.
        /// </summary>
        public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register(
            "AvailableSpace",
            typeof(Double),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(0.0, (source, e) => ((PlotThumb)source).UpdatePositionFromValue()));

        /// <summary>
        /// Pixel shift added in front of the travel area, read through YOffset and XOffset, which
        /// use it only while AvailableSpace is positive.
        /// </summary>
        public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register(
            "RequiredOffset",
            typeof(Double),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(0.0, (source, e) => ((PlotThumb)source).UpdatePositionFromValue())
            );

        /// <summary>
        /// Whether or not the valid is inversed
        /// </summary>
        public static readonly DependencyProperty InversedProperty = DependencyProperty.Register(
            "Inversed",
            typeof(bool),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(false, (source, e) => ((PlotThumb)source).UpdatePositionFromValue())
            );

        /// <summary>
        /// Whether or not it is scale-up or scale-down
        /// </summary>
        /// <remarks>
        /// Scale-up means that we are scaling the thumb control. We need to inverse the drag direction
        /// such that the further the thumb control moves, the more value it will be scaled.
        /// </remarks>
        public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register(
            "ScaleUp",
            typeof(bool),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(false)
            );

        /// <summary>
        /// Logical value of this thumb control
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(Double),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (source, e) => ((PlotThumb)source).UpdatePositionFromValue())
            );

        /// <summary>
        /// Is this plot thumb pressed?
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.Register(
            "IsPressed",
            typeof(bool),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            );

        /// <summary>
        /// Where did the user drop this thumb. 
        /// </summary>
        public static readonly DependencyProperty DragLocationProperty =
            DependencyProperty.Register(
            "DragLocation",
            typeof(Point),
            typeof(PlotThumb),
            new FrameworkPropertyMetadata(new Point(0, 0), (source, e) => ((PlotThumb)source).OnDragLocationChanged())
            );

        /// <summary>
        /// After the user drags and releases this thumb, this event is raised.
        /// So other classes can listen to this event.
        /// </summary>
        public static readonly RoutedEvent GroupMouseLeftButtonUpEvent =
            EventManager.RegisterRoutedEvent(
            "GroupMouseLeftButtonUp",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(PlotThumb));

        #endregion

        /// <summary>
        /// Nearest EQThumbContainer ancestor, found by LoadTemplateObjects. All Canvas coordinates
        /// are measured against it, and its events drive pinch, wheel and panner input.
        /// </summary>
        protected EQThumbContainer m_container;
        /// <summary>
        /// The EQThumbBox ancestor that is actually moved on the Canvas; every position write
        /// reaches it through VisualBoundingParent.
        /// </summary>
        protected EQThumbBox m_groupBox;
        /// <summary>
        /// True for the HorizontalScale and VerticalScale orientations. Such thumbs never map Value
        /// to a position and react only to pinch and wheel input.
        /// </summary>
        private Boolean inFlatMode;
        /// <summary>
        /// True for the HorizontalDrag and VerticalDrag orientations. In these, pointer positions
        /// are measured against the container, drags change Value through UpdateValueFromDrag, and
        /// the box is placed only from DragLocation.
        /// </summary>
        Boolean debugMode;
        /// <summary>
        /// Set in the constructor when CustomThumbStyle is found; it makes the unselected caption
        /// use ThumbColor instead of black.
        /// </summary>
        readonly Boolean assignedCaptionAsForeground;
        /// <summary>
        /// Treats values less than 0.01 apart as equal, so tiny recomputed changes don't write
        /// Value and trigger another round of callbacks. For example, 2.500 against 2.505 is not
        /// different, while 2.50 against 2.52 is.
        /// </summary>
        private static Boolean IsDifferent(double a, double b) {
            return Math.Abs(a - b) >= 0.01;
        }
        #region Public Properties
        /// <summary>
        /// Whether the thumb control is in pannel mode (for image thumb display)
        /// </summary>
        public bool PannerMode {
            get { return (bool)GetValue(PannerModeProperty); }
            set { SetValue(PannerModeProperty, value); }
        }


        public System.Windows.Media.Brush ThumbColor {
            get { return (System.Windows.Media.Brush)GetValue(ThumbColorProperty); }
            set { SetValue(ThumbColorProperty, value); }
        }


        /// <summary>
        /// Storage validity
        /// </summary>
        public InputValidity InputValid {
            get { return (InputValidity)GetValue(InputValidProperty); }
            set { SetValue(InputValidProperty, value); }
        }

        /// <summary>
        /// Storage validity
        /// </summary>
        public InputValidity OutputValid {
            get { return (InputValidity)GetValue(OutputValidProperty); }
            set { SetValue(OutputValidProperty, (OutputValidity)value); }
        }
        /// <summary>
        /// A range change only refreshes the cached AbsRange; the box is not repositioned until
        /// something else calls UpdatePositionFromValue.
        /// </summary>
        private void OnMinValueChanged() {
            UpdateRange();

        }

        /// <summary>
        /// Minimum value
        /// </summary>
        public double MinValue {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        private void OnMaxValueChanged() {
            UpdateRange();

        }

        /// <summary>
        /// Maximum value
        /// </summary>
        public double MaxValue {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double LeftRightLimit {
            get { return (double)GetValue(LeftRightLimitProperty); }
            set { SetValue(LeftRightLimitProperty, value); }
        }
        private void OnTextChanged() {
            m_textBlock.Content = Text;
        }


        public String Text {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// The mode flags must be refreshed before UpdatePositionFromValue runs, because that
        /// method returns early based on inFlatMode and debugMode.
        /// </summary>
        private void OnOrientationChanged() {
            UpdateScaleMode();
            UpdateDragMode();
            UpdatePositionFromValue();
        }

        /// <summary>
        ///  Location & direction of over thumb control
        /// </summary>
        public ControlOrientation Orientation {
            get { return (ControlOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }


        public bool VCenter {
            get { return (bool)GetValue(VCenterProperty); }
            set { SetValue(VCenterProperty, value); }
        }


        public bool VBottom {
            get { return (bool)GetValue(VBottomProperty); }
            set { SetValue(VBottomProperty, value); }
        }


        /// <summary>
        /// Make the thumb stick at the vertical right line
        /// </summary>
        public bool HRight {
            get { return (bool)GetValue(HRightProperty); }
            set { SetValue(HRightProperty, value); }
        }


        public double AvailableSpace {
            get { return (double)GetValue(AvailableSpaceProperty); }
            set { SetValue(AvailableSpaceProperty, value); }
        }

        public double RequiredOffset {
            get { return (double)GetValue(RequiredOffsetProperty); }
            set { SetValue(RequiredOffsetProperty, value); }
        }


        /// <summary>
        /// Whether or not the valid is inversed
        /// </summary>
        public bool Inversed {
            get { return (bool)GetValue(InversedProperty); }
            set { SetValue(InversedProperty, value); }
        }


        /// <summary>
        /// Whether or not it is scale-up or scale-down
        /// </summary>
        /// <remarks>
        /// Scale-up means that we are scaling the thumb control. We need to inverse the drag direction
        /// such that the further the thumb control moves, the more value it will be scaled.
        /// </remarks>
        public bool ScaleUp {
            get { return (bool)GetValue(ScaleUpProperty); }
            set { SetValue(ScaleUpProperty, value); }
        }




        /// <summary>
        /// Every change of Value, whether from a binding or from this control, reruns
        /// UpdatePositionFromValue through the property callback. That call holds back while a
        /// mouse drag is in progress.
        /// </summary>
        public double Value {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }


        /// <summary>
        /// True between an accepted BeginMouseDrag or BeginTouchDrag and the matching end. It binds
        /// two-way by default, so bound code can follow the press state.
        /// </summary>
        public bool IsPressed {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }


        /// <summary>
        /// Each change runs UpdateDragLocation, which acts only in the drag orientations: it clamps
        /// the point into the container and places the box there.
        /// </summary>
        public Point DragLocation {
            get { return (Point)GetValue(DragLocationProperty); }
            set { SetValue(DragLocationProperty, value); }
        }


        /// <summary>
        /// After the user drags and releases this thumb, this event is raised.
        /// So other classes can listen to this event.
        /// </summary>

        public event RoutedEventHandler GroupMouseLeftButtonUp {
            add {
                AddHandler(GroupMouseLeftButtonUpEvent, value);
            }
            remove {
                RemoveHandler(GroupMouseLeftButtonUpEvent, value);
            }
        }

        #endregion

        #region Private Properties

        #region UI Logical Indirection
        private void OnDragLocationChanged() {
            UpdateDragLocation();
        }



        /// <summary>
        /// Raised only from m_groupBox_LocationChangedEnd, for location-end events whose Source is
        /// not this control.
        /// </summary>
        private void RaiseGroupMouseLeftButtonUpEvent() {
            RaiseEvent(new RoutedEventArgs(GroupMouseLeftButtonUpEvent));
        }

        /// <summary>
        /// All Canvas.SetTop and SetLeft calls go through this property, so the whole group box
        /// moves, not only this control.
        /// </summary>
        private FrameworkElement VisualBoundingParent {
            get {
                return m_groupBox;
            }
        }


        /// <summary>
        /// Travel height in pixels: the container height, except that a positive AvailableSpace
        /// replaces it in Vertical orientation. For example, AvailableSpace 150 in a 200 tall
        /// container limits vertical travel to 150. Returns zero before the container is found.
        /// </summary>
        private Double AvailableHeight {
            get {
                if (m_container == null)
                    return 0;

                if (Orientation != ControlOrientation.Vertical || AvailableSpace <= 0) {
                    return m_container.ActualHeight;
                }

                return AvailableSpace;
            }
        }

        /// <summary>
        /// Same rule for width: AvailableSpace is used only in Horizontal orientation and only when
        /// positive.
        /// </summary>
        private Double AvailableWidth {
            get {
                if (m_container == null)
                    return 0;

                if (Orientation != ControlOrientation.Horizontal || AvailableSpace <= 0) {
                    return m_container.ActualWidth;
                }

                return AvailableSpace;
            }
        }

        /// <summary>
        /// empty space wanted atop the control.
        /// </summary>
        /// <remarks>
        /// In vertical mode, text content takes additional vertical space and we don't want control to overlap it
        /// We reserve a "YOffset" space atop the control. 
        /// This offset is in relation to the Canvas where this control is in.
        /// </remarks>
        private Double YOffset {
            get {
                // Both conditions must hold. For example, RequiredOffset 30 with AvailableSpace
                // 150 shifts every computed top down by 30, but with AvailableSpace 0 the offset
                // is ignored.
                if (Orientation == ControlOrientation.Vertical || Orientation == ControlOrientation.Diagonal) {
                    if (AvailableSpace > 0 && Math.Abs(RequiredOffset) > 0)
                        return RequiredOffset;
                }

                return 0;
            }
        }

        /// <summary>
        /// Horizontal counterpart of YOffset: RequiredOffset shifts the start of travel only in
        /// Horizontal orientation with a positive AvailableSpace.
        /// </summary>
        private Double XOffset {
            get {
                if (Orientation == ControlOrientation.Horizontal) {
                    if (AvailableSpace > 0 && Math.Abs(RequiredOffset) > 0)
                        return RequiredOffset;
                }

                return 0;
            }
        }

        /// <summary>
        /// Cached absolute span of the range, refreshed by UpdateRange. Every conversion between
        /// pixels and Value scales or divides by it, and a zero range makes those methods return
        /// without doing anything.
        /// </summary>
        private double AbsRange {
            get;
            set;
        }
        #endregion

        #region Helper
        /// <summary>
        /// Pinch and wheel input is honoured only in the scale orientations and only while the
        /// group box is selected. With several boxes in one container, only a selected one reacts.
        /// </summary>
        private bool ShouldHandleManipulation {
            get {
                return inFlatMode && m_groupBox.Selected;
            }
        }


        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Tracks touch dragging of the thumb.
        /// </summary>
        private TouchThumbDragTracker m_dragTracker;
        public PlotThumb() {
            // InitializeComponent creates the named XAML parts (m_thumbControl, ellipse,
            // m_textBlock, m_selectionGrid) used below and in the handlers, so it must run first.
            this.InitializeComponent();

            // The tracker is given GetTouchPosition, so touch points are measured against the
            // container in the drag orientations and against this control otherwise.
            m_dragTracker = new TouchThumbDragTracker(new TouchThumbDragTracker.GetTouchPoint(GetTouchPosition), null);

            Style s = TryFindResource("CustomThumbStyle") as Style;
            if (s != null) {
                m_thumbControl.Style = s;
                assignedCaptionAsForeground = true;
            }

            this.Focusable = false;

            // Property-changed callbacks don't run for default values, so the cached range and the
            // mode flags are initialised here from the default property values.
            UpdateRange();
            UpdateScaleMode();
            UpdateDragMode();
        }
        #endregion

        #region DependecyProperty Handlers

        private static void OnThumbColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ((PlotThumb)source).UpdateSelectionVisual();
        }

        #endregion

        #region Logical Methods

        /// <summary>
        /// The absolute difference keeps the range positive even when MinValue exceeds MaxValue.
        /// For example, MinValue 0 and MaxValue 10 give 10, and so do 10 and 0.
        /// </summary>
        private void UpdateRange() {
            AbsRange = Math.Abs(MaxValue - MinValue);
        }

        /// <summary>
        /// Is the thumb in a pinch/wheel scaling mode?
        /// </summary>
        private void UpdateScaleMode() {
            var m = Orientation;
            inFlatMode = (m == ControlOrientation.HorizontalScale || m == ControlOrientation.VerticalScale);
        }

        private void UpdateDragMode() {
            var m = Orientation;
            debugMode = (m == ControlOrientation.HorizontalDrag || m == ControlOrientation.VerticalDrag);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Expand the ellipse area so it has a larger touchable surface.
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
            base.OnRenderSizeChanged(sizeInfo);
            // At zero size the margin stays 0. Otherwise a margin of -10 lets the ellipse reach 10
            // pixels past each side of the control.
            if (this.ActualHeight == 0 || ActualWidth == 0) {
                ellipse.Margin = new Thickness(0);
            }
            else {
                ellipse.Margin = new Thickness(-10);
            }
        }

        /// <summary>
        /// User control has been loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Order matters: the box and container must be found before listeners are attached and
            // before either positioning method runs, since both return early while those fields
            // are null.
            LoadTemplateObjects();
            RegisterListeners();
            UpdatePositionFromValue();
            UpdateDragLocation();
        }

        private void LoadTemplateObjects() {
            // The walk starts at the logical Parent and then follows visual parents. Each
            // EQThumbBox seen overwrites m_groupBox, so the one nearest the container wins, and
            // the walk stops at the first EQThumbContainer. If none is found, m_container stays
            // null.
            for (DependencyObject parent = Parent; parent != null; parent = VisualTreeHelper.GetParent(parent)) {
                DependencyObject last = parent;
                var groupBox = last as EQThumbBox;
                if (groupBox != null) {
                    m_groupBox = groupBox;
                }
                var container = last as EQThumbContainer;
                if (container != null) {
                    m_container = container;
                    break;
                }
            }
            Boolean inDesignMode = DesignerProperties.GetIsInDesignMode(this);
        }


        /// <summary>
        /// Register events to group box and container
        /// </summary>
        private void RegisterListeners() {
            Boolean inDesignMode = DesignerProperties.GetIsInDesignMode(this);

            // Each subscription is removed before it is added, so running this again on a later
            // Loaded event still leaves exactly one handler per event.
            m_groupBox.LocationChanged -= this.m_groupBox_LocationChanged;
            m_groupBox.LocationChanged += this.m_groupBox_LocationChanged;
            m_groupBox.LocationChangedEnd -= this.m_groupBox_LocationChangedEnd;
            m_groupBox.LocationChangedEnd += this.m_groupBox_LocationChangedEnd;

            m_groupBox.SelectionChanged -= this.m_groupBox_SelectionChanged;
            m_groupBox.SelectionChanged += this.m_groupBox_SelectionChanged;
            UpdateSelectionVisual();

            m_container.ManipulationStarting -= this.m_container_ManipulationStarting;
            m_container.ManipulationStarting += this.m_container_ManipulationStarting;
            m_container.ManipulationStarted -= this.m_container_ManipulationStarted;
            m_container.ManipulationStarted += this.m_container_ManipulationStarted;
            m_container.ManipulationCompleted -= this.m_container_ManipulationCompleted;
            m_container.ManipulationCompleted += this.m_container_ManipulationCompleted;
            m_container.ManipulationDelta -= this.m_container_ManipulationDelta;
            m_container.ManipulationDelta += this.m_container_ManipulationDelta;
            m_container.MouseWheel -= this.m_container_MouseWheel;
            m_container.MouseWheel += this.m_container_MouseWheel;
            m_container.SizeChanged -= this.m_container_SizeChanged;
            m_container.SizeChanged += this.m_container_SizeChanged;



            // In panner mode the container itself starts, moves and ends drags, so a press
            // anywhere in the container moves this thumb, not only a press on the ellipse.
            if (PannerMode) {
                m_container.TouchDown -= this.m_container_TouchDown;
                m_container.TouchDown += this.m_container_TouchDown;
                m_container.TouchUp -= this.m_container_TouchUp;
                m_container.TouchUp += this.m_container_TouchUp;
                m_container.TouchMove -= this.m_container_TouchMove;
                m_container.TouchMove += this.m_container_TouchMove;

                m_container.MouseDown -= this.m_container_MouseDown;
                m_container.MouseDown += this.m_container_MouseDown;
                m_container.MouseUp -= this.m_container_MouseUp;
                m_container.MouseUp += this.m_container_MouseUp;
                m_container.MouseMove -= this.m_container_MouseMove;
                m_container.MouseMove += this.m_container_MouseMove;
            }
        }

        private void BringToFront(FrameworkElement t) {
            if (m_container == null)
                return;

            // Every EQThumbBox child is reset to Z index 0, and then t alone gets 1, so t is drawn
            // above all of those boxes.
            List<EQThumbBox> lt = m_container.Children.OfType<EQThumbBox>().ToList();

            foreach (EQThumbBox el in lt) {
                Panel.SetZIndex(el, 0);
            }

            Int32 index = 1;

            Panel.SetZIndex(t, index);
        }

        private Rect GetRect(FrameworkElement e) {
            Boolean inDesignMode = DesignerProperties.GetIsInDesignMode(this);

            // Both corners of e are converted into container coordinates, so boxes nested at
            // different depths can be compared for overlap.
            GeneralTransform childTransform = e.TransformToAncestor(m_container);
            Point topLeft = childTransform.Transform(new Point(0, 0));
            Point bottomRight = childTransform.Transform(new Point(e.ActualWidth, e.ActualHeight));
            Rect boundingBox = new Rect(topLeft, bottomRight);

            return boundingBox;
        }

        private void UpdateView() {
            if (m_container == null || m_groupBox == null)
                return;

            // Collects the other boxes in the container whose rectangles intersect this box. Only
            // the first match, in Children order, is brought to front, which makes an overlapped
            // neighbour reachable after a double-click or a touch release that asks for a reset.
            IEnumerable<FrameworkElement> allControls = from FrameworkElement child in m_container.Children
                                                        where child is EQThumbBox && child != m_groupBox
                                                        select child;

            IEnumerable<FrameworkElement> interestedControls = from FrameworkElement child in allControls
                                                               where GetRect(child).IntersectsWith(GetRect(m_groupBox))
                                                               select child;

            foreach (FrameworkElement child in interestedControls) {
                BringToFront(child);
                break;
            }
        }

        /// <summary>
        /// Whether the release happened within the system double-click time since the last mouse-up.
        /// </summary>
        /// <param name="release"></param>
        /// <returns></returns>
        private bool IsDoubleClick(Int64 release) {
            // Compares Stopwatch ticks with the double-click time converted from milliseconds to
            // ticks. For example, a frequency of 10,000,000 ticks per second and a 500 ms setting
            // give a window of 5,000,000 ticks.
            return (release - m_lastMouseUpTimestamp) < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000;
        }

        private static Boolean ExceedsMoveThreshold(Vector v) {
            // A move counts only when either axis changes by more than 1 pixel, so a single pixel
            // of jitter after the press does not move the thumb.
            return Math.Abs(v.X) > MouseMoveDeltaThreshold || Math.Abs(v.Y) > MouseMoveDeltaThreshold;
        }

        private Point GetMousePosition(MouseEventArgs e) {
            // In the drag orientations the position is taken against the container, so the vector
            // from m_firstPos is the total drag since the press and pairs with m_pressedValue.
            // Otherwise it is taken against this control, which moves with the box, so the vector
            // shrinks back as the box follows the pointer.
            return debugMode ? e.GetPosition(m_container) : e.GetPosition(this);
        }

        private TouchPoint GetTouchPosition(TouchEventArgs e) {
            return debugMode ? e.GetTouchPoint(m_container) : e.GetTouchPoint(this);
        }

        /// <summary>
        /// Update output (Value) from a pinch manipulation
        /// </summary>
        /// <param name="e"></param>
        private void ManipulateThumb(ManipulationDeltaEventArgs e) {
            
            if (!inFlatMode)
                return;
            // only neccessary when is a manipulation
            if (e.Manipulators.Count() < 2)
                return;

            Double range = AbsRange;
            if (range == 0) {
                return;
            }

            m_currentValue = Value;

            Double deltaScale = e.DeltaManipulation.Scale.X;
            // Scale is the zoom factor of this event, so Value moves by the zoom change times the
            // whole range. For example, range 10 and factor 1.1 give -1: with ScaleUp this is
            // subtracted and Value rises by 1, otherwise it is added and Value falls by 1.
            Double changedRange = (1 - deltaScale) * range;

            if (ScaleUp) {
                m_currentValue = m_currentValue - changedRange;
            }
            else {
                m_currentValue = m_currentValue + changedRange;
            }

            // The result goes through RangeLimitHelper.RangeLimit with MinValue and MaxValue. The
            // event stays unhandled when Value would change by less than 0.01.
            m_currentValue = RangeLimitHelper.RangeLimit(m_currentValue, MinValue, MaxValue);
            if (!IsDifferent(Value, m_currentValue))
                return;

            Value = m_currentValue;
            e.Handled = true;

        }

        private void HandleMouseWheel(MouseWheelEventArgs e) {
            if (!inFlatMode)
                return;

            Double range = AbsRange;
            if (range == 0) {
                return;
            }

            m_currentValue = Value;

            // Each wheel event moves Value by one twentieth of the range in the direction of
            // Delta's sign, whatever Delta's size. For example, range 10 gives steps of 0.5.
            Double unit = range / 20;

            if (e.Delta > 0) {
                m_currentValue = m_currentValue + unit;
            }
            else {
                m_currentValue = m_currentValue - unit;
            }

            m_currentValue = RangeLimitHelper.RangeLimit(m_currentValue, MinValue, MaxValue);
            if (!IsDifferent(Value, m_currentValue))
                return;

            Value = m_currentValue;
            e.Handled = true;
            return;
        }

        private void UpdateDragLocation() {
            // Only the drag orientations place the box from DragLocation; the others place it from
            // Value.
            if (!debugMode)
                return;


            if (m_groupBox == null)
                return;

            Point tmp = DragLocation;

            Double left = tmp.X;
            // Left is held between LeftRightLimit and the width minus the box width minus
            // LeftRightLimit. For example, width 300, box 20 and limit 10 allow 10 to 270.
            if (left > AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit) {
                left = AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
            }
            else if (left < LeftRightLimit) {
                left = LeftRightLimit;
            }

            Double top = tmp.Y;
            // Top is held between 0 and the travel height minus the box height.
            if (top > AvailableHeight - m_groupBox.ActualHeight) {
                top = AvailableHeight - m_groupBox.ActualHeight;
            }
            else if (top < 0) {
                top = 0;
            }

            // The sticky flags override the dragged point. VCenter or VBottom fixes top, and
            // HRight, checked only when neither is set, pins the box to the container's right
            // edge.
            if (VCenter) {
                top = (AvailableHeight - m_groupBox.ActualHeight) / 2;
            }
            else if (VBottom) {
                top = (AvailableHeight - m_groupBox.ActualHeight);
            }
            else if (HRight) {
                left = m_container.ActualWidth - m_groupBox.ActualWidth;
            }

            Canvas.SetTop(VisualBoundingParent, top);
            Canvas.SetLeft(VisualBoundingParent, left);

            m_groupBox.RaisePositionChangedEvent();
        }

        /// <summary>
        /// Update UI (render)
        /// </summary>
        private void UpdatePositionFromValue() {

            // The scale and drag orientations never derive the position from Value, so this method
            // returns at once for them.
            if (inFlatMode || debugMode)
                return;

            if (m_container == null || m_groupBox == null)
                return;

            // While the left button drags this thumb or its box, writing the position from Value
            // would fight the pointer. The box only announces its current place, and the release
            // calls this method again.
            if (Mouse.LeftButton == MouseButtonState.Pressed) {
                if (m_ignorePressedKnob || m_groupBox.MouseDragged) {
                    m_groupBox.RaisePositionChangedEvent();
                    return;
                }
            }

            if (m_groupBox.Visibility != Visibility.Visible) {
                return;
            }

            Double range = AbsRange;
            if (range == 0) {
                return;
            }

            Double value = Value;

            if (Inversed) {
                // Inversed mirrors the value against MaxValue. For example, MaxValue 10 and Value
                // 2 place the box as if Value were 8.
                value = MaxValue - value;
            }

            m_currentValue = value;

            Double top = 0;

            switch (Orientation) {
                case ControlOrientation.Vertical:
                    // Value 0 sits at the bottom and a value equal to the range sits at the top.
                    // For example, height 200, box 20, range 10, offset 0 and value 2.5 give 180 -
                    // 2.5*180/10 = 135.
                    top = YOffset + (AvailableHeight - m_groupBox.ActualHeight) - value * (AvailableHeight - m_groupBox.ActualHeight) / range;
                    Canvas.SetTop(VisualBoundingParent, top);

                    if (HRight) {
                        Double left = m_container.ActualWidth - m_groupBox.ActualWidth;
                        Canvas.SetLeft(VisualBoundingParent, left);
                    }

                    break;
                case ControlOrientation.Horizontal:
                    
                    // Value 0 sits at the left edge. For example, width 300, box 20, range 10 and
                    // value 5 give 5*280/10 = 140.
                    var x = XOffset + value * (AvailableWidth - m_groupBox.ActualWidth) / range;
                    Canvas.SetLeft(VisualBoundingParent, x);

                    if (VCenter) {
                        // VCenter and VBottom here measure the full container height, not
                        // AvailableHeight.
                        top = (m_container.ActualHeight - m_groupBox.ActualHeight) / 2;
                        Canvas.SetTop(VisualBoundingParent, top);
                    }
                    else if (VBottom) {
                        top = (m_container.ActualHeight - m_groupBox.ActualHeight);
                        Canvas.SetTop(VisualBoundingParent, top);
                    }

                    break;
                case ControlOrientation.Diagonal:
                    // Diagonal combines the vertical and horizontal formulas, so the box moves up
                    // and to the right together as the value grows.
                    top = YOffset + AvailableHeight - m_groupBox.ActualHeight - value * (AvailableHeight - m_groupBox.ActualHeight) / range;
                    Canvas.SetTop(VisualBoundingParent, top);

                    var diagonalLeft = XOffset + value * (AvailableWidth - m_groupBox.ActualWidth) / range;
                    Canvas.SetLeft(VisualBoundingParent, diagonalLeft);


                    break;
            }

            // Raised after every repositioning, so listeners on the box can follow its new place.
            m_groupBox.RaisePositionChangedEvent();

            return;
        }

        /// <summary>
        /// When the thumb box is moved, update Value from its position.
        /// </summary>
        private void UpdateValueFromPosition() {
            if (inFlatMode || debugMode)
                return;

            if (m_container == null || m_groupBox == null)
                return;

            if (m_groupBox.Visibility != Visibility.Visible)
                return;

            double range = AbsRange;
            if (range == 0)
                return;

            double value;

            var orientation = Orientation;

            switch (orientation) {
                case ControlOrientation.Vertical:
                case ControlOrientation.Diagonal:
                    double top = Canvas.GetTop(VisualBoundingParent);


                    // Reverses the Vertical mapping. For example, top 135, height 200, box 20 and
                    // range 10 give 10 - 135*10/180 = 2.5. Diagonal is read back from top alone.
                    value = range - top * range / (AvailableHeight - m_groupBox.ActualHeight);
                    break;

                case ControlOrientation.Horizontal:
                    double _left = Canvas.GetLeft(VisualBoundingParent);
                    // For example, left 140, width 300, box 20 and range 10 give 140*10/280 = 5.
                    value = _left * (double)range / (AvailableWidth - m_groupBox.ActualWidth);

                    break;

                default:
                    // The scale and drag orientations have already returned, so any other
                    // orientation reaching here throws.
                    throw new NotSupportedException();
            }

            if (Inversed) {
                value = MaxValue - value;
            }

            value = RangeLimitHelper.RangeLimit(value, MinValue, MaxValue);

            // Writing Value reruns UpdatePositionFromValue through its callback, so results within
            // 0.01 of the current value are dropped.
            if (!IsDifferent(Value, value))
                return;

            Value = value;
        }



        private void UpdateValueFromDrag(Vector v) {
            var range = (double)AbsRange;
            if (range == 0 || m_groupBox == null)
                return;

            if (m_groupBox.Visibility != Visibility.Visible)
                return;

            double ratio;

            if (Orientation == ControlOrientation.VerticalDrag) {
                // Screen Y grows downward, so an upward drag raises Value. For example, v.Y -45,
                // height 200 and box 20 give a ratio of 0.25; with range 10 that is a change of
                // 2.5, and a pressed value of 3 becomes 5.5.
                ratio = -v.Y / (AvailableHeight - m_groupBox.ActualHeight);
            }
            else {
                ratio = v.X / (AvailableWidth - m_groupBox.ActualWidth);
            }

            double changedValue = ratio * range;

            // While a press is active, the change is added to the value at the press, because v is
            // the whole drag since m_firstPos. Without a recorded press it falls back to the
            // current Value.
            double pressedValue = m_pressedValue;

            double newValue;

            if (Inversed) {
                if (pressedValue != -1)
                    newValue = pressedValue - changedValue;
                else
                    newValue = Value - changedValue;
            }
            else {
                if (pressedValue != -1)
                    newValue = pressedValue + changedValue;
                else
                    newValue = Value + changedValue;
            }



            newValue = RangeLimitHelper.RangeLimit(newValue, MinValue, MaxValue);

            if (!IsDifferent(newValue, Value))
                return;
            Value = newValue;

            m_currentValue = newValue;

            return;
        }



        private void MoveThumb(Vector v) {
            if (m_groupBox == null || m_container == null)
                return;

            // The drag orientations change Value only; the box stays where DragLocation put it.
            if (debugMode) {
                UpdateValueFromDrag(v);
                return;
            }

            // left
            if (!HRight && Orientation != ControlOrientation.Diagonal) {
                // HRight pins the box to the right edge and Diagonal moves horizontally only
                // through Value, so neither takes horizontal drag here. Otherwise left is held
                // within XOffset plus LeftRightLimit on both sides.
                var left = Canvas.GetLeft(VisualBoundingParent) + v.X;
                if (left < XOffset + LeftRightLimit) {
                    left = XOffset + LeftRightLimit;
                }
                else if (left > XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit) {
                    left = XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
                }

                Canvas.SetLeft(VisualBoundingParent, left);
            }


            // top
            if (!VCenter && !VBottom) {
                // VCenter and VBottom pin the top, so vertical drag applies only without them,
                // held between YOffset and YOffset plus the travel height minus the box height.
                var top = Canvas.GetTop(VisualBoundingParent) + v.Y;
                if (top < YOffset) {
                    top = YOffset;
                }
                else if (top > YOffset + AvailableHeight - m_groupBox.ActualHeight) {
                    top = YOffset + AvailableHeight - m_groupBox.ActualHeight;
                }

                Canvas.SetTop(VisualBoundingParent, top);
            }

            // Reports the move through the box. When the box raises LocationChanged,
            // m_groupBox_LocationChanged turns the new Canvas position back into Value.
            m_groupBox.RaiseLocationChangedEvent();
        }



        private void UpdateSelectionVisual() {
            if (m_groupBox == null)
                return;

            if (m_groupBox.Selected) {
                // When selected, the caption uses this control's Foreground, the selection grid
                // shows, and the box is raised above the other boxes.
                m_textBlock.Foreground = this.Foreground;
                m_selectionGrid.Opacity = 1;
                BringToFront(VisualBoundingParent);
            }
            else {
                // When unselected, the caption uses ThumbColor only if the custom style was
                // applied in the constructor, otherwise black, and the selection grid is hidden.
                if (assignedCaptionAsForeground) {
                    m_textBlock.Foreground = ThumbColor;
                }
                else {
                    m_textBlock.Foreground = Brushes.Black;
                }
                
                m_selectionGrid.Opacity = 0;
            }
        }

        private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e) {
            UpdateSelectionVisual();
        }

        private void m_container_MouseWheel(object sender, MouseWheelEventArgs e) {
            // This handler and the other input handlers ignore input unless InputValid is
            // StorageValid.
            if (InputValid != InputValidity.StorageValid)
                return;

            if (ShouldHandleManipulation) {
                HandleMouseWheel(e);
            }
        }

        private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e) {
            if (InputValid != InputValidity.StorageValid)
                return;

            // Single-touch manipulation is switched off for every manipulation that passes the
            // InputValid check, so one finger never starts a scale. Only a selected thumb in a
            // scale orientation claims the manipulation, limited to scaling in container
            // coordinates.
            e.IsSingleTouchEnabled = false;
            if (ShouldHandleManipulation) {
                e.Mode = ManipulationModes.Scale;
                e.ManipulationContainer = m_container;
                e.Handled = true;
            }
        }

        private void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e) {
            // Marks the box as pinching, so m_container_TouchMove ignores touch moves until the
            // manipulation completes.
            m_groupBox.inPinchMode = true;

        }

        private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e) {
            if (InputValid != InputValidity.StorageValid)
                return;

            if (ShouldHandleManipulation) {
                ManipulateThumb(e);
            }
        }

        private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e) {
            // Cleared before the InputValid check, so the flag cannot stay set when input became
            // invalid during a pinch.
            m_groupBox.inPinchMode = false;

            if (InputValid != InputValidity.StorageValid)
                return;

            if (ShouldHandleManipulation) {
                Mouse.Capture(null);
                m_groupBox.inPinchMode = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Whenever location is changed by other user controls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e) {
            // Turns the box's reported position into Value through UpdateValueFromPosition.
            UpdateValueFromPosition();
        }

        /// <summary> 
        /// Whenever a `m_groupBox`'s location is changed by user input (For example mouse-drag) 
        /// this method is called
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e) {
            // Location-end events whose Source is this control are not re-raised; the others go
            // out as GroupMouseLeftButtonUp.
            if (e.Source != this) {
                RaiseGroupMouseLeftButtonUpEvent();
            }
        }

        /// <summary>
        /// When the container is resized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_container_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Resets the last computed value, then recomputes the position so the box follows the
            // container's new size.
            m_currentValue = -1;
            UpdatePositionFromValue();
        }

        private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // The ellipse takes mouse capture only when the press was accepted, so later moves and
            // the release still reach this control when the pointer leaves it.
            if (BeginMouseDrag(e))
                Mouse.Capture(ellipse);
        }

        /// <summary>
        /// Returns false and changes nothing when input is invalid or the box or container is
        /// missing; callers take capture only on true.
        /// </summary>
        protected Boolean BeginMouseDrag(MouseButtonEventArgs e) {
            if (InputValid != InputValidity.StorageValid)
                return false;

            if (m_groupBox == null || m_container == null) {
                return false;
            }


            // Records the start point and the start value. The flags set below stop
            // UpdatePositionFromValue from moving the box until EndMouseDrag clears them.
            m_firstPos = GetMousePosition(e);
            m_pressedValue = Value;

            m_groupBox.MouseDragged = true;
            m_ignorePressedKnob = true;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_MouseMove(object sender, MouseEventArgs e) {
            DoMouseMove(sender, e);
        }



        protected void DoMouseMove(object sender, MouseEventArgs e) {

            if (InputValid != InputValidity.StorageValid)
                return;

            // A move counts only with the left button held and a drag begun by BeginMouseDrag.
            if (e.LeftButton != MouseButtonState.Pressed || !m_ignorePressedKnob)
                return;

            Vector v = GetMousePosition(e) - m_firstPos;

            // Moves of one pixel or less are dropped, and so are moves raised by an element that
            // doesn't hold mouse capture.
            if (!ExceedsMoveThreshold(v) || !Equals(Mouse.Captured, sender))
                return;

            MoveThumb(v);
        }

        private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            EndMouseDrag(e);
        }
        protected void EndMouseDrag(MouseButtonEventArgs e) {
            if (InputValid != InputValidity.StorageValid) {
                // With invalid input the drag state is still fully cleared, so the flags, the
                // capture and the press value don't outlive the release.
                if (m_groupBox != null)
                    m_groupBox.MouseDragged = false;
                m_ignorePressedKnob = false;
                Mouse.Capture(null);
                m_pressedValue = -1;
                IsPressed = false;
                return;
            }

            if (m_groupBox == null)
                return;

            m_groupBox.MouseDragged = false;
            m_ignorePressedKnob = false;
            Mouse.Capture(null);

            // The double-click test compares this release with the previous one; the timestamp is
            // stored afterwards in either case.
            Int64 release = Stopwatch.GetTimestamp();
            if (IsDoubleClick(release)) {
                UpdateView();
            }

            m_lastMouseUpTimestamp = release;

            // Runs after the flags are cleared, so the box now snaps to the position that matches
            // the final Value.
            UpdatePositionFromValue();
            m_groupBox.RaiseLocationChangedEndEvent(this);
            m_pressedValue = -1;
            IsPressed = false;
        }

        private void ThumbControl_TouchDown(object sender, TouchEventArgs e) {
            // Touch presses also take mouse capture on the ellipse. The event is marked handled
            // even when the press is refused.
            if (BeginTouchDrag(e))
                Mouse.Capture(ellipse);

            e.Handled = true;
        }
        /// <summary>
        /// Returns false and changes nothing without a container, with invalid input, or when the
        /// tracker refuses the touch.
        /// </summary>
        protected Boolean BeginTouchDrag(TouchEventArgs e) {
            if (m_container == null)
                return false;

            if (InputValid != InputValidity.StorageValid)
                return false;

            // The tracker decides whether this touch starts a drag; only then is the press value
            // recorded.
            if (!m_dragTracker.ProcessTouchDown(e, ellipse)) {
                return false;
            }

            m_pressedValue = Value;
            IsPressed = true;
            return true;
        }





        private void ThumbControl_TouchMove(object sender, TouchEventArgs e) {
            TouchThumbMove(e);
        }
        protected void TouchThumbMove(TouchEventArgs e) {
            if (m_container == null)
                return;
            if (InputValid != InputValidity.StorageValid)
                return;

            Vector delta = new Vector();

            // The tracker supplies the movement to apply; when it returns false, the move is
            // ignored.
            if (!m_dragTracker.ProcessTouchMove(e, out delta)) {
                return;
            }


            // Touch deltas go through MoveThumb, just as mouse drags do.
            MoveThumb(delta);
            e.Handled = true;
        }

        private void ThumbControl_TouchUp(object sender, TouchEventArgs e) {
            EndTouchDrag(e);
        }
        protected void EndTouchDrag(TouchEventArgs e) {
            if (m_groupBox == null)
                return;

            if (InputValid != InputValidity.StorageValid) {
                // Invalid input ends the press without consulting the tracker or reporting the end
                // through the box.
                IsPressed = false;
                e.Handled = true;
                return;
            }

            Boolean needReset;
            // Returns when the tracker does not treat this touch as the end of the drag. When it
            // asks for a reset, an overlapping box is brought to front.
            if (!m_dragTracker.ProcessTouchUp(e, out needReset)) {
                return;
            }

            if (needReset) {
                UpdateView();
            }
            
            Mouse.Capture(null);

            m_pressedValue = -1;

            // Reports the end through the box, as EndMouseDrag does, but this path does not
            // reposition the box from Value afterwards.
            m_groupBox.RaiseLocationChangedEndEvent(this);

            IsPressed = false;
            e.Handled = true;
        }

        private void m_container_MouseDown(object sender, MouseButtonEventArgs e) {
            // If an element already holds capture, for instance the ellipse after a press on the
            // thumb itself, the container does not start a second drag.
            if (Mouse.Captured != null)
                return;

            if (BeginMouseDrag(e))
                Mouse.Capture(sender as EQThumbContainer);
        }
        private void m_container_MouseMove(object sender, MouseEventArgs e) {
            DoMouseMove(sender, e);
        }
        private void m_container_MouseUp(object sender, MouseButtonEventArgs e) {
            EndMouseDrag(e);
        }
        private void m_container_TouchDown(object sender, TouchEventArgs e) {

            if (Mouse.Captured != null)
                return;

            if (BeginTouchDrag(e))
                Mouse.Capture(sender as EQThumbContainer);
        }
        private void m_container_TouchMove(object sender, TouchEventArgs e) {
            // During a pinch, finger moves belong to the scale manipulation and must not also drag
            // the box.
            if (m_groupBox.inPinchMode) {
                return;
            }

            TouchThumbMove(e);
        }
        private void m_container_TouchUp(object sender, TouchEventArgs e) {
            EndTouchDrag(e);
        }
        #endregion

    }
}

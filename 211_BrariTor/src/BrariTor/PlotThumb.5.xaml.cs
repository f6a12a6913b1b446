/*
 * Implements a WPF thumb that lives inside an EQThumbBox on an EQThumbContainer canvas and
 * converts between a numeric Value in MinValue..MaxValue and the box's Canvas position.
 * Orientation selects the behaviour. Plain Vertical, Horizontal and Diagonal thumbs place the box
 * from Value in UpdatePosition, and pointer drags move the box so that UpdateValueFromPosition
 * reads Value back. The Drag orientations change Value by drag distance and take their position
 * from DragLocation. The Scale orientations change Value only by mouse wheel or two-finger pinch
 * while selected. Parents are found and handlers attached on Loaded, and AbsRange caches the span
 * that every value-to-pixel conversion scales by.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Helper;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PlotManipulation;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for PlotThumb.xaml 
    /// </summary>
    internal partial class PlotThumb
    {
        #region Member Variables

        /// <summary>
        /// Changes smaller than 0.01 are ignored by every path here that writes Value. For example,
        /// 3.004 against 3.0 differs by 0.004, so Value stays 3.0, while 3.01 is applied. This
        /// keeps pixel rounding jitter from being pushed through the two-way bindings.
        /// </summary>
        private static bool IsSignificantChange(double firstValue, double secondValue) { return Math.Abs(firstValue - secondValue) >= 0.01; }

        /// <summary>
        /// m_dragStartValue is compared against this sentinel, so a real Value of exactly -1 at
        /// press time looks the same as no recorded start value.
        /// </summary>
        private const double InvalidValue = -1; // Previous value semantics were -1, so for now, we'll stick with that although a nullable is probably more correct.

        /// <summary>
        /// True from a press accepted by DoMouseLeftButtonDown until DoMouseLeftButtonUp.
        /// DoMouseMove ignores moves without it, and UpdatePosition uses it to stop repositioning
        /// while the pointer is dragging.
        /// </summary>
        private bool m_isMouseDragging;
        /// <summary>
        /// Set once in the constructor when a CustomThumbStyle resource is found;
        /// UpdateSelectionAppearance then colours the unselected label with ThumbColor instead of
        /// black.
        /// </summary>
        private readonly bool m_hasCustomThumbStyle;
        /// <summary>
        /// Nearest EQThumbContainer ancestor, found by FindParents on Loaded. It supplies the
        /// canvas size, the manipulation, wheel and panner input events, and the sibling boxes
        /// whose Z order is changed.
        /// </summary>
        protected EQThumbContainer m_container;
        /// <summary>
        /// Pointer position at press, relative to the container in drag mode or to this control
        /// otherwise (see GetRelativeMousePosition); DoMouseMove subtracts it from the current
        /// position to get the offset.
        /// </summary>
        private Point m_dragStartPoint = new Point(0, 0);
        /// <summary>
        /// Time of the previous mouse release in Stopwatch ticks. It starts at construction time,
        /// so the first release is measured against when the control was created.
        /// </summary>
        private long m_lastClickTimestamp = Stopwatch.GetTimestamp();
        /// <summary>
        /// The box that actually moves on the canvas, also exposed as VisualBoundingParent;
        /// FindParents keeps the EQThumbBox closest to the container.
        /// </summary>
        protected EQThumbBox m_groupBox;
        /// <summary>
        /// Scratch copy: the wheel and pinch handlers reload it from Value before adding their
        /// step, and SizeChanged resets it to InvalidValue.
        /// </summary>
        private double m_movingValue = InvalidValue; // Used to record the moving offset of the thumb between MouseMove events.
        /// <summary>
        /// Holds Value captured at mouse or touch press. UpdateDragValue adds the total drag offset
        /// to this start value rather than to the current Value, so repeated moves do not
        /// accumulate; each release resets it to InvalidValue.
        /// </summary>
        private double m_dragStartValue = InvalidValue; // DragLocation is not being reset once the drag for some reason so we need to keep track of when it happens.

        /// <summary>
        /// The pointer must move strictly more than this many pixels on either axis before a drag
        /// moves the thumb: a 1-pixel jitter is ignored, 2 pixels is not.
        /// </summary>
        private const int MouseMoveDeltaThreshold = 1;
        /// <summary>
        /// Derived from Orientation by UpdateScaleMode. In scale mode the box is not positioned
        /// from Value, and only the wheel and pinch handlers change Value.
        /// </summary>
        private bool m_isScaleMode = false;
        /// <summary>
        /// Derived from Orientation by UpdateDragMode. In drag mode pointer offsets change Value
        /// directly, and the position follows DragLocation instead.
        /// </summary>
        private bool m_isDragMode = false;

        private double m_absRange; // Maximum absolute range of the screen assigner.

        /// <summary>
        /// Built with GetRelativeTouchPoint so touch coordinates use the same reference element as
        /// mouse coordinates; the touch down, move and up paths hand gesture state to it.
        /// </summary>
        private readonly TouchThumbDragTracker m_touchDragTracker;
        #endregion

        /// <summary>
        /// Applies an optional CustomThumbStyle and derives AbsRange and both mode flags from the
        /// property defaults. The resource lookup runs before the control has a parent, so only its
        /// own and application resources can match. Parent lookup and event wiring wait for
        /// UserControl_Loaded.
        /// </summary>
        public PlotThumb()
        {
            InitializeComponent();
            m_touchDragTracker = new TouchThumbDragTracker(GetRelativeTouchPoint, null);
            var customStyle = TryFindResource("CustomThumbStyle") as Style;
            if (customStyle != null)
            {
                CtrlThumb.Style = customStyle;
                m_hasCustomThumbStyle = true;
            }
            // Keeps the thumb from taking keyboard focus when it is clicked or touched.
            Focusable = false;
            UpdateAbsRange();
            UpdateScaleMode();
            UpdateDragMode();
        }

        #region Dependency Property definitions

        /// <summary>
        /// Read only when handlers are attached on Loaded. When true, the whole container forwards
        /// mouse and touch presses, moves and releases to this thumb.
        /// </summary>
        public static readonly DependencyProperty PannerModeProperty = DependencyProperty.Register(
            "PannerMode", typeof (bool), typeof (PlotThumb), new PropertyMetadata(false));

        /// <summary>
        /// A brush change refreshes the selection appearance, because the unselected label uses
        /// this brush when a custom style is present.
        /// </summary>
        public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register(
            "ThumbColor",
            typeof (Brush),
            typeof (PlotThumb),
            new PropertyMetadata(OnThumbColorPropertyChanged));

        public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register(
            "InputValid",
            typeof (InputValidity),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(InputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register(
            "OutputValid",
            typeof (OutputValidity),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(OutputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Changes to MinValue and MaxValue only recompute the cached AbsRange. The box moves on
        /// the next Value, size or layout-flag change.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue",
            typeof (double),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(
                0.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, e) => ((PlotThumb) o).OnMinValueChanged()));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue",
            typeof (double),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(
                10.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, e) => ((PlotThumb) o).OnMaxValueChanged()));

        /// <summary>
        /// Inset in pixels kept free at both the left and right ends by MoveThumb and
        /// UpdateDragPosition. With a width of 300, a 20-pixel box and a limit of 10, Left stays
        /// within 10..270.
        /// </summary>
        public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register(
            "LeftRightLimit",
            typeof (double),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The default text is "0", and every change is copied into lblContent.Content.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof (string),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(
                "0",
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o,
                 eventArgs) =>
                ((PlotThumb) o).OnTextChanged()
                ));

        /// <summary>
        /// Selects plain, scale or drag behaviour; see OnOrientationChanged for the order of
        /// updates.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof (ControlOrientation),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(
                (o, args) => ((PlotThumb) o).OnOrientationChanged()
                ));

        /// <summary>
        /// VCenter, VBottom and HRight pin the box to the vertical centre, the bottom edge or the
        /// right edge instead of following the value on that axis; each change repositions at once.
        /// </summary>
        public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register(
            "VCenter",
            typeof (bool),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(false, OnVCenterChanged));

        public static readonly DependencyProperty VBottomProperty = DependencyProperty.Register(
            "VBottom",
            typeof (bool),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(
                false,
                OnVBottomChanged));

        public static readonly DependencyProperty HRightProperty = DependencyProperty.Register(
            "HRight",
            typeof (bool),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(false, OnHRightChanged));

        /// <summary>
        /// When positive, replaces the container size along the orientation axis as the travel
        /// length (see AvailableHeight and AvailableWidth).
        /// </summary>
        public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register(
            "AvailableSpace",
            typeof (double),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(0.0, OnAvailableSpaceChanged));

        /// <summary>
        /// Pixel shift of the travel start, applied through XOffset or YOffset and only while
        /// AvailableSpace is positive.
        /// </summary>
        public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register(
            "RequiredOffset",
            typeof (double),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(0.0, OnRequiredOffsetChanged));

        /// <summary>
        /// Mirrors the mapping so that the position corresponds to MaxValue minus Value.
        /// </summary>
        public static readonly DependencyProperty InversedProperty = DependencyProperty.Register(
            "Inversed",
            typeof (bool),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(false, OnInversedPropertyChanged));

        /// <summary>
        /// Sets the sign of the pinch response in HandlePinchManipulation. It has no change handler
        /// because it is read on every pinch delta.
        /// </summary>
        public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register(
            "ScaleUp",
            typeof (bool),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(false));



        /// <summary>
        /// Two-way by default. Each change calls UpdatePosition, which only raises PositionChanged
        /// while a mouse drag is in progress.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof (double),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

        /// <summary>
        /// True between an accepted press and the matching release, so bound views can show a
        /// pressed state.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
            "IsPressed",
            typeof (bool),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Position source in drag mode. Each change calls UpdateDragPosition, which clamps it
        /// inside the container before placing the box.
        /// </summary>
        public static readonly DependencyProperty DragLocationProperty = DependencyProperty.Register(
            "DragLocation",
            typeof (Point),
            typeof (PlotThumb),
            new FrameworkPropertyMetadata(new Point(0, 0), (o, e) => ((PlotThumb) o).OnDragLocationChanged()));

        /// <summary>
        /// Bubbling event raised when the group box reports the end of a location change whose
        /// Source is not this thumb.
        /// </summary>
        public event RoutedEventHandler GroupMouseLeftButtonUp
        {
            add { AddHandler(GroupMouseLeftButtonUpEvent, value); }
            remove { RemoveHandler(GroupMouseLeftButtonUpEvent, value); }
        }

        public static readonly RoutedEvent GroupMouseLeftButtonUpEvent = EventManager.RegisterRoutedEvent(
            "GroupMouseLeftButtonUp", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (PlotThumb));

        #endregion

        #region Public properties

        public bool PannerMode
        {
            get { return (bool) GetValue(PannerModeProperty); }
            set { SetValue(PannerModeProperty, value); }
        }

        public Brush ThumbColor
        {
            get { return (Brush) GetValue(ThumbColorProperty); }
            set { SetValue(ThumbColorProperty, value); }
        }

        private static void OnThumbColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = ((PlotThumb) source);
            ctrl.UpdateSelectionAppearance();
        }

        public InputValidity InputValid
        {
            get { return (InputValidity) GetValue(InputValidProperty); }
            set { SetValue(InputValidProperty, value); }
        }

        public InputValidity OutputValid
        {
            get { return (InputValidity) GetValue(OutputValidProperty); }
            set { SetValue(OutputValidProperty, value); }
        }

        private void OnMinValueChanged()
        {
            UpdateAbsRange();
        }

        public double MinValue
        {
            get { return (double) GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        private void OnMaxValueChanged()
        {
            UpdateAbsRange();
        }

        public double MaxValue
        {
            get { return (double) GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double LeftRightLimit
        {
            get { return (double) GetValue(LeftRightLimitProperty); }
            set { SetValue(LeftRightLimitProperty, value); }
        }

        private void OnTextChanged()
        {
            lblContent.Content = Text;
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void OnOrientationChanged()
        {
            // The mode flags must be current before UpdatePosition runs, because it returns early
            // for scale and drag orientations.
            UpdateScaleMode();
            UpdateDragMode();
            UpdatePosition();
        }

        public ControlOrientation Orientation
        {
            get { return (ControlOrientation) GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        static void OnVCenterChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = ((PlotThumb) source);
            ctrl.UpdatePosition();
        }

        public bool VCenter
        {
            get { return (bool) GetValue(VCenterProperty); }
            set { SetValue(VCenterProperty, value); }
        }

        static void OnVBottomChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = ((PlotThumb) source);
            ctrl.UpdatePosition();
        }

        public bool VBottom
        {
            get { return (bool) GetValue(VBottomProperty); }
            set { SetValue(VBottomProperty, value); }
        }

        static void OnHRightChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = ((PlotThumb) source);
            ctrl.UpdatePosition();
        }

        public bool HRight
        {
            get { return (bool) GetValue(HRightProperty); }
            set { SetValue(HRightProperty, value); }
        }

        static void OnAvailableSpaceChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = ((PlotThumb) source);
            ctrl.UpdatePosition();
        }

        public double AvailableSpace
        {
            get { return (double) GetValue(AvailableSpaceProperty); }
            set { SetValue(AvailableSpaceProperty, value); }
        }

        static void OnRequiredOffsetChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = ((PlotThumb) source);
            ctrl.UpdatePosition();
        }

        public double RequiredOffset
        {
            get { return (double) GetValue(RequiredOffsetProperty); }
            set { SetValue(RequiredOffsetProperty, value); }
        }

        static void OnInversedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = ((PlotThumb) source);
            ctrl.UpdatePosition();
        }

        public bool Inversed
        {
            get { return (bool) GetValue(InversedProperty); }
            set { SetValue(InversedProperty, value); }
        }

        public bool ScaleUp
        {
            get { return (bool) GetValue(ScaleUpProperty); }
            set { SetValue(ScaleUpProperty, value); }
        }

        static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = ((PlotThumb) source);
            ctrl.UpdatePosition();
        }

        public double Value
        {
            get { return (double) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }


        public bool IsPressed
        {
            get { return (bool) GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        private void OnDragLocationChanged()
        {
            UpdateDragPosition();
        }

        public Point DragLocation
        {
            get { return (Point) GetValue(DragLocationProperty); }
            set { SetValue(DragLocationProperty, value); }
        }

        private void RaiseGroupMouseLeftButtonUpEvent()
        {
            RaiseEvent(new RoutedEventArgs(GroupMouseLeftButtonUpEvent));
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Gets the VisualBoundingParent.
        /// </summary>
        private FrameworkElement VisualBoundingParent
        {
            // The EQThumbBox is what moves on the canvas, so Canvas.Top and Canvas.Left are read
            // and written on it rather than on this control.
            get { return m_groupBox; }
        }

        /// <summary>
        /// Gets the effective available height for moving the thumb vertically.
        /// </summary>
        private double AvailableHeight
        {
            // Returns 0 before FindParents has found a container. AvailableSpace overrides the
            // container height only for Vertical orientation, so Diagonal uses the container's
            // ActualHeight.
            get
            {
                if (m_container == null)
                {
                    return 0;
                }
                if (Orientation == ControlOrientation.Vertical && AvailableSpace > 0)
                {
                    return AvailableSpace;
                }
                return m_container.ActualHeight;
            }
        }

        /// <summary>
        /// Gets the effective available width for moving the thumb horizonally.
        /// </summary>
        private double AvailableWidth
        {
            // Returns 0 without a container. AvailableSpace overrides the container width only for
            // Horizontal orientation, so Diagonal uses the container's ActualWidth.
            get
            {
                if (m_container == null)
                {
                    return 0;
                }
                if (Orientation == ControlOrientation.Horizontal && AvailableSpace > 0)
                {
                    return AvailableSpace;
                }
                return m_container.ActualWidth;
            }
        }

        /// <summary>
        /// Applies to Vertical and Diagonal. A zero RequiredOffset or a non-positive AvailableSpace
        /// gives 0, so the travel starts at the canvas top.
        /// </summary>
        private double YOffset
        {
            get
            {
                if ((Orientation == ControlOrientation.Vertical || Orientation == ControlOrientation.Diagonal) && AvailableSpace > 0 &&
                    Math.Abs(RequiredOffset) > 0)
                {
                    return RequiredOffset;
                }

                return 0;
            }
        }

        /// <summary>
        /// Applies to Horizontal only, so for Diagonal the x travel always starts at the canvas
        /// left.
        /// </summary>
        private double XOffset
        {
            get
            {
                if (Orientation == ControlOrientation.Horizontal && AvailableSpace > 0 && Math.Abs(RequiredOffset) > 0)
                {
                    return RequiredOffset;
                }

                return 0;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets or sets the maximum absolute range of the screen assigner. The value is calculated from MaxValue-MinValue and cached away, to avoid recalculation on every update.
        /// </summary>
        private double AbsRange
        {
            get { return m_absRange; }

            set { m_absRange = value; }
        }

        /// <summary>
        /// Wheel and pinch input counts only in scale mode while the group box is selected. In
        /// scale mode, reading this dereferences m_groupBox, so it needs Loaded to have run.
        /// </summary>
        private bool ShouldHandleManipulation
        {
            get { return m_isScaleMode && m_groupBox.Selected; }
        }

        private void UpdateAbsRange()
        {
            // The absolute value keeps the span positive even when MaxValue is below MinValue. A
            // zero span makes every method that scales by it return without changing anything.
            AbsRange = Math.Abs(MaxValue - MinValue);
        }

        private void UpdateScaleMode()
        {
            var controlOrientation = Orientation;
            m_isScaleMode = controlOrientation == ControlOrientation.HorizontalScale ||
                          controlOrientation == ControlOrientation.VerticalScale;
        }

        private void UpdateDragMode()
        {
            var controlOrientation = Orientation;
            m_isDragMode = controlOrientation == ControlOrientation.HorizontalDrag ||
                            controlOrientation == ControlOrientation.VerticalDrag;
        }

        #endregion

        #region Event handlers

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // A zero-size thumb gets no margin. Otherwise the -10 margin extends
            // LowestVisibleThumb 10 pixels past each edge, which enlarges the area it can be hit
            // on.
            if (ActualHeight == 0 || ActualWidth == 0)
            {
                LowestVisibleThumb.Margin = new Thickness(0);
            }
            else
            {
                // Restore the default margin
                LowestVisibleThumb.Margin = new Thickness(-10);
            }
        }

        /// <summary>
        /// Walks from the logical Parent up the visual tree, overwriting m_groupBox at each
        /// EQThumbBox and stopping at the first EQThumbContainer. The box kept is therefore the one
        /// nearest the container; without a container both fields can stay null.
        /// </summary>
        private void FindParents()
        {
            // We do this at runtime to avoid the 'this' not set error in XAML while being contained in EQThumbBox
            for (DependencyObject parent = Parent; parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                var v = parent as EQThumbBox;
                if (v != null)
                {
                    m_groupBox = v;
                }

                var container = parent as EQThumbContainer;
                if (container != null)
                {
                    m_container = container;
                    break;
                }
            }
        }

        /// <summary>
        /// Removing each handler before adding it keeps a single subscription per event when Loaded
        /// fires more than once. This method requires FindParents to have set both m_groupBox and
        /// m_container.
        /// </summary>
        private void AttachEventHandlers()
        {
            m_groupBox.LocationChanged -= m_groupBox_LocationChanged;
            m_groupBox.LocationChanged += m_groupBox_LocationChanged;
            m_groupBox.LocationChangedEnd -= m_groupBox_LocationChangedEnd;
            m_groupBox.LocationChangedEnd += m_groupBox_LocationChangedEnd;
            m_groupBox.SelectionChanged -= m_groupBox_SelectionChanged;
            m_groupBox.SelectionChanged += m_groupBox_SelectionChanged;
            // Applied now because the box may already have been selected before this thumb
            // subscribed to SelectionChanged.
            UpdateSelectionAppearance();

            m_container.ManipulationStarting -= m_container_ManipulationStarting;
            m_container.ManipulationStarting += m_container_ManipulationStarting;
            m_container.ManipulationStarted -= m_container_ManipulationStarted;
            m_container.ManipulationStarted += m_container_ManipulationStarted;
            m_container.ManipulationCompleted -= m_container_ManipulationCompleted;
            m_container.ManipulationCompleted += m_container_ManipulationCompleted;
            m_container.ManipulationDelta -= m_container_ManipulationDelta;
            m_container.ManipulationDelta += m_container_ManipulationDelta;
            m_container.MouseWheel -= m_container_MouseWheel;
            m_container.MouseWheel += m_container_MouseWheel;
            m_container.SizeChanged -= m_container_SizeChanged;
            m_container.SizeChanged += m_container_SizeChanged;
            // The panner handlers are wired only here, so PannerMode must be set before Loaded to
            // take effect.
            if (PannerMode)
            {
                m_container.TouchDown -= m_container_TouchDown;
                m_container.TouchDown += m_container_TouchDown;
                m_container.TouchUp -= m_container_TouchUp;
                m_container.TouchUp += m_container_TouchUp;
                m_container.TouchMove -= m_container_TouchMove;
                m_container.TouchMove += m_container_TouchMove;
                // MouseLeftButtonDown and MouseLeftButtonUp have been renamed to MouseDown and MouseUp because we need them deeper in the event bubbling to handle them before other controls grab focus (3Dboxes for example).
                m_container.MouseDown -= m_container_MouseDown;
                m_container.MouseDown += m_container_MouseDown;
                m_container.MouseUp -= m_container_MouseUp;
                m_container.MouseUp += m_container_MouseUp;
                m_container.MouseMove -= m_container_MouseMove;
                m_container.MouseMove += m_container_MouseMove;
            }
        }

        /// <summary>
        /// Set ZIndex.
        /// </summary>
        /// <param name="current"><see cref="FrameworkElement" /> to set highest ZIndex to.</param>
        private void SetHighestZIndex(FrameworkElement current)
        {
            if (m_container == null)
            {
                return;
            }
            foreach (EQThumbBox tc in m_container.Children.OfType<EQThumbBox>())
            {
                Panel.SetZIndex(tc, 0);
            }
            Panel.SetZIndex(current, 1);
        }

        private Rect GetBoundsInContainer(FrameworkElement element)
        {
            // TransformToAncestor requires element to be a descendant of m_container. The two
            // transformed corners give the element's rectangle in container coordinates.
            GeneralTransform generalTransform = element.TransformToAncestor(m_container);
            Point topLeft = generalTransform.Transform(new Point(0, 0));
            Point bottonRight = generalTransform.Transform(new Point(element.ActualWidth, element.ActualHeight));
            return new Rect(topLeft, bottonRight);
        }

        private bool IsOtherThumb(FrameworkElement element)
        {
            // Matches sibling boxes only, so this thumb's own box is excluded.
            return element is EQThumbBox && element != m_groupBox;
        }

        private bool OverlapsGroupBox(FrameworkElement element)
        {
            return GetBoundsInContainer(element).IntersectsWith(GetBoundsInContainer(m_groupBox));
        }

        /// <summary>
        /// Set ZIndex of this EQThumbBox to highest, if there is another overlapping thumb.
        /// </summary>
        private void BringOverlappingThumbToFront()
        {
            if (m_container == null || m_groupBox == null)
            {
                return;
            }
            // Picks the first other box in child order whose bounds intersect this box and puts it
            // on top, so a double-click or single tap on stacked thumbs brings the overlapping one
            // forward. Cast<FrameworkElement> requires every child of the container to be a
            // FrameworkElement.
            FrameworkElement higher =
                m_container.Children.Cast<FrameworkElement>().Where(IsOtherThumb).Where(OverlapsGroupBox).Cast<FrameworkElement>().FirstOrDefault();
            if (higher != null)
            {
                SetHighestZIndex(higher);
            }
        }

        /// <summary>
        /// Converts the system double-click time, treated as milliseconds by the division by 1000,
        /// into Stopwatch ticks. For example, 10,000,000 ticks per second and 500 ms give a window
        /// of 5,000,000 ticks.
        /// </summary>
        private bool IsDoubleClick(long timestamp) { return timestamp - m_lastClickTimestamp < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000; }

        private static bool ExceedsMoveThreshold(Vector offset) { return Math.Abs(offset.X) > MouseMoveDeltaThreshold || Math.Abs(offset.Y) > MouseMoveDeltaThreshold; }

        /// <summary>
        /// In drag mode, positions are taken relative to the fixed container, so an offset is the
        /// total movement since the press. Otherwise they are relative to this control, which moves
        /// with the box, so each offset is the movement since the box last moved.
        /// </summary>
        private Point GetRelativeMousePosition(MouseEventArgs e) { return m_isDragMode ? e.GetPosition(m_container) : e.GetPosition(this); }

        /// <summary>
        /// Uses the same reference-element choice as GetRelativeMousePosition so that touch and
        /// mouse drags agree.
        /// </summary>
        private TouchPoint GetRelativeTouchPoint(TouchEventArgs e) { return m_isDragMode ? e.GetTouchPoint(m_container) : e.GetTouchPoint(this); }

        /// <summary>
        /// Needs scale mode, at least two manipulators and a non-zero range. The step is (1 -
        /// Scale.X) times the range: range 10 and Scale.X 0.9 give 1, so Value 4 becomes 5, or 3
        /// when ScaleUp is true. The result is then clamped to MinValue..MaxValue.
        /// </summary>
        private void HandlePinchManipulation(ManipulationDeltaEventArgs e)
        {
            if (!m_isScaleMode)
            {
                return;
            }
            if (e.Manipulators.Count() < 2)
            {
                return;
            }
            double absoluteRange = AbsRange;
            if (absoluteRange == 0.0)
            {
                return;
            }

            m_movingValue = Value;
            double deltaValue = (1 - e.DeltaManipulation.Scale.X)*absoluteRange;

            if (ScaleUp)
            {
                m_movingValue -= deltaValue;
            }
            else
            {
                m_movingValue += deltaValue;
            }
            m_movingValue = RangeLimitHelper.RangeLimit(m_movingValue, MinValue, MaxValue);

            if (!IsSignificantChange(Value, m_movingValue))
            {
                return;
            }
            Value = m_movingValue;

            // Only a significant change marks the event handled; smaller steps leave it for other
            // handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Each notch moves Value by a twentieth of the range, up for a positive Delta and down
        /// otherwise. Range 10 gives 0.5, so Value 9.8 rises to 10.3 and is clamped to a MaxValue
        /// of 10. Only a significant change marks the event handled.
        /// </summary>
        private void HandleMouseWheel(MouseWheelEventArgs e)
        {
            if (!m_isScaleMode)
            {
                return;
            }
            double absoluteRange = AbsRange;
            if (absoluteRange == 0.0)
            {
                return;
            }

            m_movingValue = Value;
            double deltaValue = absoluteRange/20;
            if (e.Delta > 0)
            {
                m_movingValue += deltaValue;
            }
            else
            {
                m_movingValue -= deltaValue;
            }
            m_movingValue = RangeLimitHelper.RangeLimit(m_movingValue, MinValue, MaxValue);

            if (!IsSignificantChange(Value, m_movingValue))
            {
                return;
            }
            Value = m_movingValue;
            e.Handled = true;
        }

        /// <summary>
        /// Runs in drag mode only and places the box at DragLocation after clamping. For example,
        /// AvailableWidth 300, box width 20 and LeftRightLimit 10 clamp X to 10..270, and
        /// AvailableHeight 200 with box height 20 clamps Y to 0..180.
        /// </summary>
        private void UpdateDragPosition()
        {
            if (!m_isDragMode)
            {
                return;
            }

            if (m_groupBox == null)
            {
                return;
            }

            Point dragLocation = DragLocation;

            var left = dragLocation.X;
            if (left > AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit)
            {
                left = AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
            }
            else if (left < LeftRightLimit)
            {
                left = LeftRightLimit;
            }

            var top = dragLocation.Y;
            if (top > AvailableHeight - m_groupBox.ActualHeight)
            {
                top = AvailableHeight - m_groupBox.ActualHeight;
            }
            else if (top < 0)
            {
                top = 0;
            }

            // The pin flags override the clamped coordinates. HRight is checked only when neither
            // vertical pin is set, and it uses the container width rather than AvailableWidth.
            if (VCenter)
            {
                top = (AvailableHeight - m_groupBox.ActualHeight)/2;
            }
            else if (VBottom)
            {
                top = AvailableHeight - m_groupBox.ActualHeight;
            }
            else if (HRight)
            {
                left = m_container.ActualWidth - m_groupBox.ActualWidth;
            }

            Canvas.SetTop(VisualBoundingParent, top);
            Canvas.SetLeft(VisualBoundingParent, left);

            m_groupBox.RaisePositionChangedEvent();
        }

        /// <summary>
        /// Places the box from Value for Vertical, Horizontal and Diagonal orientations. Vertical
        /// example: AvailableHeight 200, box height 20, range 10 and Value 5 give Top = 180 -
        /// 5*180/10 = 90, and Value 10 gives 0, so larger values sit higher. Horizontal with
        /// AvailableWidth 300 and box width 20 gives Left = 5*280/10 = 140.
        /// </summary>
        private void UpdatePosition()
        {
            if (m_isScaleMode || m_isDragMode)
            {
                return;
            }
            if (m_container == null || m_groupBox == null)
            {
                return;
            }
            // During a drag with the left button held, moves come from the pointer and feed Value
            // back through UpdateValueFromPosition. Re-placing the box here would pull it against
            // the pointer, so only PositionChanged is raised.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (m_isMouseDragging || m_groupBox.MouseDragged)
                {
                    m_groupBox.RaisePositionChangedEvent();
                    return;
                }
            }
            if (m_groupBox.Visibility != Visibility.Visible)
            {
                return;
            }
            // A zero range would divide by zero in the mapping below.
            double absoluteRange = AbsRange;
            if (absoluteRange == 0)
            {
                return;
            }
            // When Inversed, MaxValue - Value is mapped instead; for example, MaxValue 10 and
            // Value 3 position like 7.
            double valueCopy = Value;
            if (Inversed)
            {
                valueCopy = MaxValue - valueCopy;
            }
            m_movingValue = valueCopy;
            double desiredPos;
            switch (Orientation)
            {
                case ControlOrientation.Vertical:
                    desiredPos = YOffset + (AvailableHeight - m_groupBox.ActualHeight) - (valueCopy*(AvailableHeight - m_groupBox.ActualHeight)/absoluteRange);
                    Canvas.SetTop(VisualBoundingParent, desiredPos);
                    if (HRight)
                    {
                        desiredPos = m_container.ActualWidth - m_groupBox.ActualWidth;
                        Canvas.SetLeft(VisualBoundingParent, desiredPos);
                    }
                    break;
                case ControlOrientation.Horizontal:
                    desiredPos = XOffset + (valueCopy*(AvailableWidth - m_groupBox.ActualWidth)/absoluteRange);
                    Canvas.SetLeft(VisualBoundingParent, desiredPos);

                    if (VCenter)
                    {
                        desiredPos = (m_container.ActualHeight - m_groupBox.ActualHeight)/2;
                        Canvas.SetTop(VisualBoundingParent, desiredPos);
                    }
                    else if (VBottom)
                    {
                        desiredPos = m_container.ActualHeight - m_groupBox.ActualHeight/2;
                        Canvas.SetTop(VisualBoundingParent, desiredPos);
                    }
                    break;
                case ControlOrientation.Diagonal:
                    desiredPos = YOffset + AvailableHeight - m_groupBox.ActualHeight - (valueCopy*(AvailableHeight - m_groupBox.ActualHeight)/absoluteRange);
                    Canvas.SetTop(VisualBoundingParent, desiredPos);

                    desiredPos = XOffset + (valueCopy*(AvailableWidth - m_groupBox.ActualWidth)/absoluteRange);
                    Canvas.SetLeft(VisualBoundingParent, desiredPos);
                    break;
            }
            m_groupBox.RaisePositionChangedEvent();
        }

        /// <summary>
        /// Inverse of UpdatePosition, run when the group box reports a location change. Vertical
        /// and Diagonal read Top: with range 10 and 180 pixels of travel, Top 90 gives 10 -
        /// 90*10/180 = 5. Horizontal reads Left, so Left 140 over 280 pixels gives 5.
        /// </summary>
        private void UpdateValueFromPosition()
        {
            if (m_isScaleMode || m_isDragMode)
            {
                return;
            }
            if (m_container == null || m_groupBox == null)
            {
                return;
            }
            if (m_groupBox.Visibility != Visibility.Visible)
            {
                return;
            }
            double absoluteRange = AbsRange;
            if (absoluteRange == 0)
            {
                return;
            }
            double valueCopy;
            switch (Orientation)
            {
                case ControlOrientation.Vertical:
                case ControlOrientation.Diagonal:
                    double currentTop = Canvas.GetTop(VisualBoundingParent);
                    valueCopy = absoluteRange - currentTop*absoluteRange/(AvailableHeight - m_groupBox.ActualHeight);
                    break;
                case ControlOrientation.Horizontal:
                    double currentLeft = Canvas.GetLeft(VisualBoundingParent);
                    valueCopy = currentLeft*absoluteRange/(AvailableWidth - m_groupBox.ActualWidth);
                    break;
                default:
                    // Any orientation not handled here and not excluded by the scale and drag
                    // checks above throws.
                    throw new NotSupportedException();
            }

            if (Inversed)
            {
                valueCopy = MaxValue - valueCopy;
            }

            // Clamping comes before the significance test, so a position beyond the travel ends
            // cannot push Value outside MinValue..MaxValue.
            valueCopy = RangeLimitHelper.RangeLimit(valueCopy, MinValue, MaxValue);

            if (!IsSignificantChange(Value, valueCopy))
            {
                return;
            }
            Value = valueCopy;
        }

        /// <summary>
        /// Converts a drag offset into a change of Value relative to m_dragStartValue. VerticalDrag
        /// uses -Y, so dragging up increases Value: delta.Y -36 over 200-20 pixels is 0.2, and
        /// times range 10 gives 2, so a start value of 4 becomes 6, or 2 when Inversed. Every other
        /// orientation reaching here uses X.
        /// </summary>
        private void UpdateDragValue(Vector delta)
        {
            double absoluteRange = AbsRange;
            if (absoluteRange == 0 || m_groupBox == null)
            {
                return;
            }
            if (m_groupBox.Visibility != Visibility.Visible)
            {
                return;
            }
            double percentage;

            // Check if we've vertical drag.
            if (Orientation == ControlOrientation.VerticalDrag)
            {
                percentage = -delta.Y/ (AvailableHeight - m_groupBox.ActualHeight);
            }
            else
            {
                percentage = delta.X/ (AvailableWidth - m_groupBox.ActualWidth);
            }
            var overallValue = percentage*absoluteRange;
            // Falls back to the current Value when no press has recorded a start value.
            var dragLocation = m_dragStartValue;

            if (Inversed)
            {
                if (dragLocation != InvalidValue)
                {
                    overallValue = dragLocation - overallValue;
                }
                else
                {
                    overallValue = Value - overallValue;
                }
            }
            else
            {
                if (dragLocation != InvalidValue)
                {
                    overallValue = dragLocation + overallValue;
                }
                else
                {
                    overallValue = Value + overallValue;
                }
            }

            overallValue = RangeLimitHelper.RangeLimit(overallValue, MinValue, MaxValue);

            if (!IsSignificantChange(overallValue, Value))
            {
                return;
            }
            Value = overallValue;
            m_movingValue = overallValue;
        }

        /// <summary>
        /// Drag orientations change Value directly. The others move the box and raise the group
        /// box's location change, and Value is recomputed from the new position by
        /// UpdateValueFromPosition through the LocationChanged subscription.
        /// </summary>
        private void MoveThumb(Vector delta)
        {
            if (m_groupBox == null || m_container == null)
            {
                return;
            }
            if (m_isDragMode)
            {
                UpdateDragValue(delta);
            }
            else
            {
                // Set x axis
                if (!HRight && Orientation != ControlOrientation.Diagonal)
                {
                    double newLeft = Canvas.GetLeft(VisualBoundingParent) + delta.X;
                    // Left is clamped to XOffset + LeftRightLimit .. XOffset + AvailableWidth -
                    // box width - LeftRightLimit; XOffset 0, limit 10, width 300 and box 20 give
                    // 10..270.
                    if (newLeft < XOffset + LeftRightLimit)
                    {
                        newLeft = XOffset + LeftRightLimit;
                    }
                    else if (newLeft > XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit)
                    {
                        newLeft = XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
                    }
                    Canvas.SetLeft(VisualBoundingParent, newLeft);
                }

                // Set y axis
                if (!VCenter && !VBottom)
                {
                    double newTop = Canvas.GetTop(VisualBoundingParent) + delta.Y;
                    if (newTop < YOffset)
                    {
                        newTop = YOffset;
                    }
                    else if (newTop > YOffset + AvailableHeight - m_groupBox.ActualHeight)
                    {
                        newTop = YOffset + AvailableHeight - m_groupBox.ActualHeight;
                    }
                    Canvas.SetTop(VisualBoundingParent, newTop);
                }
                m_groupBox.RaiseLocationChangedEvent();
            }
        }

        /// <summary>
        /// A selected box shows GrdThumb fully opaque, uses this control's Foreground for the label
        /// and moves above the other boxes. An unselected box hides GrdThumb with opacity 0 and
        /// colours the label with ThumbColor or black.
        /// </summary>
        private void UpdateSelectionAppearance()
        {
            if (m_groupBox == null)
            {
                return;
            }

            if (m_groupBox.Selected)
            {
                lblContent.Foreground = Foreground;
                GrdThumb.Opacity = 1;
                SetHighestZIndex(VisualBoundingParent);
            }
            else
            {
                if (m_hasCustomThumbStyle)
                {
                    lblContent.Foreground = ThumbColor;
                }
                else
                {
                    lblContent.Foreground = Brushes.Black;
                }
                GrdThumb.Opacity = 0;
            }
        }

        /// <summary>
        /// The order matters: FindParents sets m_groupBox and m_container, which
        /// AttachEventHandlers and both positioning calls need. UpdatePosition and
        /// UpdateDragPosition each return early outside their own mode, so only one of them acts.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            FindParents();
            AttachEventHandlers();
            UpdatePosition();
            UpdateDragPosition();
        }

        private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateSelectionAppearance();
        }

        private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            if (ShouldHandleManipulation)
            {
                HandleMouseWheel(e);
            }
        }

        /// <summary>
        /// With valid input, single touches do not start a manipulation, so one finger drags and
        /// two pinch. Scale mode on a selected box limits the manipulation to scaling in container
        /// coordinates.
        /// </summary>
        private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            e.IsSingleTouchEnabled = false;
            if (ShouldHandleManipulation)
            {
                e.Mode = ManipulationModes.Scale;
                e.ManipulationContainer = m_container;
                e.Handled = true;
            }
        }

        /// <summary>
        /// inPinchMode is set for any manipulation that starts, scale or not, and it stops panner
        /// touch dragging in m_container_TouchMove.
        /// </summary>
        private void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            m_groupBox.inPinchMode = true;
        }

        private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            if (ShouldHandleManipulation)
            {
                HandlePinchManipulation(e);
            }
        }

        /// <summary>
        /// The pinch flag is cleared before the validity check, so it cannot stay set when input
        /// became invalid partway through a gesture.
        /// </summary>
        private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            m_groupBox.inPinchMode = false;
            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            if (ShouldHandleManipulation)
            {
                Mouse.Capture(null);
                m_groupBox.inPinchMode = false;
                e.Handled = true;
            }
        }

        private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
        {
            UpdateValueFromPosition();
        }

        /// <summary>
        /// Releases from this thumb pass this to RaiseLocationChangedEndEvent and are skipped here,
        /// so only location-change ends from other sources raise GroupMouseLeftButtonUp.
        /// </summary>
        private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
        {
            if (e.Source != this)
            {
                RaiseGroupMouseLeftButtonUpEvent();
            }
        }

        /// <summary>
        /// Resizing the container changes the pixel travel, so the box is placed again from the
        /// unchanged Value.
        /// </summary>
        private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_movingValue = InvalidValue;
            UpdatePosition();
        }

        /// <summary>
        /// Capture goes to LowestVisibleThumb so moves outside the small thumb still arrive. The
        /// container's MouseDown handler returns early while any capture exists.
        /// </summary>
        private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DoMouseLeftButtonDown(e))
            {
                Mouse.Capture(LowestVisibleThumb);
            }
        }

        /// <summary>
        /// Handles mouse left button down.
        /// </summary>
        /// <param name="e">The e.</param>
        protected bool DoMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
            {
                return false;
            }
            if (m_groupBox == null || m_container == null)
            {
                return false;
            }

            m_dragStartPoint = GetRelativeMousePosition(e);
            m_dragStartValue = Value;
            m_groupBox.MouseDragged = true;
            m_isMouseDragging = true;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(sender, e);
        }

        /// <summary>
        /// Handles mouse move.
        /// </summary>
        /// <param name="e">The e.</param>
        protected void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed || !m_isMouseDragging)
            {
                return;
            }
            Vector offset = GetRelativeMousePosition(e) - m_dragStartPoint;
            if (!ExceedsMoveThreshold(offset) || !Equals(Mouse.Captured, sender))
            {
                return;
            }

            MoveThumb(offset);
        }

        private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DoMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Handles mouse left up.
        /// </summary>
        /// <param name="e">The e.</param>
        protected void DoMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            if (m_groupBox == null)
            {
                return;
            }
            m_groupBox.MouseDragged = false;
            m_isMouseDragging = false;
            Mouse.Capture(null);
            long current = Stopwatch.GetTimestamp();
            if (IsDoubleClick(current))
            {
                BringOverlappingThumbToFront();
            }
            m_lastClickTimestamp = current;

            UpdatePosition();
            m_groupBox.RaiseLocationChangedEndEvent(this);
            m_dragStartValue = InvalidValue;
            IsPressed = false;
        }

        /// <summary>
        /// Marks every touch down as handled, even when DoTouchDown rejects it.
        /// </summary>
        private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (DoTouchDown(e))
            {
                Mouse.Capture(LowestVisibleThumb);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Handles touch down.
        /// </summary>
        /// <param name="e">The e.</param>
        protected bool DoTouchDown(TouchEventArgs e)
        {
            if (m_container == null)
            {
                return false;
            }
            if (InputValid != InputValidity.Valid)
            {
                return false;
            }
            if (!m_touchDragTracker.ProcessTouchDown(e, LowestVisibleThumb))
            {
                return false;
            }
            m_dragStartValue = Value;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_TouchMove(object sender, TouchEventArgs e)
        {
            DoTouchMove(e);
        }

        /// <summary>
        /// Handles touch move.
        /// </summary>
        /// <param name="e">The e.</param>
        protected void DoTouchMove(TouchEventArgs e)
        {
            if (m_container == null)
            {
                return;
            }
            if (InputValid != InputValidity.Valid)
            {
                return;
            }
            Vector dragDelta;
            if (!m_touchDragTracker.ProcessTouchMove(e, out dragDelta))
            {
                return;
            }
            MoveThumb(dragDelta);
            e.Handled = true;
        }

        private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
        {
            DoTouchUp(e);
        }

        /// <summary>
        /// Handles touch up.
        /// </summary>
        /// <param name="e">The e.</param>
        protected void DoTouchUp(TouchEventArgs e)
        {
            if (m_groupBox == null)
            {
                return;
            }
            if (InputValid != InputValidity.Valid)
            {
                IsPressed = false;
                e.Handled = true;
                return;
            }
            bool isSingleClick;
            if (!m_touchDragTracker.ProcessTouchUp(e, out isSingleClick))
            {
                return;
            }
            if (isSingleClick)
            {
                BringOverlappingThumbToFront();
            }
            Mouse.Capture(null);
            m_dragStartValue = InvalidValue;
            m_groupBox.RaiseLocationChangedEndEvent(this);
            IsPressed = false;
            e.Handled = true;
        }

        /// <summary>
        /// Skipped while anything holds the mouse capture, including a press the thumb itself
        /// already captured. Otherwise the container takes capture, so a press anywhere on it drags
        /// this thumb.
        /// </summary>
        private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured != null)
            {
                return;
            }

            if (DoMouseLeftButtonDown(e))
            {
                Mouse.Capture(sender as EQThumbContainer);
            }
        }

        private void m_container_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(sender, e);
        }

        private void m_container_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DoMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Same capture rule as the container mouse press: a touch starts a panner drag only when
        /// no element holds the mouse capture.
        /// </summary>
        private void m_container_TouchDown(object sender, TouchEventArgs e)
        {
            if (Mouse.Captured != null)
            {
                return;
            }

            if (DoTouchDown(e))
            {
                Mouse.Capture(sender as EQThumbContainer);
            }
        }

        private void m_container_TouchMove(object sender, TouchEventArgs e)
        {
            // inPinchMode is set when a manipulation starts and is cleared when it completes.
            if (m_groupBox.inPinchMode)
            {
                // We do not want to do touch dragging while zooming in 2 axis
                return;
            }
            DoTouchMove(e);
        }

        private void m_container_TouchUp(object sender, TouchEventArgs e)
        {
            DoTouchUp(e);
        }
        #endregion
    }
}

/*
 * Binds a numeric Value to the Canvas position of the enclosing EQThumbBox inside an
 * EQThumbContainer, and lets mouse, touch, wheel and pinch input change that value. On Loaded the
 * control finds both ancestors, hooks their events and places the box. In Vertical, Horizontal and
 * Diagonal orientations Value and box position mirror each other: a Value change calls
 * UpdatePosition, and dragging moves the box through MoveBy, whose LocationChanged subscription
 * turns the position back into Value through UpdateValueFromPosition. Scale orientations change
 * Value only by wheel or two-finger pinch. Drag orientations change Value from the drag distance
 * while DragLocation alone places the box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Helper;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PlotManipulation;
using PRIRORA.GUIUtils;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for PlotThumb.xaml
    /// </summary>
    internal partial class PlotThumb : UserControl
    {
        #region Fields

        /// <summary> Identifies the <see cref="Orientation"/> dependency property. </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
            typeof(ControlOrientation), typeof(PlotThumb), new FrameworkPropertyMetadata((d, e) => ((PlotThumb) d).OnOrientationChanged()));
        /// <summary> Identifies the <see cref="DragLocation"/> dependency property. </summary>
        public static readonly DependencyProperty DragLocationProperty = DependencyProperty.Register("DragLocation",
            typeof(Point), typeof(PlotThumb), new FrameworkPropertyMetadata(new Point(0, 0), (d, e) => ((PlotThumb) d).UpdateDragPosition()));

        /// <summary> Identifies the <see cref="GroupMouseLeftButtonUp"/> routed event. </summary>
        public static readonly RoutedEvent GroupMouseLeftButtonUpEvent = EventManager.RegisterRoutedEvent(
            "GroupMouseLeftButtonUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PlotThumb));
        /// <summary> Identifies the <see cref="InputValid"/> dependency property. </summary>
        public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register("InputValid",
            typeof(InputValidity), typeof(PlotThumb),
            new FrameworkPropertyMetadata(InputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary> Identifies the <see cref="OutputValid"/> dependency property. </summary>
        public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register("OutputValid",
            typeof(OutputValidity), typeof(PlotThumb),
            new FrameworkPropertyMetadata(OutputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary> Identifies the <see cref="MinValue"/> dependency property. </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue",
            typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(0.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PlotThumb) d).OnMinValueChanged()));

        /// <summary> Identifies the <see cref="MaxValue"/> dependency property. </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue",
            typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(10.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PlotThumb) d).OnMaxValueChanged()));

        /// <summary> Identifies the <see cref="LeftRightLimit"/> dependency property. </summary>
        public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register("LeftRightLimit",
            typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary> Identifies the <see cref="Text"/> dependency property. </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
            typeof(PlotThumb), new FrameworkPropertyMetadata("0",
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PlotThumb) d).UpdateText()));
        /// <summary> Identifies the <see cref="RequiredOffset"/> dependency property. </summary>
        public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register("RequiredOffset",
            typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(0.0, OnRequiredOffsetChanged));
        /// <summary> Identifies the <see cref="AvailableSpace"/> dependency property. </summary>
        public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register("AvailableSpace",
            typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(0.0, OnAvailableSpaceChanged));
        /// <summary> Identifies the <see cref="VCenter"/> dependency property. </summary>
        public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register("VCenter",
            typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false, OnVCenterChanged));
        /// <summary> Identifies the <see cref="VBottom"/> dependency property. </summary>
        public static readonly DependencyProperty VBottomProperty = DependencyProperty.Register("VBottom",
            typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false, OnVBottomChanged));
        /// <summary> Identifies the <see cref="HRight"/> dependency property. </summary>
        public static readonly DependencyProperty HRightProperty = DependencyProperty.Register("HRight",
            typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false, OnHRightChanged));

        /// <summary> Identifies the <see cref="Inversed"/> dependency property. </summary>
        public static readonly DependencyProperty InversedProperty = DependencyProperty.Register("Inversed",
            typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false, OnInversedPropertyChanged));

        /// <summary> Identifies the <see cref="ScaleUp"/> dependency property. </summary>
        public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register("ScaleUp",
            typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false));

        /// <summary> Identifies the <see cref="Value"/> dependency property. </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(0.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

        /// <summary> Identifies the <see cref="ThumbColor"/> dependency property. </summary>
        public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register("ThumbColor",
            typeof(Brush), typeof(PlotThumb), new PropertyMetadata(OnThumbColorPropertyChanged));
        /// <summary> Identifies the <see cref="IsPressed"/> dependency property. </summary>
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed",
            typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary> Identifies the <see cref="PannerMode"/> dependency property. </summary>
        public static readonly DependencyProperty PannerModeProperty = DependencyProperty.Register("PannerMode",
            typeof(bool), typeof(PlotThumb), new PropertyMetadata(false));

        /// <summary>
        /// Sentinel for dragStartValue and currentValue meaning no drag base is recorded; DragValue
        /// tests for the same -1 literal.
        /// </summary>
        private const double InvalidValue = -1;
        /// <summary>
        /// Pixels the pointer must move on either axis since the drag start before a mouse move
        /// counts; 1 lets 1-pixel jitter through unnoticed.
        /// </summary>
        private const int MouseMoveDeltaThreshold = 1;

        /// <summary>
        /// Set once in the constructor when a CustomThumbStyle resource is found; it decides the
        /// label brush of an unselected thumb.
        /// </summary>
        private readonly bool hasCustomStyle;
        /// <summary>
        /// Both found by FindParents on Loaded and null before that, which is why most methods
        /// return early while either is missing.
        /// </summary>
        protected EQThumbContainer container;
        protected EQThumbBox groupBox;
        /// <summary>
        /// True only between StartMouseDrag and EndMouseDrag; UpdatePosition reads it to avoid
        /// moving the box under the pointer.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// Derived from Orientation by UpdateScaleMode and UpdateDragMode; at most one of the two
        /// is true, and when both are false the box position mirrors Value.
        /// </summary>
        private bool isScaleMode;
        private bool isDragMode;
        /// <summary>
        /// Pointer position at drag start, relative to the container in drag mode and to this
        /// control otherwise (see GetMousePosition).
        /// </summary>
        private Point dragStartPoint = new Point(0, 0);
        /// <summary>
        /// Time of the previous mouse release in Stopwatch ticks, compared by IsDoubleClick.
        /// </summary>
        private long lastClickTimestamp = Stopwatch.GetTimestamp();
        /// <summary>
        /// Working copy of the value being computed by the scale, drag and position methods.
        /// </summary>
        private double currentValue = -1;
        /// <summary>
        /// Built with GetTouchPoint so touch positions use the same reference element as mouse
        /// positions.
        /// </summary>
        private readonly TouchThumbDragTracker touchTracker;
        /// <summary>
        /// Value at the start of a mouse or touch drag; DragValue adds the drag distance to it so
        /// the result does not build up over move events.
        /// </summary>
        private double dragStartValue = -1;
        private double absRange;

        #endregion Fields

        #region Constructors

        /// <summary> Initializes a new instance of the <see cref="PlotThumb"/> class. </summary>
        public PlotThumb()
        {
            InitializeComponent();
            // The second tracker argument is passed as null.
            touchTracker = new TouchThumbDragTracker(GetTouchPoint, null);

            // A CustomThumbStyle found in the resources replaces the thumb's style and changes the
            // unselected label colour in UpdateSelection.
            Style style = TryFindResource("CustomThumbStyle") as Style;
            if (style != null)
            {
                thumb.Style = style;
                hasCustomStyle = true;
            }

            Focusable = false;

            // Property callbacks run only on changes, so the defaults (MinValue 0, MaxValue 10,
            // giving absRange 10) and the default Orientation have to be applied here.
            UpdateRange();
            UpdateScaleMode();
            UpdateDragMode();
        }

        #endregion Constructors

        /// <summary> Gets or sets a value indicating whether the container's mouse and touch input moves the thumb. </summary>
        /// <value> <c>true</c> if the container's input moves the thumb; otherwise, <c>false</c>. </value>
        public bool PannerMode
        {
            // Read only once, in SubscribeEvents on Loaded, so changing it later does not add or
            // remove the container's mouse and touch handlers.
            get => (bool)GetValue(PannerModeProperty);
            set => SetValue(PannerModeProperty, value);
        }

        /// <summary> Gets or sets the <see cref="Brush"/> for the thumb color. </summary>
        /// <value> The color of the thumb. </value>
        public Brush ThumbColor
        {
            get => (Brush)GetValue(ThumbColorProperty);
            set => SetValue(ThumbColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the input validity of the control.
        /// </summary>
        public InputValidity InputValid
        {
            get => (InputValidity)GetValue(InputValidProperty);
            set => SetValue(InputValidProperty, value);
        }

        /// <summary>
        /// Gets or sets the output validity of the control. This displays a red outline when invalid.
        /// </summary>
        public InputValidity OutputValid
        {
            get => (InputValidity)GetValue(OutputValidProperty);
            set => SetValue(OutputValidProperty, value);
        }

        /// <summary> The minimum <see cref="Value"/> the control can set. </summary>
        /// <value> The minimum value. </value>
        public double MinValue
        {
            get => (double)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public double MaxValue
        {
            get => (double)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        /// <summary> The distance between the border of the container and the left or right of the parent. </summary>
        /// <value> The left right limit. </value>
        public double LeftRightLimit
        {
            get => (double)GetValue(LeftRightLimitProperty);
            set => SetValue(LeftRightLimitProperty, value);
        }

        /// <summary> Gets or sets the text to display. </summary>
        /// <value> The text. </value>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// A change recomputes isScaleMode and isDragMode and then repositions. HorizontalScale and
        /// VerticalScale take wheel and pinch input, HorizontalDrag and VerticalDrag turn drag
        /// distance into Value, and Vertical, Horizontal and Diagonal tie the box position to
        /// Value.
        /// </summary>
        public ControlOrientation Orientation
        {
            get => (ControlOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the panner be centered vertically on the Y-axis.
        /// </summary>
        public bool VCenter
        {
            get => (bool)GetValue(VCenterProperty);
            set => SetValue(VCenterProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the panner be centered vertically on the bottom of the Y-axis.
        /// </summary>
        public bool VBottom
        {
            get => (bool)GetValue(VBottomProperty);
            set => SetValue(VBottomProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the panner be centered horizontally on the right of the X-axis.
        /// </summary>
        public bool HRight
        {
            get => (bool)GetValue(HRightProperty);
            set => SetValue(HRightProperty, value);
        }

        /// <summary>
        /// Gets or sets the space available for the panner to move in. If less than or equal to zero, the panner can move to the edges of the parent container.
        /// </summary>
        /// <value> The height. </value>
        public double AvailableSpace
        {
            get => (double)GetValue(AvailableSpaceProperty);
            set => SetValue(AvailableSpaceProperty, value);
        }

        /// <summary>
        /// Gets or sets the offset of the panner from the edges of the parent.
        /// </summary>
        /// <value> The size of the offset. </value>
        public double RequiredOffset
        {
            get => (double)GetValue(RequiredOffsetProperty);
            set => SetValue(RequiredOffsetProperty, value);
        }

        /// <summary>
        /// Gets or sets the absolute range between the minimum and maximum value.
        /// </summary>
        private double AbsRange
        {
            // Cached |MaxValue - MinValue|, refreshed by UpdateRange whenever either bound
            // changes; every conversion returns early when it is 0 so nothing divides by zero.
            get => absRange;
            set => absRange = value;
        }

        // returns height or the assigned available space
        private double AvailableHeight =>
            container == null
                ? 0
                : Orientation == ControlOrientation.Vertical && AvailableSpace > 0 ? AvailableSpace : container.ActualHeight;

        // returns width or the assigned available space
        private double AvailableWidth =>
            container == null
                ? 0
                : Orientation == ControlOrientation.Horizontal && AvailableSpace > 0 ? AvailableSpace : container.ActualWidth;

        // takes the diagonals into account
        private double YOffset => Orientation == ControlOrientation.Vertical || Orientation == ControlOrientation.Diagonal
            ? AvailableSpace > 0 && Math.Abs(RequiredOffset) > 0 ? RequiredOffset : 0 : 0;

        /// <summary>
        /// RequiredOffset shifts the box horizontally only in Horizontal orientation with a
        /// positive AvailableSpace; otherwise the track starts at the container's left edge.
        /// </summary>
        private double XOffset => Orientation == ControlOrientation.Horizontal && AvailableSpace > 0 && Math.Abs(RequiredOffset) > 0 ? RequiredOffset : 0;

        #region Events

        /// <summary> Occurs when a location change of the group box ends that was not started by this thumb. </summary>
        public event RoutedEventHandler GroupMouseLeftButtonUp
        {
            // Raised by this thumb when its group box reports the end of a location change whose
            // source is some other element.
            add => AddHandler(GroupMouseLeftButtonUpEvent, value);
            remove => RemoveHandler(GroupMouseLeftButtonUpEvent, value);
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets whether the mouse events should be handled.
        /// </summary>
        private bool ShouldHandleManipulation => isScaleMode && groupBox.Selected;
        /// <summary>
        /// Gets the visual parent bounds.
        /// </summary>
        private FrameworkElement VisualBoundingParent => groupBox;
        /// <summary>
        /// Gets or sets a value indicating whether the panner should scale up from the minimum.
        /// </summary>
        public bool ScaleUp
        {
            get => (bool)GetValue(ScaleUpProperty);
            set => SetValue(ScaleUpProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to inverse to output value based on its origin.
        /// </summary>
        public bool Inversed
        {
            get => (bool)GetValue(InversedProperty);
            set => SetValue(InversedProperty, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="PlotThumb"/> value.
        /// </summary>
        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        /// <summary>
        /// Gets or sets a value indicating whether this panner is pressed.
        /// </summary>
        public bool IsPressed
        {
            get => (bool)GetValue(IsPressedProperty);
            set => SetValue(IsPressedProperty, value);
        }

        /// <summary>
        /// Gets or sets the drag location.
        /// </summary>
        public Point DragLocation
        {
            get => (Point)GetValue(DragLocationProperty);
            set => SetValue(DragLocationProperty, value);
        }
        #endregion Properties


        #region Methods

        // Private Methods

        protected bool StartMouseDrag(MouseButtonEventArgs e)
        {
            // Starts a mouse drag and reports whether capture should be taken; it refuses when
            // input is not Valid or when the ancestors are not yet known.
            if (InputValid != InputValidity.Valid)
            {
                return false;
            }

            if (groupBox == null || container == null)
            {
                return false;
            }

            // Recording both the start point and the start value lets later moves be measured from
            // a fixed base.
            dragStartPoint = GetMousePosition(e);
            dragStartValue = Value;
            // Marks the box as being dragged, which makes UpdatePosition only raise
            // PositionChanged instead of moving it.
            groupBox.MouseDragged = true;
            isDragging = true;
            IsPressed = true;
            return true;
        }

        protected void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            // Moves outside a started drag, or without the left button held, are ignored.
            if (e.LeftButton != MouseButtonState.Pressed || !isDragging)
            {
                return;
            }

            // In the non-drag orientations the point is taken relative to this control, which
            // moves with the box, so after each MoveBy the pointer sits near the start point again
            // and delta acts as a step. In drag mode it is container-relative and delta grows from
            // the drag start.
            Vector delta = GetMousePosition(e) - dragStartPoint;

            // Only the element that holds mouse capture drives the move, so a second handler
            // getting the same input does not move the box twice.
            if (!ExceedsMoveThreshold(delta) || !Equals(Mouse.Captured, sender))
            {
                return;
            }

            MoveBy(delta);
        }

        /// <summary>
        /// Ends a mouse drag: releases capture, handles a double click, snaps the box to the final
        /// Value and reports the end of the move.
        /// </summary>
        protected void EndMouseDrag(MouseButtonEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            if (groupBox == null)
            {
                return;
            }

            // Cleared before UpdatePosition below, so that call really places the box rather than
            // returning early.
            groupBox.MouseDragged = false;
            isDragging = false;
            Mouse.Capture(null);

            // double click starts at selecting a panner and executes here; prevent the double click from occurring when selecting a new panner
            long timestamp = Stopwatch.GetTimestamp();
            // A double click raises the first other panner that overlaps this one to the top of
            // the Z order, which lets the user reach a box hidden underneath.
            if (IsDoubleClick(timestamp))
            {
                SelectOverlappingPanner();
            }

            // Stored on every release, so a third quick click counts as a double click again.
            lastClickTimestamp = timestamp;
            // Realigns the box with Value, since Value ignores changes under 0.01 and the box may
            // have stopped between steps.
            UpdatePosition();
            // The group box gets this control as source, so this thumb's LocationChangedEnd
            // handler does not raise GroupMouseLeftButtonUp for its own drag.
            groupBox.RaiseLocationChangedEndEvent(this);
            dragStartValue = InvalidValue;
            IsPressed = false;
        }

        /// <summary>
        /// Changes smaller than 0.01 are treated as no change; for example 3.004 and 3.01 differ by
        /// 0.006 and Value keeps 3.004.
        /// </summary>
        private static bool ValuesDiffer(double first, double second) => Math.Abs(first - second) >= 0.01;

        /// <summary>
        /// A colour change can alter the label brush of an unselected thumb, so the selection
        /// visuals are redrawn.
        /// </summary>
        private static void OnThumbColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((PlotThumb)source).UpdateSelection();

        private static void OnInversedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((PlotThumb)source).UpdatePosition();

        /// <summary>
        /// Every Value change tries to move the box; UpdatePosition itself skips this in scale and
        /// drag modes and during a drag.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((PlotThumb)source).UpdatePosition();

        /// <summary>
        /// Used with IntersectsPanner to find the other panner boxes that overlap this one.
        /// </summary>
        private bool IsOtherPanner(FrameworkElement element) => element is EQThumbBox && element != groupBox;

        private void OnMinValueChanged() => UpdateRange();

        /// <summary>
        /// Both rectangles are in container coordinates, so boxes nested at different depths
        /// compare correctly.
        /// </summary>
        private bool IntersectsPanner(FrameworkElement element) => GetBounds(element).IntersectsWith(GetBounds(groupBox));

        private void OnMaxValueChanged() => UpdateRange();

        /// <summary>
        /// Absolute value, so a MaxValue below MinValue still gives a positive range; MinValue 2
        /// and MaxValue 12 give 10.
        /// </summary>
        private void UpdateRange() => AbsRange = Math.Abs(MaxValue - MinValue);

        private void UpdateText() => textLabel.Content = Text;

        /// <summary>
        /// Changing orientation can switch between the position, scale and drag behaviours, so both
        /// flags are recomputed before the box is placed.
        /// </summary>
        private void OnOrientationChanged()
        {
            UpdateScaleMode();
            UpdateDragMode();
            UpdatePosition();
        }

        /// <summary>
        /// Only HorizontalScale and VerticalScale set scale mode; wheel and pinch are ignored in
        /// every other orientation.
        /// </summary>
        private void UpdateScaleMode()
        {
            switch (Orientation)
            {
                case ControlOrientation.HorizontalScale:
                case ControlOrientation.VerticalScale:
                    isScaleMode = true;
                    break;
                default:
                    isScaleMode = false;
                    break;
            }
        }

        /// <summary>
        /// Only HorizontalDrag and VerticalDrag set drag mode, in which MoveBy changes Value
        /// instead of moving the box.
        /// </summary>
        private void UpdateDragMode()
        {
            switch (Orientation)
            {
                case ControlOrientation.HorizontalDrag:
                case ControlOrientation.VerticalDrag:
                    isDragMode = true;
                    break;
                default:
                    isDragMode = false;
                    break;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // A zero-sized control keeps the circle at its own size; otherwise a -10 margin makes
            // the circle reach 10 units past each edge.
            if (ActualHeight == 0 || ActualWidth == 0)
            {
                circle.Margin = new Thickness(0);
            }
            else
            {
                circle.Margin = new Thickness(-10);
            }
        }

        private static void OnVCenterChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((PlotThumb)source).UpdatePosition();

        private static void OnVBottomChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((PlotThumb)source).UpdatePosition();

        private static void OnHRightChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((PlotThumb)source).UpdatePosition();

        private static void OnAvailableSpaceChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((PlotThumb)source).UpdatePosition();

        private static void OnRequiredOffsetChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) => ((PlotThumb)source).UpdatePosition();

        private void FindParents()
        {
            // Starts from the logical parent and then climbs the visual tree, stopping at the
            // first EQThumbContainer.
            for (DependencyObject parent = Parent; parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                // Assigned at every EQThumbBox passed, so when boxes are nested the one closest to
                // the container wins.
                if (parent is EQThumbBox control)
                {
                    groupBox = control;
                }

                if (parent is EQThumbContainer helper)
                {
                    container = helper;
                    break;
                }
            }

            DesignerProperties.GetIsInDesignMode(this);
        }

        private void SubscribeEvents()
        {
            DesignerProperties.GetIsInDesignMode(this);
            // Each handler is removed before it is added, so a second Loaded does not attach it
            // twice.
            groupBox.LocationChanged -= m_groupBox_LocationChanged;
            groupBox.LocationChanged += m_groupBox_LocationChanged;
            groupBox.LocationChangedEnd -= m_groupBox_LocationChangedEnd;
            groupBox.LocationChangedEnd += m_groupBox_LocationChangedEnd;
            groupBox.SelectionChanged -= m_groupBox_SelectionChanged;
            groupBox.SelectionChanged += m_groupBox_SelectionChanged;

            // Called here because groupBox has only just become known, so the selection state can
            // be shown for the first time.
            UpdateSelection();

            container.ManipulationStarting -= m_container_ManipulationStarting;
            container.ManipulationStarting += m_container_ManipulationStarting;
            container.ManipulationStarted -= m_container_ManipulationStarted;
            container.ManipulationStarted += m_container_ManipulationStarted;
            container.ManipulationCompleted -= m_container_ManipulationCompleted;
            container.ManipulationCompleted += m_container_ManipulationCompleted;
            container.ManipulationDelta -= m_container_ManipulationDelta;
            container.ManipulationDelta += m_container_ManipulationDelta;
            container.MouseWheel -= m_container_MouseWheel;
            container.MouseWheel += m_container_MouseWheel;
            container.SizeChanged -= m_container_SizeChanged;
            container.SizeChanged += m_container_SizeChanged;

            // With PannerMode the whole container becomes a drag surface for this thumb, not only
            // the thumb itself.
            if (PannerMode)
            {
                container.TouchDown -= m_container_TouchDown;
                container.TouchDown += m_container_TouchDown;
                container.TouchUp -= m_container_TouchUp;
                container.TouchUp += m_container_TouchUp;
                container.TouchMove -= m_container_TouchMove;
                container.TouchMove += m_container_TouchMove;

                container.MouseDown -= m_container_MouseDown;
                container.MouseDown += m_container_MouseDown;
                container.MouseUp -= m_container_MouseUp;
                container.MouseUp += m_container_MouseUp;
                container.MouseMove -= m_container_MouseMove;
                container.MouseMove += m_container_MouseMove;
            }
        }

        private void BringToFront(FrameworkElement element)
        {
            if (container == null)
            {
                return;
            }

            // Brings the panner to the front
            foreach (var plotPanner in container.Children.OfType<EQThumbBox>())
            {
                Panel.SetZIndex(plotPanner, 0);
            }

            // Only EQThumbBox children were reset, so other container children keep their own Z
            // index.
            Panel.SetZIndex(element, 1);
        }
        private Rect GetBounds(FrameworkElement element)
        {
            DesignerProperties.GetIsInDesignMode(this);

            // Maps the element's corners into the container so that bounds from different boxes
            // can be compared directly.
            GeneralTransform generalTransform = element.TransformToAncestor(container);
            Point topLeft = generalTransform.Transform(new Point(0, 0));
            Point bottomRight = generalTransform.Transform(
                new Point(element.ActualWidth,
                    element.ActualHeight));
            return new Rect(topLeft, bottomRight);
        }

        private void SelectOverlappingPanner()
        {
            if (container == null || groupBox == null)
            {
                return;
            }

            // Deferred query: other panner boxes among the container's direct children whose
            // bounds overlap this box.
            IEnumerable<FrameworkElement> list =
                container.Children.Cast<FrameworkElement>().Where(IsOtherPanner)
                    .Where(IntersectsPanner);

            // Only the first overlapping panner is brought to the front; the loop returns after
            // one.
            foreach (FrameworkElement item in list)
            {
                BringToFront(item);
                return;
            }
        }

        /// <summary>
        /// Converts the system double-click time in milliseconds to Stopwatch ticks; with a
        /// frequency of 10,000,000 and 500 ms, releases under 5,000,000 ticks apart count as a
        /// double click.
        /// </summary>
        private bool IsDoubleClick(long timestamp) => timestamp - lastClickTimestamp < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000;

        private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Does not start a container drag while something else holds the mouse, for example
            // the thumb's own circle.
            if (Mouse.Captured != null)
            {
                return;
            }

            if (StartMouseDrag(e))
            {
                // Capture goes to the container, so its MouseMove handler keeps getting moves even
                // when the pointer leaves this control.
                Mouse.Capture(sender as EQThumbContainer);
            }
        }

        private void m_container_MouseMove(object sender, MouseEventArgs e) => DoMouseMove(sender, e);

        private void m_container_MouseUp(object sender, MouseButtonEventArgs e) => EndMouseDrag(e);

        private void m_container_TouchDown(object sender, TouchEventArgs e)
        {
            if (Mouse.Captured != null)
            {
                return;
            }

            // Touch drags on the container also take mouse capture, so later mouse-driven drags
            // see it as busy.
            if (StartTouchDrag(e))
            {
                Mouse.Capture(sender as EQThumbContainer);
            }
        }

        private void m_container_TouchMove(object sender, TouchEventArgs e)
        {
            // While a pinch is running the touch points scale the value and must not also drag the
            // box.
            if (groupBox.inPinchMode)
            {
                return;
            }

            DoTouchMove(e);
        }

        private void m_container_TouchUp(object sender, TouchEventArgs e) => EndTouchDrag(e);

        private void ScaleByManipulation(ManipulationDeltaEventArgs e)
        {
            if (!isScaleMode)
            {
                return;
            }

            // Pinch needs at least two manipulators; single-finger deltas are left to the touch
            // drag path.
            if (e.Manipulators.Count() < 2)
            {
                return;
            }

            double range = AbsRange;

            // Range 0 means MinValue equals MaxValue, so there is nothing to scale.
            if (range == 0)
            {
                return;
            }

            currentValue = Value;
            // Scale.X below 1 means the fingers moved together; Scale.X 0.9 with range 10 gives
            // delta 1, and 1.1 gives -1.
            double delta = (1 - e.DeltaManipulation.Scale.X) * range;

            // ScaleUp reverses the direction, so pinching in lowers Value instead of raising it.
            if (ScaleUp)
            {
                currentValue -= delta;
            }
            else
            {
                currentValue += delta;
            }

            // The result is clamped to the bounds before it is compared with the current Value.
            currentValue = RangeLimitHelper.RangeLimit(currentValue, MinValue, MaxValue);

            // Small pinch steps under 0.01 leave the event unhandled and Value unchanged.
            if (!ValuesDiffer(Value, currentValue))
            {
                return;
            }

            Value = currentValue;
            e.Handled = true;
        }

        private void ScaleByMouseWheel(MouseWheelEventArgs e)
        {
            if (!isScaleMode)
            {
                return;
            }

            double range = AbsRange;

            if (range == 0)
            {
                return;
            }

            currentValue = Value;
            // Each wheel notch moves a twentieth of the range; range 10 gives a step of 0.5.
            double delta = range / 20;

            // Only the sign of the wheel delta is used, so a large delta still gives a single
            // step.
            if (e.Delta > 0)
            {
                currentValue += delta;
            }
            else
            {
                currentValue -= delta;
            }

            currentValue = RangeLimitHelper.RangeLimit(currentValue, MinValue, MaxValue);

            if (!ValuesDiffer(Value, currentValue))
            {
                return;
            }

            Value = currentValue;
            e.Handled = true;
        }

        private void UpdateDragPosition()
        {
            // Places the box at DragLocation in drag modes only; the other modes place it from
            // Value in UpdatePosition.
            if (!isDragMode)
            {
                return;
            }

            if (groupBox == null)
            {
                return;
            }

            Point dragPoint = DragLocation;

            // Left is clamped to [LeftRightLimit, AvailableWidth - box width - LeftRightLimit];
            // with width 300, box 20 and limit 10, x 400 becomes 270.
            double left = dragPoint.X;
            if (left > AvailableWidth - groupBox.ActualWidth - LeftRightLimit)
            {
                left = AvailableWidth - groupBox.ActualWidth - LeftRightLimit;
            }
            else if (left < LeftRightLimit)
            {
                left = LeftRightLimit;
            }

            // Top is clamped to [0, AvailableHeight - box height], with no offset applied.
            double top = dragPoint.Y;
            if (top > AvailableHeight - groupBox.ActualHeight)
            {
                top = AvailableHeight - groupBox.ActualHeight;
            }
            else if (top < 0)
            {
                top = 0;
            }

            // Alignment flags override the clamped value, checked in the order VCenter, VBottom,
            // HRight; HRight takes effect only when neither vertical flag is set.
            if (VCenter)
            {
                top = (AvailableHeight - groupBox.ActualHeight) / 2;
            }
            else if (VBottom)
            {
                top = AvailableHeight - groupBox.ActualHeight;
            }
            else if (HRight)
            {
                left = container.ActualWidth - groupBox.ActualWidth;
            }

            // The group box, not this control, is the Canvas child being placed.
            Canvas.SetTop(VisualBoundingParent, top);
            Canvas.SetLeft(VisualBoundingParent, left);
            // Reports the new position to the box's listeners after both coordinates are set.
            groupBox.RaisePositionChangedEvent();
        }

        private void UpdatePosition()
        {
            // Scale and drag modes never derive the box position from Value.
            if (isScaleMode || isDragMode)
            {
                return;
            }

            if (container == null || groupBox == null)
            {
                return;
            }

            // While a drag is moving the box, the box position is the source of Value, so it is
            // only reported and not recomputed from Value.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (isDragging || groupBox.MouseDragged)
                {
                    groupBox.RaisePositionChangedEvent();
                    return;
                }
            }

            // A hidden box has no usable size, so it is left where it is.
            if (groupBox.Visibility != Visibility.Visible)
            {
                return;
            }

            double range = AbsRange;
            if (range == 0)
            {
                return;
            }

            // Value is scaled from zero across the range rather than from MinValue.
            double amount = Value;

            // Inversed mirrors the value against MaxValue; Value 3 with MaxValue 10 is placed as
            // 7.
            if (Inversed)
            {
                amount = MaxValue - amount;
            }

            currentValue = amount;
            double left;

            switch (Orientation)
            {
                case ControlOrientation.Vertical:
                    // Larger values sit higher on the track; with AvailableHeight 200, box height
                    // 20, range 10, amount 2.5 and YOffset 0, top is 180 - 45 = 135.
                    left = YOffset + (AvailableHeight - groupBox.ActualHeight) - (amount *
                                                                                     (AvailableHeight -
                                                                                      groupBox.ActualHeight) /
                                                                                     range);
                    Canvas.SetTop(VisualBoundingParent, left);

                    if (HRight)
                    {
                        left = container.ActualWidth - groupBox.ActualWidth;
                        Canvas.SetLeft(VisualBoundingParent, left);
                    }

                    break;
                case ControlOrientation.Horizontal:
                    // Larger values sit further right; with AvailableWidth 300, box width 20,
                    // range 10 and amount 4, left is 112 plus XOffset.
                    left = XOffset + amount * (AvailableWidth - groupBox.ActualWidth) / range;
                    Canvas.SetLeft(VisualBoundingParent, left);

                    // VCenter and VBottom only set the vertical placement of a horizontal panner;
                    // the horizontal position always comes from Value.
                    if (VCenter)
                    {
                        left = (container.ActualHeight - groupBox.ActualHeight) / 2;
                        Canvas.SetTop(VisualBoundingParent, left);
                    }
                    else if (VBottom)
                    {
                        left = container.ActualHeight - groupBox.ActualHeight / 2;
                        Canvas.SetTop(VisualBoundingParent, left);
                    }
                    break;
                case ControlOrientation.Diagonal:
                    // Diagonal combines the vertical and horizontal formulas, so the box moves up
                    // and right together as the value grows.
                    left = YOffset + AvailableHeight - groupBox.ActualHeight - (amount *
                                              (AvailableHeight - groupBox.ActualHeight) / range);
                    Canvas.SetTop(VisualBoundingParent, left);

                    left = XOffset + amount * (AvailableWidth - groupBox.ActualWidth) / range;
                    Canvas.SetLeft(VisualBoundingParent, left);
                    break;
            }

            // Listeners are told about the new placement even when a switch case left one
            // coordinate alone.
            groupBox.RaisePositionChangedEvent();
        }

        /// <summary>
        /// Inverse of UpdatePosition, run when the group box reports a location change.
        /// </summary>
        private void UpdateValueFromPosition()
        {
            if (isScaleMode || isDragMode)
            {
                return;
            }

            if (container == null || groupBox == null)
            {
                return;
            }

            if (groupBox.Visibility != Visibility.Visible)
            {
                return;
            }

            double range = AbsRange;

            if (range == 0)
            {
                return;
            }

            double amount;
            // Diagonal reads only Canvas top, so a diagonal drag's value comes from its vertical
            // position.
            switch (Orientation)
            {
                case ControlOrientation.Vertical:
                case ControlOrientation.Diagonal:
                    double start = Canvas.GetTop(VisualBoundingParent);
                    // With AvailableHeight 200, box height 20, range 10 and top 135, amount is 10
                    // - 7.5 = 2.5, the reverse of UpdatePosition's example.
                    amount = range -
                                ((start - YOffset) * range / (AvailableHeight - groupBox.ActualHeight));
                    break;
                case ControlOrientation.Horizontal:
                    // With AvailableWidth 300, box width 20 and range 10, left 112 gives amount 4.
                    amount = (Canvas.GetLeft(VisualBoundingParent) - XOffset) * range /
                    (AvailableWidth - groupBox.ActualWidth);
                    break;
                default:
                    // Scale and drag modes return before this point, so only orientations outside
                    // the three handled cases reach it.
                    throw new NotSupportedException();
            }

            // Undoes the mirroring applied in UpdatePosition, so a round trip gives back the same
            // Value.
            if (Inversed)
            {
                amount = MaxValue - amount;
            }

            // Clamping keeps a box dragged to the limits inside [MinValue, MaxValue] even when
            // offsets push the computed amount past them.
            amount = RangeLimitHelper.RangeLimit(amount, MinValue, MaxValue);

            // Skipping sub-0.01 changes stops the Value callback from being triggered by tiny
            // position jitter.
            if (!ValuesDiffer(Value, amount))
            {
                return;
            }

            Value = amount;
        }

        private void DragValue(Vector delta)
        {
            double range = AbsRange;

            if (range == 0 || groupBox == null)
            {
                return;
            }
            if (groupBox.Visibility != Visibility.Visible)
            {
                return;
            }
            double amount;

            // The drag distance is turned into a fraction of the track length and then into value
            // units.
            if (Orientation == ControlOrientation.VerticalDrag)
            {
                // Y grows downwards, so the sign is flipped to make an upward drag raise the
                // value; AvailableHeight 220, box 20 and delta.Y -50 give 0.25.
                amount = -delta.Y / (AvailableHeight - groupBox.ActualHeight);
            }
            else
            {
                // Every orientation other than VerticalDrag reads the horizontal distance here.
                amount = delta.X / (AvailableWidth - groupBox.ActualWidth);
            }

            // The fraction becomes value units; 0.25 of range 10 gives 2.5, which added to a start
            // value of 4 gives 6.5.
            double value = amount * range;
            double base_value = dragStartValue;

            // With no recorded start value the current Value is the base, so the drag builds up
            // step by step instead of from a fixed start.
            if (Inversed)
            {
                if (base_value != -1)
                {
                    value = base_value - value;
                }
                else
                {
                    value = Value - value;
                }
            }
            else
            {
                if (base_value != -1)
                {
                    value = base_value + value;
                }
                else
                {
                    value = Value + value;
                }
            }

            // Clamped so that dragging past either end stops at the bound instead of going beyond
            // it.
            value = RangeLimitHelper.RangeLimit(value, MinValue, MaxValue);

            if (!ValuesDiffer(value, Value))
            {
                return;
            }

            Value = value;
            currentValue = value;
        }

        private void MoveBy(Vector delta)
        {
            if (groupBox == null || container == null)
            {
                return;
            }

            // In drag modes the box stays put and only Value changes.
            if (isDragMode)
            {
                DragValue(delta);
                return;
            }

            // HRight pins the box to the right and Diagonal takes its value from top alone, so in
            // both cases left is not moved.
            if (!HRight &&
                Orientation != ControlOrientation.Diagonal)
            {
                double left = Canvas.GetLeft(VisualBoundingParent) + delta.X;
                // Clamped to [XOffset + LeftRightLimit, XOffset + AvailableWidth - box width -
                // LeftRightLimit], keeping the box inside the side margins.
                if (left < XOffset + LeftRightLimit)
                {
                    left = XOffset + LeftRightLimit;
                }
                else if (left >
                         XOffset + AvailableWidth -
                         groupBox.ActualWidth - LeftRightLimit)
                {
                    left = XOffset + AvailableWidth -
                           groupBox.ActualWidth -
                           LeftRightLimit;
                }

                Canvas.SetLeft(VisualBoundingParent, left);
            }

            // A box pinned by VCenter or VBottom moves only sideways.
            if (!VCenter && !VBottom)
            {
                double top = Canvas.GetTop(VisualBoundingParent) + delta.Y;
                if (top < YOffset)
                {
                    top = YOffset;
                }
                else if (top >
                         YOffset + AvailableHeight -
                         groupBox.ActualHeight)
                {
                    top = YOffset + AvailableHeight -
                          groupBox.ActualHeight;
                }

                Canvas.SetTop(VisualBoundingParent, top);
            }
            // This triggers the LocationChanged handler subscribed in SubscribeEvents, which turns
            // the new position back into Value.
            groupBox.RaiseLocationChangedEvent();
        }


        private void UpdateSelection()
        {
            if (groupBox == null)
            {
                return;
            }

            // A selected thumb uses the control's Foreground for its label, shows the selection
            // grid and rises above the other panners.
            if (groupBox.Selected)
            {
                textLabel.Foreground = Foreground;
                selectionGrid.Opacity = 1;
                BringToFront(VisualBoundingParent);
            }
            else
            {
                // Unselected, the label takes ThumbColor only under the custom style and is black
                // otherwise.
                if (hasCustomStyle)
                {
                    textLabel.Foreground = ThumbColor;
                }
                else
                {
                    textLabel.Foreground = Brushes.Black;
                }

                selectionGrid.Opacity = 0;
            }
        }

        // Events Handling Methods

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: the ancestors must be known before handlers are attached and before
            // either placement method can do anything.
            FindParents();
            SubscribeEvents();
            UpdatePosition();
            UpdateDragPosition();
        }

        // Groupbox
        private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e) => UpdateSelection();

        // Container
        private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            // Wheel scaling is handled only for a selected box in a scale orientation.
            if (ShouldHandleManipulation)
            {
                ScaleByMouseWheel(e);
            }
        }

        private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            // Turning off single-touch manipulation leaves one finger to the touch drag handlers,
            // so only multi-touch starts a manipulation.
            e.IsSingleTouchEnabled = false;
            if (ShouldHandleManipulation)
            {
                // Only scaling is tracked, measured relative to the container.
                e.Mode = ManipulationModes.Scale;
                e.ManipulationContainer = container;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Raised for every manipulation on the container, regardless of mode or selection, and
        /// blocks container touch moves until completion.
        /// </summary>
        private void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e) => groupBox.inPinchMode = true;

        private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            if (ShouldHandleManipulation)
            {
                ScaleByManipulation(e);
            }
        }

        private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Reset before the validity check so a pinch ended during invalid input does not leave
            // touch drags blocked.
            groupBox.inPinchMode = false;

            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            if (ShouldHandleManipulation)
            {
                // Releases any mouse capture taken when the touch began, so later container mouse
                // downs are not ignored.
                Mouse.Capture(null);
                e.Handled = true;
            }
        }

        // GroupBox Events
        private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e) => UpdateValueFromPosition();

        private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
        {
            // Reacts only to location-change ends from other sources, since this thumb's own drags
            // pass itself as the source.
            if (e.Source != this)
            {
                RaiseGroupMouseLeftButtonUp();
            }
        }

        private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // After a container resize the box is placed again from Value so it keeps its relative
            // place on the track.
            currentValue = InvalidValue;
            UpdatePosition();
        }

        private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (StartMouseDrag(e))
            {
                // Capture goes to the circle, so its drag continues when the pointer leaves the
                // thumb's area.
                Mouse.Capture(circle);
            }
        }

        private void ThumbControl_MouseMove(object sender, MouseEventArgs e) => DoMouseMove(sender, e);

        private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => EndMouseDrag(e);

        protected bool StartTouchDrag(TouchEventArgs e)
        {
            if (container == null)
            {
                return false;
            }

            if (InputValid != InputValidity.Valid)
            {
                return false;
            }

            // The tracker decides whether this touch starts a drag on the circle; when it does
            // not, no start value is recorded.
            if (!touchTracker.ProcessTouchDown(e, circle))
            {
                return false;
            }

            // Same base value as a mouse drag, so DragValue measures touch drags from the start
            // value too.
            dragStartValue = Value;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (StartTouchDrag(e))
            {
                Mouse.Capture(circle);
            }

            // Marked handled even when no drag started, so the touch does not go on to the
            // container's handlers.
            e.Handled = true;
        }

        protected void DoTouchMove(TouchEventArgs e)
        {
            if (container == null)
            {
                return;
            }

            if (InputValid != InputValidity.Valid)
            {
                return;
            }

            // The tracker supplies the movement delta since its reference point; moves it does not
            // accept are ignored.
            if (!touchTracker.ProcessTouchMove(e, out Vector delta))
            {
                return;
            }

            MoveBy(delta);
            e.Handled = true;
        }

        private void ThumbControl_TouchMove(object sender, TouchEventArgs e) => DoTouchMove(e);

        private void ThumbControl_TouchUp(object sender, TouchEventArgs e) => EndTouchDrag(e);

        protected void EndTouchDrag(TouchEventArgs e)
        {
            if (groupBox == null)
            {
                return;
            }

            // With invalid input the pressed state is still cleared, so the thumb does not stay
            // marked pressed.
            if (InputValid != InputValidity.Valid)
            {
                IsPressed = false;
                e.Handled = true;
                return;
            }

            // When the tracker does not accept the touch-up, the drag state and capture are left
            // unchanged.
            if (!touchTracker.ProcessTouchUp(e, out bool processed))
            {
                return;
            }

            // When the tracker reports the touch-up as processed, an overlapping panner is brought
            // forward, as a double click does for the mouse.
            if (processed)
            {
                SelectOverlappingPanner();
            }

            Mouse.Capture(null);
            dragStartValue = InvalidValue;
            groupBox.RaiseLocationChangedEndEvent(this);
            IsPressed = false;
            e.Handled = true;
        }

        /// <summary>
        /// Drag mode measures against the container because the box does not move during the drag;
        /// other modes measure against this control, which moves with the box.
        /// </summary>
        private Point GetMousePosition(MouseEventArgs e) => isDragMode ? e.GetPosition(container) : e.GetPosition(this);
        private TouchPoint GetTouchPoint(TouchEventArgs e) => isDragMode ? e.GetTouchPoint(container) : e.GetTouchPoint(this);

        /// <summary>
        /// Strictly greater than the threshold on either axis, so a move of exactly 1 pixel on both
        /// axes is ignored.
        /// </summary>
        private static bool ExceedsMoveThreshold(Vector delta) => Math.Abs(delta.X) > MouseMoveDeltaThreshold || Math.Abs(delta.Y) > MouseMoveDeltaThreshold;

        private void RaiseGroupMouseLeftButtonUp() => RaiseEvent(new RoutedEventArgs(GroupMouseLeftButtonUpEvent));

        #endregion Methods
    }
}

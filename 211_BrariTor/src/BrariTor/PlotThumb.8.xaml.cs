/*
 * Places an EQThumbBox on the canvas of its EQThumbContainer according to a numeric Value, and
 * turns mouse, touch, wheel and pinch input back into Value. On Loaded it walks up the tree to
 * find the box and the container, attaches to their events (removing each handler before adding
 * it), and then positions itself. Orientation selects the behaviour. The Vertical, Horizontal and
 * Diagonal modes map Value to canvas coordinates and back. The drag modes turn pointer deltas into
 * Value and place the box from DragLocation. The scale modes change Value only by wheel or
 * two-finger pinch while the box is selected. MinValue and MaxValue are cached as AbsRange, and
 * the value-mapping methods return early when that range is zero.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Helper;
using PRIRORA.BrariTor.Views;
using PRIRORA.Utils;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PlotManipulation;

namespace BrariTor
{
    internal partial class PlotThumb
    {
        #region Definitions

        /// <summary>
        /// Marks "no stored value" for m_currentValue and m_dragStartValue; UpdateValueFromDrag
        /// compares against it with exact equality.
        /// </summary>
        private const double InvalidValue = -1;
        /// <summary>
        /// A pointer move must exceed this many pixels on the X or Y axis before DoMouseMove acts,
        /// so a move of exactly (1, 1) is ignored.
        /// </summary>
        private const int MouseMoveDeltaThreshold = 1;

        #endregion

        #region Non-dependency Properties

        /// <summary>
        /// Set on press by GetMousePosition, in thumb coordinates for non-drag modes and container
        /// coordinates for drag modes. In non-drag modes the thumb moves with the box, so the later
        /// difference is the offset from the grab point. In drag modes the difference is the total
        /// travel since the press, which matches adding it to m_dragStartValue.
        /// </summary>
        private Point m_mouseDownPosition;
        /// <summary>
        /// Holds the Stopwatch ticks of the last mouse up. It starts at construction time, so a
        /// mouse up within the system double-click time of construction also counts as a double
        /// click.
        /// </summary>
        private long m_lastMouseUpTimestamp = Stopwatch.GetTimestamp();
        /// <summary>
        /// Set only in the constructor when a CustomThumbStyle resource is found. It makes
        /// unselected label text use ThumbColor instead of black.
        /// </summary>
        private readonly bool m_customStyleApplied;
        /// <summary>
        /// Holds the nearest EQThumbContainer ancestor, which supplies the coordinate space, the
        /// available size and the container-level input events. It stays null until
        /// FindParentElements runs on Loaded, which is why most methods check it.
        /// </summary>
        protected EQThumbContainer m_container;
        /// <summary>
        /// Holds the outermost EQThumbBox below the container, because FindParentElements
        /// overwrites it for every box it passes. This is the element moved on the canvas through
        /// VisualBoundingParent.
        /// </summary>
        protected EQThumbBox m_groupBox;
        /// <summary>
        /// Working copy of the value during positioning, scaling, wheel and drag updates; a
        /// container resize resets it to InvalidValue.
        /// </summary>
        private double m_currentValue = InvalidValue;
        /// <summary>
        /// Set true by DoMouseDown and false by DoMouseUp. It gates DoMouseMove, and while the left
        /// button is held it makes UpdatePositionFromValue leave the box where the pointer put it.
        /// </summary>
        private bool m_mouseDragging;
        /// <summary>
        /// Value captured at press. Drag deltas are applied to this value, not to the live Value,
        /// so repeated move events do not compound; DoMouseUp and DoTouchUp reset it.
        /// </summary>
        private double m_dragStartValue = InvalidValue;
        /// <summary>
        /// True only for HorizontalScale and VerticalScale; recomputed when Orientation changes.
        /// </summary>
        private bool m_isScaleMode;
        /// <summary>
        /// True only for HorizontalDrag and VerticalDrag; it also switches pointer coordinates from
        /// the thumb to the container.
        /// </summary>
        private bool m_isDragMode;
        /// <summary>
        /// Built with GetTouchPoint, so touch positions use the same thumb-or-container coordinate
        /// choice as the mouse.
        /// </summary>
        private readonly TouchThumbDragTracker m_touchTracker;
        /// <summary>
        /// Cached |MaxValue - MinValue|, refreshed by the MinValue and MaxValue callbacks and in
        /// the constructor.
        /// </summary>
        private double m_absRange;

        #endregion

        #region Dependency Properties
        /// <summary>
        /// Read only in SubscribeEvents. When it is true at Loaded, mouse and touch handlers are
        /// also attached to the container, so a press anywhere in the container drives this thumb;
        /// changing it afterwards has no effect until SubscribeEvents runs again.
        /// </summary>
        public static readonly DependencyProperty PannerModeProperty =
            DependencyProperty.Register("PannerMode", typeof (bool), typeof (PlotThumb), new PropertyMetadata(false));

        public bool PannerMode
        {
            get { return (bool) GetValue(PannerModeProperty); }
            set { SetValue(PannerModeProperty, value); }
        }

        /// <summary>
        /// A change refreshes the selection visuals; this brush is the label foreground when the
        /// box is unselected and the custom style was applied.
        /// </summary>
        public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register(
            "ThumbColor", typeof (Brush), typeof (PlotThumb), new PropertyMetadata(OnThumbColorPropertyChanged));

        public Brush ThumbColor
        {
            get { return (Brush) GetValue(ThumbColorProperty); }
            set { SetValue(ThumbColorProperty, value); }
        }

        private static void OnThumbColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb) source).UpdateSelectionVisuals();
        }

        /// <summary>
        /// Every input handler returns early unless this is Valid; DoTouchUp still clears IsPressed
        /// and marks the touch handled when input is not Valid.
        /// </summary>
        public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register("InputValid", typeof (InputValidity), typeof (PlotThumb), new FrameworkPropertyMetadata(InputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public InputValidity InputValid
        {
            get { return (InputValidity) GetValue(InputValidProperty); }
            set { SetValue(InputValidProperty, value); }
        }

        public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register("OutputValid", typeof (OutputValidity), typeof (PlotThumb), new FrameworkPropertyMetadata(OutputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public InputValidity OutputValid
        {
            get { return (InputValidity) GetValue(OutputValidProperty); }
            set { SetValue(OutputValidProperty, (OutputValidity) value); }
        }

        /// <summary>
        /// A change only recomputes AbsRange and does not reposition the box; the next Value, size
        /// or orientation change uses the new range.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof (double), typeof (PlotThumb), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (o, a) => ((PlotThumb) o).OnMinValueChanged()));

        private void OnMinValueChanged()
        {
            UpdateAbsRange();
        }

        public double MinValue
        {
            get { return (double) GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// Besides bounding the range, this is the reflection point for Inversed: with Max 10 and
        /// Value 3, positions are computed for 10 - 3 = 7.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof (double), typeof (PlotThumb), new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (o, a) => ((PlotThumb) o).OnMaxValueChanged()));

        private void OnMaxValueChanged()
        {
            UpdateAbsRange();
        }

        public double MaxValue
        {
            get { return (double) GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Horizontal margin kept on both sides when the box is moved by pointer or by
        /// DragLocation. With an available width of 300, a box width of 50 and a limit of 10, left
        /// stays within [10, 240]; UpdatePositionFromValue does not apply it.
        /// </summary>
        public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register("LeftRightLimit", typeof (double), typeof (PlotThumb), new FrameworkPropertyMetadata((double) 0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double LeftRightLimit
        {
            get { return (double) GetValue(LeftRightLimitProperty); }
            set { SetValue(LeftRightLimitProperty, value); }
        }

        /// <summary>
        /// The callback copies the text straight into ValueLabel; the default is "0".
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof (string), typeof (PlotThumb), new FrameworkPropertyMetadata("0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (o, a) => ((PlotThumb) o).OnTextChanged()));

        private void OnTextChanged()
        {
            ValueLabel.Content = Text;
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The callback first recomputes the scale and drag flags and then repositions, because
        /// UpdatePositionFromValue checks those flags.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof (ControlOrientation), typeof (PlotThumb), new FrameworkPropertyMetadata((o, a) => ((PlotThumb) o).OnOrientationChanged()));

        private void OnOrientationChanged()
        {
            UpdateScaleMode();
            UpdateDragMode();
            UpdatePositionFromValue();
        }

        public ControlOrientation Orientation
        {
            get { return (ControlOrientation) GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Pins the box to the vertical middle; UpdatePositionFromDragLocation checks it before
        /// VBottom and HRight, and MoveThumb then leaves Y untouched.
        /// </summary>
        public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register(
            "VCenter", typeof (bool), typeof (PlotThumb), new FrameworkPropertyMetadata(false, OnVCenterChanged));

        private static void OnVCenterChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb) source).UpdatePositionFromValue();
        }

        public bool VCenter
        {
            get { return (bool) GetValue(VCenterProperty); }
            set { SetValue(VCenterProperty, value); }
        }


        /// <summary>
        /// Pins the box to the bottom edge; it applies only when VCenter is false, and MoveThumb
        /// then leaves Y untouched.
        /// </summary>
        public static readonly DependencyProperty VBottomProperty = DependencyProperty.Register(
            "VBottom", typeof (bool), typeof (PlotThumb), new FrameworkPropertyMetadata(false, OnVBottomChanged));

        private static void OnVBottomChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb) source).UpdatePositionFromValue();
        }

        public bool VBottom
        {
            get { return (bool) GetValue(VBottomProperty); }
            set { SetValue(VBottomProperty, value); }
        }


        /// <summary>
        /// Pins the box to the right edge of the container. MoveThumb then does not move X, and
        /// UpdatePositionFromDragLocation applies it only when neither vertical flag is set.
        /// </summary>
        public static readonly DependencyProperty HRightProperty = DependencyProperty.Register(
            "HRight", typeof (bool), typeof (PlotThumb), new FrameworkPropertyMetadata(false, OnHRightChanged));

        private static void OnHRightChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb) source).UpdatePositionFromValue();
        }

        public bool HRight
        {
            get { return (bool) GetValue(HRightProperty); }
            set { SetValue(HRightProperty, value); }
        }


        /// <summary>
        /// When positive, this replaces the container's actual height (Vertical) or width
        /// (Horizontal) as the travel length, and it enables RequiredOffset. Other orientations
        /// keep the container size.
        /// </summary>
        public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register(
            "AvailableSpace", typeof (double), typeof (PlotThumb), new FrameworkPropertyMetadata((double) 0, OnAvailableSpaceChanged));

        private static void OnAvailableSpaceChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb) source).UpdatePositionFromValue();
        }

        public double AvailableSpace
        {
            get { return (double) GetValue(AvailableSpaceProperty); }
            set { SetValue(AvailableSpaceProperty, value); }
        }


        /// <summary>
        /// Shift added to the computed position, and subtracted when converting back; it is used
        /// only while AvailableSpace is positive.
        /// </summary>
        public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register(
            "RequiredOffset", typeof (double), typeof (PlotThumb), new FrameworkPropertyMetadata((double) 0, OnRequiredOffsetChanged));

        private static void OnRequiredOffsetChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb) source).UpdatePositionFromValue();
        }

        public double RequiredOffset
        {
            get { return (double) GetValue(RequiredOffsetProperty); }
            set { SetValue(RequiredOffsetProperty, value); }
        }

        /// <summary>
        /// Reflects values around MaxValue in both directions, so position-to-value and
        /// value-to-position stay inverse to each other.
        /// </summary>
        public static readonly DependencyProperty InversedProperty = DependencyProperty.Register(
            "Inversed", typeof (bool), typeof (PlotThumb), new FrameworkPropertyMetadata(false, OnInversedPropertyChanged));

        private static void OnInversedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb) source).UpdatePositionFromValue();
        }

        public bool Inversed
        {
            get { return (bool) GetValue(InversedProperty); }
            set { SetValue(InversedProperty, value); }
        }

        /// <summary>
        /// Flips the direction of pinch scaling in HandleScaleManipulation; the wheel is not
        /// affected.
        /// </summary>
        public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register(
            "ScaleUp", typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false));


        public bool ScaleUp
        {
            get { return (bool) GetValue(ScaleUpProperty); }
            set { SetValue(ScaleUpProperty, value); }
        }


        /// <summary>
        /// Any change, including one made by this control's own input handlers, repositions the
        /// box; in scale and drag modes that call returns at once.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof (double), typeof (PlotThumb), new FrameworkPropertyMetadata((double) 0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

        private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb) source).UpdatePositionFromValue();
        }

        public double Value
        {
            get { return (double) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// True from a press accepted by DoMouseDown or DoTouchDown until the matching release.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
            "IsPressed", typeof (bool), typeof (PlotThumb), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsPressed
        {
            get { return (bool) GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        /// <summary>
        /// Used only in drag modes: each change places the box at this point, within the container
        /// bounds.
        /// </summary>
        public static readonly DependencyProperty DragLocationProperty = DependencyProperty.Register(
            "DragLocation", typeof (Point), typeof (PlotThumb), new FrameworkPropertyMetadata(new Point(0, 0), (o, a) => ((PlotThumb) o).OnDragLocationChanged()));

        private void OnDragLocationChanged()
        {
            UpdatePositionFromDragLocation();
        }

        public Point DragLocation
        {
            get { return (Point) GetValue(DragLocationProperty); }
            set { SetValue(DragLocationProperty, value); }
        }

        /// <summary>
        /// Bubbling event raised when the box signals the end of a location change whose source is
        /// not this thumb.
        /// </summary>
        public static readonly RoutedEvent GroupMouseLeftButtonUpEvent = EventManager.RegisterRoutedEvent(
            "GroupMouseLeftButtonUp", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (PlotThumb));
        
        public event RoutedEventHandler GroupMouseLeftButtonUp
        {
            add { AddHandler(GroupMouseLeftButtonUpEvent, value); }
            remove { RemoveHandler(GroupMouseLeftButtonUpEvent, value); }
        }

        private void RaiseGroupMouseLeftButtonUpEvent()
        {
            RaiseEvent(new RoutedEventArgs(GroupMouseLeftButtonUpEvent));
        }

        #endregion

        #region Constructors

        public PlotThumb()
        {
            InitializeComponent();
            // GetTouchPoint is an instance method, so the tracker is created here rather than in a
            // field initializer.
            m_touchTracker = new TouchThumbDragTracker(GetTouchPoint, null);

            // make sure that TemplateBinding is set to something at first.
            // however, when the above is not performed, the control becomes invisible...
            var resource = this.TryFindResource("CustomThumbStyle") as Style;
            if (resource != null)
            {
                ThumbControl.Style = resource;
                m_customStyleApplied = true;
            }

            // Keeps the control out of keyboard focus; it is driven only by pointer and binding
            // input.
            Focusable = false;

            // Property callbacks do not fire for default values, so the range (10 from the
            // defaults) and both mode flags are computed once here.
            UpdateAbsRange();
            UpdateScaleMode();
            UpdateDragMode();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Element whose Canvas.Top and Canvas.Left are written: the enclosing box, not the thumb
        /// itself.
        /// </summary>
        private FrameworkElement VisualBoundingParent
        {
            get { return m_groupBox; }
        }

        /// <summary>
        /// Zero before the container is known. In Vertical mode with AvailableSpace 200 this
        /// returns 200 whatever the container's actual height is.
        /// </summary>
        private double AvailableHeight
        {
            get
            {
                if (m_container == null)
                    return 0;
                if (Orientation == ControlOrientation.Vertical && AvailableSpace > 0)
                    return AvailableSpace;
                return m_container.ActualHeight;
            }
        }

        /// <summary>
        /// Mirrors AvailableHeight for the Horizontal orientation.
        /// </summary>
        private double AvailableWidth
        {
            get
            {
                if (m_container == null)
                    return 0;
                if (Orientation == ControlOrientation.Horizontal && AvailableSpace > 0)
                    return AvailableSpace;
                return m_container.ActualWidth;
            }
        }

        /// <summary>
        /// Diagonal is grouped with Vertical here, so a Diagonal box gets a vertical RequiredOffset
        /// but no horizontal one, because XOffset covers only Horizontal.
        /// </summary>
        private double YOffset
        {
            get
            {
                switch (Orientation)
                {
                    case ControlOrientation.Diagonal:
                    case ControlOrientation.Vertical:
                        if (AvailableSpace > 0 && Math.Abs(RequiredOffset) > 0)
                            return RequiredOffset;
                        return 0;
                    case ControlOrientation.Horizontal:
                    default:
                        return 0;
                }
            }
        }

        private double XOffset
        {
            get
            {
                if (Orientation == ControlOrientation.Horizontal && AvailableSpace > 0 && Math.Abs(RequiredOffset) > 0)
                    return RequiredOffset;
                return 0;
            }
        }

        #endregion

        #region Private Properties

        private double AbsRange
        {
            get { return m_absRange; }
            set { m_absRange = value; }
        }

        /// <summary>
        /// Scale input is taken only in a scale mode and while the box is selected. SubscribeEvents
        /// dereferences m_groupBox before attaching the handlers that read this property.
        /// </summary>
        private bool ShouldHandleManipulation
        {
            get { return m_isScaleMode && m_groupBox.Selected; }
        }

        #endregion

        #region Private Methods

        private static bool HasChanged(double value1, double value2)
        {
            // Differences below 0.01 count as unchanged, so 5.000 against 5.009 leaves Value
            // untouched and sub-threshold input does not rewrite the bound property.
            return Math.Abs(value1 - value2) >= 0.01;
        }

        private void UpdateAbsRange()
        {
            AbsRange = Math.Abs(MaxValue - MinValue);
        }

        private void UpdateScaleMode()
        {
            ControlOrientation ctrlOrientation = Orientation;
            m_isScaleMode =
                ctrlOrientation == ControlOrientation.HorizontalScale ||
                ctrlOrientation == ControlOrientation.VerticalScale;
        }

        private void UpdateDragMode()
        {
            ControlOrientation ctrlOrientation = Orientation;
            m_isDragMode =
                ctrlOrientation == ControlOrientation.HorizontalDrag ||
                ctrlOrientation == ControlOrientation.VerticalDrag;
        }

        #endregion

        #region Overrides

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // A collapsed thumb gets no hit area beyond its own bounds; a visible one gets a hit
            // area reaching 10 pixels past each edge.
            if (ActualHeight == 0 || ActualWidth == 0)
            {
                ThumbHitArea.Margin = new Thickness(0);
                return;
            }
            ThumbHitArea.Margin = new Thickness(-10);
        }

        #endregion

        private void FindParentElements()
        {
            // Starts at the logical Parent and then follows visual parents until it reaches the
            // container. If no container is found, the loop runs to the root and leaves
            // m_container null.
            for (DependencyObject parent = Parent;
                 parent != null;
                 parent = VisualTreeHelper.GetParent(parent))
            {
                var b1 = parent as EQThumbBox;

                if (b1 != null)
                    m_groupBox = b1;

                var b2 = parent as EQThumbContainer;
                if (b2 != null)
                {
                    m_container = b2;
                    break;
                }
            }
        }

        #region event subscription

        // once we declare an event ( m_groupBox.LocationChanged)
        // and we are unsure whether or not the event has been subscribed,
        // it could easily happen that we end up with multiple times the subscription
        // we do not want that -> unsubscribe before subscribing in order to kee subscriptions unique.

        private void SubscribeEvents()
        {
            // Dereferences both m_groupBox and m_container, so FindParentElements must have found
            // them before this runs.
            m_groupBox.LocationChanged -= m_groupBox_LocationChanged;
            m_groupBox.LocationChanged += m_groupBox_LocationChanged;
            m_groupBox.LocationChangedEnd -= m_groupBox_LocationChangedEnd;
            m_groupBox.LocationChangedEnd += m_groupBox_LocationChangedEnd;

            m_groupBox.SelectionChanged -= m_groupBox_SelectionChanged;
            m_groupBox.SelectionChanged += m_groupBox_SelectionChanged;

            // Called here because ThumbColor changes made before the box is known return early in
            // UpdateSelectionVisuals.
            UpdateSelectionVisuals();

            // subscribe for manipulation events
            // unsubscribe before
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

            // The container's pointer handlers reuse the thumb's Do* methods and add a check that
            // no element already holds mouse capture.
            if (PannerMode)
            {
                m_container.TouchDown -= m_container_TouchDown;
                m_container.TouchDown += m_container_TouchDown;

                m_container.TouchUp -= m_container_TouchUp;
                m_container.TouchUp += m_container_TouchUp;

                m_container.TouchMove -= m_container_TouchMove;
                m_container.TouchMove += m_container_TouchMove;

                m_container.MouseDown -= m_container_MouseDown;
                m_container.MouseDown += m_container_MouseDown;

                m_container.MouseUp -= m_container_MouseUp;
                m_container.MouseUp += m_container_MouseUp;

                m_container.MouseMove -= m_container_MouseMove;
                m_container.MouseMove += m_container_MouseMove;
            }
        }

        #region group/thumb

        private void BringToFront(FrameworkElement elem)
        {
            if (m_container == null)
                return;

            // Resets every EQThumbBox child to z-order 0 before raising elem to 1, so only one box
            // sits on top; non-box children are not touched.
            foreach (EQThumbBox outsider in m_container.Children.OfType<EQThumbBox>())
            {
                Panel.SetZIndex(outsider, 0);
            }

            Panel.SetZIndex(elem, 1);
        }

        private Rect GetBoundsInContainer(FrameworkElement elem)
        {
            // Maps the element's corners into container space so boxes nested at different depths
            // can be compared.
            GeneralTransform trans = elem.TransformToAncestor(m_container);
            Point p1 = trans.Transform(new Point(0, 0));
            Point p2 = trans.Transform(new Point(elem.ActualWidth, elem.ActualHeight));

            Rect r = new Rect(p1, p2);
            return r;
        }

        private void PressIntersectingThumbBox()
        {
            if (m_container == null || m_groupBox == null)
                return;

            // Checks only direct children of the container. It acts on the first other box
            // overlapping this one, brings it to the front and presses each InvisibleButton child,
            // then stops.
            foreach (FrameworkElement top in m_container.Children.Cast<FrameworkElement>()
                .Where(IsOtherThumbBox)
                .Where(IntersectsActiveThumbBox))
            {
                BringToFront(top);

                // handle click event, f.i. change switch positions
                foreach (InvisibleButton button in ((EQThumbBox) top).Children.OfType<InvisibleButton>())
                {
                    button.Press();
                }
                break;
            }
        }

        #endregion

        #endregion

        #region mouse+wheel events

        /// <summary>
        /// check for time elapsed since last keyup event to determine if double click occured.
        /// </summary>
        /// <param name="timestamp">current timestamp</param>
        private bool IsDoubleClick(long timestamp)
        {
            var dt = timestamp - m_lastMouseUpTimestamp;

            // Treats the system double-click time as milliseconds and converts it to Stopwatch
            // ticks. With a frequency of 10,000,000 and a time of 500, mouse ups less than
            // 5,000,000 ticks apart count as a double click.
            return dt < Stopwatch.Frequency*(long) Win32API.GetDoubleClickTime()/1000;
        }

        private static bool IsSignificantMove(Vector delta)
        {
            // (1, 1) is not significant; (2, 0) or (0, -2) is.
            return Math.Abs(delta.X) > MouseMoveDeltaThreshold ||
                   Math.Abs(delta.Y) > MouseMoveDeltaThreshold;
        }

        private Point GetMousePosition(MouseEventArgs e)
        {
            // Non-drag modes measure relative to the thumb; drag modes measure relative to the
            // container, which does not move during the drag.
            if (!m_isDragMode)
                return e.GetPosition(this);
            return e.GetPosition(m_container);
        }

        private TouchPoint GetTouchPoint(TouchEventArgs e)
        {
            if (!m_isDragMode)
                return e.GetTouchPoint(this);
            return e.GetTouchPoint(m_container);
        }

        #endregion

        #region Thumb listeners

        private void HandleScaleManipulation(ManipulationDeltaEventArgs e)
        {
            if (!m_isScaleMode)
                return;

            // A pinch needs at least two manipulators; single-finger input is left to the touch
            // handlers.
            if (e.Manipulators.Count() < 2)
                return;

            double absRange = AbsRange;
            if (absRange == 0)
                return;
            m_currentValue = Value;
            // Only the X scale is used. With a range of 10 and Scale.X 0.9, the change is 1, and
            // Value rises by 1 (or falls by 1 when ScaleUp is set); spreading the fingers (Scale.X
            // > 1) reverses the sign.
            var scaleChange = (1 - e.DeltaManipulation.Scale.X)*absRange;

            if (ScaleUp)
            {
                m_currentValue -= scaleChange;
            }
            else
            {
                m_currentValue += scaleChange;
            }
            // The result is passed through EnablePane with MinValue and MaxValue before being
            // compared and stored.
            m_currentValue = Utils.AspectStreamServerLayout.EnablePane(m_currentValue, MinValue, MaxValue);
            if (!HasChanged(Value, m_currentValue))
                return;

            Value = m_currentValue;
            e.Handled = true;
        }
        #endregion

        #region Mouse wheel listeners

        private void HandleMouseWheel(MouseWheelEventArgs e)
        {
            if (!m_isScaleMode)
                return;

            var absRange = AbsRange;

            if (absRange == 0)
                return;

            m_currentValue = Value;
            // Each wheel event moves by a twentieth of the range whatever the size of Delta: 0.5
            // for a range of 10. A Delta of zero counts as a downward step.
            double num = absRange/20.0;
            
            if (e.Delta > 0)
            {
                m_currentValue+=num;
            }
            else
            {
                m_currentValue -= num;
            }

            m_currentValue = Utils.AspectStreamServerLayout.EnablePane(m_currentValue, MinValue, MaxValue);

            if (!HasChanged(Value, m_currentValue))
                return;

            Value = m_currentValue;
            e.Handled = true;
        }

        #endregion

        #region viewmodel <-> UI interaction

        private void UpdatePositionFromDragLocation()
        {
            if (!m_isDragMode)
                return;

            if (m_groupBox == null)
                return;

            Point loc = DragLocation;
            double left = loc.X;
            // The upper bound is checked first, and the lower bound only in the else branch.
            if (left > AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit)
                left = AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
            else if (left < LeftRightLimit)
                left = LeftRightLimit;

            double top = loc.Y;
            // Top is held within [0, AvailableHeight - box height]; YOffset is not applied in drag
            // modes.
            if (top > AvailableHeight - m_groupBox.ActualHeight)
                top = AvailableHeight - m_groupBox.ActualHeight;
            else if (top < 0)
                top = 0;

            // These flags override the clamped point. VCenter wins over VBottom, and HRight
            // applies only when neither vertical flag is set.
            if (VCenter)
            {
                top = (AvailableHeight - m_groupBox.ActualHeight)/2.0;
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

            // Notifies listeners of the new placement; unlike MoveThumb, this path does not raise
            // LocationChanged, so Value is not recomputed from it.
            m_groupBox.RaisePositionChangedEvent();
        }

        private void UpdatePositionFromValue()
        {
            if (m_isScaleMode || m_isDragMode)
                return;

            if (m_container == null || m_groupBox == null)
                return;

            // While a mouse drag is in progress, the box stays where the pointer put it. Only
            // PositionChanged is raised, so the Value change from UpdateValueFromPosition does not
            // snap the box back.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (m_mouseDragging || m_groupBox.MouseDragged)
                {
                    // during mouse down + drag mode move mouse cursor and thumb/switch to mouse position
                    m_groupBox.RaisePositionChangedEvent();
                    return;
                }
            }

            // A hidden box is not positioned; its position is applied once a later trigger arrives
            // while it is visible.
            if (m_groupBox.Visibility != Visibility.Visible)
                return;

            double range = AbsRange;
            if (range == 0)
            {
                return;
            }

            double val = Value;
            if (Inversed)
                val = MaxValue - val;

            m_currentValue = val;
            double newPosition;
            switch (Orientation)
            {
                case ControlOrientation.Vertical:
                    // Values grow upward. With AvailableHeight 220, box height 20, range 10, Value
                    // 3 and no offset, top = 200 - 3 * 200 / 10 = 140.
                    newPosition = YOffset + (AvailableHeight - m_groupBox.ActualHeight) -
                                       val * (AvailableHeight - m_groupBox.ActualHeight) / range;
                    Canvas.SetTop(VisualBoundingParent, newPosition);
                    // In Vertical mode HRight also pins X to the right edge of the actual
                    // container width.
                    if (HRight)
                    {
                        newPosition = m_container.ActualWidth - m_groupBox.ActualWidth;
                        Canvas.SetLeft(VisualBoundingParent, newPosition);
                    }
                    break;
                case ControlOrientation.Horizontal:
                    // With AvailableWidth 250, box width 50, range 10 and Value 3, left = 3 * 200
                    // / 10 = 60.
                    newPosition = XOffset + val * (AvailableWidth - m_groupBox.ActualWidth) / range;
                    Canvas.SetLeft(VisualBoundingParent, newPosition);
                    if (VCenter)
                    {
                        newPosition = (m_container.ActualHeight - m_groupBox.ActualHeight) / 2.0;
                        Canvas.SetTop(VisualBoundingParent, newPosition);
                    }
                    else if (VBottom)
                    {
                        newPosition = m_container.ActualHeight - m_groupBox.ActualHeight;
                        Canvas.SetTop(VisualBoundingParent, newPosition);
                    }
                    break;
                case ControlOrientation.Diagonal:
                    // Diagonal moves along both axes at once, with the same fraction of travel on
                    // each.
                    newPosition = YOffset + AvailableHeight - m_groupBox.ActualHeight -
                                       val * (AvailableHeight - m_groupBox.ActualHeight) / range;
                    Canvas.SetTop(VisualBoundingParent, newPosition);
                    newPosition = XOffset + val * (AvailableWidth - m_groupBox.ActualWidth) / range;
                    Canvas.SetLeft(VisualBoundingParent, newPosition);
                    break;
            }

            m_groupBox.RaisePositionChangedEvent();
        }

        private void UpdateValueFromPosition()
        {
            if (m_isScaleMode || m_isDragMode)
                return;

            if (m_container == null || m_groupBox == null)
                return;

            if (m_groupBox.Visibility != Visibility.Visible)
                return;

            double range = AbsRange;
            if (range == 0)
            {
                return;
            }

            double val;
            switch (Orientation)
            {
                case ControlOrientation.Vertical:
                case ControlOrientation.Diagonal:
                    double ytop = Canvas.GetTop(VisualBoundingParent);
                    // Inverse of the vertical mapping in UpdatePositionFromValue: top 140 with
                    // travel 200 and range 10 gives 10 - 140 * 10 / 200 = 3. Diagonal reads only
                    // the vertical axis.
                    val = range - (ytop - YOffset) * range / (AvailableHeight - m_groupBox.ActualHeight);
                    break;
                case ControlOrientation.Horizontal:
                    double xleft = Canvas.GetLeft(VisualBoundingParent);
                    val = (xleft - XOffset) * range / (AvailableWidth - m_groupBox.ActualWidth);
                    break;
                default:
                    // Scale and drag modes returned earlier, so any other orientation reaching
                    // here throws.
                    throw new NotSupportedException();
            }
            if (Inversed)
                val = MaxValue - val;

            // The result is passed through EnablePane with MinValue and MaxValue, and Value is
            // written only when it differs by at least 0.01.
            val = Utils.AspectStreamServerLayout.EnablePane(val, MinValue, MaxValue);

            if (!HasChanged(Value, val))
                return;

            Value = val;
        }

        private void UpdateValueFromDrag(Vector delta)
        {
            double range = AbsRange;
            if (range == 0 || m_groupBox == null)
                return;
            if (m_groupBox.Visibility != Visibility.Visible)
                return;

            double offset;
            if (Orientation == ControlOrientation.VerticalDrag)
                offset = -delta.Y / (AvailableHeight - m_groupBox.ActualHeight);
            else
                offset = delta.X / (AvailableWidth - m_groupBox.ActualWidth);

            double newVal = offset * range;

            if (Inversed)
            {
                // Touch input without a stored start value falls back to the live Value.
                if (m_dragStartValue != InvalidValue)
                    newVal = m_dragStartValue - newVal;
                else
                    newVal = Value - newVal;
            }
            else
            {
                if (m_dragStartValue != InvalidValue)
                    newVal = m_dragStartValue + newVal;
                else
                    newVal = Value + newVal;
            }

            newVal = Utils.AspectStreamServerLayout.EnablePane(newVal, MinValue, MaxValue);

            if (!HasChanged(newVal, Value))
                return;

            Value = newVal;
            m_currentValue = newVal;

        }

        private void MoveThumb(Vector delta)
        {
            if (m_groupBox == null || m_container == null)
                return;

            // Drag modes never move the box here; they change Value, and the box moves through
            // DragLocation instead.
            if (m_isDragMode)
            {
                UpdateValueFromDrag(delta);
                return;
            }

            // X moves only when not pinned right and not Diagonal, so a Diagonal box follows only
            // the vertical component of the pointer.
            if (!HRight && Orientation != ControlOrientation.Diagonal)
            {
                double newX = Canvas.GetLeft(VisualBoundingParent) + delta.X;

                // The box is clamped to [XOffset + limit, XOffset + width - box width - limit].
                if (newX < XOffset + LeftRightLimit)
                    newX = XOffset + LeftRightLimit;
                else if (newX > XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit)
                    newX = XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;

                Canvas.SetLeft(VisualBoundingParent, newX);
            }

            if (!VCenter && !VBottom)
            {
                double newY = Canvas.GetTop(VisualBoundingParent) + delta.Y;

                if (newY < YOffset)
                    newY = YOffset;
                else if (newY > YOffset + AvailableHeight - m_groupBox.ActualHeight)
                    newY = YOffset + AvailableHeight - m_groupBox.ActualHeight;

                Canvas.SetTop(VisualBoundingParent, newY);

            }

            // LocationChanged makes m_groupBox_LocationChanged compute Value from the new
            // position; while the mouse drag holds, the resulting Value change does not move the
            // box again.
            m_groupBox.RaiseLocationChangedEvent();
        }

        private void UpdateSelectionVisuals()
        {
            if (m_groupBox == null)
                return;

            // A selected box shows the indicator, uses the control's Foreground for the label, and
            // moves to the front of its sibling boxes.
            if (m_groupBox.Selected)
            {
                ValueLabel.Foreground = Foreground;
                SelectionIndicator.Opacity = 1;
                // bring group to front
                BringToFront(VisualBoundingParent);
            }
            else
            {
                if (m_customStyleApplied)
                {
                    ValueLabel.Foreground = ThumbColor;
                }
                else
                {
                    ValueLabel.Foreground = Brushes.Black;
                }
                SelectionIndicator.Opacity = 0;
            }
        }

        private bool IsOtherThumbBox(FrameworkElement elem)
        {
            return elem is EQThumbBox && !ReferenceEquals(elem, m_groupBox);
        }

        private bool IntersectsActiveThumbBox(FrameworkElement top)
        {
            var rectElem = GetBoundsInContainer(top);
            var rectActive = GetBoundsInContainer(m_groupBox);
            return rectElem.IntersectsWith(rectActive);
        }

        #endregion

        #region event handler methods

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The order is required: the parents must be found before subscribing, and the
            // position methods need them. Each position method returns early for the modes it does
            // not serve.
            FindParentElements();
            SubscribeEvents();
            UpdatePositionFromValue();
            UpdatePositionFromDragLocation();
        }

        #region eqgroup handler

        private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateSelectionVisuals();
        }

        #endregion

        #region m_container (from the outer-level group [control]) handler

        #region mouse wheel events
        private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
                return;

            if (!ShouldHandleManipulation)
                return;

            HandleMouseWheel(e);
        }
        #endregion

        #region manipulation events
        private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Single-touch manipulation is disabled even when this thumb does not take the
            // gesture.
            if (InputValid != InputValidity.Valid)
                return;

            // we want only multi-touch manipulation
            e.IsSingleTouchEnabled = false;
            if (ShouldHandleManipulation)
            {
                // Only scale is requested, with the container as the reference frame.
                e.Mode = ManipulationModes.Scale;
                e.ManipulationContainer = m_container;
                e.Handled = true;
            }
        }

        private void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Set on any started manipulation; it is cleared only in ManipulationCompleted, and
            // only when input is valid and scale handling applies. While set, the container
            // ignores touch moves.
            m_groupBox.inPinchMode = true;
        }

        private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
                return;

            if (!ShouldHandleManipulation)
                return;

            HandleScaleManipulation(e);
        }

        private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
                return;

            if (!ShouldHandleManipulation)
                return;

            // Releases any mouse capture left by the touch that began the pinch.
            Mouse.Capture(null);
            m_groupBox.inPinchMode = false;
            e.Handled = true;
        }
        #endregion
        #endregion

        #region group event handlers

        private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
        {
            // Converts the box's new canvas position into Value after each pointer move.
            UpdateValueFromPosition();
        }

        private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
        {
            // prevent triple handling when group level is considered besides container, thumb
            if (!ReferenceEquals(e.Source, this))
                RaiseGroupMouseLeftButtonUpEvent();
        }

        #endregion

        #region other

        private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Forces a full recompute of the position for the new container size.
            m_currentValue = InvalidValue;
            UpdatePositionFromValue();
        }

        #endregion

        #region thumb event handlers

        private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the hit area keeps move and up events coming to the thumb even when the
            // pointer leaves it.
            if (DoMouseDown(e))
                Mouse.Capture(ThumbHitArea);
        }

        protected bool DoMouseDown(MouseButtonEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
                return false;

            if (m_groupBox == null)
                return false;

            if (m_container == null)
                return false;

            // Records the pointer and Value at press time. It also sets both drag flags, which
            // DoMouseMove and UpdatePositionFromValue read.
            m_mouseDownPosition = GetMousePosition(e);
            m_dragStartValue = Value;
            m_groupBox.MouseDragged = true;
            m_mouseDragging = true;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(sender, e);
        }

        protected void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
                return;

            if (e.LeftButton != MouseButtonState.Pressed || !m_mouseDragging)
                return;

            //	Ignore tiny cursor movements, e.g. the small offsets the system
            //	generates right after a click.
            var delta = GetMousePosition(e) - m_mouseDownPosition;
            // The delta is measured from the press point, not from the previous move.
            if (!IsSignificantMove(delta))
                return;

            // Moves count only for the element holding capture: the thumb's hit area or, in panner
            // mode, the container.
            if (!Equals(Mouse.Captured, sender))
                return;

            MoveThumb(delta);
        }


        private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DoMouseUp(e);
        }

        protected void DoMouseUp(MouseButtonEventArgs e)
        {
            if (InputValid != InputValidity.Valid)
                return;

            if (m_groupBox == null)
                return;

            // The drag flags must be cleared before UpdatePositionFromValue below; otherwise it
            // would keep the pointer-placed position instead of snapping to the position derived
            // from Value.
            m_groupBox.MouseDragged = false;
            m_mouseDragging = false;
            Mouse.Capture(null);

            long t2 = Stopwatch.GetTimestamp();
            // The double click is checked before the timestamp is overwritten, so the gap is
            // measured to the previous mouse up.
            if (IsDoubleClick(t2))
                PressIntersectingThumbBox();
            m_lastMouseUpTimestamp = t2;

            UpdatePositionFromValue();
            m_groupBox.RaiseLocationChangedEndEvent(this);
            m_dragStartValue = InvalidValue;
            IsPressed = false;
        }

        private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (DoTouchDown(e))
                Mouse.Capture(ThumbHitArea);
            // Marked handled even when the tracker rejects the touch.
            e.Handled = true;
        }

        protected bool DoTouchDown(TouchEventArgs e)
        {
            if (m_container == null)
                return false;
            if (InputValid != InputValidity.Valid)
                return false;
            // The tracker decides whether this touch starts a drag; when it does not, IsPressed
            // and the start value stay unchanged.
            if (!m_touchTracker.ProcessTouchDown(e, ThumbHitArea))
                return false;

            m_dragStartValue = Value;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_TouchMove(object sender, TouchEventArgs e)
        {
            DoTouchMove(e);
        }

        protected void DoTouchMove(TouchEventArgs e)
        {
            if (m_container == null)
                return;
            if (InputValid != InputValidity.Valid)
                return;

            Vector offset;
            // The tracker supplies the offset to move by; when it reports none, nothing moves.
            if (!m_touchTracker.ProcessTouchMove(e, out offset))
                return;

            MoveThumb(offset);
            e.Handled = true;
        }

        private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
        {
            DoTouchUp(e);
        }

        protected void DoTouchUp(TouchEventArgs e)
        {
            if (m_groupBox == null)
                return;

            // Invalid input still releases the pressed state, so a press does not stay stuck after
            // input becomes invalid.
            if (InputValid != InputValidity.Valid)
            {
                IsPressed = false;
                e.Handled = true;
                return;
            }

            bool isDoubleTap;
            // When the tracker does not accept the release, capture, the start value and IsPressed
            // are left as they are.
            if (!m_touchTracker.ProcessTouchUp(e, out isDoubleTap))
                return;

            if (isDoubleTap)
                PressIntersectingThumbBox();

            Mouse.Capture(null);
            m_dragStartValue = InvalidValue;
            m_groupBox.RaiseLocationChangedEndEvent(this);
            IsPressed = false;
            e.Handled = true;
        }
        #endregion

        #region m_container (from the outer-level group [control]) event handlers

        private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Skips the press when any element already holds capture, for example a thumb that
            // captured on its own press.
            if (Mouse.Captured != null)
                return;
            if (DoMouseDown(e))
                Mouse.Capture(sender as EQThumbContainer);
        }

        private void m_container_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(sender, e);
        }

        private void m_container_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DoMouseUp(e);
        }

        private void m_container_TouchDown(object sender, TouchEventArgs e)
        {
            if (Mouse.Captured != null)
                return;
            if (DoTouchDown(e))
                Mouse.Capture(sender as EQThumbContainer);
        }

        private void m_container_TouchMove(object sender, TouchEventArgs e)
        {
            // Single-finger moves are ignored while a pinch is active, so scaling does not also
            // drag the box.
            if (m_groupBox.inPinchMode)
                return;
            DoTouchMove(e);
        }

        private void m_container_TouchUp(object sender, TouchEventArgs e)
        {
            DoTouchUp(e);
        }
        #endregion
        #endregion
    }
}

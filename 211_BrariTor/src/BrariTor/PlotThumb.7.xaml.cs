/*
 * Drives a WPF thumb that turns a numeric Value in the MinValue..MaxValue range into a Canvas
 * position of its enclosing EQThumbBox inside an EQThumbContainer, and turns that position back
 * into a value. On Loaded it walks up the tree to find the box and the container, subscribes to
 * their location, selection, manipulation, wheel and size events, and then places the box.
 * Orientation selects the behaviour. In the positional modes (Vertical, Horizontal, Diagonal),
 * AdjustThumb places the box from Value and AdjustValue reads Value back from the box. In the
 * scale modes, the wheel or a two-finger pinch changes Value directly. In the drag modes, pointer
 * deltas are added to the value captured at press. Mouse and touch handlers share _dragging,
 * _valueOnDragStart and IsPressed: a press must come before moves, and a release resets them and
 * raises the box's location-changed-end event.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PlotManipulation;
using PRIRORA.BrariTor;
using PRIRORA.BrariTor.Helper;
using PRIRORA.BrariTor.Views;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for PlotThumb.xaml
    /// </summary>
    internal partial class OutlineStreamMemoryResolver
    {
        /// <summary>
        /// Sentinel for _valueOnDragStart meaning no press is recorded; AdjustThumbByDelta then
        /// falls back to the current Value.
        /// </summary>
        private const double InvalidValue = -1;
        /// <summary>
        /// Pixel threshold used by MouseMoved: an offset of (1,1) from the press point is ignored,
        /// while (2,0) counts as a move.
        /// </summary>
        private const int MouseMoveDeltaThreshold = 1;
        /// <summary>
        /// Set only in the constructor, when a CustomThumbStyle resource is found;
        /// UpdateSelectionState then colours an unselected title with ThumbColor instead of black.
        /// </summary>
        private readonly bool _hasCustomThumbStyle;
        /// <summary>
        /// Found by FindParentContainers on Loaded and null until then, which is why most
        /// positioning and input methods return early when it is missing.
        /// </summary>
        protected EQThumbContainer m_container;
        /// <summary>
        /// The box that actually moves; every Canvas.SetTop/SetLeft in this class targets it
        /// through VisualBoundingParent.
        /// </summary>
        protected EQThumbBox m_groupBox;
        /// <summary>
        /// True from a mouse press to its release; while it is set and the left button is down,
        /// AdjustThumb only raises the position event and does not move the box.
        /// </summary>
        private bool _dragging;
        /// <summary>
        /// Cached from Orientation by UpdateIsScalable; true only for HorizontalScale and
        /// VerticalScale.
        /// </summary>
        private bool _isScalable;
        /// <summary>
        /// Cached from Orientation by UpdateIsDraggable; true only for HorizontalDrag and
        /// VerticalDrag.
        /// </summary>
        private bool _isDraggable;
        /// <summary>
        /// Turns touch events into press, move and release decisions and deltas for the touch
        /// handlers.
        /// </summary>
        private readonly TouchThumbDragTracker _touchDragTracker;
        /// <summary>
        /// Backing store for AbsRange; it is only refreshed when MinValue or MaxValue change, or in
        /// the constructor.
        /// </summary>
        private double _absRange;
        /// <summary>
        /// Position recorded at mouse press; DoMouseMove measures each delta from this point rather
        /// than from the previous move.
        /// </summary>
        private Point _initialMouseLeftButtonDownPoint = new Point(0, 0);
        /// <summary>
        /// Starts at construction time and is updated on each mouse release, so a double click is
        /// measured between two successive releases.
        /// </summary>
        private long _lastClickTimestamp = Stopwatch.GetTimestamp();
        /// <summary>
        /// Value recorded at press; drag-mode deltas are applied to it, so repeated moves during
        /// one drag do not compound.
        /// </summary>
        private double _valueOnDragStart = InvalidValue;

        /// <summary>
        /// Control setup: loads the optional custom thumb style, then computes the caches that the
        /// property callbacks would otherwise fill.
        /// </summary>
        public OutlineStreamMemoryResolver()
        {
            InitializeComponent();
            // Touch positions come through GetTouchPoint, so touch deltas use the same coordinate
            // frame (this control, or the container in drag modes) as mouse deltas.
            _touchDragTracker = new TouchThumbDragTracker(e => GetTouchPoint(e), null);
            // TryFindResource returns null when no CustomThumbStyle exists, leaving the thumb's
            // default style in place.
            var thumbStyle = TryFindResource("CustomThumbStyle") as Style;
            if (thumbStyle != null)
            {
                m_ThumbControl.Style = thumbStyle;
                _hasCustomThumbStyle = true;
            }
            Focusable = false;
            // Property-changed callbacks do not run for default values, so the three caches are
            // computed here; with the defaults AbsRange is |10 - 0| = 10.
            UpdateAbsRange();
            UpdateIsScalable();
            UpdateIsDraggable();
        }

        /// <summary>
        /// Read only by AttachContainerEvents when the control loads; setting it later does not add
        /// or remove the container's mouse and touch handlers.
        /// </summary>
        public static readonly DependencyProperty PannerModeProperty = DependencyProperty.Register(
            "PannerMode", typeof (bool), typeof (OutlineStreamMemoryResolver), new PropertyMetadata(false));

        public bool PannerMode
        {
            get { return (bool) GetValue(PannerModeProperty); }
            set { SetValue(PannerModeProperty, value); }
        }

        /// <summary>
        /// Changing it reapplies the title colour; it is used only when the custom style is present
        /// and the box is not selected.
        /// </summary>
        public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register(
            "ThumbColor", typeof(Brush), typeof(OutlineStreamMemoryResolver), new PropertyMetadata(OnThumbColorPropertyChanged));

        public Brush ThumbColor
        {
            get { return (Brush)GetValue(ThumbColorProperty); }
            set { SetValue(ThumbColorProperty, value); }
        }

        private static void OnThumbColorPropertyChanged(DependencyObject source,
                                                        DependencyPropertyChangedEventArgs e)
        {
            ((OutlineStreamMemoryResolver)source).UpdateSelectionState();
        }

        /// <summary>
        /// Every input handler returns early unless this is Enabled, and so does the container
        /// touch path through BuildCondition and UpdateView.
        /// </summary>
        public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register(
            "InputValid", typeof(InputValidity), typeof(OutlineStreamMemoryResolver),
            new FrameworkPropertyMetadata(
                InputValidity.Enabled,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public InputValidity InputValid
        {
            get { return (InputValidity)GetValue(InputValidProperty); }
            set { SetValue(InputValidProperty, value); }
        }

        public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register(
            "OutputValid", typeof(OutputValidity), typeof(OutlineStreamMemoryResolver),
            new FrameworkPropertyMetadata(
                OutputValidity.Valid,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public InputValidity OutputValid
        {
            get { return (InputValidity)GetValue(OutputValidProperty); }
            set { SetValue(OutputValidProperty, value); }
        }

        /// <summary>
        /// Refreshes only the cached range; the box is not repositioned until Value, size or a
        /// layout property changes.
        /// </summary>
        private void OnMinValueChanged()
        {
            UpdateAbsRange();
        }

        /// <summary>
        /// Two-way bound lower bound; together with MaxValue it defines AbsRange and the clamp
        /// bounds passed to RangeLimitHelper.RangeLimit.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue", typeof (double), typeof (OutlineStreamMemoryResolver),
            new FrameworkPropertyMetadata(
                0.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, args) => ((OutlineStreamMemoryResolver) o).OnMinValueChanged()));

        public double MinValue
        {
            get { return (double) GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// Refreshes only the cached range, as on a MinValue change.
        /// </summary>
        private void OnMaxValueChanged()
        {
            UpdateAbsRange();
        }

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof (double), typeof (OutlineStreamMemoryResolver),
            new FrameworkPropertyMetadata(
                10.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, args) => ((OutlineStreamMemoryResolver) o).OnMaxValueChanged()));

        public double MaxValue
        {
            get { return (double) GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Horizontal inset applied on both sides by Adjust and AdjustValueByDelta; with a width of
        /// 300, a box of 40 and a limit of 10, x stays within [10, 250].
        /// </summary>
        public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register(
            "LeftRightLimit", typeof (double), typeof (OutlineStreamMemoryResolver), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double LeftRightLimit
        {
            get { return (double) GetValue(LeftRightLimitProperty); }
            set { SetValue(LeftRightLimitProperty, value); }
        }

        /// <summary>
        /// Mirrors Text into the thumbTitle label on every change.
        /// </summary>
        private void OnTextChanged()
        {
            thumbTitle.Content = Text;
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof (string), typeof (OutlineStreamMemoryResolver),
            new FrameworkPropertyMetadata(
                "0",
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, args) => ((OutlineStreamMemoryResolver) o).OnTextChanged()));

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The caches must be refreshed before AdjustThumb, because AdjustThumb returns immediately
        /// for the scale and drag modes.
        /// </summary>
        private void OnOrientationChanged()
        {
            UpdateIsScalable();
            UpdateIsDraggable();
            AdjustThumb();
        }

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof (ControlOrientation), typeof (OutlineStreamMemoryResolver),
            new FrameworkPropertyMetadata(
                (o, args) => ((OutlineStreamMemoryResolver) o).OnOrientationChanged()));

        public ControlOrientation Orientation
        {
            get { return (ControlOrientation) GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Positional modes re-place the box when vertical centring is toggled.
        /// </summary>
        private static void OnVCenterChanged(DependencyObject source,
                                             DependencyPropertyChangedEventArgs e)
        {
            ((OutlineStreamMemoryResolver) source).AdjustThumb();
        }

        /// <summary>
        /// Pins the box vertically at (height - box height) / 2; in Adjust it takes precedence over
        /// VBottom and HRight.
        /// </summary>
        public static readonly DependencyProperty VCenterProperty =
                DependencyProperty.Register("VCenter", typeof (bool), typeof (OutlineStreamMemoryResolver),
                                            new FrameworkPropertyMetadata(false, OnVCenterChanged));

        public bool VCenter
        {
            get { return (bool) GetValue(VCenterProperty); }
            set { SetValue(VCenterProperty, value); }
        }

        private static void OnVBottomChanged(DependencyObject source,
                                             DependencyPropertyChangedEventArgs e)
        {
            ((OutlineStreamMemoryResolver) source).AdjustThumb();
        }

        /// <summary>
        /// Pins the box to the bottom; in AdjustValueByDelta, like VCenter, it stops vertical
        /// movement.
        /// </summary>
        public static readonly DependencyProperty VBottomProperty =
                DependencyProperty.Register("VBottom", typeof (bool), typeof (OutlineStreamMemoryResolver),
                                            new FrameworkPropertyMetadata(false, OnVBottomChanged));

        public bool VBottom
        {
            get { return (bool) GetValue(VBottomProperty); }
            set { SetValue(VBottomProperty, value); }
        }

        private static void OnHRightChanged(DependencyObject source,
                                            DependencyPropertyChangedEventArgs e)
        {
            ((OutlineStreamMemoryResolver) source).AdjustThumb();
        }

        /// <summary>
        /// Pins the box to the container's right edge and stops horizontal movement in
        /// AdjustValueByDelta.
        /// </summary>
        public static readonly DependencyProperty HRightProperty =
            DependencyProperty.Register("HRight", typeof (bool), typeof (OutlineStreamMemoryResolver),
                                        new FrameworkPropertyMetadata(false, OnHRightChanged));

        public bool HRight
        {
            get { return (bool) GetValue(HRightProperty); }
            set { SetValue(HRightProperty, value); }
        }

        private static void OnAvailableSpaceChanged(DependencyObject source,
                                                    DependencyPropertyChangedEventArgs e)
        {
            ((OutlineStreamMemoryResolver) source).AdjustThumb();
        }

        /// <summary>
        /// When positive, it replaces the container's extent along the orientation axis, and it is
        /// what lets RequiredOffset apply.
        /// </summary>
        public static readonly DependencyProperty AvailableSpaceProperty =
                DependencyProperty.Register("AvailableSpace", typeof (double), typeof (OutlineStreamMemoryResolver),
                                            new FrameworkPropertyMetadata(0.0, OnAvailableSpaceChanged));

        public double AvailableSpace
        {
            get { return (double) GetValue(AvailableSpaceProperty); }
            set { SetValue(AvailableSpaceProperty, value); }
        }

        private static void OnRequiredOffsetChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            ((OutlineStreamMemoryResolver)source).AdjustThumb();
        }

        /// <summary>
        /// Pixel shift added to positions by YOffset and XOffset, used only while AvailableSpace is
        /// positive.
        /// </summary>
        public static readonly DependencyProperty RequiredOffsetProperty =
                DependencyProperty.Register("RequiredOffset", typeof(double), typeof(OutlineStreamMemoryResolver),
                                            new FrameworkPropertyMetadata(0.0, OnRequiredOffsetChanged));

        public double RequiredOffset
        {
            get { return (double)GetValue(RequiredOffsetProperty); }
            set { SetValue(RequiredOffsetProperty, value); }
        }

        private static void OnInversedPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            ((OutlineStreamMemoryResolver)source).AdjustThumb();
        }

        /// <summary>
        /// When set, positions are computed from MaxValue - Value, and drag deltas are subtracted
        /// instead of added.
        /// </summary>
        public static readonly DependencyProperty InversedProperty =
                DependencyProperty.Register("Inversed", typeof (bool), typeof (OutlineStreamMemoryResolver),
                                            new FrameworkPropertyMetadata(false, OnInversedPropertyChanged));

        public bool Inversed
        {
            get { return (bool) GetValue(InversedProperty); }
            set { SetValue(InversedProperty, value); }
        }

        /// <summary>
        /// Reverses the pinch direction in ScaleByManipulation; the mouse wheel ignores it.
        /// </summary>
        public static readonly DependencyProperty ScaleUpProperty =
                DependencyProperty.Register("ScaleUp", typeof (bool), typeof (OutlineStreamMemoryResolver),
                                            new FrameworkPropertyMetadata(false));

        public bool ScaleUp
        {
            get { return (bool) GetValue(ScaleUpProperty); }
            set { SetValue(ScaleUpProperty, value); }
        }

        /// <summary>
        /// Every Value change re-places the box; AdjustThumb makes this a no-op in the scale and
        /// drag modes.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject source,
                                                    DependencyPropertyChangedEventArgs e)
        {
            ((OutlineStreamMemoryResolver) source).AdjustThumb();
        }

        public static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof (double), typeof (OutlineStreamMemoryResolver),
                                            new FrameworkPropertyMetadata(0.0,
                                                                          FrameworkPropertyMetadataOptions.
                                                                                BindsTwoWayByDefault,
                                                                          OnValuePropertyChanged));

        public double Value
        {
            get { return (double) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }


        /// <summary>
        /// True from press to release for both mouse and touch, and two-way bound so outside code
        /// can observe the press state.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty =
                  DependencyProperty.Register("IsPressed", typeof(bool), typeof(OutlineStreamMemoryResolver),
                                              new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.
                                                                                BindsTwoWayByDefault)); 

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        /// <summary>
        /// Only the drag modes react, because Adjust returns early otherwise.
        /// </summary>
        private void OnDragLocationChanged()
        {
            Adjust();
        }

        /// <summary>
        /// Requested top-left of the box in drag modes; Adjust clamps it into the container before
        /// applying it.
        /// </summary>
        public static readonly DependencyProperty DragLocationProperty = DependencyProperty.Register(
            "DragLocation", typeof(Point), typeof(OutlineStreamMemoryResolver),
            new FrameworkPropertyMetadata(
                new Point(0.0, 0.0),
                (o, args) => ((OutlineStreamMemoryResolver) o).OnDragLocationChanged()));

        public Point DragLocation
        {
            get { return (Point) GetValue(DragLocationProperty); }
            set { SetValue(DragLocationProperty, value); }
        }

        /// <summary>
        /// Occurs when [group mouse left button up].
        /// </summary>
        public event RoutedEventHandler GroupMouseLeftButtonUp
        {
            // Routed through the element's handler store, so handlers attached higher in the tree
            // also receive this bubbling event.
            add { AddHandler(GroupMouseLeftButtonUpEvent, value); }
            remove { RemoveHandler(GroupMouseLeftButtonUpEvent, value); }
        }

        /// <summary>
        /// The <see cref="E:GroupMouseLeftButtonUp" /> event occurs when the mouse left button is released while the mouse pointer is over the group.
        /// </summary>
        public static readonly RoutedEvent GroupMouseLeftButtonUpEvent = EventManager.RegisterRoutedEvent(
            "GroupMouseLeftButtonUp", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (OutlineStreamMemoryResolver));

        /// <summary>
        /// Raises the <see cref="E:GroupMouseLeftButtonUp"/> event.
        /// </summary>
        private void OnGroupMouseLeftButtonUp()
        {
            // Raised only from m_groupBox_LocationChangedEnd, for location-end events that did not
            // come from this control.
            RaiseEvent(new RoutedEventArgs(GroupMouseLeftButtonUpEvent));
        }

        /// <summary>
        /// Alias for the group box; the Canvas attached properties set on it only affect layout
        /// when the box sits in a Canvas.
        /// </summary>
        private FrameworkElement VisualBoundingParent
        {
            get
            {
                return m_groupBox;
            }
        }

        /// <summary>
        /// The height the box can travel in: AvailableSpace when vertical and positive, otherwise
        /// the container height. For example, vertical with AvailableSpace 200 in a 500-high
        /// container gives 200, horizontal gives 500, and 0 before Loaded.
        /// </summary>
        private double AvailableHeight
        {
            get
            {
                if (m_container == null) return 0;
                if (Orientation == ControlOrientation.Vertical && AvailableSpace > 0.0)
                {
                    return AvailableSpace;
                }
                return m_container.ActualHeight;
            }
        }

        /// <summary>
        /// Horizontal counterpart of AvailableHeight: AvailableSpace is used only in Horizontal
        /// orientation.
        /// </summary>
        private double AvailableWidth
        {
            get
            {
                if (m_container == null) return 0;
                if (Orientation == ControlOrientation.Horizontal && AvailableSpace > 0.0)
                {
                    return AvailableSpace;
                }
                return m_container.ActualWidth;
            }
        }

        /// <summary>
        /// Applies RequiredOffset vertically for Vertical and Diagonal, and only when
        /// AvailableSpace is positive and the offset is non-zero.
        /// </summary>
        private double YOffset
        {
            get
            {
                if (Orientation == ControlOrientation.Vertical || Orientation == ControlOrientation.Diagonal)
                {
                    if (AvailableSpace > 0.0 && Math.Abs(RequiredOffset) > 0.0)
                    {
                        return RequiredOffset;
                    }
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Applies RequiredOffset horizontally only for Horizontal; Diagonal gets a vertical offset
        /// but no horizontal one.
        /// </summary>
        private double XOffset
        {
            get
            {
                if (Orientation == ControlOrientation.Horizontal
                    && AvailableSpace > 0.0 && Math.Abs(RequiredOffset) > 0.0)
                {
                    return RequiredOffset;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Absolute value between <see cref="MinValue"/> and <see cref="MaxValue"/>, cached for performance reason
        /// </summary>
        private double AbsRange
        {
            get { return _absRange; }
            set { _absRange = value; }
        }

        /// <summary>
        /// Pinch and wheel scaling need a scale orientation and a selected box; handlers reach this
        /// only after AttachContainerEvents has used m_groupBox.
        /// </summary>
        private bool ShouldHandleManipulation
        {
            get
            {
                return _isScalable
                       && m_groupBox.Selected;
            }
        }

        /// <summary>
        /// The absolute value keeps the range positive even when MaxValue &lt; MinValue; a zero
        /// range makes every positioning and scaling method return early, which avoids dividing by
        /// zero.
        /// </summary>
        private void UpdateAbsRange()
        {
            AbsRange = Math.Abs(MaxValue - MinValue);
        }

        private void UpdateIsScalable()
        {
            var local = Orientation;
            _isScalable = local == ControlOrientation.HorizontalScale || local == ControlOrientation.VerticalScale;
        }

        private void UpdateIsDraggable()
        {
            var local = Orientation;
            _isDraggable = local == ControlOrientation.HorizontalDrag || local == ControlOrientation.VerticalDrag;
        }

        /// <summary>
        /// A negative margin lets the ellipse extend 10 units past each edge of the control; a
        /// control with zero width or height gets no overhang.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (ActualHeight == 0 || ActualWidth == 0)
            {
                m_ThumbEllipse.Margin = new Thickness(0);
            }
            else
            {
                m_ThumbEllipse.Margin = new Thickness(-10);
            }
        }

        /// <summary>
        /// Walks up from the logical Parent through visual parents and stops at the first
        /// EQThumbContainer. Each EQThumbBox met on the way overwrites m_groupBox, so the box
        /// closest to the container wins; if no container is found, m_container stays null.
        /// </summary>
        private void FindParentContainers()
        {
            for (var parent = Parent; parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                var treeParent = parent as EQThumbBox;
                if (treeParent != null)
                {
                    m_groupBox = treeParent;
                }
                var container = parent as EQThumbContainer;
                if (container != null)
                {
                    m_container = container;
                    break;
                }
            }
            DesignerProperties.GetIsInDesignMode(this);
        }

        /// <summary>
        /// Each handler is removed before it is added, so a Loaded event that fires again, for
        /// example after re-parenting, does not subscribe twice. UpdateSelectionState runs here
        /// because the box is now known.
        /// </summary>
        private void AttachContainerEvents()
        {
            DesignerProperties.GetIsInDesignMode(this);
            m_groupBox.LocationChanged -= m_groupBox_LocationChanged;
            m_groupBox.LocationChanged += m_groupBox_LocationChanged;
            m_groupBox.LocationChangedEnd -= m_groupBox_LocationChangedEnd;
            m_groupBox.LocationChangedEnd += m_groupBox_LocationChangedEnd;
            m_groupBox.SelectionChanged -= m_groupBox_SelectionChanged;
            m_groupBox.SelectionChanged += m_groupBox_SelectionChanged;
            UpdateSelectionState();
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
            // In panner mode the container itself also takes mouse and touch presses, which feed
            // the same drag logic as the thumb.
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

        /// <summary>
        /// Resets the ZIndex of every EQThumbBox in the container to 0 and then raises the element
        /// to 1, so exactly one box sits on top.
        /// </summary>
        private void BringToFront(FrameworkElement element)
        {
            if (m_container == null)
            {
                return;
            }
            foreach (var grpThumbs in
                from UIElement grpThumb in m_container.Children
                where grpThumb is EQThumbBox
                select (EQThumbBox) grpThumb)
            {
                Panel.SetZIndex(grpThumbs, 0);
            }
            Panel.SetZIndex(element, 1);
        }

        /// <summary>
        /// Maps the element's two corners into container coordinates so that boxes from different
        /// subtrees can be compared for overlap.
        /// </summary>
        private Rect GetAbsBounds(FrameworkElement element)
        {
            DesignerProperties.GetIsInDesignMode(this);
            var elementToParentContainerTransform = element.TransformToAncestor(m_container);
            var topLeftCorner = elementToParentContainerTransform.Transform(new Point(0, 0));
            var bottomBottomCorner = elementToParentContainerTransform.Transform(new Point(element.ActualWidth, element.ActualHeight));
            return new Rect(topLeftCorner, bottomBottomCorner);
        }

        /// <summary>
        /// Used on a double click or double tap: it finds the first other box whose bounds
        /// intersect this box's bounds, brings it to front and presses its InvisibleButton
        /// children. Any further overlapping boxes are left alone because of the return.
        /// </summary>
        private void PressOverlappedThumbs()
        {
            if (m_container == null || m_groupBox == null)
            {
                return;
            }
            foreach (var connectedThumb in
                from FrameworkElement element in m_container.Children
                where element is EQThumbBox && element != m_groupBox
                where GetAbsBounds(element).IntersectsWith(GetAbsBounds(m_groupBox))
                select (EQThumbBox) element)
            {
                BringToFront(connectedThumb);
                var overlappedThumbs =
                    connectedThumb.Children.OfType<InvisibleButton>();
                foreach (var tmb in overlappedThumbs)
                {
                    tmb.Press();
                }
                return;
            }
        }

        /// <summary>
        /// GetDoubleClickTime returns milliseconds, which are scaled to Stopwatch ticks. At 500 ms
        /// and a frequency of 10,000,000, releases less than 5,000,000 ticks apart count as a
        /// double click.
        /// </summary>
        private bool IsDoubleClick(long timestamp)
        {
            return timestamp - _lastClickTimestamp < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000;
        }

        /// <summary>
        /// Either axis must exceed the threshold; small jitter around the press point does not
        /// start a drag.
        /// </summary>
        private static bool MouseMoved(Vector delta)
        {
            return Math.Abs(delta.X) > MouseMoveDeltaThreshold || Math.Abs(delta.Y) > MouseMoveDeltaThreshold;
        }

        /// <summary>
        /// Drag modes read positions relative to the container, and other modes relative to this
        /// control.
        /// </summary>
        private Point GetPosition(MouseEventArgs e)
        {
            if (!_isDraggable)
            {
                return e.GetPosition(this);
            }
            return e.GetPosition(m_container);
        }

        private TouchPoint GetTouchPoint(TouchEventArgs e)
        {
            if (!_isDraggable)
            {
                return e.GetTouchPoint(this);
            }
            return e.GetTouchPoint(m_container);
        }

        /// <summary>
        /// Pinch scaling needs at least two manipulators. The amount is (1 - scaleX) × range: with
        /// a range of 10 and a pinch scale of 0.9 the amount is 1, so Value rises by 1, or falls by
        /// 1 with ScaleUp. A spread scale of 1.1 reverses the sign.
        /// </summary>
        private void ScaleByManipulation(ManipulationDeltaEventArgs e)
        {
            if (!_isScalable)
            {
                return;
            }
            if (e.Manipulators.Count() < 2)
            {
                return;
            }
            var absRange = AbsRange;
            if (absRange == 0)
            {
                return;
            }

            var newValue = Value;
            var amount = (1d - e.DeltaManipulation.Scale.X)*absRange;
            if (ScaleUp)
            {
                newValue -= amount;
            }
            else
            {
                newValue += amount;
            }
            newValue = RangeLimitHelper.RangeLimit(newValue, MinValue, MaxValue);
            // Changes under 0.01 are dropped, and the event is marked handled only when Value
            // actually changes.
            if (!ValueChanged(Value, newValue)) return;
            Value = newValue;
            e.Handled = true;
        }

        /// <summary>
        /// Each wheel event moves one twentieth of the range whatever the size of Delta: with a
        /// range of 10, every notch is ±0.5, and positive Delta increases Value.
        /// </summary>
        private void ScaleByMouseWheel(MouseWheelEventArgs e)
        {
            if (!_isScalable)
            {
                return;
            }
            var absRange = AbsRange;
            if (absRange == 0)
            {
                return;
            }
            var newValue = Value;
                var amount = absRange/20d;
            if (e.Delta > 0)
            {
                newValue += amount;
            }
            else
            {
                newValue -= amount;
            }

            newValue = RangeLimitHelper.RangeLimit(newValue, MinValue, MaxValue);
            if (!ValueChanged(Value, newValue)) return;
            Value = newValue;
            e.Handled = true;
        }

        /// <summary>
        /// Drag-mode placement from DragLocation. X is clamped to [LeftRightLimit, width - box
        /// width - LeftRightLimit] and Y to [0, height - box height]. For example, a width of 400,
        /// a box of 50, a limit of 10 and X = 380 gives X = 340.
        /// </summary>
        private void Adjust()
        {
            if (!_isDraggable)
            {
                return;
            }
            if (m_groupBox == null)
            {
                return;
            }
            var local = DragLocation;
            var newX = local.X;
            if (newX > AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit)
            {
                newX = AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
            }
            else if (newX < LeftRightLimit)
            {
                newX = LeftRightLimit;
            }
            var newY = local.Y;
            if (newY > AvailableHeight - m_groupBox.ActualHeight)
            {
                newY = AvailableHeight - m_groupBox.ActualHeight;
            }
            else if (newY < 0)
            {
                newY = 0;
            }
            // These pins form one else-if chain, so HRight applies only when neither VCenter nor
            // VBottom is set.
            if (VCenter)
            {
                newY = (AvailableHeight - m_groupBox.ActualHeight)/2;
            }
            else if (VBottom)
            {
                newY = AvailableHeight - m_groupBox.ActualHeight;
            }
            else if (HRight)
            {
                newX = m_container.ActualWidth - m_groupBox.ActualWidth;
            }
            Canvas.SetTop(VisualBoundingParent, newY);
            Canvas.SetLeft(VisualBoundingParent, newX);
            // Raised after every placement so listeners can follow the box.
            m_groupBox.RaisePositionChangedEvent();
        }

        /// <summary>
        /// Positional-mode placement from Value. While a drag holds the left button, it only
        /// reports position, so value updates produced by the drag do not move the box the pointer
        /// is moving.
        /// </summary>
        private void AdjustThumb()
        {
            if (_isScalable || _isDraggable)
            {
                return;
            }
            if (m_container == null || m_groupBox == null)
            {
                return;
            }
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (_dragging || m_groupBox.MouseDragged)
                {
                    m_groupBox.RaisePositionChangedEvent();
                    return;
                }
            }
            // A hidden box has no meaningful size, so it is left where it is.
            if (m_groupBox.Visibility != Visibility.Visible)
            {
                return;
            }
            var absRange = AbsRange;
            if (absRange == 0)
            {
                return;
            }
            var value = Value;
            // Mirrors the value, so that with Inversed, on a range of 0..10, a Value of 3 is
            // placed where 7 would be.
            if (Inversed)
            {
                value = MaxValue - value;
            }

            var newY = 0.0;
            switch (Orientation)
            {
                case ControlOrientation.Vertical:
                    // top = YOffset + (H - h) × (1 - value/range). With H = 300, h = 20, a range
                    // of 10 and value 2.5, this gives 280 - 70 = 210; larger values sit higher.
                    newY = YOffset + (AvailableHeight - m_groupBox.ActualHeight)
                           - value*(AvailableHeight - m_groupBox.ActualHeight)/absRange;
                    Canvas.SetTop(VisualBoundingParent, newY);
                    // The box is pinned to the right edge; newY is reused here to hold the x
                    // coordinate.
                    if (HRight)
                    {
                        newY = m_container.ActualWidth - m_groupBox.ActualWidth;
                        Canvas.SetLeft(VisualBoundingParent, newY);
                    }
                    break;
                case ControlOrientation.Horizontal:
                    // left = XOffset + value × (W - w) / range. With W = 500, w = 50, a range of
                    // 10 and value 4, this gives 180.
                    newY = XOffset + value*(AvailableWidth - m_groupBox.ActualWidth)/absRange;
                    Canvas.SetLeft(VisualBoundingParent, newY);
                    if (VCenter)
                    {
                        // Centres against the container height rather than AvailableHeight.
                        newY = (m_container.ActualHeight - m_groupBox.ActualHeight)/2;
                        Canvas.SetTop(VisualBoundingParent, newY);
                    }
                    else if (VBottom)
                    {
                        newY = m_container.ActualHeight - m_groupBox.ActualHeight/2;
                        Canvas.SetTop(VisualBoundingParent, newY);
                    }
                    break;
                case ControlOrientation.Diagonal:
                    // Diagonal applies both formulas, so the box moves up and right together as
                    // the value grows.
                    newY = YOffset + AvailableHeight - m_groupBox.ActualHeight
                           - value*(AvailableHeight - m_groupBox.ActualHeight)/absRange;
                    Canvas.SetTop(VisualBoundingParent, newY);
                    newY = XOffset + value*(AvailableWidth - m_groupBox.ActualWidth)/absRange;
                    Canvas.SetLeft(VisualBoundingParent, newY);
                    break;
            }
           
            m_groupBox.RaisePositionChangedEvent();
        }

        /// <summary>
        /// Reverse of AdjustThumb, run when the box reports a location change. With a top of 210, H
        /// = 300, h = 20 and a range of 10, the value is 10 - 7.5 = 2.5, matching the AdjustThumb
        /// example when YOffset is 0. Diagonal reads only the vertical position.
        /// </summary>
        private void AdjustValue()
        {
            if (_isScalable || _isDraggable)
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
            var absRange = AbsRange;
            if (absRange == 0)
            {
                return;
            }
            double newValue;
            switch (Orientation)
            {
                case ControlOrientation.Vertical:
                case ControlOrientation.Diagonal:
                    var top = Canvas.GetTop(VisualBoundingParent);
                    newValue = absRange - top*absRange/(AvailableHeight - m_groupBox.ActualHeight);
                    break;
                case ControlOrientation.Horizontal:
                    newValue = (Canvas.GetLeft(VisualBoundingParent)*absRange)/(AvailableWidth - m_groupBox.ActualWidth);
                    break;
                default:
                    // Scale and drag orientations returned earlier, so only an orientation outside
                    // the listed cases reaches this.
                    throw new NotSupportedException();
            }
            // Undoes the mirroring applied in AdjustThumb, so position and value stay consistent
            // under Inversed.
            if (Inversed)
            {
                newValue = MaxValue - newValue;
            }
            newValue = RangeLimitHelper.RangeLimit(newValue, MinValue, MaxValue);
            if (!ValueChanged(Value, newValue)) return;
            Value = newValue;
        }

        /// <summary>
        /// Tolerance used before writing Value: 2.504 against 2.5 counts as unchanged, which avoids
        /// re-setting the bound property and re-running AdjustThumb for sub-0.01 noise.
        /// </summary>
        private static bool ValueChanged(double x, double y)
        {
            return Math.Abs(x - y) >= 0.01;
        }

        /// <summary>
        /// Drag-mode value change: the delta as a fraction of the travel, times the range, is added
        /// to the value at press. With VerticalDrag, H = 300, h = 20, a range of 10 and an upward
        /// delta.Y of -28, the fraction is 0.1, so a start value of 3 becomes 4.
        /// </summary>
        private void AdjustThumbByDelta(Vector delta)
        {
            var absRange = AbsRange;
            if (absRange == 0 || m_groupBox == null)
            {
                return;
            }
            if (m_groupBox.Visibility != Visibility.Visible)
            {
                return;
            }
            double value;
            if (Orientation == ControlOrientation.VerticalDrag)
            {
                // The divisor is AvailableHeight minus the group box height, matching the
                // horizontal case.
                value = -delta.Y/(AvailableHeight - m_groupBox.ActualHeight);
            }
            else
            {
                // Drag orientations other than VerticalDrag use the horizontal delta against the
                // horizontal travel.
                value = delta.X/(AvailableWidth - m_groupBox.ActualWidth);
            }
            var sum = value*absRange;
            // Falls back to the live Value when no press was recorded.
            var orgionalValue = _valueOnDragStart;
            if (Inversed)
            {
                if (orgionalValue != InvalidValue)
                {
                    sum = orgionalValue - sum;
                }
                else
                {
                    sum = Value - sum;
                }
            }
            else
            {
                if (orgionalValue != InvalidValue)
                {
                    sum = orgionalValue + sum;
                }
                else
                {
                    sum = Value + sum;
                }
            }
            // The result is clamped and then written only when it differs by at least 0.01.
            sum = RangeLimitHelper.RangeLimit(sum, MinValue, MaxValue);
            if (!ValueChanged(sum, Value)) return;
            Value = sum;
        }

        /// <summary>
        /// Drag modes change Value directly. Positional modes move the box by the delta, clamped to
        /// the travel including offsets and LeftRightLimit. Value is not set here:
        /// m_groupBox_LocationChanged derives it from the new position through AdjustValue.
        /// </summary>
        private void AdjustValueByDelta(Vector delta)
        {
            if (m_groupBox == null || m_container == null)
            {
                return;
            }
            if (_isDraggable)
            {
                AdjustThumbByDelta(delta);
                return;
            }
            // The horizontal position is left alone when HRight pins it or in Diagonal
            // orientation.
            if (!HRight && Orientation != ControlOrientation.Diagonal)
            {
                var newX = Canvas.GetLeft(VisualBoundingParent) + delta.X;
                if (newX < XOffset + LeftRightLimit)
                {
                    newX = XOffset + LeftRightLimit;
                }
                else if (newX > XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit)
                {
                    newX = XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
                }
                Canvas.SetLeft(VisualBoundingParent, newX);
            }
            // The vertical position is left alone when VCenter or VBottom pins it.
            if (!VCenter && !VBottom)
            {
                var newY = Canvas.GetTop(VisualBoundingParent) + delta.Y;
                if (newY < YOffset)
                {
                    newY = YOffset;
                }
                else if (newY > YOffset + AvailableHeight - m_groupBox.ActualHeight)
                {
                    newY = YOffset + AvailableHeight - m_groupBox.ActualHeight;
                }
                Canvas.SetTop(VisualBoundingParent, newY);
            }
            m_groupBox.RaiseLocationChangedEvent();
        }

        /// <summary>
        /// A selected box gets the control Foreground, a visible tooltip and the top ZIndex. An
        /// unselected one gets ThumbColor (custom style) or black, and its tooltip is hidden.
        /// </summary>
        private void UpdateSelectionState()
        {
            if (m_groupBox == null)
            {
                return;
            }
            if (m_groupBox.Selected)
            {
                thumbTitle.Foreground = Foreground;
                m_Tooltip.Opacity = 1;
                BringToFront(VisualBoundingParent);
               
            }
            else if(_hasCustomThumbStyle)
            {
                thumbTitle.Foreground = ThumbColor;
            } else
            {
                thumbTitle.Foreground = Brushes.Black;
            }

            if (m_groupBox != null && !m_groupBox.Selected)
            {
                m_Tooltip.Opacity = 0;
            
            }
        }

        /// <summary>
        /// The containers must be found before subscribing and placing. Both placement methods run,
        /// and each returns early for the modes it does not handle.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            FindParentContainers();
            AttachContainerEvents();
            AdjustThumb();
            Adjust();
        }

        private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateSelectionState();
        }

        /// <summary>
        /// The wheel only scales when input is enabled, the orientation is a scale mode and the box
        /// is selected.
        /// </summary>
        private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (InputValid != InputValidity.Enabled)
            {
                return;
            }

            if (ShouldHandleManipulation)
            {
                ScaleByMouseWheel(e);
            }
        }

        /// <summary>
        /// Turning off single-touch manipulation means manipulation needs two touches. When scaling
        /// applies, only scale deltas are requested, measured against the container.
        /// </summary>
        private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (InputValid != InputValidity.Enabled)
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

        private void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Set on every started manipulation and cleared in ManipulationCompleted, so container
            // touch moves are blocked only while a manipulation runs.
            m_groupBox.inPinchMode = true;
        }

        /// <summary>
        /// Pinch deltas become Value changes through ScaleByManipulation under the same gating as
        /// the wheel.
        /// </summary>
        private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (InputValid != InputValidity.Enabled)
            {
                return;
            }
            if (ShouldHandleManipulation)
            {
                ScaleByManipulation(e);
            }
        }

        /// <summary>
        /// The pinch flag is cleared before the InputValid check, so it cannot stay set when input
        /// was disabled mid-pinch.
        /// </summary>
        private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            m_groupBox.inPinchMode = false;
            if (InputValid != InputValidity.Enabled)
            {
                return;
            }
            if (ShouldHandleManipulation)
            {
                // Releases any mouse capture taken during the gesture.
                Mouse.Capture(null);
                m_groupBox.inPinchMode = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps Value in step with the box whenever it reports a move.
        /// </summary>
        private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
        {
            AdjustValue();
        }

        /// <summary>
        /// End events whose Source is this control are skipped; other sources become
        /// GroupMouseLeftButtonUp on this control.
        /// </summary>
        private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
        {
            if (e.Source != this)
            {
                OnGroupMouseLeftButtonUp();
            }
        }

        /// <summary>
        /// Re-places the box from Value when the container resizes, since positions depend on its
        /// width and height.
        /// </summary>
        private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustThumb();
        }

        /// <summary>
        /// Capture keeps move and release events coming while the pointer leaves the thumb;
        /// DoMouseMove acts only when the captured element equals the event's sender.
        /// </summary>
        private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DisconnectDomain(e))
            {
                Mouse.Capture(m_ThumbEllipse);
            }
        }

        /// <summary>
        /// Starts a mouse drag: records the press point and value and sets the drag flags. It
        /// returns false and changes nothing when input is disabled or the containers are missing.
        /// </summary>
        protected bool DisconnectDomain(MouseButtonEventArgs e)
        {
            if (InputValid != InputValidity.Enabled) return false;
            if (m_groupBox == null || m_container == null) return false;

            _initialMouseLeftButtonDownPoint = GetPosition(e);
            _valueOnDragStart = Value;
            m_groupBox.MouseDragged = true;
            _dragging = true;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(sender, e);
        }

        /// <summary>
        /// Shared by the thumb and container move handlers. It needs a left-button drag in
        /// progress, a move beyond the threshold and capture held by the sender, and then applies
        /// the offset from the press point.
        /// </summary>
        protected void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (InputValid != InputValidity.Enabled) return;
            if (e.LeftButton != MouseButtonState.Pressed || !_dragging)
            {
                return;
            }
            var delta = GetPosition(e) - _initialMouseLeftButtonDownPoint;
            if (!MouseMoved(delta)
                || !Equals(Mouse.Captured, sender))
            {
                return;
            }
            AdjustValueByDelta(delta);
        }

        private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CopyToolbar(e);
        }

        /// <summary>
        /// Mouse release: ends the drag and frees capture, then checks for a double click against
        /// the previous release. AdjustThumb runs after _dragging is cleared, so positional modes
        /// snap the box to Value. Finally it raises the end event and clears the press state.
        /// </summary>
        protected void CopyToolbar(MouseButtonEventArgs e)
        {
            if (InputValid != InputValidity.Enabled) return;
            if (m_groupBox == null) return;

            m_groupBox.MouseDragged = false;
            _dragging = false;
            Mouse.Capture(null);
            var now = Stopwatch.GetTimestamp();
            if (IsDoubleClick(now))
            {
                PressOverlappedThumbs();
            }
            _lastClickTimestamp = now;
            AdjustThumb();
            m_groupBox.RaiseLocationChangedEndEvent(this);
            _valueOnDragStart = InvalidValue;
            IsPressed = false;
        }

        /// <summary>
        /// The event is marked handled even when the tracker rejects the press.
        /// </summary>
        private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (BuildCondition(e))
            {
                Mouse.Capture(m_ThumbEllipse);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Touch counterpart of DisconnectDomain: the tracker decides whether the touch starts a
        /// drag, and only then are the start value and IsPressed recorded.
        /// </summary>
        protected bool BuildCondition(TouchEventArgs e)
        {
            if (m_container == null) return false;
            if (InputValid != InputValidity.Enabled) return false;
            if (!_touchDragTracker.ProcessTouchDown(e, m_ThumbEllipse)) return false;
            _valueOnDragStart = Value;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_TouchMove(object sender, TouchEventArgs e)
        {
            UpdateView(e);
        }

        /// <summary>
        /// The tracker supplies the delta; moves it rejects are ignored and left unhandled.
        /// </summary>
        protected void UpdateView(TouchEventArgs e)
        {
            if (m_container == null) return;
            if (InputValid != InputValidity.Enabled) return;

            Vector vector;
            if (!_touchDragTracker.ProcessTouchMove(e, out vector))
            {
                return;
            }
            AdjustValueByDelta(vector);
            e.Handled = true;
        }

        private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
        {
            PrintPlugin(e);
        }

        /// <summary>
        /// Touch release. With input disabled it still clears IsPressed so the pressed state cannot
        /// stick. The tracker reports whether the release completes a double tap.
        /// </summary>
        protected void PrintPlugin(TouchEventArgs e)
        {
            if (m_groupBox == null)
            {
                return;
            }
            if (InputValid != InputValidity.Enabled)
            {
                IsPressed = false;
                e.Handled = true;
                return;
            }

            bool isDoubleTap;
            if (!_touchDragTracker.ProcessTouchUp(e, out isDoubleTap))
            {
                return;
            }
            if (isDoubleTap)
            {
                PressOverlappedThumbs();
            }

            Mouse.Capture(null);
            _valueOnDragStart = InvalidValue;
            m_groupBox.RaiseLocationChangedEndEvent(this);
            IsPressed = false;
            e.Handled = true;
        }

        /// <summary>
        /// A press the thumb has already captured bubbles here with capture set and is ignored, so
        /// one press does not start two drags.
        /// </summary>
        private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured != null) return;
            if (DisconnectDomain(e))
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
            CopyToolbar(e);
        }

        private void m_container_TouchDown(object sender, TouchEventArgs e)
        {
            if (Mouse.Captured != null) return;
            if (BuildCondition(e))
            {
                Mouse.Capture(sender as EQThumbContainer);
            }
        }

        /// <summary>
        /// Touch moves are ignored while a pinch is running, so the fingers of a pinch do not also
        /// drag the thumb.
        /// </summary>
        private void m_container_TouchMove(object sender, TouchEventArgs e)
        {
            if (m_groupBox.inPinchMode)
            {
                return;
            }
            UpdateView(e);
        }

        private void m_container_TouchUp(object sender, TouchEventArgs e)
        {
            PrintPlugin(e);
        }
    }
}

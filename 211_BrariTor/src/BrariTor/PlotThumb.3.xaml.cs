/*
 * Places the enclosing EQThumbBox on an EQThumbContainer canvas according to a numeric Value, and
 * turns mouse, touch, wheel and pinch input back into that Value. Orientation picks the behaviour.
 * Vertical, Horizontal and Diagonal map Value to a Canvas position (UpdatePosition), and map a
 * dragged position back to Value (UpdateValueFromPosition). The Scale orientations change Value by
 * pinch or wheel, and the Drag orientations turn drag distance into Value and place the box from
 * DragLocation. Little works until Loaded, where FindVisualParents finds groupBox and container
 * and RegisterEventHandlers hooks their events; a drag then runs Begin, move and End steps that
 * share dragStartPoint, dragStartValue, isMouseDragging and IsPressed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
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
        /// <summary>
        /// Sentinel held by dragStartValue and currentValue while no drag is running;
        /// UpdateValueFromDrag compares dragStartValue against it to choose between the drag's
        /// starting value and the live Value.
        /// </summary>
        private const double InvalidValue = -1d;
        /// <summary>
        /// A pointer must move more than this many units on X or Y before a move counts as a drag,
        /// so a 1-unit jitter while pressing does nothing.
        /// </summary>
        private const int MouseMoveDeltaThreshold = 1;
        /// <summary>
        /// Set once in the constructor when the CustomThumbStyle resource exists; UpdateVisualState
        /// reads it to choose between ThumbColor and plain black for an unselected box.
        /// </summary>
        private readonly bool hasCustomThumbStyle;

        /// <summary>
        /// Pointer position when a mouse drag began, in the space GetMousePosition picks. In
        /// position mode that space is the thumb itself, which moves with the box, so later diffs
        /// act like per-move steps; in drag mode it is the container, so diffs are totals measured
        /// from the start.
        /// </summary>
        private Point dragStartPoint = new Point(0, 0);
        /// <summary>
        /// Nearest EQThumbContainer ancestor, set in FindVisualParents on Loaded and null before
        /// that; it supplies the sizes used for positioning and raises the manipulation, wheel and
        /// panner events.
        /// </summary>
        protected EQThumbContainer container;

        /// <summary>
        /// Starts at construction time, so the first button release is timed against that moment;
        /// EndMouseDrag overwrites it on every release.
        /// </summary>
        private long lastClickTimestamp = Stopwatch.GetTimestamp();
        /// <summary>
        /// True between BeginMouseDrag and EndMouseDrag; DoMouseMove ignores moves while it is
        /// false, and UpdatePosition leaves the box alone while it is true and the left button is
        /// down.
        /// </summary>
        private bool isMouseDragging;
        /// <summary>
        /// Working copy of the value last computed by the scale, drag or position code; a container
        /// size change resets it to InvalidValue.
        /// </summary>
        private double currentValue = InvalidValue;
        /// <summary>
        /// Value captured when a mouse or touch drag starts, so UpdateValueFromDrag can add the
        /// total drag distance to it instead of to a Value that is already moving.
        /// </summary>
        private double dragStartValue = InvalidValue;
        /// <summary>
        /// True for HorizontalScale and VerticalScale; recomputed whenever Orientation changes.
        /// </summary>
        private bool isScaleMode;
        /// <summary>
        /// Outermost EQThumbBox between this thumb and the container; its Canvas position is what
        /// every positioning method moves.
        /// </summary>
        protected EQThumbBox groupBox;
        /// <summary>
        /// True for HorizontalDrag and VerticalDrag; in this mode drags change Value, and
        /// DragLocation, not Value, decides where the box sits.
        /// </summary>
        private bool isDragMode;

        /// <summary>
        /// Built with GetTouchPoint, so touch positions are read in the same coordinate space that
        /// GetMousePosition uses for the mouse.
        /// </summary>
        private readonly TouchThumbDragTracker touchTracker;
        /// <summary>
        /// Cached |MaxValue - MinValue|, refreshed when either bound changes; a zero range makes
        /// every value and position conversion return early, avoiding division by zero.
        /// </summary>
        private double absRange;

        public PlotThumb()
        {
            // Must run first so that the named elements (firstFilter, rootData, versionHeader,
            // valuesSet) exist before the lines below touch them.
            this.InitializeComponent();

            this.touchTracker = new TouchThumbDragTracker(this.GetTouchPoint, null);

            // TryFindResource gives null when no resource has this key, and the "as" cast also
            // gives null when the resource is not a Style, so both cases keep the default style.
            var customStyle = this.TryFindResource("CustomThumbStyle") as Style;
            if (customStyle != null)
            {
                this.firstFilter.Style = customStyle;
                this.hasCustomThumbStyle = true;
            }

            this.Focusable = false;
            // Seeds the cached range and mode flags from the default property values (MinValue 0,
            // MaxValue 10 gives range 10), since the change callbacks fire only on later changes.
            this.UpdateAbsRange();
            this.UpdateScaleMode();
            this.UpdateDragMode();
        }

        /// <summary>
        /// Absolute threshold of 0.01 used before writing Value: going from 5.0 to 5.004 differs by
        /// 0.004 and is dropped, while 5.0 to 5.02 is written. With a range below 0.01 no input can
        /// ever change Value.
        /// </summary>
        private static bool IsSignificantChange(double first, double second)
        {
            return Math.Abs(first - second) >= 0.01;
        }

        #region Dependency Properties

        /// <summary>
        /// Read only in RegisterEventHandlers on Loaded, where true adds mouse and touch handlers
        /// on the whole container; setting it later does not add or remove them.
        /// </summary>
        public static readonly DependencyProperty PannerModeProperty =
            DependencyProperty.Register(nameof(PannerMode), typeof(bool), typeof(PlotThumb), new PropertyMetadata(false));

        /// <summary>
        /// Returns or Sets the value that indicates whether the thumb control is in manipulation mode.
        /// </summary>
        public bool PannerMode
        {
            get => (bool)this.GetValue(PannerModeProperty);
            set => this.SetValue(PannerModeProperty, value);
        }

        /// <summary>
        /// Brush given to the header text of an unselected box when a custom thumb style was found;
        /// each change reapplies the visual state.
        /// </summary>
        public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register(
            nameof(ThumbColor), typeof(Brush), typeof(PlotThumb), new PropertyMetadata(OnThumbColorPropertyChanged));

        public Brush ThumbColor
        {
            get => (Brush)this.GetValue(ThumbColorProperty);
            set => this.SetValue(ThumbColorProperty, value);
        }

        private static void OnThumbColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)source).UpdateVisualState();
        }

        /// <summary>
        /// Most input handlers do nothing unless this is Valid; EndTouchDrag still clears IsPressed
        /// when it is not.
        /// </summary>
        public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register(
            nameof(InputValid), typeof(InputValidity), typeof(PlotThumb),
            new FrameworkPropertyMetadata(InputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public InputValidity InputValid
        {
            get => (InputValidity)this.GetValue(InputValidProperty);
            set => this.SetValue(InputValidProperty, value);
        }

        public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register(
         nameof(OutputValid), typeof(OutputValidity), typeof(PlotThumb),
         new FrameworkPropertyMetadata(OutputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public InputValidity OutputValid
        {
            get => (InputValidity)this.GetValue(OutputValidProperty);
            set => this.SetValue(OutputValidProperty, (OutputValidity)value);
        }

        /// <summary>
        /// Changing the lower bound only refreshes the cached range; the box is not repositioned
        /// until something else calls UpdatePosition.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            nameof(MinValue), typeof(double), typeof(PlotThumb),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((PlotThumb)d).OnMinValueChanged()));

        private void OnMinValueChanged()
        {
            this.UpdateAbsRange();
        }

        public double MinValue
        {
            get => (double)this.GetValue(MinValueProperty);
            set => this.SetValue(MinValueProperty, value);
        }

        /// <summary>
        /// Defaults to 10; like MinValue, a change only refreshes the cached range and does not
        /// move the box.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            nameof(MaxValue), typeof(double), typeof(PlotThumb),
            new FrameworkPropertyMetadata(10d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((PlotThumb)d).OnMaxValueChanged()));

        private void OnMaxValueChanged()
        {
            this.UpdateAbsRange();
        }

        public double MaxValue
        {
            get => (double)this.GetValue(MaxValueProperty);
            set => this.SetValue(MaxValueProperty, value);
        }

        /// <summary>
        /// Horizontal margin kept free at both the left and right edges when MoveToDragLocation and
        /// HandleDrag limit the box's X position.
        /// </summary>
        public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register(
            nameof(LeftRightLimit), typeof(double), typeof(PlotThumb),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double LeftRightLimit
        {
            get => (double)this.GetValue(LeftRightLimitProperty);
            set => this.SetValue(LeftRightLimitProperty, value);
        }

        /// <summary>
        /// Each change copies the string into versionHeader.Content; the default "0" is not copied
        /// because the callback fires only on a change.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(PlotThumb),
            new FrameworkPropertyMetadata("0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((PlotThumb)d).OnTextChanged()));

        private void OnTextChanged()
        {
            this.versionHeader.Content = this.Text;
        }

        public string Text
        {
            get => (string)this.GetValue(TextProperty);
            set => this.SetValue(TextProperty, value);
        }

        /// <summary>
        /// Picks the mode, so a change first recomputes the scale and drag flags and then
        /// repositions, because UpdatePosition depends on those flags.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(ControlOrientation), typeof(PlotThumb),
            new FrameworkPropertyMetadata(
                (d, e) => ((PlotThumb)d).OnOrientationChanged()));

        private void OnOrientationChanged()
        {
            this.UpdateScaleMode();
            this.UpdateDragMode();
            this.UpdatePosition();
        }

        public ControlOrientation Orientation
        {
            get => (ControlOrientation)this.GetValue(OrientationProperty);
            set => this.SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// Pins the box vertically centred: MoveToDragLocation overrides the dragged Y, Horizontal
        /// positioning sets Top to the centre, and HandleDrag stops moving Y.
        /// </summary>
        public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register(
            nameof(VCenter), typeof(bool), typeof(PlotThumb),
            new FrameworkPropertyMetadata(false, OnVCenterChanged));

        private static void OnVCenterChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)source).UpdatePosition();
        }

        public bool VCenter
        {
            get => (bool)this.GetValue(VCenterProperty);
            set => this.SetValue(VCenterProperty, value);
        }

        /// <summary>
        /// Pins the box to the bottom; it has the same effects as VCenter, but with a bottom-based
        /// Top.
        /// </summary>
        public static readonly DependencyProperty VBottomProperty = DependencyProperty.Register(
            nameof(VBottom), typeof(bool), typeof(PlotThumb),
            new FrameworkPropertyMetadata(false, OnVBottomChanged));

        private static void OnVBottomChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)source).UpdatePosition();
        }

        public bool VBottom
        {
            get => (bool)this.GetValue(VBottomProperty);
            set => this.SetValue(VBottomProperty, value);
        }

        /// <summary>
        /// Pins the box to the container's right edge in Vertical positioning and in
        /// MoveToDragLocation, and stops HandleDrag from changing X.
        /// </summary>
        public static readonly DependencyProperty HRightProperty = DependencyProperty.Register(
            nameof(HRight), typeof(bool), typeof(PlotThumb),
            new FrameworkPropertyMetadata(false, OnHRightChanged));

        private static void OnHRightChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)source).UpdatePosition();
        }

        public bool HRight
        {
            get => (bool)this.GetValue(HRightProperty);
            set => this.SetValue(HRightProperty, value);
        }

        /// <summary>
        /// When positive, replaces the container's height (Vertical) or width (Horizontal) as the
        /// length of the track, and allows RequiredOffset to apply.
        /// </summary>
        public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register(
            nameof(AvailableSpace), typeof(double), typeof(PlotThumb),
            new FrameworkPropertyMetadata((double)0, OnAvailableSpaceChanged));

        private static void OnAvailableSpaceChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)source).UpdatePosition();
        }

        public double AvailableSpace
        {
            get => (double)this.GetValue(AvailableSpaceProperty);
            set => this.SetValue(AvailableSpaceProperty, value);
        }

        /// <summary>
        /// Shift added to Top (Vertical, Diagonal) or Left (Horizontal), but only when
        /// AvailableSpace is positive and the offset is non-zero.
        /// </summary>
        public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register(
            nameof(RequiredOffset), typeof(double), typeof(PlotThumb),
            new FrameworkPropertyMetadata((double)0, OnRequiredOffsetChanged));

        private static void OnRequiredOffsetChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)source).UpdatePosition();
        }

        public double RequiredOffset
        {
            get => (double)this.GetValue(RequiredOffsetProperty);
            set => this.SetValue(RequiredOffsetProperty, value);
        }

        /// <summary>
        /// Flips the mapping by using MaxValue - Value: with MaxValue 10 a Value of 3 is placed
        /// where 7 would be; UpdateValueFromPosition and UpdateValueFromDrag apply the same flip on
        /// the way back.
        /// </summary>
        public static readonly DependencyProperty InversedProperty = DependencyProperty.Register(
            nameof(Inversed), typeof(bool), typeof(PlotThumb),
            new FrameworkPropertyMetadata(false, OnInversedPropertyChanged));

        private static void OnInversedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)source).UpdatePosition();
        }

        public bool Inversed
        {
            get => (bool)this.GetValue(InversedProperty);
            set => this.SetValue(InversedProperty, value);
        }

        /// <summary>
        /// Reverses the pinch direction in HandleScaleManipulation: when true, pinching in lowers
        /// Value instead of raising it.
        /// </summary>
        public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register(
                    nameof(ScaleUp), typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false));

        public bool ScaleUp
        {
            get => (bool)this.GetValue(ScaleUpProperty);
            set => this.SetValue(ScaleUpProperty, value);
        }

        /// <summary>
        /// Two-way bound value; every change calls UpdatePosition, which returns early in the scale
        /// and drag modes, where Value does not decide the box's position.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(PlotThumb),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValuePropertyChanged));


        private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)source).UpdatePosition();
        }

        public double Value
        {
            get => (double)this.GetValue(ValueProperty);
            set => this.SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Two-way flag set by BeginMouseDrag and BeginTouchDrag and cleared by the matching End
        /// method, so bound views can show the pressed state.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
            nameof(IsPressed), typeof(bool), typeof(PlotThumb),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsPressed
        {
            get => (bool)this.GetValue(IsPressedProperty);
            set => this.SetValue(IsPressedProperty, value);
        }

        /// <summary>
        /// Target top-left point for the box in drag mode; each change calls MoveToDragLocation,
        /// which ignores it in other modes.
        /// </summary>
        public static readonly DependencyProperty DragLocationProperty = DependencyProperty.Register(
            nameof(DragLocation), typeof(Point), typeof(PlotThumb),
            new FrameworkPropertyMetadata(new Point(0, 0), (d, e) => ((PlotThumb)d).OnDragLocationChanged()));

        private void OnDragLocationChanged()
        {
            this.MoveToDragLocation();
        }

        public Point DragLocation
        {
            get => (Point)this.GetValue(DragLocationProperty);
            set => this.SetValue(DragLocationProperty, value);
        }

        /// <summary>
        /// Exposing a CLR accessor for the GroupMouseLeftButtonUpEvent.
        /// </summary>
        public event RoutedEventHandler GroupMouseLeftButtonUp
        {
            // Handlers attach through the routed event system, so they also receive the event
            // while it bubbles up from descendants.
            add => this.AddHandler(GroupMouseLeftButtonUpEvent, value);

            remove => this.RemoveHandler(GroupMouseLeftButtonUpEvent, value);
        }

        /// <summary>
        /// Routed event is used to raise GroupMouseLeftButtonUp event.
        /// This event is raised when a location change of the group box
        /// has ended.
        /// </summary>
        public static readonly RoutedEvent GroupMouseLeftButtonUpEvent =
            EventManager.RegisterRoutedEvent(
                nameof(GroupMouseLeftButtonUp),
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(PlotThumb));

        /// <summary>
        /// Raised from m_groupBox_LocationChangedEnd when a group box move ends and the source is
        /// not this thumb.
        /// </summary>
        private void RaiseGroupMouseLeftButtonUpEvent()
        {
            this.RaiseEvent(new RoutedEventArgs(GroupMouseLeftButtonUpEvent));
        }

        #endregion

        /// <summary>
        /// Gets the visual bounding parent.
        /// </summary>
        /// <value>The visual bounding parent.</value>
        private FrameworkElement VisualBoundingParent
        {
            // The element that receives Canvas.SetLeft and Canvas.SetTop; it is the group box, so
            // the thumb moves with its whole box.
            get => this.groupBox;
        }

        /// <summary>
        /// Gets the available height.
        /// </summary>
        /// <value>The container height.</value>
        private double AvailableHeight
        {
            get
            {
                // Zero before Loaded has found the container, so drag-location clamping before
                // then puts Y at 0 or a negative value.
                if (this.container == null)
                {
                    return 0;
                }

                // Example: Vertical with AvailableSpace 150 on a 200-high container gives 150; in
                // any other orientation, or with AvailableSpace 0, it gives 200.
                return this.Orientation == ControlOrientation.Vertical && this.AvailableSpace > 0 ? this.AvailableSpace : this.container.ActualHeight;
            }
        }

        /// <summary>
        /// Gets the available width.
        /// </summary>
        /// <value>The container width.</value>
        private double AvailableWidth
        {
            get
            {
                if (this.container == null)
                {
                    return 0;
                }

                // Same rule as AvailableHeight, but for Horizontal and the container's width.
                return this.Orientation == ControlOrientation.Horizontal && this.AvailableSpace > 0 ? this.AvailableSpace : this.container.ActualWidth;
            }
        }

        private double YOffset
        {
            get
            {
                // Diagonal shares the vertical offset, while XOffset ignores Diagonal, so a
                // Diagonal box is shifted on Y but not on X.
                if (this.Orientation == ControlOrientation.Vertical || this.Orientation == ControlOrientation.Diagonal)
                {
                    if (this.AvailableSpace > 0 && Math.Abs(this.RequiredOffset) > 0)
                    {
                        return this.RequiredOffset;
                    }
                }

                return 0;
            }
        }

        private double XOffset
        {
            get
            {
                if (this.Orientation == ControlOrientation.Horizontal && this.AvailableSpace > 0 && Math.Abs(this.RequiredOffset) > 0)
                {
                    return this.RequiredOffset;
                }

                return 0;
            }
        }

        /// <summary>
        /// Always non-negative because of the Math.Abs in UpdateAbsRange, so a MinValue above
        /// MaxValue still yields a usable range.
        /// </summary>
        private double AbsRange
        {
            get => this.absRange;
            set => this.absRange = value;
        }

        /// <summary>
        /// Gets a value indicating whether the manipulation of the thumb
        /// control instance shall be handled.
        /// This occurs if the thumb is in ManipulationMode
        /// and the group box is selected.
        /// </summary>
        private bool ShouldHandleManipulation
        {
            get
            {
                // Reads groupBox without a null check; its callers are container handlers, which
                // RegisterEventHandlers adds only after groupBox has been found.
                return this.isScaleMode && this.groupBox.Selected;
            }
        }

        #region Event Handling and Maintenance

        private void UpdateAbsRange()
        {
            // Example: MinValue -5 and MaxValue 5 give 10; equal bounds give 0, which turns off
            // the conversions.
            this.AbsRange = Math.Abs(this.MaxValue - this.MinValue);
        }

        private void UpdateScaleMode()
        {
            this.isScaleMode = this.Orientation == ControlOrientation.HorizontalScale
                                || this.Orientation == ControlOrientation.VerticalScale;
        }

        private void UpdateDragMode()
        {
            this.isDragMode = this.Orientation == ControlOrientation.HorizontalDrag
                              || this.Orientation == ControlOrientation.VerticalDrag;
        }

        /// <summary>
        /// Gives rootData a margin of -10, drawing it 10 units beyond each side of the control, and
        /// puts the margin back to 0 once either dimension is 0.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // no matter that's the previous or current size, the thumb is gone so just back to default size
            if (this.ActualHeight == 0 || this.ActualWidth == 0)
            {
                this.rootData.Margin = new Thickness(0);
                return;
            }

            this.rootData.Margin = new Thickness(-10);
        }

        /// <summary>
        /// Starts from the logical Parent and then climbs the visual tree. Each EQThumbBox met
        /// overwrites groupBox, so the last one below the container wins; the walk stops at the
        /// first EQThumbContainer, and if none is found, container stays null.
        /// </summary>
        private void FindVisualParents()
        {
            // Walk up the visual tree and look for a group box.
            for (var o = this.Parent; o != null; o = VisualTreeHelper.GetParent(o))
            {
                if (o is EQThumbBox x)
                {
                    this.groupBox = x;
                }

                if (o is EQThumbContainer thumbContainer)
                {
                    this.container = thumbContainer;
                    break;
                }
            }
        }

        /// <summary>
        /// Every event is unsubscribed before it is subscribed, so running Loaded again (for
        /// example after being re-added to the tree) does not attach a handler twice. Both groupBox
        /// and container are used without null checks, so FindVisualParents must have found them.
        /// </summary>
        private void RegisterEventHandlers()
        {
            this.groupBox.LocationChanged -= this.m_groupBox_LocationChanged;
            this.groupBox.LocationChanged += this.m_groupBox_LocationChanged;
            this.groupBox.LocationChangedEnd -= this.m_groupBox_LocationChangedEnd;
            this.groupBox.LocationChangedEnd += this.m_groupBox_LocationChangedEnd;
            this.groupBox.SelectionChanged -= this.m_groupBox_SelectionChanged;
            this.groupBox.SelectionChanged += this.m_groupBox_SelectionChanged;
            // Applies the selection state now that groupBox is known; the calls before Loaded
            // returned early.
            this.UpdateVisualState();

            // Manipulation event handler
            this.container.ManipulationStarting -= this.m_container_ManipulationStarting;
            this.container.ManipulationStarting += this.m_container_ManipulationStarting;
            this.container.ManipulationStarted -= this.m_container_ManipulationStarted;
            this.container.ManipulationStarted += this.m_container_ManipulationStarted;
            this.container.ManipulationCompleted -= this.m_container_ManipulationCompleted;
            this.container.ManipulationCompleted += this.m_container_ManipulationCompleted;
            this.container.ManipulationDelta -= this.m_container_ManipulationDelta;
            this.container.ManipulationDelta += this.m_container_ManipulationDelta;
            this.container.MouseWheel -= this.m_container_MouseWheel;
            this.container.MouseWheel += this.m_container_MouseWheel;
            this.container.SizeChanged -= this.m_container_SizeChanged;
            this.container.SizeChanged += this.m_container_SizeChanged;

            // In panner mode a press anywhere on the container, not only on the thumb, can start a
            // drag of this thumb.
            if (this.PannerMode)
            {
                this.container.TouchDown -= this.m_container_TouchDown;
                this.container.TouchDown += this.m_container_TouchDown;
                this.container.TouchUp -= this.m_container_TouchUp;
                this.container.TouchUp += this.m_container_TouchUp;
                this.container.TouchMove -= this.m_container_TouchMove;
                this.container.TouchMove += this.m_container_TouchMove;
                this.container.MouseDown -= this.m_container_MouseDown;
                this.container.MouseDown += this.m_container_MouseDown;
                this.container.MouseUp -= this.m_container_MouseUp;
                this.container.MouseUp += this.m_container_MouseUp;
                this.container.MouseMove -= this.m_container_MouseMove;
                this.container.MouseMove += this.m_container_MouseMove;
            }
        }

        #endregion

        /// <summary>
        /// Update the Z-order of the visual children of the EQContainer to ensure the
        /// selected control to be on top of the others
        /// when they overlap.
        /// </summary>
        private void BringToFront(FrameworkElement renderElement)
        {
            if (this.container == null)
            {
                return;
            }

            foreach (var control in this.container.Children.OfType<EQThumbBox>())
            {
                Panel.SetZIndex(control, 0);
            }

            // Set the Z-order of the selected control to 1.
            Panel.SetZIndex(renderElement, 1);
        }

        private Rect GetBoundsInContainer(FrameworkElement visualElement)
        {
            // TransformToAncestor needs the element to be a descendant of container; when it is
            // not, WPF throws an InvalidOperationException.
            var transform = visualElement.TransformToAncestor(this.container);
            var topLeft = transform.Transform(new Point(0, 0));
            var bottomRight = transform.Transform(new Point(visualElement.ActualWidth, visualElement.ActualHeight));

            // Rect built from two corners normalises itself, so the result is valid even if the
            // transform flips an axis.
            var rectangle = new Rect(topLeft, bottomRight);

            return rectangle;
        }
        
        /// <summary>
        /// Brings the first other thumb box that overlaps the own group box
        /// to the front of the other controls.
        /// </summary>
        private void BringOverlappingBoxToFront()
        {
            if (this.container == null || this.groupBox == null)
            {
                return;
            }

            // The cast in "from FrameworkElement" is applied to each child, so a child that is not
            // a FrameworkElement makes the query throw; the query is lazy, and the break below
            // stops it after the first match.
            var query = from FrameworkElement visualElement in this.container.Children
                        where this.IsOtherThumbBox(visualElement)
                        where this.IntersectsWithGroupBox(visualElement)
                        select visualElement;

            foreach (var element in query)
            {
                this.BringToFront(element);
                break;
            }
        }

        /// <summary>
        /// Returns true if the click completes a double click.
        /// </summary>
        private bool IsDoubleClick(long now)
        {
            // Converts the system double-click time, taken as milliseconds, to Stopwatch ticks.
            // Example: a Frequency of 10,000,000 and 500 ms give a window of 5,000,000 ticks;
            // multiplying before dividing keeps the integer result exact.
            return now - this.lastClickTimestamp < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000;
        }

        /// <summary>
        /// Returns true if the difference vector indicates that a dragging
        /// operation is really executed.
        /// </summary>
        /// <param name="diff">The two dimensional difference vector.</param>
        /// <returns>
        /// True if the dragging operation is really executed.
        /// </returns>
        private static bool IsDragging(Vector diff)
        {
            // Example: a diff of (1, 0.5) is not a drag, because neither part exceeds 1; (1.5, 0)
            // is a drag.
            return Math.Abs(diff.X) > MouseMoveDeltaThreshold || Math.Abs(diff.Y) > MouseMoveDeltaThreshold;
        }

        /// <summary>
        /// Returns the current mouse position in coordinates relative to the
        /// current drag area as an instance of the Point struct.
        /// </summary>
        /// <param name="e">The most recent mouse event.</param>
        /// <returns>
        /// Mouse position in the coordinates of the drag area.
        /// </returns>
        private Point GetMousePosition(MouseEventArgs e)
        {
            // Outside drag mode, positions are taken relative to this thumb; in drag mode they are
            // taken relative to the container, which stays still while the value changes.
            if (!this.isDragMode)
            {
                return e.GetPosition(this);
            }

            return e.GetPosition(this.container);
        }

        private TouchPoint GetTouchPoint(TouchEventArgs e)
        {
            // Mirrors GetMousePosition so that touchTracker reports diffs in the same space as
            // mouse drags.
            if (!this.isDragMode)
            {
                return e.GetTouchPoint(this);
            }

            return e.GetTouchPoint(this.container);
        }


        /// <summary>
        /// Changes the value according to a pinch scale manipulation.
        /// </summary>
        /// <param name="e">The ManipulationDelta event arguments.</param>
        private void HandleScaleManipulation(ManipulationDeltaEventArgs e)
        {
            // Requires scale mode and at least two manipulators; a one-finger manipulation never
            // changes Value here.
            if (!this.isScaleMode)
            {
                return;
            }

            if (e.Manipulators.Count() < 2)
            {
                return;
            }

            var range = this.AbsRange;

            if (range == 0)
            {
                return;
            }

            this.currentValue = this.Value;

            // Example: range 10 and Scale.X 0.9 (fingers moving together) give diff 1, so Value
            // rises by 1 unless ScaleUp; Scale.X 1.1 gives diff -1.
            var diff = (1 - e.DeltaManipulation.Scale.X) * range;

            if (this.ScaleUp)
            {
                this.currentValue -= diff;
            }
            else
            {
                this.currentValue += diff;
            }

            // The new value is passed to RangeLimit with MinValue and MaxValue as bounds before
            // the significance check.
            this.currentValue = this.currentValue.RangeLimit(this.MinValue, this.MaxValue);

            if (!IsSignificantChange(this.Value, this.currentValue))
            {
                return;
            }

            this.Value = this.currentValue;

            // The event is marked handled only when Value actually changed.
            e.Handled = true;
        }

        private void HandleMouseWheelScale(MouseWheelEventArgs e)
        {
            if (!this.isScaleMode)
            {
                return;
            }

            var range = this.AbsRange;

            if (range == 0)
            {
                return;
            }

            this.currentValue = this.Value;

            // Fixed step of one twentieth of the range per wheel event, whatever the size of
            // Delta: range 10 moves by 0.5, with the sign of Delta giving the direction.
            var diff = range / 20;

            if (e.Delta > 0)
            {
                this.currentValue += diff;
            }
            else
            {
                this.currentValue -= diff;
            }

            this.currentValue = this.currentValue.RangeLimit(this.MinValue, this.MaxValue);

            if (!IsSignificantChange(this.Value, this.currentValue))
            {
                return;
            }

            this.Value = this.currentValue;

            e.Handled = true;
        }

        /// <summary>
        /// Moves the group box to the drag location, kept within the container.
        /// </summary>
        private void MoveToDragLocation()
        {
            if (!this.isDragMode)
            {
                return;
            }

            if (this.groupBox == null)
            {
                return;
            }

            // Calculate the new location for the thumb so it fits in the container.
            var loc = this.DragLocation;

            var x = loc.X;

            // The upper limit is tested first. Example: AvailableWidth 300, box width 50 and
            // LeftRightLimit 10 keep X within 10 to 240; when the box is wider than the space, the
            // upper limit wins, even below LeftRightLimit.
            if (x > this.AvailableWidth - this.groupBox.ActualWidth - this.LeftRightLimit)
            {
                x = this.AvailableWidth - this.groupBox.ActualWidth - this.LeftRightLimit;
            }
            else if (x < this.LeftRightLimit)
            {
                x = this.LeftRightLimit;
            }

            var y = loc.Y;

            if (y > this.AvailableHeight - this.groupBox.ActualHeight)
            {
                y = this.AvailableHeight - this.groupBox.ActualHeight;
            }
            else if (y < 0)
            {
                y = 0;
            }

            // This is an else-if chain: VCenter beats VBottom, and HRight applies only when
            // neither vertical pin is set. HRight uses container.ActualWidth, not AvailableWidth.
            if (this.VCenter)
            {
                y = (this.AvailableHeight - this.groupBox.ActualHeight) / 2;
            }
            else if (this.VBottom)
            {
                y = this.AvailableHeight - this.groupBox.ActualHeight;
            }
            else if (this.HRight)
            {
                x = this.container.ActualWidth - this.groupBox.ActualWidth;
            }

            // When the element is not within the bounds of the
            // container control, its position is corrected.
            Canvas.SetTop(this.VisualBoundingParent, y);
            Canvas.SetLeft(this.VisualBoundingParent, x);

            // Tells listeners on the group box that its position was set in code.
            this.groupBox.RaisePositionChangedEvent();
        }

        /// <summary>
        /// Maps Value to a Canvas position in the three position orientations; the scale and drag
        /// modes return at once.
        /// </summary>
        private void UpdatePosition()
        {
            if (this.isScaleMode || this.isDragMode)
            {
                return;
            }

            if (this.container == null || this.groupBox == null)
            {
                return;
            }

            // If the left mouse button is pressed and the thumb is being dragged, return.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // While a mouse drag of this thumb or its box is running, the drag owns the
                // position, so listeners are told about the move but the box is not moved back.
                if (this.isMouseDragging || this.groupBox.MouseDragged)
                {
                    this.groupBox.RaisePositionChangedEvent();
                    return;
                }
            }

            if (this.groupBox.Visibility != Visibility.Visible)
            {
                return;
            }

            var range = this.AbsRange;

            if (range == 0)
            {
                return;
            }

            // Value is used as it stands, not offset by MinValue, so 0 maps to the start of the
            // track and the range's width to its end.
            var val = this.Value;

            if (this.Inversed)
            {
                val = this.MaxValue - val;
            }

            this.currentValue = val;

            switch (this.Orientation)
            {
                case ControlOrientation.Vertical:
                    {
                        // Higher values sit higher up. Example: AvailableHeight 200, box height
                        // 20, range 10 and val 2.5 give 180 - 2.5*180/10 = 135, plus YOffset.
                        var y = this.YOffset + (this.AvailableHeight - this.groupBox.ActualHeight) - (val * (this.AvailableHeight - this.groupBox.ActualHeight) / range);
                        Canvas.SetTop(this.VisualBoundingParent, y);

                        if (this.HRight)
                        {
                            // Reuses y to hold an X coordinate: the box's left edge is put at the
                            // container's right edge minus the box width.
                            y = this.container.ActualWidth - this.groupBox.ActualWidth;
                            Canvas.SetLeft(this.VisualBoundingParent, y);
                        }
                    }

                    break;

                case ControlOrientation.Horizontal:
                    {
                        // Example: AvailableWidth 300, box width 50, range 10 and val 4 give Left
                        // = 4*250/10 = 100, plus XOffset.
                        var x = this.XOffset + (val * (this.AvailableWidth - this.groupBox.ActualWidth) / range);
                        Canvas.SetLeft(this.VisualBoundingParent, x);

                        if (this.VCenter)
                        {
                            x = (this.container.ActualHeight - this.groupBox.ActualHeight) / 2;
                            Canvas.SetTop(this.VisualBoundingParent, x);
                        }
                        else if (this.VBottom)
                        {
                            // Puts the box's vertical midpoint on the container's bottom edge, so
                            // half the box lies below it.
                            x = this.container.ActualHeight - (this.groupBox.ActualHeight / 2);
                            Canvas.SetTop(this.VisualBoundingParent, x);
                        }
                    }

                    break;

                case ControlOrientation.Diagonal:
                    {
                        // Diagonal combines both formulas, so the box moves up and to the right as
                        // the value rises.
                        var y = this.YOffset + this.AvailableHeight - this.groupBox.ActualHeight - (val * (this.AvailableHeight - this.groupBox.ActualHeight) / range);
                        Canvas.SetTop(this.VisualBoundingParent, y);

                        var x = this.XOffset + (val * (this.AvailableWidth - this.groupBox.ActualWidth) / range);
                        Canvas.SetLeft(this.VisualBoundingParent, x);
                    }

                    break;
            }

            this.groupBox.RaisePositionChangedEvent();
        }

        /// <summary>
        ///     Calculates the value from the x- or y-coordinate.
        /// </summary>
        private void UpdateValueFromPosition()
        {
            if (this.isScaleMode || this.isDragMode)
            {
                return;
            }

            if (this.container == null || this.groupBox == null)
            {
                return;
            }

            if (this.groupBox.Visibility != Visibility.Visible)
            {
                return;
            }

            var range = this.AbsRange;
            if (range == 0)
            {
                return;
            }

            double val;
            var f = this.Orientation;
            switch (f)
            {
                case ControlOrientation.Vertical:
                case ControlOrientation.Diagonal:
                    {
                        var y = Canvas.GetTop(this.VisualBoundingParent);

                        // Reverse vector
                        val = range - (y * range / (this.AvailableHeight - this.groupBox.ActualHeight));
                    }

                    break;

                case ControlOrientation.Horizontal:
                    val = Canvas.GetLeft(this.VisualBoundingParent) * range / (this.AvailableWidth - this.groupBox.ActualWidth);
                    break;

                default:
                    // Any orientation other than the three handled throws; the scale and drag ones
                    // never get here because of the early return above.
                    throw new NotSupportedException();
            }

            if (this.Inversed)
            {
                // Undoes the same MaxValue-based flip that UpdatePosition applies.
                val = this.MaxValue - val;
            }

            val = val.RangeLimit(this.MinValue, this.MaxValue);

            if (!IsSignificantChange(this.Value, val))
            {
                return;
            }

            this.Value = val;
        }

        /// <summary>
        ///     Calculates and sets the value from the manipulation difference vector.
        /// </summary>
        private void UpdateValueFromDrag(Vector diff)
        {
            var range = this.AbsRange;
            if (range == 0 || this.groupBox == null)
            {
                return;
            }

            if (this.groupBox.Visibility != Visibility.Visible)
            {
                return;
            }

            double val;
            if (this.Orientation == ControlOrientation.VerticalDrag)
            {
                // VerticalDrag reads -diff.Y, so dragging upward raises the value; every other
                // orientation reads diff.X.
                val = -diff.Y / (this.AvailableHeight - this.groupBox.ActualHeight);
            }
            else
            {
                val = diff.X / (this.AvailableWidth - this.groupBox.ActualWidth);
            }

            // Example: AvailableWidth 300 and box width 50 give a 250-unit track; a 25-unit drag
            // is 0.1 of it, or 1.0 for range 10.
            var d = val * range;

            // The thumb control handles the inverted state of the value internally.
            double offset = this.dragStartValue;
            if (this.Inversed)
            {
                // The diff is measured from the drag start, so it is applied to dragStartValue;
                // only when no start was recorded is it applied to the live Value.
                if (offset != InvalidValue)
                {
                    d = offset - d;
                }
                else
                {
                    d = this.Value - d;
                }
            }
            else
            {
                if (offset != InvalidValue)
                {
                    d = offset + d;
                }
                else
                {
                    d = this.Value + d;
                }
            }

            // The candidate is passed to RangeLimit with MinValue and MaxValue as bounds before
            // the significance check.
            d = d.RangeLimit(this.MinValue, this.MaxValue);

            if (!IsSignificantChange(d, this.Value))
            {
                return;
            }

            this.Value = d;
            this.currentValue = d;
        }

        /// <summary>
        /// Receives pointer diffs from both mouse and touch. In drag mode it changes Value;
        /// otherwise it moves the box within its limits and raises LocationChanged, which reaches
        /// UpdateValueFromPosition.
        /// </summary>
        private void HandleDrag(Vector diff)
        {
            if (this.groupBox == null || this.container == null)
            {
                return;
            }

            // If the thumb control is in drag mode, the value is changed instead
            // of the position.
            if (this.isDragMode)
            {
                this.UpdateValueFromDrag(diff);
            }
            else
            {
                // X is left alone when the box is pinned right or the orientation is Diagonal; a
                // Diagonal drag therefore changes only Top, and EndMouseDrag's UpdatePosition
                // later brings Left in line.
                if (!this.HRight && this.Orientation != ControlOrientation.Diagonal)
                {
                    var x = Canvas.GetLeft(this.VisualBoundingParent) + diff.X;

                    // Example: XOffset 0, LeftRightLimit 10, AvailableWidth 300 and box width 50
                    // keep Left within 10 to 240.
                    if (x < this.XOffset + this.LeftRightLimit)
                    {
                        x = this.XOffset + this.LeftRightLimit;
                    }
                    else if (x > this.XOffset + this.AvailableWidth - this.groupBox.ActualWidth - this.LeftRightLimit)
                    {
                        x = this.XOffset + this.AvailableWidth - this.groupBox.ActualWidth - this.LeftRightLimit;
                    }

                    Canvas.SetLeft(this.VisualBoundingParent, x);
                }

                if (!this.VCenter && !this.VBottom)
                {
                    var y = Canvas.GetTop(this.VisualBoundingParent) + diff.Y;

                    // Keeps Top between YOffset and YOffset + AvailableHeight - box height, so the
                    // box stays inside the track.
                    if (y < this.YOffset)
                    {
                        y = this.YOffset;
                    }
                    else if (y > this.YOffset + this.AvailableHeight - this.groupBox.ActualHeight)
                    {
                        y = this.YOffset + this.AvailableHeight - this.groupBox.ActualHeight;
                    }

                    Canvas.SetTop(this.VisualBoundingParent, y);
                }

                this.groupBox.RaiseLocationChangedEvent();
            }
        }

        /// <summary>
        /// Changes the visual state of the control.
        /// </summary>
        private void UpdateVisualState()
        {
            // Not initialized yet.
            if (this.groupBox == null)
            {
                return;
            }

            if (this.groupBox.Selected)
            {
                this.versionHeader.Foreground = this.Foreground;
                this.valuesSet.Opacity = 1;
                this.BringToFront(this.VisualBoundingParent);
            }
            else
            {
                if (this.hasCustomThumbStyle)
                {
                    this.versionHeader.Foreground = this.ThumbColor;
                }
                else
                {
                    //Fallback if no brush is defined for the thumb.
                    this.versionHeader.Foreground = Brushes.Black;
                }
             
                this.valuesSet.Opacity = .0;
            }
        }

        #region Event Handler

        /// <summary>
        /// The order matters: the parents must be found before handlers can be attached to them,
        /// and positioning needs both. UpdatePosition and MoveToDragLocation each return early in
        /// the modes they do not serve, so calling both is harmless.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.FindVisualParents();
            this.RegisterEventHandlers();
            this.UpdatePosition();
            this.MoveToDragLocation();
        }

        /// <summary>
        /// Handles the SelectionChanged event of the EQGroupBox control.
        /// </summary>
        private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateVisualState();
        }
        #endregion Event Handler


        /// <summary>
        /// Occurs when the mouse wheel is rotated.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The MouseWheel event data.</param>
        private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.InputValid != InputValidity.Valid)
            {
                return;
            }

            if (this.ShouldHandleManipulation)
            {
                this.HandleMouseWheelScale(e);
            }
        }
        
        /// <summary>
        /// Occurs when the input for a manipulation is registered.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The ManipulationStarting event data.</param>
        private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (this.InputValid != InputValidity.Valid)
            {
                return;
            }

            // Turning off single touch means a manipulation starts only with two or more contacts;
            // the mode and container are set only when this thumb handles the pinch.
            e.IsSingleTouchEnabled = false;
            if (this.ShouldHandleManipulation)
            {
                e.Mode = ManipulationModes.Scale;
                e.ManipulationContainer = this.container;
                e.Handled = true;
            }
        }

        private void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Marks the box as pinching without checking input validity, so m_container_TouchMove
            // stops single-contact drags as soon as any manipulation starts.
            this.groupBox.inPinchMode = true;
        }

        /// <summary>
        /// Reports changes and the current status to an ongoing manipulation.
        /// </summary>
        private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (this.InputValid != InputValidity.Valid)
            {
                return;
            }

            if (this.ShouldHandleManipulation)
            {
                this.HandleScaleManipulation(e);
            }
        }

        /// <summary>
        /// Occurs when the manipulation of the input device has completed.
        /// </summary>
        private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // The flag is cleared before the validity check, so an invalid state cannot leave the
            // box stuck in pinch mode.
            this.groupBox.inPinchMode = false;
            if (this.InputValid != InputValidity.Valid)
            {
                return;
            }

            // Make sure the event is only handled for this control instance.
            if (this.ShouldHandleManipulation)
            {
                // Releases any mouse capture taken when a touch drag began, so later pointer input
                // goes back to ordinary hit testing.
                Mouse.Capture(null);
                this.groupBox.inPinchMode = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the LocationChanged event of the EQGroupBox control.
        /// </summary>
        private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
        {
            // UpdateValueFromPosition returns early in the scale and drag modes, so there a
            // location change does not alter Value.
            this.UpdateValueFromPosition();
        }

        /// <summary>
        /// Handles the LocationChangedEnd event of the EQGroupBox control.
        /// </summary>
        private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
        {
            // Do not reraise the event if it is the origin EQGroupBox
            // instance (this indicates we are synchronizing two controls)
            if (e.Source != this)
            {
                // The event is re-raised only when its source is not this thumb; EndMouseDrag and
                // EndTouchDrag pass this thumb to RaiseLocationChangedEndEvent.
                this.RaiseGroupMouseLeftButtonUpEvent();
            }
        }

        /// <summary>
        /// Handles the SizeChanged event of EQContainer control.
        /// </summary>
        private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The pixel-to-value mapping depends on the container size, so the box is placed again
            // from the current Value.
            this.currentValue = InvalidValue;
            this.UpdatePosition();
        }

        #region Mouse Input Event Handling

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the ThumbControl control.
        /// </summary>
        private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.BeginMouseDrag(e))
            {
                // Capturing rootData keeps move events coming even when the pointer leaves the
                // thumb; DoMouseMove proceeds only when the captured element is the move event's
                // sender.
                Mouse.Capture(this.rootData);
            }
        }

        /// <summary>
        /// Manages the start of a mouse drag operation.
        /// </summary>
        /// <param name="args">The mouse event.</param>
        protected bool BeginMouseDrag(MouseButtonEventArgs args)
        {
            if (this.InputValid != InputValidity.Valid)
            {
                return false;
            }

            if (this.groupBox == null || this.container == null)
            {
                return false;
            }

            this.dragStartPoint = this.GetMousePosition(args);
            this.dragStartValue = this.Value;
            this.groupBox.MouseDragged = true;
            this.isMouseDragging = true;
            this.IsPressed = true;
            return true;
        }

        /// <summary>
        /// Handles the MouseMove event of the thumb control.
        /// </summary>
        private void ThumbControl_MouseMove(object sender, MouseEventArgs e)
        {
            this.DoMouseMove(sender, e);
        }

        /// <summary>
        /// Manages mouse drag operations.
        /// </summary>
        /// <param name="sender">The mouse event sender.</param>
        /// <param name="e">The mouse event.</param>
        protected void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (this.InputValid != InputValidity.Valid)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            if (!this.isMouseDragging)
            {
                return;
            }

            // Diff from the press point, in the coordinate space explained at dragStartPoint.
            var diff = this.GetMousePosition(e) - this.dragStartPoint;

            if (!IsDragging(diff))
            {
                return;
            }

            // Ignores moves raised by an element other than the one holding capture, so the thumb
            // handlers and the panner handlers on the container do not both apply the same move.
            if (!Equals(Mouse.Captured, sender))
            {
                return;
            }

            this.HandleDrag(diff);
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the thumb control.
        /// </summary>
        private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.EndMouseDrag(e);
        }

        /// <summary>
        /// Manages mouse button release events potentially indicating a double click event or an end of a mouse drag.
        /// </summary>
        /// <param name="args">The mouse event as an instance of the MouseButtonEventArgs class.</param>
        protected void EndMouseDrag(MouseButtonEventArgs args)
        {
            if (this.InputValid != InputValidity.Valid)
            {
                return;
            }

            if (this.groupBox == null)
            {
                return;
            }

            this.groupBox.MouseDragged = false;
            this.isMouseDragging = false;
            // Clears the drag flags before UpdatePosition below, because UpdatePosition skips
            // repositioning while isMouseDragging is set.
            Mouse.Capture(null);

            // Double clicks are detected with our own mechanism.
            var now = Stopwatch.GetTimestamp();
            if (this.IsDoubleClick(now))
            {
                this.BringOverlappingBoxToFront();
            }

            // The timestamp is updated even after a double click, so a third release inside the
            // window counts as another double click.
            this.lastClickTimestamp = now;
            // Snaps the box to the spot that matches the final Value, which also corrects the axes
            // a drag did not move.
            this.UpdatePosition();
            this.groupBox.RaiseLocationChangedEndEvent(this);
            this.dragStartValue = InvalidValue;
            this.IsPressed = false;
        }
        #endregion

        #region Touch Event Handling

        /// <summary>
        /// Handles the TouchDown event of the ThumbControl control.
        /// </summary>
        private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (this.BeginTouchDrag(e))
            {
                Mouse.Capture(this.rootData);
            }

            // Touch is always marked handled, so a touch on the thumb does not reach outer
            // handlers, even when no drag starts.
            e.Handled = true;
        }

        /// <summary>
        /// Manages the start of a touch drag and resize operation.
        /// </summary>
        /// <param name="args">The touch event.</param>
        protected bool BeginTouchDrag(TouchEventArgs args)
        {
            if (this.container == null)
            {
                return false;
            }

            if (this.InputValid != InputValidity.Valid)
            {
                return false;
            }

            var isFirstTouch = this.touchTracker.ProcessTouchDown(args, this.rootData);

            if (!isFirstTouch)
            {
                return false;
            }

            this.dragStartValue = this.Value;
            this.IsPressed = true;
            return true;
        }

        /// <summary>
        /// Handles the TouchMove event of the thumb control.
        /// </summary>
        private void ThumbControl_TouchMove(object sender, TouchEventArgs e)
        {
            this.HandleTouchMove(e);
        }

        /// <summary>
        /// Manages all touch move and resize operations.
        /// </summary>
        /// <param name="args">The touch event arguments.</param>
        protected void HandleTouchMove(TouchEventArgs args)
        {
            if (this.container == null)
            {
                return;
            }

            if (this.InputValid != InputValidity.Valid)
            {
                return;
            }

            var diff = default(Vector);
            // touchTracker supplies the diff and a success flag; when it reports failure, the move
            // is dropped.
            var success = this.touchTracker.ProcessTouchMove(args, out diff);

            if (!success)
            {
                return;
            }

            this.HandleDrag(diff);
            args.Handled = true;
        }

        /// <summary>
        /// Handles the TouchUp event of the thumb control.
        /// </summary>
        private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
        {
            this.EndTouchDrag(e);
        }

        /// <summary>
        /// Manages the end of a touch drag and resize operation.
        /// </summary>
        /// <param name="args">The touch event.</param>
        protected void EndTouchDrag(TouchEventArgs args)
        {
            // Not initialized yet.
            if (this.groupBox == null)
            {
                return;
            }

            // When input is invalid, the pressed state is still cleared, so IsPressed does not
            // stay true.
            if (this.InputValid != InputValidity.Valid)
            {
                this.IsPressed = false;
                args.Handled = true;
                return;
            }

            var isDoubleTouch = false;
            // touchTracker reports whether this release ends the tracked touch and whether it
            // completes a double touch.
            var success = this.touchTracker.ProcessTouchUp(args, out isDoubleTouch);

            if (!success)
            {
                return;
            }

            if (isDoubleTouch)
            {
                this.BringOverlappingBoxToFront();
            }

            Mouse.Capture(null);
            this.dragStartValue = InvalidValue;
            this.groupBox.RaiseLocationChangedEndEvent(this);
            this.IsPressed = false;
            args.Handled = true;
        }
        #endregion

        #region pan control events
        #region MouseMove
        private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Returns when any element already holds mouse capture, so this container handler does
            // not start a second drag on top of one already running.
            if (Mouse.Captured != null)
            {
                return;
            }

            if (this.BeginMouseDrag(e))
            {
                // Captures the container, which raises the following moves, so DoMouseMove's
                // captured-sender check passes for m_container_MouseMove.
                Mouse.Capture(sender as EQThumbContainer);
            }
        }

        private void m_container_MouseMove(object sender, MouseEventArgs e)
        {
            this.DoMouseMove(sender, e);
        }
        #endregion
        private void m_container_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.EndMouseDrag(e);
        }
        #endregion
        #region TouchMove
        private void m_container_TouchDown(object sender, TouchEventArgs e)
        {
            if (Mouse.Captured != null)
            {
                return;
            }

            if (this.BeginTouchDrag(e))
            {
                Mouse.Capture(sender as EQThumbContainer);
            }
        }

        private void m_container_TouchMove(object sender, TouchEventArgs e)
        {
            // Single-contact dragging stops while a pinch is running, so the two gestures do not
            // both change the thumb.
            if (this.groupBox.inPinchMode)
            {
                return;
            }
            this.HandleTouchMove(e);
        }

        private void m_container_TouchUp(object sender, TouchEventArgs e)
        {
            this.EndTouchDrag(e);
        }
        #endregion

        /// <summary>
        /// Determines whether the visual element given is an EQThumbBox
        /// and is not the EQThumbBox the thumb belongs to.
        /// </summary>
        /// <param name="visualElement">The visual element to investigate.</param>
        /// <returns>True if the visual element is another EQThumbBox, otherwise false.</returns>
        private bool IsOtherThumbBox(FrameworkElement visualElement)
        {
            // Excludes this thumb's own box, so BringOverlappingBoxToFront picks a different box.
            return visualElement is EQThumbBox && visualElement != this.groupBox;
        }

        /// <summary>
        /// Determines whether a child element of the CanvasChild type
        /// intersects with the EQThumbBox.
        /// </summary>
        /// <param name="visualElement">The visual element.</param>
        /// <returns>True if the element intersects with the EQThumbBox, otherwise false.</returns>
        private bool IntersectsWithGroupBox(FrameworkElement visualElement)
        {
            // Both rectangles are in container coordinates, so they can be compared directly; both
            // elements must be descendants of the container.
            Rect selfRect = this.GetBoundsInContainer(visualElement);
            Rect boxRect = this.GetBoundsInContainer(this.groupBox);

            return selfRect.IntersectsWith(boxRect);
        }
    }
}

/*
 * Places a thumb box on its parent canvas container according to a numeric Value, and turns mouse,
 * touch, pinch and wheel input back into Value. On Loaded, the control walks up the tree to find
 * the enclosing EQThumbBox and EQThumbContainer and subscribes to their events. Most methods
 * depend on those two references and return early while they are null. Orientation selects one of
 * three behaviours. Positional orientations (Vertical, Horizontal, Diagonal) map Value to
 * Canvas.Top and Canvas.Left and back. Scale orientations change Value by two-finger pinch or the
 * mouse wheel. Drag orientations add the pointer offset to the Value captured at press time. Moves
 * only take effect after BeginMouseDrag or BeginTouchDrag, and the matching End method clears the
 * press state.
 */
#region using

using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Helper;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.UtilsLib.Ranges;

#endregion

namespace PRIRORA.BrariTor
{
    partial class PackageLayoutActivityQueue
    {
        #region Const

        /// <summary>
        /// Sentinel meaning "nothing recorded" for lastValue and pressStartValue. UpdateDragValue
        /// tests it by exact equality.
        /// </summary>
        private const double InvalidValue = -1;

        /// <summary>
        /// Distance in device-independent units that a mouse drag must exceed on either axis before
        /// the thumb moves. A delta of exactly 1 does not count.
        /// </summary>
        private const int MouseMoveDeltaThreshold = 1;

        #endregion

        #region Variables

        /// <summary>
        /// Set only in the constructor, when the optional style resource is found.
        /// UpdateSelectionVisuals then colours unselected label text with ThumbColor instead of
        /// black.
        /// </summary>
        private readonly bool hasCustomThumbStyle;

        /// <summary>
        /// Nearest EQThumbContainer ancestor, found by FindParents. It stays null until the first
        /// Loaded, which is why so many methods check it.
        /// </summary>
        protected WpfCustomControls.EQThumbContainer thumbContainer;
        /// <summary>
        /// The element whose Canvas position is written. FindParents overwrites it at each
        /// EQThumbBox it passes, so it ends as the box nearest the container.
        /// </summary>
        protected WpfCustomControls.EQThumbBox thumbBox;
        /// <summary>
        /// True between BeginMouseDrag and EndMouseDrag. DoMouseMove ignores moves without it, and
        /// UpdateThumbPosition will not reposition while it is set and the left button is down.
        /// </summary>
        private bool isMouseDown;
        /// <summary>
        /// Recomputed from Orientation in the constructor and OnOrientationChanged. Scale and drag
        /// orientations are different enum values, so at most one of these two flags is true.
        /// </summary>
        private bool isScaleMode; // true means in scale mode
        private bool isDragMode; // true means in drag mode

        /// <summary>
        /// Decides whether a touch down, move or up counts as part of a drag. It reports the
        /// movement delta and whether a release was a double tap.
        /// </summary>
        private readonly WpfCustomControls.PlotManipulation.TouchThumbDragTracker touchDragTracker;

        /// <summary>
        /// Pointer position at press time, in the coordinate space chosen by GetMousePosition.
        /// DoMouseMove subtracts it from each new position.
        /// </summary>
        private Point mouseDownPosition = new Point(0, 0);
        /// <summary>
        /// Cached |MaxValue - MinValue|. Every mapping method returns early when it is zero, so no
        /// division by a zero range occurs.
        /// </summary>
        private double absoluteRange;
        /// <summary>
        /// Stopwatch ticks of the previous mouse release. It starts at construction time, so a
        /// first release soon after creation can already count as a double click.
        /// </summary>
        private long lastMouseUpTimestamp = Stopwatch.GetTimestamp();

        /// <summary>
        /// Working value for the scale and wheel handlers, and the last value mapped to or from a
        /// position. A container resize resets it to InvalidValue.
        /// </summary>
        private double lastValue = InvalidValue;
        /// <summary>
        /// Value at the moment a press began. UpdateDragValue adds the whole drag offset to it, so
        /// the result depends on total displacement rather than on accumulated steps. Releases
        /// reset it.
        /// </summary>
        private double pressStartValue = InvalidValue;

        #endregion

        #region Constructor.

        public PackageLayoutActivityQueue()
        {
            // Must run first, because thumbControl, hitEllipse and textLabel used below come from
            // the markup.
            this.InitializeComponent();

            // GetTouchPoint makes touch positions use the same coordinate space as mouse
            // positions: the container in drag mode, this control otherwise.
            touchDragTracker = new WpfCustomControls.PlotManipulation.TouchThumbDragTracker(GetTouchPoint, null);

            // TryFindResource searches this element, its ancestors and the application. When the
            // key is missing, the pattern fails and the default style stays.
            if (this.TryFindResource("CustomThumbStyle") is Style style)
            {
                thumbControl.Style = style;
                hasCustomThumbStyle = true;
            }

            this.Focusable = false;

            // Default property values raise no change callbacks, so the cached range and the mode
            // flags must be computed here. With the defaults 0 and 10 the range is 10.
            UpdateAbsRange();
            UpdateScaleMode();
            UpdateDragMode();
        }

        #endregion

        #region PannerMode

        /// <summary>
        /// Read only in AttachParentEvents. A change takes effect on the next Loaded.
        /// </summary>
        public bool PannerMode { get => (bool)this.GetValue(PannerModeProperty); set { this.SetValue(PannerModeProperty, value); } }
        public static readonly DependencyProperty PannerModeProperty = DependencyProperty.Register("PannerMode", typeof(bool),
                                                        typeof(PackageLayoutActivityQueue), new PropertyMetadata(false));

        #endregion

        #region ThumbColor

        /// <summary>
        /// Label foreground for an unselected box when a custom thumb style exists. A change
        /// reapplies the selection visuals.
        /// </summary>
        public Brush ThumbColor
        {
            get { return (Brush)GetValue(ThumbColorProperty); }
            set { SetValue(ThumbColorProperty, value); }
        }


        public static readonly DependencyProperty ThumbColorProperty =
            DependencyProperty.Register("ThumbColor", typeof(Brush),
                typeof(PackageLayoutActivityQueue),
                    new PropertyMetadata(OnThumbColorPropertyChanged));

        private static void OnThumbColorPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            ((PackageLayoutActivityQueue)source).UpdateSelectionVisuals();
        }
        #endregion

        #region InputValid

        /// <summary>
        /// Every input handler returns early unless this equals InputValidity.InputValid. It binds
        /// two-way by default.
        /// </summary>
        public InputValidity InputValid
        {
            get { return (InputValidity)this.GetValue(InputValidProperty); }
            set
            {
                this.SetValue(InputValidProperty, value);
            }
        }
        public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register(
            "InputValid",
            typeof(InputValidity),
            typeof(PackageLayoutActivityQueue),
            new FrameworkPropertyMetadata(InputValidity.InputValid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        #endregion

        #region OutputValid

        public InputValidity OutputValid
        {
            get { return (InputValidity)this.GetValue(OutputValidProperty); }
            set
            {
                this.SetValue(OutputValidProperty, (OutputValidity)value);
            }
        }
        public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register(
            "OutputValid",
            typeof(OutputValidity),
            typeof(PackageLayoutActivityQueue),
            new FrameworkPropertyMetadata(OutputValidity.OutputValid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        #endregion

        #region MinValue

        /// <summary>
        /// A change only recomputes AbsRange. Value is neither clamped nor repositioned here.
        /// </summary>
        public double MinValue { get => (double)this.GetValue(MinValueProperty); set { this.SetValue(MinValueProperty, value); } }
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata(0.0,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (source, e) => ((PackageLayoutActivityQueue)source).OnMinValueChanged()));

        private void OnMinValueChanged()
        {
            UpdateAbsRange();
        }
        #endregion

        #region MaxValue

        /// <summary>
        /// Defaults to 10. Like MinValue, a change only recomputes AbsRange.
        /// </summary>
        public double MaxValue { get => (double)this.GetValue(MaxValueProperty); set { this.SetValue(MaxValueProperty, value); } }
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata(10.0,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (source, e) => ((PackageLayoutActivityQueue)source).OnMaxValueChanged()));

        private void OnMaxValueChanged()
        {
            UpdateAbsRange();
        }
        #endregion

        #region LeftRightLimit

        /// <summary>
        /// Margin kept clear at both horizontal ends when MoveThumb and UpdateDragLocation clamp
        /// the box. UpdateThumbPosition does not use it.
        /// </summary>
        public double LeftRightLimit
        {
            get { return (double)this.GetValue(LeftRightLimitProperty); }
            set
            {
                this.SetValue(LeftRightLimitProperty, value);
            }
        }
        public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register(
            "LeftRightLimit",
            typeof(double),
            typeof(PackageLayoutActivityQueue),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        #endregion

        #region Text

        /// <summary>
        /// Copied into textLabel whenever it changes. Setting the same value again raises no
        /// callback.
        /// </summary>
        public string Text { get => (string)this.GetValue(TextProperty); set { this.SetValue(TextProperty, value); } }
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata("0",
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (source, e) => ((PackageLayoutActivityQueue)source).OnTextChanged()));

        private void OnTextChanged()
        {
            textLabel.Content = Text;
        }
        #endregion

        #region Orientation

        /// <summary>
        /// Both mode flags are recomputed before repositioning, because UpdateThumbPosition returns
        /// early in scale or drag mode.
        /// </summary>
        public ControlOrientation Orientation { get => (ControlOrientation)this.GetValue(OrientationProperty); set { this.SetValue(OrientationProperty, value); } }
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(ControlOrientation),
            typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata((source, e) => ((PackageLayoutActivityQueue)source).OnOrientationChanged()));

        private void OnOrientationChanged()
        {
            UpdateScaleMode();
            UpdateDragMode();
            UpdateThumbPosition();
        }
        #endregion

        #region VCenter

        /// <summary>
        /// Pins the box vertically in the middle. UpdateThumbPosition honours it only for
        /// Horizontal. UpdateDragLocation gives it priority over VBottom and HRight. MoveThumb
        /// skips vertical movement while it is set.
        /// </summary>
        public bool VCenter { get => (bool)this.GetValue(VCenterProperty); set { this.SetValue(VCenterProperty, value); } }
        public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register("VCenter", typeof(bool),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata(false,
                  new PropertyChangedCallback(OnVCenterChanged)));

        private static void OnVCenterChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PackageLayoutActivityQueue)source).UpdateThumbPosition();
        }
        #endregion

        #region VBottom

        /// <summary>
        /// Pins the box to the bottom. UpdateThumbPosition honours it only for Horizontal and only
        /// when VCenter is off. MoveThumb skips vertical movement while it is set.
        /// </summary>
        public bool VBottom { get => (bool)this.GetValue(VBottomProperty); set { this.SetValue(VBottomProperty, value); } }
        public static readonly DependencyProperty VBottomProperty = DependencyProperty.Register("VBottom", typeof(bool), typeof(PackageLayoutActivityQueue),
        new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnVBottomChanged)));

        private static void OnVBottomChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PackageLayoutActivityQueue)source).UpdateThumbPosition();
        }
        #endregion

        #region HRight

        /// <summary>
        /// Pins the box to the container's right edge. UpdateThumbPosition honours it only for
        /// Vertical. UpdateDragLocation honours it only when VCenter and VBottom are off. MoveThumb
        /// then skips horizontal movement.
        /// </summary>
        public bool HRight { get => (bool)this.GetValue(HRightProperty); set { this.SetValue(HRightProperty, value); } }
        public static readonly DependencyProperty HRightProperty = DependencyProperty.Register("HRight", typeof(bool),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata(false,
                new PropertyChangedCallback(OnHRightChanged)));

        private static void OnHRightChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PackageLayoutActivityQueue)source).UpdateThumbPosition();
        }
        #endregion

        #region AvailableSpace

        /// <summary>
        /// When positive, replaces the container's actual height (Vertical) or width (Horizontal)
        /// as the travel length. It also enables RequiredOffset.
        /// </summary>
        public double AvailableSpace { get => (double)this.GetValue(AvailableSpaceProperty); set { this.SetValue(AvailableSpaceProperty, value); } }
        public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register("AvailableSpace", typeof(double),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata(0.0,
                new PropertyChangedCallback(OnAvailableSpaceChanged)));

        private static void OnAvailableSpaceChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PackageLayoutActivityQueue)source).UpdateThumbPosition();
        }
        #endregion

        #region RequiredOffset

        /// <summary>
        /// Shift added to computed positions, applied only while AvailableSpace is positive (see
        /// XOffset and YOffset).
        /// </summary>
        public double RequiredOffset { get => (double)this.GetValue(RequiredOffsetProperty); set { this.SetValue(RequiredOffsetProperty, value); } }
        public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register("RequiredOffset", typeof(double),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata(0.0,
                new PropertyChangedCallback(OnRequiredOffsetChanged)));

        private static void OnRequiredOffsetChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PackageLayoutActivityQueue)source).UpdateThumbPosition();
        }
        #endregion

        #region Inversed

        /// <summary>
        /// Mirrors the value as MaxValue - value before mapping it to a position and after mapping
        /// a position back. In drag mode the offset is subtracted instead of added.
        /// </summary>
        public bool Inversed { get => (bool)this.GetValue(InversedProperty); set { this.SetValue(InversedProperty, value); } }
        public static readonly DependencyProperty InversedProperty = DependencyProperty.Register("Inversed", typeof(bool),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata(false,
                new PropertyChangedCallback(OnInversedPropertyChanged)));

        private static void OnInversedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PackageLayoutActivityQueue)source).UpdateThumbPosition();
        }
        #endregion

        #region ScaleUp

        /// <summary>
        /// Flips the pinch direction. With range 10 and a pinch scale of 1.05, the delta is -0.5.
        /// By default Value then drops by 0.5; with ScaleUp it rises by 0.5.
        /// </summary>
        public bool ScaleUp { get => (bool)this.GetValue(ScaleUpProperty); set { this.SetValue(ScaleUpProperty, value); } }
        public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register("ScaleUp", typeof(bool),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata(false));

        #endregion

        #region Value

        /// <summary>
        /// Every change repositions the box through UpdateThumbPosition. UpdateValueFromPosition
        /// writes back only changes of at least 0.01.
        /// </summary>
        public double Value { get => (double)this.GetValue(ValueProperty); set { this.SetValue(ValueProperty, value); } }
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata(0.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnValuePropertyChanged)));

        private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PackageLayoutActivityQueue)source).UpdateThumbPosition();
        }
        #endregion

        #region IsPressed

        /// <summary>
        /// True from the start of a mouse or touch press until it ends. It binds two-way by
        /// default.
        /// </summary>
        public bool IsPressed { get => (bool)this.GetValue(IsPressedProperty); set { this.SetValue(IsPressedProperty, value); } }
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata(false,
                  FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        #endregion

        #region DragLocation

        /// <summary>
        /// Requested top-left of the box, used only in drag orientations. UpdateDragLocation clamps
        /// it into the container before applying it.
        /// </summary>
        public Point DragLocation { get => (Point)this.GetValue(DragLocationProperty); set { this.SetValue(DragLocationProperty, value); } }
        public static readonly DependencyProperty DragLocationProperty = DependencyProperty.Register("DragLocation", typeof(Point),
                                                        typeof(PackageLayoutActivityQueue), new FrameworkPropertyMetadata(new Point(0, 0),
        (source, e) => ((PackageLayoutActivityQueue)source).OnDragLocationChanged()));

        private void OnDragLocationChanged()
        {
            UpdateDragLocation();
        }
        #endregion

        #region GroupMouseLeftButtonUpEvent

        /// <summary>
        /// Bubbling event, re-raised when the box reports the end of a move whose routed source is
        /// not this control.
        /// </summary>
        public static readonly RoutedEvent GroupMouseLeftButtonUpEvent = EventManager.RegisterRoutedEvent(
          "GroupMouseLeftButtonUp", RoutingStrategy.Bubble,
           typeof(RoutedEventHandler), typeof(PackageLayoutActivityQueue));

        public event RoutedEventHandler GroupMouseLeftButtonUp
        {
            add { AddHandler(GroupMouseLeftButtonUpEvent, value); }
            remove { RemoveHandler(GroupMouseLeftButtonUpEvent, value); }
        }
        private void RaiseGroupMouseLeftButtonUp()
        {
            RaiseEvent(new RoutedEventArgs(GroupMouseLeftButtonUpEvent));
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Canvas.Left and Canvas.Top are written to the box, not to this control.
        /// </summary>
        private FrameworkElement VisualBoundingParent => thumbBox;

        /// <summary>
        /// Fixed absolute tolerance, independent of the range. For example, 5.000 and 5.009 count
        /// as equal, so changes smaller than 0.01 are dropped.
        /// </summary>
        private static bool IsDifferent(double first, double second)
        {
            return Math.Abs(first - second) >= 0.01;
        }

        /// <summary>
        /// Travel height. It is 0 before the container is found. AvailableSpace overrides the
        /// container height only for Vertical, so Diagonal always uses the container's height.
        /// </summary>
        private double AvailableHeight
        {
            get
            {
                if (thumbContainer is null)
                {
                    return 0;
                }

                return Orientation == ControlOrientation.Vertical && AvailableSpace > 0
                    ? AvailableSpace
                    : thumbContainer.ActualHeight;
            }
        }

        /// <summary>
        /// Travel width. AvailableSpace overrides the container width only for Horizontal.
        /// </summary>
        private double AvailableWidth
        {
            get
            {
                if (thumbContainer is null)
                {
                    return 0;
                }

                return Orientation == ControlOrientation.Horizontal && AvailableSpace > 0
                    ? AvailableSpace
                    : thumbContainer.ActualWidth;
            }
        }

        /// <summary>
        /// Applies to Vertical and Diagonal, while XOffset applies only to Horizontal. Diagonal
        /// therefore gets a vertical offset but no horizontal one.
        /// </summary>
        private double YOffset
        {
            get
            {
                if (Orientation == ControlOrientation.Vertical || Orientation == ControlOrientation.Diagonal)
                {
                    if (AvailableSpace > 0 && Math.Abs(RequiredOffset) > 0)
                    {
                        return RequiredOffset;
                    }
                }

                return 0;
            }
        }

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

        private double AbsRange { get => absoluteRange; set => absoluteRange = value; }

        /// <summary>
        /// Pinch and wheel act only in a scale orientation and only on a selected box.
        /// </summary>
        private bool ShouldHandleManipulation => isScaleMode && thumbBox.Selected;

        #endregion

        #region ConstFields

        /// <summary>
        /// Absolute difference, so the range is positive whichever bound is larger. For example,
        /// Min -12 and Max 12 give 24.
        /// </summary>
        private void UpdateAbsRange()
        {
            var absRange = Math.Abs(MaxValue - MinValue);
            AbsRange = absRange;
        }

        private void UpdateScaleMode()
        {
            var orientation = Orientation;
            isScaleMode = orientation == ControlOrientation.HorizontalScale ||
                                      orientation == ControlOrientation.VerticalScale;
        }

        private void UpdateDragMode()
        {
            var orientation = Orientation;
            isDragMode = orientation == ControlOrientation.HorizontalDrag ||
                                      orientation == ControlOrientation.VerticalDrag;
        }

        #endregion

        #region Event Handlers

        #region OnRenderSizeChanged event

        /// <summary>
        /// The -10 margin extends the hit ellipse 10 units beyond each edge of the control. When
        /// the control has zero width or height, the margin is reset to 0.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (this.ActualHeight == 0 || this.ActualWidth == 0)
            {
                hitEllipse.Margin = new Thickness(0);
            }
            else
            {
                hitEllipse.Margin = new Thickness(-10);
            }
        }

        #endregion

        #region UserControl_Loaded event

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers on a container found by an earlier Loaded are removed before searching again.
            if (thumbContainer != null)
            {
                thumbContainer.ManipulationStarting -= m_container_ManipulationStarting;
                thumbContainer.ManipulationStarted -= m_container_ManipulationStarted;
                thumbContainer.ManipulationCompleted -= m_container_ManipulationCompleted;
                thumbContainer.ManipulationDelta -= m_container_ManipulationDelta;
                thumbContainer.MouseWheel -= m_container_MouseWheel;
                thumbContainer.SizeChanged -= m_container_SizeChanged;
                thumbContainer.TouchDown -= m_container_TouchDown;
                thumbContainer.TouchUp -= m_container_TouchUp;
                thumbContainer.TouchMove -= m_container_TouchMove;
                thumbContainer.MouseDown -= m_container_MouseDown;
                thumbContainer.MouseUp -= m_container_MouseUp;
                thumbContainer.MouseMove -= m_container_MouseMove;
            }

            // Looks for the parent container.
            FindParents();

            // Dereferences thumbBox and thumbContainer without checks, so the control must sit
            // inside an EQThumbBox within an EQThumbContainer.
            AttachParentEvents();

            // Both are called because each returns early in the modes it does not handle: one
            // serves positional orientations, the other drag orientations.
            UpdateThumbPosition();

            UpdateDragLocation();
        }

        #endregion

        #region GroupBox_SelectionChanged event

        private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateSelectionVisuals();
        }

        #endregion

        #region Container_MouseWheel

        private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Every input handler below repeats this gate.
            if (InputValid != InputValidity.InputValid)
            {
                return;
            }

            if (ShouldHandleManipulation)
            {
                HandleMouseWheel(e);
            }
        }
        #endregion

        #region Container_ManipulationStarting

        /// <summary>
        /// IsSingleTouchEnabled is turned off before the scale check, so it applies in every
        /// orientation. In scale mode, only scaling is reported, relative to the container, and the
        /// event stops bubbling.
        /// </summary>
        private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (InputValid != InputValidity.InputValid)
            {
                return;
            }

            e.IsSingleTouchEnabled = false;

            if (ShouldHandleManipulation)
            {
                e.Mode = ManipulationModes.Scale;
                e.ManipulationContainer = thumbContainer;
                e.Handled = true;
            }
        }

        #endregion

        #region Container_ManipulationStarted

        /// <summary>
        /// The container's TouchMove handler ignores touches while this flag is set, so a pinch
        /// does not also drag the thumb.
        /// </summary>
        private void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Set for every manipulation start and cleared when every manipulation completes.
            thumbBox.inPinchMode = true;
        }

        #endregion

        #region Container_ManipulationDelta

        private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (InputValid != InputValidity.InputValid)
            {
                return;
            }

            if (ShouldHandleManipulation)
            {
                HandleScaleManipulation(e);
            }
        }

        #endregion

        #region Container_ManipulationCompleted

        private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Cleared before the validity gate, so the pinch flag never stays set after a
            // manipulation completes.
            thumbBox.inPinchMode = false;

            if (InputValid != InputValidity.InputValid)
            {
                return;
            }

            if (ShouldHandleManipulation)
            {
                // Releases any capture that touch or mouse handlers took during the pinch.
                Mouse.Capture(null);

                e.Handled = true;
            }
        }

        #endregion

        #region GroupBox_LocationChanged event

        /// <summary>
        /// The box reports moves, including those made by MoveThumb. Value is recomputed from the
        /// new canvas position.
        /// </summary>
        private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
        {
            UpdateValueFromPosition();
        }

        #endregion

        #region GroupBox_LocationChangedEnd event

        private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
        {
            // Move ends whose routed source is this control itself are not forwarded. All others
            // are re-raised as GroupMouseLeftButtonUp.
            if (e.Source != this)
            {
                RaiseGroupMouseLeftButtonUp();
            }
        }

        #endregion

        #region Container_SizeChanged

        private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The travel length changed with the size, so the box is repositioned for the current
            // Value.
            lastValue = InvalidValue;
            UpdateThumbPosition();
        }

        #endregion

        #region ThumbControl_MouseLeftButtonDown event

        private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (BeginMouseDrag(e))
            {
                // Capture keeps move and up events arriving while the pointer is outside the
                // thumb. DoMouseMove requires the captured element to be the event's sender.
                Mouse.Capture(hitEllipse);
            }
        }

        /// <summary>
        /// Returns false, leaving nothing changed, when input is invalid or the parents are not
        /// found. Otherwise it records the press position and the Value at press and marks the
        /// press state.
        /// </summary>
        protected bool BeginMouseDrag(MouseButtonEventArgs e)
        {
            if (InputValid != InputValidity.InputValid)
            {
                return false;
            }

            if (thumbBox is null || thumbContainer is null)
            {
                return false;
            }

            mouseDownPosition = GetMousePosition(e);
            pressStartValue = Value;

            thumbBox.MouseDragged = true;

            isMouseDown = true;

            IsPressed = true;

            return true;
        }

        #endregion

        #region ThumbControl_MouseMove event

        private void ThumbControl_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(sender, e);
        }

        protected void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (InputValid != InputValidity.InputValid)
            {
                return;
            }

            if ((e.LeftButton != MouseButtonState.Pressed) || !isMouseDown)
            {
                return;
            }

            // Cumulative since the press, in GetMousePosition's coordinate space.
            var delta = GetMousePosition(e) - mouseDownPosition;

            // When the thumb's handler and the container's handler both see the same bubbling
            // move, only the one whose sender holds capture proceeds. This way the thumb moves
            // once per event.
            if (!IsAboveMoveThreshold(delta) || !Equals(Mouse.Captured, sender))
            {
                return;
            }

            MoveThumb(delta);
        }

        #endregion

        #region ThumbControl_MouseLeftButtonUp event

        private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EndMouseDrag(e);
        }
        protected void EndMouseDrag(MouseButtonEventArgs e)
        {
            if (InputValid != InputValidity.InputValid)
            {
                return;
            }

            if (thumbBox is null)
            {
                return;
            }

            // Cleared before UpdateThumbPosition below, so that method no longer takes its
            // press-in-progress shortcut.
            thumbBox.MouseDragged = false;

            isMouseDown = false;

            Mouse.Capture(null);

            var currentTime = Stopwatch.GetTimestamp();
            // Compares against the previous release before updating it. Each release is therefore
            // measured against the one just before it, and a quick third click counts again.
            if (IsDoubleClick(currentTime))
            {
                BringOverlappingToFront();
            }

            lastMouseUpTimestamp = currentTime;

            // During the drag the box followed the pointer, so this snaps it to the exact position
            // for the final Value.
            UpdateThumbPosition();
            thumbBox.RaiseLocationChangedEndEvent(this);

            pressStartValue = InvalidValue;

            IsPressed = false;
        }

        #endregion

        #region ThumbControl_TouchDown event

        private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (BeginTouchDrag(e))
            {
                Mouse.Capture(hitEllipse);
            }

            // Marked handled even when no drag begins, so the touch never bubbles further.
            e.Handled = true;
        }

        /// <summary>
        /// The tracker decides whether the touch starts a drag. Unlike BeginMouseDrag, this sets
        /// neither isMouseDown nor thumbBox.MouseDragged.
        /// </summary>
        protected bool BeginTouchDrag(TouchEventArgs e)
        {
            if (thumbContainer is null)
            {
                return false;
            }

            if (InputValid != InputValidity.InputValid)
            {
                return false;
            }

            if (!touchDragTracker.ProcessTouchDown(e, hitEllipse))
            {
                return false;
            }

            pressStartValue = Value;

            IsPressed = true;

            return true;
        }

        #endregion

        #region ThumbControl_TouchMove event

        private void ThumbControl_TouchMove(object sender, TouchEventArgs e)
        {
            DoTouchMove(e);
        }

        protected void DoTouchMove(TouchEventArgs e)
        {
            if (thumbContainer is null)
            {
                return;
            }

            if (InputValid != InputValidity.InputValid)
            {
                return;
            }

            if (!touchDragTracker.ProcessTouchMove(e, out var delta))
            {
                return;
            }

            MoveThumb(delta);
            // Marked handled only when the tracker reported a move and the thumb was moved.
            e.Handled = true;
        }

        #endregion

        #region ThumbControl_TouchUp event

        private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
        {
            EndTouchDrag(e);
        }

        protected void EndTouchDrag(TouchEventArgs e)
        {
            if (thumbBox is null)
            {
                return;
            }

            // With invalid input, the press flag is still cleared and the touch consumed, so the
            // control does not stay pressed.
            if (InputValid != InputValidity.InputValid)
            {
                IsPressed = false;
                e.Handled = true;
                return;
            }

            // When the tracker rejects the release, nothing is reset and the event is left
            // unhandled.
            if (!touchDragTracker.ProcessTouchUp(e, out var isDoubleTap))
            {
                return;
            }

            if (isDoubleTap)
            {
                // A double tap raises one overlapping box, as a mouse double click does.
                BringOverlappingToFront();
            }

            Mouse.Capture(null);

            pressStartValue = InvalidValue;
            thumbBox.RaiseLocationChangedEndEvent(this);
            IsPressed = false;
            e.Handled = true;
        }

        #endregion

        #region Container Event handlers

        private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Registered only in PannerMode. A press that already captured an element, such as the
            // thumb's hitEllipse, is not restarted by the same event bubbling up to the container.
            if (Mouse.Captured != null)
            {
                return;
            }

            if (BeginMouseDrag(e))
            {
                // The container takes capture, so DoMouseMove proceeds only in the container's own
                // handler for this press.
                Mouse.Capture(sender as WpfCustomControls.EQThumbContainer);
            }
        }

        private void m_container_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(sender, e);
        }

        private void m_container_MouseUp(object sender, MouseButtonEventArgs e)
        {
            EndMouseDrag(e);
        }

        private void m_container_TouchDown(object sender, TouchEventArgs e)
        {
            if (Mouse.Captured != null)
            {
                return;
            }

            if (BeginTouchDrag(e))
            {
                Mouse.Capture(sender as WpfCustomControls.EQThumbContainer);
            }
        }

        private void m_container_TouchMove(object sender, TouchEventArgs e)
        {
            // A pinch in progress owns the touches, so single-finger dragging pauses until
            // ManipulationCompleted clears the flag.
            if (thumbBox.inPinchMode)
            {
                return;
            }

            DoTouchMove(e);
        }

        private void m_container_TouchUp(object sender, TouchEventArgs e)
        {
            EndTouchDrag(e);
        }

        #endregion

        #endregion

        #region Parent detection and manipulation

        /// <summary>
        /// Starts at the logical Parent and continues through visual parents up to the first
        /// container. When nothing is found, the previous references are kept rather than cleared.
        /// </summary>
        private void FindParents()
        {
            // Check the first parent container
            for (DependencyObject current = Parent; current != null; current = VisualTreeHelper.GetParent(current))
            {
                if (current is WpfCustomControls.EQThumbBox eq)
                {
                    thumbBox = eq;
                }

                if (current is WpfCustomControls.EQThumbContainer container)
                {
                    thumbContainer = container;
                    break;
                }
            }
        }

        private void AttachParentEvents()
        {
            // Removing before adding keeps each handler subscribed at most once on this box when
            // Loaded runs again.
            thumbBox.LocationChanged -= m_groupBox_LocationChanged;
            thumbBox.LocationChanged += m_groupBox_LocationChanged;

            thumbBox.LocationChangedEnd -= m_groupBox_LocationChangedEnd;
            thumbBox.LocationChangedEnd += m_groupBox_LocationChangedEnd;

            thumbBox.SelectionChanged -= m_groupBox_SelectionChanged;
            thumbBox.SelectionChanged += m_groupBox_SelectionChanged;

            UpdateSelectionVisuals();

            thumbContainer.ManipulationStarting -= m_container_ManipulationStarting;
            thumbContainer.ManipulationStarting += m_container_ManipulationStarting;

            thumbContainer.ManipulationStarted -= m_container_ManipulationStarted;
            thumbContainer.ManipulationStarted += m_container_ManipulationStarted;

            thumbContainer.ManipulationCompleted -= m_container_ManipulationCompleted;
            thumbContainer.ManipulationCompleted += m_container_ManipulationCompleted;

            thumbContainer.ManipulationDelta -= m_container_ManipulationDelta;
            thumbContainer.ManipulationDelta += m_container_ManipulationDelta;

            thumbContainer.MouseWheel -= m_container_MouseWheel;
            thumbContainer.MouseWheel += m_container_MouseWheel;

            thumbContainer.SizeChanged -= m_container_SizeChanged;
            thumbContainer.SizeChanged += m_container_SizeChanged;

            // In PannerMode, a press anywhere on the container starts a drag, not only a press on
            // the thumb.
            if (PannerMode)
            {
                thumbContainer.TouchDown -= m_container_TouchDown;
                thumbContainer.TouchDown += m_container_TouchDown;

                thumbContainer.TouchUp -= m_container_TouchUp;
                thumbContainer.TouchUp += m_container_TouchUp;

                thumbContainer.TouchMove -= m_container_TouchMove;
                thumbContainer.TouchMove += m_container_TouchMove;

                thumbContainer.MouseDown -= m_container_MouseDown;
                thumbContainer.MouseDown += m_container_MouseDown;

                thumbContainer.MouseUp -= m_container_MouseUp;
                thumbContainer.MouseUp += m_container_MouseUp;

                thumbContainer.MouseMove -= m_container_MouseMove;
                thumbContainer.MouseMove += m_container_MouseMove;
            }
        }

        /// <summary>
        /// Used to skip this control's own box when looking for overlaps.
        /// </summary>
        private bool IsOtherThumbBox(FrameworkElement element)
        {
            return element is WpfCustomControls.EQThumbBox && element != thumbBox;
        }

        private bool OverlapsThumbBox(FrameworkElement element)
        {
            return GetBoundsInContainer(element).IntersectsWith(GetBoundsInContainer(thumbBox));
        }

        /// <summary>
        /// Resets every EQThumbBox in the container to Z-index 0 before raising the element. Only
        /// the element itself ends up above the others.
        /// </summary>
        private void BringToFront(FrameworkElement element)
        {
            if (thumbContainer is null)
            {
                return;
            }

            foreach (var tk in thumbContainer.Children.OfType<WpfCustomControls.EQThumbBox>())
            {
                Panel.SetZIndex(tk, 0);
            }

            Panel.SetZIndex(element, 1);
        }

        /// <summary>
        /// Transforms the element's corners into container coordinates. TransformToAncestor throws
        /// when the container is not an ancestor of the element.
        /// </summary>
        private Rect GetBoundsInContainer(FrameworkElement element)
        {
            // compute overlapping

            var xformToWindow = element.TransformToAncestor(thumbContainer);

            var topLeftFlyInParent = xformToWindow.Transform(new Point(0, 0));
            var bottomRightFlyInParent = xformToWindow.Transform(new Point(element.ActualWidth, element.ActualHeight));

            return new Rect(topLeftFlyInParent, bottomRightFlyInParent);
        }

        /// <summary>
        /// Raises only the first other box, in Children order, whose bounds intersect this box.
        /// Z-index does not change Children order, so repeated double clicks pick the same box.
        /// </summary>
        private void BringOverlappingToFront()
        {
            if (thumbContainer is null || thumbBox is null)
            {
                return;
            }

            foreach (var overlap in thumbContainer.Children.Cast<FrameworkElement>()
                                                          .Where(IsOtherThumbBox)
                                                          .Where(OverlapsThumbBox))
            {
                BringToFront(overlap);
                break;
            }
        }

        private bool IsDoubleClick(long timestamp)
        {
            // Converts the system double-click time from milliseconds to Stopwatch ticks. For
            // example, 500 ms at 10,000,000 ticks per second gives 5,000,000 ticks. Multiplying
            // before dividing keeps whole-millisecond precision.
            return timestamp - lastMouseUpTimestamp < ((Stopwatch.Frequency * (long)User32.GetDoubleClickTime()) / 1000);
        }

        private static bool IsAboveMoveThreshold(Vector delta)
        {
            // For example, a delta of (1, 0.5) stays below the threshold, while (1.5, 0) exceeds
            // it.
            return Math.Abs(delta.X) > MouseMoveDeltaThreshold || Math.Abs(delta.Y) > MouseMoveDeltaThreshold;
        }

        private Point GetMousePosition(MouseEventArgs e)
        {
            // In positional modes, positions are relative to this control, which moves with the
            // box. The delta since press is then the pointer's distance from its grab point, and
            // MoveThumb adds it to the current canvas position. In drag mode the container is the
            // reference, so the delta is the total movement since press.
            return isDragMode ? e.GetPosition(thumbContainer) : e.GetPosition(this);
        }

        private TouchPoint GetTouchPoint(TouchEventArgs e)
        {
            return isDragMode ? e.GetTouchPoint(thumbContainer) : e.GetTouchPoint(this);
        }

        // manipulation with mouse or touch behavior

        private void HandleScaleManipulation(ManipulationDeltaEventArgs e)
        {
            if (!isScaleMode)
            {
                return;
            }

            // Count() enumerates the manipulators. A single finger never changes Value here.
            if (e.Manipulators.Count() < 2)
            {
                // Avoid changing the size of EQ before even choosing the second finger.

                return;
            }

            var absRange = AbsRange;
            if (absRange == 0)
            {
                return;
            }

            lastValue = Value;
            // Scale.X is the per-event scale factor. For example, 0.95 with range 10 gives +0.5,
            // which is added by default and subtracted with ScaleUp.
            var delta = (1 - e.DeltaManipulation.Scale.X) * absRange;

            if (ScaleUp)
            {
                lastValue -= delta;
            }
            else
            {
                lastValue += delta;
            }

            // Clamped before the tolerance check, so pinching past a bound stops at that bound.
            lastValue = RangeLimitHelper.RangeLimit(lastValue, MinValue, MaxValue);

            if (!IsDifferent(Value, lastValue))
            {
                return;
            }

            Value = lastValue;

            e.Handled = true;
        }

        private void HandleMouseWheel(MouseWheelEventArgs e)
        {
            if (!isScaleMode)
            {
                return;
            }

            var absRange = AbsRange;
            if (absRange == 0)
            {
                return;
            }

            lastValue = Value;

            // One twentieth of the range per wheel event, whatever the wheel delta's size. For 0
            // to 10 that is 0.5 per notch. A delta of 0 counts as downward.
            var delta = absRange / 20;

            if (e.Delta > 0)
            {
                lastValue += delta;
            }
            else
            {
                lastValue -= delta;
            }

            lastValue = RangeLimitHelper.RangeLimit(lastValue, MinValue, MaxValue);

            if (!IsDifferent(Value, lastValue))
            {
                return;
            }

            Value = lastValue;

            e.Handled = true;
        }

        private void UpdateDragLocation()
        {
            if (!isDragMode)
            {
                return;
            }

            if (thumbBox is null)
            {
                return;
            }

            var dragLocation = DragLocation;
            var xLocation = dragLocation.X;
            // Clamps x to [LeftRightLimit, width - box width - LeftRightLimit]. For example, width
            // 300, box 50 and limit 10 give [10, 240]. The upper bound is checked first.
            if (xLocation > AvailableWidth - thumbBox.ActualWidth - LeftRightLimit)
            {
                xLocation = AvailableWidth - thumbBox.ActualWidth - LeftRightLimit;
            }
            else if (xLocation < LeftRightLimit)
            {
                xLocation = LeftRightLimit;
            }

            var yLocation = dragLocation.Y;
            // Clamps y to [0, height - box height]. No offset or margin applies here.
            if (yLocation > AvailableHeight - thumbBox.ActualHeight)
            {
                yLocation = AvailableHeight - thumbBox.ActualHeight;
            }
            else if (yLocation < 0)
            {
                yLocation = 0;
            }

            // Pins override the clamped values. VCenter or VBottom fix y, and HRight fixes x only
            // when neither vertical pin is set.
            if (VCenter)
            {
                yLocation = (AvailableHeight - thumbBox.ActualHeight) / 2;
            }
            else if (VBottom)
            {
                yLocation = (AvailableHeight - thumbBox.ActualHeight);
            }
            else if (HRight)
            {
                xLocation = (thumbContainer.ActualWidth - thumbBox.ActualWidth);
            }

            Canvas.SetTop(VisualBoundingParent, yLocation);
            Canvas.SetLeft(VisualBoundingParent, xLocation);

            // Raised after both canvas coordinates are set.
            thumbBox.RaisePositionChangedEvent();
        }

        private void UpdateThumbPosition()
        {
            if (isScaleMode)
            {
                return;
            }

            if (isDragMode)
            {
                return;
            }

            if (thumbContainer is null || thumbBox is null)
            {
                return;
            }

            // Taken while a drag moves the box and MoveThumb's move feeds back into Value.
            // Returning here leaves the box where the pointer put it.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (isMouseDown || thumbBox.MouseDragged)
                {
                    thumbBox.RaisePositionChangedEvent();
                    return;
                }
            }

            if (thumbBox.Visibility != Visibility.Visible)
            {
                return;
            }

            var absRange = AbsRange;
            if (absRange == 0)
            {
                return;
            }

            var value = Value;
            // Mirrors against MaxValue only. For example, with Max 10, a Value of 3 is drawn at 7.
            if (Inversed)
            {
                value = MaxValue - value;
            }

            lastValue = value;

            double position;
            switch (Orientation)
            {
                case ControlOrientation.Vertical:
                    // The value is measured from 0, not from MinValue, and larger values sit
                    // higher. For example, height 200, box 20, range 10 and value 2.5 give 180 -
                    // 2.5 * 180 / 10 = 135.
                    position = YOffset + (AvailableHeight - thumbBox.ActualHeight) - value * (AvailableHeight - thumbBox.ActualHeight) / absRange; ;
                    Canvas.SetTop(VisualBoundingParent, position);

                    if (HRight)
                    {
                        position = thumbContainer.ActualWidth - thumbBox.ActualWidth;
                        Canvas.SetLeft(VisualBoundingParent, position);
                    }
                    break;

                case ControlOrientation.Horizontal:
                    // For example, width 220, box 20, range 10 and value 2.5 give 2.5 * 200 / 10 =
                    // 50.
                    position = XOffset + value * (AvailableWidth - thumbBox.ActualWidth) / absRange;
                    Canvas.SetLeft(VisualBoundingParent, position);

                    if (VCenter)
                    {
                        position = (thumbContainer.ActualHeight - thumbBox.ActualHeight) / 2;
                        Canvas.SetTop(VisualBoundingParent, position);
                    }
                    else if (VBottom)
                    {
                        position = thumbContainer.ActualHeight - thumbBox.ActualHeight;
                        Canvas.SetTop(VisualBoundingParent, position);
                    }
                    break;

                case ControlOrientation.Diagonal:
                    // Combines the vertical and horizontal formulas, so the box moves up and to
                    // the right as the value grows. Only the vertical axis gets an offset.
                    position = YOffset + AvailableHeight - thumbBox.ActualHeight - value * (AvailableHeight - thumbBox.ActualHeight) / absRange;
                    Canvas.SetTop(VisualBoundingParent, position);

                    position = XOffset + value * (AvailableWidth - thumbBox.ActualWidth) / absRange;
                    Canvas.SetLeft(VisualBoundingParent, position);
                    break;
            }

            thumbBox.RaisePositionChangedEvent();
        }

        private void UpdateValueFromPosition()
        {
            if (isScaleMode)
            {
                return;
            }

            if (isDragMode)
            {
                return;
            }

            if (thumbContainer is null || thumbBox is null)
            {
                return;
            }

            if (thumbBox.Visibility != Visibility.Visible)
            {
                return;
            }

            var absRange = AbsRange;
            if (absRange == 0)
            {
                return;
            }

            double value;
            switch (Orientation)
            {
                case ControlOrientation.Vertical:
                case ControlOrientation.Diagonal:
                    {
                        var l = Canvas.GetTop(VisualBoundingParent) - YOffset;
                        // Inverse of the vertical mapping. For example, top 135, height 200, box
                        // 20 and range 10 give 10 - 135 * 10 / 180 = 2.5.
                        value = absRange - (l * absRange / (AvailableHeight - thumbBox.ActualHeight));
                        break;
                    }

                case ControlOrientation.Horizontal:
                    {
                        var l = Canvas.GetLeft(VisualBoundingParent) - XOffset;
                        // Inverse of the horizontal mapping. For example, left 50 gives 50 * 10 /
                        // 200 = 2.5. Diagonal reads only the vertical position.
                        value = l * absRange / (AvailableWidth - thumbBox.ActualWidth);
                        break;
                    }

                default:
                    // Scale and drag orientations have already returned above, so only an
                    // orientation other than these three reaches this throw.
                    throw new NotSupportedException();
            }

            if (Inversed)
            {
                value = MaxValue - value;
            }

            // Clamped before comparison, so positions beyond the travel ends yield the bound
            // values.
            value = RangeLimitHelper.RangeLimit(value, MinValue, MaxValue);

            if (!IsDifferent(Value, value))
            {
                return;
            }

            Value = value;
        }

        private void UpdateDragValue(Vector offset)
        {
            var absRange = AbsRange;
            if (absRange == 0 || thumbBox is null)
            {
                return;
            }

            if (thumbBox.Visibility != Visibility.Visible)
            {
                return;
            }

            double delta;
            if (Orientation == ControlOrientation.VerticalDrag)
            {
                // Negated so that moving up raises the value. For example, offset.Y of -45 over a
                // travel of 180 gives delta 0.25. Every drag orientation other than VerticalDrag
                // reads X.
                delta = -offset.Y / (AvailableHeight - thumbBox.ActualHeight);
            }
            else
            {
                delta = offset.X / (AvailableWidth - thumbBox.ActualWidth);
            }

            var newValue = delta * absRange;
            var prevValue = pressStartValue;
            if (Inversed)
            {
                // For example, with delta 0.25 and range 10 the offset is 2.5. A press at 4 gives
                // 6.5, or 1.5 when Inversed. Without a recorded press value, the current Value is
                // the base.
                if (prevValue != InvalidValue)
                {
                    newValue = prevValue - newValue;
                }
                else
                {
                    newValue = Value - newValue;
                }
            }
            else
            {
                if (prevValue != InvalidValue)
                {
                    newValue = prevValue + newValue;
                }
                else
                {
                    newValue = Value + newValue;
                }
            }

            newValue = RangeLimitHelper.RangeLimit(newValue, MinValue, MaxValue);

            if (!IsDifferent(newValue, Value))
            {
                return;
            }

            Value = newValue;
            // Recorded after Value is set, so lastValue matches the value just applied.
            lastValue = newValue;
        }

        private void MoveThumb(Vector offset)
        {
            if (thumbBox is null || thumbContainer is null)
            {
                return;
            }

            if (isDragMode)
            {
                // In drag mode the box is not moved here. The offset changes Value, and the
                // position follows through DragLocation.
                UpdateDragValue(offset);
                return;
            }

            // Horizontal movement applies unless HRight pins the box to the right edge or the
            // orientation is Diagonal.
            if (!HRight && Orientation != ControlOrientation.Diagonal)
            {
                var currentPosition = Canvas.GetLeft(VisualBoundingParent) + offset.X;
                // Clamps to [XOffset + LeftRightLimit, XOffset + width - box width -
                // LeftRightLimit], so the box keeps the margin at both ends.
                if (currentPosition < XOffset + LeftRightLimit)
                {
                    currentPosition = XOffset + LeftRightLimit;
                }
                else if (currentPosition > XOffset + AvailableWidth - thumbBox.ActualWidth - LeftRightLimit)
                {
                    currentPosition = XOffset + AvailableWidth - thumbBox.ActualWidth - LeftRightLimit;
                }

                Canvas.SetLeft(VisualBoundingParent, currentPosition);
            }

            if (!VCenter && !VBottom)
            {
                // Clamps to [YOffset, YOffset + height - box height]. For example, height 200 and
                // box 20 with no offset allow tops from 0 to 180.
                var currentPosition = Canvas.GetTop(VisualBoundingParent) + offset.Y;
                if (currentPosition < YOffset)
                {
                    currentPosition = YOffset;
                }
                else if (currentPosition > YOffset + AvailableHeight - thumbBox.ActualHeight)
                {
                    currentPosition = YOffset + AvailableHeight - thumbBox.ActualHeight;
                }

                Canvas.SetTop(VisualBoundingParent, currentPosition);
            }

            // Raise events

            thumbBox.RaiseLocationChangedEvent();
        }

        /// <summary>
        /// Applies selected or unselected visuals. It is called when the box's selection changes,
        /// after events are attached, and when ThumbColor changes.
        /// </summary>
        private void UpdateSelectionVisuals()
        {
            if (thumbBox is null)
            {
                return;
            }

            if (thumbBox.Selected)
            {
                // A selected box shows the control's own foreground, makes the selection grid
                // visible and is raised above the other boxes.
                textLabel.Foreground = Foreground;
                selectionGrid.Opacity = 1;

                // Bring Current EQ to front
                BringToFront(VisualBoundingParent);
            }
            else
            {
                if (hasCustomThumbStyle)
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
        #endregion
    }
}

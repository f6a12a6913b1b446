/*
 * A WPF user control that acts as a thumb on a canvas-style container and keeps a numeric Value in
 * step with where the thumb sits. When it loads, it walks up the visual tree to find the enclosing
 * EQThumbBox (the element it actually moves with Canvas.SetTop and Canvas.SetLeft) and the
 * EQThumbContainer, subscribes to their events, and places the box. Orientation picks one of three
 * modes. In the positional modes (Vertical, Horizontal, Diagonal), Value maps to a box position
 * and dragging maps back to Value. In the drag modes, pointer offsets change Value directly. In
 * the scale modes, pinch and wheel change Value while the box is selected. Mouse and touch share
 * the same press, move and release helpers, linked by m_isMouseDown, m_mouseDownPoint and
 * m_dragStartValue, and every input path first requires InputValid to be Connected.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.UtilsLib;

namespace BrariTor
{
    internal partial class NetworkSerializerRegistryTree : UserControl
    {
        #region const's

        /// <summary>
        /// Marker for "no value recorded" in m_currentValue and m_dragStartValue;
        /// UpdateValueFromDrag compares against it by equality to decide whether a press start
        /// value exists.
        /// </summary>
        private const double InvalidValue = -1;
        /// <summary>
        /// Movement must be strictly greater than this on at least one axis before DoMouseMove
        /// moves the thumb: an offset of (1,1) is ignored, (2,0) moves it.
        /// </summary>
        private const int MouseMoveDeltaThreshold = 1; // mouse move in pixel
        /// <summary>
        /// Set once in the constructor when the CustomThumbStyle resource is found;
        /// UpdateSelectionState uses it to choose ThumbColor instead of black for the unselected
        /// label.
        /// </summary>
        private readonly bool m_hasCustomStyle;

        #endregion

        #region vars

        /// <summary>
        /// Nearest EQThumbContainer ancestor, found by FindContainers on Loaded and null before
        /// that. It supplies the available size, the sibling boxes for z-order and overlap checks,
        /// and the manipulation, wheel and size events.
        /// </summary>
        protected PRIRORA.WpfCustomControls.EQThumbContainer m_container;
        /// <summary>
        /// The EQThumbBox whose Canvas position is read and written. Most methods return early
        /// while it is null.
        /// </summary>
        protected PRIRORA.WpfCustomControls.EQThumbBox m_groupBox;
        /// <summary>
        /// Set by HandleMouseDown and cleared by HandleMouseUp. DoMouseMove ignores moves without
        /// it, and UpdatePositionFromValue does not reposition while it is set and the left button
        /// is down.
        /// </summary>
        bool m_isMouseDown;
        /// <summary>
        /// Cached from Orientation by UpdateScaleMode and UpdateDragMode, in the constructor and on
        /// every Orientation change. Positional updates return early when either mode flag is set.
        /// </summary>
        bool m_isScaleMode;
        bool m_isDragMode;

        /// <summary>
        /// Created with GetTouchPoint, so touch coordinates use the same reference element as mouse
        /// coordinates in the current mode. It decides which touches start, move and end a drag,
        /// and reports double taps.
        /// </summary>
        readonly PRIRORA.WpfCustomControls.PlotManipulation.TouchThumbDragTracker m_touchTracker;

        /// <summary>
        /// Reference point for DoMouseMove. Outside drag mode it is relative to this control, which
        /// travels with the box, so each offset measures movement since the box last moved. In drag
        /// mode it is relative to the container, so the offset is the total since the press.
        /// </summary>
        Point m_mouseDownPoint = new Point(0, 0);
        /// <summary>
        /// Stopwatch ticks of the previous mouse release, compared in IsDoubleClick. It starts at
        /// construction time, so a release soon after creation also counts as a double click.
        /// </summary>
        long m_lastClickTimestamp = Stopwatch.GetTimestamp();
        /// <summary>
        /// Last value computed by the pinch, wheel, position or drag paths; container resizes reset
        /// it to InvalidValue.
        /// </summary>
        double m_currentValue = InvalidValue;
        /// <summary>
        /// Value captured at press time. UpdateValueFromDrag adds the scaled offset to it, so the
        /// value never drifts across many move events; it is reset to InvalidValue on release.
        /// </summary>
        double m_dragStartValue = InvalidValue;

        #endregion

        #region ctor's

        /// <summary>
        /// Looks up CustomThumbStyle once, here; a style added to resources later is not picked up.
        /// The cached range and mode flags are seeded from the default property values, because
        /// their change callbacks do not run for defaults.
        /// </summary>
        public NetworkSerializerRegistryTree()
        {
            InitializeComponent();
            m_touchTracker = new PRIRORA.WpfCustomControls.PlotManipulation.TouchThumbDragTracker(
                (e) => GetTouchPoint(e), null);

            Style customStyle = this.TryFindResource("CustomThumbStyle") as Style;
            if (customStyle != null)
            {
                thumbTemplateControl.Style = customStyle;
                m_hasCustomStyle = true;
            }
            this.Focusable = false;
            UpdateAbsRange();
            UpdateScaleMode();
            UpdateDragMode();
        }

        #endregion

        #region public DependencyProperty's

        /// <summary>
        /// Read only in AttachEventHandlers on Loaded. When true, the container's own mouse and
        /// touch events also drive this thumb, so pressing anywhere in the container can drag it.
        /// Setting it back to false after loading removes none of those subscriptions.
        /// </summary>
        public static readonly DependencyProperty PannerModeProperty = DependencyProperty.Register(
            "PannerMode", typeof(bool), typeof(NetworkSerializerRegistryTree),
            new PropertyMetadata(false));

        public bool PannerMode
        {
            get { return (bool)GetValue(PannerModeProperty); }
            set { SetValue(PannerModeProperty, value); }
        }

        /// <summary>
        /// Foreground of the value label while the box is unselected and a custom style is active;
        /// any change re-runs UpdateSelectionState.
        /// </summary>
        public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register(
            "ThumbColor", typeof(Brush), typeof(NetworkSerializerRegistryTree),
            new PropertyMetadata(OnThumbColorPropertyChanged));

        public Brush ThumbColor
        {
            get { return (Brush)GetValue(ThumbColorProperty); }
            set { SetValue(ThumbColorProperty, value); }
        }

        private static void OnThumbColorPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            NetworkSerializerRegistryTree networkSerializerRegistryTree = (NetworkSerializerRegistryTree)source;
            networkSerializerRegistryTree.UpdateSelectionState();
        }

        /// <summary>
        /// Every input handler returns early unless this is Connected, which is the default.
        /// HandleTouchUp is the one path that still clears IsPressed when it is not Connected.
        /// </summary>
        public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register(
            "InputValid", typeof(PRIRORA.NetworkTypes.InputValidity), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(PRIRORA.NetworkTypes.InputValidity.Connected, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public PRIRORA.NetworkTypes.InputValidity InputValid
        {
            get { return (PRIRORA.NetworkTypes.InputValidity)GetValue(InputValidProperty); }
            set { SetValue(InputValidProperty, value); }
        }

        public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register(
            "OutputValid", typeof(PRIRORA.NetworkTypes.OutputValidity), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(PRIRORA.NetworkTypes.OutputValidity.Connected, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public PRIRORA.NetworkTypes.InputValidity OutputValid
        {
            get { return (PRIRORA.NetworkTypes.InputValidity)GetValue(OutputValidProperty); }
            set { SetValue(OutputValidProperty, (PRIRORA.NetworkTypes.OutputValidity)value); }
        }

        /// <summary>
        /// A change only recomputes AbsRange. The box is not repositioned until something else
        /// calls UpdatePositionFromValue.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue", typeof(double), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (DependencyObject o, DependencyPropertyChangedEventArgs a) =>
                    {
                        NetworkSerializerRegistryTree control = (NetworkSerializerRegistryTree)o;
                        control.OnMinValueChanged();
                    })
            );

        private void OnMinValueChanged()
        {
            UpdateAbsRange();
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// Defaults to 10. Besides bounding the range, it is the pivot for Inversed, which maps a
        /// value v to MaxValue - v.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof(double), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (DependencyObject o, DependencyPropertyChangedEventArgs a) =>
                    {
                        NetworkSerializerRegistryTree control = (NetworkSerializerRegistryTree)o;
                        control.OnMaxValueChanged();
                    })
            );

        private void OnMaxValueChanged()
        {
            UpdateAbsRange();
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Free margin kept at both horizontal ends when MoveThumb and UpdateDragPosition clamp the
        /// box. With width 200, a box 20 wide and a limit of 10, the left edge stays within [10,
        /// 170].
        /// </summary>
        public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register(
            "LeftRightLimit", typeof(double), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            );

        public double LeftRightLimit
        {
            get { return (double)GetValue(LeftRightLimitProperty); }
            set { SetValue(LeftRightLimitProperty, value); }
        }

        /// <summary>
        /// Every change is copied to valueLabel.Content. The text is never derived from Value in
        /// this control.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata("0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (DependencyObject o, DependencyPropertyChangedEventArgs a) =>
                {
                    NetworkSerializerRegistryTree control = (NetworkSerializerRegistryTree)o;
                    control.OnTextChanged();
                })
            );

        private void OnTextChanged()
        {
            valueLabel.Content = Text;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(PRIRORA.BrariTor.Helper.ControlOrientation), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata((DependencyObject o, DependencyPropertyChangedEventArgs a) =>
                {
                    NetworkSerializerRegistryTree control = (NetworkSerializerRegistryTree)o;
                    control.OnOrientationChanged();
                })
            );

        /// <summary>
        /// The mode flags must be refreshed before UpdatePositionFromValue, because it returns
        /// early in the scale and drag modes.
        /// </summary>
        private void OnOrientationChanged()
        {
            UpdateScaleMode();
            UpdateDragMode();
            UpdatePositionFromValue();
        }

        public PRIRORA.BrariTor.Helper.ControlOrientation Orientation
        {
            get { return (PRIRORA.BrariTor.Helper.ControlOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Pins the box vertically to the middle in Horizontal and drag modes. MoveThumb then
        /// leaves the vertical position alone.
        /// </summary>
        public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register(
            "VCenter", typeof(bool), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(false, OnVCenterChanged)
            );

        private static void OnVCenterChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            NetworkSerializerRegistryTree networkSerializerRegistryTree = (NetworkSerializerRegistryTree)source;
            networkSerializerRegistryTree.UpdatePositionFromValue();
        }

        public bool VCenter
        {
            get { return (bool)GetValue(VCenterProperty); }
            set { SetValue(VCenterProperty, value); }
        }

        /// <summary>
        /// Pins the box to the bottom; it is checked after VCenter wherever both are tested, so
        /// VCenter wins.
        /// </summary>
        public static readonly DependencyProperty VBottomProperty = DependencyProperty.Register(
            "VBottom", typeof(bool), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(false, OnVBottomChanged)
            );

        private static void OnVBottomChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            NetworkSerializerRegistryTree networkSerializerRegistryTree = (NetworkSerializerRegistryTree)source;
            networkSerializerRegistryTree.UpdatePositionFromValue();
        }

        public bool VBottom
        {
            get { return (bool)GetValue(VBottomProperty); }
            set { SetValue(VBottomProperty, value); }
        }

        /// <summary>
        /// Pins the box to the right edge of the container. In UpdateDragPosition it is only used
        /// when neither VCenter nor VBottom is set.
        /// </summary>
        public static readonly DependencyProperty HRightProperty = DependencyProperty.Register(
            "HRight", typeof(bool), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(false, OnHRightChanged)
            );

        private static void OnHRightChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            NetworkSerializerRegistryTree networkSerializerRegistryTree = (NetworkSerializerRegistryTree)source;
            networkSerializerRegistryTree.UpdatePositionFromValue();
        }

        public bool HRight
        {
            get { return (bool)GetValue(HRightProperty); }
            set { SetValue(HRightProperty, value); }
        }

        /// <summary>
        /// When positive, replaces the container's actual size along the main axis (height for
        /// Vertical, width for Horizontal) and enables RequiredOffset.
        /// </summary>
        public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register(
            "AvailableSpace", typeof(double), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(0.0, OnAvailableSpaceChanged)
            );

        private static void OnAvailableSpaceChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            NetworkSerializerRegistryTree networkSerializerRegistryTree = (NetworkSerializerRegistryTree)source;
            networkSerializerRegistryTree.UpdatePositionFromValue();
        }

        public double AvailableSpace
        {
            get { return (double)GetValue(AvailableSpaceProperty); }
            set { SetValue(AvailableSpaceProperty, value); }
        }

        /// <summary>
        /// Shift of the travel start along the axis. It is applied only when AvailableSpace is
        /// positive and this is nonzero: Y for Vertical and Diagonal, X for Horizontal.
        /// </summary>
        public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register(
            "RequiredOffset", typeof(double), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(0.0, OnRequiredOffsetChanged)
            );

        private static void OnRequiredOffsetChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            NetworkSerializerRegistryTree networkSerializerRegistryTree = (NetworkSerializerRegistryTree)source;
            networkSerializerRegistryTree.UpdatePositionFromValue();
        }

        public double RequiredOffset
        {
            get { return (double)GetValue(RequiredOffsetProperty); }
            set { SetValue(RequiredOffsetProperty, value); }
        }

        /// <summary>
        /// Mirrors the value in both directions of the mapping. With MaxValue 10 and Value 3, the
        /// box is placed as if the value were 7, and a dragged position reading 7 stores 3.
        /// </summary>
        public static readonly DependencyProperty InversedProperty = DependencyProperty.Register(
            "Inversed", typeof(bool), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(false, OnInversedPropertyChanged)
            );

        private static void OnInversedPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            NetworkSerializerRegistryTree networkSerializerRegistryTree = (NetworkSerializerRegistryTree)source;
            networkSerializerRegistryTree.UpdatePositionFromValue();
        }

        public bool Inversed
        {
            get { return (bool)GetValue(InversedProperty); }
            set { SetValue(InversedProperty, value); }
        }

        /// <summary>
        /// Flips the direction of pinch changes in HandlePinch; the wheel is unaffected.
        /// </summary>
        public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register(
            "ScaleUp", typeof(bool), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(false)
            );

        public bool ScaleUp
        {
            get { return (bool)GetValue(ScaleUpProperty); }
            set { SetValue(ScaleUpProperty, value); }
        }

        /// <summary>
        /// Two-way by default. Each change repositions the box, but only in the positional modes.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged)
            );

        private static void OnValuePropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            NetworkSerializerRegistryTree networkSerializerRegistryTree = (NetworkSerializerRegistryTree)source;
            networkSerializerRegistryTree.UpdatePositionFromValue();
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// True from an accepted press to its release; two-way, so bindings can watch the press
        /// state.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
            "IsPressed", typeof(bool), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            );

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        /// <summary>
        /// Target top-left corner for the box in the drag modes; every change runs
        /// UpdateDragPosition, which clamps it into the container.
        /// </summary>
        public static readonly DependencyProperty DragLocationProperty = DependencyProperty.Register(
            "DragLocation", typeof(Point), typeof(NetworkSerializerRegistryTree),
            new FrameworkPropertyMetadata(new Point(0.0, 0.0),
                    (DependencyObject o, DependencyPropertyChangedEventArgs a) =>
                    {
                        NetworkSerializerRegistryTree control = (NetworkSerializerRegistryTree)o;
                        control.OnDragLocationChanged();
                    })
            );

        private void OnDragLocationChanged()
        {
            UpdateDragPosition();
        }

        public Point DragLocation
        {
            get { return (Point)GetValue(DragLocationProperty); }
            set { SetValue(DragLocationProperty, value); }
        }

        /// <summary>
        /// Bubbling event raised when the box reports that a location change has ended, if that end
        /// was not raised by this control.
        /// </summary>
        public static readonly RoutedEvent GroupMouseLeftButtonUpEvent =
        EventManager.RegisterRoutedEvent("GroupMouseLeftButtonUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NetworkSerializerRegistryTree));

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

        #region helper's

        /// <summary>
        /// The element that is actually moved: the group box, not this control.
        /// </summary>
        private FrameworkElement VisualBoundingParent
        {
            get { return m_groupBox; }
        }

        /// <summary>
        /// 0 until the container is known. Only Vertical with a positive AvailableSpace uses
        /// AvailableSpace; every other case, Diagonal included, uses the container's actual height.
        /// </summary>
        private double AvailableHeight
        {
            get
            {
                if (m_container == null)
                {
                    return 0;
                }

                if ((Orientation == PRIRORA.BrariTor.Helper.ControlOrientation.Vertical) &&
                    (AvailableSpace > 0))
                {
                    return AvailableSpace;
                }

                return m_container.ActualHeight;
            }
        }

        /// <summary>
        /// Same rule on the width axis: only Horizontal substitutes AvailableSpace.
        /// </summary>
        private double AvailableWidth
        {
            get
            {
                if (m_container == null)
                {
                    return 0;
                }

                if ((Orientation == PRIRORA.BrariTor.Helper.ControlOrientation.Horizontal) &&
                    (AvailableSpace > 0))
                {
                    return AvailableSpace;
                }

                return m_container.ActualWidth;
            }
        }

        /// <summary>
        /// Applies to Vertical and Diagonal. XOffset applies only to Horizontal, so a Diagonal
        /// box's horizontal travel is never shifted.
        /// </summary>
        private double YOffset
        {
            get
            {
                if ((Orientation == PRIRORA.BrariTor.Helper.ControlOrientation.Vertical) ||
                    (Orientation == PRIRORA.BrariTor.Helper.ControlOrientation.Diagonal))
                {
                    if ((AvailableSpace > 0) && (Math.Abs(RequiredOffset) > 0))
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
                if ((Orientation == PRIRORA.BrariTor.Helper.ControlOrientation.Horizontal) &&
                    (AvailableSpace > 0) && (Math.Abs(RequiredOffset) > 0))
                {
                    return RequiredOffset;
                }
                return 0;
            }
        }

        /// <summary>
        /// Cached |MaxValue - MinValue|: Min 0, Max 10 gives 10, and so does Min 10, Max 0. A zero
        /// range makes every value and position mapping return without change.
        /// </summary>
        private double m_absRange;
        private double AbsRange
        {
            get { return m_absRange; }
            set { m_absRange = value; }
        }

        /// <summary>
        /// Pinch and wheel input apply only in a scale orientation while the box is selected. This
        /// reads m_groupBox directly, which is set by the time the handlers that call it are
        /// attached.
        /// </summary>
        private bool ShouldHandleManipulation
        {
            get { return (m_isScaleMode && m_groupBox.Selected); }
        }

        private void UpdateAbsRange()
        {
            AbsRange = Math.Abs(MaxValue - MinValue);
        }

        private void UpdateScaleMode()
        {
            PRIRORA.BrariTor.Helper.ControlOrientation orient = Orientation;
            m_isScaleMode = ((orient == PRIRORA.BrariTor.Helper.ControlOrientation.HorizontalScale) ||
                (orient == PRIRORA.BrariTor.Helper.ControlOrientation.VerticalScale));
        }

        private void UpdateDragMode()
        {
            PRIRORA.BrariTor.Helper.ControlOrientation orient = Orientation;
            m_isDragMode = ((orient == PRIRORA.BrariTor.Helper.ControlOrientation.HorizontalDrag) ||
                (orient == PRIRORA.BrariTor.Helper.ControlOrientation.VerticalDrag));
        }

        /// <summary>
        /// A size of zero in either dimension gives the ellipse no margin. Otherwise it gets a
        /// margin of -10, which extends it 10 px past each edge of the control.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (ActualHeight == 0 || ActualWidth == 0)
            {
                thumbEllipse.Margin = new Thickness(0);
            }
            else
            {
                thumbEllipse.Margin = new Thickness(-10);
            }
        }

        /// <summary>
        /// Starts from the logical Parent, then follows visual parents. Every EQThumbBox passed
        /// overwrites m_groupBox, so the one kept is the last seen before the container. The walk
        /// stops at the first container; if none is found, m_container stays null.
        /// </summary>
        private void FindContainers()
        {
            DependencyObject obj = Parent;
            while (obj != null)
            {
                PRIRORA.WpfCustomControls.EQThumbBox groupBox = obj as PRIRORA.WpfCustomControls.EQThumbBox;
                if (groupBox != null)
                {
                    m_groupBox = groupBox;
                }

                PRIRORA.WpfCustomControls.EQThumbContainer container = obj as PRIRORA.WpfCustomControls.EQThumbContainer;
                if (container != null)
                {
                    m_container = container;
                    break;
                }
                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
            }
            DesignerProperties.GetIsInDesignMode(this);
        }

        /// <summary>
        /// Each handler is removed before it is added, so a second Loaded does not subscribe twice.
        /// Removing with a fresh delegate works because delegates compare equal by target and
        /// method. UpdateSelectionState runs once here so the initial look matches the box's
        /// current selection.
        /// </summary>
        private void AttachEventHandlers()
        {
            DesignerProperties.GetIsInDesignMode(this);

            m_groupBox.LocationChanged -= new RoutedEventHandler(m_groupBox_LocationChanged);
            m_groupBox.LocationChanged += new RoutedEventHandler(m_groupBox_LocationChanged);

            m_groupBox.LocationChangedEnd -= new RoutedEventHandler(m_groupBox_LocationChangedEnd);
            m_groupBox.LocationChangedEnd += new RoutedEventHandler(m_groupBox_LocationChangedEnd);

            m_groupBox.SelectionChanged -= new RoutedEventHandler(m_groupBox_SelectionChanged);
            m_groupBox.SelectionChanged += new RoutedEventHandler(m_groupBox_SelectionChanged);

            UpdateSelectionState();

            m_container.ManipulationStarting -= new EventHandler<ManipulationStartingEventArgs>(m_container_ManipulationStarting);
            m_container.ManipulationStarting += new EventHandler<ManipulationStartingEventArgs>(m_container_ManipulationStarting);

            m_container.ManipulationStarted -= new EventHandler<ManipulationStartedEventArgs>(m_container_ManipulationStarted);
            m_container.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(m_container_ManipulationStarted);

            m_container.ManipulationCompleted -= new EventHandler<ManipulationCompletedEventArgs>(m_container_ManipulationCompleted);
            m_container.ManipulationCompleted += new EventHandler<ManipulationCompletedEventArgs>(m_container_ManipulationCompleted);
            m_container.ManipulationDelta -= new EventHandler<ManipulationDeltaEventArgs>(m_container_ManipulationDelta);
            m_container.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(m_container_ManipulationDelta);

            m_container.MouseWheel -= new MouseWheelEventHandler(m_container_MouseWheel);
            m_container.MouseWheel += new MouseWheelEventHandler(m_container_MouseWheel);

            m_container.SizeChanged -= new SizeChangedEventHandler(m_container_SizeChanged);
            m_container.SizeChanged += new SizeChangedEventHandler(m_container_SizeChanged);

            // Container-level pointer handlers, which let a press anywhere in the container drag
            // this thumb.
            if (PannerMode)
            {
                m_container.TouchDown -= new EventHandler<TouchEventArgs>(m_container_TouchDown);
                m_container.TouchDown += new EventHandler<TouchEventArgs>(m_container_TouchDown);

                m_container.TouchUp -= new EventHandler<TouchEventArgs>(m_container_TouchUp);
                m_container.TouchUp += new EventHandler<TouchEventArgs>(m_container_TouchUp);

                m_container.TouchMove -= new EventHandler<TouchEventArgs>(m_container_TouchMove);
                m_container.TouchMove += new EventHandler<TouchEventArgs>(m_container_TouchMove);

                m_container.MouseDown -= new MouseButtonEventHandler(m_container_MouseDown);
                m_container.MouseDown += new MouseButtonEventHandler(m_container_MouseDown);

                m_container.MouseUp -= new MouseButtonEventHandler(m_container_MouseUp);
                m_container.MouseUp += new MouseButtonEventHandler(m_container_MouseUp);

                m_container.MouseMove -= new MouseEventHandler(m_container_MouseMove);
                m_container.MouseMove += new MouseEventHandler(m_container_MouseMove);
            }
        }

        /// <summary>
        /// Resets every EQThumbBox child to z-index 0 and then lifts the given element to 1, so
        /// only that element is raised above the others.
        /// </summary>
        private void BringToFront(FrameworkElement element)
        {
            if (m_container == null)
            {
                return;
            }

            // clear ZIndex
            foreach (PRIRORA.WpfCustomControls.EQThumbBox groupBox in m_container.Children.OfType<PRIRORA.WpfCustomControls.EQThumbBox>())
            {
                Panel.SetZIndex(groupBox, 0);
            }

            // set ZIndex to top
            Panel.SetZIndex(element, 1);
        }

        /// <summary>
        /// Maps the element's top-left and bottom-right corners into container coordinates.
        /// Rect(Point, Point) yields the rectangle spanning both points.
        /// </summary>
        private Rect GetBoundsInContainer(FrameworkElement element)
        {
            DesignerProperties.GetIsInDesignMode(this);

            GeneralTransform gt = element.TransformToAncestor(m_container);

            Point pLeftUpper = gt.Transform(new Point(0.0, 0.0)); //x=0,y=0
            Point pRightDown = gt.Transform(new Point(element.ActualWidth, element.ActualHeight));

            return new Rect(pLeftUpper, pRightDown);
        }

        /// <summary>
        /// Finds another EQThumbBox in the container whose bounds intersect this box, raises it,
        /// and calls Press on each of its InvisibleButton children. It acts on the first match
        /// only.
        /// </summary>
        private void PressOverlappingGroupBox()
        {
            if ((m_container == null) || (m_groupBox == null))
            {
                return;
            }

            foreach (FrameworkElement groupBox in m_container.Children.Cast<FrameworkElement>().Where(element => (element is PRIRORA.WpfCustomControls.EQThumbBox) &&
                !object.ReferenceEquals(element, m_groupBox)).Where(element => GetBoundsInContainer(element).IntersectsWith(GetBoundsInContainer(m_groupBox))))
            {
                BringToFront(groupBox);
                foreach (PRIRORA.BrariTor.Views.InvisibleButton button in ((PRIRORA.WpfCustomControls.EQThumbBox)groupBox).Children.OfType<PRIRORA.BrariTor.Views.InvisibleButton>())
                {
                    button.Press();
                }
                break;  // i know it can be only 1 child
            }
        }

        /// <summary>
        /// Converts the double-click time, taken as milliseconds, into Stopwatch ticks. With a
        /// Frequency of 10,000,000 and 500 ms, the limit is 5,000,000 ticks. Multiplying before
        /// dividing keeps the integer result exact.
        /// </summary>
        private bool IsDoubleClick(long timestamp)
        {
            long elapsed = timestamp - m_lastClickTimestamp;
            return (elapsed < Stopwatch.Frequency * PRIRORA.WpfCustomControls.Win32API.GetDoubleClickTime() / 1000);
        }

        private static bool ExceedsMoveThreshold(Vector delta)
        {
            return (Math.Abs(delta.X) > MouseMoveDeltaThreshold) || (Math.Abs(delta.Y) > MouseMoveDeltaThreshold);
        }

        /// <summary>
        /// Drag mode measures in container coordinates, because the box is not moved by the pointer
        /// there. Other modes measure relative to this control.
        /// </summary>
        private Point GetMousePosition(MouseEventArgs e)
        {
            if (!m_isDragMode)
            {
                return e.GetPosition(this);
            }
            return e.GetPosition(m_container);
        }

        /// <summary>
        /// Touch counterpart of GetMousePosition, passed to the touch tracker so both input kinds
        /// share one frame of reference.
        /// </summary>
        private TouchPoint GetTouchPoint(TouchEventArgs e)
        {
            if (!m_isDragMode)
            {
                return e.GetTouchPoint(this);
            }
            return e.GetTouchPoint(m_container);
        }


        /// <summary>
        /// Scale.X is the scale factor of this delta. With a range of 10 and Value 5: pinching to
        /// 0.9 gives a difference of 1 and a new value of 6 (4 with ScaleUp); spreading to 1.1
        /// gives -1 and a new value of 4. At least two manipulators are required. A result within
        /// 0.01 of Value leaves the event unhandled.
        /// </summary>
        private void HandlePinch(ManipulationDeltaEventArgs e)
        {
            if (!m_isScaleMode)
            {
                return;
            }

            // i'm not interested in other stuff
            if (e.Manipulators.Count() < 2)
            {
                return;
            }

            double range = AbsRange;
            if (range == 0)
            {
                return;
            }
            m_currentValue = Value;
            double dif = (1 - e.DeltaManipulation.Scale.X) * range;
            if (ScaleUp)
            {
                m_currentValue -= dif;
            }
            else
            {
                m_currentValue += dif;
            }
            m_currentValue = Utils.TextFileInvokerStubLoader.ConnectWindow(m_currentValue, MinValue, MaxValue);

            if (!HasChanged(Value, m_currentValue))
            {
                return;
            }
            Value = m_currentValue;
            e.Handled = true;
        }

        /// <summary>
        /// Each wheel event moves Value by one twentieth of the range, whatever the size of the
        /// delta. With a range of 10 that is 0.5: up increases Value, down decreases it.
        /// </summary>
        private void HandleMouseWheel(MouseWheelEventArgs e)
        {
            if (!m_isScaleMode)
            {
                return;
            }

            double range = AbsRange;
            if (range == 0)
            {
                return;
            }
            m_currentValue = Value;
            double delta = range / 20;
            if (e.Delta > 0)
            {
                m_currentValue += delta;
            }
            else
            {
                m_currentValue -= delta;
            }
            m_currentValue = Utils.TextFileInvokerStubLoader.ConnectWindow(m_currentValue, MinValue, MaxValue);

            if (!HasChanged(Value, m_currentValue))
            {
                return;
            }
            Value = m_currentValue;
            e.Handled = true;
        }

        /// <summary>
        /// Clamps DragLocation into the container. With width 300, a box 40 wide and a limit of 5,
        /// an X of 290 becomes 255. VCenter and VBottom then override the top; only if neither is
        /// set does HRight override the left, using the container's actual width rather than
        /// AvailableWidth.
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

            Point position = DragLocation;

            // Calculate the horizontal position		
            double left = position.X;
            if (left > AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit)
            {
                left = AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
            }
            else if (left < LeftRightLimit)
            {
                left = LeftRightLimit;
            }

            // Calculate the vertical position		
            double top = position.Y;
            if (top > AvailableHeight - m_groupBox.ActualHeight)
            {
                top = AvailableHeight - m_groupBox.ActualHeight;
            }
            else if (top < 0)
            {
                top = 0;
            }
            if (VCenter)
            {
                top = (AvailableHeight - m_groupBox.ActualHeight) / 2;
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
        /// Value to position, for the positional modes only. During a mouse drag it only re-raises
        /// the position notification, so a Value written back from the drag does not pull the box
        /// away from the pointer. Vertical example with height 200, a box 20 high, range 10, Value
        /// 2.5 and no offset: top = 180 - 2.5*180/10 = 135. Horizontal with width 300: left =
        /// 2.5*280/10 = 70.
        /// </summary>
        private void UpdatePositionFromValue()
        {
            if (m_isScaleMode || m_isDragMode)
            {
                return;
            }

            if ((m_container == null) || (m_groupBox == null))
            {
                return;
            }

            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (m_isMouseDown || m_groupBox.MouseDragged)
                {
                    m_groupBox.RaisePositionChangedEvent();
                    return;
                }
            }

            if (m_groupBox.Visibility != Visibility.Visible)
            {
                return;
            }

            double range = AbsRange;
            if (range == 0)
            {
                return;
            }

            double value = Value;
            if (Inversed)
            {
                value = MaxValue - value;
            }
            m_currentValue = value;

            double offset;
            switch (Orientation)
            {
                case PRIRORA.BrariTor.Helper.ControlOrientation.Vertical:
                    offset = YOffset + (AvailableHeight - m_groupBox.ActualHeight) - value * (AvailableHeight - m_groupBox.ActualHeight) / range;
                    Canvas.SetTop(VisualBoundingParent, offset);
                    if (HRight)
                    {
                        offset = m_container.ActualWidth - m_groupBox.ActualWidth;
                        Canvas.SetLeft(VisualBoundingParent, offset);
                    }
                    break;
                case PRIRORA.BrariTor.Helper.ControlOrientation.Horizontal:
                    offset = XOffset + (value * (AvailableWidth - m_groupBox.ActualWidth)) / range;
                    Canvas.SetLeft(VisualBoundingParent, offset);
                    if (VCenter)
                    {
                        offset = (m_container.ActualHeight - m_groupBox.ActualHeight) / 2;
                        Canvas.SetTop(VisualBoundingParent, offset);
                    }
                    else if (VBottom)
                    {
                        offset = m_container.ActualHeight - m_groupBox.ActualHeight;
                        Canvas.SetTop(VisualBoundingParent, offset);
                    }
                    break;
                case PRIRORA.BrariTor.Helper.ControlOrientation.Diagonal:
                    offset = YOffset + AvailableHeight - m_groupBox.ActualHeight - value * (AvailableHeight - m_groupBox.ActualHeight) / range;
                    Canvas.SetTop(VisualBoundingParent, offset);
                    offset = XOffset + (value * (AvailableWidth - m_groupBox.ActualWidth)) / range;
                    Canvas.SetLeft(VisualBoundingParent, offset);
                    break;
            }

            m_groupBox.RaisePositionChangedEvent();
        }

        /// <summary>
        /// Position to value, the inverse of UpdatePositionFromValue. A top of 135 in the vertical
        /// example gives 10 - 135*10/180 = 2.5; a left of 70 gives 70*10/280 = 2.5. Diagonal reads
        /// only the top. Orientations not listed, which are not filtered out by the mode checks
        /// above, throw NotSupportedException.
        /// </summary>
        private void UpdateValueFromPosition()
        {
            if (m_isScaleMode || m_isDragMode)
            {
                return;
            }

            if ((m_container == null) || (m_groupBox == null))
            {
                return;
            }

            if (m_groupBox.Visibility != Visibility.Visible)
            {
                return;
            }

            double range = AbsRange;
            if (range == 0)
            {
                return;
            }

            double result;

            switch (Orientation)
            {
                case PRIRORA.BrariTor.Helper.ControlOrientation.Vertical:
                case PRIRORA.BrariTor.Helper.ControlOrientation.Diagonal:
                    double top = Canvas.GetTop(VisualBoundingParent);
                    result = range - ((top - YOffset) * range / (AvailableHeight - m_groupBox.ActualHeight));
                    break;
                case PRIRORA.BrariTor.Helper.ControlOrientation.Horizontal:
                    double left = Canvas.GetLeft(VisualBoundingParent);
                    result = ((left - XOffset) * range) / (AvailableWidth - m_groupBox.ActualWidth);
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (Inversed)
            {
                result = MaxValue - result;
            }

            result = Utils.TextFileInvokerStubLoader.ConnectWindow(result, MinValue, MaxValue);

            // Value is written only when it differs by at least 0.01. The write re-enters
            // UpdatePositionFromValue through the property callback.
            if (!HasChanged(Value, result))
            {
                return;
            }
            Value = result;
        }

        /// <summary>
        /// Turns a pointer offset into a fraction of the free travel. VerticalDrag negates Y, so
        /// dragging up increases the value; every other drag orientation uses X. With width 300, a
        /// box 20 wide and X 56, the fraction is 0.2; times a range of 10 that is 2. A start of 3
        /// then gives 5, or 1 when Inversed. Without a recorded start, the current Value is used.
        /// </summary>
        private void UpdateValueFromDrag(Vector offset)
        {
            double range = AbsRange;
            if (range == 0 || m_groupBox == null)
            {
                return;
            }

            if (m_groupBox.Visibility != Visibility.Visible)
            {
                return;
            }

            double delta;
            if (Orientation == PRIRORA.BrariTor.Helper.ControlOrientation.VerticalDrag)
            {
                delta = -offset.Y / (AvailableHeight - m_groupBox.ActualHeight);
            }
            else
            {
                delta = offset.X / (AvailableWidth - m_groupBox.ActualWidth);
            }
            double distance = delta * range;


            double start = m_dragStartValue;
            if (Inversed)
            {
                if (start != InvalidValue)
                {
                    distance = start - distance;
                }
                else
                {
                    distance = Value - distance;
                }
            }
            else
            {
                if (start != InvalidValue)
                {
                    distance = start + distance;
                }
                else
                {
                    distance = Value + distance;
                }
            }

            distance = Utils.TextFileInvokerStubLoader.ConnectWindow(distance, MinValue, MaxValue);

            if (!HasChanged(distance, Value))
            {
                return;
            }
            Value = distance;
            m_currentValue = distance;
        }

        /// <summary>
        /// Drag mode only converts the offset into a Value. Otherwise the box moves horizontally
        /// unless HRight or Diagonal is set, and vertically unless VCenter or VBottom is set, each
        /// axis clamped to its travel. Diagonal therefore follows only the vertical pointer motion
        /// here. m_groupBox_LocationChanged is the handler that turns a box location change into a
        /// new Value.
        /// </summary>
        private void MoveThumb(Vector offset)
        {
            if (m_groupBox == null || m_container == null)
            {
                return;
            }

            if (m_isDragMode)
            {
                UpdateValueFromDrag(offset);
                return;
            }

            if (!HRight && (Orientation != PRIRORA.BrariTor.Helper.ControlOrientation.Diagonal))
            {
                double horizontal = Canvas.GetLeft(VisualBoundingParent) + offset.X;
                if (horizontal < XOffset + LeftRightLimit)
                {
                    horizontal = XOffset + LeftRightLimit;
                }
                else if (horizontal > (XOffset + AvailableWidth) - m_groupBox.ActualWidth - LeftRightLimit)
                {
                    horizontal = XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
                }
                Canvas.SetLeft(VisualBoundingParent, horizontal);
            }

            if (!VCenter && !VBottom)
            {
                double vertical = Canvas.GetTop(VisualBoundingParent) + offset.Y;
                if (vertical < YOffset)
                {
                    vertical = YOffset;
                }
                else if (vertical > YOffset + AvailableHeight - m_groupBox.ActualHeight)
                {
                    vertical = YOffset + AvailableHeight - m_groupBox.ActualHeight;
                }
                Canvas.SetTop(VisualBoundingParent, vertical);
            }
            m_groupBox.RaiseLocationChangedEvent();
        }

        /// <summary>
        /// A selected box uses the control's Foreground for its label, shows the selection grid and
        /// is raised to the top. An unselected box leaves the z-order as it is.
        /// </summary>
        private void UpdateSelectionState()
        {
            if (m_groupBox == null)
            {
                return;
            }

            if (m_groupBox.Selected)
            {
                valueLabel.Foreground = Foreground;
                selectionGrid.Opacity = 1;
                BringToFront(VisualBoundingParent);
            }
            else
            {
                if (m_hasCustomStyle)
                {
                    valueLabel.Foreground = ThumbColor;
                }
                else
                {
                    valueLabel.Foreground = Brushes.Black;
                }
                selectionGrid.Opacity = 0;
            }
        }

        /// <summary>
        /// Differences under 0.01 count as unchanged, so 2.500 against 2.509 writes nothing. A
        /// position-to-value-to-position round trip that differs only by rounding therefore does
        /// not rewrite Value.
        /// </summary>
        private static bool HasChanged(double oldValue, double newValue)
        {
            return Math.Abs(oldValue - newValue) >= 0.01;
        }

        #endregion

        #region UserControl events

        /// <summary>
        /// The containers must be found before handlers are attached and before any placement,
        /// because all of these read m_groupBox and m_container. Both placement calls run; each
        /// returns early outside its own mode.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            FindContainers();
            AttachEventHandlers();
            UpdatePositionFromValue();
            UpdateDragPosition();

        }

        void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateSelectionState();
        }

        void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (InputValid != PRIRORA.NetworkTypes.InputValidity.Connected)
            {
                return;
            }

            if (ShouldHandleManipulation)
            {
                HandleMouseWheel(e);
            }
        }

        /// <summary>
        /// Single-finger manipulations are always turned off here (when connected), so one finger
        /// reaches the touch handlers instead. In scale handling the manipulation is limited to
        /// scaling, with the container as its reference frame.
        /// </summary>
        void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (InputValid != PRIRORA.NetworkTypes.InputValidity.Connected)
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
        /// Sets the box's pinch flag, which m_container_TouchMove checks to stop touch dragging
        /// while two fingers are scaling. This step does not check InputValid.
        /// </summary>
        void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (ShouldHandleManipulation)
            {
                m_groupBox.inPinchMode = true;
            }
        }

        void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (InputValid != PRIRORA.NetworkTypes.InputValidity.Connected)
            {
                return;
            }

            if (ShouldHandleManipulation)
            {
                HandlePinch(e);
            }
        }

        /// <summary>
        /// Releases mouse capture and clears the pinch flag that ManipulationStarted set.
        /// </summary>
        void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (InputValid != PRIRORA.NetworkTypes.InputValidity.Connected)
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

        void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
        {
            UpdateValueFromPosition();
        }

        /// <summary>
        /// This control passes itself to RaiseLocationChangedEndEvent when a press ends. When the
        /// event's Source is this control, nothing is forwarded; otherwise GroupMouseLeftButtonUp
        /// bubbles up.
        /// </summary>
        void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
        {
            if (!object.ReferenceEquals(e.Source, this))
            {
                RaiseGroupMouseLeftButtonUpEvent();
            }
        }

        /// <summary>
        /// The stored value is discarded and the box is re-placed from Value, because the size of
        /// the travel has changed.
        /// </summary>
        void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_currentValue = InvalidValue;
            UpdatePositionFromValue();
        }

        #endregion

        #region thumb events

        /// <summary>
        /// Capture makes the thumb keep receiving moves outside its bounds. It is taken only if
        /// HandleMouseDown accepted the press.
        /// </summary>
        private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (HandleMouseDown(e))
            {
                Mouse.Capture(thumbEllipse);
            }
        }

        /// <summary>
        /// Records the press point in the current mode's frame and the starting Value, then marks
        /// the box as dragged and the control as pressed. It returns false, and the caller takes no
        /// capture, when input is invalid or the containers are missing.
        /// </summary>
        protected bool HandleMouseDown(MouseButtonEventArgs e)
        {
            if (InputValid != PRIRORA.NetworkTypes.InputValidity.Connected)
            {
                return false;
            }

            if (m_groupBox == null || m_container == null)
            {
                return false;
            }

            m_mouseDownPoint = GetMousePosition(e);
            m_dragStartValue = Value;
            m_groupBox.MouseDragged = true;
            m_isMouseDown = true;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(sender, e);
        }

        /// <summary>
        /// Shared by the thumb and container move handlers. Because a move can reach both handlers
        /// as it bubbles, only the handler whose sender holds mouse capture moves the thumb, so one
        /// move is never applied twice.
        /// </summary>
        protected void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (InputValid != PRIRORA.NetworkTypes.InputValidity.Connected)
            {
                return;
            }

            if ((e.LeftButton != MouseButtonState.Pressed) || !m_isMouseDown)
            {
                return;
            }

            Vector offset = GetMousePosition(e) - m_mouseDownPoint;
            if (!ExceedsMoveThreshold(offset))
            {
                return;
            }

            if (!object.Equals(Mouse.Captured, sender))
            {
                return;
            }
            MoveThumb(offset);
        }

        private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HandleMouseUp(e);
        }

        /// <summary>
        /// The drag flags are cleared before UpdatePositionFromValue, so the box snaps to the
        /// position for the final Value (a Diagonal box also catches up horizontally). The
        /// double-click test compares against the previous release before this release's timestamp
        /// replaces it.
        /// </summary>
        protected void HandleMouseUp(MouseButtonEventArgs e)
        {
            if (InputValid != PRIRORA.NetworkTypes.InputValidity.Connected)
            {
                return;
            }

            if (m_groupBox == null)
            {
                return;
            }

            m_groupBox.MouseDragged = false;
            m_isMouseDown = false;
            Mouse.Capture(null);
            long timestamp = Stopwatch.GetTimestamp();
            if (IsDoubleClick(timestamp))
            {
                PressOverlappingGroupBox();
            }

            m_lastClickTimestamp = timestamp;
            UpdatePositionFromValue();
            m_groupBox.RaiseLocationChangedEndEvent(this);
            m_dragStartValue = InvalidValue;
            IsPressed = false;
        }

        /// <summary>
        /// The touch is marked handled even when rejected, so it does not also reach the
        /// container's TouchDown handler.
        /// </summary>
        private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (HandleTouchDown(e))
            {
                Mouse.Capture(thumbEllipse);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The touch tracker decides whether this touch starts a drag; only then are the start
        /// value and IsPressed recorded.
        /// </summary>
        protected bool HandleTouchDown(TouchEventArgs e)
        {
            if (m_container == null)
            {
                return false;
            }

            if (InputValid != PRIRORA.NetworkTypes.InputValidity.Connected)
            {
                return false;
            }

            if (!m_touchTracker.ProcessTouchDown(e, thumbEllipse))
            {
                return false;
            }

            m_dragStartValue = Value;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_TouchMove(object sender, TouchEventArgs e)
        {
            HandleTouchMove(e);
        }

        /// <summary>
        /// The tracker supplies the offset for this touch, which then follows the same MoveThumb
        /// path as the mouse.
        /// </summary>
        protected void HandleTouchMove(TouchEventArgs e)
        {
            if (m_container == null)
            {
                return;
            }

            if (InputValid != PRIRORA.NetworkTypes.InputValidity.Connected)
            {
                return;
            }

            Vector offset;
            if (!m_touchTracker.ProcessTouchMove(e, out offset))
            {
                return;
            }

            MoveThumb(offset);
            e.Handled = true;
        }

        private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
        {
            HandleTouchUp(e);
        }

        /// <summary>
        /// When input is not Connected, IsPressed is still cleared, so a press cannot stay stuck.
        /// Unlike HandleMouseUp, this path does not re-place the box from Value.
        /// </summary>
        protected void HandleTouchUp(TouchEventArgs e)
        {
            if (m_groupBox == null)
            {
                return;
            }

            if (InputValid != PRIRORA.NetworkTypes.InputValidity.Connected)
            {
                IsPressed = false;
                e.Handled = true;
                return;
            }

            bool isDoubleTap;
            if (!m_touchTracker.ProcessTouchUp(e, out isDoubleTap))
            {
                return;
            }

            if (isDoubleTap)
            {
                PressOverlappingGroupBox();
            }

            Mouse.Capture(null);
            m_dragStartValue = InvalidValue;
            m_groupBox.RaiseLocationChangedEndEvent(this);
            IsPressed = false;
            e.Handled = true;
        }

        #endregion

        #region m_container events (for now only if isinpannermode)

        /// <summary>
        /// Runs only when nothing already holds capture, so a press already captured by the thumb's
        /// own handler is not handled a second time here.
        /// </summary>
        private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured != null)
            {
                return;
            }

            if (HandleMouseDown(e))
            {
                // Capturing the container makes its own move handler pass the capture test in
                // DoMouseMove.
                Mouse.Capture(sender as PRIRORA.WpfCustomControls.EQThumbContainer);
            }
        }

        private void m_container_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(sender, e);
        }

        private void m_container_MouseUp(object sender, MouseButtonEventArgs e)
        {
            HandleMouseUp(e);
        }

        /// <summary>
        /// Touch counterpart of m_container_MouseDown, using the same capture test to skip touches
        /// the thumb already took.
        /// </summary>
        private void m_container_TouchDown(object sender, TouchEventArgs e)
        {
            if (Mouse.Captured != null)
            {
                return;
            }

            if (HandleTouchDown(e))
            {
                Mouse.Capture(sender as PRIRORA.WpfCustomControls.EQThumbContainer);
            }
        }

        /// <summary>
        /// Touch dragging is ignored while the box is in pinch mode, so a pinch does not also move
        /// the thumb.
        /// </summary>
        private void m_container_TouchMove(object sender, TouchEventArgs e)
        {
            if (m_groupBox.inPinchMode)
            {
                return;
            }

            HandleTouchMove(e);
        }

        private void m_container_TouchUp(object sender, TouchEventArgs e)
        {
            HandleTouchUp(e);
        }

        #endregion
    }
}

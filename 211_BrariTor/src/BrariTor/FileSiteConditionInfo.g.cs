using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ControlOrientation = PRIRORA.BrariTor.Helper.ControlOrientation;
using InputValidity = PRIRORA.NetworkTypes.InputValidity;
using OutputValidity = PRIRORA.NetworkTypes.OutputValidity;

namespace BrariTor {
    
    /// <summary>
    /// PlotThumb
    /// </summary>
    internal class PlotThumb : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private const double InvalidValue = -1d;

        private const int MouseMoveDeltaThreshold = 1;

        private bool _contentLoaded;

        private readonly bool m_hasCustomThumbStyle;
        
        protected PRIRORA.WpfCustomControls.EQThumbContainer m_container;

        protected PRIRORA.WpfCustomControls.EQThumbBox m_groupBox;

        private bool m_mouseDragging;

        private bool m_isScaleMode;

        private bool m_isDragMode;

        private readonly PRIRORA.WpfCustomControls.PlotManipulation.TouchThumbDragTracker m_touchTracker;

        private double m_absRange;

        internal PlotThumb userControl;

        internal System.Windows.Media.Animation.BeginStoryboard beginStoryboard1;

        internal System.Windows.Media.Animation.BeginStoryboard beginStoryboard2;

        internal System.Windows.Media.Animation.BeginStoryboard beginStoryboard3;

        internal System.Windows.Media.Animation.BeginStoryboard beginStoryboard4;

        internal System.Windows.Controls.Control customThumb;

        internal System.Windows.Controls.Grid selectionGrid;

        internal System.Windows.Shapes.Ellipse outerEllipse;

        internal System.Windows.Shapes.Ellipse thumbControl;

        internal System.Windows.Controls.Label valueLabel;

        private Point m_mouseDownPosition = new Point(0d, 0d);

        private long m_lastClickTimestamp = Stopwatch.GetTimestamp();

        private double m_currentValue = InvalidValue;

        private double m_dragStartValue = InvalidValue;

        public PlotThumb() {
            InitializeComponent();
            m_touchTracker = new PRIRORA.WpfCustomControls.PlotManipulation.TouchThumbDragTracker(new PRIRORA.WpfCustomControls.PlotManipulation.TouchThumbDragTracker.GetTouchPoint(GetRelativeTouchPoint), (System.Windows.Controls.Primitives.Thumb)null);
            Style customStyle = TryFindResource("CustomThumbStyle") as Style;
            if (customStyle != null) {
                customThumb.Style = customStyle;
                m_hasCustomThumbStyle = true;
            }
            Focusable = false;
            UpdateAbsRange();
            UpdateScaleMode();
            UpdateDragMode();
        }

        public static readonly DependencyProperty PannerModeProperty = DependencyProperty.Register("PannerMode", typeof(bool), typeof(PlotThumb), new PropertyMetadata(false));

        public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register("ThumbColor", typeof(Brush), typeof(PlotThumb), new PropertyMetadata(OnThumbColorPropertyChanged));

        public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register("InputValid", typeof(InputValidity), typeof(PlotThumb), new FrameworkPropertyMetadata(InputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register("OutputValid", typeof(OutputValidity), typeof(PlotThumb), new FrameworkPropertyMetadata(OutputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PlotThumb)d).OnMinValueChanged()));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(10d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PlotThumb)d).OnMaxValueChanged()));

        public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register("LeftRightLimit", typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PlotThumb), new FrameworkPropertyMetadata("0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PlotThumb)d).OnTextChanged()));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(ControlOrientation), typeof(PlotThumb), new FrameworkPropertyMetadata((d, e) => ((PlotThumb)d).OnOrientationChanged()));

        public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register("VCenter", typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false, OnVCenterChanged));

        public static readonly DependencyProperty VBottomProperty = DependencyProperty.Register("VBottom", typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false, OnVBottomChanged));

        public static readonly DependencyProperty HRightProperty = DependencyProperty.Register("HRight", typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false, OnHRightChanged));

        public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register("AvailableSpace", typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(0d, OnAvailableSpaceChanged));

        public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register("RequiredOffset", typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(0d, OnRequiredOffsetChanged));

        public static readonly DependencyProperty InversedProperty = DependencyProperty.Register("Inversed", typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false, OnInversedPropertyChanged));

        public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register("ScaleUp", typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(PlotThumb), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(PlotThumb), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DragLocationProperty = DependencyProperty.Register("DragLocation", typeof(Point), typeof(PlotThumb), new FrameworkPropertyMetadata(new Point(0d, 0d), (d, e) => ((PlotThumb)d).OnDragLocationChanged()));

        public static readonly RoutedEvent GroupMouseLeftButtonUpEvent = EventManager.RegisterRoutedEvent("GroupMouseLeftButtonUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PlotThumb));

        private static bool ValuesDiffer(double first, double second) {
            return Math.Abs(first - second) >= 0.01;
        }

        public bool PannerMode {
            get { return (bool)GetValue(PannerModeProperty); }
            set { SetValue(PannerModeProperty, value); }
        }

        public Brush ThumbColor {
            get { return (Brush)GetValue(ThumbColorProperty); }
            set { SetValue(ThumbColorProperty, value); }
        }

        private static void OnThumbColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ((PlotThumb)source).UpdateSelectionVisuals();
        }

        public InputValidity InputValid {
            get { return (InputValidity)GetValue(InputValidProperty); }
            set { SetValue(InputValidProperty, value); }
        }

        public InputValidity OutputValid {
            get { return (InputValidity)(OutputValidity)GetValue(OutputValidProperty); }
            set { SetValue(OutputValidProperty, (OutputValidity)value); }
        }

        private void OnMinValueChanged() {
            UpdateAbsRange();
        }

        public double MinValue {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        private void OnMaxValueChanged() {
            UpdateAbsRange();
        }

        public double MaxValue {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double LeftRightLimit {
            get { return (double)GetValue(LeftRightLimitProperty); }
            set { SetValue(LeftRightLimitProperty, value); }
        }

        private void OnTextChanged() {
            valueLabel.Content = Text;
        }

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void OnOrientationChanged() {
            UpdateScaleMode();
            UpdateDragMode();
            UpdatePosition();
        }

        public ControlOrientation Orientation {
            get { return (ControlOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnVCenterChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ((PlotThumb)source).UpdatePosition();
        }

        public bool VCenter {
            get { return (bool)GetValue(VCenterProperty); }
            set { SetValue(VCenterProperty, value); }
        }

        private static void OnVBottomChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ((PlotThumb)source).UpdatePosition();
        }

        public bool VBottom {
            get { return (bool)GetValue(VBottomProperty); }
            set { SetValue(VBottomProperty, value); }
        }

        private static void OnHRightChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ((PlotThumb)source).UpdatePosition();
        }

        public bool HRight {
            get { return (bool)GetValue(HRightProperty); }
            set { SetValue(HRightProperty, value); }
        }

        private static void OnAvailableSpaceChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ((PlotThumb)source).UpdatePosition();
        }

        public double AvailableSpace {
            get { return (double)GetValue(AvailableSpaceProperty); }
            set { SetValue(AvailableSpaceProperty, value); }
        }

        private static void OnRequiredOffsetChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ((PlotThumb)source).UpdatePosition();
        }

        public double RequiredOffset {
            get { return (double)GetValue(RequiredOffsetProperty); }
            set { SetValue(RequiredOffsetProperty, value); }
        }

        private static void OnInversedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ((PlotThumb)source).UpdatePosition();
        }

        public bool Inversed {
            get { return (bool)GetValue(InversedProperty); }
            set { SetValue(InversedProperty, value); }
        }

        public bool ScaleUp {
            get { return (bool)GetValue(ScaleUpProperty); }
            set { SetValue(ScaleUpProperty, value); }
        }

        private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ((PlotThumb)source).UpdatePosition();
        }

        public double Value {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsPressed {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        private void OnDragLocationChanged() {
            ApplyDragLocation();
        }

        public Point DragLocation {
            get { return (Point)GetValue(DragLocationProperty); }
            set { SetValue(DragLocationProperty, value); }
        }

        public event RoutedEventHandler GroupMouseLeftButtonUp {
            add { AddHandler(GroupMouseLeftButtonUpEvent, value); }
            remove { RemoveHandler(GroupMouseLeftButtonUpEvent, value); }
        }

        private void RaiseGroupMouseLeftButtonUpEvent() {
            RaiseEvent(new RoutedEventArgs(GroupMouseLeftButtonUpEvent));
        }

        private FrameworkElement VisualBoundingParent {
            get { return m_groupBox; }
        }

        private double AvailableHeight {
            get {
                if (m_container == null) {
                    return 0d;
                }
                if (Orientation != ControlOrientation.Vertical || !(AvailableSpace > 0d)) {
                    return m_container.ActualHeight;
                }
                return AvailableSpace;
            }
        }

        private double AvailableWidth {
            get {
                if (m_container == null) {
                    return 0d;
                }
                if (Orientation != ControlOrientation.Horizontal || !(AvailableSpace > 0d)) {
                    return m_container.ActualWidth;
                }
                return AvailableSpace;
            }
        }

        private double YOffset {
            get {
                if (Orientation == ControlOrientation.Vertical || Orientation == ControlOrientation.Diagonal) {
                    if (AvailableSpace > 0d && Math.Abs(RequiredOffset) > 0d) {
                        return RequiredOffset;
                    }
                }
                return 0d;
            }
        }

        private double XOffset {
            get {
                if (Orientation == ControlOrientation.Horizontal && AvailableSpace > 0d && Math.Abs(RequiredOffset) > 0d) {
                    return RequiredOffset;
                }
                return 0d;
            }
        }

        private double AbsRange {
            get { return m_absRange; }
            set { m_absRange = value; }
        }

        private bool ShouldHandleManipulation {
            get { return m_isScaleMode && m_groupBox.Selected; }
        }

        private void UpdateAbsRange() {
            AbsRange = Math.Abs(MaxValue - MinValue);
        }

        private void UpdateScaleMode() {
            ControlOrientation orientation = Orientation;
            m_isScaleMode = orientation == ControlOrientation.HorizontalScale || orientation == ControlOrientation.VerticalScale;
        }

        private void UpdateDragMode() {
            ControlOrientation orientation = Orientation;
            m_isDragMode = orientation == ControlOrientation.HorizontalDrag || orientation == ControlOrientation.VerticalDrag;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
            base.OnRenderSizeChanged(sizeInfo);
            if (ActualHeight == 0d || ActualWidth == 0d) {
                thumbControl.Margin = new Thickness(0d);
                return;
            }
            thumbControl.Margin = new Thickness(-10d);
        }

        private void FindParents() {
            for (DependencyObject parent = Parent; parent != null; parent = VisualTreeHelper.GetParent(parent)) {
                PRIRORA.WpfCustomControls.EQThumbBox groupBox = parent as PRIRORA.WpfCustomControls.EQThumbBox;
                if (groupBox != null) {
                    m_groupBox = groupBox;
                }
                PRIRORA.WpfCustomControls.EQThumbContainer container = parent as PRIRORA.WpfCustomControls.EQThumbContainer;
                if (container != null) {
                    m_container = container;
                    break;
                }
            }
        }

        private void AttachEvents() {
            m_groupBox.LocationChanged -= m_groupBox_LocationChanged;
            m_groupBox.LocationChanged += m_groupBox_LocationChanged;
            m_groupBox.LocationChangedEnd -= m_groupBox_LocationChangedEnd;
            m_groupBox.LocationChangedEnd += m_groupBox_LocationChangedEnd;
            m_groupBox.SelectionChanged -= m_groupBox_SelectionChanged;
            m_groupBox.SelectionChanged += m_groupBox_SelectionChanged;
            UpdateSelectionVisuals();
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
            if (PannerMode) {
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

        private void BringToFront(FrameworkElement element) {
            if (m_container == null) {
                return;
            }
            foreach (PRIRORA.WpfCustomControls.EQThumbBox box in m_container.Children.OfType<PRIRORA.WpfCustomControls.EQThumbBox>()) {
                Panel.SetZIndex(box, 0);
            }
            Panel.SetZIndex(element, 1);
        }

        private Rect GetBoundsInContainer(FrameworkElement element) {
            GeneralTransform transform = element.TransformToAncestor(m_container);
            Point topLeft = transform.Transform(new Point(0d, 0d));
            Point bottomRight = transform.Transform(new Point(element.ActualWidth, element.ActualHeight));
            return new Rect(topLeft, bottomRight);
        }

        private void PressOverlappingGroupButtons() {
            if (m_container == null || m_groupBox == null) {
                return;
            }
            foreach (FrameworkElement element in m_container.Children.Cast<FrameworkElement>().Where(IsOtherGroupBox).Where(IntersectsGroupBox)) {
                BringToFront(element);
                foreach (PRIRORA.BrariTor.Views.InvisibleButton button in ((PRIRORA.WpfCustomControls.EQThumbBox)element).Children.OfType<PRIRORA.BrariTor.Views.InvisibleButton>()) {
                    button.Press();
                }
                return;
            }
        }

        private bool IsDoubleClick(long timestamp) {
            return timestamp - m_lastClickTimestamp < Stopwatch.Frequency * (long)PRIRORA.WpfCustomControls.Win32API.GetDoubleClickTime() / 1000L;
        }

        private static bool ExceedsMoveThreshold(Vector delta) {
            return Math.Abs(delta.X) > MouseMoveDeltaThreshold || Math.Abs(delta.Y) > MouseMoveDeltaThreshold;
        }

        private Point GetMousePosition(MouseEventArgs e) {
            if (!m_isDragMode) {
                return e.GetPosition(this);
            }
            return e.GetPosition(m_container);
        }

        private TouchPoint GetRelativeTouchPoint(TouchEventArgs e) {
            if (!m_isDragMode) {
                return e.GetTouchPoint(this);
            }
            return e.GetTouchPoint(m_container);
        }

        private void HandlePinch(ManipulationDeltaEventArgs e) {
            if (!m_isScaleMode) {
                return;
            }
            if (e.Manipulators.Count() < 2) {
                return;
            }
            double range = AbsRange;
            if (range == 0d) {
                return;
            }
            m_currentValue = Value;
            double change = (1d - e.DeltaManipulation.Scale.X) * range;
            if (ScaleUp) {
                m_currentValue -= change;
            } else {
                m_currentValue += change;
            }
            m_currentValue = PRIRORA.UtilsLib.Ranges.RangeLimitHelper.RangeLimit(m_currentValue, MinValue, MaxValue);
            if (!ValuesDiffer(Value, m_currentValue)) {
                return;
            }
            Value = m_currentValue;
            e.Handled = true;
        }

        private void HandleMouseWheel(MouseWheelEventArgs e) {
            if (!m_isScaleMode) {
                return;
            }
            double range = AbsRange;
            if (range == 0d) {
                return;
            }
            m_currentValue = Value;
            double step = range / 20d;
            if (e.Delta > 0) {
                m_currentValue += step;
            } else {
                m_currentValue -= step;
            }
            m_currentValue = PRIRORA.UtilsLib.Ranges.RangeLimitHelper.RangeLimit(m_currentValue, MinValue, MaxValue);
            if (!ValuesDiffer(Value, m_currentValue)) {
                return;
            }
            Value = m_currentValue;
            e.Handled = true;
        }

        private void ApplyDragLocation() {
            if (!m_isDragMode) {
                return;
            }
            if (m_groupBox == null) {
                return;
            }
            Point location = DragLocation;
            double left = location.X;
            if (left > AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit) {
                left = AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
            } else if (left < LeftRightLimit) {
                left = LeftRightLimit;
            }
            double top = location.Y;
            if (top > AvailableHeight - m_groupBox.ActualHeight) {
                top = AvailableHeight - m_groupBox.ActualHeight;
            } else if (top < 0d) {
                top = 0d;
            }
            if (VCenter) {
                top = (AvailableHeight - m_groupBox.ActualHeight) / 2d;
            } else if (VBottom) {
                top = AvailableHeight - m_groupBox.ActualHeight;
            } else if (HRight) {
                left = m_container.ActualWidth - m_groupBox.ActualWidth;
            }
            Canvas.SetTop(VisualBoundingParent, top);
            Canvas.SetLeft(VisualBoundingParent, left);
            m_groupBox.RaisePositionChangedEvent();
        }

        private void UpdatePosition() {
            if (m_isScaleMode || m_isDragMode) {
                return;
            }
            if (m_container == null || m_groupBox == null) {
                return;
            }
            if (Mouse.LeftButton == MouseButtonState.Pressed) {
                if (m_mouseDragging || m_groupBox.MouseDragged) {
                    m_groupBox.RaisePositionChangedEvent();
                    return;
                }
            }
            if (m_groupBox.Visibility != Visibility.Visible) {
                return;
            }
            double range = AbsRange;
            if (range == 0d) {
                return;
            }
            double value = Value;
            if (Inversed) {
                value = MaxValue - value;
            }
            m_currentValue = value;
            double position;
            switch (Orientation) {
            case ControlOrientation.Vertical:
                position = YOffset + (AvailableHeight - m_groupBox.ActualHeight) - value * (AvailableHeight - m_groupBox.ActualHeight) / range;
                Canvas.SetTop(VisualBoundingParent, position);
                if (HRight) {
                    position = m_container.ActualWidth - m_groupBox.ActualWidth;
                    Canvas.SetLeft(VisualBoundingParent, position);
                }
                break;
            case ControlOrientation.Horizontal:
                position = XOffset + value * (AvailableWidth - m_groupBox.ActualWidth) / range;
                Canvas.SetLeft(VisualBoundingParent, position);
                if (VCenter) {
                    position = (m_container.ActualHeight - m_groupBox.ActualHeight) / 2d;
                    Canvas.SetTop(VisualBoundingParent, position);
                } else if (VBottom) {
                    position = m_container.ActualHeight - m_groupBox.ActualHeight;
                    Canvas.SetTop(VisualBoundingParent, position);
                }
                break;
            case ControlOrientation.Diagonal:
                position = YOffset + AvailableHeight - m_groupBox.ActualHeight - value * (AvailableHeight - m_groupBox.ActualHeight) / range;
                Canvas.SetTop(VisualBoundingParent, position);
                position = XOffset + value * (AvailableWidth - m_groupBox.ActualWidth) / range;
                Canvas.SetLeft(VisualBoundingParent, position);
                break;
            }
            m_groupBox.RaisePositionChangedEvent();
        }

        private void UpdateValueFromPosition() {
            if (m_isScaleMode || m_isDragMode) {
                return;
            }
            if (m_container == null || m_groupBox == null) {
                return;
            }
            if (m_groupBox.Visibility != Visibility.Visible) {
                return;
            }
            double range = AbsRange;
            if (range == 0d) {
                return;
            }
            double value;
            switch (Orientation) {
            case ControlOrientation.Vertical:
            case ControlOrientation.Diagonal:
                double top = Canvas.GetTop(VisualBoundingParent);
                value = range - top * range / (AvailableHeight - m_groupBox.ActualHeight);
                break;
            case ControlOrientation.Horizontal:
                value = Canvas.GetLeft(VisualBoundingParent) * range / (AvailableWidth - m_groupBox.ActualWidth);
                break;
            default:
                throw new NotSupportedException();
            }
            if (Inversed) {
                value = MaxValue - value;
            }
            value = PRIRORA.UtilsLib.Ranges.RangeLimitHelper.RangeLimit(value, MinValue, MaxValue);
            if (!ValuesDiffer(Value, value)) {
                return;
            }
            Value = value;
        }

        private void DragValue(Vector delta) {
            double range = AbsRange;
            if (range == 0d || m_groupBox == null) {
                return;
            }
            if (m_groupBox.Visibility != Visibility.Visible) {
                return;
            }
            double fraction;
            if (Orientation == ControlOrientation.VerticalDrag) {
                fraction = -delta.Y / (AvailableHeight - m_groupBox.ActualHeight);
            } else {
                fraction = delta.X / (AvailableWidth - m_groupBox.ActualWidth);
            }
            double newValue = fraction * range;
            double startValue = m_dragStartValue;
            if (Inversed) {
                if (startValue != InvalidValue) {
                    newValue = startValue - newValue;
                } else {
                    newValue = Value - newValue;
                }
            } else if (startValue != InvalidValue) {
                newValue = startValue + newValue;
            } else {
                newValue = Value + newValue;
            }
            newValue = PRIRORA.UtilsLib.Ranges.RangeLimitHelper.RangeLimit(newValue, MinValue, MaxValue);
            if (!ValuesDiffer(newValue, Value)) {
                return;
            }
            Value = newValue;
            m_currentValue = newValue;
        }

        private void MoveThumb(Vector delta) {
            if (m_groupBox == null || m_container == null) {
                return;
            }
            if (m_isDragMode) {
                DragValue(delta);
                return;
            }
            if (!HRight && Orientation != ControlOrientation.Diagonal) {
                double left = Canvas.GetLeft(VisualBoundingParent) + delta.X;
                if (left < XOffset + LeftRightLimit) {
                    left = XOffset + LeftRightLimit;
                } else if (left > XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit) {
                    left = XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
                }
                Canvas.SetLeft(VisualBoundingParent, left);
            }
            if (!VCenter && !VBottom) {
                double top = Canvas.GetTop(VisualBoundingParent) + delta.Y;
                if (top < YOffset) {
                    top = YOffset;
                } else if (top > YOffset + AvailableHeight - m_groupBox.ActualHeight) {
                    top = YOffset + AvailableHeight - m_groupBox.ActualHeight;
                }
                Canvas.SetTop(VisualBoundingParent, top);
            }
            m_groupBox.RaiseLocationChangedEvent();
        }

        private void UpdateSelectionVisuals() {
            if (m_groupBox == null) {
                return;
            }
            if (m_groupBox.Selected) {
                valueLabel.Foreground = Foreground;
                selectionGrid.Opacity = 1d;
                BringToFront(VisualBoundingParent);
                return;
            }
            if (m_hasCustomThumbStyle) {
                valueLabel.Foreground = ThumbColor;
            } else {
                valueLabel.Foreground = Brushes.Black;
            }
            selectionGrid.Opacity = 0d;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            FindParents();
            AttachEvents();
            UpdatePosition();
            ApplyDragLocation();
        }

        private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e) {
            UpdateSelectionVisuals();
        }

        private void m_container_MouseWheel(object sender, MouseWheelEventArgs e) {
            if (InputValid != InputValidity.Valid) {
                return;
            }
            if (ShouldHandleManipulation) {
                HandleMouseWheel(e);
            }
        }

        private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e) {
            if (InputValid != InputValidity.Valid) {
                return;
            }
            e.IsSingleTouchEnabled = false;
            if (ShouldHandleManipulation) {
                e.Mode = ManipulationModes.Scale;
                e.ManipulationContainer = m_container;
                e.Handled = true;
            }
        }

        private void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e) {
            if (InputValid != InputValidity.Valid || !ShouldHandleManipulation) {
                return;
            }
            m_groupBox.inPinchMode = true;
        }

        private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e) {
            if (InputValid != InputValidity.Valid) {
                return;
            }
            if (ShouldHandleManipulation) {
                HandlePinch(e);
            }
        }

        private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e) {
            if (InputValid != InputValidity.Valid) {
                return;
            }
            if (ShouldHandleManipulation) {
                Mouse.Capture(null);
                m_groupBox.inPinchMode = false;
                e.Handled = true;
            }
        }

        private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e) {
            UpdateValueFromPosition();
        }

        private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e) {
            if (e.Source != this) {
                RaiseGroupMouseLeftButtonUpEvent();
            }
        }

        private void m_container_SizeChanged(object sender, SizeChangedEventArgs e) {
            m_currentValue = InvalidValue;
            UpdatePosition();
        }

        private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (DoMouseDown(e)) {
                Mouse.Capture(thumbControl);
            }
        }

        protected bool DoMouseDown(MouseButtonEventArgs e) {
            if (InputValid != InputValidity.Valid) {
                return false;
            }
            if (m_groupBox == null || m_container == null) {
                return false;
            }
            m_mouseDownPosition = GetMousePosition(e);
            m_dragStartValue = Value;
            m_groupBox.MouseDragged = true;
            m_mouseDragging = true;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_MouseMove(object sender, MouseEventArgs e) {
            DoMouseMove(sender, e);
        }

        protected void DoMouseMove(object sender, MouseEventArgs e) {
            if (InputValid != InputValidity.Valid) {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed || !m_mouseDragging) {
                return;
            }
            Vector delta = GetMousePosition(e) - m_mouseDownPosition;
            if (!ExceedsMoveThreshold(delta) || !object.Equals(Mouse.Captured, sender)) {
                return;
            }
            MoveThumb(delta);
        }

        private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            DoMouseUp(e);
        }

        protected void DoMouseUp(MouseButtonEventArgs e) {
            if (InputValid != InputValidity.Valid) {
                return;
            }
            if (m_groupBox == null) {
                return;
            }
            m_groupBox.MouseDragged = false;
            m_mouseDragging = false;
            Mouse.Capture(null);
            long timestamp = Stopwatch.GetTimestamp();
            if (IsDoubleClick(timestamp)) {
                PressOverlappingGroupButtons();
            }
            m_lastClickTimestamp = timestamp;
            UpdatePosition();
            m_groupBox.RaiseLocationChangedEndEvent(this);
            m_dragStartValue = InvalidValue;
            IsPressed = false;
        }

        private void ThumbControl_TouchDown(object sender, TouchEventArgs e) {
            if (DoTouchDown(e)) {
                Mouse.Capture(thumbControl);
            }
            e.Handled = true;
        }

        protected bool DoTouchDown(TouchEventArgs e) {
            if (m_container == null) {
                return false;
            }
            if (InputValid != InputValidity.Valid) {
                return false;
            }
            if (!m_touchTracker.ProcessTouchDown(e, thumbControl)) {
                return false;
            }
            m_dragStartValue = Value;
            IsPressed = true;
            return true;
        }

        private void ThumbControl_TouchMove(object sender, TouchEventArgs e) {
            DoTouchMove(e);
        }

        protected void DoTouchMove(TouchEventArgs e) {
            if (m_container == null) {
                return;
            }
            if (InputValid != InputValidity.Valid) {
                return;
            }
            Vector delta;
            if (!m_touchTracker.ProcessTouchMove(e, out delta)) {
                return;
            }
            MoveThumb(delta);
            e.Handled = true;
        }

        private void ThumbControl_TouchUp(object sender, TouchEventArgs e) {
            DoTouchUp(e);
        }

        protected void DoTouchUp(TouchEventArgs e) {
            if (m_groupBox == null) {
                return;
            }
            if (InputValid != InputValidity.Valid) {
                IsPressed = false;
                e.Handled = true;
                return;
            }
            bool isDoubleTap;
            if (!m_touchTracker.ProcessTouchUp(e, out isDoubleTap)) {
                return;
            }
            if (isDoubleTap) {
                PressOverlappingGroupButtons();
            }
            Mouse.Capture(null);
            m_dragStartValue = InvalidValue;
            m_groupBox.RaiseLocationChangedEndEvent(this);
            IsPressed = false;
            e.Handled = true;
        }

        private void m_container_MouseDown(object sender, MouseButtonEventArgs e) {
            if (Mouse.Captured != null) {
                return;
            }
            if (DoMouseDown(e)) {
                Mouse.Capture(sender as PRIRORA.WpfCustomControls.EQThumbContainer);
            }
        }

        private void m_container_MouseMove(object sender, MouseEventArgs e) {
            DoMouseMove(sender, e);
        }

        private void m_container_MouseUp(object sender, MouseButtonEventArgs e) {
            DoMouseUp(e);
        }

        private void m_container_TouchDown(object sender, TouchEventArgs e) {
            if (Mouse.Captured != null) {
                return;
            }
            if (DoTouchDown(e)) {
                Mouse.Capture(sender as PRIRORA.WpfCustomControls.EQThumbContainer);
            }
        }

        private void m_container_TouchMove(object sender, TouchEventArgs e) {
            if (m_groupBox.inPinchMode) {
                return;
            }
            DoTouchMove(e);
        }

        private void m_container_TouchUp(object sender, TouchEventArgs e) {
            DoTouchUp(e);
        }

        private bool IsOtherGroupBox(FrameworkElement element) {
            return element is PRIRORA.WpfCustomControls.EQThumbBox && element != m_groupBox;
        }

        private bool IntersectsGroupBox(FrameworkElement element) {
            return GetBoundsInContainer(element).IntersectsWith(GetBoundsInContainer(m_groupBox));
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/plotthumb.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\HelperUserControls\PlotThumb.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.userControl = ((PlotThumb)(target));
            
            #line 96 "..\..\HelperUserControls\PlotThumb.xaml"
            this.userControl.Loaded += new System.Windows.RoutedEventHandler(this.UserControl_Loaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.beginStoryboard1 = ((System.Windows.Media.Animation.BeginStoryboard)(target));
            return;
            case 3:
            this.beginStoryboard2 = ((System.Windows.Media.Animation.BeginStoryboard)(target));
            return;
            case 4:
            this.beginStoryboard3 = ((System.Windows.Media.Animation.BeginStoryboard)(target));
            return;
            case 5:
            this.beginStoryboard4 = ((System.Windows.Media.Animation.BeginStoryboard)(target));
            return;
            case 6:
            this.customThumb = ((System.Windows.Controls.Control)(target));
            return;
            case 7:
            this.selectionGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 8:
            this.outerEllipse = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 9:
            this.thumbControl = ((System.Windows.Shapes.Ellipse)(target));
            
            #line 149 "..\..\HelperUserControls\PlotThumb.xaml"
            this.thumbControl.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ThumbControl_MouseLeftButtonDown);
            
            #line default
            #line hidden
            
            #line 150 "..\..\HelperUserControls\PlotThumb.xaml"
            this.thumbControl.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.ThumbControl_MouseLeftButtonUp);
            
            #line default
            #line hidden
            
            #line 151 "..\..\HelperUserControls\PlotThumb.xaml"
            this.thumbControl.MouseMove += new System.Windows.Input.MouseEventHandler(this.ThumbControl_MouseMove);
            
            #line default
            #line hidden
            
            #line 153 "..\..\HelperUserControls\PlotThumb.xaml"
            this.thumbControl.TouchUp += new System.EventHandler<System.Windows.Input.TouchEventArgs>(this.ThumbControl_TouchUp);
            
            #line default
            #line hidden
            
            #line 156 "..\..\HelperUserControls\PlotThumb.xaml"
            this.thumbControl.TouchDown += new System.EventHandler<System.Windows.Input.TouchEventArgs>(this.ThumbControl_TouchDown);
            
            #line default
            #line hidden
            
            #line 157 "..\..\HelperUserControls\PlotThumb.xaml"
            this.thumbControl.TouchMove += new System.EventHandler<System.Windows.Input.TouchEventArgs>(this.ThumbControl_TouchMove);
            
            #line default
            #line hidden
            return;
            case 10:
            this.valueLabel = ((System.Windows.Controls.Label)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Helper;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PlotManipulation;

namespace BrariTor
{
    internal class PlotThumb : UserControl, IComponentConnector
    {
        #region Main thumb element, former thumb element
        protected EQThumbContainer container;
        protected EQThumbBox thumbBox;

        //  mouse move offsets
        private const double InvalidValue = -1.0;
        private double startValue = InvalidValue;
        private Point startPoint = new Point(0,0 );
        private long lastMouseUpTimestamp = Stopwatch.GetTimestamp();
        private bool localMouseDrag;
        private const int MouseMoveDeltaThreshold = 1;

        private readonly TouchThumbDragTracker touchTracker;
        #endregion

        #region Scale handling

        private bool isScaleMode;
        private bool isDragMode;

        private double absRange;

        private double currentValue = InvalidValue;

        private readonly bool hasCustomStyle;

        #endregion

        internal PlotThumb thumbRoot;
        internal BeginStoryboard beginStoryboard1;
        internal BeginStoryboard beginStoryboard2;
        internal BeginStoryboard beginStoryboard3;
        internal BeginStoryboard beginStoryboard4;
        internal Control thumbControl;
        internal Grid selectionGrid;
        internal Ellipse innerEllipse;
        internal Ellipse thumbEllipse;
        internal Label valueLabel;
        private bool _contentLoaded;

        public PlotThumb()
        {
            InitializeComponent();

            this.touchTracker = new TouchThumbDragTracker(this.GetTouchPoint, null);

            var style = this.TryFindResource("CustomThumbStyle") as Style;
            if (style != null)
            {
                this.thumbControl.Style = style;
                this.hasCustomStyle = true;
            }

            // Do not allow keyboard focus at thumb level
            this.Focusable = false;

            this.UpdateAbsRange();
            this.UpdateScaleMode();
            this.UpdateDragMode();
        }

        #region Dependency properties

        public static readonly DependencyProperty PannerModeProperty = DependencyProperty.Register("PannerMode", typeof(bool), typeof(PlotThumb),
                                                        new PropertyMetadata(false));

        public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register("ThumbColor", typeof(Brush), typeof(PlotThumb),
                                                        new PropertyMetadata(OnThumbColorPropertyChanged));

        public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register("InputValid", typeof(InputValidity), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(InputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register("OutputValid", typeof(OutputValidity), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(OutputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                      (d, e) => ((PlotThumb)d).OnMinValueChanged()));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                      (d, e) => ((PlotThumb)d).OnMaxValueChanged()));

        public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register("LeftRightLimit", typeof(double), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata("0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                      (d, e) => ((PlotThumb)d).OnTextChanged()));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(ControlOrientation), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata((d, e) => (((PlotThumb)d)).OnOrientationChanged()));

        public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register("VCenter", typeof(bool), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(false, OnVCenterChanged));
        public static readonly DependencyProperty VBottomProperty  = DependencyProperty.Register("VBottom", typeof(bool), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(false, OnVBottomChanged));

        public static readonly DependencyProperty HRightProperty = DependencyProperty.Register("HRight", typeof(bool), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(false, OnHRightChanged));

        public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register("AvailableSpace", typeof(double), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(0.0, OnAvailableSpaceChanged));

        public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register("RequiredOffset", typeof(double), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(0.0, OnRequiredOffsetChanged));

        public static readonly DependencyProperty InversedProperty = DependencyProperty.Register("Inversed", typeof(bool), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(false, OnInversedPropertyChanged));

        public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register("ScaleUp", typeof(bool), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                      OnValuePropertyChanged));

        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        public static readonly DependencyProperty DragLocationProperty = DependencyProperty.Register("DragLocation", typeof(Point), typeof(PlotThumb),
                                                        new FrameworkPropertyMetadata(new Point(0,0),
                                                                                      (d, e) => ((PlotThumb)d).OnDragLocationChanged()));

        public bool PannerMode
        {
            get { return (bool)GetValue(PannerModeProperty);}
            set { SetValue(PannerModeProperty, value); }
        }
        public Brush ThumbColor
        {
            get { return (Brush)GetValue(ThumbColorProperty); }
            set { SetValue(ThumbColorProperty, value); }
        }

        private static void OnThumbColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)(source)).UpdateSelectionState();
        }
        public InputValidity InputValid
        {
            get { return (InputValidity)GetValue(InputValidProperty); }
            set { SetValue(InputValidProperty, value); }
        }
        public InputValidity OutputValid
        {
            get { return (InputValidity)GetValue(OutputValidProperty); }
            set { SetValue(OutputValidProperty, (OutputValidity)value); }
        }

        private void OnMinValueChanged()
        {
            this.UpdateAbsRange();
        }

        public double MinValue
        {
            get { return (double) GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        private void OnMaxValueChanged()
        {
            this.UpdateAbsRange();
        }

        public double MaxValue
        {
            get { return (double) GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double LeftRightLimit
        {
            get { return (double)GetValue(LeftRightLimitProperty); }
            set { SetValue(LeftRightLimitProperty, value); }
        }

        private void OnTextChanged()
        {
            this.valueLabel.Content = this.Text;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void OnOrientationChanged()
        {
            this.UpdateScaleMode();
            this.UpdateDragMode();
            this.UpdatePosition();
        }

        public ControlOrientation Orientation
        {
            get { return (ControlOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnVCenterChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)(source)).UpdatePosition();
        }
        public bool VCenter
        {
            get { return (bool)GetValue(VCenterProperty); }
            set { SetValue(VCenterProperty, value); }
        }
        private static void OnVBottomChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)(source)).UpdatePosition();
        }
        public bool VBottom
        {
            get { return (bool)GetValue(VBottomProperty); }
            set { SetValue(VBottomProperty, value); }
        }
        private static void OnHRightChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)(source)).UpdatePosition();
        }
        public bool HRight
        {
            get { return (bool)GetValue(HRightProperty); }
            set { SetValue(HRightProperty, value); }
        }

        private static void OnAvailableSpaceChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)(source)).UpdatePosition();
        }
        public double AvailableSpace
        {
            get { return (double)GetValue(AvailableSpaceProperty); }
            set { SetValue(AvailableSpaceProperty, value); }
        }
        private static void OnRequiredOffsetChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)(source)).UpdatePosition();
        }
        public double RequiredOffset
        {
            get { return (double)GetValue(RequiredOffsetProperty); }
            set { SetValue(RequiredOffsetProperty, value); }
        }

        private static void OnInversedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)(source)).UpdatePosition();
        }
        public bool Inversed
        {
            get { return (bool)GetValue(InversedProperty); }
            set { SetValue(InversedProperty, value); }
        }
        public bool ScaleUp
        {
            get { return (bool)GetValue(ScaleUpProperty); }
            set { SetValue(ScaleUpProperty, value); }
        }
        private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((PlotThumb)(source)).UpdatePosition();
        }
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        private void OnDragLocationChanged()
        {
            UpdateDragPosition();
        }

        public Point DragLocation
        {
            get { return (Point)GetValue(DragLocationProperty); }
            set { SetValue(DragLocationProperty, value); }
        }
        #endregion

        #region Routed events

        public static readonly RoutedEvent GroupMouseLeftButtonUpEvent = EventManager.RegisterRoutedEvent(
            "GroupMouseLeftButtonUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PlotThumb));

        // Provide CLR event wrapper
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

        private FrameworkElement VisualBoundingParent
        {
            get
            {
                return thumbBox;
            }
        }
        private double AvailableHeight
        {
            get
            {
                if (this.container == null) return 0.0;

                if (this.Orientation != ControlOrientation.Vertical
                    || this.AvailableSpace <= 0.0)
                    return this.container.ActualHeight;

                return this.AvailableSpace;
            }
        }
        private double AvailableWidth
        {
            get
            {
                if (this.container == null) return 0.0;

                if (this.Orientation != ControlOrientation.Horizontal ||
                        this.AvailableSpace <= 0.0)
                    return this.container.ActualWidth;

                return this.AvailableSpace;
            }
        }
        private double YOffset
        {
            get
            {
                if (this.Orientation == ControlOrientation.Vertical || this.Orientation == ControlOrientation.Diagonal)
                    if (this.AvailableSpace > 0 && Math.Abs(this.RequiredOffset) > 0)
                        return this.RequiredOffset;

                return 0.0;
            }
        }
        private double XOffset
        {
            get
            {
                if (this.Orientation == ControlOrientation.Horizontal && this.AvailableSpace > 0 && Math.Abs(this.RequiredOffset) > 0)
                    return this.RequiredOffset;

                return 0.0;
            }
        }
        private double AbsRange
        {
            get { return this.absRange; }
            set { this.absRange = value; }
        }
        private bool ShouldHandleManipulation
        {
            get
            {
                return this.isScaleMode && this.thumbBox.Selected;
            }
        }
        private void UpdateAbsRange()
        {
            this.AbsRange = Math.Abs(this.MaxValue - this.MinValue);
        }
        private void UpdateScaleMode()
        {
            var oo = this.Orientation;
            this.isScaleMode = oo == ControlOrientation.HorizontalScale || oo == ControlOrientation.VerticalScale;
        }
        private void UpdateDragMode()
        {
            var oo = this.Orientation;
            this.isDragMode = oo == ControlOrientation.HorizontalDrag || oo == ControlOrientation.VerticalDrag;
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (this.ActualHeight == 0.0 || this.ActualWidth == 0.0)
                this.thumbEllipse.Margin = new Thickness(0);
            else
                this.thumbEllipse.Margin = new Thickness(-10);
        }
        private void FindParents()
        {
            for (var parent = this.Parent; parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                var b = parent as EQThumbBox;
                if (b != null)
                {
                    this.thumbBox = b;
                }

                var c = parent as EQThumbContainer;
                if (c != null)
                {
                    this.container = c;
                    break;
                }
            }
        }

        private void AttachParentEvents()
        {
            if (this.thumbBox != null)
            {
                this.thumbBox.LocationChanged -= this.m_groupBox_LocationChanged;
                this.thumbBox.LocationChanged += this.m_groupBox_LocationChanged;
                this.thumbBox.LocationChangedEnd -= this.m_groupBox_LocationChangedEnd;
                this.thumbBox.LocationChangedEnd += this.m_groupBox_LocationChangedEnd;
                this.thumbBox.SelectionChanged -= this.m_groupBox_SelectionChanged;
                this.thumbBox.SelectionChanged += this.m_groupBox_SelectionChanged;

                this.UpdateSelectionState();
            }

            if (this.container != null)
            {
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

                //  axis range controlling
                this.container.SizeChanged -= this.m_container_SizeChanged;
                this.container.SizeChanged += this.m_container_SizeChanged;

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
        }
        private void BringToFront(FrameworkElement invoker)
        {
            if (this.container == null) return;

            foreach (var source in this.container.Children.OfType<EQThumbBox>())
            {
                Panel.SetZIndex(source, 0);
            }

            Panel.SetZIndex(invoker, 1);
        }
        private Rect GetBoundsInContainer(FrameworkElement invoker)
        {
            var generalTransform = invoker.TransformToAncestor(this.container);

            var topLeft = generalTransform.Transform(new Point(0, 0));

            var botRight = generalTransform.Transform(new Point(invoker.ActualWidth, invoker.ActualHeight));

            return new Rect(topLeft, botRight);
        }
        private void BringOverlappingThumbToFront()
        {
            if (this.container == null || this.thumbBox == null) return;

            foreach (var element in this.container.Children.Cast<FrameworkElement>()
                                        .Where(this.IsOtherThumbBox)
                                        .Where(this.IntersectsThumbBox))
            {
                BringToFront(element);
                return;
            }
        }
        private bool IsWithinDoubleClickTime(long ended)
        {
            return ended - this.lastMouseUpTimestamp < Stopwatch.Frequency * User32.GetDoubleClickTime() / 1000;
        }

        private static bool ExceedsMoveThreshold(Vector cr)
        {
            return (Math.Abs(cr.X) > PlotThumb.MouseMoveDeltaThreshold || Math.Abs(cr.Y) > PlotThumb.MouseMoveDeltaThreshold);
        }
        private Point GetMousePosition(MouseEventArgs e)
        {
            return !this.isDragMode ? e.GetPosition(this) : e.GetPosition(this.container);
        }
        private TouchPoint GetTouchPoint(TouchEventArgs e)
        {
            return !this.isDragMode ? e.GetTouchPoint(this) : e.GetTouchPoint(this.container);
        }
        private void HandlePinch(ManipulationDeltaEventArgs e)
        {
            if (!this.isScaleMode) return;
            if (e.Manipulators.Count() < 2) return;
            var range = this.AbsRange;
            if (range == 0) return;

            this.currentValue = this.Value;
            var zeta = (1.0 - e.DeltaManipulation.Scale.X)*range;
            if (this.ScaleUp)
                this.currentValue -= zeta;
            else
                this.currentValue += zeta;

            this.currentValue = RangeLimitHelper.RangeLimit(this.currentValue, this.MinValue, this.MaxValue);
            if (!PlotThumb.ValuesDiffer(this.Value, this.currentValue)) return;
            this.Value = this.currentValue;

            e.Handled = true;
        }

        private static bool ValuesDiffer(double left, double right)
        {
            return Math.Abs(left - right) >= 0.01;
        }
        private void HandleMouseWheel(MouseWheelEventArgs e)
        {
            if (!this.isScaleMode) return;
            var range = this.AbsRange;
            if (range == 0) return;
            this.currentValue = this.Value;
            var change = range/20.0;

            if (e.Delta > 0)
                this.currentValue += change;
            else
                this.currentValue -= change;

            this.currentValue = RangeLimitHelper.RangeLimit(this.currentValue, this.MinValue, this.MaxValue);
            if (!PlotThumb.ValuesDiffer(this.Value, this.currentValue)) return;
            this.Value = this.currentValue;
            e.Handled = true;
        }
        private void UpdateDragPosition()
        {
            if (!this.isDragMode) return;
            if (this.thumbBox == null) return;

            var dragLocation = this.DragLocation;

            var offsetX = dragLocation.X;
            if (offsetX > this.AvailableWidth - this.thumbBox.ActualWidth - this.LeftRightLimit)
                offsetX = this.AvailableWidth - this.thumbBox.ActualWidth - this.LeftRightLimit;
            else if (offsetX < this.LeftRightLimit)
                offsetX = this.LeftRightLimit;

            var offsetY = dragLocation.Y;
            if (offsetY > this.AvailableHeight - this.thumbBox.ActualHeight)
                offsetY = this.AvailableHeight - this.thumbBox.ActualHeight;
            else if (offsetY < 0)
                offsetY = 0;

            if (this.VCenter)
            {
                offsetY = (this.AvailableHeight - this.thumbBox.ActualHeight) / 2;
            }
            else if (this.VBottom)
            {
                offsetY = this.AvailableHeight - this.thumbBox.ActualHeight;
            }
            else if (this.HRight)
                offsetX = this.container.ActualWidth - this.thumbBox.ActualWidth;

            Canvas.SetTop(this.VisualBoundingParent, offsetY);
            Canvas.SetLeft(this.VisualBoundingParent, offsetX);

            this.thumbBox.RaisePositionChangedEvent();
        }
        private void UpdatePosition()
        {
            if (this.isScaleMode || this.isDragMode) return;

            if (this.container == null || this.thumbBox == null) return;

            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (this.localMouseDrag || this.thumbBox.MouseDragged)
                {
                    this.thumbBox.RaisePositionChangedEvent();
                    return;
                }
            }

            var thumbBoxVisibility = this.thumbBox.Visibility;
            if (thumbBoxVisibility != Visibility.Visible) return;

            var range = this.AbsRange;
            if (range == 0) return;

            var userInput = this.Value;

            if (this.Inversed)
                userInput = this.MaxValue - userInput;

            this.currentValue = userInput;

            switch (this.Orientation)
            {
                case ControlOrientation.Vertical:
                    var yOffset = this.YOffset + (this.AvailableHeight - this.thumbBox.ActualHeight) -
                                          (userInput*(this.AvailableHeight - this.thumbBox.ActualHeight)/range);
                    Canvas.SetTop(this.VisualBoundingParent, yOffset);

                    if (this.HRight)
                    {
                        yOffset = this.container.ActualWidth - this.thumbBox.ActualWidth;
                        Canvas.SetLeft(this.VisualBoundingParent, yOffset);
                    }
                    break;
                case ControlOrientation.Horizontal:
                    var xOffset = this.XOffset + userInput * (this.AvailableWidth - this.thumbBox.ActualWidth)/range;
                    Canvas.SetLeft(this.VisualBoundingParent, xOffset);

                    if (this.VCenter)
                    {
                        xOffset = (this.container.ActualHeight - thumbBox.ActualHeight)/2;
                        Canvas.SetTop(VisualBoundingParent, xOffset);
                    }
                    else if (this.VBottom)
                    {
                        xOffset = this.container.ActualHeight - this.thumbBox.ActualHeight;
                        Canvas.SetTop(this.VisualBoundingParent, xOffset);
                    }
                    break;
                case ControlOrientation.Diagonal:
                    var oo = this.YOffset + this.AvailableHeight - this.thumbBox.ActualHeight -
                                          (userInput * (this.AvailableHeight - this.thumbBox.ActualHeight) / range);
                    var nn = this.XOffset + userInput * (this.AvailableWidth - this.thumbBox.ActualWidth)/range;
                    Canvas.SetTop(this.VisualBoundingParent, oo);
                    Canvas.SetLeft(this.VisualBoundingParent, nn);
                    break;
            }

            this.thumbBox.RaisePositionChangedEvent();
        }

        void UpdateValueFromPosition()
        {
            if (this.isScaleMode || this.isDragMode) return;
            if (this.container == null || this.thumbBox == null) return;

            if (this.thumbBox.Visibility != Visibility.Visible) return;

            var abRange = this.AbsRange;
            if (abRange == 0)
                return;

            double userInput;
            switch (this.Orientation)
            {
                case ControlOrientation.Vertical:
                case ControlOrientation.Diagonal:
                    var top = Canvas.GetTop(this.VisualBoundingParent) - this.YOffset;
                    userInput = abRange -
                                 (top*abRange/(this.AvailableHeight - this.thumbBox.ActualHeight));
                    break;
                case ControlOrientation.Horizontal:
                    var left = Canvas.GetLeft(this.VisualBoundingParent) - this.XOffset;
                    userInput = left*abRange/(this.AvailableWidth - this.thumbBox.ActualWidth);
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (this.Inversed)
                userInput = this.MaxValue - userInput;

            userInput = RangeLimitHelper.RangeLimit(userInput, this.MinValue, this.MaxValue);
            if (!PlotThumb.ValuesDiffer(this.Value, userInput)) return;
            this.Value = userInput;
        }
        private void UpdateDragValue(Vector cr)
        {
            var range = this.AbsRange;
            if (range == 0 || this.thumbBox == null) return;
            if (this.thumbBox.Visibility != Visibility.Visible) return;

            double val;

            if (this.Orientation == ControlOrientation.VerticalDrag)
                val = (-cr.Y)/(this.AvailableHeight - this.thumbBox.ActualHeight)*range;
            else
                val = cr.X / (this.AvailableWidth - this.thumbBox.ActualWidth) * range;

            var oldValue = val;

            var oldOldValue = this.startValue;
            if (Inversed)
            {
                if (oldOldValue != InvalidValue)
                    oldValue = oldOldValue - oldValue;
                else
                    oldValue = Value - oldValue;
            }
            else
            {
                if (oldOldValue != InvalidValue)
                    oldValue = oldOldValue + oldValue;
                else
                    oldValue = Value + oldValue;
            }

            oldValue = RangeLimitHelper.RangeLimit(oldValue, MinValue, MaxValue);

            if (!PlotThumb.ValuesDiffer(oldValue, Value)) return;

            Value = oldValue;

            this.currentValue = oldValue;
        }
        void MoveThumb(Vector cr)
        {
            if (this.thumbBox == null || this.container == null) return;

            if (this.isDragMode)
            {
                this.UpdateDragValue(cr);
                return;
            }

            if (this.Orientation != ControlOrientation.Diagonal && !this.HRight)
            {
                var nn = Canvas.GetLeft(this.VisualBoundingParent) + cr.X;

                if (nn < this.XOffset + this.LeftRightLimit)
                    nn = this.XOffset + this.LeftRightLimit;
                else if (nn >
                         this.XOffset + this.AvailableWidth - this.thumbBox.ActualWidth - this.LeftRightLimit)
                    nn = this.XOffset + this.AvailableWidth - this.thumbBox.ActualWidth - this.LeftRightLimit;

                Canvas.SetLeft(this.VisualBoundingParent, nn);
            }

            if (!this.VCenter && !this.VBottom)
            {
                var oo = Canvas.GetTop(this.VisualBoundingParent) + cr.Y;

                if (oo < this.YOffset)
                    oo = this.YOffset;
                else if (oo > this.YOffset + this.AvailableHeight - this.thumbBox.ActualHeight)
                    oo = this.YOffset + this.AvailableHeight - this.thumbBox.ActualHeight;

                Canvas.SetTop(this.VisualBoundingParent, oo);
            }

            this.thumbBox.RaiseLocationChangedEvent();
        }


        private void UpdateSelectionState()
        {
            if (this.thumbBox == null) return;

            if (this.thumbBox.Selected)
            {
                this.valueLabel.Foreground = this.Foreground;
                this.selectionGrid.Opacity = 1.0;

                this.BringToFront(this.VisualBoundingParent);

            }
            else
            {
                if (this.hasCustomStyle)
                {
                    this.valueLabel.Foreground = this.ThumbColor;
                }
                else
                    this.valueLabel.Foreground = Brushes.Black;

                this.selectionGrid.Opacity = 0.0;
            }

        }

        #region EQThumb Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.FindParents();

            this.AttachParentEvents();
            this.UpdatePosition();
            this.UpdateDragPosition();


        }

        private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateSelectionState();
        }
        #region Mouse events


        #region Mouse event part 3 thumbbox


        private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.InputValid != InputValidity.Valid) return;
            if (this.ShouldHandleManipulation)
            {
                this.HandleMouseWheel(e);
            }
        }
        private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (this.InputValid != InputValidity.Valid) return;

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
            this.thumbBox.inPinchMode = true;
        }

        private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (this.InputValid != InputValidity.Valid) return;

            if (this.ShouldHandleManipulation)
            {
                this.HandlePinch(e);
            }
        }

        private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            this.thumbBox.inPinchMode = false;

            if (this.InputValid != InputValidity.Valid) return;

            if (this.ShouldHandleManipulation)
            {
                Mouse.Capture(null);
                e.Handled = true;
            }

        }
        #endregion
        private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
        {

            this.UpdateValueFromPosition();

        }

        private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
        {
            if (e.Source != this) RaiseGroupMouseLeftButtonUp();

        }

        private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.currentValue = InvalidValue;

            this.UpdatePosition();
        }

        private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.HandleMouseDown(e))
                Mouse.Capture(this.thumbEllipse);
        }
        protected bool HandleMouseDown(MouseButtonEventArgs e)
        {
            if (this.InputValid != InputValidity.Valid) return false;

            if (this.thumbBox == null || this.container == null)
            {
                return false;
            }

            this.startPoint = this.GetMousePosition(e);
            this.startValue = this.Value;


            this.thumbBox.MouseDragged = true;
            this.localMouseDrag = true;


            this.IsPressed = true;
            return true;
        }
        private void ThumbControl_MouseMove(object sender, MouseEventArgs e)
        {
            this.DoMouseMove(sender, e);
        }
        protected void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (this.InputValid != InputValidity.Valid) return;

            if (e.LeftButton != MouseButtonState.Pressed || !this.localMouseDrag)
                return;

            var current = this.GetMousePosition(e);
            var statSize = current - this.startPoint;

            if (!PlotThumb.ExceedsMoveThreshold(statSize)) return;

            if (!Equals(Mouse.Captured, sender)) return;

            this.MoveThumb(statSize);

        }
        private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.HandleMouseUp(e);
        }
        protected void HandleMouseUp(MouseButtonEventArgs e)
        {
            if (this.InputValid != InputValidity.Valid)
            {
                if (this.localMouseDrag)
                {
                    this.localMouseDrag = false;
                    if (this.thumbBox != null)
                        this.thumbBox.MouseDragged = false;
                    Mouse.Capture(null);
                    this.startValue = InvalidValue;
                    this.IsPressed = false;
                }
                return;
            }

            if (this.thumbBox == null) return;

            this.thumbBox.MouseDragged = false;
            this.localMouseDrag = false;
            Mouse.Capture(null);

            var timestamp = Stopwatch.GetTimestamp();
            if (this.IsWithinDoubleClickTime(timestamp))
            {
                this.BringOverlappingThumbToFront();
            }


            this.lastMouseUpTimestamp = timestamp;

            this.UpdatePosition();

            this.thumbBox.RaiseLocationChangedEndEvent(this);

            this.startValue = InvalidValue;
            this.IsPressed = false;
        }

        private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (this.HandleTouchDown(e))
                Mouse.Capture(this.thumbEllipse);

            e.Handled = true;
        }

        protected bool HandleTouchDown(TouchEventArgs e)
        {
            if (this.container == null)
                return false;

            if (this.InputValid != InputValidity.Valid) return false;

            if (!this.touchTracker.ProcessTouchDown(e, thumbEllipse))
                return false;

            this.startValue = this.Value;

            this.IsPressed = true;
            return true;
        }

        private void ThumbControl_TouchMove(object sender, TouchEventArgs e)
        {
            this.HandleTouchMove(e);
        }
        protected void HandleTouchMove(TouchEventArgs e)
        {
            if (this.container == null)
                return;
            if (this.InputValid != InputValidity.Valid) return;
            Vector location;
            if (!this.touchTracker.ProcessTouchMove(e, out location))
                return;

            this.MoveThumb(location);
            e.Handled = true;
        }

        private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
        {
            this.HandleTouchUp(e);
        }
        protected void HandleTouchUp(TouchEventArgs e)
        {
            if (this.thumbBox == null)
                return;

            if (this.InputValid != InputValidity.Valid)
            {
                this.IsPressed = false;
                e.Handled = true;
                return;
            }

            bool stateChanged;
            if (!this.touchTracker.ProcessTouchUp(e, out stateChanged))
                return;

            if (stateChanged)
                this.BringOverlappingThumbToFront();

            Mouse.Capture(null);

            this.startValue = InvalidValue;
            this.thumbBox.RaiseLocationChangedEndEvent(this);

            this.IsPressed = false;
            e.Handled = true;
        }


        private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (Mouse.Captured != null) return;

            if (this.HandleMouseDown(e))
                Mouse.Capture(sender as EQThumbContainer);
        }
        private void m_container_MouseMove(object sender, MouseEventArgs e)
        {
            this.DoMouseMove(sender, e);
        }
        private void m_container_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.HandleMouseUp(e);
        }

        #endregion

        #endregion

        #region Touch event part 3 thumbbox

        private void m_container_TouchDown(object sender, TouchEventArgs e)
        {
            if (Mouse.Captured != null) return;

            if (this.HandleTouchDown(e))
                Mouse.Capture(sender as EQThumbContainer);

        }
        private void m_container_TouchMove(object sender, TouchEventArgs e)
        {
            if (this.thumbBox.inPinchMode)
            {
                return;
            }

            this.HandleTouchMove(e);
        }
        private void m_container_TouchUp(object sender, TouchEventArgs e)
        {
            this.HandleTouchUp(e);
        }
        #endregion

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            var resourceLocator = new Uri("/BrariTor;component/helperusercontrols/plotthumb.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        /// <summary>
        /// Connect
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.thumbRoot = (PlotThumb)target;
                    this.thumbRoot.Loaded += this.UserControl_Loaded;
                    return;
                case 2:
                    this.beginStoryboard1 = (BeginStoryboard)target;
                    return;
                case 3:
                    this.beginStoryboard2 = (BeginStoryboard)target;
                    return;
                case 4:
                    this.beginStoryboard3 = (BeginStoryboard)target;
                    return;
                case 5:
                    this.beginStoryboard4 = (BeginStoryboard)target;
                    return;
                case 6:
                    this.thumbControl = (Control)target;
                    return;
                case 7:
                    this.selectionGrid = (Grid)target;
                    return;
                case 8:
                    this.innerEllipse = (Ellipse)target;
                    return;
                case 9:
                    this.thumbEllipse = (Ellipse)target;
                    this.thumbEllipse.MouseLeftButtonDown += this.ThumbControl_MouseLeftButtonDown;
                    this.thumbEllipse.MouseLeftButtonUp += this.ThumbControl_MouseLeftButtonUp;
                    this.thumbEllipse.MouseMove += this.ThumbControl_MouseMove;
                    this.thumbEllipse.TouchUp += this.ThumbControl_TouchUp;
                    this.thumbEllipse.TouchDown += this.ThumbControl_TouchDown;
                    this.thumbEllipse.TouchMove += this.ThumbControl_TouchMove;
                    return;
                case 10:
                    this.valueLabel = (Label)target;
                    return;
            }
            this._contentLoaded = true;
        }

        private bool IsOtherThumbBox(FrameworkElement element)
        {
            return element is EQThumbBox && !ReferenceEquals(element, thumbBox);
        }

        private bool IntersectsThumbBox(FrameworkElement element)
        {
            return (GetBoundsInContainer(element)).IntersectsWith(GetBoundsInContainer(thumbBox));
        }
    }
}

namespace BrariTor
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.BrariTor.Helper;
    using PRIRORA.BrariTor.Views;
    using PRIRORA.UtilsLib.Ranges;
    using PRIRORA.WpfCustomControls;
    using PRIRORA.WpfCustomControls.PlotManipulation;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    internal class TeltanexQueueActivityService : UserControl, System.Windows.Markup.IComponentConnector

    {
        /// <summary>
        /// PannerMode Dependency Property
        /// </summary>
        public static readonly DependencyProperty PannerModeProperty = DependencyProperty.Register(
            "PannerMode",
            typeof(bool),
            typeof(TeltanexQueueActivityService),
            new PropertyMetadata(false));

        /// <summary>
        /// ThumbColor Dependency Property
        /// </summary>
        public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register(
            "ThumbColor",
            typeof(Brush),
            typeof(TeltanexQueueActivityService),
            new PropertyMetadata(new PropertyChangedCallback(OnThumbColorPropertyChanged)));

        /// <summary>
        /// InputValid Dependency Property
        /// </summary>
        public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register(
            "InputValid",
            typeof(InputValidity),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                InputValidity.Enabled,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// OutputValid Dependency Property
        /// </summary>
        public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register(
            "OutputValid",
            typeof(OutputValidity),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                OutputValidity.Enabled,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// MinValue Dependency Property
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue",
            typeof(double),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                (double)0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TeltanexQueueActivityService)d).MinValueChanged()));

        /// <summary>
        /// MaxValue Dependency Property
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue",
            typeof(double),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                (double)10,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TeltanexQueueActivityService)d).MaxValueChanged()));

        /// <summary>
        /// LeftRightLimit Dependency Property
        /// </summary>
        public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register(
            "LeftRightLimit",
            typeof(double),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                (double)0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Text Dependency Property
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                "0",
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TeltanexQueueActivityService)d).UpdateText()));

        /// <summary>
        /// Orientation Dependency Property
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof(ControlOrientation),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata((d, e) => ((TeltanexQueueActivityService)d).ApplyOrientation()));

        /// <summary>
        /// VCenter Dependency Property
        /// </summary>
        public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register(
            "VCenter",
            typeof(bool),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                false,
                new PropertyChangedCallback(OnVCenterChanged)));

        /// <summary>
        /// VBottom Dependency Property
        /// </summary>
        public static readonly DependencyProperty VBottomProperty = DependencyProperty.Register(
            "VBottom",
            typeof(bool),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                false,
                new PropertyChangedCallback(OnVBottomChanged)));

        /// <summary>
        /// HRight Dependency Property
        /// </summary>
        public static readonly DependencyProperty HRightProperty = DependencyProperty.Register(
            "HRight",
            typeof(bool),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                false,
                new PropertyChangedCallback(OnHRightChanged)));

        /// <summary>
        /// AvailableSpace Dependency Property
        /// </summary>
        public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register(
            "AvailableSpace",
            typeof(double),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                (double)0,
                new PropertyChangedCallback(OnAvailableSpaceChanged)));

        /// <summary>
        /// RequiredOffset Dependency Property
        /// </summary>
        public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register(
            "RequiredOffset",
            typeof(double),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                (double)0,
                new PropertyChangedCallback(OnRequiredOffsetChanged)));

        /// <summary>
        /// Inversed Dependency Property
        /// </summary>
        public static readonly DependencyProperty InversedProperty = DependencyProperty.Register(
            "Inversed",
            typeof(bool),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                false,
                new PropertyChangedCallback(OnInversedPropertyChanged)));

        /// <summary>
        /// ScaleUp Dependency Property
        /// </summary>
        public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register(
            "ScaleUp",
            typeof(bool),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Value Dependency Property
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(double),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                (double)0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnValuePropertyChanged)));

        /// <summary>
        /// IsPressed Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
            "IsPressed",
            typeof(bool),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// DragLocation Dependency Property
        /// </summary>
        public static readonly DependencyProperty DragLocationProperty = DependencyProperty.Register(
            "DragLocation",
            typeof(Point),
            typeof(TeltanexQueueActivityService),
            new FrameworkPropertyMetadata(
                new Point(0, 0),
                (d, e) => ((TeltanexQueueActivityService)d).DragLocationChanged()));

        /// <summary>
        /// GroupMouseLeftButtonUp Routed Event
        /// </summary>
        public static readonly RoutedEvent GroupMouseLeftButtonUpEvent = EventManager.RegisterRoutedEvent(
            "GroupMouseLeftButtonUp",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(TeltanexQueueActivityService));

        internal System.Windows.Media.Animation.BeginStoryboard beginStoryboard2;
        internal System.Windows.Media.Animation.BeginStoryboard beginStoryboard3;
        internal System.Windows.Media.Animation.BeginStoryboard beginStoryboard4;
        internal System.Windows.Controls.Control thumbControl;
        internal System.Windows.Controls.Grid selectionGrid;
        internal System.Windows.Shapes.Ellipse outerEllipse;
        internal System.Windows.Shapes.Ellipse thumbEllipse;
        internal System.Windows.Controls.Label textLabel;

        private const double InvalidValue = -1;

        private const int MouseMoveDeltaThreshold = 1;

        private readonly bool hasCustomStyle;

        private readonly TouchThumbDragTracker touchDragTracker;

        private bool contentLoaded;

        protected EQThumbContainer container;

        protected EQThumbBox groupBox;

        private bool isMouseDragging;

        private bool isScaleMode;

        private bool isDragMode;

        private double absRange;

        internal TeltanexQueueActivityService userControl;

        internal System.Windows.Media.Animation.BeginStoryboard beginStoryboard1;

        private Point dragStartPoint = new Point(0, 0);

        private long lastClickTimestamp = Stopwatch.GetTimestamp();

        private double currentValue = InvalidValue;

        private double dragStartValue = InvalidValue;

        /// <summary>
        /// Initializes a new instance of the TeltanexQueueActivityService class.
        /// </summary>
        public TeltanexQueueActivityService()
        {
            this.InitializeComponent();

            this.touchDragTracker = new TouchThumbDragTracker(this.GetTouchPoint, null);

            var customThumbStyle = this.TryFindResource("CustomThumbStyle") as Style;
            if (customThumbStyle != null)
            {
                this.thumbControl.Style = customThumbStyle;
                this.hasCustomStyle = true;
            }

            this.Focusable = false;

            this.UpdateAbsRange();
            this.UpdateScaleMode();
            this.UpdateDragMode();
        }

        /// <summary>
        /// Gets or sets PannerMode property.
        /// </summary>
        public bool PannerMode
        {
            get { return (bool)this.GetValue(PannerModeProperty); }
            set { this.SetValue(PannerModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets ThumbColor property.
        /// </summary>
        public Brush ThumbColor
        {
            get { return (Brush)this.GetValue(ThumbColorProperty); }
            set { this.SetValue(ThumbColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets InputValid property.
        /// </summary>
        public InputValidity InputValid
        {
            get { return (InputValidity)this.GetValue(InputValidProperty); }
            set { this.SetValue(InputValidProperty, value); }
        }

        /// <summary>
        /// Gets or sets OutputValid property.
        /// </summary>
        public InputValidity OutputValid
        {
            get { return (InputValidity)this.GetValue(OutputValidProperty); }
            set { this.SetValue(OutputValidProperty, value); }
        }

        /// <summary>
        /// Gets or sets MinValue property.
        /// </summary>
        public double MinValue
        {
            get { return (double)this.GetValue(MinValueProperty); }
            set { this.SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets MaxValue property.
        /// </summary>
        public double MaxValue
        {
            get { return (double)this.GetValue(MaxValueProperty); }
            set { this.SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets LeftRightLimit property.
        /// </summary>
        public double LeftRightLimit
        {
            get { return (double)this.GetValue(LeftRightLimitProperty); }
            set { this.SetValue(LeftRightLimitProperty, value); }
        }

        /// <summary>
        /// Gets or sets Text property.
        /// </summary>
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets Orientation property.
        /// </summary>
        public ControlOrientation Orientation
        {
            get { return (ControlOrientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Gets or sets VCenter property.
        /// </summary>
        public bool VCenter
        {
            get { return (bool)this.GetValue(VCenterProperty); }
            set { this.SetValue(VCenterProperty, value); }
        }

        /// <summary>
        /// Gets or sets VBottom property.
        /// </summary>
        public bool VBottom
        {
            get { return (bool)this.GetValue(VBottomProperty); }
            set { this.SetValue(VBottomProperty, value); }
        }

        /// <summary>
        /// Gets or sets HRight property.
        /// </summary>
        public bool HRight
        {
            get { return (bool)this.GetValue(HRightProperty); }
            set { this.SetValue(HRightProperty, value); }
        }

        /// <summary>
        /// Gets or sets AvailableSpace property.
        /// </summary>
        public double AvailableSpace
        {
            get { return (double)this.GetValue(AvailableSpaceProperty); }
            set { this.SetValue(AvailableSpaceProperty, value); }
        }

        /// <summary>
        /// Gets or sets RequiredOffset property.
        /// </summary>
        public double RequiredOffset
        {
            get { return (double)this.GetValue(RequiredOffsetProperty); }
            set { this.SetValue(RequiredOffsetProperty, value); }
        }

        /// <summary>
        /// Gets or sets Inversed property.
        /// </summary>
        public bool Inversed
        {
            get { return (bool)this.GetValue(InversedProperty); }
            set { this.SetValue(InversedProperty, value); }
        }

        /// <summary>
        /// Gets or sets ScaleUp property.
        /// </summary>
        public bool ScaleUp
        {
            get { return (bool)this.GetValue(ScaleUpProperty); }
            set { this.SetValue(ScaleUpProperty, value); }
        }

        /// <summary>
        /// Gets or sets Value property.
        /// </summary>
        public double Value
        {
            get { return (double)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets IsPressed property.
        /// </summary>
        public bool IsPressed
        {
            get { return (bool)this.GetValue(IsPressedProperty); }
            set { this.SetValue(IsPressedProperty, value); }
        }

        /// <summary>
        /// Gets or sets DragLocation property.
        /// </summary>
        public Point DragLocation
        {
            get { return (Point)this.GetValue(DragLocationProperty); }
            set { this.SetValue(DragLocationProperty, value); }
        }

        /// <summary>
        /// Occurs when group mouse left button up.
        /// </summary>
        public event RoutedEventHandler GroupMouseLeftButtonUp
        {
            add { this.AddHandler(TeltanexQueueActivityService.GroupMouseLeftButtonUpEvent, value); }
            remove { this.RemoveHandler(TeltanexQueueActivityService.GroupMouseLeftButtonUpEvent, value); }
        }

        private FrameworkElement VisualBoundingParent
        {
            get { return this.groupBox; }
        }

        private double AvailableHeight
        {
            get
            {
                if (this.container == null)
                {
                    return 0;
                }

                if (this.Orientation == ControlOrientation.Vertical && this.AvailableSpace > 0)
                {
                    return this.AvailableSpace;
                }

                return this.container.ActualHeight;
            }
        }

        private double AvailableWidth
        {
            get
            {
                if (this.container == null)
                {
                    return 0;
                }

                if (this.Orientation == ControlOrientation.Horizontal && this.AvailableSpace > 0)
                {
                    return this.AvailableSpace;
                }

                return this.container.ActualWidth;
            }
        }

        private double YOffset
        {
            get
            {
                if (this.Orientation == ControlOrientation.Vertical || this.Orientation == ControlOrientation.Diagonal)
                {
                    if ((this.AvailableSpace > 0) && (Math.Abs(this.RequiredOffset) > 0))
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
                if (this.Orientation == ControlOrientation.Horizontal && this.AvailableSpace > 0
                    && Math.Abs(this.RequiredOffset) > 0)
                {
                    return this.RequiredOffset;
                }

                return 0;
            }
        }

        private double AbsRange
        {
            get { return this.absRange; }
            set { this.absRange = value; }
        }

        private bool ShouldHandleManipulation
        {
            get { return this.isScaleMode && this.groupBox.Selected; }
        }

        private static bool IsSignificantChange(double first, double second)
        {
            return Math.Abs(first - second) >= 0.01;
        }

        private static void OnThumbColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((TeltanexQueueActivityService)source).UpdateSelectionVisuals();
        }

        private void MinValueChanged()
        {
            this.UpdateAbsRange();
        }

        private void MaxValueChanged()
        {
            this.UpdateAbsRange();
        }

        private void UpdateText()
        {
            this.textLabel.Content = this.Text;
        }

        private void ApplyOrientation()
        {
            this.UpdateScaleMode();
            this.UpdateDragMode();
            this.PositionFromValue();
        }

        private static void OnVCenterChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((TeltanexQueueActivityService)source).PositionFromValue();
        }

        private static void OnVBottomChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((TeltanexQueueActivityService)source).PositionFromValue();
        }

        private static void OnHRightChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((TeltanexQueueActivityService)source).PositionFromValue();
        }

        private static void OnAvailableSpaceChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((TeltanexQueueActivityService)source).PositionFromValue();
        }

        private static void OnRequiredOffsetChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((TeltanexQueueActivityService)source).PositionFromValue();
        }

        private static void OnInversedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((TeltanexQueueActivityService)source).PositionFromValue();
        }

        private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((TeltanexQueueActivityService)source).PositionFromValue();
        }

        private void DragLocationChanged()
        {
            this.PositionFromDragLocation();
        }

        private void RaiseGroupMouseLeftButtonUp()
        {
            this.RaiseEvent(new RoutedEventArgs(TeltanexQueueActivityService.GroupMouseLeftButtonUpEvent));
        }

        private void UpdateAbsRange()
        {
            this.AbsRange = Math.Abs(this.MaxValue - this.MinValue);
        }

        private void UpdateScaleMode()
        {
            switch (this.Orientation)
            {
                case ControlOrientation.HorizontalScale:
                case ControlOrientation.VerticalScale:
                    this.isScaleMode = true;
                    break;
                default:
                    this.isScaleMode = false;
                    break;
            }
        }

        private void UpdateDragMode()
        {
            switch (this.Orientation)
            {
                case ControlOrientation.HorizontalDrag:
                case ControlOrientation.VerticalDrag:
                    this.isDragMode = true;
                    break;
                default:
                    this.isDragMode = false;
                    break;
            }
        }

        /// <summary>
        /// Adjusts the thumb margin when the rendered size changes.
        /// </summary>
        /// <param name="sizeInfo">The size change details.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if ((this.ActualHeight == 0) || (this.ActualWidth == 0))
            {
                this.thumbEllipse.Margin = new Thickness(0);
            }
            else
            {
                this.thumbEllipse.Margin = new Thickness(-10);
            }
        }

        private void FindParents()
        {
            DependencyObject parent = this.Parent;
            while (parent != null)
            {
                var parentGroupBox = parent as EQThumbBox;
                if (parentGroupBox != null)
                {
                    this.groupBox = parentGroupBox;
                }

                var parentContainer = parent as EQThumbContainer;
                if (parentContainer != null)
                {
                    this.container = parentContainer;
                    break;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            var designerMode = System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);
        }

        private void AttachEventHandlers()
        {
            System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);
            if (this.groupBox != null)
            {
                this.groupBox.LocationChanged -= new RoutedEventHandler(this.m_groupBox_LocationChanged);
                this.groupBox.LocationChanged += new RoutedEventHandler(this.m_groupBox_LocationChanged);

                this.groupBox.LocationChangedEnd -= new RoutedEventHandler(this.m_groupBox_LocationChangedEnd);
                this.groupBox.LocationChangedEnd += new RoutedEventHandler(this.m_groupBox_LocationChangedEnd);

                this.groupBox.SelectionChanged -= new RoutedEventHandler(this.m_groupBox_SelectionChanged);
                this.groupBox.SelectionChanged += new RoutedEventHandler(this.m_groupBox_SelectionChanged);

                this.UpdateSelectionVisuals();
            }

            if (this.container != null)
            {
                this.container.ManipulationStarting -= new EventHandler<ManipulationStartingEventArgs>(this.m_container_ManipulationStarting);
                this.container.ManipulationStarting += new EventHandler<ManipulationStartingEventArgs>(this.m_container_ManipulationStarting);

                this.container.ManipulationStarted -= new EventHandler<ManipulationStartedEventArgs>(this.m_container_ManipulationStarted);
                this.container.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(this.m_container_ManipulationStarted);

                this.container.ManipulationCompleted -= new EventHandler<ManipulationCompletedEventArgs>(this.m_container_ManipulationCompleted);
                this.container.ManipulationCompleted += new EventHandler<ManipulationCompletedEventArgs>(this.m_container_ManipulationCompleted);

                this.container.ManipulationDelta -= new EventHandler<ManipulationDeltaEventArgs>(this.m_container_ManipulationDelta);
                this.container.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(this.m_container_ManipulationDelta);

                this.container.MouseWheel -= new MouseWheelEventHandler(this.m_container_MouseWheel);
                this.container.MouseWheel += new MouseWheelEventHandler(this.m_container_MouseWheel);
                
                this.container.SizeChanged -= new SizeChangedEventHandler(this.m_container_SizeChanged);
                this.container.SizeChanged += new SizeChangedEventHandler(this.m_container_SizeChanged);

                if (this.PannerMode)
                {
                    this.container.TouchDown -= new EventHandler<TouchEventArgs>(this.m_container_TouchDown);
                    this.container.TouchDown += new EventHandler<TouchEventArgs>(this.m_container_TouchDown);
                    
                    this.container.TouchUp -= new EventHandler<TouchEventArgs>(this.m_container_TouchUp);
                    this.container.TouchUp += new EventHandler<TouchEventArgs>(this.m_container_TouchUp);
                    
                    this.container.TouchMove -= new EventHandler<TouchEventArgs>(this.m_container_TouchMove);
                    this.container.TouchMove += new EventHandler<TouchEventArgs>(this.m_container_TouchMove);

                    this.container.MouseDown -= new MouseButtonEventHandler(this.m_container_MouseDown);
                    this.container.MouseDown += new MouseButtonEventHandler(this.m_container_MouseDown);

                    this.container.MouseUp -= new MouseButtonEventHandler(this.m_container_MouseUp);
                    this.container.MouseUp += new MouseButtonEventHandler(this.m_container_MouseUp);

                    this.container.MouseMove -= new MouseEventHandler(this.m_container_MouseMove);
                    this.container.MouseMove += new MouseEventHandler(this.m_container_MouseMove);
                }
            }
        }

        private void BringToFront(FrameworkElement other)
        {
            if (this.container == null)
            {
                return;
            }

            foreach (EQThumbBox box in this.container.Children.OfType<EQThumbBox>())
            {
                Panel.SetZIndex(box, 0);
            }

            Panel.SetZIndex(other, 1);
        }

        private Rect GetBoundsInContainer(FrameworkElement other)
        {
            var designerMode = System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);
            GeneralTransform transform = other.TransformToAncestor(this.container);
            Point position = transform.Transform(new Point(0, 0));
            Point lastPos = transform.Transform(new Point(other.ActualWidth, other.ActualHeight));

            return new Rect(position, lastPos);
        }

        private void PressOverlappingBox()
        {
            if ((this.container == null) || (this.groupBox == null))
            {
                return;
            }

            foreach (EQThumbBox f in from FrameworkElement fe in this.container.Children
                                                   let otherBox = fe as EQThumbBox
                                                   where this.IsOtherBox(fe) && this.IntersectsGroupBox(otherBox)
                                                   select otherBox)
            {
                this.BringToFront(f);
                var invisibleButtonArr = f.Children.OfType<InvisibleButton>();
                foreach (var button in invisibleButtonArr)
                {
                    button.Press();
                }

                break;
            }
        }

        private bool IsDoubleClick(long other)
        {
            return other - this.lastClickTimestamp < Stopwatch.Frequency * (long)Win32API.GetDoubleClickTime() / 1000;
        }

        private static bool ExceedsMoveThreshold(Vector other)
        {
            return Math.Abs(other.X) > MouseMoveDeltaThreshold ||
                   Math.Abs(other.Y) > MouseMoveDeltaThreshold;
        }

        private Point GetMousePosition(MouseEventArgs other)
        {
            if (this.isDragMode)
            {
                return other.GetPosition(this.container);
            }

            return other.GetPosition(this);
        }

        private TouchPoint GetTouchPoint(TouchEventArgs other)
        {
            if (this.isDragMode)
            {
                return other.GetTouchPoint(this.container);
            }

            return other.GetTouchPoint(this);
        }

        private void HandlePinch(ManipulationDeltaEventArgs other)
        {
            if (!this.isScaleMode)
            {
                return;
            }

            if (other.Manipulators.Count() >= 2)
            {
                double absRange = this.AbsRange;
                if (absRange != 0)
                {
                    this.currentValue = this.Value;
                    var difference = (1 - other.DeltaManipulation.Scale.X) * absRange;

                    if (this.ScaleUp)
                    {
                        this.currentValue -= difference;
                    }
                    else
                    {
                        this.currentValue += difference;
                    }

                    this.currentValue = RangeLimitHelper.RangeLimit(this.currentValue, this.MinValue, this.MaxValue);
                    if (IsSignificantChange(this.Value, this.currentValue))
                    {
                        this.Value = this.currentValue;
                        other.Handled = true;
                    }
                }
            }
        }

        private void HandleMouseWheel(MouseWheelEventArgs other)
        {
            if (!this.isScaleMode)
            {
                return;
            }

            double absRange = this.AbsRange;
            if (absRange != 0)
            {
                this.currentValue = this.Value;

                var difference = absRange / 20;
                if (other.Delta > 0)
                {
                    this.currentValue += difference;
                }
                else
                {
                    this.currentValue -= difference;
                }

                this.currentValue = RangeLimitHelper.RangeLimit(this.currentValue, this.MinValue, this.MaxValue);
                if (IsSignificantChange(this.Value, this.currentValue))
                {
                    this.Value = this.currentValue;
                    other.Handled = true;
                }
            }
        }

        private void PositionFromDragLocation()
        {
            if (!this.isDragMode)
            {
                return;
            }

            if (this.groupBox == null)
            {
                return;
            }

            Point pos = this.DragLocation;

            double x = pos.X;
            if (x > this.AvailableWidth - this.groupBox.ActualWidth - this.LeftRightLimit)
            {
                x = this.AvailableWidth - this.groupBox.ActualWidth - this.LeftRightLimit;
            }
            else if (x < this.LeftRightLimit)
            {
                x = this.LeftRightLimit;
            }

            double y = pos.Y;
            if (y > this.AvailableHeight - this.groupBox.ActualHeight)
            {
                y = this.AvailableHeight - this.groupBox.ActualHeight;
            }
            else if (y < 0)
            {
                y = 0;
            }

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

            Canvas.SetTop(this.VisualBoundingParent, y);
            Canvas.SetLeft(this.VisualBoundingParent, x);

            this.groupBox.RaisePositionChangedEvent();
        }

        private void PositionFromValue()
        {
            if (this.isScaleMode)
            {
                return;
            }

            if (this.isDragMode)
            {
                return;
            }

            if ((this.container == null) || (this.groupBox == null))
            {
                return;
            }

            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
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

            double absRange = this.AbsRange;
            if (absRange == 0)
            {
                return;
            }

            double value = this.Value;
            if (this.Inversed)
            {
                value = this.MaxValue - value;
            }

            this.currentValue = value;

            double t;
            switch (this.Orientation)
            {
                case ControlOrientation.Vertical:
                    t = this.YOffset + ((this.AvailableHeight - this.groupBox.ActualHeight) - (value * (this.AvailableHeight - this.groupBox.ActualHeight) / absRange));
                    Canvas.SetTop(this.VisualBoundingParent, t);
                    if (this.HRight)
                    {
                        t = this.container.ActualWidth - this.groupBox.ActualWidth;
                        Canvas.SetLeft(this.VisualBoundingParent, t);
                    }

                    break;

                case ControlOrientation.Horizontal:
                    t = this.XOffset + (value * (this.AvailableWidth - this.groupBox.ActualWidth) / absRange);
                    Canvas.SetLeft(this.VisualBoundingParent, t);

                    if (this.VCenter)
                    {
                        t = (this.container.ActualHeight - this.groupBox.ActualHeight) / 2;
                        Canvas.SetTop(this.VisualBoundingParent, t);
                    }
                    else if (this.VBottom)
                    {
                        t = this.container.ActualHeight - this.groupBox.ActualHeight;
                        Canvas.SetTop(this.VisualBoundingParent, t);
                    }

                    break;

                case ControlOrientation.Diagonal:
                    t = this.YOffset + (this.AvailableHeight - this.groupBox.ActualHeight) - (value * (this.AvailableHeight - this.groupBox.ActualHeight) / absRange);
                    Canvas.SetTop(this.VisualBoundingParent, t);

                    t = this.XOffset + (value * (this.AvailableWidth - this.groupBox.ActualWidth) / absRange);
                    Canvas.SetLeft(this.VisualBoundingParent, t);

                    break;
            }

            this.groupBox.RaisePositionChangedEvent();
        }

        private void ValueFromPosition()
        {
            if (this.isScaleMode)
            {
                return;
            }

            if (this.isDragMode)
            {
                return;
            }

            if ((this.container == null) || (this.groupBox == null))
            {
                return;
            }

            if (this.groupBox.Visibility != Visibility.Visible)
            {
                return;
            }

            var absRange = this.AbsRange;
            if (absRange == 0)
            {
                return;
            }

            double proposedCurrentVal;
            switch (this.Orientation)
            {
                case ControlOrientation.Vertical:
                case ControlOrientation.Diagonal:
                    var objTop = Canvas.GetTop(this.VisualBoundingParent);
                    proposedCurrentVal = absRange - ((objTop - this.YOffset) * absRange / (this.AvailableHeight - this.groupBox.ActualHeight));
                    break;

                case ControlOrientation.Horizontal:
                    proposedCurrentVal = ((Canvas.GetLeft(this.VisualBoundingParent) - this.XOffset) * absRange) / (this.AvailableWidth - this.groupBox.ActualWidth);
                    break;

                default:
                    throw new NotSupportedException();
            }

            if (this.Inversed)
            {
                proposedCurrentVal = this.MaxValue - proposedCurrentVal;
            }

            proposedCurrentVal = RangeLimitHelper.RangeLimit(proposedCurrentVal, this.MinValue, this.MaxValue);

            if (!IsSignificantChange(this.Value, proposedCurrentVal))
            {
                return;
            }

            this.Value = proposedCurrentVal;
        }

        private void DragValue(Vector other)
        {
            double absRange = this.AbsRange;
            if (absRange == 0 || this.groupBox == null)
            {
                return;
            }

            if (this.groupBox.Visibility != Visibility.Visible)
            {
                return;
            }

            double move;
            if (this.Orientation == ControlOrientation.VerticalDrag)
            {
                move = -other.Y / (this.AvailableHeight - this.groupBox.ActualHeight);
            }
            else
            {
                move = other.X / (this.AvailableWidth - this.groupBox.ActualWidth);
            }

            var diff = move * absRange;
            var startValue = this.dragStartValue;
            if (this.Inversed)
            {
                if (startValue != InvalidValue)
                {
                    diff = startValue - diff;
                }
                else
                {
                    diff = this.Value - diff;
                }
            }
            else
            {
                if (startValue != InvalidValue)
                {
                    diff = startValue + diff;
                }
                else
                {
                    diff = this.Value + diff;
                }
            }

            diff = RangeLimitHelper.RangeLimit(diff, this.MinValue, this.MaxValue);

            if (!IsSignificantChange(diff, this.Value))
            {
                return;
            }

            this.Value = diff;
            this.currentValue = diff;
        }

        private void MoveBy(Vector other)
        {
            if (this.groupBox == null || this.container == null)
            {
                return;
            }

            if (this.isDragMode)
            {
                this.DragValue(other);
                return;
            }

            if (this.HRight == false
                && this.Orientation != ControlOrientation.Diagonal)
            {
                var val = Canvas.GetLeft(this.VisualBoundingParent) + other.X;
                if (val < this.XOffset + this.LeftRightLimit)
                {
                    val = this.XOffset + this.LeftRightLimit;
                }
                else if (val > this.XOffset + this.AvailableWidth - this.groupBox.ActualWidth - this.LeftRightLimit)
                {
                    val = this.XOffset + this.AvailableWidth - this.groupBox.ActualWidth - this.LeftRightLimit;
                }

                Canvas.SetLeft(this.VisualBoundingParent, val);
            }

            if (this.VCenter == false
                && this.VBottom == false)
            {
                var val = Canvas.GetTop(this.VisualBoundingParent) + other.Y;
                if (val < this.YOffset)
                {
                    val = this.YOffset;
                }
                else if (val > this.YOffset + this.AvailableHeight - this.groupBox.ActualHeight)
                {
                    val = this.YOffset + this.AvailableHeight - this.groupBox.ActualHeight;
                }

                Canvas.SetTop(this.VisualBoundingParent, val);
            }

            this.groupBox.RaiseLocationChangedEvent();
        }

        private void UpdateSelectionVisuals()
        {
            if (this.groupBox == null)
            {
                return;
            }

            if (this.groupBox.Selected)
            {
                this.textLabel.Foreground = this.Foreground;
                this.selectionGrid.Opacity = 1;

                this.BringToFront(this.VisualBoundingParent);
                return;
            }

            if (this.hasCustomStyle)
            {
                this.textLabel.Foreground = this.ThumbColor;
            }
            else
            {
                this.textLabel.Foreground = Brushes.Black;
            }

            this.selectionGrid.Opacity = 0;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.FindParents();
            this.AttachEventHandlers();

            this.PositionFromValue();
            this.PositionFromDragLocation();
        }

        private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateSelectionVisuals();
        }

        private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.InputValid != InputValidity.Enabled)
            {
                return;
            }

            if (this.ShouldHandleManipulation)
            {
                this.HandleMouseWheel(e);
            }
        }

        private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (this.InputValid != InputValidity.Enabled)
            {
                return;
            }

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
            if (this.InputValid == InputValidity.Enabled && this.ShouldHandleManipulation)
            {
                this.groupBox.inPinchMode = true;
            }
        }

        private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (this.InputValid != InputValidity.Enabled)
            {
                return;
            }

            if (this.ShouldHandleManipulation)
            {
                this.HandlePinch(e);
            }
        }

        private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (this.InputValid != InputValidity.Enabled)
            {
                return;
            }

            if (this.ShouldHandleManipulation)
            {
                Mouse.Capture(null);
                this.groupBox.inPinchMode = false;
                e.Handled = true;
            }
        }

        private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
        {
            this.ValueFromPosition();
        }

        private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
        {
            if (e.Source != this)
            {
                this.RaiseGroupMouseLeftButtonUp();
            }
        }

        private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.currentValue = -1;

            this.PositionFromValue();
        }

        private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DoMouseDown(e))
            {
                Mouse.Capture(this.thumbEllipse);
            }
        }

        protected bool DoMouseDown(MouseButtonEventArgs other)
        {
            if (this.InputValid != InputValidity.Enabled)
            {
                return false;
            }
            
            if (this.groupBox == null || this.container == null)
            {
                return false;
            }

            this.dragStartPoint = this.GetMousePosition(other);
            this.dragStartValue = this.Value;

            this.groupBox.MouseDragged = true;
            this.isMouseDragging = true;

            this.IsPressed = true;
            return true;
        }

        private void ThumbControl_MouseMove(object sender, MouseEventArgs e)
        {
            this.DoMouseMove(sender, e);
        }

        protected void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (this.InputValid != InputValidity.Enabled)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed || !this.isMouseDragging)
            {
                return;
            }

            Vector move = this.GetMousePosition(e) - this.dragStartPoint;

            if (!ExceedsMoveThreshold(move))
            {
                return;
            }

            if (!ReferenceEquals(Mouse.Captured, sender))
            {
                return;
            }

            this.MoveBy(move);
        }

        private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.DoMouseUp(e);
        }

        protected void DoMouseUp(MouseButtonEventArgs other)
        {
            if (this.InputValid != InputValidity.Enabled)
            {
                return;
            }

            if (this.groupBox == null)
            {
                return;
            }

            this.groupBox.MouseDragged = false;
            this.isMouseDragging = false;

            Mouse.Capture(null);

            long now = Stopwatch.GetTimestamp();
            if (IsDoubleClick(now))
            {
                this.PressOverlappingBox();
            }

            this.lastClickTimestamp = now;

            this.PositionFromValue();

            this.groupBox.RaiseLocationChangedEndEvent(this);

            this.dragStartValue = InvalidValue;

            this.IsPressed = false;
        }

        private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (this.DoTouchDown(e))
            {
                Mouse.Capture(this.thumbEllipse);
            }

            e.Handled = true;
        }

        protected bool DoTouchDown(TouchEventArgs other)
        {
            if (this.container == null)
            {
                return false;
            }

            if (this.InputValid != InputValidity.Enabled)
            {
                return false;
            }

            if (!this.touchDragTracker.ProcessTouchDown(other, this.thumbEllipse))
            {
                return false;
            }

            this.dragStartValue = this.Value;
            this.IsPressed = true;
            return true;
        }

        private void ThumbControl_TouchMove(object sender, TouchEventArgs e)
        {
            this.DoTouchMove(e);
        }

        protected void DoTouchMove(TouchEventArgs other)
        {
            if (this.container == null)
            {
                return;
            }

            if (this.InputValid != InputValidity.Enabled)
            {
                return;
            }

            Vector move;
            if (!this.touchDragTracker.ProcessTouchMove(other, out move))
            {
                return;
            }

            this.MoveBy(move);

            other.Handled = true;
        }

        private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
        {
            this.DoTouchUp(e);
        }

        protected void DoTouchUp(TouchEventArgs other)
        {
            if (this.groupBox == null)
            {
                return;
            }

            if (this.InputValid != InputValidity.Enabled)
            {
                this.IsPressed = false;
                other.Handled = true;
                return;
            }

            bool dragged;
            if (!this.touchDragTracker.ProcessTouchUp(other, out dragged))
            {
                return;
            }

            if (dragged)
            {
                this.PressOverlappingBox();
            }

            Mouse.Capture(null);
            this.dragStartValue = InvalidValue;

            this.groupBox.RaiseLocationChangedEndEvent(this);

            this.IsPressed = false;

            other.Handled = true;
        }

        private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured != null)
            {
                return;
            }

            if (this.DoMouseDown(e))
            {
                Mouse.Capture(sender as EQThumbContainer);
            }
        }

        private void m_container_MouseMove(object sender, MouseEventArgs e)
        {
            this.DoMouseMove(sender, e);
        }

        private void m_container_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.DoMouseUp(e);
        }

        private void m_container_TouchDown(object sender, TouchEventArgs e)
        {
            if (Mouse.Captured != null)
            {
                return;
            }

            if (this.DoTouchDown(e))
            {
                Mouse.Capture(sender as EQThumbContainer);
            }
        }

        private void m_container_TouchMove(object sender, TouchEventArgs e)
        {
            if (this.groupBox.inPinchMode)
            {
                return;
            }

            this.DoTouchMove(e);
        }

        private void m_container_TouchUp(object sender, TouchEventArgs e)
        {
            this.DoTouchUp(e);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/plotthumb.xaml", System.UriKind.Relative);

#line 1 "..\..\HelperUserControls\PlotThumb.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.userControl = ((TeltanexQueueActivityService)(target));

#line 15 "..\..\HelperUserControls\PlotThumb.xaml"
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
                    this.thumbControl = ((System.Windows.Controls.Control)(target));
                    return;
                case 7:
                    this.selectionGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 8:
                    this.outerEllipse = ((System.Windows.Shapes.Ellipse)(target));
                    return;
                case 9:
                    this.thumbEllipse = ((System.Windows.Shapes.Ellipse)(target));

#line 108 "..\..\HelperUserControls\PlotThumb.xaml"
                    this.thumbEllipse.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ThumbControl_MouseLeftButtonDown);

#line default
#line hidden

#line 108 "..\..\HelperUserControls\PlotThumb.xaml"
                    this.thumbEllipse.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.ThumbControl_MouseLeftButtonUp);

#line default
#line hidden

#line 108 "..\..\HelperUserControls\PlotThumb.xaml"
                    this.thumbEllipse.MouseMove += new System.Windows.Input.MouseEventHandler(this.ThumbControl_MouseMove);

#line default
#line hidden

#line 108 "..\..\HelperUserControls\PlotThumb.xaml"
                    this.thumbEllipse.TouchUp += new EventHandler<TouchEventArgs>(this.ThumbControl_TouchUp);

#line default
#line hidden

#line 108 "..\..\HelperUserControls\PlotThumb.xaml"
                    this.thumbEllipse.TouchDown += new EventHandler<TouchEventArgs>(this.ThumbControl_TouchDown);

#line default
#line hidden

#line 108 "..\..\HelperUserControls\PlotThumb.xaml"
                    this.thumbEllipse.TouchMove += new EventHandler<TouchEventArgs>(this.ThumbControl_TouchMove);

#line default
#line hidden
                    return;
                case 10:
                    this.textLabel = ((System.Windows.Controls.Label)(target));
                    return;
            }
            this.contentLoaded = true;
        }

        private bool IsOtherBox(FrameworkElement other)
        {
            return other is EQThumbBox && (other != this.groupBox);
        }

        private bool IntersectsGroupBox(FrameworkElement other)
        {
            return this.GetBoundsInContainer(other).IntersectsWith(this.GetBoundsInContainer(this.groupBox));
        }
    }
}

/*
 * A WPF thumb control that places its enclosing EQThumbBox on an EQThumbContainer according to
 * Value, and turns user movement of that box back into Value. Orientation selects one of three
 * behaviours. Position modes (Vertical, Horizontal, Diagonal) map Value linearly onto
 * Canvas.Top/Left and back again. Drag modes (HorizontalDrag, VerticalDrag) add a scaled pointer
 * offset to the value held at drag start. Scale modes (HorizontalScale, VerticalScale) change
 * Value by mouse wheel or two-finger pinch while the box is selected. The Loaded handler must run
 * first: it finds the box and container ancestors and subscribes to their events, and many methods
 * return early while either is still null.
 */
namespace BrariTor;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Helper;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PlotManipulation;
using Vector = System.Windows.Vector;

/// <summary>
/// Represents a generic control for a thumb in either horizontal or vertical orientation.
/// </summary>
internal partial class TextFileManagerDriveConverter
{
    /// <summary>
    /// PannerMode is read only in AttachEvents, where it decides whether the container's own mouse
    /// and touch events also start drags. It has no change callback, so a later change takes effect
    /// only on the next Loaded.
    /// </summary>
    public static readonly DependencyProperty PannerModeProperty = DependencyProperty.Register(nameof(PannerMode),
        typeof(bool), typeof(TextFileManagerDriveConverter), new PropertyMetadata(false));

    public bool PannerMode
    {
        get => (bool)this.GetValue(TextFileManagerDriveConverter.PannerModeProperty);
        set => this.SetValue(TextFileManagerDriveConverter.PannerModeProperty, value);
    }

    /// <summary>
    /// Sentinel meaning "no stored value" for thumbValue and valueAtDragStart; UpdateDragValue
    /// falls back to the current Value when it sees it.
    /// </summary>
    private const double InvalidValue = -1.0;
    /// <summary>
    /// A pointer move counts only once its offset exceeds this many device-independent units on the
    /// X or Y axis.
    /// </summary>
    private const int MouseMoveDeltaThreshold = 1;
    /// <summary>
    /// Changing ThumbColor refreshes the selection visuals, because the unselected label uses this
    /// brush when a custom thumb style is active.
    /// </summary>
    public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register(
        nameof(ThumbColor),
        typeof(Brush),
        typeof(TextFileManagerDriveConverter),
        new PropertyMetadata(TextFileManagerDriveConverter.OnThumbColorPropertyChanged));

    /// <summary>
    /// Set once in the constructor when a CustomThumbStyle resource is found; it decides whether
    /// the unselected label uses ThumbColor or black.
    /// </summary>
    private readonly bool hasCustomThumbStyle;
    private readonly TouchThumbDragTracker touchDragTracker;
    /// <summary>
    /// m_container and m_groupBox are filled by FindParents on Loaded and stay null until then.
    /// </summary>
    protected EQThumbContainer m_container;
    protected EQThumbBox m_groupBox;
    /// <summary>
    /// True between BeginMouseDrag and EndMouseDrag. Together with the box's MouseDragged flag, it
    /// stops UpdatePosition from moving the box while the user holds it.
    /// </summary>
    private bool isMouseDragging;
    /// <summary>
    /// scaleMode and dragMode are cached from Orientation by UpdateScaleMode and UpdateDragMode. At
    /// most one of them is true; with both false the control is in a position mode.
    /// </summary>
    private bool scaleMode;
    private bool dragMode;
    /// <summary>
    /// Width of the value range, |MaxValue - MinValue|, recomputed when either bound changes. Zero
    /// makes the mapping and scaling methods return early instead of dividing by it.
    /// </summary>
    private double absRange;
    /// <summary>
    /// Pointer position at the start of a mouse drag, in the coordinate space chosen by
    /// GetMousePosition.
    /// </summary>
    private Point mouseDownPosition = new Point(0.0, 0.0);
    /// <summary>
    /// Stopwatch timestamp of the previous mouse release, compared by IsDoubleClick.
    /// </summary>
    private long lastClickTimestamp = Stopwatch.GetTimestamp();
    /// <summary>
    /// Working copy of the value being computed by the scale and position methods.
    /// </summary>
    private double thumbValue = TextFileManagerDriveConverter.InvalidValue;
    /// <summary>
    /// Value captured when a mouse or touch drag begins. Drag mode adds the total pointer offset to
    /// this fixed base rather than adding each move to the changing Value.
    /// </summary>
    private double valueAtDragStart = TextFileManagerDriveConverter.InvalidValue;

    public TextFileManagerDriveConverter()
    {
        this.InitializeComponent();
        // The tracker converts touch points through GetRelativeTouchPoint, so touch coordinates
        // follow the same drag-mode rule as mouse coordinates.
        this.touchDragTracker = new TouchThumbDragTracker(this.GetRelativeTouchPoint, null);

        // If a CustomThumbStyle resource is found, it replaces the thumb's style and makes the
        // unselected label use ThumbColor.
        if (this.TryFindResource("CustomThumbStyle") is Style customStyle)
        {
            this.thumb.Style = customStyle;
            this.hasCustomThumbStyle = true;
        }

        this.Focusable = false;
        // The caches are seeded from the default property values here, because WPF
        // property-changed callbacks do not fire for defaults.
        this.UpdateAbsRange();
        this.UpdateScaleMode();
        this.UpdateDragMode();
    }

    public Brush ThumbColor
    {
        get => (Brush)this.GetValue(TextFileManagerDriveConverter.ThumbColorProperty);
        set => this.SetValue(TextFileManagerDriveConverter.ThumbColorProperty, value);
    }

    private static void OnThumbColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).UpdateSelectionVisuals();
    }

    /// <summary>
    /// InputValid gates the mouse, touch, wheel and manipulation handlers: any value other than
    /// Valid makes them return without moving anything.
    /// </summary>
    public static readonly DependencyProperty InputValidProperty = DependencyProperty.Register(nameof(InputValid),
        typeof(InputValidity), typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(InputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public InputValidity InputValid
    {
        get => (InputValidity)this.GetValue(TextFileManagerDriveConverter.InputValidProperty);
        set => this.SetValue(TextFileManagerDriveConverter.InputValidProperty, value);
    }

    public static readonly DependencyProperty OutputValidProperty = DependencyProperty.Register(
        nameof(OutputValid), typeof(OutputValidity), typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(OutputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public InputValidity OutputValid
    {
        get => (InputValidity)this.GetValue(TextFileManagerDriveConverter.OutputValidProperty);
        set => this.SetValue(TextFileManagerDriveConverter.OutputValidProperty, (OutputValidity)value);
    }

    /// <summary>
    /// A change of MinValue or MaxValue only recomputes AbsRange; the box is not repositioned until
    /// the next UpdatePosition.
    /// </summary>
    public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
        nameof(MinValue),
        typeof(double),
        typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(0.0,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, RangePropertyChanged));

    private void OnMinValueChanged()
    {
        this.UpdateAbsRange();
    }

    public double MinValue
    {
        get => (double)this.GetValue(TextFileManagerDriveConverter.MinValueProperty);
        set => this.SetValue(TextFileManagerDriveConverter.MinValueProperty, value);
    }

    private static void RangePropertyChanged(DependencyObject source,
        DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).OnMinValueChanged();
    }

    public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
        nameof(MaxValue),
        typeof(double),
        typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(10.0,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMaxValuePropertyChanged));

    private void OnMaxValueChanged()
    {
        this.UpdateAbsRange();
    }

    public double MaxValue
    {
        get => (double)this.GetValue(TextFileManagerDriveConverter.MaxValueProperty);
        set => this.SetValue(TextFileManagerDriveConverter.MaxValueProperty, value);
    }

    private static void OnMaxValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).OnMaxValueChanged();
    }

    /// <summary>
    /// Inset kept clear at both the left and right edges when MoveThumb and UpdateDragPosition
    /// clamp the box's X; UpdatePosition does not apply it.
    /// </summary>
    public static readonly DependencyProperty LeftRightLimitProperty = DependencyProperty.Register(
        nameof(LeftRightLimit),
        typeof(double),
        typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(0.0,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public double LeftRightLimit
    {
        get => (double)this.GetValue(TextFileManagerDriveConverter.LeftRightLimitProperty);
        set => this.SetValue(TextFileManagerDriveConverter.LeftRightLimitProperty, value);
    }

    /// <summary>
    /// Text is copied as-is into valueLabel; the control never formats Value into it.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
        typeof(TextFileManagerDriveConverter), new FrameworkPropertyMetadata("0",
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

    private static void OnTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).OnTextChanged();
    }

    public string Text
    {
        get => (string)this.GetValue(TextFileManagerDriveConverter.TextProperty);

        set => this.SetValue(TextFileManagerDriveConverter.TextProperty, value);
    }

    private void OnTextChanged()
    {
        this.valueLabel.Content = this.Text;
    }


    /// <summary>
    /// Orientation picks the mode. Vertical, Horizontal and Diagonal map Value to a position, the
    /// Drag variants turn pointer motion into value changes, and the Scale variants react to wheel
    /// and pinch.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
        nameof(Orientation),
        typeof(ControlOrientation),
        typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(TextFileManagerDriveConverter.OnOrientationChanged));

    public ControlOrientation Orientation
    {
        get => (ControlOrientation)this.GetValue(TextFileManagerDriveConverter.OrientationProperty);

        set => this.SetValue(TextFileManagerDriveConverter.OrientationProperty, value);
    }

    private static void OnOrientationChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).ApplyOrientation();
    }

    /// <summary>
    /// The mode caches are refreshed before UpdatePosition, because UpdatePosition returns early in
    /// scale and drag mode.
    /// </summary>
    private void ApplyOrientation()
    {
        this.UpdateScaleMode();
        this.UpdateDragMode();
        this.UpdatePosition();
    }

    /// <summary>
    /// VCenter, VBottom and HRight pin the box on the axis the value does not drive. UpdatePosition
    /// and UpdateDragPosition decide which pin wins when several are set.
    /// </summary>
    public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register(nameof(VCenter),
        typeof(bool), typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(false, TextFileManagerDriveConverter.OnVCenterChanged));

    private static void OnVCenterChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).UpdatePosition();
    }

    public bool VCenter
    {
        get => (bool)this.GetValue(TextFileManagerDriveConverter.VCenterProperty);

        set => this.SetValue(TextFileManagerDriveConverter.VCenterProperty, value);
    }

    public static readonly DependencyProperty VBottomProperty = DependencyProperty.Register(nameof(VBottom),
        typeof(bool), typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(false, TextFileManagerDriveConverter.OnVBottomChanged));

    private static void OnVBottomChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).UpdatePosition();
    }

    public bool VBottom
    {
        get => (bool)this.GetValue(TextFileManagerDriveConverter.VBottomProperty);

        set => this.SetValue(TextFileManagerDriveConverter.VBottomProperty, value);
    }

    public static readonly DependencyProperty HRightProperty = DependencyProperty.Register(nameof(HRight),
        typeof(bool), typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(false, TextFileManagerDriveConverter.OnHRightChanged));

    private static void OnHRightChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).UpdatePosition();
    }

    public bool HRight
    {
        get => (bool)this.GetValue(TextFileManagerDriveConverter.HRightProperty);

        set => this.SetValue(TextFileManagerDriveConverter.HRightProperty, value);
    }


    /// <summary>
    /// A positive AvailableSpace replaces the container's size along the orientation's main axis
    /// and also enables RequiredOffset.
    /// </summary>
    public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register(
        nameof(AvailableSpace),
        typeof(double),
        typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(0.0, TextFileManagerDriveConverter.OnAvailableSpaceChanged));

    private static void OnAvailableSpaceChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).UpdatePosition();
    }

    public double AvailableSpace
    {
        get => (double)this.GetValue(TextFileManagerDriveConverter.AvailableSpaceProperty);

        set => this.SetValue(TextFileManagerDriveConverter.AvailableSpaceProperty, value);
    }

    public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register(
        nameof(RequiredOffset),
        typeof(double),
        typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(0.0, TextFileManagerDriveConverter.OnRequiredOffsetChanged));

    private static void OnRequiredOffsetChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).UpdatePosition();
    }

    public double RequiredOffset
    {
        get => (double)this.GetValue(TextFileManagerDriveConverter.RequiredOffsetProperty);

        set => this.SetValue(TextFileManagerDriveConverter.RequiredOffsetProperty, value);
    }

    /// <summary>
    /// When true, the position is derived from MaxValue - Value, so larger values sit further left
    /// or lower instead of further right or higher.
    /// </summary>
    public static readonly DependencyProperty InversedProperty = DependencyProperty.Register(
        nameof(Inversed),
        typeof(bool),
        typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(false,
            TextFileManagerDriveConverter.OnInversedPropertyChanged));

    private static void OnInversedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).UpdatePosition();
    }

    public bool Inversed
    {
        get => (bool)this.GetValue(TextFileManagerDriveConverter.InversedProperty);
        set => this.SetValue(TextFileManagerDriveConverter.InversedProperty, value);
    }

    /// <summary>
    /// Flips the sign of the pinch change in ApplyPinchScale; the wheel direction ignores it.
    /// </summary>
    public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register(nameof(ScaleUp),
        typeof(bool), typeof(TextFileManagerDriveConverter), new FrameworkPropertyMetadata(false));

    public bool ScaleUp
    {
        get => (bool)this.GetValue(TextFileManagerDriveConverter.ScaleUpProperty);

        set => this.SetValue(TextFileManagerDriveConverter.ScaleUpProperty, value);
    }

    /// <summary>
    /// Every Value change calls UpdatePosition, including changes the control makes itself during a
    /// drag.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value),
        typeof(double), typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            TextFileManagerDriveConverter.OnValuePropertyChanged));

    private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).UpdatePosition();
    }

    public double Value
    {
        get => (double)this.GetValue(TextFileManagerDriveConverter.ValueProperty);

        set => this.SetValue(TextFileManagerDriveConverter.ValueProperty, value);
    }

    public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
        nameof(IsPressed),
        typeof(bool),
        typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public bool IsPressed
    {
        get => (bool)this.GetValue(TextFileManagerDriveConverter.IsPressedProperty);

        set => this.SetValue(TextFileManagerDriveConverter.IsPressedProperty, value);
    }

    private void OnDragLocationChanged()
    {
        this.UpdateDragPosition();
    }


    /// <summary>
    /// Used only in drag mode: setting it moves the box to this point after clamping to the
    /// available area.
    /// </summary>
    public static readonly DependencyProperty DragLocationProperty = DependencyProperty.Register(
        nameof(DragLocation),
        typeof(Point),
        typeof(TextFileManagerDriveConverter),
        new FrameworkPropertyMetadata(new Point(0.0, 0.0),
            OnDragLocationPropertyChanged));

    private static void OnDragLocationPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        ((TextFileManagerDriveConverter)source).OnDragLocationChanged();
    }

    public Point DragLocation
    {
        get => (Point)this.GetValue(TextFileManagerDriveConverter.DragLocationProperty);

        set => this.SetValue(TextFileManagerDriveConverter.DragLocationProperty, value);
    }

    /// <summary>
    /// Bubbles from this control when the box reports the end of a move whose source is not this
    /// control.
    /// </summary>
    public static readonly RoutedEvent GroupMouseLeftButtonUpEvent = EventManager.RegisterRoutedEvent(
        nameof(GroupMouseLeftButtonUp), RoutingStrategy.Bubble, typeof(RoutedEventHandler),
        typeof(TextFileManagerDriveConverter));

    public event RoutedEventHandler GroupMouseLeftButtonUp
    {
        add => this.AddHandler(TextFileManagerDriveConverter.GroupMouseLeftButtonUpEvent, value);
        remove => this.RemoveHandler(TextFileManagerDriveConverter.GroupMouseLeftButtonUpEvent, value);
    }

    private void RaiseGroupMouseLeftButtonUp()
    {
        // Raise routed event
        this.RaiseEvent(new RoutedEventArgs(TextFileManagerDriveConverter.GroupMouseLeftButtonUpEvent));
    }

    /// <summary>
    /// The element whose Canvas.Left/Top are written; it is the group box, so positioning the thumb
    /// moves the whole box.
    /// </summary>
    private FrameworkElement VisualBoundingParent => this.m_groupBox;

    /// <summary>
    /// In Vertical orientation a positive AvailableSpace overrides the container height. Every
    /// other case, including Diagonal, uses the container's actual height.
    /// </summary>
    private double AvailableHeight
    {
        get
        {
            if (this.m_container is null)
            {
                return 0;
            }

            return this.Orientation == ControlOrientation.Vertical && this.AvailableSpace > 0
                ? this.AvailableSpace
                : this.m_container.ActualHeight;
        }
    }

    private double AvailableWidth
    {
        get
        {
            if (this.m_container is null)
            {
                return 0;
            }

            return this.Orientation == ControlOrientation.Horizontal && this.AvailableSpace > 0
                ? this.AvailableSpace
                : this.m_container.ActualWidth;
        }
    }

    /// <summary>
    /// RequiredOffset shifts the vertical mapping for Vertical and Diagonal only, and only when
    /// AvailableSpace is positive and the offset is nonzero.
    /// </summary>
    private double YOffset
    {
        get
        {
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

    /// <summary>
    /// Only Horizontal orientation gets a horizontal offset, under the same conditions.
    /// </summary>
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

    private double AbsRange
    {
        get => this.absRange;
        set => this.absRange = value;
    }

    /// <summary>
    /// Wheel and pinch input act only in scale mode on a selected box. This reads m_groupBox, which
    /// AttachEvents has already dereferenced before subscribing the container events that call it.
    /// </summary>
    private bool ShouldHandleManipulation => this.scaleMode && this.m_groupBox.Selected;

    private void UpdateAbsRange()
    {
        this.AbsRange = Math.Abs(this.MaxValue - this.MinValue);
    }

    private void UpdateScaleMode()
    {
        var orientation = this.Orientation;
        this.scaleMode = orientation == ControlOrientation.HorizontalScale ||
                     orientation == ControlOrientation.VerticalScale;
    }

    private void UpdateDragMode()
    {
        var orientation = this.Orientation;
        this.dragMode = orientation == ControlOrientation.HorizontalDrag ||
                    orientation == ControlOrientation.VerticalDrag;
    }


    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        // A zero-size control gets no margin. Otherwise the hit ellipse extends 10 units beyond
        // the control on every side, so the thumb is easier to grab.
        if (this.ActualHeight == 0 || this.ActualWidth == 0)
        {
            // Reset Ellipse scaling
            this.hitEllipse.Margin = new Thickness(0);
        }
        else
        {
            // Add Ellipse margin to make it clickable
            this.hitEllipse.Margin = new Thickness(-10);
        }
    }

    private void FindParents()
    {
        // The walk starts from the logical Parent and then climbs the visual tree. Each EQThumbBox
        // on the way overwrites m_groupBox, so the one nearest the container is kept, and the walk
        // stops at the first EQThumbContainer.
        for (var parent = this.Parent; parent != null; parent = VisualTreeHelper.GetParent(parent))
        {
            if (parent is EQThumbBox group)
            {
                this.m_groupBox = group;
            }

            if (parent is EQThumbContainer container)
            {
                this.m_container = container;
                break;
            }
        }

        var isInDesignMode = DesignerProperties.GetIsInDesignMode(this);
    }

    private void AttachEvents()
    {
        var isInDesignMode = DesignerProperties.GetIsInDesignMode(this);

        // Each handler is removed before it is added. WPF can raise Loaded again when the control
        // re-enters the tree, and this keeps any handler from being subscribed twice.
        this.m_groupBox.LocationChanged -= this.m_groupBox_LocationChanged;
        this.m_groupBox.LocationChanged += this.m_groupBox_LocationChanged;

        this.m_groupBox.LocationChangedEnd -= this.m_groupBox_LocationChangedEnd;
        this.m_groupBox.LocationChangedEnd += this.m_groupBox_LocationChangedEnd;

        this.m_groupBox.SelectionChanged -= this.m_groupBox_SelectionChanged;
        this.m_groupBox.SelectionChanged += this.m_groupBox_SelectionChanged;

        // Visuals are applied here because m_groupBox was still null during construction, when
        // selection and ThumbColor could not take effect.
        this.UpdateSelectionVisuals();

        this.m_container.ManipulationStarting -= this.m_container_ManipulationStarting;
        this.m_container.ManipulationStarting += this.m_container_ManipulationStarting;

        this.m_container.ManipulationStarted -= this.m_container_ManipulationStarted;
        this.m_container.ManipulationStarted += this.m_container_ManipulationStarted;

        this.m_container.ManipulationCompleted -= this.m_container_ManipulationCompleted;
        this.m_container.ManipulationCompleted += this.m_container_ManipulationCompleted;

        this.m_container.ManipulationDelta -= this.m_container_ManipulationDelta;
        this.m_container.ManipulationDelta += this.m_container_ManipulationDelta;

        this.m_container.MouseWheel -= this.m_container_MouseWheel;
        this.m_container.MouseWheel += this.m_container_MouseWheel;

        this.m_container.SizeChanged -= this.m_container_SizeChanged;
        this.m_container.SizeChanged += this.m_container_SizeChanged;

        // These handlers let a press anywhere on the container drag the thumb, not only a press on
        // the thumb itself.
        if (this.PannerMode)
        {
            this.m_container.TouchDown -= this.m_container_TouchDown;
            this.m_container.TouchDown += this.m_container_TouchDown;

            this.m_container.TouchUp -= this.m_container_TouchUp;
            this.m_container.TouchUp += this.m_container_TouchUp;

            this.m_container.TouchMove -= this.m_container_TouchMove;
            this.m_container.TouchMove += this.m_container_TouchMove;

            this.m_container.MouseDown -= this.m_container_MouseDown;
            this.m_container.MouseDown += this.m_container_MouseDown;

            this.m_container.MouseUp -= this.m_container_MouseUp;
            this.m_container.MouseUp += this.m_container_MouseUp;

            this.m_container.MouseMove -= this.m_container_MouseMove;
            this.m_container.MouseMove += this.m_container_MouseMove;
        }
    }

    private void BringToFront(FrameworkElement element)
    {
        if (this.m_container is null)
        {
            return;
        }

        // Only EQThumbBox children are reset to z-index 0; the chosen element then gets 1, so it
        // sits above every other box.
        foreach (var content in this.m_container.Children.OfType<EQThumbBox>())
        {
            Panel.SetZIndex(content, 0);
        }

        Panel.SetZIndex(element, 1);
    }

    private Rect GetBoundsInContainer(FrameworkElement element)
    {
        var isInDesignMode = DesignerProperties.GetIsInDesignMode(this);

        // TransformToAncestor requires the element to be a descendant of m_container. The result
        // spans the transformed top-left and bottom-right corners.
        var transform = element.TransformToAncestor(this.m_container);
        var topLeft = transform.Transform(new Point(0, 0));
        var bottomRight =
            transform.Transform(new Point(element.ActualWidth,
                element.ActualHeight));
        return new Rect(topLeft, bottomRight);
    }



    private void BringOverlappingToFront()
    {
        if (this.m_container is null || this.m_groupBox is null)
        {
            return;
        }

        // Brings the first other box whose bounds intersect this box to the front and then stops,
        // so a double-click or tap can surface a box hidden under this one.
        foreach (var item in this.m_container.Children.Cast<FrameworkElement>()
                     .Where(element => element is EQThumbBox && element != this.m_groupBox)
                     .Where(element => this.GetBoundsInContainer(element)
                         .IntersectsWith(this.GetBoundsInContainer(this.m_groupBox))))
        {
            this.BringToFront(item);
            return;
        }
    }

    private bool IsDoubleClick(long timestamp)
    {
        var ticksSinceLastClick = timestamp - this.lastClickTimestamp;
        // GetDoubleClickTime is in milliseconds, so it is scaled to Stopwatch ticks. With a 500 ms
        // setting and 10,000,000 ticks per second, a release within 5,000,000 ticks of the
        // previous one counts as a double-click.
        return ticksSinceLastClick < Stopwatch.Frequency * User32.GetDoubleClickTime() / 1000;
    }

    private static bool ExceedsMoveThreshold(Vector offset)
    {
        return Math.Abs(offset.X) > TextFileManagerDriveConverter.MouseMoveDeltaThreshold ||
               Math.Abs(offset.Y) > TextFileManagerDriveConverter.MouseMoveDeltaThreshold;
    }

    private Point GetMousePosition(MouseEventArgs e)
    {
        // In drag mode, positions are taken relative to the container, so the offset from
        // mouseDownPosition is the total movement since the press. Otherwise they are relative to
        // this control, which moves with the box, so the offset is the movement since the box was
        // last placed.
        if (this.dragMode)
        {
            return e.GetPosition(this.m_container);
        }

        return e.GetPosition(this);
    }


    private TouchPoint GetRelativeTouchPoint(TouchEventArgs e)
    {
        // Same coordinate choice for the touch points handed to the touch tracker.
        if (this.dragMode)
        {
            return e.GetTouchPoint(this.m_container);
        }

        return e.GetTouchPoint(this);
    }

    private void ApplyPinchScale(ManipulationDeltaEventArgs e)
    {
        if (!this.scaleMode)
        {
            return;
        }

        // A pinch needs at least two manipulators; single-contact deltas are ignored.
        if (e.Manipulators.Count() < 2)
        {
            return;
        }

        var delta = this.AbsRange;
        if (delta == 0)
        {
            return;
        }

        this.thumbValue = this.Value;
        // Scale.X below 1 means the fingers moved together. With Scale.X 0.9 and a range of 10,
        // change is 1, which is added to Value unless ScaleUp subtracts it. Fingers moving apart
        // give a negative change.
        var change = (1 - e.DeltaManipulation.Scale.X) * delta;
        if (this.ScaleUp)
        {
            this.thumbValue -= change;
        }
        else
        {
            this.thumbValue += change;
        }

        this.thumbValue =
            RangeLimitHelper.RangeLimit(this.thumbValue, this.MinValue, this.MaxValue);

        // Changes below 0.01 are dropped, so tiny pinches neither rewrite Value nor mark the event
        // handled.
        if (!TextFileManagerDriveConverter.HasChanged(this.Value, this.thumbValue))
        {
            return;
        }

        this.Value = this.thumbValue;
        e.Handled = true;
    }

    private void ApplyWheelScale(MouseWheelEventArgs e)
    {
        if (!this.scaleMode)
        {
            return;
        }

        var delta = this.AbsRange;
        if (delta == 0)
        {
            return;
        }

        this.thumbValue = this.Value;

        // Each wheel event moves the value by one twentieth of the range, for example 0.5 for a
        // range of 10. Only the sign of e.Delta is used, not its size.
        var wheelChange = delta / 20;
        if (e.Delta > 0)
        {
            this.thumbValue += wheelChange;
        }
        else
        {
            this.thumbValue -= wheelChange;
        }

        this.thumbValue =
            RangeLimitHelper.RangeLimit(this.thumbValue, this.MinValue, this.MaxValue);

        if (!TextFileManagerDriveConverter.HasChanged(this.Value, this.thumbValue))
        {
            return;
        }

        this.Value = this.thumbValue;
        e.Handled = true;
    }

    private void UpdateDragPosition()
    {
        if (!this.dragMode)
        {
            return;
        }

        if (this.m_groupBox is null)
        {
            return;
        }

        var dragLocation = this.DragLocation;

        var x = dragLocation.X;
        // DragLocation is clamped so the box stays inside the available width, minus
        // LeftRightLimit on both sides, and inside the available height.
        if (x > this.AvailableWidth - this.m_groupBox.ActualWidth - this.LeftRightLimit)
        {
            x = this.AvailableWidth - this.m_groupBox.ActualWidth - this.LeftRightLimit;
        }
        else if (x < this.LeftRightLimit)
        {
            x = this.LeftRightLimit;
        }

        var y = dragLocation.Y;
        if (y > this.AvailableHeight - this.m_groupBox.ActualHeight)
        {
            y = this.AvailableHeight - this.m_groupBox.ActualHeight;
        }
        else if (y < 0)
        {
            y = 0;
        }

        // These pins override the clamped values. Because of the else-if chain, HRight applies
        // only when neither VCenter nor VBottom is set, and it uses the container's width rather
        // than AvailableWidth.
        if (this.VCenter)
        {
            y = (this.AvailableHeight - this.m_groupBox.ActualHeight) / 2.0;
        }
        else if (this.VBottom)
        {
            y = this.AvailableHeight - this.m_groupBox.ActualHeight;
        }
        else if (this.HRight)
        {
            x = this.m_container.ActualWidth - this.m_groupBox.ActualWidth;
        }


        Canvas.SetTop(this.VisualBoundingParent, y);
        Canvas.SetLeft(this.VisualBoundingParent, x);

        // Only a position-changed event is raised here; Value itself is not touched.
        this.m_groupBox.RaisePositionChangedEvent();
    }

    private void UpdatePosition()
    {
        if (this.scaleMode)
        {
            return;
        }

        if (this.dragMode)
        {
            return;
        }

        if (this.m_container is null || this.m_groupBox is null)
        {
            return;
        }

        // While a mouse drag holds the box, Value changes fed back from that drag must not move
        // the box again, so only the position event is raised.
        if (Mouse.LeftButton == MouseButtonState.Pressed)
        {
            if (this.isMouseDragging || this.m_groupBox.MouseDragged)
            {
                this.m_groupBox.RaisePositionChangedEvent();
                return;
            }
        }

        if (this.m_groupBox.Visibility != Visibility.Visible)
        {
            return;
        }

        var delta = this.AbsRange;
        if (delta == 0)
        {
            return;
        }

        var orientation = this.Orientation;
        var localPensValue = this.Value;
        // Inversed mirrors the value against MaxValue: with MaxValue 10, a Value of 3 is placed as
        // 7.
        if (this.Inversed)
        {
            localPensValue = this.MaxValue - localPensValue;
        }

        this.thumbValue = localPensValue;
        switch (orientation)
        {
            case ControlOrientation.Vertical:
            {
                // Value 0 puts the box at the bottom and the full range at the top. With no
                // offset, height 200, box height 20, range 10 and value 5, y = 200 - 20 - 5 * 180
                // / 10 = 90.
                var y = this.YOffset + this.AvailableHeight - this.m_groupBox.ActualHeight -
                        this.thumbValue * (this.AvailableHeight - this.m_groupBox.ActualHeight) / delta;

                Canvas.SetTop(this.VisualBoundingParent, y);

                // HRight also pins the box to the container's right edge; the local is named y but
                // holds the X coordinate.
                if (this.HRight)
                {
                    y = this.m_container.ActualWidth - this.m_groupBox.ActualWidth;
                    Canvas.SetLeft(this.VisualBoundingParent, y);
                }
            }
            break;

            case ControlOrientation.Horizontal:
            {
                // With no offset, width 300, box width 30, range 10 and value 5, x = 5 * 270 / 10
                // = 135.
                var x = this.XOffset + this.thumbValue * (this.AvailableWidth - this.m_groupBox.ActualWidth) / delta;

                Canvas.SetLeft(this.VisualBoundingParent, x);

                if (this.VCenter)
                {
                    var y = (this.m_container.ActualHeight - this.m_groupBox.ActualHeight) / 2.0;
                    Canvas.SetTop(this.VisualBoundingParent, y);
                }
                else if (this.VBottom)
                {
                    var y = this.m_container.ActualHeight - this.m_groupBox.ActualHeight;
                    Canvas.SetTop(this.VisualBoundingParent, y);
                }
            }
            break;

            // Diagonal applies both formulas, so the box runs from bottom-left when the mapped
            // value is 0 to top-right when it equals AbsRange.
            case ControlOrientation.Diagonal:

            {
                var y = this.YOffset + this.AvailableHeight - this.m_groupBox.ActualHeight -
                        this.thumbValue * (this.AvailableHeight - this.m_groupBox.ActualHeight) / delta;
                Canvas.SetTop(this.VisualBoundingParent, y);

                var x = this.XOffset + this.thumbValue * (this.AvailableWidth - this.m_groupBox.ActualWidth) / delta;
                Canvas.SetLeft(this.VisualBoundingParent, x);
            }
            break;
        }


        this.m_groupBox.RaisePositionChangedEvent();
    }

    /// <summary>
    /// Reverse of UpdatePosition for the position modes, run when the box reports a location
    /// change. It reads the box's current Canvas coordinates.
    /// </summary>
    private void UpdateValueFromPosition()
    {
        if (this.scaleMode)
        {
            return;
        }

        if (this.dragMode)
        {
            return;
        }

        if (this.m_container is null || this.m_groupBox is null)
        {
            return;
        }

        if (this.m_groupBox.Visibility != Visibility.Visible)
        {
            return;
        }

        var delta = this.AbsRange;
        if (delta == 0)
        {
            return;
        }

        double convertvalue;
        var orientation = this.Orientation;
        switch (orientation)
        {
            case ControlOrientation.Vertical:
            case ControlOrientation.Diagonal:
            {
                var temp = Canvas.GetTop(this.VisualBoundingParent);
                // Example: a top of 90 with height 200, box height 20 and range 10 gives 10 - 90 *
                // 10 / 180 = 5, which matches the UpdatePosition example.
                convertvalue = delta - temp * delta / (this.AvailableHeight - this.m_groupBox.ActualHeight);
            }
            break;
            case ControlOrientation.Horizontal:
                convertvalue = Canvas.GetLeft(this.VisualBoundingParent) * delta /
                               (this.AvailableWidth - this.m_groupBox.ActualWidth);
                break;
            default:
                // Only Vertical, Diagonal and Horizontal are mapped here, since scale and drag
                // modes returned above; any other orientation throws.
                throw new NotSupportedException();
        }

        if (this.Inversed)
        {
            convertvalue = this.MaxValue - convertvalue;
        }

        convertvalue = RangeLimitHelper.RangeLimit(convertvalue, this.MinValue, this.MaxValue);

        // Differences under 0.01 are ignored, so rounding in the position-to-value round trip does
        // not rewrite Value.
        if (!TextFileManagerDriveConverter.HasChanged(this.Value, convertvalue))
        {
            return;
        }

        this.Value = convertvalue;
    }


    /// <summary>
    /// Shared tolerance of 0.01 value units used by every value update in this control.
    /// </summary>
    private static bool HasChanged(double oldValue, double newValue)
    {
        return Math.Abs(oldValue - newValue) >= 0.01;
    }

    private void UpdateDragValue(Vector offset)
    {
        var offsetFromMinValue = this.AbsRange;
        if (offsetFromMinValue == 0 || this.m_groupBox is null)
        {
            return;
        }

        if (this.m_groupBox.Visibility != Visibility.Visible)
        {
            return;
        }

        double mouseOffsetRatio;
        var orientation = this.Orientation;
        if (orientation == ControlOrientation.VerticalDrag)
        {
            // Screen Y grows downward, so upward movement (negative Y) increases the value, and
            // crossing the whole free height changes it by the full range. Example: offset.Y -36
            // with height 200, box height 20 and range 10 gives 0.2 * 10 = 2, so a drag started at
            // 4 yields 6.
            mouseOffsetRatio = -offset.Y / (this.AvailableHeight - this.m_groupBox.ActualHeight);
        }
        else
        {
            mouseOffsetRatio = offset.X / (this.AvailableWidth - this.m_groupBox.ActualWidth);
        }

        var mouseOffset = mouseOffsetRatio * offsetFromMinValue;
        // The base is the value at drag start while a drag is active, otherwise the current Value.
        var savedProjectState = this.valueAtDragStart;
        // Inversed subtracts the scaled offset from the base instead of adding it.
        if (this.Inversed)
        {
            if (savedProjectState != TextFileManagerDriveConverter.InvalidValue)
            {
                mouseOffset = savedProjectState - mouseOffset;
            }
            else
            {
                mouseOffset = this.Value - mouseOffset;
            }
        }
        else
        {
            if (savedProjectState != TextFileManagerDriveConverter.InvalidValue)
            {
                mouseOffset = savedProjectState + mouseOffset;
            }
            else
            {
                mouseOffset = this.Value + mouseOffset;
            }
        }

        mouseOffset =
            RangeLimitHelper.RangeLimit(mouseOffset, this.MinValue, this.MaxValue);

        if (!TextFileManagerDriveConverter.HasChanged(mouseOffset, this.Value))
        {
            return;
        }

        this.Value = mouseOffset;
        // thumbValue is kept in step with the value just set.
        this.thumbValue = mouseOffset;
    }

    private void MoveThumb(Vector offset)
    {
        if (this.m_groupBox is null || this.m_container is null)
        {
            return;
        }

        // Drag mode only changes Value and leaves the box's placement to DragLocation. Other modes
        // move the box directly, and Value follows through UpdateValueFromPosition when the box
        // raises LocationChanged.
        if (this.dragMode)
        {
            this.UpdateDragValue(offset);
        }
        else
        {
            // X follows the pointer unless HRight pins the box or the orientation is Diagonal.
            // This also applies in Vertical orientation, clamped by XOffset and LeftRightLimit.
            if (!this.HRight && this.Orientation != ControlOrientation.Diagonal)
            {
                var x = Canvas.GetLeft(this.VisualBoundingParent) + offset.X;

                if (x < this.XOffset + this.LeftRightLimit)
                {
                    x = this.XOffset + this.LeftRightLimit;
                }
                else if (x > this.XOffset + this.AvailableWidth -
                         this.m_groupBox.ActualWidth - this.LeftRightLimit)
                {
                    x = this.XOffset + this.AvailableWidth -
                        this.m_groupBox.ActualWidth - this.LeftRightLimit;
                }

                Canvas.SetLeft(this.VisualBoundingParent, x);
            }


            // Y follows the pointer unless VCenter or VBottom pins it, clamped between YOffset and
            // YOffset plus the free height.
            if (!this.VCenter && !this.VBottom)
            {
                var y = Canvas.GetTop(this.VisualBoundingParent) + offset.Y;

                if (y < this.YOffset)
                {
                    y = this.YOffset;
                }
                else if (y > this.YOffset + this.AvailableHeight -
                         this.m_groupBox.ActualHeight)
                {
                    y = this.YOffset + this.AvailableHeight -
                        this.m_groupBox.ActualHeight;
                }

                Canvas.SetTop(this.VisualBoundingParent, y);
            }
        }

        // Raised in every mode, including drag mode where the box itself was not moved here.
        this.m_groupBox.RaiseLocationChangedEvent();
    }

    private void UpdateSelectionVisuals()
    {
        if (this.m_groupBox is null)
        {
            return;
        }

        // A selected box shows the label in this control's Foreground and an opaque selection
        // grid, and is brought to the front.
        if (this.m_groupBox.Selected)
        {
            this.valueLabel.Foreground = this.Foreground;
            this.selectionGrid.Opacity = 1;

            this.BringToFront(this.VisualBoundingParent);
        }
        else
        {
            if (this.hasCustomThumbStyle)
            {
                this.valueLabel.Foreground = this.ThumbColor;
            }
            else
            {
                this.valueLabel.Foreground = Brushes.Black;
            }

            this.selectionGrid.Opacity = 0;
        }
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Order matters: the parents must be found before events are attached. The two positioning
        // calls then apply the current Value or DragLocation, and each returns early outside its
        // own mode.
        this.FindParents();
        this.AttachEvents();
        this.UpdatePosition();
        this.UpdateDragPosition();
    }

    private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
    {
        this.UpdateSelectionVisuals();
    }

    private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (this.InputValid != InputValidity.Valid)
        {
            return;
        }

        if (this.ShouldHandleManipulation)
        {
            // The wheel only acts in scale mode on a selected box; ApplyWheelScale marks the event
            // handled only when Value changed.
            this.ApplyWheelScale(e);
        }
    }

    private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
    {
        if (this.InputValid != InputValidity.Valid)
        {
            return;
        }

        // Single touch is disabled so one finger alone does not start a manipulation. In scale
        // mode on a selected box, only scaling is tracked, relative to the container.
        e.IsSingleTouchEnabled = false;
        if (this.ShouldHandleManipulation)
        {
            e.Mode = ManipulationModes.Scale;
            e.ManipulationContainer = this.m_container;
            e.Handled = true;
        }
    }

    private void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
    {
        if (this.InputValid != InputValidity.Valid || !this.ShouldHandleManipulation)
        {
            return;
        }

        // inPinchMode makes m_container_TouchMove skip touch dragging while the pinch runs;
        // ManipulationCompleted clears it again.
        this.m_groupBox.inPinchMode = true;
    }

    private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
    {
        if (this.InputValid != InputValidity.Valid)
        {
            return;
        }

        if (this.ShouldHandleManipulation)
        {
            this.ApplyPinchScale(e);
        }
    }

    private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
    {
        if (this.InputValid != InputValidity.Valid)
        {
            return;
        }

        if (this.ShouldHandleManipulation)
        {
            Mouse.Capture(null);
            this.m_groupBox.inPinchMode = false;
            e.Handled = true;
        }
    }

    private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
    {
        // Every reported move of the box is turned back into Value; this does nothing outside the
        // position modes.
        this.UpdateValueFromPosition();
    }

    private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
    {
        // Ends reported with this control as source are not re-raised; only ends from another
        // source bubble out as GroupMouseLeftButtonUp.
        if (e.Source != this)
        {
            // Raise routed event
            this.RaiseGroupMouseLeftButtonUp();
        }
    }

    private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A container resize discards the stored thumbValue and reapplies Value to the new size.
        this.thumbValue = TextFileManagerDriveConverter.InvalidValue;
        this.UpdatePosition();
    }

    private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Capture goes to hitEllipse so moves keep arriving after the pointer leaves the thumb.
        if (this.BeginMouseDrag(e))
        {
            Mouse.Capture(this.hitEllipse);
        }
    }

    /// <summary>
    /// Records the press point and the base value, and sets the flags that make UpdatePosition hold
    /// the box still. Returns false without changing anything when input is invalid or a parent is
    /// missing.
    /// </summary>
    protected bool BeginMouseDrag(MouseButtonEventArgs e)
    {
        if (this.InputValid != InputValidity.Valid)
        {
            return false;
        }

        if (this.m_groupBox is null || this.m_container is null)
        {
            return false;
        }

        this.mouseDownPosition = this.GetMousePosition(e);
        this.valueAtDragStart = this.Value;
        this.m_groupBox.MouseDragged = true;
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
        if (this.InputValid != InputValidity.Valid)
        {
            return;
        }

        // Only moves during an active mouse drag with the left button still down are considered.
        if (e.LeftButton != MouseButtonState.Pressed || !this.isMouseDragging)
        {
            return;
        }

        var mouseOffset = this.GetMousePosition(e) - this.mouseDownPosition;

        if (!TextFileManagerDriveConverter.ExceedsMoveThreshold(mouseOffset))
        {
            return;
        }

        // Moves whose sender is not the element holding capture are ignored, so the thumb and
        // container handlers do not both move the box during one drag.
        if (!Equals(Mouse.Captured, sender))
        {
            return;
        }

        this.MoveThumb(mouseOffset);
    }

    private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        this.EndMouseDrag(e);
    }

    protected void EndMouseDrag(MouseButtonEventArgs e)
    {
        if (this.InputValid != InputValidity.Valid)
        {
            return;
        }

        if (this.m_groupBox is null)
        {
            return;
        }

        // The flags are cleared before UpdatePosition runs, so it snaps the box to the spot that
        // matches the final Value instead of returning early.
        this.m_groupBox.MouseDragged = false;
        this.isMouseDragging = false;

        Mouse.Capture(null);

        // The new timestamp is compared before it is stored, so the check measures the gap since
        // the previous release.
        var timeClicked = Stopwatch.GetTimestamp();
        if (this.IsDoubleClick(timeClicked))
        {
            this.BringOverlappingToFront();
        }

        this.lastClickTimestamp = timeClicked;

        this.UpdatePosition();

        this.m_groupBox.RaiseLocationChangedEndEvent(this);

        // Clearing the base makes any later UpdateDragValue call fall back to the current Value.
        this.valueAtDragStart = TextFileManagerDriveConverter.InvalidValue;
        this.IsPressed = false;
    }

    private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
    {
        if (this.BeginTouchDrag(e))
        {
            Mouse.Capture(this.hitEllipse);
        }

        // The touch is marked handled even when no drag began.
        e.Handled = true;
    }

    /// <summary>
    /// The tracker decides from the touch-down on hitEllipse whether a drag starts. Unlike
    /// BeginMouseDrag, this leaves isMouseDragging and the box's MouseDragged unchanged.
    /// </summary>
    protected bool BeginTouchDrag(TouchEventArgs e)
    {
        if (this.m_container is null)
        {
            return false;
        }

        if (this.InputValid != InputValidity.Valid)
        {
            return false;
        }

        if (!this.touchDragTracker.ProcessTouchDown(e, this.hitEllipse))
        {
            return false;
        }

        this.valueAtDragStart = this.Value;

        this.IsPressed = true;

        return true;
    }

    private void ThumbControl_TouchMove(object sender, TouchEventArgs e)
    {
        this.ContinueTouchDrag(e);
    }

    protected void ContinueTouchDrag(TouchEventArgs e)
    {
        if (this.m_container is null)
        {
            return;
        }

        if (this.InputValid != InputValidity.Valid)
        {
            return;
        }

        // The tracker returns false when this move should not move the thumb; otherwise Difference
        // holds the offset passed to MoveThumb.
        if (!this.touchDragTracker.ProcessTouchMove(e, out var Difference))
        {
            return;
        }

        this.MoveThumb(Difference);

        e.Handled = true;
    }

    private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
    {
        this.EndTouchDrag(e);
    }

    protected void EndTouchDrag(TouchEventArgs e)
    {
        if (this.m_groupBox is null)
        {
            return;
        }

        // Invalid input still clears IsPressed, so a press that started earlier is not left set.
        if (this.InputValid != InputValidity.Valid)
        {
            this.IsPressed = false;
            e.Handled = true;
            return;
        }

        if (!this.touchDragTracker.ProcessTouchUp(e, out var isTap))
        {
            return;
        }

        // A tap brings an overlapping box to the front, like a mouse double-click does.
        if (isTap)
        {
            this.BringOverlappingToFront();
        }

        Mouse.Capture(null);

        this.valueAtDragStart = TextFileManagerDriveConverter.InvalidValue;
        this.m_groupBox.RaiseLocationChangedEndEvent(this);

        this.IsPressed = false;
        e.Handled = true;
    }

    private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // An existing capture, such as hitEllipse taken by the thumb's own handler, means a drag
        // is already running, so the container does not start a second one.
        if (Mouse.Captured != null)
        {
            return;
        }

        if (this.BeginMouseDrag(e))
        {
            // The container holds capture, so its MouseMove handler passes the capture check in
            // DoMouseMove.
            Mouse.Capture(sender as EQThumbContainer);
        }
    }

    private void m_container_MouseMove(object sender, MouseEventArgs e)
    {
        this.DoMouseMove(sender, e);
    }

    private void m_container_MouseUp(object sender, MouseButtonEventArgs e)
    {
        this.EndMouseDrag(e);
    }

    private void m_container_TouchDown(object sender, TouchEventArgs e)
    {
        // Same guard for touch: a touch that already set a capture is not turned into a second
        // drag.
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
        // Touch dragging pauses while a two-finger pinch is in progress.
        if (this.m_groupBox.inPinchMode)
        {
            return;
        }

        this.ContinueTouchDrag(e);
    }

    private void m_container_TouchUp(object sender, TouchEventArgs e)
    {
        this.EndTouchDrag(e);
    }
}

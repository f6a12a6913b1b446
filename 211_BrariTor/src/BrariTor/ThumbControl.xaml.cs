/*
 * Implements a draggable thumb that keeps a numeric Value and its on-screen position in step with
 * each other. The control lives inside an EQThumbBox, which sits on an EQThumbContainer; the box
 * is placed with Canvas.Left and Canvas.Top. On load, FindParents locates the box and container,
 * and SubscribeEvents hooks their events. After that, Value changes go through UpdatePosition to
 * move the box. Mouse or touch drags go through MoveBy, which moves the box and raises
 * LocationChanged, whose handler turns the new position back into Value. In scale orientations,
 * pinch and wheel change Value directly. In drag orientations, Value follows the drag offset and
 * DragLocation places the box.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Helper;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PlotManipulation;
using Helper = PRIRORA.BrariTor.Helper;

namespace BrariTor
{
	/// <summary>
	/// Interaction logic for ThumbControl.xaml
	/// </summary>
	internal partial class BuilderSerializerSymbolSite : UserControl
	{
		#region Constants

		/// <summary>
		/// Sentinel for m_initialPosition and m_affectedPosition meaning no position has been
		/// recorded.
		/// </summary>
		private const double InvalidValue = -1;
		/// <summary>
		/// Pointer movement must exceed this many device-independent pixels on one axis before a
		/// mouse drag moves anything.
		/// </summary>
		private const int MouseMoveDeltaThreshold = 1;

		#endregion //Constants

		#region Member Variables

		/// <summary>
		/// Set in the constructor when a CustomThumbStyle resource is found; unselected thumbs then
		/// use ThumbColor instead of black text.
		/// </summary>
		private readonly bool m_hasCustomStyle;
		/// <summary>
		/// Null until FindParents runs, so every method that uses the container first checks for
		/// null or only runs after load.
		/// </summary>
		protected EQThumbContainer m_container;
		protected EQThumbBox m_groupBox;
		private bool m_isMouseCaptured;
		private bool m_isScale;
		private bool m_isDrag;
		/// <summary>
		/// Turns touch down/move/up into a movement vector and a click flag; it is built with
		/// GetTouchPosition, so touch points use the same coordinate space as mouse points.
		/// </summary>
		private readonly TouchThumbDragTracker m_dragTouchTracker;
		/// <summary>
		/// Pointer position at press time, measured relative to this control or, in drag
		/// orientations, to the container; DoMouseMove subtracts it from each new position.
		/// </summary>
		private Point m_dragMousePoint = new Point(0, 0);
		private double m_absRange;
		/// <summary>
		/// Stopwatch ticks of the previous mouse release, compared against the next release to
		/// detect a double click.
		/// </summary>
		private long m_lastClickTimeStamp = Stopwatch.GetTimestamp();
		/// <summary>
		/// Value at the start of a drag; UpdateValueFromDrag adds the total drag offset to it, so
		/// the drag never accumulates rounding from earlier moves.
		/// </summary>
		private double m_initialPosition = InvalidValue;
		private double m_affectedPosition = InvalidValue;

		#endregion

		#region Constructors

		public BuilderSerializerSymbolSite()
		{
			InitializeComponent();

			// The second argument is passed as null; GetTouchPosition is the callback the tracker
			// uses to read touch points.
			m_dragTouchTracker = new TouchThumbDragTracker(GetTouchPosition, null);

			// TryFindResource returns null instead of throwing when no resource has this key, so
			// the default look is kept.
			var style = TryFindResource("CustomThumbStyle") as Style;
			if (style != null)
			{
				_ThumbStyle.Style = style;
				m_hasCustomStyle = true;
			}
			this.Focusable = false;
			// Property-changed callbacks do not fire for default values, so the cached range and
			// orientation flags are computed once here from the defaults.
			UpdateAbsRange();
			UpdateIsScale();
			UpdateIsDrag();
		}

		#endregion
		/// <summary>
		/// PannerMode is read only in SubscribeEvents and has no change callback, so it must be set
		/// before the control loads for container-wide dragging to be hooked.
		/// </summary>
		public static readonly DependencyProperty PannerModeProperty =
			DependencyProperty.Register("PannerMode", typeof(bool),
				typeof(BuilderSerializerSymbolSite),
				new PropertyMetadata(false));

		public bool PannerMode
		{
			get => (bool) GetValue(PannerModeProperty);
			set => SetValue(PannerModeProperty, value);
		}
		public static readonly DependencyProperty ThumbColorProperty =
			DependencyProperty.Register("ThumbColor", typeof(Brush), typeof(BuilderSerializerSymbolSite),
				new PropertyMetadata(OnThumbColorPropertyChanged));

		public Brush ThumbColor
		{
			get => (Brush) GetValue(ThumbColorProperty);
			set => SetValue(ThumbColorProperty, value);
		}

		/// <summary>
		/// A new brush only matters while unselected with a custom style, but
		/// UpdateSelectionAppearance re-applies the whole state.
		/// </summary>
		private static void OnThumbColorPropertyChanged(DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var @this = (BuilderSerializerSymbolSite) source;
			@this.UpdateSelectionAppearance();
		}

		#region InputValid

		/// <summary>
		/// Each mouse, touch, wheel and manipulation handler returns early unless this equals
		/// InputValidity.IsValid, which disables interaction without unhooking events.
		/// </summary>
		public static readonly DependencyProperty InputValidProperty =
			DependencyProperty.Register("InputValid",
				typeof(InputValidity), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(InputValidity.IsValid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public InputValidity InputValid
		{
			get => (InputValidity)GetValue(InputValidProperty);
			set => SetValue(InputValidProperty, value);
		}

		public static readonly DependencyProperty OutputValidProperty =
			DependencyProperty.Register("OutputValid",
				typeof(OutputValidity), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(OutputValidity.IsValid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public InputValidity OutputValid
		{
			get => (InputValidity)(OutputValidity)GetValue(OutputValidProperty);
			set => SetValue(OutputValidProperty, (OutputValidity)value);
		}

		#endregion

		#region MinValue

		/// <summary>
		/// Min and Max changes only refresh the cached AbsRange; the box is not repositioned until
		/// Value or layout changes.
		/// </summary>
		public static readonly DependencyProperty MinValueProperty =
			DependencyProperty.Register("MinValue", typeof(double), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(0.0,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					(source, e) => ((BuilderSerializerSymbolSite) source).OnMinValueChanged()));

		private void OnMinValueChanged()
		{
			UpdateAbsRange();
		}

		public double MinValue
		{
			get => (double) GetValue(MinValueProperty);
			set => SetValue(MinValueProperty, value);
		}
		#endregion

		#region MaxValue

		public static readonly DependencyProperty MaxValueProperty =
			DependencyProperty.Register("MaxValue", typeof(double), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(10.0,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					(source, e) => ((BuilderSerializerSymbolSite) source).OnMaxValueChanged()));

		private void OnMaxValueChanged()
		{
			UpdateAbsRange();
		}

		public double MaxValue
		{
			get => (double) GetValue(MaxValueProperty);
			set => SetValue(MaxValueProperty, value);
		}
		#endregion

		#region LeftRightLimit

		/// <summary>
		/// Horizontal inset kept free at both ends while dragging: MoveBy and UpdateDragPosition
		/// keep the box at least this far from the left and right edges.
		/// </summary>
		public static readonly DependencyProperty LeftRightLimitProperty =
			DependencyProperty.Register("LeftRightLimit", typeof(double), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(0.0,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public double LeftRightLimit
		{
			get => (double)GetValue(LeftRightLimitProperty);
			set => SetValue(LeftRightLimitProperty, value);
		}
		#endregion

		#region Text

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text", typeof(string), typeof(BuilderSerializerSymbolSite),
			new FrameworkPropertyMetadata("0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				(source, e) => ((BuilderSerializerSymbolSite) source).OnTextChanged()));

		/// <summary>
		/// Shows the text in the thumb's content presenter.
		/// </summary>
		private void OnTextChanged()
		{
			_Content.Content = Text;
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		#endregion

		#region Orientation
		/// <summary>
		/// Orientation selects one of three behaviours: position-mapped (Vertical, Horizontal,
		/// Diagonal), scale (pinch or wheel) or drag. The cached flags are refreshed before
		/// repositioning because UpdatePosition depends on them.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty =
			DependencyProperty.Register("Orientation", typeof(Helper.ControlOrientation),
				typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata((source, e) => ((BuilderSerializerSymbolSite) source).OnOrientationChanged()));

		private void OnOrientationChanged()
		{
			UpdateIsScale();
			UpdateIsDrag();
			UpdatePosition();
		}

		public Helper.ControlOrientation Orientation
		{
			get => (Helper.ControlOrientation) GetValue(OrientationProperty);
			set => SetValue(OrientationProperty, value);
		}
		#endregion

		#region VCenter

		public static readonly DependencyProperty VCenterProperty =
			DependencyProperty.Register("VCenter", typeof(bool), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(false, OnVCenterChanged));

		private static void OnVCenterChanged(DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var @this = (BuilderSerializerSymbolSite) source;
			@this.UpdatePosition();
		}

		public bool VCenter
		{
			get => (bool) GetValue(VCenterProperty);
			set => SetValue(VCenterProperty, value);
		}

		#endregion

		#region VBottom

		public static readonly DependencyProperty VBottomProperty =
			DependencyProperty.Register("VBottom", typeof(bool), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(false, OnVBottomChanged));

		private static void OnVBottomChanged(DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var @this = (BuilderSerializerSymbolSite) source;
			@this.UpdatePosition();
		}

		public bool VBottom
		{
			get => (bool) GetValue(VBottomProperty);
			set => SetValue(VBottomProperty, value);
		}

		#endregion

		#region HRight

		public static readonly DependencyProperty HRightProperty =
			DependencyProperty.Register("HRight", typeof(bool), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(false, OnHRightChanged));

		private static void OnHRightChanged(DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var @this = (BuilderSerializerSymbolSite) source;
			@this.UpdatePosition();
		}

		public bool HRight
		{
			get => (bool) GetValue(HRightProperty);
			set => SetValue(HRightProperty, value);
		}

		#endregion

		#region AvailableSpace

		/// <summary>
		/// When positive, this replaces the container's height or width along the orientation's
		/// axis, and enables RequiredOffset.
		/// </summary>
		public static readonly DependencyProperty AvailableSpaceProperty =
			DependencyProperty.Register("AvailableSpace", typeof(double),
				typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(0.0, OnAvailableSpaceChanged));

		private static void OnAvailableSpaceChanged(DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var @this = (BuilderSerializerSymbolSite) source;
			@this.UpdatePosition();
		}

		public double AvailableSpace
		{
			get => (double) GetValue(AvailableSpaceProperty);
			set => SetValue(AvailableSpaceProperty, value);
		}

		#endregion

		#region RequiredOffset

		public static readonly DependencyProperty RequiredOffsetProperty =
			DependencyProperty.Register("RequiredOffset", typeof(double),
				typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(0.0, OnRequiredOffsetChanged));

		private static void OnRequiredOffsetChanged(DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var @this = (BuilderSerializerSymbolSite) source;
			@this.UpdatePosition();
		}

		public double RequiredOffset
		{
			get => (double) GetValue(RequiredOffsetProperty);
			set => SetValue(RequiredOffsetProperty, value);
		}

		#endregion

		#region Inversed

		/// <summary>
		/// When true, Value is mirrored as MaxValue - Value before mapping to a position, and
		/// mirrored back when a position is read. For example, with Max 10, a Value of 3 is placed
		/// where 7 would be.
		/// </summary>
		public static readonly DependencyProperty InversedProperty =
			DependencyProperty.Register("Inversed", typeof(bool), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(false, OnInversedPropertyChanged));

		private static void OnInversedPropertyChanged(DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var @this = (BuilderSerializerSymbolSite) source;
			@this.UpdatePosition();
		}

		public bool Inversed
		{
			get => (bool) GetValue(InversedProperty);
			set => SetValue(InversedProperty, value);
		}

		#endregion Inversed

		#region ScaleUp

		/// <summary>
		/// Selects the pinch direction: when true, spreading fingers increases Value; when false,
		/// pinching in increases it.
		/// </summary>
		public static readonly DependencyProperty ScaleUpProperty =
			DependencyProperty.Register("ScaleUp", typeof(bool), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(false));

		public bool ScaleUp
		{
			get => (bool) GetValue(ScaleUpProperty);
			set => SetValue(ScaleUpProperty, value);
		}
		#endregion ScaleUp

		#region Value

		/// <summary>
		/// Value drives the box position through UpdatePosition; UpdateValueFromPosition and the
		/// scale and drag handlers write it back, so changes can loop back here during a drag.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(double), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(0.0,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

		private static void OnValuePropertyChanged(DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var @this = (BuilderSerializerSymbolSite) source;
			@this.UpdatePosition();
		}

		public double Value
		{
			get => (double) GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}
		#endregion Value

		#region IsPressed

		public static readonly DependencyProperty IsPressedProperty =
			DependencyProperty.Register("IsPressed", typeof(bool), typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public bool IsPressed
		{
			get => (bool) GetValue(IsPressedProperty);
			set => SetValue(IsPressedProperty, value);
		}

		#endregion

		#region DragLocation

		/// <summary>
		/// Used only in drag orientations: setting this places the box at the point, bounded to the
		/// container.
		/// </summary>
		public static readonly DependencyProperty DragLocationProperty =
			DependencyProperty.Register("DragLocation", typeof(Point),
				typeof(BuilderSerializerSymbolSite),
				new FrameworkPropertyMetadata(new Point(0, 0),
					(source, e) => ((BuilderSerializerSymbolSite) source).OnDragLocationChanged()));

		private void OnDragLocationChanged()
		{
			UpdateDragPosition();
		}

		public Point DragLocation
		{
			get => (Point) GetValue(DragLocationProperty);
			set => SetValue(DragLocationProperty, value);
		}
		#endregion

		#region GroupMouseLeftButtonUpEvent

		public static readonly RoutedEvent GroupMouseLeftButtonUpEvent =
			EventManager.RegisterRoutedEvent("GroupMouseLeftButtonUp", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(BuilderSerializerSymbolSite));


		public event RoutedEventHandler GroupMouseLeftButtonUp
		{
			add => AddHandler(GroupMouseLeftButtonUpEvent, value);
			remove => RemoveHandler(GroupMouseLeftButtonUpEvent, value);
		}

		#endregion

		/// <summary>
		/// Raised when a LocationChangedEnd from the group box has a Source other than this
		/// control.
		/// </summary>
		private void RaiseGroupMouseLeftButtonUp()
		{
			this.RaiseEvent(new RoutedEventArgs(GroupMouseLeftButtonUpEvent));
		}


		#region Properties

		/// <summary>
		/// The element actually positioned on the canvas; all Canvas.SetTop and SetLeft calls move
		/// the group box, not the thumb.
		/// </summary>
		private FrameworkElement VisualBoundingParent => m_groupBox;

		/// <summary>
		/// Vertical-orientation height used for mapping; a positive AvailableSpace overrides the
		/// container height. This is 0 before load.
		/// </summary>
		private double AvailableHeight
		{
			get
			{
				if (m_container == null)
				{
					return 0;
				}

				if (Orientation == Helper.ControlOrientation.Vertical && AvailableSpace > 0)
				{
					return AvailableSpace;
				}

				return m_container.ActualHeight;
			}
		}

		private double AvailableWidth
		{
			get
			{
				if (m_container == null)
				{
					return 0;
				}

				if (Orientation == Helper.ControlOrientation.Horizontal && AvailableSpace > 0)
				{
					return AvailableSpace;
				}

				return m_container.ActualWidth;
			}
		}

		/// <summary>
		/// Shift added to the mapped top coordinate, only for Vertical or Diagonal and only when
		/// AvailableSpace is positive and RequiredOffset is nonzero.
		/// </summary>
		private double YOffset
		{
			get
			{
				if (Orientation == Helper.ControlOrientation.Vertical || Orientation == Helper.ControlOrientation.Diagonal)
				{
					if (AvailableSpace > 0 && Math.Abs(RequiredOffset) > 0)
					{
						return RequiredOffset;
					}
				}

				return 0;
			}
		}

		/// <summary>
		/// Horizontal counterpart of YOffset, applied only in Horizontal orientation.
		/// </summary>
		private double XOffset
		{
			get
			{
				if (Orientation == Helper.ControlOrientation.Horizontal && AvailableSpace > 0 && Math.Abs(RequiredOffset) > 0)
				{
					return RequiredOffset;
				}

				return 0;
			}
		}

		private double AbsRange
		{
			get => m_absRange;
			set => m_absRange = value;
		}

		/// <summary>
		/// Pinch and wheel only act on a scale-orientation thumb whose group box is selected;
		/// m_groupBox must already be set.
		/// </summary>
		private bool ShouldHandleManipulation => m_isScale && m_groupBox.Selected;

		#endregion

		#region Methods

		/// <summary>
		/// Absolute, so swapping Min and Max gives the same span; a zero span makes every mapping
		/// method return early to avoid dividing by zero.
		/// </summary>
		private void UpdateAbsRange()
		{
			AbsRange = Math.Abs(MaxValue - MinValue);
		}

		private void UpdateIsScale()
		{
			var attribute = Orientation;
			m_isScale = (attribute == Helper.ControlOrientation.HorizontalScale ||
			             attribute == Helper.ControlOrientation.VerticalScale);
		}

		private void UpdateIsDrag()
		{
			var attribute = Orientation;
			m_isDrag = (attribute == Helper.ControlOrientation.HorizontalDrag ||
			            attribute == Helper.ControlOrientation.VerticalDrag);
		}
		#endregion // Methods

		#region Overriden Methods
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			// When the control has a size, the ellipse's margin becomes -10 so it extends 10
			// pixels past the control on every side; at zero size, the margin is reset to 0.
			if (ActualHeight == 0 || ActualWidth == 0)
			{
				m_PathElipse.Margin = new Thickness(0);
			}
			else
			{
				m_PathElipse.Margin = new Thickness(-10);
			}
		}

		#endregion //Overriden Methods

		#region Group Events

		/// <summary>
		/// Walks up from the logical parent through visual parents and stops at the first
		/// EQThumbContainer. m_groupBox is overwritten on each EQThumbBox met, so the outermost box
		/// below the container is kept.
		/// </summary>
		private void FindParents()
		{
			for (DependencyObject obj = Parent; obj != null; obj = VisualTreeHelper.GetParent(obj))
			{
				var groupBox = obj as EQThumbBox;
				if (groupBox != null)
				{
					m_groupBox = groupBox;
				}

				var container = obj as EQThumbContainer;
				if (container != null)
				{
					m_container = container;
					break;
				}
			}
			DesignerProperties.GetIsInDesignMode(this);
		}

		/// <summary>
		/// Each handler is removed before it is added, so calling this again, for example when
		/// Loaded fires again, does not attach duplicates. m_groupBox and m_container must be
		/// non-null.
		/// </summary>
		private void SubscribeEvents()
		{
			DesignerProperties.GetIsInDesignMode(this);

			// subscribe new events
			m_groupBox.LocationChanged -= m_groupBox_LocationChanged;
			m_groupBox.LocationChanged += m_groupBox_LocationChanged;

			m_groupBox.LocationChangedEnd -= m_groupBox_LocationChangedEnd;
			m_groupBox.LocationChangedEnd += m_groupBox_LocationChangedEnd;

			m_groupBox.SelectionChanged -= m_groupBox_SelectionChanged;
			m_groupBox.SelectionChanged += m_groupBox_SelectionChanged;

			UpdateSelectionAppearance();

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

			// In panner mode, presses and touches anywhere on the container also drag this thumb,
			// through the container handlers below.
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
		/// Resets every EQThumbBox child of the container to z-index 0, then raises the given
		/// element to 1, so exactly one box ends up on top.
		/// </summary>
		private void BringToFront(FrameworkElement current)
		{
			if (m_container == null)
			{
				return;
			}

			foreach (EQThumbBox box in from child in m_container.Children.OfType<EQThumbBox>() select child)
			{
				Panel.SetZIndex(box, 0);
			}

			// after all the others set to normal Z-order, set the current item to higher order
			Panel.SetZIndex(current, 1);
		}

		/// <summary>
		/// Maps the element's corners into container coordinates, so boxes at different nesting
		/// depths can be compared for overlap.
		/// </summary>
		private Rect GetBoundsInContainer(FrameworkElement element)
		{
			DesignerProperties.GetIsInDesignMode(this);
			var transform = element.TransformToAncestor(m_container);
			var topLeft = transform.Transform(new Point(0, 0));
			var bottomRight =
				transform.Transform(new Point(element.ActualWidth, element.ActualHeight));
			return new Rect(topLeft, bottomRight);
		}

		/// <summary>
		/// Raises only the first other box that overlaps this one, then returns; repeated double
		/// clicks can cycle which box is on top.
		/// </summary>
		private void BringOverlappedToFront()
		{
			if (m_container == null || m_groupBox == null)
			{
				return;
			}

			foreach (var overlaped in
				from child in m_container.Children.Cast<FrameworkElement>()
				where IsOtherThumbBox(child)
				where IntersectsGroupBox(child)
				select child)
			{
				BringToFront(overlaped);
				return;
			}
		}

		/// <summary>
		/// Converts the system double-click time from milliseconds to Stopwatch ticks. For example,
		/// at a frequency of 10,000,000 ticks per second and 500 ms, any release within 5,000,000
		/// ticks of the previous one counts.
		/// </summary>
		private bool IsDoubleClick(long stopWatch)
		{
			var dragTime = stopWatch - m_lastClickTimeStamp;
			return dragTime < Stopwatch.Frequency * (long)User32.GetDoubleClickTime() / 1000;
		}

		/// <summary>
		/// For example, an offset of (1, 1) is ignored, while (1.5, 0) passes.
		/// </summary>
		private static bool IsMoveBeyondThreshold(Vector offset)
		{
			return Math.Abs(offset.X) > MouseMoveDeltaThreshold || Math.Abs(offset.Y) > MouseMoveDeltaThreshold;
		}

		/// <summary>
		/// Position-mapped thumbs measure relative to this control, which moves with the box, so
		/// each offset is the step since the last move. Drag thumbs measure against the fixed
		/// container, so the offset is the total since the press.
		/// </summary>
		private Point GetMousePosition(MouseEventArgs e)
		{
			if (!m_isDrag)
			{
				return e.GetPosition(this);
			}

			return e.GetPosition(m_container);
		}

		private TouchPoint GetTouchPosition(TouchEventArgs e)
		{
			if (!m_isDrag)
			{
				return e.GetTouchPoint(this);
			}

			return e.GetTouchPoint(m_container);
		}

		/// <summary>
		/// Requires at least two manipulators. A horizontal scale of 0.9 with a range of 10 gives a
		/// delta of 1: Value rises by 1, or falls by 1 when ScaleUp is set. A scale of 1.1 reverses
		/// the sign.
		/// </summary>
		private void HandleScaleManipulation(ManipulationDeltaEventArgs e)
		{
			if (!m_isScale)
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

			m_affectedPosition = Value;
			var delta = (1 - e.DeltaManipulation.Scale.X) * absRange;

			if (ScaleUp)
			{
				m_affectedPosition -= delta;
			}
			else
			{
				m_affectedPosition += delta;
			}

			// The result is passed to RangeLimitHelper.RangeLimit together with MinValue and
			// MaxValue before it is compared and stored.
			m_affectedPosition = RangeLimitHelper.RangeLimit(m_affectedPosition, MinValue, MaxValue);

			// Value and Handled change only on a difference of at least 0.01, so tiny pinch jitter
			// neither writes Value nor swallows the event.
			if (IsValueChanged(Value, m_affectedPosition))
			{
				Value = m_affectedPosition;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Each wheel notch moves Value by a twentieth of the range. For example, with a range of
		/// 10, Value moves by 0.5, up for a positive Delta and down otherwise.
		/// </summary>
		private void HandleMouseWheel(MouseWheelEventArgs e)
		{
			if (!m_isScale)
			{
				return;
			}

			var absRange = AbsRange;
			if (absRange == 0)
			{
				return;
			}

			m_affectedPosition = Value;
			var valueToAdd = absRange / 20;

			if (e.Delta > 0)
			{
				m_affectedPosition += valueToAdd;
			}
			else
			{
				m_affectedPosition -= valueToAdd;
			}

			m_affectedPosition = RangeLimitHelper.RangeLimit(m_affectedPosition, MinValue, MaxValue);

			if (IsValueChanged(Value, m_affectedPosition))
			{
				Value = m_affectedPosition;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Places the box at DragLocation. Left is kept between LeftRightLimit and AvailableWidth
		/// minus the box width minus LeftRightLimit; for example, 10 to 260 for width 300, box 30
		/// and limit 10. Top is kept between 0 and AvailableHeight minus the box height.
		/// </summary>
		private void UpdateDragPosition()
		{
			if (!m_isDrag)
			{
				return;
			}

			if (m_groupBox == null)
			{
				return;
			}

			var dragLocation = DragLocation;
			var left = dragLocation.X;

			if (left > AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit)
			{
				left = AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
			}
			else if (left < LeftRightLimit)
			{
				left = LeftRightLimit;
			}

			var top = dragLocation.Y;
			if (top > AvailableHeight - m_groupBox.ActualHeight)
			{
				top = AvailableHeight - m_groupBox.ActualHeight;
			}
			else if (top < 0)
			{
				top = 0;
			}

			// This is an else-if chain: VCenter wins over VBottom, and HRight is applied only when
			// neither vertical option is set.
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
		/// Maps Value to a canvas position for the position-mapped orientations; scale and drag
		/// orientations return immediately.
		/// </summary>
		private void UpdatePosition()
		{
			if (m_isScale || m_isDrag)
			{
				return;
			}

			if (m_container == null || m_groupBox == null)
			{
				return;
			}

			// While the user is dragging this box, it is not repositioned from Value. Value is
			// itself derived from the box position during the drag, so repositioning would fight
			// the pointer. Listeners are still notified.
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				if (m_isMouseCaptured || m_groupBox.MouseDragged)
				{
					m_groupBox.RaisePositionChangedEvent();
					return;
				}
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

			var valueObj = Value;
			if (Inversed)
			{
				valueObj = MaxValue - valueObj;
			}

			m_affectedPosition = valueObj;

			double val;
			// For a vertical thumb with height 200, box 20, range 0..10 and no offset, Value 5
			// gives 180 - 5*180/10 = 90; Value 0 puts the box at the bottom (180) and Value 10 at
			// the top (0). For a horizontal thumb with width 300 and box 30, Value 4 gives
			// 4*270/10 = 108.
			switch (Orientation)
			{
				case Helper.ControlOrientation.Vertical:
					val = YOffset + AvailableHeight - m_groupBox.ActualHeight -
					      valueObj * (AvailableHeight - m_groupBox.ActualHeight) / absRange;
					Canvas.SetTop(VisualBoundingParent, val);
					if (HRight)
					{
						val = m_container.ActualWidth - m_groupBox.ActualWidth;
						Canvas.SetLeft(VisualBoundingParent, val);
					}
					break;
				case Helper.ControlOrientation.Horizontal:
					val = XOffset + valueObj * (AvailableWidth - m_groupBox.ActualWidth) / absRange;
					Canvas.SetLeft(VisualBoundingParent, val);
					if (VCenter)
					{
						val = (m_container.ActualHeight - m_groupBox.ActualHeight) / 2;
						Canvas.SetTop(VisualBoundingParent, val);
					}
					else if (VBottom)
					{
						val = m_container.ActualHeight - m_groupBox.ActualHeight;
						Canvas.SetTop(VisualBoundingParent, val);
					}
					break;
				// Diagonal applies both the vertical and the horizontal mapping, so the box moves
				// from bottom-left toward top-right as Value grows.
				case Helper.ControlOrientation.Diagonal:
					val = YOffset + AvailableHeight - m_groupBox.ActualHeight -
					      valueObj * (AvailableHeight - m_groupBox.ActualHeight) / absRange;
					Canvas.SetTop(VisualBoundingParent, val);
					val = XOffset + valueObj * (AvailableWidth - m_groupBox.ActualWidth) / absRange;
					Canvas.SetLeft(VisualBoundingParent, val);
					break;
			}
			m_groupBox.RaisePositionChangedEvent();
		}

		/// <summary>
		/// Inverse of UpdatePosition, called when the group box reports a location change. For
		/// example, a vertical top of 90 with height 200, box 20 and range 10 gives 10 - 90*10/180
		/// = 5, which matches the forward example.
		/// </summary>
		private void UpdateValueFromPosition()
		{
			if (m_isScale || m_isDrag)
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

			var val = 0d;
			var attribute = Orientation;
			switch (attribute)
			{
				case Helper.ControlOrientation.Vertical:
				case Helper.ControlOrientation.Diagonal:
					var top = Canvas.GetTop(VisualBoundingParent) - YOffset;
					val = absRange -
					      top * absRange / (AvailableHeight - m_groupBox.ActualHeight);
					break;

				case Helper.ControlOrientation.Horizontal:
					var left = Canvas.GetLeft(VisualBoundingParent) - XOffset;
					val = left * absRange / (AvailableWidth - m_groupBox.ActualWidth);
					break;
				// Any orientation not handled above throws; scale and drag orientations never
				// reach this point because of the early return.
				default:
					throw new NotSupportedException();
			}

			if (Inversed)
			{
				val = MaxValue - val;
			}

			val = RangeLimitHelper.RangeLimit(val, MinValue, MaxValue);

			// The 0.01 tolerance stops the Value, UpdatePosition, LocationChanged loop from
			// repeating on rounding differences.
			if (IsValueChanged(Value, val))
			{
				Value = val;
			}
		}

		/// <summary>
		/// Converts the drag vector into a change of Value, proportional to the travel space. For
		/// example, a horizontal move of 27 with width 300, box 30 and range 10 gives 0.1 * 10 = 1,
		/// so a drag that started at 4 sets Value to 5. For VerticalDrag, Y is negated so upward
		/// movement increases Value.
		/// </summary>
		private void UpdateValueFromDrag(Vector vector)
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

			double factor;
			if (Orientation == Helper.ControlOrientation.VerticalDrag)
			{
				factor = -vector.Y / (AvailableHeight - m_groupBox.ActualHeight);
			}
			else
			{
				factor = vector.X / (AvailableWidth - m_groupBox.ActualWidth);
			}

			var value = factor * absRange;

			// During a drag, the change is applied to the Value captured at press time; without a
			// recorded start, it is applied to the current Value.
			var initialPosition = m_initialPosition;
			if (Inversed)
			{
				if (initialPosition != InvalidValue)
				{
					value = initialPosition - value;
				}
				else
				{
					value = Value - value;
				}
			}
			else
			{
				if (initialPosition != InvalidValue)
				{
					value = initialPosition + value;
				}
				else
				{
					value = Value + value;
				}
			}

			value = RangeLimitHelper.RangeLimit(value, MinValue, MaxValue);

			if (!IsValueChanged(value, Value))
			{
				return;
			}

			Value = value;
			m_affectedPosition = value;
		}

		/// <summary>
		/// Entry point for pointer movement. Drag orientations convert the vector into Value. Other
		/// orientations shift the box on the canvas within the offset and limit bounds, then raise
		/// LocationChanged so that UpdateValueFromPosition derives the new Value.
		/// </summary>
		private void MoveBy(Vector position)
		{
			if (m_groupBox == null || m_container == null)
			{
				return;
			}

			if (m_isDrag)
			{
				UpdateValueFromDrag(position);
				return;
			}

			// Horizontal movement is skipped for right-pinned and diagonal boxes; vertical
			// movement is skipped below when the box is centred or bottom-pinned.
			if (!HRight && Orientation != Helper.ControlOrientation.Diagonal)
			{
				var left = Canvas.GetLeft(VisualBoundingParent) + position.X;
				if (left < XOffset + LeftRightLimit)
				{
					left = XOffset + LeftRightLimit;
				}
				else if (left > XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit)
				{
					left = XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
				}

				Canvas.SetLeft(VisualBoundingParent, left);
			}

			if (!VCenter && !VBottom)
			{
				var top = Canvas.GetTop(VisualBoundingParent) + position.Y;
				if (top < YOffset)
				{
					top = YOffset;
				}
				else if (top > YOffset + AvailableHeight - m_groupBox.ActualHeight)
				{
					top = YOffset + AvailableHeight - m_groupBox.ActualHeight;
				}

				Canvas.SetTop(VisualBoundingParent, top);
			}

			m_groupBox.RaiseLocationChangedEvent();
		}

		private void UpdateSelectionAppearance()
		{
			if (m_groupBox == null)
			{
				return;
			}

			// Selected boxes show the thumb grid, use the control's Foreground and are raised
			// above other boxes. Unselected boxes hide the grid by making it transparent.
			if (m_groupBox.Selected)
			{
				_Content.Foreground = Foreground;
				_ThumbGrid.Opacity = 1;
				BringToFront(VisualBoundingParent);
			}
			else
			{
				if (m_hasCustomStyle)
				{
					_Content.Foreground = ThumbColor;
				}
				else
				{
					_Content.Foreground = Brushes.Black;
				}

				_ThumbGrid.Opacity = 0;
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Order matters: FindParents must fill m_groupBox and m_container before SubscribeEvents
		/// uses them, and both position updates rely on those fields.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			FindParents();
			SubscribeEvents();
			UpdatePosition();
			UpdateDragPosition();
		}

		private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
		{
			UpdateSelectionAppearance();
		}

		private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (InputValid != InputValidity.IsValid)
			{
				return;
			}
			if (ShouldHandleManipulation)
			{
				HandleMouseWheel(e);
			}
		}

		private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
		{
			if (InputValid != InputValidity.IsValid)
			{
				return;
			}
			// Disables one-finger manipulations on the container, so only multi-touch gestures
			// reach the pinch handling, while single touches remain available for dragging.
			e.IsSingleTouchEnabled = false;

			if (ShouldHandleManipulation)
			{
				// Restricts the manipulation to scaling measured in container coordinates, which
				// is what HandleScaleManipulation reads.
				e.Mode = ManipulationModes.Scale;
				e.ManipulationContainer = m_container;
				e.Handled = true;
			}
		}

		private void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			// Pinch mode makes m_container_TouchMove ignore touches, so a two-finger pinch does
			// not also drag the thumb.
			m_groupBox.inPinchMode = true;
		}

		private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			if (InputValid != InputValidity.IsValid)
			{
				return;
			}
			if (ShouldHandleManipulation)
			{
				HandleScaleManipulation(e);
			}
		}

		private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			// Pinch mode is cleared before the validity check, so it is reset even when input has
			// become invalid mid-gesture.
			m_groupBox.inPinchMode = false;
			if (InputValid != InputValidity.IsValid)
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

		private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
		{
			UpdateValueFromPosition();
		}

		/// <summary>
		/// Release notifications that this control raised itself are filtered out by comparing
		/// Source with this.
		/// </summary>
		private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
		{
			if (e.Source != this)
			{
				RaiseGroupMouseLeftButtonUp();
			}
		}

		/// <summary>
		/// A container resize changes the mapping scale, so the box is re-placed from the current
		/// Value.
		/// </summary>
		private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			m_affectedPosition = InvalidValue;
			UpdatePosition();
		}

		#endregion

		#region ThumbControl Events

		private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Capturing the ellipse keeps mouse moves flowing to the thumb after the pointer
			// leaves it; DoMouseMove checks that capture.
			if (StartMouseDrag(e))
			{
				Mouse.Capture(m_PathElipse);
			}
		}

		/// <summary>
		/// Records the press point and starting Value, and marks the drag on both this control and
		/// the group box. It returns false when input is invalid or the control is not yet loaded,
		/// and the caller then takes no capture.
		/// </summary>
		protected bool StartMouseDrag(MouseButtonEventArgs e)
		{
			if (InputValid != InputValidity.IsValid)
			{
				return false;
			}
			if (m_groupBox == null || m_container == null)
			{
				return false;
			}

			m_dragMousePoint = GetMousePosition(e);
			m_initialPosition = Value;
			m_groupBox.MouseDragged = true;
			m_isMouseCaptured = true;
			IsPressed = true;
			return true;
		}

		private void ThumbControl_MouseMove(object sender, MouseEventArgs e)
		{
			DoMouseMove(sender, e);
		}

		/// <summary>
		/// Shared by the thumb and container move handlers. A move counts only while the left
		/// button is down, a drag was started, the threshold is passed and the sender holds mouse
		/// capture.
		/// </summary>
		protected void DoMouseMove(object sender, MouseEventArgs e)
		{
			if (InputValid != InputValidity.IsValid)
			{
				return;
			}
			if (e.LeftButton != MouseButtonState.Pressed || !m_isMouseCaptured)
			{
				return;
			}

			var offset = GetMousePosition(e) - m_dragMousePoint;

			if (!IsMoveBeyondThreshold(offset))
			{
				return;
			}

			if (!Equals(Mouse.Captured, sender))
			{
				return;
			}

			MoveBy(offset);
		}

		private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			EndMouseDrag(e);
		}

		/// <summary>
		/// Drag flags are cleared before UpdatePosition, which would otherwise return early while
		/// the box is marked as dragged. This snaps the box to the exact position of the final
		/// Value.
		/// </summary>
		protected void EndMouseDrag(MouseButtonEventArgs e)
		{
			if (InputValid != InputValidity.IsValid)
			{
				return;
			}
			if (m_groupBox == null)
			{
				return;
			}

			m_groupBox.MouseDragged = false;
			m_isMouseCaptured = false;
			Mouse.Capture(null);

			var ts = Stopwatch.GetTimestamp();
			// Two releases within the system double-click time bring an overlapping box to the
			// front.
			if (IsDoubleClick(ts))
			{
				BringOverlappedToFront();
			}
			// The timestamp is updated on every release, so a double click is measured between
			// consecutive releases.
			m_lastClickTimeStamp = ts;

			UpdatePosition();
			m_groupBox.RaiseLocationChangedEndEvent(this);

			m_initialPosition = InvalidValue;
			IsPressed = false;
		}

		private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
		{
			// Mouse capture is taken on the ellipse for touch as well. The event is always marked
			// handled, so the touch does not bubble to the container handlers.
			if (StartTouchDrag(e))
			{
				Mouse.Capture(m_PathElipse);
			}
			e.Handled = true;
		}

		/// <summary>
		/// The tracker decides whether this touch starts a drag; only then are the start Value and
		/// IsPressed recorded.
		/// </summary>
		protected bool StartTouchDrag(TouchEventArgs e)
		{
			if (m_container == null)
			{
				return false;
			}
			if (InputValid != InputValidity.IsValid)
			{
				return false;
			}
			if (!m_dragTouchTracker.ProcessTouchDown(e, m_PathElipse))
			{
				return false;
			}
			m_initialPosition = Value;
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
			{
				return;
			}
			if (InputValid != InputValidity.IsValid)
			{
				return;
			}
			if (!m_dragTouchTracker.ProcessTouchMove(e, out var movement))
			{
				return;
			}

			MoveBy(movement);
			e.Handled = true;
		}

		private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
		{
			EndTouchDrag(e);
		}

		protected void EndTouchDrag(TouchEventArgs e)
		{
			if (m_groupBox == null)
			{
				return;
			}
			// With invalid input, the pressed state is still cleared, so the thumb is not left
			// looking pressed.
			if (InputValid != InputValidity.IsValid)
			{
				IsPressed = false;
				e.Handled = true;
				return;
			}
			// Nothing is finished unless the tracker recognises this touch as the end of its drag;
			// wasClick reports a tap instead of a move.
			if (!m_dragTouchTracker.ProcessTouchUp(e, out var wasClick))
			{
				return;
			}
			if (wasClick)
			{
				BringOverlappedToFront();
			}

			Mouse.Capture(null);
			m_initialPosition = InvalidValue;
			m_groupBox.RaiseLocationChangedEndEvent(this);
			IsPressed = false;
			e.Handled = true;
		}

		#endregion

		#region Container Events

		private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Returns when anything already holds mouse capture, such as the ellipse captured by a
			// press on the thumb itself, so one press does not start two drags.
			if (Mouse.Captured != null)
			{
				return;
			}

			if (StartMouseDrag(e))
			{
				// The container takes capture, so DoMouseMove, called with the container as
				// sender, passes its capture check.
				Mouse.Capture(sender as EQThumbContainer);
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
			if (StartTouchDrag(e))
			{
				Mouse.Capture(sender as EQThumbContainer);
			}
		}

		private void m_container_TouchMove(object sender, TouchEventArgs e)
		{
			// Single-finger moves on the container are ignored while a pinch is in progress.
			if (m_groupBox.inPinchMode)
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
		#region Private helper methods

		/// <summary>
		/// Values closer than 0.01 count as equal. For example, 5.004 and 5 do not trigger a write.
		/// </summary>
		private bool IsValueChanged(double leftValue, double rightValue)
		{
			return Math.Abs(leftValue - rightValue) >= 0.01;
		}

		/// <summary>
		/// Matches any group box other than the one hosting this thumb.
		/// </summary>
		private bool IsOtherThumbBox(FrameworkElement element)
		{
			return (element is EQThumbBox && !Equals(element, m_groupBox));
		}

		/// <summary>
		/// Compares bounds in container coordinates so that boxes at different depths in the tree
		/// line up.
		/// </summary>
		private bool IntersectsGroupBox(FrameworkElement child)
		{
			return GetBoundsInContainer(child).IntersectsWith(GetBoundsInContainer(m_groupBox));
		}
		#endregion
	}
}

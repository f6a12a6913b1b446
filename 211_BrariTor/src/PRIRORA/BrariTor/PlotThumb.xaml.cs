/*
 * A WPF thumb control that ties a numeric Value in the MinValue to MaxValue span to the Canvas
 * position of its enclosing EQThumbBox on an EQThumbContainer. Property changes flow through
 * UpdatePosition, which turns Value into Top and Left; pointer drags flow back through MoveThumb,
 * which shifts the box, and UpdateValueFromPosition turns the new position into Value. Orientation
 * picks the regime: positional (Vertical, Horizontal, Diagonal), scale modes where wheel and pinch
 * change Value directly, or drag modes where pointer travel changes Value relative to its value at
 * press. Loaded finds the box and container and subscribes to their events; until then most
 * methods do nothing.
 */
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Helper;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PlotManipulation;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace PRIRORA.BrariTor
{
	/// <summary>Interaction logic for PlotThumb.xaml</summary>
	internal partial class PlotThumb : System.Windows.Controls.UserControl
	{
		#region Dependency propeties

		/// <summary>
		/// When true, AttachEventHandlers also subscribes to the container's own mouse and touch
		/// events, so a press on the container can start a drag. It has no change callback and is
		/// read only in AttachEventHandlers, so a later change takes effect only at the next
		/// Loaded.
		/// </summary>
		public static readonly DependencyProperty PannerModeProperty = DependencyProperty.Register(
			"PannerMode",
			typeof(bool),
			typeof(PlotThumb),
			new PropertyMetadata(false));

		public bool PannerMode
		{
			get => (bool)GetValue(PannerModeProperty);
			set => SetValue(PannerModeProperty, value);
		}

		/// <summary>
		/// Used as the label's foreground only while the box is unselected and a custom thumb style
		/// was found; the change callback re-applies the selection appearance so a new brush shows
		/// at once.
		/// </summary>
		public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register(
			"ThumbColor",
			typeof(Brush),
			typeof(PlotThumb),
			new PropertyMetadata(OnThumbColorPropertyChanged));

		public Brush ThumbColor
		{
			get => (Brush)GetValue(ThumbColorProperty);
			set => SetValue(ThumbColorProperty, value);
		}

		private static void OnThumbColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			((PlotThumb)source).UpdateSelectionAppearance();
		}

		/// <summary>
		/// Every input path compares this against Valid before doing anything, so any other value
		/// makes wheel, pinch, mouse and touch input inert; DoTouchUp still clears IsPressed in
		/// that case.
		/// </summary>
		public static readonly DependencyProperty InputValidProperty =
			DependencyProperty.Register(
				"InputValid",
				typeof(InputValidity),
				typeof(PlotThumb),
				new FrameworkPropertyMetadata(
					InputValidity.Valid,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public InputValidity InputValid
		{
			get => (InputValidity)GetValue(InputValidProperty);
			set => SetValue(InputValidProperty, value);
		}

		public static readonly DependencyProperty OutputValidProperty =
			DependencyProperty.Register(
				"OutputValid",
				typeof(OutputValidity),
				typeof(PlotThumb),
				new FrameworkPropertyMetadata(
					OutputValidity.Valid,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public InputValidity OutputValid
		{
			get => (InputValidity)GetValue(OutputValidProperty);
			set => SetValue(OutputValidProperty, (OutputValidity)value);
		}

		/// <summary>
		/// Each change recomputes AbsRange, the span that all value-to-pixel mappings divide by.
		/// </summary>
		public static readonly DependencyProperty MinValueProperty =
			DependencyProperty.Register(
				"MinValue",
				typeof(Double),
				typeof(PlotThumb),
				new FrameworkPropertyMetadata(
					0.0d,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
					{
						((PlotThumb)o).OnMinValueChanged();
					}));

		private void OnMinValueChanged()
		{
			this.UpdateAbsRange();
		}

		public double MinValue
		{
			get => (Double)GetValue(MinValueProperty);
			set => SetValue(MinValueProperty, value);
		}

		/// <summary>
		/// Together with the MinValue default of 0, the default gives an AbsRange of 10.
		/// </summary>
		public static readonly DependencyProperty MaxValueProperty =
			DependencyProperty.Register(
				"MaxValue",
				typeof(Double),
				typeof(PlotThumb),
				new FrameworkPropertyMetadata(
					10.0d,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
					{
						((PlotThumb)o).OnMaxValueChanged();
					}));

		private void OnMaxValueChanged()
		{
			this.UpdateAbsRange();
		}

		public double MaxValue
		{
			get => (Double)GetValue(MaxValueProperty);
			set => SetValue(MaxValueProperty, value);
		}

		/// <summary>The horizontal/vertical limit, measured in pixels, used to determine how far the thumb can deviate from the ends</summary>
		public static readonly DependencyProperty LeftRightLimitProperty =
			DependencyProperty.Register(
				"LeftRightLimit",
				typeof(double),
				typeof(PlotThumb),
				new FrameworkPropertyMetadata(
					0.0d,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Applied as an inset at both horizontal ends in MoveThumb and UpdateDragLocation.
		/// Example: travel width 300, box width 40, limit 10 gives an allowed Left from 10 to 250.
		/// </summary>
		public double LeftRightLimit
		{
			get => (double)GetValue(LeftRightLimitProperty);
			set => SetValue(LeftRightLimitProperty, value);
		}

		/// <summary>
		/// Each change copies the string into the label's Content; this class never reads it back
		/// or parses it into Value.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text",
			typeof(String),
			typeof(PlotThumb),
			new FrameworkPropertyMetadata(
				"0",
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
				{
					((PlotThumb)o).OnTextChanged();
				}));

		private void OnTextChanged()
		{
			this.m_txtContent.Content = this.Text;
		}

		public string Text
		{
			get => (String)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		/// <summary>
		/// The change callback refreshes the scale and drag flags before calling UpdatePosition,
		/// because UpdatePosition returns early in either mode and would otherwise act on stale
		/// flags.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
			"Orientation",
			typeof(ControlOrientation),
			typeof(PlotThumb),
			new FrameworkPropertyMetadata(
				delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
				{
					((PlotThumb)o).OnOrientationChanged();
				}));

		private void OnOrientationChanged()
		{
			this.UpdateScaleMode();
			this.UpdateDragMode();
			this.UpdatePosition();
		}

		public ControlOrientation Orientation
		{
			get => (ControlOrientation)GetValue(OrientationProperty);
			set => SetValue(OrientationProperty, value);
		}

		/// <summary>
		/// VCenter, VBottom and HRight pin the box to one edge or the centre instead of the
		/// value-derived coordinate. In MoveThumb, HRight stops horizontal dragging and VCenter or
		/// VBottom stop vertical dragging. In UpdateDragLocation they form an else-if chain, so
		/// VCenter beats VBottom and HRight applies only when neither vertical flag is set.
		/// </summary>
		public static readonly DependencyProperty VCenterProperty = DependencyProperty.Register(
			"VCenter",
			typeof(Boolean),
			typeof(PlotThumb),
			new FrameworkPropertyMetadata(
				false,
				OnVCenterChanged));

		private static void OnVCenterChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			((PlotThumb)source).UpdatePosition();
		}

		public bool VCenter
		{
			get => (Boolean)GetValue(VCenterProperty);
			set => SetValue(VCenterProperty, value);
		}

		public static readonly DependencyProperty VBottomProperty = DependencyProperty.Register(
			"VBottom",
			typeof(Boolean),
			typeof(PlotThumb),
			new FrameworkPropertyMetadata(
				false,
				OnVBottomChanged));

		private static void OnVBottomChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			((PlotThumb)source).UpdatePosition();
		}

		public bool VBottom
		{
			get => (Boolean)GetValue(VBottomProperty);
			set => SetValue(VBottomProperty, value);
		}

		public static readonly DependencyProperty HRightProperty = DependencyProperty.Register(
			"HRight",
			typeof(Boolean),
			typeof(PlotThumb),
			new FrameworkPropertyMetadata(
				false,
				OnHRightChanged));

		private static void OnHRightChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			((PlotThumb)source).UpdatePosition();
		}

		public bool HRight
		{
			get => (Boolean)GetValue(HRightProperty);
			set => SetValue(HRightProperty, value);
		}

		/// <summary>
		/// When positive, it replaces the container height as travel length in Vertical orientation
		/// and the container width in Horizontal; other orientations keep the container's actual
		/// size. It also switches on RequiredOffset.
		/// </summary>
		public static readonly DependencyProperty AvailableSpaceProperty = DependencyProperty.Register(
			"AvailableSpace",
			typeof(Double),
			typeof(PlotThumb),
			new FrameworkPropertyMetadata(
				0.0d,
				OnAvailableSpaceChanged));

		private static void OnAvailableSpaceChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			((PlotThumb)source).UpdatePosition();
		}

		public double AvailableSpace
		{
			get => (Double)GetValue(AvailableSpaceProperty);
			set => SetValue(AvailableSpaceProperty, value);
		}

		/// <summary>
		/// A pixel shift added to the computed Top in Vertical and Diagonal orientation and to the
		/// computed Left in Horizontal, used only while AvailableSpace is positive and the offset
		/// is nonzero.
		/// </summary>
		public static readonly DependencyProperty RequiredOffsetProperty = DependencyProperty.Register(
			"RequiredOffset",
			typeof(Double),
			typeof(PlotThumb),
			new FrameworkPropertyMetadata(
				0.0d,
				OnRequiredOffsetChanged));

		private static void OnRequiredOffsetChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			((PlotThumb)source).UpdatePosition();
		}

		public double RequiredOffset
		{
			get => (Double)GetValue(RequiredOffsetProperty);
			set => SetValue(RequiredOffsetProperty, value);
		}

		/// <summary>
		/// Mirrors the mapping: UpdatePosition places Value v at the position of MaxValue minus v,
		/// UpdateValueFromPosition applies the same mirror back, and DragValue subtracts the change
		/// instead of adding it. Example: MaxValue 10 and Value 3 are drawn where 7 would be.
		/// </summary>
		public static readonly DependencyProperty InversedProperty = DependencyProperty.Register(
			"Inversed",
			typeof(Boolean),
			typeof(PlotThumb),
			new FrameworkPropertyMetadata(
				false,
				OnInversedPropertyChanged));

		private static void OnInversedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			((PlotThumb)source).UpdatePosition();
		}

		public bool Inversed
		{
			get => (Boolean)GetValue(InversedProperty);
			set => SetValue(InversedProperty, value);
		}

		/// <summary>
		/// Read only by HandlePinch, where it flips the sign of the pinch change; it has no change
		/// callback.
		/// </summary>
		public static readonly DependencyProperty ScaleUpProperty = DependencyProperty.Register(
			"ScaleUp",
			typeof(Boolean),
			typeof(PlotThumb),
			new FrameworkPropertyMetadata(
				false));

		public bool ScaleUp
		{
			get => (Boolean)GetValue(ScaleUpProperty);
			set => SetValue(ScaleUpProperty, value);
		}

		/// <summary>
		/// Two-way by default; every change calls UpdatePosition, which does nothing in scale or
		/// drag mode or while a mouse drag is in progress.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			"Value",
			typeof(Double),
			typeof(PlotThumb),
			new FrameworkPropertyMetadata(
				0.0d,
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				OnValuePropertyChanged));

		private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			((PlotThumb)source).UpdatePosition();
		}

		public double Value
		{
			get => (Double)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		/// <summary>
		/// True from an accepted mouse or touch press until the matching release, and two-way so a
		/// binding can follow the pressed state.
		/// </summary>
		public static readonly DependencyProperty IsPressedProperty =
			DependencyProperty.Register(
				"IsPressed",
				typeof(bool),
				typeof(PlotThumb),
				new FrameworkPropertyMetadata(
					false,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public bool IsPressed
		{
			get => (bool)this.GetValue(IsPressedProperty);
			set => this.SetValue(IsPressedProperty, value);
		}

		/// <summary>
		/// In drag mode, the requested top-left of the group box in container coordinates;
		/// UpdateDragLocation clamps it to the travel area before applying it.
		/// </summary>
		public static readonly DependencyProperty DragLocationProperty =
			 DependencyProperty.Register(
				 "DragLocation",
				 typeof(Point),
				 typeof(PlotThumb),
				 new FrameworkPropertyMetadata(new Point(0.0d, 0.0d), OnDragLocationPropertyChanged));

		private static void OnDragLocationPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			((PlotThumb)source).OnDragLocationChanged();
		}

		public Point DragLocation
		{
			get => (Point)GetValue(DragLocationProperty);
			set => SetValue(DragLocationProperty, value);
		}

		private void OnDragLocationChanged()
		{
			this.UpdateDragLocation();
		}

		/// <summary>
		/// A bubbling event raised from the group box's LocationChangedEnd handler when that
		/// event's Source is not this control.
		/// </summary>
		public static readonly RoutedEvent GroupMouseLeftButtonUpEvent =
			EventManager.RegisterRoutedEvent(
				"GroupMouseLeftButtonUp",
				RoutingStrategy.Bubble,
				typeof(RoutedEventHandler),
				typeof(PlotThumb));

		public event RoutedEventHandler GroupMouseLeftButtonUp
		{
			add { AddHandler(GroupMouseLeftButtonUpEvent, value); }
			remove { RemoveHandler(GroupMouseLeftButtonUpEvent, value); }
		}

		void RaiseGroupMouseLeftButtonUpEvent()
		{
			RaiseEvent(new RoutedEventArgs(GroupMouseLeftButtonUpEvent));
		}

		#endregion

		/// <summary>
		/// Sentinel for cachedValue and dragStartValue meaning that no value is stored; DragValue
		/// compares against it to choose between the press-time value and the current Value.
		/// </summary>
		const double InvalidValue = -1.0;
		const int MouseMoveDeltaThreshold = 1;  // 1 px distance at least to consider mouse move event. Smaller moves are not considered.

		/// <summary>
		/// Set only in the constructor; decides between ThumbColor and black for the unselected
		/// label text.
		/// </summary>
		readonly bool customThumbStyleApplied = false;

		/// <summary>
		/// Both are null until FindContainers runs on Loaded, and most methods return early while
		/// either is null.
		/// </summary>
		protected EQThumbContainer m_container;
		protected EQThumbBox m_groupBox;

		#region private fields

		/// <summary>
		/// Set on an accepted mouse press and cleared on release. Besides gating DoMouseMove, it
		/// makes UpdatePosition skip repositioning while the left button is down, so the Value that
		/// a drag just produced does not pull the box back from under the pointer.
		/// </summary>
		private bool isMouseDragging = false;
		/// <summary>
		/// Pointer position at press, in container coordinates in drag mode and in this control's
		/// coordinates otherwise. Because the thumb moves with its box, a move measured against the
		/// control itself is already the offset from the grab point.
		/// </summary>
		private Point dragStartPosition = new Point(0.0d, 0.0d);
		private bool isScaleMode = false;
		private bool isDragMode = false;
		/// <summary>
		/// Stopwatch ticks of the last mouse release, compared by IsDoubleClick; starting at
		/// construction time means a first click soon after creation can count as a double-click.
		/// </summary>
		private long lastMouseUpTimestamp = Stopwatch.GetTimestamp();
		/// <summary>
		/// Working value for wheel and pinch arithmetic and the last value mapped to a position; a
		/// container resize resets it to InvalidValue.
		/// </summary>
		private double cachedValue = InvalidValue;
		/// <summary>
		/// Value at press time; DragValue adds the whole change since press to it instead of
		/// accumulating per-move steps, and release resets it to InvalidValue.
		/// </summary>
		private double dragStartValue = InvalidValue;
		private readonly TouchThumbDragTracker touchDragTracker;
		/// <summary>
		/// Absolute span between MinValue and MaxValue; zero disables every mapping, because each
		/// one returns before dividing by it.
		/// </summary>
		private double absRange;

		private double AbsRange
		{
			get => this.absRange;
			set => this.absRange = value;
		}

		#endregion

		#region constructor

		/// <summary>
		/// InitializeComponent must run first so the named XAML elements exist. The range and mode
		/// flags are derived at the end because property change callbacks do not run for default
		/// values.
		/// </summary>
		public PlotThumb()
		{
			this.InitializeComponent();

			// Initialize the thumb drag tracker
			this.touchDragTracker = new TouchThumbDragTracker(this.GetTouchPoint, null);

			// since you can't do Binding to a resource, this is a way to ensure that the only that the default thumb style is applied if the user didn't apply a new style to the user control
			if (this.TryFindResource("CustomThumbStyle") is Style thumbStyle)
			{
				this.m_thumb.Style = thumbStyle;
				this.customThumbStyleApplied = true;
			}

			// The thumb does not take keyboard focus.
			this.Focusable = false;

			this.UpdateAbsRange();
			this.UpdateScaleMode();
			this.UpdateDragMode();
		}

		#endregion

		#region private methods

		/// <summary>
		/// Travel height for the box: 0 before the container is known, AvailableSpace in Vertical
		/// orientation when it is positive, otherwise the container's actual height.
		/// </summary>
		private double AvailableHeight
		{
			get
			{
				if (this.m_container == null)
				{
					return 0.0d;
				}

				if (this.Orientation == ControlOrientation.Vertical && this.AvailableSpace > 0.0d)
				{
					return this.AvailableSpace;
				}

				return this.m_container.ActualHeight;
			}
		}

		private double AvailableWidth
		{
			get
			{
				if (this.m_container == null)
				{
					return 0.0d;
				}

				if (this.Orientation == ControlOrientation.Horizontal && this.AvailableSpace > 0.0d)
				{
					return this.AvailableSpace;
				}

				return this.m_container.ActualWidth;
			}
		}

		/// <summary>
		/// Diagonal shares the vertical offset rule, so RequiredOffset shifts a diagonal thumb
		/// vertically only.
		/// </summary>
		private double YOffset
		{
			get
			{
				if (this.Orientation == ControlOrientation.Vertical || this.Orientation == ControlOrientation.Diagonal)
				{
					if ((this.AvailableSpace > 0.0d) && (Math.Abs(this.RequiredOffset) > 0.0d))
					{
						return this.RequiredOffset;
					}
				}

				return 0.0d;
			}
		}

		private double XOffset
		{
			get
			{
				if (this.Orientation == ControlOrientation.Horizontal
					&& this.AvailableSpace > 0.0d
					&& Math.Abs(this.RequiredOffset) > 0.0d)
				{
					return this.RequiredOffset;
				}

				return 0.0d;
			}
		}

		/// <summary>
		/// Wheel and pinch are consumed only in scale mode and only by the selected box, so when
		/// several thumbs share one container only the selected one reacts.
		/// </summary>
		private bool ShouldHandleManipulation => this.isScaleMode && this.m_groupBox.Selected;

		/// <summary>
		/// The group box, not the thumb, is what gets positioned, so everything inside the box
		/// moves with the thumb.
		/// </summary>
		private FrameworkElement VisualBoundingParent => this.m_groupBox;

		/// <summary>
		/// Changes below 0.01 are ignored, so 5.000 against 5.009 writes nothing; this keeps
		/// rounding in the value-position round trip from rewriting Value and triggering another
		/// repositioning.
		/// </summary>
		private static bool IsSignificantChange(double first, double second)
		{
			return Math.Abs(first - second) >= 0.01;
		}

		/// <summary>
		/// Taking the absolute value keeps the span positive even if MinValue exceeds MaxValue;
		/// with equal bounds it is 0.
		/// </summary>
		private void UpdateAbsRange()
		{
			this.AbsRange = Math.Abs(this.MaxValue - this.MinValue);
		}

		private void UpdateScaleMode()
		{
			var orientation = Orientation;

			this.isScaleMode = orientation == ControlOrientation.HorizontalScale || orientation == ControlOrientation.VerticalScale;
		}

		private void UpdateDragMode()
		{
			var orientation = Orientation;

			this.isDragMode = orientation == ControlOrientation.HorizontalDrag || orientation == ControlOrientation.VerticalDrag;
		}

		/// <summary>
		/// Resets every EQThumbBox child to Z index 0 and then raises the given element to 1, so a
		/// single box ends up on top.
		/// </summary>
		private void BringToFront(FrameworkElement element)
		{
			if (this.m_container == null)
			{
				return;
			}

			foreach (EQThumbBox groupBox in this.m_container.Children.OfType<EQThumbBox>())
			{
				Panel.SetZIndex(groupBox, 0);
			}

			Panel.SetZIndex(element, 1);
		}

		/// <summary>
		/// Maps the element's two corners into container coordinates; TransformToAncestor requires
		/// the element to be a descendant of the container.
		/// </summary>
		private Rect GetBoundsInContainer(FrameworkElement element)
		{
			GeneralTransform transform = element.TransformToAncestor(this.m_container);
			Point topLeft = transform.Transform(new Point(0.0d, 0.0d));
			Point bottomRight = transform.Transform(new Point(element.ActualWidth, element.ActualHeight));

			return new Rect(topLeft, bottomRight);
		}

		/// <summary>
		/// Raises the first other box in the container's Children order whose bounds intersect this
		/// box, regardless of Z index; when several overlap, the Children order decides which one.
		/// </summary>
		private void BringOverlappedGroupToFront()
		{
			if (this.m_container == null || this.m_groupBox == null)
			{
				return;
			}

			FrameworkElement overlapped = this.m_container.Children
				.Cast<FrameworkElement>()
				.Where(element => element is EQThumbBox && element != this.m_groupBox)
				.FirstOrDefault(element => this.GetBoundsInContainer(element).IntersectsWith(this.GetBoundsInContainer(this.m_groupBox)));

			if (overlapped != null)
			{
				this.BringToFront(overlapped);
			}
		}

		/// <summary>
		/// Converts the system double-click time into Stopwatch ticks before comparing. Example:
		/// Frequency 10,000,000 and 500 ms give 5,000,000 ticks; multiplying before dividing avoids
		/// truncating the millisecond value.
		/// </summary>
		private bool IsDoubleClick(long timestamp)
		{
			return timestamp - this.lastMouseUpTimestamp < Stopwatch.Frequency * (long)Win32API.GetDoubleClickTime() / 1000L;
		}

		/// <summary>
		/// Drag mode measures against the container because in that mode the box is not moved by
		/// the drag, and the total offset from the press is combined with dragStartValue.
		/// </summary>
		private Point GetMousePosition(MouseEventArgs e)
		{
			return this.isDragMode ? e.GetPosition(this.m_container) : e.GetPosition(this);
		}

		private TouchPoint GetTouchPoint(TouchEventArgs e)
		{
			return this.isDragMode ? e.GetTouchPoint(this.m_container) : e.GetTouchPoint(this);
		}

		/// <summary>
		/// Converts a two-finger scale gesture into a Value change proportional to the range.
		/// Example: range 10 and Scale.X 0.9 give a change of 1, added normally and subtracted with
		/// ScaleUp; spreading the fingers (scale above 1) reverses the sign. The result is clamped,
		/// and the event is marked handled only when Value actually changes.
		/// </summary>
		private void HandlePinch(ManipulationDeltaEventArgs e)
		{
			if (!this.isScaleMode)
			{
				return;
			}

			if (e.Manipulators.Count() < 2)
			{
				return;
			}

			double range = this.AbsRange;
			if (range == 0.0d)
			{
				return;
			}

			this.cachedValue = this.Value;

			double change = (1.0d - e.DeltaManipulation.Scale.X) * range;
			if (this.ScaleUp)
			{
				this.cachedValue -= change;
			}
			else
			{
				this.cachedValue += change;
			}

			this.cachedValue = RangeLimitHelper.RangeLimit(this.cachedValue, this.MinValue, this.MaxValue);

			if (!IsSignificantChange(this.Value, this.cachedValue))
			{
				return;
			}

			this.Value = this.cachedValue;
			e.Handled = true;
		}

		/// <summary>
		/// Each wheel event moves Value by a twentieth of the range, whatever the Delta magnitude:
		/// range 10 gives 0.5 per event. A Delta of 0 counts as downward. The result is clamped,
		/// and the event is handled only when Value changes.
		/// </summary>
		private void HandleMouseWheel(MouseWheelEventArgs e)
		{
			if (!this.isScaleMode)
			{
				return;
			}

			double range = this.AbsRange;
			if (range == 0.0d)
			{
				return;
			}

			this.cachedValue = this.Value;

			double step = range / 20.0d;
			if (e.Delta > 0)
			{
				this.cachedValue += step;
			}
			else
			{
				this.cachedValue -= step;
			}

			this.cachedValue = RangeLimitHelper.RangeLimit(this.cachedValue, this.MinValue, this.MaxValue);

			if (!IsSignificantChange(this.Value, this.cachedValue))
			{
				return;
			}

			this.Value = this.cachedValue;
			e.Handled = true;
		}

		/// <summary>
		/// Clamps DragLocation into the travel area, then lets the alignment flags override it.
		/// Example: travel width 300, box width 40, limit 10 turns a requested X of 280 into 250
		/// and an X of 5 into 10; Y is kept between 0 and the travel height minus the box height.
		/// </summary>
		private void UpdateDragLocation()
		{
			if (!this.isDragMode || this.m_groupBox == null)
			{
				return;
			}

			Point location = this.DragLocation;

			double maxLeft = this.AvailableWidth - this.m_groupBox.ActualWidth - this.LeftRightLimit;
			double left = location.X;
			if (left > maxLeft)
			{
				left = maxLeft;
			}
			else if (left < this.LeftRightLimit)
			{
				left = this.LeftRightLimit;
			}

			double maxTop = this.AvailableHeight - this.m_groupBox.ActualHeight;
			double top = location.Y;
			if (top > maxTop)
			{
				top = maxTop;
			}
			else if (top < 0.0d)
			{
				top = 0.0d;
			}

			if (this.VCenter)
			{
				top = maxTop / 2.0d;
			}
			else if (this.VBottom)
			{
				top = maxTop;
			}
			else if (this.HRight)
			{
				// Unlike the clamped Left above, the HRight position uses the container's actual
				// width and ignores LeftRightLimit.
				left = this.m_container.ActualWidth - this.m_groupBox.ActualWidth;
			}

			Canvas.SetTop(this.VisualBoundingParent, top);
			Canvas.SetLeft(this.VisualBoundingParent, left);

			this.m_groupBox.RaisePositionChangedEvent();
		}

		/// <summary>
		/// Maps Value to a pixel position for the positional orientations. Vertical example: travel
		/// height 200, box height 20 gives verticalRange 180; with range 10 and value 2.5, Top is
		/// 180 - 2.5 * 180 / 10 = 135, so larger values sit higher. Horizontal uses Left = XOffset
		/// + value * horizontalRange / range, so larger values sit further right.
		/// </summary>
		private void UpdatePosition()
		{
			if (this.isScaleMode || this.isDragMode)
			{
				return;
			}

			if (this.m_container == null || this.m_groupBox == null)
			{
				return;
			}

			// During a mouse drag the pointer owns the position: listeners still get
			// PositionChanged, but the box is not moved.
			if (Mouse.LeftButton == MouseButtonState.Pressed && (this.isMouseDragging || this.m_groupBox.MouseDragged))
			{
				this.m_groupBox.RaisePositionChangedEvent();
				return;
			}

			// A box that is not visible is skipped.
			if (this.m_groupBox.Visibility != Visibility.Visible)
			{
				return;
			}

			double range = this.AbsRange;
			if (range == 0.0d)
			{
				return;
			}

			double value = this.Value;
			if (this.Inversed)
			{
				value = this.MaxValue - value;
			}

			// Records the value after mirroring, which is the one mapped to pixels.
			this.cachedValue = value;

			double verticalRange = this.AvailableHeight - this.m_groupBox.ActualHeight;
			double horizontalRange = this.AvailableWidth - this.m_groupBox.ActualWidth;

			switch (this.Orientation)
			{
				case ControlOrientation.Vertical:
					Canvas.SetTop(this.VisualBoundingParent, this.YOffset + verticalRange - value * verticalRange / range);
					if (this.HRight)
					{
						Canvas.SetLeft(this.VisualBoundingParent, this.m_container.ActualWidth - this.m_groupBox.ActualWidth);
					}
					break;

				case ControlOrientation.Horizontal:
					Canvas.SetLeft(this.VisualBoundingParent, this.XOffset + value * horizontalRange / range);
					if (this.VCenter)
					{
						Canvas.SetTop(this.VisualBoundingParent, (this.m_container.ActualHeight - this.m_groupBox.ActualHeight) / 2.0d);
					}
					else if (this.VBottom)
					{
						Canvas.SetTop(this.VisualBoundingParent, this.m_container.ActualHeight - this.m_groupBox.ActualHeight / 2.0d);
					}
					break;

				case ControlOrientation.Diagonal:
					Canvas.SetTop(this.VisualBoundingParent, this.YOffset + verticalRange - value * verticalRange / range);
					Canvas.SetLeft(this.VisualBoundingParent, this.XOffset + value * horizontalRange / range);
					break;
			}

			this.m_groupBox.RaisePositionChangedEvent();
		}

		/// <summary>
		/// Inverse of UpdatePosition. Vertical example: Top 135 with travel height 200, box height
		/// 20 and range 10 gives 10 - 135 * 10 / 180 = 2.5, the value that produced that Top. The
		/// result is mirrored if Inversed, clamped, and written only when it differs by at least
		/// 0.01.
		/// </summary>
		private void UpdateValueFromPosition()
		{
			if (this.isScaleMode || this.isDragMode)
			{
				return;
			}

			if (this.m_container == null || this.m_groupBox == null)
			{
				return;
			}

			if (this.m_groupBox.Visibility != Visibility.Visible)
			{
				return;
			}

			double range = this.AbsRange;
			if (range == 0.0d)
			{
				return;
			}

			double value;
			switch (this.Orientation)
			{
				case ControlOrientation.Vertical:
				case ControlOrientation.Diagonal:
					value = range - (Canvas.GetTop(this.VisualBoundingParent) - this.YOffset) * range / (this.AvailableHeight - this.m_groupBox.ActualHeight);
					break;

				case ControlOrientation.Horizontal:
					value = (Canvas.GetLeft(this.VisualBoundingParent) - this.XOffset) * range / (this.AvailableWidth - this.m_groupBox.ActualWidth);
					break;

				// The scale and drag orientations have already returned above, so only an
				// orientation outside the positional ones reaches this throw.
				default:
					throw new NotSupportedException();
			}

			if (this.Inversed)
			{
				value = this.MaxValue - value;
			}

			value = RangeLimitHelper.RangeLimit(value, this.MinValue, this.MaxValue);

			if (!IsSignificantChange(this.Value, value))
			{
				return;
			}

			this.Value = value;
		}

		/// <summary>
		/// Turns pointer travel into a fraction of the travel length times the range. Example:
		/// travel height 200, box height 20 and delta.Y -45 give a fraction of 0.25; with range 10,
		/// Value becomes the press-time value plus 2.5. Y is negated so that upward movement
		/// increases the value; every orientation other than VerticalDrag uses X.
		/// </summary>
		private void DragValue(Vector delta)
		{
			double range = this.AbsRange;
			if (range == 0.0d || this.m_groupBox == null)
			{
				return;
			}

			if (this.m_groupBox.Visibility != Visibility.Visible)
			{
				return;
			}

			double fraction;
			if (this.Orientation == ControlOrientation.VerticalDrag)
			{
				fraction = -delta.Y / (this.AvailableHeight - this.m_groupBox.ActualHeight);
			}
			else
			{
				fraction = delta.X / (this.AvailableWidth - this.m_groupBox.ActualWidth);
			}

			double change = fraction * range;
			// Without a recorded press value, the current Value is the base.
			double startValue = this.dragStartValue != InvalidValue ? this.dragStartValue : this.Value;
			double value = this.Inversed ? startValue - change : startValue + change;

			value = RangeLimitHelper.RangeLimit(value, this.MinValue, this.MaxValue);

			if (!IsSignificantChange(value, this.Value))
			{
				return;
			}

			this.Value = value;
			this.cachedValue = value;
		}

		/// <summary>
		/// In drag mode, pointer travel goes to DragValue and the box stays put. Otherwise the box
		/// is shifted by the delta within the clamped travel area, and the move is reported through
		/// the box's RaiseLocationChangedEvent; this control's LocationChanged handler is where
		/// UpdateValueFromPosition derives Value from the new position.
		/// </summary>
		private void MoveThumb(Vector delta)
		{
			if (this.m_groupBox == null || this.m_container == null)
			{
				return;
			}

			if (this.isDragMode)
			{
				this.DragValue(delta);
				return;
			}

			// Diagonal thumbs move only vertically under the pointer; their value is read back
			// from Top alone.
			if (!this.HRight && this.Orientation != ControlOrientation.Diagonal)
			{
				double minLeft = this.XOffset + this.LeftRightLimit;
				double maxLeft = this.XOffset + this.AvailableWidth - this.m_groupBox.ActualWidth - this.LeftRightLimit;
				double left = Canvas.GetLeft(this.VisualBoundingParent) + delta.X;
				if (left < minLeft)
				{
					left = minLeft;
				}
				else if (left > maxLeft)
				{
					left = maxLeft;
				}

				Canvas.SetLeft(this.VisualBoundingParent, left);
			}

			if (!this.VCenter && !this.VBottom)
			{
				double minTop = this.YOffset;
				double maxTop = this.YOffset + this.AvailableHeight - this.m_groupBox.ActualHeight;
				double top = Canvas.GetTop(this.VisualBoundingParent) + delta.Y;
				if (top < minTop)
				{
					top = minTop;
				}
				else if (top > maxTop)
				{
					top = maxTop;
				}

				Canvas.SetTop(this.VisualBoundingParent, top);
			}

			this.m_groupBox.RaiseLocationChangedEvent();
		}

		/// <summary>
		/// Selected boxes show the normal foreground, full container opacity and the top Z order.
		/// Unselected ones make m_mainContainer fully transparent and draw the label in ThumbColor
		/// when a custom style was found, black otherwise.
		/// </summary>
		private void UpdateSelectionAppearance()
		{
			if (this.m_groupBox == null)
			{
				return;
			}

			if (this.m_groupBox.Selected)
			{
				this.m_txtContent.Foreground = this.Foreground;
				this.m_mainContainer.Opacity = 1.0d;
				this.BringToFront(this.VisualBoundingParent);
				return;
			}

			this.m_txtContent.Foreground = this.customThumbStyleApplied ? this.ThumbColor : Brushes.Black;
			this.m_mainContainer.Opacity = 0.0d;
		}

		#endregion

		#region overrides and event handlers

		/// <summary>
		/// Once the control has a nonzero size, the negative margin lets the ellipse extend 10 px
		/// beyond the control on each side; at zero size the margin is reset to 0.
		/// </summary>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			if ((this.ActualHeight == 0.0d) || (this.ActualWidth == 0.0d))
			{
				this.m_ellipse1.Margin = new Thickness(0);

				return;
			}

			this.m_ellipse1.Margin = new Thickness(-10);
		}

		/// <summary>
		/// Starts at the logical parent and walks up the visual tree until the first
		/// EQThumbContainer. Each EQThumbBox met on the way overwrites the previous one, so with
		/// nested boxes the one closest to the container wins.
		/// </summary>
		private void FindContainers()
		{
			DependencyObject parent = this.Parent;

			// find the the eq container
			while (parent != null)
			{
				if (parent is EQThumbBox groupBox)
				{
					this.m_groupBox = groupBox;
				}

				if (parent is EQThumbContainer container)
				{
					this.m_container = container;

					break;
				}

				parent = VisualTreeHelper.GetParent(parent);
			}
		}

		/// <summary>
		/// Every handler is removed before it is added, so repeated Loaded events never subscribe
		/// twice. Selection appearance is applied here because it needs the box; the container's
		/// input handlers are added only when PannerMode is true.
		/// </summary>
		private void AttachEventHandlers()
		{
			this.m_groupBox.LocationChanged -= this.m_groupBox_LocationChanged;
			this.m_groupBox.LocationChanged += this.m_groupBox_LocationChanged;

			this.m_groupBox.LocationChangedEnd -= this.m_groupBox_LocationChangedEnd;
			this.m_groupBox.LocationChangedEnd += this.m_groupBox_LocationChangedEnd;

			this.m_groupBox.SelectionChanged -= this.m_groupBox_SelectionChanged;
			this.m_groupBox.SelectionChanged += this.m_groupBox_SelectionChanged;

			this.UpdateSelectionAppearance();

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

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Handlers on a container found by an earlier Loaded are removed before searching again.
			if (this.m_container != null)
			{
				this.m_container.ManipulationStarting -= this.m_container_ManipulationStarting;
				this.m_container.ManipulationStarted -= this.m_container_ManipulationStarted;
				this.m_container.ManipulationCompleted -= this.m_container_ManipulationCompleted;
				this.m_container.ManipulationDelta -= this.m_container_ManipulationDelta;
				this.m_container.MouseWheel -= this.m_container_MouseWheel;
				this.m_container.SizeChanged -= this.m_container_SizeChanged;
				this.m_container.TouchDown -= this.m_container_TouchDown;
				this.m_container.TouchUp -= this.m_container_TouchUp;
				this.m_container.TouchMove -= this.m_container_TouchMove;
				this.m_container.MouseDown -= this.m_container_MouseDown;
				this.m_container.MouseUp -= this.m_container_MouseUp;
				this.m_container.MouseMove -= this.m_container_MouseMove;
			}

			// Positioning comes after finding and subscribing, since both methods need the box,
			// the container and their laid-out sizes.
			this.FindContainers();

			this.AttachEventHandlers();

			this.UpdatePosition();

			this.UpdateDragLocation();
		}

		private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
		{
			this.UpdateSelectionAppearance();
		}

		private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (this.InputValid != InputValidity.Valid)
			{
				return;
			}

			if (this.ShouldHandleManipulation)
			{
				this.HandleMouseWheel(e);
			}
		}

		/// <summary>
		/// Disables single-touch manipulation whenever input is valid. Only for a selected box in
		/// scale mode does it restrict the manipulation to scaling, report deltas relative to the
		/// container and claim the event.
		/// </summary>
		private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
		{
			if (this.InputValid != InputValidity.Valid)
			{
				return;
			}

			e.IsSingleTouchEnabled = false;

			if (this.ShouldHandleManipulation)
			{
				e.Mode = ManipulationModes.Scale;
				e.ManipulationContainer = this.m_container;
				e.Handled = true;
			}
		}

		/// <summary>
		/// The flag on the box makes m_container_TouchMove ignore touches while a pinch is running,
		/// so a pinch is not also treated as a drag.
		/// </summary>
		private void m_container_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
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
				this.HandlePinch(e);
			}
		}

		private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			// Every started manipulation sets the pinch flag, so every completed one clears it.
			this.m_groupBox.inPinchMode = false;

			if (this.InputValid != InputValidity.Valid)
			{
				return;
			}

			if (this.ShouldHandleManipulation)
			{
				// Releases any mouse capture left by a press that began the gesture.
				Mouse.Capture(null);
				e.Handled = true;
			}
		}

		private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
		{
			this.UpdateValueFromPosition();
		}

		private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
		{
			if (e.Source != this)
			{
				this.RaiseGroupMouseLeftButtonUpEvent();
			}
		}

		/// <summary>
		/// A resize changes the travel length, so the stored mapped value is discarded and the box
		/// is placed again from Value.
		/// </summary>
		private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.cachedValue = InvalidValue;

			this.UpdatePosition();
		}

		/// <summary>
		/// Capturing on the ellipse keeps mouse moves and the release arriving even when the
		/// pointer leaves the thumb.
		/// </summary>
		private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this.DoMouseLeftButtonDown(e))
			{
				Mouse.Capture(this.m_ellipse1);
			}
		}

		/// <summary>
		/// Records the press position and value and marks both this thumb and its box as dragging.
		/// It returns false when input is invalid or the containers are unknown, so the caller
		/// takes no capture.
		/// </summary>
		protected bool DoMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if (this.InputValid != InputValidity.Valid)
			{
				return false;
			}

			if (this.m_groupBox == null || this.m_container == null)
			{
				return false;
			}

			// get the mouse point
			this.dragStartPosition = this.GetMousePosition(e);

			this.dragStartValue = this.Value;

			// set the group being dragged flag as true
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

			if (e.LeftButton != MouseButtonState.Pressed || !this.isMouseDragging)
			{
				return;
			}

			Vector delta = this.GetMousePosition(e) - this.dragStartPosition;
			// The delta is measured from the press point, and the move is dropped only when both
			// axes are within 1 px; a 2 px move on either axis goes through.
			if (Math.Abs(delta.X) <= MouseMoveDeltaThreshold && Math.Abs(delta.Y) <= MouseMoveDeltaThreshold)
			{
				return;
			}

			// When a move reaches both the thumb's handler and the container's handler, only the
			// one whose element holds capture moves the thumb, so one pointer move is not applied
			// twice.
			if (!Equals(Mouse.Captured, sender))
			{
				return;
			}

			this.MoveThumb(delta);
		}

		private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.DoMouseLeftButtonUp(e);
		}

		/// <summary>
		/// The drag flags are cleared before UpdatePosition so that it no longer skips
		/// repositioning and snaps the box to the exact place of the final Value. The double-click
		/// test must run before lastMouseUpTimestamp is overwritten with this release.
		/// </summary>
		protected void DoMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (this.InputValid != InputValidity.Valid)
			{
				return;
			}

			if (this.m_groupBox == null)
			{
				return;
			}

			this.m_groupBox.MouseDragged = false;
			this.isMouseDragging = false;

			Mouse.Capture(null);

			var timestamp = Stopwatch.GetTimestamp();
			if (this.IsDoubleClick(timestamp))
			{
				this.BringOverlappedGroupToFront();
			}

			this.lastMouseUpTimestamp = timestamp;

			// queue laying out the group box for mouse dragging case
			this.UpdatePosition();

			this.m_groupBox.RaiseLocationChangedEndEvent(this);

			this.dragStartValue = InvalidValue;

			this.IsPressed = false;
		}

		private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
		{
			// The touch event is marked handled even when the press is rejected.
			if (this.DoTouchDown(e))
			{
				// Make a capture only if the touch event processing has not produced other capture
				Mouse.Capture(this.m_ellipse1);
			}

			e.Handled = true;
		}

		/// <summary>
		/// The tracker decides whether the touch starts a drag. Unlike a mouse press, this sets
		/// neither isMouseDragging nor the box's MouseDragged.
		/// </summary>
		protected bool DoTouchDown(TouchEventArgs e)
		{
			if (this.m_container == null)
			{
				return false;
			}

			if (this.InputValid != InputValidity.Valid)
			{
				return false;
			}

			if (!this.touchDragTracker.ProcessTouchDown(e, this.m_ellipse1))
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

		protected void DoTouchMove(TouchEventArgs e)
		{
			if (this.m_container == null)
			{
				return;
			}

			if (this.InputValid != InputValidity.Valid)
			{
				return;
			}

			// The tracker supplies the delta for this move, and MoveThumb receives it as is; moves
			// the tracker does not accept are ignored.
			if (!this.touchDragTracker.ProcessTouchMove(e, out Vector delta))
			{
				return;
			}

			this.MoveThumb(delta);

			e.Handled = true;
		}

		private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
		{
			this.DoTouchUp(e);
		}

		protected void DoTouchUp(TouchEventArgs e)
		{
			if (this.m_groupBox == null)
			{
				return;
			}

			// With invalid input, the pressed state is still cleared so a touch that began while
			// input was valid does not leave IsPressed stuck.
			if (this.InputValid != InputValidity.Valid)
			{
				this.IsPressed = false;
				e.Handled = true;
				return;
			}

			if (!this.touchDragTracker.ProcessTouchUp(e, out bool change))
			{
				return;
			}

			// When the tracker reports change, an overlapped box is raised, as a double-click does
			// for the mouse.
			if (change)
			{
				this.BringOverlappedGroupToFront();
			}

			Mouse.Capture(null);
			this.dragStartValue = InvalidValue;

			this.m_groupBox.RaiseLocationChangedEndEvent(this);
			this.IsPressed = false;
			e.Handled = true;
		}

		private void m_container_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// This handler is called when the eq container captures the mouse event.  So if the eq container doesn't capture the event, it means we are capturing it with either the thumb or the groupbox.
			// In this case, we don't need to do anything because the group is already being updated by the original event handler
			if (Mouse.Captured != null)
			{
				return;
			}

			// Capturing on the container sends later moves and the release to the container
			// handlers, and DoMouseMove's capture check then lets the container handler act.
			if (this.DoMouseLeftButtonDown(e))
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
			this.DoMouseLeftButtonUp(e);
		}

		private void m_container_TouchDown(object sender, TouchEventArgs e)
		{
			// This handler is called when the eq container captures the mouse event.  So if the eq container doesn't capture the event, it means we are capturing it with either the thumb or the groupbox.
			// In this case, we don't need to do anything because the group is already being updated by the original event handler
			if (Mouse.Captured != null)
			{
				return;
			}

			// Same rule as the mouse press: the container handler takes the touch only when
			// nothing already holds mouse capture.
			if (this.DoTouchDown(e))
			{
				Mouse.Capture(sender as EQThumbContainer);
			}
		}

		private void m_container_TouchMove(object sender, TouchEventArgs e)
		{
			// Pinch mode in progress--the pinch event handler will handle the event
			if (this.m_groupBox.inPinchMode)
			{
				return;
			}

			this.DoTouchMove(e);
		}

		private void m_container_TouchUp(object sender, TouchEventArgs e)
		{
			this.DoTouchUp(e);
		}

		#endregion
	}
}

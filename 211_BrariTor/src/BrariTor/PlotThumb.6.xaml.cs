/*
 * Turns a numeric Value within MinValue..MaxValue into the Canvas position of an enclosing
 * EQThumbBox inside an EQThumbContainer, and turns mouse, touch, wheel and pinch input back into
 * Value. On Loaded it climbs the tree to find both ancestors and subscribes to their events; until
 * then m_container and m_groupBox are null and nearly every method returns early. Plain
 * orientations move the box and read Value back from its Canvas position. Drag orientations map
 * pointer deltas straight to Value and place the box from DragLocation. Scale orientations change
 * Value by wheel steps or pinch, and changes below 0.01 are dropped.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Media.Animation;
using PRIRORA.GUIUtils;
using PRIRORA.ViewModel;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PlotManipulation;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.BrariTor.Views;
using PRIRORA.BrariTor.Helper;

namespace BrariTor
{
	/// <summary>
	/// Interaction logic for PlotThumb.xaml
	/// </summary>
	internal partial class PlotThumb : UserControl
	{
		#region Constants

		/// <summary>
		/// Sentinel for lastValue and dragStartValue; dragStartValue holds it whenever no press is
		/// in progress, and ProcessDragDelta then falls back to the current Value.
		/// </summary>
		private const double InvalidValue = -1.0;
		/// <summary>
		/// Pixel distance a pointer must strictly exceed on either axis before IsValidDelta accepts
		/// a move, so a move of exactly 1 px is ignored.
		/// </summary>
		private const int MouseMoveDeltaThreshold = 1;

		#endregion Constants

		#region Fields (private)

		/// <summary>
		/// Set in the constructor when a CustomThumbStyle resource is found; UpdateSelection then
		/// colors the unselected label with ThumbColor instead of black.
		/// </summary>
		private readonly bool hasCustomStyle;
		/// <summary>
		/// Nearest EQThumbContainer ancestor, found on Loaded; it supplies the space the box moves
		/// in and, in panner mode, the surface for pointer input.
		/// </summary>
		protected EQThumbContainer m_container;
		/// <summary>
		/// Ancestor box positioned on the container's Canvas; it ends up as the outermost
		/// EQThumbBox below the container, because FindParentContainers overwrites it at every box
		/// it passes.
		/// </summary>
		protected EQThumbBox m_groupBox;
		/// <summary>
		/// True from a successful mouse press until release; UpdateThumbPosition checks it so that
		/// Value updates do not pull the box away from under the pointer.
		/// </summary>
		private bool isMouseDragging;
		/// <summary>
		/// Taken relative to the container in drag modes and to this control otherwise, matching
		/// the frame GetRelativeMousePosition uses on move.
		/// </summary>
		private Point mouseDownPosition = new Point (0.0, 0.0);	// mouse down postion
		/// <summary>
		/// Cached from Orientation by UpdateScaleMode; scale modes change Value only by wheel and
		/// pinch and never move the box.
		/// </summary>
		private bool isScaleMode;
		/// <summary>
		/// Cached from Orientation by UpdateDragMode; drag modes convert pointer deltas into Value
		/// through ProcessDragDelta.
		/// </summary>
		private bool isDragMode;

		//properties for touch handling
		private long lastTapTimestamp = Stopwatch.GetTimestamp ();	//Time of previous single tap (touchup) event so we can find double taps.
		/// <summary>
		/// Built with GetRelativeTouchPoint so touch coordinates use the same frame as mouse
		/// coordinates; it decides whether a touch starts a drag, supplies move deltas and reports
		/// double taps.
		/// </summary>
		private readonly TouchThumbDragTracker touchDragTracker;	//Tracks touch drags.

		#endregion Fields

		#region Fields (private, cached)

		/// <summary>
		/// Width of the value range, |MaxValue - MinValue|, refreshed when either bound changes;
		/// every mapping divides or scales by it, so a zero range makes those methods return
		/// without acting.
		/// </summary>
		private double absRange;
		/// <summary>
		/// Last value computed by pinch, wheel, drag or positioning; reset to InvalidValue when the
		/// container resizes.
		/// </summary>
		private double lastValue = InvalidValue;
		/// <summary>
		/// Value captured at press time; drag-mode deltas are measured from the press point, so
		/// they are added to this start value rather than to the live Value.
		/// </summary>
		private double dragStartValue = InvalidValue;

		#endregion Fields (cached)

		#region Constructors

		/// <summary>
		/// InitializeComponent must run first so thumbControl and the other named parts exist. The
		/// three Update calls at the end seed the cached range and mode flags from the default
		/// property values, because change callbacks do not run for defaults.
		/// </summary>
		public PlotThumb ()
		{
			InitializeComponent ();

			touchDragTracker = new TouchThumbDragTracker (GetRelativeTouchPoint, null);

			// A CustomThumbStyle found in resources replaces the thumb's XAML style and switches
			// UpdateSelection to ThumbColor.
			var style = this.TryFindResource ("CustomThumbStyle") as Style;
			if (style != null)
			{
				thumbControl.Style = style;
				hasCustomStyle = true;
			}

			// Keeps the control out of keyboard focus; it reacts only to pointer, wheel and
			// manipulation events.
			Focusable = false;

			UpdateRange ();
			UpdateScaleMode ();
			UpdateDragMode ();
		}

		#endregion Constructors

		#region Properties (public)

		#region PannerMode

		/// <summary>
		/// Read only once, when container handlers are attached on Loaded; when true the whole
		/// container accepts mouse and touch drags for this thumb, and a later change does not
		/// attach or detach those handlers.
		/// </summary>
		public static readonly DependencyProperty PannerModeProperty =
				   DependencyProperty.Register ("PannerMode", typeof (bool), typeof (PlotThumb), new PropertyMetadata (false));

		public bool PannerMode
		{
			get { return (bool) GetValue (PannerModeProperty); }
			set { SetValue (PannerModeProperty, value); }
		}

		#endregion PannerMode

		#region ThumbColor

		/// <summary>
		/// A change recolors the label through UpdateSelection, which uses this brush only for an
		/// unselected thumb with the custom style.
		/// </summary>
		public static readonly DependencyProperty ThumbColorProperty =
			DependencyProperty.Register ("ThumbColor", typeof (Brush), typeof (PlotThumb),
			                             new PropertyMetadata (OnThumbColorPropertyChanged));


		public Brush ThumbColor
		{
			get { return (Brush) GetValue (ThumbColorProperty); }
			set { SetValue (ThumbColorProperty, value); }
		}

		private static void OnThumbColorPropertyChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			PlotThumb c = (PlotThumb) source;
			c.UpdateSelection ();
		}

		#endregion ThumbColor

		#region InputValid

		/// <summary>
		/// Every input handler returns at once unless this is Active; a touch release still clears
		/// IsPressed when it is not.
		/// </summary>
		public static readonly DependencyProperty InputValidProperty =
				   DependencyProperty.Register ("InputValid", typeof (InputValidity), typeof (PlotThumb),
				   new FrameworkPropertyMetadata (InputValidity.Active, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public InputValidity InputValid
		{
			get { return (InputValidity) GetValue (InputValidProperty); }
			set { SetValue (InputValidProperty, value); }
		}

		#endregion InputValid

		#region OutputValid

		public static readonly DependencyProperty OutputValidProperty =
				   DependencyProperty.Register ("OutputValid", typeof (OutputValidity), typeof (PlotThumb),
				   new FrameworkPropertyMetadata (OutputValidity.Valid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public InputValidity OutputValid
		{
			get { return (InputValidity) GetValue (OutputValidProperty); }
			set { SetValue (OutputValidProperty, (OutputValidity) value); }
		}

		#endregion OutputValid

		#region MinValue

		/// <summary>
		/// Changing either bound only refreshes AbsRange through UpdateRange.
		/// </summary>
		public static readonly DependencyProperty MinValueProperty =
			DependencyProperty.Register ("MinValue", typeof (double), typeof (PlotThumb),
			                             new FrameworkPropertyMetadata (0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (source, e) => ((PlotThumb) source).OnMinValueChanged ()));

		public double MinValue
		{
			get { return (double) GetValue (MinValueProperty); }
			set { SetValue (MinValueProperty, value); }
		}

		private void OnMinValueChanged ()
		{
			UpdateRange ();
		}

		#endregion MinValue

		#region MaxValue

		/// <summary>
		/// Together with MinValue's default of 0 this gives AbsRange 10 until either bound is set.
		/// </summary>
		public static readonly DependencyProperty MaxValueProperty =
			DependencyProperty.Register ("MaxValue", typeof (double), typeof (PlotThumb),
			                             new FrameworkPropertyMetadata (10.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (source, e) => ((PlotThumb) source).OnMaxValueChanged ()));

		public double MaxValue
		{
			get { return (double) GetValue (MaxValueProperty); }
			set { SetValue (MaxValueProperty, value); }
		}

		private void OnMaxValueChanged ()
		{
			UpdateRange ();
		}

		#endregion MaxValue

		#region LeftRightLimit

		/// <summary>
		/// Margin in pixels kept free at both the left and right edges when MoveThumb or
		/// UpdateDragPosition limit the horizontal position.
		/// </summary>
		public static readonly DependencyProperty LeftRightLimitProperty =
				   DependencyProperty.Register ("LeftRightLimit", typeof (double), typeof (PlotThumb),
				   new FrameworkPropertyMetadata (0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public double LeftRightLimit
		{
			get { return (double) GetValue (LeftRightLimitProperty); }
			set { SetValue (LeftRightLimitProperty, value); }
		}

		#endregion LeftRightLimit

		#region Text

		/// <summary>
		/// Mirrored into thumbLabel.Content on change; the default "0" is not copied, since the
		/// callback does not run for a default value.
		/// </summary>
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register ("Text", typeof (string), typeof (PlotThumb),
			                             new FrameworkPropertyMetadata ("0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (source, e) => ((PlotThumb) source).OnTextChanged ()));

		public string Text
		{
			get { return (string) GetValue (TextProperty); }
			set { SetValue (TextProperty, value); }
		}

		private void OnTextChanged ()
		{
			thumbLabel.Content = Text;
		}

		#endregion Text

		#region Orientation

		/// <summary>
		/// Refreshes both mode flags before repositioning, because UpdateThumbPosition returns
		/// early in scale and drag modes and must see the new flags.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty =
			DependencyProperty.Register ("Orientation", typeof (ControlOrientation), typeof (PlotThumb),
			                             new FrameworkPropertyMetadata ((source, e) => ((PlotThumb) source).OnOrientationChanged ()));

		public ControlOrientation Orientation
		{
			get { return (ControlOrientation) GetValue (OrientationProperty); }
			set { SetValue (OrientationProperty, value); }
		}

		private void OnOrientationChanged ()
		{
			UpdateScaleMode ();
			UpdateDragMode ();
			UpdateThumbPosition ();
		}

		#endregion Orientation

		#region Additional layout properties for vertical thumbs

		#region VCenter

		/// <summary>
		/// A change of this or of any layout property below re-runs UpdateThumbPosition; VCenter
		/// also stops MoveThumb from changing the top.
		/// </summary>
		public static readonly DependencyProperty VCenterProperty =
				   DependencyProperty.Register ("VCenter", typeof (bool), typeof (PlotThumb),
				   new FrameworkPropertyMetadata (false, new PropertyChangedCallback (OnVCenterChanged)));

		private static void OnVCenterChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			PlotThumb c = (PlotThumb) source;
			c.UpdateThumbPosition ();
		}

		/// <summary>
		/// Positions horizontal thumb in middle if true.
		/// </summary>
		public bool VCenter
		{
			get { return (bool) GetValue (VCenterProperty); }
			set { SetValue (VCenterProperty, value); }
		}

		#endregion VCenter

		#region VBottom

		/// <summary>
		/// In Horizontal orientation VBottom is checked only when VCenter is false, and it sets the
		/// top from the container's actual height rather than from AvailableHeight.
		/// </summary>
		public static readonly DependencyProperty VBottomProperty =
				   DependencyProperty.Register ("VBottom", typeof (bool), typeof (PlotThumb),
				   new FrameworkPropertyMetadata (false, new PropertyChangedCallback (OnVBottomChanged)));

		private static void OnVBottomChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			PlotThumb c = (PlotThumb) source;
			c.UpdateThumbPosition ();
		}

		/// <summary>
		/// Positions horizontal thumb at bottom if true.
		/// </summary>
		public bool VBottom
		{
			get { return (bool) GetValue (VBottomProperty); }
			set { SetValue (VBottomProperty, value); }
		}

		#endregion VBottom

		#region HRight

		/// <summary>
		/// Pins the box to the container's right edge in Vertical orientation and in drag mode, and
		/// MoveThumb then leaves the horizontal position alone.
		/// </summary>
		public static readonly DependencyProperty HRightProperty =
				   DependencyProperty.Register ("HRight", typeof (bool), typeof (PlotThumb),
				   new FrameworkPropertyMetadata (false, new PropertyChangedCallback (OnHRightChanged)));

		private static void OnHRightChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			PlotThumb c = (PlotThumb) source;
			c.UpdateThumbPosition ();
		}

		/// <summary>
		/// Positions vertical thumb at right if true.
		/// </summary>
		public bool HRight
		{
			get { return (bool) GetValue (HRightProperty); }
			set { SetValue (HRightProperty, value); }
		}

		#endregion HRight

		#region AvailableSpace

		/// <summary>
		/// Replaces the container's extent only along the thumb's own axis, height for Vertical and
		/// width for Horizontal; zero or negative means the container size is used.
		/// </summary>
		public static readonly DependencyProperty AvailableSpaceProperty =
				   DependencyProperty.Register ("AvailableSpace", typeof (double), typeof (PlotThumb),
				   new FrameworkPropertyMetadata (0.0, new PropertyChangedCallback (OnAvailableSpaceChanged)));

		private static void OnAvailableSpaceChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			PlotThumb c = (PlotThumb) source;
			c.UpdateThumbPosition ();
		}

		/// <summary>
		/// Sets the thumb space to limited space (if different from container space).
		/// </summary>
		public double AvailableSpace
		{
			get { return (double) GetValue (AvailableSpaceProperty); }
			set { SetValue (AvailableSpaceProperty, value); }
		}

		#endregion AvailableSpace

		#region RequiredOffset

		/// <summary>
		/// Added to the top for Vertical and Diagonal thumbs and to the left for Horizontal ones,
		/// only while AvailableSpace is positive and the offset is nonzero.
		/// </summary>
		public static readonly DependencyProperty RequiredOffsetProperty =
				   DependencyProperty.Register ("RequiredOffset", typeof (double), typeof (PlotThumb),
				   new FrameworkPropertyMetadata (0.0, new PropertyChangedCallback (OnRequiredOffsetChanged)));

		private static void OnRequiredOffsetChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			PlotThumb c = (PlotThumb) source;
			c.UpdateThumbPosition ();
		}

		/// <summary>
		/// Sets the required offset on top of available space.
		/// </summary>
		public double RequiredOffset
		{
			get { return (double) GetValue (RequiredOffsetProperty); }
			set { SetValue (RequiredOffsetProperty, value); }
		}

		#endregion RequiredOffset

		#endregion Additional layout properties for vertical thumbs

		#region Inversed

		/// <summary>
		/// Mirrors the value as MaxValue - Value when placing the box and when reading it back, and
		/// subtracts drag deltas instead of adding them.
		/// </summary>
		public static readonly DependencyProperty InversedProperty =
				   DependencyProperty.Register ("Inversed", typeof (bool), typeof (PlotThumb),
				   new FrameworkPropertyMetadata (false, new PropertyChangedCallback (OnInversedPropertyChanged)));

		private static void OnInversedPropertyChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			PlotThumb c = (PlotThumb) source;
			c.UpdateThumbPosition ();
		}

		public bool Inversed
		{
			get { return (bool) GetValue (InversedProperty); }
			set { SetValue (InversedProperty, value); }
		}

		#endregion Inversed

		/// <summary>
		/// Sign of the pinch response: a pinch that shrinks the scale raises Value when false and
		/// lowers it when true.
		/// </summary>
		public static readonly DependencyProperty ScaleUpProperty =
				   DependencyProperty.Register ("ScaleUp", typeof (bool), typeof (PlotThumb),
				   new FrameworkPropertyMetadata (false));

		public bool ScaleUp
		{
			get { return (bool) GetValue (ScaleUpProperty); }
			set { SetValue (ScaleUpProperty, value); }
		}

		#region Value

		/// <summary>
		/// Two-way by default; each change re-places the box through UpdateThumbPosition.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register ("Value", typeof (double), typeof (PlotThumb),
			                             new FrameworkPropertyMetadata (0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (source, e) => ((PlotThumb) source).UpdateThumbPosition ()));

		public double Value
		{
			get { return (double) GetValue (ValueProperty); }
			set { SetValue (ValueProperty, value); }
		}

		#endregion Value

		#region IsPressed

		/// <summary>
		/// Set true on a successful mouse or touch press and false on release; two-way by default
		/// so a binding sees the pressed state.
		/// </summary>
		public static readonly DependencyProperty IsPressedProperty =
				   DependencyProperty.Register ("IsPressed", typeof (bool), typeof (PlotThumb),
				   new FrameworkPropertyMetadata (false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Indicates if thumb is pressed.
		/// </summary>
		public bool IsPressed
		{
			get { return (bool) GetValue (IsPressedProperty); }
			set { SetValue (IsPressedProperty, value); }
		}

		#endregion IsPressed

		#region DragLocation

		/// <summary>
		/// Box position requested from outside in drag modes; UpdateDragPosition limits it to the
		/// container before applying it.
		/// </summary>
		public static readonly DependencyProperty DragLocationProperty =
			DependencyProperty.Register ("DragLocation", typeof (Point), typeof (PlotThumb),
			                             new FrameworkPropertyMetadata (new Point (0.0, 0.0), (source, e) => ((PlotThumb) source).OnDragLocationChanged ()));

		private void OnDragLocationChanged ()
		{
			UpdateDragPosition ();
		}

		/// <summary>
		/// Sets the vertical line drag postion.
		/// </summary>
		public Point DragLocation
		{
			get { return (Point) GetValue (DragLocationProperty); }
			set { SetValue (DragLocationProperty, value); }
		}

		#endregion DragLocation

		#region GroupMouseLeftButtonUp Event

		/// <summary>
		/// Bubbling event raised when the box reports the end of a location change whose Source is
		/// not this thumb.
		/// </summary>
		public static readonly RoutedEvent GroupMouseLeftButtonUpEvent =
			EventManager.RegisterRoutedEvent ("GroupMouseLeftButtonUp", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (PlotThumb));

		public event RoutedEventHandler GroupMouseLeftButtonUp
		{
			add { AddHandler (GroupMouseLeftButtonUpEvent, value); }
			remove { RemoveHandler (GroupMouseLeftButtonUpEvent, value); }
		}

		private void RaiseGroupMouseLeftButtonUpEvent ()
		{
			RaiseEvent (new RoutedEventArgs (GroupMouseLeftButtonUpEvent));
		}

		#endregion GroupMouseLeftButtonUp Event

		#endregion Properties (public)

		#region Properties (private)

		/// <summary>
		/// Element moved on the container's Canvas; every Canvas.SetTop and SetLeft here goes
		/// through it.
		/// </summary>
		private FrameworkElement VisualBoundingParent => m_groupBox;

		/// <summary>
		/// Height the box travels in: AvailableSpace for a Vertical thumb when positive, otherwise
		/// the container's actual height, or 0 before the container is found.
		/// </summary>
		private double AvailableHeight
		{
			get
			{
				if (m_container == null)
					return 0;

				return Orientation == ControlOrientation.Vertical && AvailableSpace > 0 ? AvailableSpace : m_container.ActualHeight;
			}
		}

		/// <summary>
		/// Same rule as AvailableHeight along the horizontal axis, with AvailableSpace used only
		/// for Horizontal orientation.
		/// </summary>
		private double AvailableWidth
		{
			get
			{
				if (m_container == null)
					return 0;

				return Orientation == ControlOrientation.Horizontal && AvailableSpace > 0 ? AvailableSpace : m_container.ActualWidth;
			}
		}

		private double YOffset
		{
			get
			{
				if ((Orientation == ControlOrientation.Vertical || Orientation == ControlOrientation.Diagonal) && AvailableSpace > 0 && Math.Abs (RequiredOffset) > 0)
					return RequiredOffset;

				return 0;
			}
		}

		private double XOffset
		{
			get
			{
				if (Orientation == ControlOrientation.Horizontal && AvailableSpace > 0 && Math.Abs (RequiredOffset) > 0)
					return RequiredOffset;

				return 0;
			}
		}

		private double AbsRange
		{
			get { return absRange; }
			set { absRange = value; }
		}

		/// <summary>
		/// Wheel and pinch act only on a scale-mode thumb whose box is selected; this is reached
		/// only from container handlers, which are attached after m_groupBox is found.
		/// </summary>
		private bool ShouldHandleManipulation => isScaleMode && m_groupBox.Selected;

		#endregion Properties (private)

		#region Methods (private)

		/// <summary>
		/// Uses the absolute difference so reversed bounds still give a positive range.
		/// </summary>
		private void UpdateRange ()
		{
			AbsRange = Math.Abs (MaxValue - MinValue);
		}

		private void UpdateScaleMode ()
		{
			isScaleMode = Orientation == ControlOrientation.HorizontalScale || Orientation == ControlOrientation.VerticalScale;
		}

		private void UpdateDragMode ()
		{
			isDragMode = Orientation == ControlOrientation.HorizontalDrag || Orientation == ControlOrientation.VerticalDrag;
		}

		#region Overrides

		/// <summary>
		/// A negative margin lets the ellipse extend 10 px beyond the control on every side once
		/// the control has a size; a zero-sized control gets no margin.
		/// </summary>
		protected override void OnRenderSizeChanged (SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged (sizeInfo);

			if (ActualHeight == 0 || ActualWidth == 0)
				thumbEllipse.Margin = new Thickness (0.0);
			else
				thumbEllipse.Margin = new Thickness (-10);
		}

		#endregion Overrides

		#region CodeBehind

		/// <summary>
		/// Starts from the logical Parent and then climbs the visual tree. Every EQThumbBox met on
		/// the way overwrites m_groupBox, and the climb stops at the first EQThumbContainer; with
		/// no container found, m_container stays null and the thumb ignores input.
		/// </summary>
		private void FindParentContainers ()
		{
			// find parent container
			for (DependencyObject parent = Parent; parent != null;
				parent = VisualTreeHelper.GetParent (parent))
			{
				if (parent is EQThumbBox)
					m_groupBox = parent as EQThumbBox;

				if (parent is EQThumbContainer)
				{
					m_container = parent as EQThumbContainer;
					break;
				}
			}
		}

		/// <summary>
		/// Each handler is removed before it is added so that repeated Loaded events do not
		/// subscribe it twice; nothing is attached unless both ancestors were found.
		/// </summary>
		private void AttachContainerHandlers ()
		{
			if (m_groupBox == null || m_container == null)
				return;

			m_groupBox.LocationChanged -= m_groupBox_LocationChanged;
			m_groupBox.LocationChanged += m_groupBox_LocationChanged;

			m_groupBox.LocationChangedEnd -= m_groupBox_LocationChangedEnd;
			m_groupBox.LocationChangedEnd += m_groupBox_LocationChangedEnd;

			m_groupBox.SelectionChanged -= m_groupBox_SelectionChanged;
			m_groupBox.SelectionChanged += m_groupBox_SelectionChanged;

			// Applies the selection look at once instead of waiting for the next SelectionChanged.
			UpdateSelection ();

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


			// Panner mode turns the whole container into a drag surface for this thumb; its press
			// handlers skip a press when something already holds mouse capture.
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
		/// Brings the given thumb in front of the other thumbs of the container.
		/// </summary>
		/// <param name="thumb"></param>
		private void BringToFront (FrameworkElement thumb)
		{
			if (m_container == null)
				return;

			// Resets every box to z-index 0 before raising the given element to 1, so it alone
			// sits above the others.
			foreach (var eqThumb in m_container.Children.OfType<EQThumbBox> ())
				Panel.SetZIndex (eqThumb, 0);

			Panel.SetZIndex (thumb, 1);
		}

		/// <summary>
		/// Maps the element's corners into container coordinates. TransformToAncestor throws if the
		/// element is not a descendant of m_container; the callers pass container children and this
		/// thumb's own box.
		/// </summary>
		private Rect GetBounds (FrameworkElement element)
		{
			var transform = element.TransformToAncestor (m_container);
			Point topLeft = transform.Transform (new Point (0, 0));
			Point BottomRight = transform.Transform (new Point (element.ActualWidth, element.ActualHeight));
			return new Rect (topLeft, BottomRight);
		}

		/// <summary>
		/// Used on a double tap or double click: takes the first other box whose bounds overlap
		/// this one, brings it to the front and presses its InvisibleButton children, then stops so
		/// only one box is opened.
		/// </summary>
		private void OpenOverlappingThumb ()
		{
			if (m_container == null || m_groupBox == null)
				return;

			foreach (var w in m_container.Children.Cast<FrameworkElement> ()
				.Where (IsOtherThumbBox)
				.Where (IntersectsThumb))
			{
				BringToFront (w);
				foreach (var t in ((EQThumbBox) w).Children.OfType<InvisibleButton> ())
					t.Press ();
				return;
			}
		}

		/// <summary>
		/// Check to see if the double-click is within the accepted time.
		/// </summary>
		/// <returns>True if this touch up event is a double tap.</returns>
		private bool IsDoubleTap (long timestamp)
		{
			// GetDoubleClickTime is in milliseconds, so it is scaled to Stopwatch ticks: with a 10
			// MHz Stopwatch and 500 ms the window is 5,000,000 ticks. Multiplying before dividing
			// keeps the integer arithmetic exact to the tick.
			return timestamp - lastTapTimestamp <
				   Stopwatch.Frequency * Win32API.GetDoubleClickTime () / 1000;
		}

		private static bool IsValidDelta (Vector delta)
		{
			//Only register the manipulation as valid if the vector is greater than 1. This avoids the mouse move
			//events that aren't actually triggering a drag but still register as a tiny delta.
			return Math.Abs (delta.X) > MouseMoveDeltaThreshold || Math.Abs (delta.Y) > MouseMoveDeltaThreshold;
		}

		/// <summary>
		/// In drag modes the container is the frame, so the delta from mouseDownPosition is the
		/// whole movement since the press. Otherwise this control, which moves with the box, is the
		/// frame, so after each step the pointer is again near mouseDownPosition and the delta is
		/// only the movement since the last step.
		/// </summary>
		private Point GetRelativeMousePosition (MouseEventArgs e)
		{
			if (isDragMode)
				return e.GetPosition (m_container);
			return e.GetPosition (this);
		}

		/// <summary>
		/// Same frame rule as GetRelativeMousePosition, applied to touch points for
		/// touchDragTracker.
		/// </summary>
		private TouchPoint GetRelativeTouchPoint (TouchEventArgs e)
		{
			if (isDragMode)
				return e.GetTouchPoint (m_container);
			return e.GetTouchPoint (this);
		}

		#region Event handler

		/// <summary>
		/// Needs two or more touch points. The horizontal scale factor of this step sets the
		/// change: range 10 and scale 0.9 give delta 1, which is added unless ScaleUp is set. The
		/// result passes through RangeLimitHelper.RangeLimit with the bounds, and the event is
		/// handled only if Value moved by at least 0.01.
		/// </summary>
		private void ProcessPinch (ManipulationDeltaEventArgs e)
		{
			if (!isScaleMode)
				return;

			if (e.Manipulators.Count () < 2)
				return;

			double range = AbsRange;
			if (range == 0)
				return;

			lastValue = Value;
			double delta = (1.0 - e.DeltaManipulation.Scale.X) * range;

			if (ScaleUp)
				lastValue -= delta;
			else
				lastValue += delta;

			lastValue = RangeLimitHelper.RangeLimit (lastValue, MinValue, MaxValue);
			if (!HasChanged (Value, lastValue))
				return;

			Value = lastValue;
			e.Handled = true;
		}

		/// <summary>
		/// Each wheel event moves Value by a twentieth of the range whatever the wheel amount, so
		/// range 10 gives steps of 0.5, up for positive Delta and down otherwise.
		/// </summary>
		private void ProcessMouseWheel (MouseWheelEventArgs e)
		{
			if (!isScaleMode)
				return;

			double range = AbsRange;
			if (range == 0)
				return;

			lastValue = Value;
			double delta = range / 20;

			if (e.Delta > 0)
				lastValue += delta;
			else
				lastValue -= delta;

			lastValue = RangeLimitHelper.RangeLimit (lastValue, MinValue, MaxValue);
			if (!HasChanged (Value, lastValue))
				return;

			Value = lastValue;
			e.Handled = true;
		}

		#endregion Event handler

		/// <summary>
		/// Applies DragLocation in drag modes. Left is kept within LeftRightLimit of both edges:
		/// width 300, box 40 and limit 10 allow 10 to 250. Top is kept between 0 and the height
		/// minus the box height. VCenter, VBottom and HRight are checked in that order, and only
		/// the first true one overrides.
		/// </summary>
		private void UpdateDragPosition ()
		{
			if (!isDragMode)
				return;

			if (m_groupBox == null)
				return;

			Point position = DragLocation;

			double left = position.X;
			if (left > AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit)
				left = AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;
			else if (left < LeftRightLimit)
				left = LeftRightLimit;

			double top = position.Y;
			if (top > AvailableHeight - m_groupBox.ActualHeight)
				top = AvailableHeight - m_groupBox.ActualHeight;
			else if (top < 0)
				top = 0;

			if (VCenter)
				top = (AvailableHeight - m_groupBox.ActualHeight) / 2;
			else if (VBottom)
				top = AvailableHeight - m_groupBox.ActualHeight;
			else if (HRight)
				left = m_container.ActualWidth - m_groupBox.ActualWidth;

			Canvas.SetTop (VisualBoundingParent, top);
			Canvas.SetLeft (VisualBoundingParent, left);

			m_groupBox.RaisePositionChangedEvent ();
		}

		/// <summary>
		/// Refreshes the thumb position according to the toggle value.
		/// </summary>
		private void UpdateThumbPosition ()
		{
			// Scale and drag modes never place the box from Value.
			if (isScaleMode || isDragMode)
				return;

			if (m_container == null || m_groupBox == null)
				return;

			//Do not update the thumb position during a drag operation to prevent updates from the backend overriding the drag position.
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				// The position-changed notification is still raised although the box is not moved.
				if (isMouseDragging || m_groupBox.MouseDragged)
				{
					m_groupBox.RaisePositionChangedEvent ();
					return;
				}
			}

			if (m_groupBox.Visibility != Visibility.Visible)
				return;

			double range = AbsRange;
			if (range == 0)
				return;

			double currentValue = Value;
			// Example: with MaxValue 10, Value 3 is placed as 7.
			if (Inversed)
				currentValue = MaxValue - currentValue;

			lastValue = currentValue;
			double pos; //In left-handed coordinates, down and to the right increases the pos.
			switch (Orientation)
			{
				// Value 0 puts the box at the bottom and a Value equal to the range puts it at the
				// top. Example: height 200, box 20, range 10 and value 5 give top 180 - 90 = 90,
				// plus YOffset.
				case ControlOrientation.Vertical:
					pos = YOffset + (AvailableHeight - m_groupBox.ActualHeight) -
						  currentValue * (AvailableHeight - m_groupBox.ActualHeight) / range;

					Canvas.SetTop (VisualBoundingParent, pos);

					if (HRight)
					{
						pos = m_container.ActualWidth - m_groupBox.ActualWidth;
						Canvas.SetLeft (VisualBoundingParent, pos);
					}
					break;
				// Value 0 puts the box at the left edge. Example: width 320, box 20, range 10 and
				// value 4 give left 4 * 300 / 10 = 120, plus XOffset.
				case ControlOrientation.Horizontal:
					pos = XOffset + currentValue *
						  (AvailableWidth - m_groupBox.ActualWidth) / range;

					Canvas.SetLeft (VisualBoundingParent, pos);

					if (VCenter)
					{
						pos = (m_container.ActualHeight - m_groupBox.ActualHeight) / 2;
						Canvas.SetTop (VisualBoundingParent, pos);
					}
					else if (VBottom)
					{
						pos = m_container.ActualHeight - m_groupBox.ActualHeight / 2;
						Canvas.SetTop (VisualBoundingParent, pos);
					}
					break;
				case ControlOrientation.Diagonal:
					// up-left to right-down
					pos = YOffset + AvailableHeight - m_groupBox.ActualHeight -
						  currentValue * (AvailableHeight - m_groupBox.ActualHeight) / range;
					Canvas.SetTop (VisualBoundingParent, pos);

					// The left uses the horizontal formula, so as Value rises the top decreases
					// while the left increases; XOffset is 0 here because it applies only to
					// Horizontal.
					pos = XOffset + currentValue * (AvailableWidth - m_groupBox.ActualWidth) / range;
					Canvas.SetLeft (VisualBoundingParent, pos);
					break;
			}

			m_groupBox.RaisePositionChangedEvent ();
		}


		/// <summary>
		/// Recalculates the value according to the thumb position.
		/// </summary>
		private void UpdateValueFromPosition ()
		{
			// Inverse of UpdateThumbPosition, run from the box's LocationChanged handler; scale
			// and drag modes are skipped because there the box position does not encode Value.
			if (isScaleMode || isDragMode)
				return;

			if (m_container == null || m_groupBox == null)
				return;

			if (m_groupBox.Visibility != Visibility.Visible)
				return;

			double range = AbsRange;
			if (range == 0)
				return;

			double newValue;
			switch (Orientation)
			{
				case ControlOrientation.Vertical:
				case ControlOrientation.Diagonal:
					double top = Canvas.GetTop (VisualBoundingParent) - YOffset;
					// This is the inverse of the vertical mapping in UpdateThumbPosition, with
					// YOffset removed first. Example: height 200, box 20, range 10, top 135 gives
					// 10 - 135 * 10 / 180 = 2.5.
					newValue = range - top * range / (AvailableHeight - m_groupBox.ActualHeight);
					break;
				case ControlOrientation.Horizontal:
					// Example: width 320, box 20, range 10 and left 120 give 120 * 10 / 300 = 4.
					double left = Canvas.GetLeft (VisualBoundingParent);
					newValue = left * range / (AvailableWidth - m_groupBox.ActualWidth);
					break;
				// Any orientation other than the three positional ones, and other than the scale
				// and drag modes excluded above, throws.
				default:
					throw new NotSupportedException ();
			}

			if (Inversed)
				newValue = MaxValue - newValue;

			newValue = RangeLimitHelper.RangeLimit (newValue, MinValue, MaxValue);
			if (!HasChanged (Value, newValue))
				return;

			Value = newValue;
		}

		/// <summary>
		/// Drag-mode mapping. Vertical drag negates Y because screen Y grows downward: height 200,
		/// box 20 and range 10 turn 60 px upward into 60 / 180 * 10 ≈ 3.33. Any other drag
		/// orientation uses X: width 320, box 20 and 60 px to the right give 2. While a press is
		/// active the delta is applied to dragStartValue, since it is measured from the press
		/// point.
		/// </summary>
		private void ProcessDragDelta (Vector delta)
		{
			double range = AbsRange;
			if (range == 0 || m_groupBox == null)
				return;

			if (m_groupBox.Visibility != Visibility.Visible)
				return;

			//Horizontal is right-pointing, which we wish to convert to positive delta (range should be positive)
			//Vertical is up-pointing, which we wish to convert to negative delta (range should be positive)
			double deltaRaw;
			if (Orientation == ControlOrientation.VerticalDrag) //Flipped vertically to account for upward pointing
				deltaRaw = -delta.Y / (AvailableHeight - m_groupBox.ActualHeight);
			else
				deltaRaw = delta.X / (AvailableWidth - m_groupBox.ActualWidth);

			double valueDelta = deltaRaw * range;

			double newValue;
			if (Inversed)
				if (dragStartValue != InvalidValue)
					newValue = dragStartValue - valueDelta;
				else
					newValue = Value - valueDelta;
			else if (dragStartValue != InvalidValue)
				newValue = dragStartValue + valueDelta;
			else
				newValue = Value + valueDelta;

			newValue = RangeLimitHelper.RangeLimit (newValue, MinValue, MaxValue);
			if (!HasChanged (newValue, Value))
				return;

			Value = newValue;
			lastValue = newValue;
		}

		/// <summary>
		/// Processes drag vector and adjust the thumb position.
		/// </summary>
		/// <param name="delta"></param>
		private void MoveThumb (Vector delta)
		{
			if (m_groupBox == null || m_container == null)
				return;

			if (isDragMode)
			{
				ProcessDragDelta (delta);
				return;
			}

			// The left follows the pointer delta unless HRight pins it or the orientation is
			// Diagonal, and is kept between XOffset + LeftRightLimit and the far edge minus the
			// box width and the limit.
			if (!HRight && Orientation != ControlOrientation.Diagonal)
			{
				double left = Canvas.GetLeft (VisualBoundingParent) + delta.X;
				if (left < XOffset + LeftRightLimit)
					left = XOffset + LeftRightLimit;
				else if (left > XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit)
					left = XOffset + AvailableWidth - m_groupBox.ActualWidth - LeftRightLimit;

				Canvas.SetLeft (VisualBoundingParent, left);
			}

			// The top follows the pointer unless VCenter or VBottom pins it, and is kept between
			// YOffset and YOffset plus the height minus the box height.
			if (!VCenter && !VBottom)
			{
				double top = Canvas.GetTop (VisualBoundingParent) + delta.Y;
				if (top < YOffset)
					top = YOffset;
				else if (top > YOffset + AvailableHeight - m_groupBox.ActualHeight)
					top = YOffset + AvailableHeight - m_groupBox.ActualHeight;
				Canvas.SetTop (VisualBoundingParent, top);
			}

			// Value is not written here; m_groupBox_LocationChanged, subscribed to the box's
			// LocationChanged, recomputes it from the new position.
			m_groupBox.RaiseLocationChangedEvent ();
		}

		/// <summary>
		/// Recolors the thumb and controls the focus.
		/// </summary>
		private void UpdateSelection ()
		{
			// A selected box shows the control's Foreground and the highlight and is raised above
			// the other boxes; an unselected one hides the highlight.
			if (m_groupBox == null)
				return;
			if (m_groupBox.Selected)
			{
				thumbLabel.Foreground = Foreground;
				highlightGrid.Opacity = 1.0;
				BringToFront (VisualBoundingParent);
				return;
			}

			if (hasCustomStyle)
				thumbLabel.Foreground = ThumbColor;
			else
			{
				thumbLabel.Foreground = Brushes.Black;
			}

			highlightGrid.Opacity = 0.0;
		}

		#region Event handler

		/// <summary>
		/// This runs the code below after the view, as in this user control, is load.
		/// </summary>
		private void UserControl_Loaded (object sender, RoutedEventArgs e)
		{
			// Order matters: the ancestors must be found before handlers are attached and before
			// either position method runs, since all of them return early while the ancestors are
			// null.
			FindParentContainers ();
			AttachContainerHandlers ();
			UpdateThumbPosition ();
			UpdateDragPosition ();
		}


		private void m_groupBox_SelectionChanged (object sender, RoutedEventArgs e)
		{
			UpdateSelection ();
		}

		private void m_container_MouseWheel (object sender, MouseWheelEventArgs e)
		{
			if (InputValid != InputValidity.Active)
				return;

			if (ShouldHandleManipulation)
				ProcessMouseWheel (e);
		}

		private void m_container_ManipulationStarting (object sender, ManipulationStartingEventArgs e)
		{
			if (InputValid != InputValidity.Active)
				return;

			// Set before the selection check, so single-finger manipulation is off for every touch
			// on the container and only multi-touch gestures start one.
			e.IsSingleTouchEnabled = false;

			if (ShouldHandleManipulation)
			{
				// Scale mode with the container as reference frame feeds ProcessPinch; handling
				// the event here keeps it from routing further.
				e.Mode = ManipulationModes.Scale;
				e.ManipulationContainer = m_container;
				e.Handled = true;
			}
		}

		private void m_container_ManipulationStarted (object sender, ManipulationStartedEventArgs e)
		{
			if (InputValid != InputValidity.Active || !ShouldHandleManipulation)
				return;

			// While set, container TouchMove events are ignored so the pinch fingers do not also
			// drag the thumb.
			m_groupBox.inPinchMode = true;
		}

		private void m_container_ManipulationDelta (object sender, ManipulationDeltaEventArgs e)
		{
			if (InputValid != InputValidity.Active)
				return;

			if (ShouldHandleManipulation)
				ProcessPinch (e);
		}

		private void m_container_ManipulationCompleted (object sender, ManipulationCompletedEventArgs e)
		{
			if (InputValid != InputValidity.Active)
				return;

			if (ShouldHandleManipulation)
			{
				Mouse.Capture (null);
				m_groupBox.inPinchMode = false;
				e.Handled = true;
			}
		}

		private void m_groupBox_LocationChanged (object sender, RoutedEventArgs e)
		{
			UpdateValueFromPosition ();
		}

		private void m_groupBox_LocationChangedEnd (object sender, RoutedEventArgs e)
		{
			// The release handlers here pass this control to RaiseLocationChangedEndEvent; an end
			// whose Source is this control is not forwarded as GroupMouseLeftButtonUp.
			if (e.Source != this)
				RaiseGroupMouseLeftButtonUpEvent ();
		}

		private void m_container_SizeChanged (object sender, SizeChangedEventArgs e)
		{
			// Re-places the box for the new container size.
			lastValue = InvalidValue;
			UpdateThumbPosition ();
		}

		/// <summary>
		/// Toggles are dragged
		/// </summary>
		private void ThumbControl_MouseLeftButtonDown (object sender, MouseButtonEventArgs e)
		{
			// Capture goes to the thumb ellipse so moves and the release still arrive when the
			// pointer leaves it.
			if (DoMouseLeftButtonDown (e))
				Mouse.Capture (thumbEllipse);
		}

		/// <summary>
		/// Shared by the thumb and container press handlers; returns true only when input is Active
		/// and both ancestors exist, and the caller then takes mouse capture. It records the press
		/// point, keeps Value as the drag start and marks the drag in both this control and the
		/// box.
		/// </summary>
		protected bool DoMouseLeftButtonDown (MouseButtonEventArgs e)
		{
			if (InputValid != InputValidity.Active)
				return false;

			if (m_groupBox == null || m_container == null)
				return false;

			mouseDownPosition = GetRelativeMousePosition (e);

			dragStartValue = Value;

			m_groupBox.MouseDragged = true;
			isMouseDragging = true;
			IsPressed = true;

			return true;
		}

		/// <summary>
		/// Toggles are dragged
		/// </summary>
		private void ThumbControl_MouseMove (object sender, MouseEventArgs e)
		{
			DoMouseMove (sender, e);
		}

		/// <summary>
		/// Moves only while the left button is down, a press has started the drag, the movement
		/// exceeds the 1 px threshold and the sender holds capture, so the thumb and container
		/// handlers do not both act on the same move.
		/// </summary>
		protected void DoMouseMove (object sender, MouseEventArgs e)
		{
			if (InputValid != InputValidity.Active)
				return;

			if (e.LeftButton != MouseButtonState.Pressed || !isMouseDragging)
				return;

			var delta = GetRelativeMousePosition (e) - mouseDownPosition;
			if (!IsValidDelta (delta) || !Equals (Mouse.Captured, sender))
				return;

			MoveThumb (delta);
		}

		/// <summary>
		/// User releases the mouse button.
		/// </summary>
		private void ThumbControl_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			DoMouseLeftButtonUp (e);
		}

		/// <summary>
		/// Drag flags are cleared before UpdateThumbPosition so it no longer skips and snaps the
		/// box to the final Value. The time between this release and the previous one decides a
		/// double click, and this release then becomes the previous one.
		/// </summary>
		protected void DoMouseLeftButtonUp (MouseButtonEventArgs e)
		{
			if (InputValid != InputValidity.Active)
				return;

			if (m_groupBox == null)
				return;

			m_groupBox.MouseDragged = false;

			isMouseDragging = false;

			Mouse.Capture (null);

			long timestamp = Stopwatch.GetTimestamp ();
			if (IsDoubleTap (timestamp))
				OpenOverlappingThumb ();

			lastTapTimestamp = timestamp;

			UpdateThumbPosition ();

			m_groupBox.RaiseLocationChangedEndEvent (this);

			dragStartValue = InvalidValue;
			IsPressed = false;
		}

		private void ThumbControl_TouchDown (object sender, TouchEventArgs e)
		{
			if (DoTouchDown (e))          //returns true if in a valid state
				Mouse.Capture (thumbEllipse);
			e.Handled = true;             //Prevent motion events from being raised to involved controls.
		}

		/// <summary>
		/// The tracker decides whether this touch starts a drag; only then is Value stored as the
		/// drag start and IsPressed set.
		/// </summary>
		protected bool DoTouchDown (TouchEventArgs e)
		{
			if (m_container == null)
				return false;
			if (InputValid != InputValidity.Active)
				return false;

			if (!touchDragTracker.ProcessTouchDown (e, thumbEllipse))
				return false;

			dragStartValue = Value;
			IsPressed = true;
			return true;
		}

		private void ThumbControl_TouchMove (object sender, TouchEventArgs e)
		{
			DoTouchMove (e);
		}

		/// <summary>
		/// Deltas come from touchDragTracker, which returns false when the move should not drag the
		/// thumb.
		/// </summary>
		protected void DoTouchMove (TouchEventArgs e)
		{
			if (m_container == null)
				return;
			if (InputValid != InputValidity.Active)
				return;

			Vector delta;
			if (!touchDragTracker.ProcessTouchMove (e, out delta))
				return;

			MoveThumb (delta);
			e.Handled = true;
		}

		private void ThumbControl_TouchUp (object sender, TouchEventArgs e)
		{
			DoTouchUp (e);
		}

		/// <summary>
		/// With input not Active it still clears IsPressed so a thumb pressed earlier is not left
		/// pressed. Otherwise the tracker decides whether this touch ends a drag and whether it was
		/// a double tap.
		/// </summary>
		protected void DoTouchUp (TouchEventArgs e)
		{
			if (m_groupBox == null)
				return;

			if (InputValid != InputValidity.Active)
			{
				IsPressed = false;
				e.Handled = true;
				return;
			}

			bool isDoubleTap;
			if (!touchDragTracker.ProcessTouchUp (e, out isDoubleTap))
				return;

			if (isDoubleTap)
				OpenOverlappingThumb ();

			Mouse.Capture (null);

			dragStartValue = InvalidValue;

			m_groupBox.RaiseLocationChangedEndEvent (this);

			IsPressed = false;

			e.Handled = true;
		}

		private void m_container_MouseDown (object sender, MouseButtonEventArgs e)
		{
			// Steps aside when any element already holds mouse capture, for example the thumb
			// ellipse captured by the thumb's own press handler, so one press is not processed
			// twice.
			if (Mouse.Captured != null)
				return;

			if (DoMouseLeftButtonDown (e))
				Mouse.Capture (sender as EQThumbContainer);
		}

		private void m_container_MouseMove (object sender, MouseEventArgs e)
		{
			DoMouseMove (sender, e);
		}

		private void m_container_MouseUp (object sender, MouseButtonEventArgs e)
		{
			DoMouseLeftButtonUp (e);
		}

		private void m_container_TouchDown (object sender, TouchEventArgs e)
		{
			// Same capture check as for the mouse; the touch drag then takes mouse capture on the
			// container.
			if (Mouse.Captured != null)
				return;

			if (DoTouchDown (e))          //returns true if in a valid state
				Mouse.Capture (sender as EQThumbContainer);
		}

		private void m_container_TouchMove (object sender, TouchEventArgs e)
		{
			// Ignored during a pinch so the pinch fingers do not drag the thumb.
			if (m_groupBox.inPinchMode)
				return;

			DoTouchMove (e);
		}

		private void m_container_TouchUp (object sender, TouchEventArgs e)
		{
			DoTouchUp (e);
		}

		#endregion Event handler

		#endregion CodeBehind

		#endregion Methods (private)

		#region Methods (static)

		private static bool HasChanged (double oldValue, double newValue)
		{
			// Absolute threshold of 0.01 in value units: 5.005 against 5.0 counts as unchanged,
			// 5.02 as changed.
			return Math.Abs (oldValue - newValue) >= 0.01;
		}

		#endregion Methods (static)

		/// <summary>
		/// Excludes this thumb's own box so OpenOverlappingThumb looks only at other boxes.
		/// </summary>
		private bool IsOtherThumbBox (FrameworkElement element)
		{
			return element is EQThumbBox && element != m_groupBox;
		}

		private bool IntersectsThumb (FrameworkElement element)
		{
			return GetBounds (element).IntersectsWith (GetBounds (m_groupBox));
		}
	}
}

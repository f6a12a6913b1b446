/*
 * Positions a thumb's EQThumbBox on the canvas of an enclosing EQThumbContainer and keeps that
 * position and the numeric Value in step across MinValue to MaxValue. In plain orientations
 * Invalidate maps Value to Canvas top and left, and CalcValue maps a moved position back to Value.
 * In drag orientations a pointer offset changes Value directly and DragLocation places the box; in
 * scale orientations pinch and mouse wheel change Value. On Loaded the control finds its group box
 * and container by walking up the tree and subscribes to their events, so most behaviour is inert
 * until then. Gestures are ignored unless InputValid is Valid, and a second release or tap within
 * the double-click interval presses the invisible buttons of an overlapping box.
 */
using System;

using System.Diagnostics;

using System.Linq;

using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;



using PRIRORA.UtilsLib;
using PRIRORA.BrariTor.Helper;

using System.Windows.Media;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.Modification;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Views;

namespace BrariTor
{
	internal partial class DeploymentTreeAspectToken : UserControl
	{
		/// <summary>
		/// Sentinel for _prevValueForCalcs and _prevValueForMouseDrag meaning no value is held;
		/// UpdateMouseDragging compares against it with !=.
		/// </summary>
		private const double InvalidValue = -1.0;
		/// <summary>
		/// Mouse moves count only when one axis exceeds this many units from the press point: (1,
		/// 1) is ignored, (2, 0) is not.
		/// </summary>
		private const int MouseMoveDeltaThreshold = 1;

		/// <summary>
		/// Set once in the constructor when a CustomThumbStyle resource is found; UpdateColor then
		/// paints an unselected label with ThumbColor instead of black.
		/// </summary>
		private readonly bool _customStyle = false;

		/// <summary>
		/// Found by Update on Loaded and null until then; most methods return early while it or
		/// _groupBox is null.
		/// </summary>
		private EQThumbContainer _container;
		/// <summary>
		/// The box this thumb moves, and whose Selected state gates touch, pinch and wheel input.
		/// </summary>
		private EQThumbBox _groupBox;
		/// <summary>
		/// True between a mouse press and release on the thumb; Invalidate reads it to avoid moving
		/// the box under the pointer.
		/// </summary>
		private bool _isMouseDragging;
		/// <summary>
		/// Derived from Orientation by ComputeOrientation; enables pinch and wheel input and makes
		/// Invalidate and CalcValue return at once.
		/// </summary>
		private bool _scale;
		/// <summary>
		/// Cached absolute range, refreshed by ProcessMinMaxValue; a zero range makes every mapping
		/// method return without change, which also avoids dividing by zero.
		/// </summary>
		private double _absRange;
		/// <summary>
		/// Holds the latest computed value; reset to InvalidValue when the container resizes.
		/// </summary>
		private double _prevValueForCalcs = InvalidValue;
		/// <summary>
		/// Value captured at press time so mouse offsets, which are measured from the press point,
		/// are added to a fixed start rather than compounded on each move.
		/// </summary>
		private double _prevValueForMouseDrag = InvalidValue;
		/// <summary>
		/// Press position relative to the container in drag modes or to this control otherwise, as
		/// chosen by GetCurrentPosition.
		/// </summary>
		private Point _mouseDownPos = new Point(0, 0);
		/// <summary>
		/// Derived from Orientation by ComputeDragOrientation; routes pointer offsets into Value
		/// and lets DragControl place the box.
		/// </summary>
		private bool _drag;
		/// <summary>
		/// Given GetTouchPoint so touch positions use the same reference element as mouse
		/// positions.
		/// </summary>
		private readonly TouchTracker _trackValueManipulations;
		/// <summary>
		/// Time of the previous mouse release in Stopwatch ticks, compared by PreDelayedClick to
		/// detect a double click.
		/// </summary>
		private long _lastTapTimestamp = Stopwatch.GetTimestamp();

		/// <summary>
		/// AbsRange is computed before CheckOrientation so the range and modes are ready together;
		/// the Invalidate call inside has no effect yet because _container stays null until Loaded.
		/// </summary>
		public DeploymentTreeAspectToken()
		{
			InitializeComponent();

			_trackValueManipulations = new TouchTracker(GetTouchPoint);

			// An application resource named CustomThumbStyle, when present, replaces the thumb
			// style and switches UpdateColor to ThumbColor.
			var s = TryFindResource("CustomThumbStyle") as Style;
			if (s != null)
			{
				_thumb.Style = s;
				_customStyle = true;
			}

			Focusable = false;
			ProcessMinMaxValue();
			CheckOrientation();
			SetupMouseControl();
			// Only container handlers are detached on unload; group box handlers stay, and
			// InitializeEvents avoids duplicates on the next load.
			Unloaded += DeploymentTreeAspectToken_Unloaded;
		}

		/// <summary>
		/// Changing ThumbColor repaints the label through UpdateColor, which uses it only when the
		/// custom style is active and the box is unselected.
		/// </summary>
		public static readonly DependencyProperty ThumbColorProperty =
			DependencyProperty.Register("ThumbColor", typeof(Brush), typeof(DeploymentTreeAspectToken),
										new PropertyMetadata(OnThumbColorPropertyChanged));
		
		public Brush ThumbColor
		{
			get { return (Brush)GetValue(ThumbColorProperty); }
			set { SetValue(ThumbColorProperty, value); }
		}

		private static void OnThumbColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var s = (DeploymentTreeAspectToken)source;
			s.UpdateColor();
		}
		
		// Using a DependencyProperty as the backing store for InputValid.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty InputValidProperty =
			DependencyProperty.Register("InputValid", typeof(InputValidity), typeof(DeploymentTreeAspectToken),
										new FrameworkPropertyMetadata(InputValidity.Valid,
										FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		
		/// <summary>
		/// Every mouse and touch handler checks this first; anything but Valid stops the gesture,
		/// and some handlers also mark the event handled so it goes no further.
		/// </summary>
		public InputValidity InputValid
		{
			get { return (InputValidity)GetValue(InputValidProperty); }
			set { SetValue(InputValidProperty, value); }
		}

		// Using a DependencyProperty as the backing store for OutputValid.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty OutputValidProperty =
			DependencyProperty.Register("OutputValid", typeof(OutputValidity), typeof(DeploymentTreeAspectToken),
										new FrameworkPropertyMetadata(OutputValidity.Valid,
										FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public InputValidity OutputValid
		{
			get { return (InputValidity)GetValue(OutputValidProperty); }
			set { SetValue(OutputValidProperty, (OutputValidity)value); }
		}

		
		// Using a DependencyProperty as the backing store for MinValue.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty MinValueProperty =
			DependencyProperty.Register("MinValue", typeof(double), typeof(DeploymentTreeAspectToken),
										new FrameworkPropertyMetadata(0.0,
										FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
										(o, a) => ((DeploymentTreeAspectToken)o).ProcessMinMaxValue()));

		/// <summary>
		/// Changing MinValue or MaxValue only refreshes AbsRange; the box is not repositioned until
		/// Value, size or a layout flag changes.
		/// </summary>
		public double MinValue
		{
			get { return (double)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); }
		}

		// Using a DependencyProperty as the backing store for MaxValue.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty MaxValueProperty =
			DependencyProperty.Register("MaxValue", typeof(double), typeof(DeploymentTreeAspectToken),
										new FrameworkPropertyMetadata(10.0,
										FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
										(o, a) => ((DeploymentTreeAspectToken)o).ProcessMinMaxValue()));

		public double MaxValue
		{
			get { return (double)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}

		// Using a DependencyProperty as the backing store for LeftRightLimit.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty LeftRightLimitProperty =
			DependencyProperty.Register("LeftRightLimit", typeof(double), typeof(DeploymentTreeAspectToken),
										new FrameworkPropertyMetadata(0.0,
										FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Horizontal inset kept free at both ends when the box moves along X, in DragControl and
		/// in DragMouseControl.
		/// </summary>
		public double LeftRightLimit
		{
			get { return (double)GetValue(LeftRightLimitProperty); }
			set { SetValue(LeftRightLimitProperty, value); }
		}

		// Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(DeploymentTreeAspectToken),
										new FrameworkPropertyMetadata("0",
										FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
										(o, a) => ((DeploymentTreeAspectToken)o).UpdateText()));

		/// <summary>
		/// Called whenever Text changes, so the label shows the bound string.
		/// </summary>
		private void UpdateText()
		{
			textLabel.Content = Text;
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		// Using a DependencyProperty as the backing store for Orientation.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty OrientationProperty =
			DependencyProperty.Register("Orientation", typeof(ControlOrientation), typeof(DeploymentTreeAspectToken),
										new FrameworkPropertyMetadata((o, a) => ((DeploymentTreeAspectToken)o).CheckOrientation()));
		
		/// <summary>
		/// Recomputes the scale and drag flags from Orientation before re-laying out the box; in
		/// scale or drag modes Invalidate then returns at once.
		/// </summary>
		private void CheckOrientation()
		{
			ComputeOrientation();
			ComputeDragOrientation();
			Invalidate();
		}

		public ControlOrientation Orientation
		{
			get { return (ControlOrientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}


		// Using a DependencyProperty as the backing store for VCenter.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty VCenterProperty =
			DependencyProperty.Register("VCenter", typeof(bool), typeof(DeploymentTreeAspectToken),
										new FrameworkPropertyMetadata(false, OnVCenterChanged));

		private static void OnVCenterChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var a = (DeploymentTreeAspectToken)source;
			a.Invalidate();
		}

		/// <summary>
		/// VCenter, VBottom and HRight pin one axis: DragControl, Invalidate and DragMouseControl
		/// compute the pinned coordinate from sizes and ignore pointer movement along it.
		/// </summary>
		public bool VCenter
		{
			get { return (bool)GetValue(VCenterProperty); }
			set { SetValue(VCenterProperty, value); }
		}

		// Using a DependencyProperty as the backing store for VBottom.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty VBottomProperty =
			DependencyProperty.Register("VBottom", typeof(bool), typeof(DeploymentTreeAspectToken),
										new FrameworkPropertyMetadata(false, OnVBottomChanged));

		private static void OnVBottomChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var a = (DeploymentTreeAspectToken)source;
			a.Invalidate();
		}

		public bool VBottom
		{
			get { return (bool)GetValue(VBottomProperty); }
			set { SetValue(VBottomProperty, value); }
		}

		public static readonly DependencyProperty HRightProperty =
			DependencyProperty.Register("HRight", typeof(bool), typeof(DeploymentTreeAspectToken),
										new FrameworkPropertyMetadata(false, OnHRightChanged));

		private static void OnHRightChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var a = (DeploymentTreeAspectToken)source;
			a.Invalidate();
		}

		public bool HRight
		{
			get { return (bool)GetValue(HRightProperty); }
			set { SetValue(HRightProperty, value); }
		}

		// Using a DependencyProperty as the backing store for AvailableSpace.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty AvailableSpaceProperty =
			DependencyProperty.Register("AvailableSpace", typeof(double), typeof(DeploymentTreeAspectToken), 
			new FrameworkPropertyMetadata(0.0, OnAvailableSpaceChanged));

		private static void OnAvailableSpaceChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var a = (DeploymentTreeAspectToken) source;
			a.Invalidate();
		}

		/// <summary>
		/// When positive, replaces the container height (Vertical) or width (Horizontal) as the
		/// travel length, and enables RequiredOffset.
		/// </summary>
		public double AvailableSpace
		{
			get { return (double)GetValue(AvailableSpaceProperty); }
			set { SetValue(AvailableSpaceProperty, value); }
		}
		
		// Using a DependencyProperty as the backing store for RequiredOffset.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty RequiredOffsetProperty =
			DependencyProperty.Register("RequiredOffset", typeof(double), typeof(DeploymentTreeAspectToken),
			new FrameworkPropertyMetadata(0.0, OnRequiredOffsetChanged));

		private static void OnRequiredOffsetChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var a = (DeploymentTreeAspectToken)source;
			a.Invalidate();
		}


		/// <summary>
		/// Shift added to the computed top (Vertical, Diagonal) or left (Horizontal); used only
		/// when AvailableSpace is positive.
		/// </summary>
		public double RequiredOffset
		{
			get { return (double)GetValue(RequiredOffsetProperty); }
			set { SetValue(RequiredOffsetProperty, value); }
		}

		public static readonly DependencyProperty InversedProperty =
			DependencyProperty.Register("Inversed", typeof(bool), typeof(DeploymentTreeAspectToken),
			new FrameworkPropertyMetadata(false, OnInversedPropertyChanged));

		private static void OnInversedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var a = (DeploymentTreeAspectToken)source;
			a.Invalidate();
		}

		/// <summary>
		/// When true, Invalidate and CalcValue map MaxValue minus Value instead of Value, and drag
		/// offsets are subtracted rather than added.
		/// </summary>
		public bool Inversed
		{
			get { return (bool)GetValue(InversedProperty); }
			set { SetValue(InversedProperty, value); }
		}

		// Using a DependencyProperty as the backing store for ScaleUp.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ScaleUpProperty =
			DependencyProperty.Register("ScaleUp", typeof(bool), typeof(DeploymentTreeAspectToken), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Read only by DoScaleManipulation, where it decides whether a shrinking pinch lowers or
		/// raises Value.
		/// </summary>
		public bool ScaleUp
		{
			get { return (bool)GetValue(ScaleUpProperty); }
			set { SetValue(ScaleUpProperty, value); }
		}

		// Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(double), typeof(DeploymentTreeAspectToken),
			new FrameworkPropertyMetadata(0.0,
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

		/// <summary>
		/// Each Value change re-lays out the box; this does nothing in scale or drag modes.
		/// </summary>
		private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var a = (DeploymentTreeAspectToken)source;
			a.Invalidate();
		}

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}
	
		// Using a DependencyProperty as the backing store for IsPressed.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty IsPressedProperty =
			DependencyProperty.Register("IsPressed", typeof(bool), typeof(DeploymentTreeAspectToken),
										new FrameworkPropertyMetadata(false,
										FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public bool IsPressed
		{
			get { return (bool)GetValue(IsPressedProperty); }
			set { SetValue(IsPressedProperty, value); }
		}

		// Using a DependencyProperty as the backing store for DragLocation.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty DragLocationProperty =
			DependencyProperty.Register("DragLocation", typeof(Point), typeof(DeploymentTreeAspectToken), new FrameworkPropertyMetadata(
				new Point(0, 0), (o, a) => ((DeploymentTreeAspectToken)o).UpdateDragLocation()));

		/// <summary>
		/// Setting DragLocation moves the box only in drag orientations, and DragControl clamps the
		/// point inside the container.
		/// </summary>
		private void UpdateDragLocation()
		{
			DragControl();
		}

		public Point DragLocation
		{
			get { return (Point)GetValue(DragLocationProperty); }
			set { SetValue(DragLocationProperty, value); }
		}

		/// <summary>
		/// Bubbling event raised when a LocationChangedEnd from the group box did not come from
		/// this control.
		/// </summary>
		public static readonly RoutedEvent GroupMouseLeftButtonUpEvent =
			EventManager.RegisterRoutedEvent(
				"GroupMouseLeftButtonUp", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(DeploymentTreeAspectToken));

		public event RoutedEventHandler GroupMouseLeftButtonUp
		{
			add { AddHandler(GroupMouseLeftButtonUpEvent, value); }
			remove { RemoveHandler(GroupMouseLeftButtonUpEvent, value); }
		}

		private void RaiseGroupMouseLeftButtonUpEvent()
		{
			RaiseEvent(new RoutedEventArgs(GroupMouseLeftButtonUpEvent));
		}

		#region "Private Members"

		/// <summary>
		/// Element whose Canvas.Top and Canvas.Left are written and read; it is the group box, so
		/// moving the thumb moves the whole box.
		/// </summary>
		private FrameworkElement VisualBoundingParent
		{
			get { return _groupBox; }
		}

		/// <summary>
		/// Vertical travel space: AvailableSpace when it is positive in Vertical orientation,
		/// otherwise the container's ActualHeight, and 0 before Loaded. With AvailableSpace 150,
		/// Vertical gives 150 and Horizontal gives the container height.
		/// </summary>
		private double AvailableHeight
		{
			get
			{
				if (_container == null)
					return 0;

				if ((Orientation == ControlOrientation.Vertical) && (AvailableSpace > 0.0))
				{
					return AvailableSpace;
				}

				return _container.ActualHeight;
			}
		}

		private double AvailableWidth
		{
			get
			{
				if (_container == null)
					return 0;

				if ((Orientation == ControlOrientation.Horizontal) && (AvailableSpace > 0.0))
				{
					return AvailableSpace;
				}

				return _container.ActualWidth;
			}
		}

		/// <summary>
		/// Applies to Vertical and Diagonal, while XOffset applies only to Horizontal, so a
		/// Diagonal box gets a vertical shift but no horizontal one.
		/// </summary>
		private double YOffset
		{
			get
			{
				if ((Orientation == ControlOrientation.Vertical) || (Orientation == ControlOrientation.Diagonal))
				{
					if ((AvailableSpace > 0.0) && (Math.Abs(RequiredOffset) > 0.0))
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
				if ((Orientation == ControlOrientation.Horizontal) && (AvailableSpace > 0.0) && (Math.Abs(RequiredOffset) > 0.0))
				{
					return RequiredOffset;
				}

				return 0;
			}
		}

		private double AbsRange
		{
			get { return _absRange; }
			set { _absRange = value; }
		}

		/// <summary>
		/// Pinch and wheel input apply only in scale orientations while the group box is selected;
		/// _groupBox must already be set.
		/// </summary>
		private bool ShouldHandleManipulation
		{
			get { return (_scale && _groupBox.Selected); }
		}

		#endregion

		/// <summary>
		/// Called from the constructor and on every MinValue or MaxValue change. Min 2 and Max 12
		/// give 10, and Min 12 and Max 2 also give 10.
		/// </summary>
		void ProcessMinMaxValue()
		{
			AbsRange = Math.Abs(MaxValue - MinValue);
		}

		/// <summary>
		/// Only HorizontalScale and VerticalScale turn scale mode on; the drag orientations fall to
		/// the default and leave it off.
		/// </summary>
		private void ComputeOrientation()
		{
			switch (Orientation)
			{
				case ControlOrientation.Horizontal:
				case ControlOrientation.Vertical:
				case ControlOrientation.Diagonal:
					_scale = false;
					break;

				case ControlOrientation.HorizontalScale:
				case ControlOrientation.VerticalScale:
					_scale = true;
					break;

				default:
					_scale = false;
					break;
			}
		}

		/// <summary>
		/// Only HorizontalDrag and VerticalDrag enable drag mode; scale and plain orientations
		/// disable it.
		/// </summary>
		private void ComputeDragOrientation()
		{
			switch (Orientation)
			{
				case ControlOrientation.Horizontal:
				case ControlOrientation.Vertical:
				case ControlOrientation.Diagonal:
				case ControlOrientation.HorizontalScale:
				case ControlOrientation.VerticalScale:
					_drag = false;
					break;

				case ControlOrientation.HorizontalDrag:
				case ControlOrientation.VerticalDrag:
					_drag = true;
					break;

				default:
					_drag = false;
					break;
			}
		}

		#region override methods

		/// <summary>
		/// A negative margin lets thmb extend 10 units past every edge of this control, but only
		/// once the control has a non-zero size in both directions.
		/// </summary>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			if ((ActualHeight == 0) || (ActualWidth == 0))
			{
				thmb.Margin = new Thickness(0);
			}
			else
			{
				thmb.Margin = new Thickness(-10);
			}
		}

		#endregion

		#region Handle As Thumb

		/// <summary>
		/// Walks up from Parent, taking the logical parent first and then visual parents. Every
		/// EQThumbBox seen overwrites _groupBox, so the outermost box below the container wins, and
		/// the walk stops at the first EQThumbContainer. If none is found, _container stays null.
		/// </summary>
		private void Update()
		{
			for (DependencyObject control = Parent; control != null; control = VisualTreeHelper.GetParent(control))
			{
				var grb = control as EQThumbBox;

				if (grb != null)
				{
					_groupBox = grb;
				}

				var container = control as EQThumbContainer;

				if (container != null)
				{
					_container = container;
					break;
				}
			}
		}

		/// <summary>
		/// Each handler is removed before it is added, so repeated Loaded events leave one
		/// subscription per event.
		/// </summary>
		private void InitializeEvents()
		{
			_groupBox.LocationChanged -= m_groupBox_LocationChanged;
			_groupBox.LocationChanged += m_groupBox_LocationChanged;
			_groupBox.LocationChangedEnd -= m_groupBox_LocationChangedEnd;
			_groupBox.LocationChangedEnd += m_groupBox_LocationChangedEnd;
			_groupBox.SelectionChanged -= m_groupBox_SelectionChanged;
			_groupBox.SelectionChanged += m_groupBox_SelectionChanged;

			// Colour is refreshed here because _groupBox was null at construction, when ThumbColor
			// changes could not yet apply.
			UpdateColor();

			_container.ManipulationStarting -= m_container_ManipulationStarting;
			_container.ManipulationStarting += m_container_ManipulationStarting;
			_container.ManipulationCompleted -= m_container_ManipulationCompleted;
			_container.ManipulationCompleted += m_container_ManipulationCompleted;
			_container.ManipulationDelta -= m_container_ManipulationDelta;
			_container.ManipulationDelta += m_container_ManipulationDelta;
			_container.MouseWheel -= m_container_MouseWheel;
			_container.MouseWheel += m_container_MouseWheel;
			_container.TouchDown -= m_container_TouchDown;
			_container.TouchDown += m_container_TouchDown;
			_container.TouchUp -= m_container_TouchUp;
			_container.TouchUp += m_container_TouchUp;
			_container.TouchMove -= m_container_TouchMove;
			_container.TouchMove += m_container_TouchMove;
			_container.SizeChanged -= m_container_SizeChanged;
			_container.SizeChanged += m_container_SizeChanged;
		}


		/// <summary>
		/// Makes the UI (control) which has been clicked - appear at the top of other controls
		/// and others appear at the bottom.
		/// </summary>
		/// <param name="groupBox">WpfCustomControls.EQThumbBox Object for which the the Z-index has to be iterated</param>
		private void IterateZIndex(FrameworkElement groupBox)
		{
			// Resets every direct EQThumbBox child of the container to Z-index 0, then lifts the
			// given element to 1 so it draws above them.
			if (_container == null)
				return;

			var groupBoxes = from g in _container.Children.OfType<EQThumbBox>() select g;

			foreach (var g in groupBoxes)
				Panel.SetZIndex(g, 0);

			Panel.SetZIndex(groupBox, 1);
		}

		//Gets the rect of the specified element in perspective of the parent element
		private Rect GetElementPosition(FrameworkElement ele)
		{
			// Maps the element's top-left and bottom-right corners into container coordinates; the
			// returned Rect is the box spanned by those two points.
			var point = ele.TransformToAncestor(_container);

			Point source = point.Transform(new Point(0, 0));
			Point dest = point.Transform(new Point(ele.ActualWidth, ele.ActualHeight));
			return new Rect(source, dest);
		}

		private void Invoke()
		{
			if (_container == null || _groupBox == null)
				return;

			// Finds the other EQThumbBox children whose rectangles overlap this control's box.
			// Only the first match is acted on because of the break below: it is brought to the
			// front and every InvisibleButton among its Children is pressed.
			var controls = from ctrl in _container.Children.Cast<FrameworkElement>()
							where (ctrl is EQThumbBox)
							&& (!ReferenceEquals(ctrl, _groupBox))
							let c1Pos = GetElementPosition(ctrl)
							let c2Pos = GetElementPosition(_groupBox)
							where c1Pos.IntersectsWith(c2Pos)
							select ctrl;

			foreach (var c in controls)
			{
				IterateZIndex(c);

				var invisibleControls = from ic in ((EQThumbBox)c).Children.OfType<InvisibleButton>() select ic;

				foreach (var ic in invisibleControls)
					ic.Press();

				break;
			}
		}

		private bool PreDelayedClick(long nowTimestamp)
		{
			// Double-click window converted to ticks as ticks per second times milliseconds
			// divided by 1000. Frequency 10,000,000 and 500 ms give 5,000,000 ticks, so releases
			// closer than that count.
			long diff = nowTimestamp - _lastTapTimestamp;
			bool isDelayedValid = diff < (Stopwatch.Frequency * Win32API.GetDoubleClickTime()) / 1000;
			return isDelayedValid;
		}

		private static bool ContainsPositionDelta(Vector v)
		{
			return (Math.Abs(v.X) > MouseMoveDeltaThreshold) || (Math.Abs(v.Y) > MouseMoveDeltaThreshold);
		}

		private Point GetCurrentPosition(MouseEventArgs e)
		{
			// Drag modes need coordinates in the container because the box moves relative to it;
			// otherwise positions are relative to this control.
			return _drag ? e.GetPosition(_container) : e.GetPosition(this);
		}

		private TouchPoint GetTouchPoint(TouchEventArgs e)
		{
			return _drag ? e.GetTouchPoint(_container) : e.GetTouchPoint(this);
		}

		private void DoScaleManipulation(ManipulationDeltaEventArgs e)
		{
			if (!_scale)
				return;

			// A pinch needs at least two manipulators, so a single finger is left to the
			// touch-drag handlers.
			if (e.Manipulators.Count() < 2)
				return;

			var range = AbsRange;
			if (range == 0)
				return;

			_prevValueForCalcs = Value;

			// Range 10 and a step scale of 0.9 give a delta of 1: with ScaleUp false Value rises
			// by 1, and with ScaleUp true it falls by 1. A scale above 1 makes the delta negative
			// and reverses the direction.
			var delta = (1 - e.DeltaManipulation.Scale.X) * range;

			if (ScaleUp)
			{
				_prevValueForCalcs -= delta;
			}
			else
			{
				_prevValueForCalcs += delta;
			}

			// The result is passed with MinValue and MaxValue through
			// NodeCollectionAspectToken.DeployCommand before it is compared with Value.
			_prevValueForCalcs = NodeCollectionAspectToken.DeployCommand(_prevValueForCalcs, MinValue, MaxValue);

			// Changes under 0.01 are dropped and the event stays unhandled.
			if (IsDifferent(Value, _prevValueForCalcs))
			{
				Value = _prevValueForCalcs;
				e.Handled = true;
			}
		}

		private void DoMouseWheel(MouseWheelEventArgs e)
		{
			if (!_scale)
				return;

			var range = AbsRange;
			if (range == 0)
				return;

			_prevValueForCalcs = Value;

			// Each wheel event moves Value by a twentieth of the range in its direction, whatever
			// the size of e.Delta; range 10 gives steps of 0.5.
			var ratio = range / 20;

			if (e.Delta > 0)
			{
				_prevValueForCalcs += ratio;
			}
			else
			{
				_prevValueForCalcs -= ratio;
			}

			_prevValueForCalcs = NodeCollectionAspectToken.DeployCommand(_prevValueForCalcs, MinValue, MaxValue);

			if (IsDifferent(Value, _prevValueForCalcs))
			{
				Value = _prevValueForCalcs;
				e.Handled = true;
			}
		}

		private void DragControl()
		{
			if (!_drag)
				return;

			if (_groupBox == null)
				return;

			var pos = DragLocation;

			double left = pos.X;
			// Left is clamped to LeftRightLimit through AvailableWidth minus box width minus
			// LeftRightLimit. Width 300, box 50 and limit 10 give 10 to 240, so X 275 becomes 240
			// and X 4 becomes 10.
			if (left > (AvailableWidth - _groupBox.ActualWidth - LeftRightLimit))
			{
				left = AvailableWidth - _groupBox.ActualWidth - LeftRightLimit;
			}
			else if (left < LeftRightLimit)
			{
				left = LeftRightLimit;
			}

			double top = pos.Y;

			// Top is clamped to 0 through AvailableHeight minus box height.
			if (top > (AvailableHeight - _groupBox.ActualHeight))
			{
				top = AvailableHeight - _groupBox.ActualHeight;
			}
			else if (top < 0)
			{
				top = 0;
			}

			// VCenter and VBottom replace the clamped top. HRight is checked only when neither is
			// set, and it puts the box against the container's right edge using the container's
			// ActualWidth rather than AvailableWidth.
			if (VCenter)
			{
				top = (AvailableHeight - _groupBox.ActualHeight) / 2; 
			}
			else if (VBottom)
			{
				top = AvailableHeight - _groupBox.ActualHeight;
			}
			else if (HRight)
			{
				left = _container.ActualWidth - _groupBox.ActualWidth;
			}

			Canvas.SetTop(VisualBoundingParent, top);
			Canvas.SetLeft(VisualBoundingParent, left);
			// Listeners are told the box moved only after both coordinates are set.
			_groupBox.RaisePositionChangedEvent();
		}

		private void Invalidate()
		{
			if (_scale || _drag)
				return;

			if (_container == null || _groupBox == null)
				return;

			// While the left button is held during a thumb or group box drag, the box is not moved
			// from Value, so the dragged position is not overwritten; listeners are still
			// notified.
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				if (_isMouseDragging || _groupBox.MouseDragged)
				{
					_groupBox.RaisePositionChangedEvent();
					return;
				}
			}

			if (_groupBox.Visibility != Visibility.Visible)
				return;

			var range = AbsRange;
			if (range == 0)
				return;

			var val = Value;

			// Inversion counts down from MaxValue: with Max 10, Value 3 is laid out as 7.
			if (Inversed)
			{
				val = MaxValue - val;
			}

			_prevValueForCalcs = val;

			switch (Orientation)
			{
				case ControlOrientation.Vertical:
					// Value 0 sits at the bottom of the travel and a value equal to the range sits
					// at the top. Height 200, box 20, range 10, val 2.5 and no offset give top =
					// 180 - 2.5 * 180 / 10 = 135.
					double top = YOffset + (AvailableHeight - _groupBox.ActualHeight) - (val * (AvailableHeight - _groupBox.ActualHeight) / range);
					Canvas.SetTop(VisualBoundingParent, top);

					if (HRight)
					{
						// With HRight the box is also pushed to the container's right edge; the
						// local named top holds a left coordinate here.
						top = _container.ActualWidth - _groupBox.ActualWidth;
						Canvas.SetLeft(VisualBoundingParent, top);
					}

					break;

				case ControlOrientation.Horizontal:
					// Value 0 sits at the left edge. Width 300, box 50, range 10 and val 4 give
					// left = 4 * 250 / 10 = 100.
					double left = XOffset + (val * (AvailableWidth - _groupBox.ActualWidth) / range);
					Canvas.SetLeft(VisualBoundingParent, left);

					if (VCenter)
					{
						top = (_container.ActualHeight - _groupBox.ActualHeight) /2;
						Canvas.SetTop(VisualBoundingParent, top);
					}
					else if (VBottom)
					{
						top = _container.ActualHeight - _groupBox.ActualHeight;
						Canvas.SetTop(VisualBoundingParent, top);
					}

					break;

				case ControlOrientation.Diagonal:
					// Diagonal combines both formulas, so the box moves up and right as the value
					// grows.
					top = YOffset + AvailableHeight - _groupBox.ActualHeight - (val * (AvailableHeight - _groupBox.ActualHeight) / range);
					Canvas.SetTop(VisualBoundingParent, top);

					left = XOffset + (val * (AvailableWidth - _groupBox.ActualWidth) / range);
					Canvas.SetLeft(VisualBoundingParent, left);
					break;
			}

			_groupBox.RaisePositionChangedEvent();
		}

		private void CalcValue()
		{
			if (_scale || _drag)
				return;

			if (_container == null || _groupBox == null)
				return;

			if (_groupBox.Visibility != Visibility.Visible)
				return;

			var range = AbsRange;
			if (range == 0)
				return;

			double val;

			// Inverse of the Invalidate formulas, so a round trip gives back the value: top 135
			// with travel 180 and range 10 gives 10 - 135 * 10 / 180 = 2.5.
			switch (Orientation)
			{
				case ControlOrientation.Vertical:
				case ControlOrientation.Diagonal:
					double top = Canvas.GetTop(VisualBoundingParent) - YOffset;
					double availHeight = AvailableHeight - _groupBox.ActualHeight;

					val = (range - top * range / availHeight);
					break;

				case ControlOrientation.Horizontal:
					double left = Canvas.GetLeft(VisualBoundingParent) - XOffset;
					double availWidth = (AvailableWidth - _groupBox.ActualWidth);

					val = (left * range / availWidth);
					break;
				default:
					// Scale and drag modes return earlier, so only the plain orientations reach
					// this switch; any other orientation is rejected.
					throw new NotSupportedException();
			}

			// The inversion is applied after the position mapping, mirroring Invalidate.
			if (Inversed)
			{
				val = MaxValue - val;
			}

			val = NodeCollectionAspectToken.DeployCommand(val, MinValue, MaxValue);

			// Value is written only when it moves by at least 0.01, so small layout differences do
			// not set off another Invalidate through OnValuePropertyChanged.
			if (IsDifferent(Value, val))
			{
				Value = val;
			}
		}

		private static bool IsDifferent(double expected, double actual)
		{
			// Shared tolerance for all value updates: 2.50 against 2.509 counts as equal, 2.50
			// against 2.51 as different.
			const double TOLERANCE = 0.01;
			return Math.Abs(expected - actual) >= TOLERANCE;
		}

		private void UpdateMouseDragging(Vector v)
		{
			var range = AbsRange;

			if ((range == 0) || (_groupBox == null))
				return;

			if (_groupBox.Visibility != Visibility.Visible)
				return;

			double ratio;

			// The offset becomes a share of the travel length, and Y is negated so dragging upward
			// raises the value. VerticalDrag with height 200, box 20 and v.Y -45 gives ratio 0.25,
			// which with range 10 is a change of 2.5.
			if (Orientation == ControlOrientation.VerticalDrag)
			{
				ratio = -v.Y / (AvailableHeight - _groupBox.ActualHeight);
			}
			else
			{
				ratio = v.X / (AvailableWidth - _groupBox.ActualWidth);
			}

			double val = ratio * range;

			// With a captured start value the offset is applied to it, which makes mouse drags
			// absolute from the press point; without one it is applied to the current Value.
			double startValue = _prevValueForMouseDrag;

			if (Inversed)
			{
				if (startValue != InvalidValue)
				{
					val = startValue - val;
				}
				else
				{
					val = Value - val;
				}
			}
			else
			{
				if (startValue != InvalidValue)
				{
					val = startValue + val;
				}
				else
				{
					val = Value + val;
				}
			}

			val = NodeCollectionAspectToken.DeployCommand(val, MinValue, MaxValue);

			if (!IsDifferent(val, Value))
				return;
			
			Value = val;

			_prevValueForCalcs = val;
		}

		private void DragMouseControl(Vector v)
		{
			if ((_container == null) || (_groupBox == null))
				return;

			// In drag modes the offset changes Value; otherwise it moves the box itself, and the
			// value is read back from the position afterwards.
			if (_drag)
			{
				UpdateMouseDragging(v);
			}
			else
			{
				// Horizontal movement is skipped for HRight and Diagonal boxes, and the left
				// bounds include both XOffset and LeftRightLimit.
				if (!HRight && (Orientation != ControlOrientation.Diagonal))
				{
					double left = Canvas.GetLeft(VisualBoundingParent);
					left += v.X;

					if (left < (XOffset + LeftRightLimit))
					{
						left = XOffset + LeftRightLimit;
					}
					else if (left > (XOffset + AvailableWidth - _groupBox.ActualWidth - LeftRightLimit))
					{
						left = XOffset + AvailableWidth - _groupBox.ActualWidth - LeftRightLimit;
					}

					Canvas.SetLeft(VisualBoundingParent, left);
				}

				// Vertical movement is skipped when VCenter or VBottom pins the box, and is
				// clamped to YOffset through YOffset plus AvailableHeight minus box height.
				if (!VCenter && !VBottom)
				{
					double top = Canvas.GetTop(VisualBoundingParent);
					top += v.Y;

					if (top < YOffset)
					{
						top = YOffset;
					}
					else if (top > (YOffset + AvailableHeight - _groupBox.ActualHeight))
					{
						top = YOffset + AvailableHeight - _groupBox.ActualHeight;
					}

					Canvas.SetTop(VisualBoundingParent, top);
				}

				// Raised after moving the box so the new position can be read back into Value
				// through the LocationChanged handler and CalcValue.
				_groupBox.RaiseLocationChangedEvent();
			}
		}

		private void UpdateColor()
		{
			if (_groupBox == null)
				return;

			// A selected box shows the label border, uses this control's Foreground and is lifted
			// above the other boxes.
			if (_groupBox.Selected)
			{
				textLabel.Foreground = Foreground;
				m_textLabelBorder.Opacity = 1;

				IterateZIndex(VisualBoundingParent);
			}
			else
			{
				if (_customStyle)
				{
					textLabel.Foreground = ThumbColor;
				}
				else
				{
					textLabel.Foreground = Brushes.Black;
				}

				m_textLabelBorder.Opacity = 0;
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Order matters here: Update finds the container and box, InitializeEvents needs both of
		/// them, and only then can Invalidate and DragControl place the box.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			Update();
			InitializeEvents();
			Invalidate();
			DragControl();
		}

		private void DeploymentTreeAspectToken_Unloaded(object sender, RoutedEventArgs e)
		{
			if (_container == null)
				return;

			_container.ManipulationStarting -= m_container_ManipulationStarting;
			_container.ManipulationCompleted -= m_container_ManipulationCompleted;
			_container.ManipulationDelta -= m_container_ManipulationDelta;
			_container.MouseWheel -= m_container_MouseWheel;
			_container.TouchDown -= m_container_TouchDown;
			_container.TouchUp -= m_container_TouchUp;
			_container.TouchMove -= m_container_TouchMove;
			_container.SizeChanged -= m_container_SizeChanged;
		}

		private void m_container_TouchDown(object sender, TouchEventArgs e)
		{
			// Container-level touches act only on a selected box of non-zero height, and IsPressed
			// is set only when the tracker accepts the touch.
			if (InputValid != InputValidity.Valid)
				return;

			if ((_container == null) || (_groupBox == null))
				return;

			if (!_groupBox.Selected || (ActualHeight < double.Epsilon))
				return;

			if (!_trackValueManipulations.ProcessManipulatorTouchDown(e, _container))
				return;

			this.IsPressed = true;
		}

		private void m_container_TouchMove(object sender, TouchEventArgs e)
		{
			if (InputValid != InputValidity.Valid)
				return;

			if ((_container == null) || (_groupBox == null))
				return;

			if (!_groupBox.Selected || (ActualHeight < double.Epsilon))
				return;

			Vector offset;
			// The tracker decides whether the move counts and supplies the offset passed to
			// DragMouseControl.
			if (_trackValueManipulations.ProcessManipulatorTouchMove(e, out offset))
			{
				DragMouseControl(offset);
			}
		}

		private void m_container_TouchUp(object sender, TouchEventArgs e)
		{
			if (_groupBox == null)
				return;

			if (InputValid != InputValidity.Valid)
				return;

			if (!_groupBox.Selected || (ActualHeight < double.Epsilon))
				return;

			if (!_trackValueManipulations.ProcessManipulatorTouchUp(e))
				return;

			IsPressed = false;

			// Ends the gesture by reporting LocationChangedEnd with this control as argument;
			// m_groupBox_LocationChangedEnd skips events whose Source is this control.
			_groupBox.RaiseLocationChangedEndEvent(this);
		}

		private void m_groupBox_SelectionChanged(object sender, RoutedEventArgs e)
		{
			UpdateColor();
		}

		private void m_container_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (InputValid != InputValidity.Valid)
			{
				// An invalid input state marks the wheel event handled so it goes no further up
				// the tree.
				e.Handled = true;
				return;
			}

			if (ShouldHandleManipulation)
			{
				DoMouseWheel(e);
			}
		}

		private void m_container_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
		{
			if (InputValid != InputValidity.Valid)
				return;

			if (ShouldHandleManipulation)
			{
				// Only scale is requested, with deltas measured relative to the container.
				e.Mode = ManipulationModes.Scale;
				e.ManipulationContainer = _container;

				e.Handled = true;
			}
		}

		private void m_container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			if (InputValid != InputValidity.Valid)
				return;

			if (ShouldHandleManipulation)
			{
				DoScaleManipulation(e);
			}
		}

		private void m_container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			// The tracker is reset before the validity check, so a gesture is ended even if input
			// became invalid partway through.
			_trackValueManipulations.EndManipulation();

			if (InputValid != InputValidity.Valid)
				return;

			if (ShouldHandleManipulation)
			{
				e.Handled = true;
			}
		}

		private void m_groupBox_LocationChanged(object sender, RoutedEventArgs e)
		{
			CalcValue();
		}

		private void m_groupBox_LocationChangedEnd(object sender, RoutedEventArgs e)
		{
			// Completions started by this control are skipped; all others are forwarded as
			// GroupMouseLeftButtonUp.
			if (!ReferenceEquals(e.Source, this))
			{
				RaiseGroupMouseLeftButtonUpEvent();
			}
		}

		private void m_container_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// After a resize the box is re-laid out from Value for the new travel length.
			_prevValueForCalcs = InvalidValue;
			Invalidate();
		}

		private void ThumbControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (InputValid != InputValidity.Valid)
			{
				e.Handled = true;
				return;
			}

			if ((_container == null) || (_groupBox == null))
				return;

			// The press point and the starting Value are captured together; ThumbControl_MouseMove
			// measures each move from this point.
			_mouseDownPos = GetCurrentPosition(e);
			_prevValueForMouseDrag = Value;

			// MouseDragged and _isMouseDragging keep Invalidate from moving the box while the
			// button is held.
			_groupBox.MouseDragged = true;

			_isMouseDragging = true;
			IsPressed = true;

			// Capturing keeps move and release events coming to thmb when the pointer leaves it.
			Mouse.Capture(thmb);
		}

		private void ThumbControl_MouseMove(object sender, MouseEventArgs e)
		{
			if (InputValid != InputValidity.Valid)
			{
				e.Handled = true;
				return;
			}

			if (e.LeftButton != MouseButtonState.Pressed)
				return;

			if (!_isMouseDragging)
				return;

			// Total displacement since the press, not since the last move.
			Vector vecMouseMove = GetCurrentPosition(e) - _mouseDownPos;

			if (!ContainsPositionDelta(vecMouseMove))
				return;

			DragMouseControl(vecMouseMove);
		}

		private void ThumbControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (InputValid != InputValidity.Valid)
			{
				e.Handled = true;
				return;
			}

			if (_groupBox == null)
				return;

			_groupBox.MouseDragged = false;

			_isMouseDragging = false;
			Mouse.Capture(null);

			long now = Stopwatch.GetTimestamp();
			// Two releases within the double-click time trigger Invoke on an overlapping box. The
			// timestamp is stored either way, so a third quick release is measured against the
			// second.
			if (PreDelayedClick(now))
				Invoke();
			_lastTapTimestamp = now;
			// Runs after both drag flags are cleared, so the box snaps to the position that Value
			// maps to.
			Invalidate();

			_groupBox.RaiseLocationChangedEndEvent(this);

			// Clearing the start value ends the absolute drag, and the next press captures a new
			// one.
			_prevValueForMouseDrag = InvalidValue;
			IsPressed = false;
		}

		private void ThumbControl_TouchDown(object sender, TouchEventArgs e)
		{
			if (_container == null)
				return;

			if (InputValid != InputValidity.Valid)
			{
				e.Handled = true;
				return;
			}

			// Thumb touches the tracker accepts are marked handled, so the container's touch
			// handlers, registered without handledEventsToo, do not also act on them.
			if (!_trackValueManipulations.ProcessTouchDown(e, thmb))
				return;

			_prevValueForMouseDrag = Value;

			IsPressed = true;
			e.Handled = true;
		}

		private void ThumbControl_TouchMove(object sender, TouchEventArgs e)
		{
			if (_container == null)
				return;

			if (InputValid != InputValidity.Valid)
			{
				e.Handled = true;
				return;
			}

			Vector offset;
			if (!_trackValueManipulations.ProcessTouchMove(e, out offset))
				return;

			DragMouseControl(offset);
			e.Handled = true;
		}

		private void ThumbControl_TouchUp(object sender, TouchEventArgs e)
		{
			if (_groupBox == null)
				return;

			if (InputValid != InputValidity.Valid)
			{
				// IsPressed is cleared even when input is invalid, so a press begun before the
				// state changed does not stay set.
				IsPressed = false;
				e.Handled = true;
				return;
			}

			bool isDoubleTap;
			if (!_trackValueManipulations.ProcessTouchUp(e, out isDoubleTap))
				return;

			// Double-tap detection is left to the tracker; a double tap presses the invisible
			// buttons of an overlapping box in the same way a mouse double click does.
			if (isDoubleTap)
				Invoke();
			_prevValueForMouseDrag = InvalidValue;

			_groupBox.RaiseLocationChangedEndEvent(this);

			IsPressed = false;
			e.Handled = true;
		}

		#endregion
	}
}

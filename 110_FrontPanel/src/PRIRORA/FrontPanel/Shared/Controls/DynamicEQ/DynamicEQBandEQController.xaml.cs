/*
 * Acts as a plot thumb for one dynamic EQ band: it ties a frequency, a static gain and a gain
 * range manipulator to the band's EQ view model and turns dB values into pixel offsets inside the
 * parent DragPanel. The EQ view model is read from the DataContext on load and on later
 * DataContext changes. SetEQ swaps the event subscriptions, and _EQ_CHANGED rebuilds the bindings.
 * Panel size changes and min/max changes recompute the travel margins, while gain range value
 * changes and marker resizes recompute the gain range marker offset. Pointer down sends press and
 * touch-on messages for the marker under the point and publishes its dB range, and pointer up
 * sends touch-off and clears that state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Generic;

using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PlotManipulation;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ;

namespace PRIRORA.FrontPanel.Shared.Controls.DynamicEQ
{
	/// <summary>
	/// Interaction logic for DynamicEQBandEQController.xaml
	/// </summary>
	public partial class DynamicEQBandEQController : PlotThumb
	{
		/// <summary>
		/// Full vertical span of the plot in dB, so heights and values are scaled by value / 72
		/// against the drag panel's ActualHeight.
		/// </summary>
		const double plotRangeDb = 72.0;

		/// <summary>
		/// Visual parent, kept so its SizeChanged handler can be removed again; stays null while
		/// the parent is not a DragPanel.
		/// </summary>
		DragPanel containingDragPanel;
		readonly LocationThumbManipulator staticFreqMarker;
		readonly LocationThumbManipulator staticGainMarkerThumbManipulator;
		readonly LocationThumbManipulator gainRangeMarkerThumbManipulator;
		DynamicEQBandEQViewModel eqViewModel;
		FrameworkElement staticGainMarkerVisual;
		FrameworkElement gainRangeMarkerVisual;

		/// <summary>
		/// Pixel offset of the gain range marker, written only by UpdatePath.
		/// </summary>
		public static readonly DependencyProperty GainRangeMarkerPositionProperty = DependencyProperty.Register(nameof(GainRangeMarkerPosition), typeof(double), typeof(DynamicEQBandEQController), new PropertyMetadata(0.0));

		public double GainRangeMarkerPosition
		{
			get { return (double)GetValue(GainRangeMarkerPositionProperty); }
			set { SetValue(GainRangeMarkerPositionProperty, value); }
		}

		public static readonly DependencyProperty StaticGainMarkerIsPressedProperty = DependencyProperty.Register(nameof(StaticGainMarkerIsPressed), typeof(bool), typeof(DynamicEQBandEQController), new PropertyMetadata(false));

		public bool StaticGainMarkerIsPressed
		{
			get { return (bool)GetValue(StaticGainMarkerIsPressedProperty); }
			set { SetValue(StaticGainMarkerIsPressedProperty, value); }
		}

		public static readonly DependencyProperty GainRangeMarkerIsPressedProperty = DependencyProperty.Register(nameof(GainRangeMarkerIsPressed), typeof(bool), typeof(DynamicEQBandEQController), new PropertyMetadata(false));

		public bool GainRangeMarkerIsPressed
		{
			get { return (bool)GetValue(GainRangeMarkerIsPressedProperty); }
			set { SetValue(GainRangeMarkerIsPressedProperty, value); }
		}

		/// <summary>
		/// Holds [low, high] in dB for the marker being pressed, or null when nothing is pressed or
		/// no EQ view model is set.
		/// </summary>
		public double[] PressedMarkerDbRange { get; private set; }

		/// <summary>
		/// Raised after every recomputation of PressedMarkerDbRange, even when the value did not
		/// change.
		/// </summary>
		public event EventHandler PressedMarkerDbRangeChanged;

		/// <summary>
		/// eqViewModel is still null while the constructor runs, so the _EQ_CHANGED call at its end
		/// only clears bindings; OnLoaded repeats the parent lookup and the view model setup.
		/// </summary>
		public DynamicEQBandEQController()
		{
			InitializeComponent();

			staticFreqMarker = new LocationThumbManipulator
			{
				Orientation = Orientation.Horizontal,
				ThumbEndStopPoint = new Point(0.0, 0.0),
			};

			staticGainMarkerThumbManipulator = new LocationThumbManipulator
			{
				Orientation = Orientation.Vertical,
				ThumbEndStopPoint = new Point(0.0, 0.0),
			};

			// Unlike the other two manipulators, this one has positioning turned off and receives
			// absolute rather than incremental drag deltas.
			gainRangeMarkerThumbManipulator = new LocationThumbManipulator
			{
				Orientation = Orientation.Vertical,
				EnablePositioning = false,
				DragDeltasAreIncremental = false,
			};

			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
			DataContextChanged += OnDataContextChanged;

			ParentDragPanel_SizeChanged();

			_EQ_CHANGED();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The next line subscribes to PART_GainRangeMarker without a null check, so the
			// template must provide that part.
			staticGainMarkerVisual = Template.FindName("PART_StaticGainMarker", this) as FrameworkElement;
			gainRangeMarkerVisual = Template.FindName("PART_GainRangeMarker", this) as FrameworkElement;

			// The marker's height enters UpdatePath's centring offset, so a resize has to
			// reposition it.
			gainRangeMarkerVisual.SizeChanged += OnGainRangeMarkerSizeChanged;

			UpdatePath();
		}

		void OnGainRangeMarkerSizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdatePath();
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			ParentDragPanel_SizeChanged();

			// The manipulators are attached to this thumb only once the control is loaded.
			staticFreqMarker.PlotThumb = this;
			staticGainMarkerThumbManipulator.PlotThumb = this;
			gainRangeMarkerThumbManipulator.PlotThumb = this;

			// A DataContext that is not a DynamicEQBandViewModel yields null, which detaches any
			// current EQ.
			SetEQ((DataContext as DynamicEQBandViewModel)?.EQ);
		}

		void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (containingDragPanel != null)
				containingDragPanel.SizeChanged -= OnDragPanelSizeChanged;
			containingDragPanel = null;

			// SetEQ(null) unsubscribes from the old view model and sends touch-off for all three
			// values.
			SetEQ(null);
		}

		void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Before load the change is ignored; OnLoaded reads the DataContext itself.
			if (!IsLoaded)
				return;

			SetEQ((DataContext as DynamicEQBandViewModel)?.EQ);
		}

		void SetEQ(DynamicEQBandEQViewModel eq)
		{
			// Returns early for the same instance, including null to null, so handlers are never
			// added twice.
			if (eqViewModel == eq)
				return;

			//Remove any existing event subscriptions
			if (eqViewModel != null)
			{
				// The old view model's handlers are removed before the field is replaced, so it no
				// longer drives this control.
				eqViewModel.GainRange.RealValueViewModel.Value.MinimumChanged -= OnGainRangeMinChanged;
				eqViewModel.GainRange.RealValueViewModel.Value.MaximumChanged -= OnGainRangeMaxChanged;
				eqViewModel.GainRange.RealValueViewModel.Value.InputValueChanged -= OnGainRangeValueChanged;

				eqViewModel.StaticGain.RealValueViewModel.Value.MinimumChanged -= OnStaticGainMinChanged;
				eqViewModel.StaticGain.RealValueViewModel.Value.MaximumChanged -= OnStaticGainMaxChanged;
				eqViewModel.StaticGain.RealValueViewModel.Value.InputValueChanged -= OnStaticGainValueChanged;

				//Send a touch off message on any controls that were left in the pressed state before unloading.
				TouchOffAllBands();
			}

			eqViewModel = eq;

			if (eqViewModel != null)
			{
				//Add any new event subscriptions
				eqViewModel.GainRange.RealValueViewModel.Value.MinimumChanged += OnGainRangeMinChanged;
				eqViewModel.GainRange.RealValueViewModel.Value.MaximumChanged += OnGainRangeMaxChanged;
				eqViewModel.GainRange.RealValueViewModel.Value.InputValueChanged += OnGainRangeValueChanged;

				eqViewModel.StaticGain.RealValueViewModel.Value.MinimumChanged += OnStaticGainMinChanged;
				eqViewModel.StaticGain.RealValueViewModel.Value.MaximumChanged += OnStaticGainMaxChanged;
				eqViewModel.StaticGain.RealValueViewModel.Value.InputValueChanged += OnStaticGainValueChanged;
			}

			_EQ_CHANGED();
		}

		/// <summary>
		/// Min/max changes alter a dB span, so only the travel margins need recomputing.
		/// </summary>
		void OnGainRangeMinChanged(object sender, EventArgs e)
		{
			ParentDragPanel_PropertyChanged();
		}
		void OnGainRangeMaxChanged(object sender, EventArgs e)
		{
			ParentDragPanel_PropertyChanged();
		}
		void OnGainRangeValueChanged(object sender, EventArgs e)
		{
			UpdatePath();
		}
		void OnStaticGainMinChanged(object sender, EventArgs e)
		{
			ParentDragPanel_PropertyChanged();
		}
		void OnStaticGainMaxChanged(object sender, EventArgs e)
		{
			ParentDragPanel_PropertyChanged();
		}
		/// <summary>
		/// The pressed gain range interval is offset by the static gain value, so a static gain
		/// change republishes it.
		/// </summary>
		void OnStaticGainValueChanged(object sender, EventArgs e)
		{
			PressedMarkerDbRange_PropertyChanged();
		}

		/// <summary>
		/// Each binding reads ControlPosition for the manipulator value, and the two gain
		/// manipulators are enabled from their select LED state.
		/// </summary>
		void _EQ_CHANGED()
		{
			//Update the bindings between the EQ viewmodel (which handles the values for the frequency, boost/cut range and static gain)
			//and the plot marker manipulators.
			var eq = eqViewModel;
			if (eq == null)
			{
				BindingOperations.ClearBinding(staticFreqMarker, DragPanelValueManipulator.ValueProperty);
				BindingOperations.ClearBinding(staticGainMarkerThumbManipulator, DragPanelValueManipulator.ValueProperty);
				BindingOperations.ClearBinding(staticGainMarkerThumbManipulator, IsEnabledProperty);
				BindingOperations.ClearBinding(gainRangeMarkerThumbManipulator, DragPanelValueManipulator.ValueProperty);
				BindingOperations.ClearBinding(gainRangeMarkerThumbManipulator, IsEnabledProperty);
			}
			else
			{
				staticFreqMarker.SetBinding(DragPanelValueManipulator.ValueProperty, new Binding
				{
					Source = eq,
					Path = new PropertyPath("Freq.RealValueViewModel.Value.ControlPosition"),
				});

				staticGainMarkerThumbManipulator.SetBinding(DragPanelValueManipulator.ValueProperty, new Binding
				{
					Source = eq,
					Path = new PropertyPath("StaticGain.RealValueViewModel.Value.ControlPosition"),
				});

				staticGainMarkerThumbManipulator.SetBinding(IsEnabledProperty, new Binding
				{
					Source = eq,
					Path = new PropertyPath("StaticGain.SelectViewModel.BoolLedState"),
				});

				gainRangeMarkerThumbManipulator.SetBinding(DragPanelValueManipulator.ValueProperty, new Binding
				{
					Source = eq,
					Path = new PropertyPath("GainRange.RealValueViewModel.Value.ControlPosition"),
				});

				gainRangeMarkerThumbManipulator.SetBinding(IsEnabledProperty, new Binding
				{
					Source = eq,
					Path = new PropertyPath("GainRange.SelectViewModel.BoolLedState"),
				});

				UpdatePath();
			}
		}

		/// <summary>
		/// Finds the visual parent again and moves the SizeChanged subscription to it, then
		/// refreshes margins and marker offset.
		/// </summary>
		void ParentDragPanel_SizeChanged()
		{
			if (containingDragPanel != null)
				containingDragPanel.SizeChanged -= OnDragPanelSizeChanged;

			containingDragPanel = VisualTreeHelper.GetParent(this) as DragPanel;

			if (containingDragPanel != null)
			{
				containingDragPanel.SizeChanged += OnDragPanelSizeChanged;
				ParentDragPanel_PropertyChanged();
				UpdatePath();
			}
		}

		void OnDragPanelSizeChanged(object sender, SizeChangedEventArgs args)
		{
			ParentDragPanel_PropertyChanged();
			UpdatePath();
		}

		/// <summary>
		/// Returns 0 without an EQ view model, which makes ParentDragPanel_PropertyChanged set
		/// margins of half the panel height.
		/// </summary>
		double GetStaticGainRange()
		{
			var eq = eqViewModel;
			if (eq == null)
				return 0;

			return (eq.StaticGain.RealValueViewModel.Value.Maximum - eq.StaticGain.RealValueViewModel.Value.Minimum);
		}

		double GetGainRange()
		{
			var eq = eqViewModel;
			if (eq == null)
				return 0;

			return (eq.GainRange.RealValueViewModel.Value.Maximum - eq.GainRange.RealValueViewModel.Value.Minimum);
		}

		void ParentDragPanel_PropertyChanged()
		{
			var dragPanel = containingDragPanel;
			if (dragPanel == null)
				return;

			// Equal top and bottom margins leave travel for only the slice of the 72 dB plot that
			// the range covers, e.g. height 288 and a 36 dB range gives 0.5*288*(1-36/72) = 72 px
			// each side, leaving 144 px; a 72 dB range gives zero margin.
			var marginAdjustment = (0.5 * dragPanel.ActualHeight) * (1.0 - (GetStaticGainRange() / plotRangeDb));
			staticGainMarkerThumbManipulator.TopTravelMargin = marginAdjustment;
			staticGainMarkerThumbManipulator.BottomTravelMargin = marginAdjustment;

			marginAdjustment = (0.5 * dragPanel.ActualHeight) * (1.0 - (GetGainRange() / plotRangeDb));
			gainRangeMarkerThumbManipulator.TopTravelMargin = marginAdjustment;
			gainRangeMarkerThumbManipulator.BottomTravelMargin = marginAdjustment;
		}

		void UpdatePath()
		{
			var eq = eqViewModel;
			var dragPanel = containingDragPanel;
			var gainRangeMarker = gainRangeMarkerVisual;
			if ((eq != null) && (dragPanel != null) && (gainRangeMarker != null))
			{
				var gainRangeMarkerInputValue = eq.GainRange.RealValueViewModel.Value.InputValue;
				var gainRangeMarkerActualHeight = gainRangeMarker.ActualHeight;
				// Scales the dB input value to pixels and subtracts half the marker height so the
				// marker is centred on the value, e.g. height 288, value 12 dB, marker 10 px gives
				// 288*12/72 - 5 = 43.
				GainRangeMarkerPosition = ((dragPanel.ActualHeight * gainRangeMarkerInputValue) / plotRangeDb) - (gainRangeMarkerActualHeight * 0.5);
			}
		}

		void PressedMarkerDbRange_PropertyChanged()
		{
			var eq = eqViewModel;

			if (eq == null)
				PressedMarkerDbRange = null;
			else
			{
				// The gain range check comes first, so it wins if both flags are set; its interval
				// is the static gain value plus the gain range min and max, e.g. static gain 6 and
				// range -12..12 gives [-6, 18].
				if (GainRangeMarkerIsPressed)
					PressedMarkerDbRange = new[]
					{
						eq.StaticGain.RealValueViewModel.Value.InputValue + eq.GainRange.RealValueViewModel.Value.Minimum,
						eq.StaticGain.RealValueViewModel.Value.InputValue + eq.GainRange.RealValueViewModel.Value.Maximum
					};
				else if (StaticGainMarkerIsPressed)
					PressedMarkerDbRange = new[]
					{
						eq.StaticGain.RealValueViewModel.Value.Minimum,
						eq.StaticGain.RealValueViewModel.Value.Maximum
					};
				else
					PressedMarkerDbRange = null;
			}

			PressedMarkerDbRangeChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Sends touch-off for all three values whichever marker was pressed.
		/// </summary>
		void TouchOffAllBands()
		{
			var eq = eqViewModel;

			if (eq != null)
			{
				eq.Freq.RealValueViewModel.SendTouchOff();
				eq.GainRange.RealValueViewModel.SendTouchOff();
				eq.StaticGain.RealValueViewModel.SendTouchOff();
			}
		}

		void TouchOnBands(Point mouseOrTouchPoint)
		{
			var eq = eqViewModel;
			var gainRangeMarker = gainRangeMarkerVisual;
			var staticGainMarker = staticGainMarkerVisual;

			//Figure out if we should drag the gain range or static gain markers
			if (gainRangeMarker != null && gainRangeMarker.GetBoundingRectInParentVisual().Contains(mouseOrTouchPoint))
			{
				if (eq != null)
				{
					eq.GainRange.SelectViewModel.SendPress();
					// Frequency gets touch-on together with the pressed gain value.
					eq.Freq.RealValueViewModel.SendTouchOn();
					eq.GainRange.RealValueViewModel.SendTouchOn();
				}

				GainRangeMarkerIsPressed = true;
				StaticGainMarkerIsPressed = false;
			}
			else if (staticGainMarker != null && staticGainMarker.GetBoundingRectInParentVisual().Contains(mouseOrTouchPoint))
			{
				if (eq != null)
				{
					eq.StaticGain.SelectViewModel.SendPress();
					eq.Freq.RealValueViewModel.SendTouchOn();
					eq.StaticGain.RealValueViewModel.SendTouchOn();
				}

				StaticGainMarkerIsPressed = true;
				GainRangeMarkerIsPressed = false;
			}

			PressedMarkerDbRange_PropertyChanged();
		}

		void TouchOffBandsAndClearPressedState()
		{
			TouchOffAllBands();
			StaticGainMarkerIsPressed = false;
			GainRangeMarkerIsPressed = false;
			PressedMarkerDbRange_PropertyChanged();
		}

		#region Pointer event handling

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// Mouse and touch share TouchOnBands, with the point taken relative to this control.
			TouchOnBands(e.MouseDevice.GetPosition(this));
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			// Release always touches off every value and clears both flags, whatever was pressed.
			TouchOffBandsAndClearPressedState();
		}

		protected override void OnTouchDown(TouchEventArgs e)
		{
			base.OnTouchDown(e);
			TouchOnBands(e.TouchDevice.GetTouchPoint(this).Position);
		}

		protected override void OnTouchUp(TouchEventArgs e)
		{
			base.OnTouchUp(e);
			TouchOffBandsAndClearPressedState();
		}
		#endregion Pointer event handling

		/// <summary>
		/// Merges this control's own bounds with both marker rectangles and maps the result into
		/// the parent's coordinates, so markers that stick out of the control still count; a
		/// missing marker adds an empty rect at the origin, and a parent that is not a Visual gives
		/// an empty Rect.
		/// </summary>
		public Rect GetBoundingRectInParentVisual()
		{
			var parent = Parent as Visual;
			if (parent == null)
				return new Rect();

			var transformToAncestor = TransformToAncestor(parent);
			var rect1 = staticGainMarkerVisual?.GetBoundingRectInParentVisual() ?? new Rect(0, 0, 0, 0);
			var rect2 = gainRangeMarkerVisual?.GetBoundingRectInParentVisual() ?? new Rect(0, 0, 0, 0);
			var topLeft = transformToAncestor.Transform(new Point(Math.Min(Math.Min(rect1.Left, rect2.Left), 0), Math.Min(Math.Min(rect1.Top, rect2.Top), 0)));
			var bottomRight = transformToAncestor.Transform(new Point(Math.Max(Math.Max(rect1.Right, rect2.Right), ActualWidth), Math.Max(Math.Max(rect1.Bottom, rect2.Bottom), ActualHeight)));

			return new Rect(topLeft, bottomRight);
		}

		/// <summary>
		/// Only sibling DynamicEQBandEQController instances other than this one are considered,
		/// matched by overlap of the merged bounds; a parent that is not a Panel gives an empty
		/// sequence.
		/// </summary>
		protected override IEnumerable<PlotThumb> GetAllIntersectingInParentPanel()
		{
			var parent = Parent as Panel;

			if (parent == null)
				return Enumerable.Empty<DynamicEQBandEQController>();

			var ourBoundingRect = GetBoundingRectInParentVisual();
			return parent.Children.OfType<DynamicEQBandEQController>()
				.Where(child => child != this)
				.Where(child => ourBoundingRect.IntersectsWith(child.GetBoundingRectInParentVisual()));
		}
	}
}

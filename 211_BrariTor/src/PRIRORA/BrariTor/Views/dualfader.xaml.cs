/*
 * Positions the two thumbs of a fader around a WPF Slider and turns drags on them into new values.
 * Value and size changes of the slider feed UpdatePositionOfNodes. It derives a repeater width and
 * a right thumb margin from the value and stores them in two dependency properties. Touch drags on
 * either thumb, mouse drags on the right thumb and two-finger pinches record a start value and
 * position, then pass a pixel delta to HandleValueSet. HandleValueSet scales that delta to the
 * slider range and writes the result to the view model rather than to the slider.
 */
namespace PRIRORA.BrariTor.Views
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using PRIRORA.WpfCustomControls;
	using UIFramework.Assigner;

	/// <summary>
	/// Interaction logic for DualFader.xaml
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="WPF controls neccessarily couple many system classes")]
	public partial class DualFader
	{
		/// <summary>
		/// Touch device id of the current drag; both thumbs' touch-down handlers set it, so only
		/// the most recently pressed finger moves the value.
		/// </summary>
		int rightManipulatorId = -1;
		Slider realSlider;
		Track rangedFader;
		double rightStartValue;
		double rightStartXPos;
		double leftStartXPos;
		bool isRightMouseDrag = false;

		/// <summary>
		/// Horizontal distance between the first two manipulators when a manipulation started; the
		/// pinch delta is measured against it.
		/// </summary>
		double orgDistanceBetweenThumbs;

		#region Dependency Properties
		// Using a DependencyProperty as the backing store for RepeaterWidth.  This enables animation, styling, binding, etc...
		internal static readonly DependencyProperty RepeaterWidthProperty = DependencyProperty.Register("RepeaterWidth", typeof(double), typeof(DualFader), new UIPropertyMetadata(0.0));

		// Using a DependencyProperty as the backing store for RightThumbMargin.  This enables animation, styling, binding, etc...
		internal static readonly DependencyProperty RightThumbMarginProperty = DependencyProperty.Register("RightThumbMargin", typeof(Thickness), typeof(DualFader));
		#endregion
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DualFader"/> class.
		/// </summary>
		public DualFader()
		{
			this.InitializeComponent();
		}

		
		private void ActualSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.UpdatePositionOfNodes(sender);
		}

		private void ActualSlider_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.UpdatePositionOfNodes(sender);
		}

		private void UpdatePositionOfNodes(object childHandler)
		{
			// realSlider is only assigned here, so the input handlers below need a value or size
			// change to have happened first.
			this.realSlider = childHandler as Slider;

			if (this.rangedFader == null)
			{
				// The track is looked up once from the slider template and reused; HandleValueSet
				// relies on its width.
				this.rangedFader = (Track)this.realSlider.Template.FindName("PART_Track", this.realSlider);
			}

			// The distance from the range midpoint is scaled to half the control width less 17.5;
			// Min 0, Max 100, Value 75 and ActualWidth 235 give 25 * 100 / 50 = 50.
			double leftThumbOffset = Math.Abs(this.realSlider.Value - ((this.realSlider.Maximum + this.realSlider.Minimum) / 2))  ;
			leftThumbOffset = leftThumbOffset * ((this.ActualWidth / 2) - 17.5) / ((this.realSlider.Maximum - this.realSlider.Minimum) / 2);

			// The raw value is scaled over the full width less 35; the same numbers give 75 * 200
			// / 100 = 150.
			double rightThumbOffset = Math.Abs(this.realSlider.Value) * (this.ActualWidth - 35) / (this.realSlider.Maximum - this.realSlider.Minimum);

			// This is only reachable when ActualWidth is below 35, which makes the scale factor
			// negative.
			if (leftThumbOffset < 0) leftThumbOffset = 0;

			this.SetValue(RepeaterWidthProperty, leftThumbOffset);
			this.SetValue(RightThumbMarginProperty, new Thickness(0, 0, rightThumbOffset, 0));
		}

		#region Touch and mouse support
		private void m_leftThumb_TouchDown(object sender, TouchEventArgs e)
		{
			this.leftStartXPos = e.GetTouchPoint(this.realSlider).Position.X;
			this.rightManipulatorId = e.TouchDevice.Id;
			this.rightStartValue = this.realSlider.Value;
			((Thumb)sender).CaptureTouch(e.TouchDevice);
			e.Handled = true;
		}

		private void m_leftThumb_TouchMove(object sender, TouchEventArgs e)
		{
			if (e.TouchDevice.Id == this.rightManipulatorId)
			{
				// Moving right gives the left thumb a positive delta, while the right thumb
				// handlers reverse the sign.
				double delta = e.GetTouchPoint(this.realSlider).Position.X - this.leftStartXPos;
				this.HandleValueSet(delta);
				e.Handled = true;
			}
		}

		private void m_leftThumb_TouchUp(object sender, TouchEventArgs e)
		{
			((Thumb)sender).ReleaseAllTouchCaptures();
		}

		private void m_rightThumb_TouchDown(object sender, TouchEventArgs e)
		{
			this.rightStartXPos = e.GetTouchPoint(this.realSlider).Position.X;
            this.rightManipulatorId = e.TouchDevice.Id;
			this.rightStartValue = this.realSlider.Value;
            ((Thumb)sender).CaptureTouch(e.TouchDevice);
            e.Handled = true;
		}

		private void m_rightThumb_TouchMove(object sender, TouchEventArgs e)
		{
			if (e.TouchDevice.Id == this.rightManipulatorId)
			{
				double delta = this.rightStartXPos - e.GetTouchPoint(this.realSlider).Position.X;
				this.HandleValueSet(delta);
				e.Handled = true;
			}
		}

		private void m_rightThumb_TouchUp(object sender, TouchEventArgs e)
		{
            ((Thumb)sender).ReleaseAllTouchCaptures();
		}

		private void m_rightThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.rightStartXPos = e.GetPosition(this.realSlider).X;
			this.isRightMouseDrag = true;
			this.rightStartValue = this.realSlider.Value;
			Mouse.Capture((Thumb)sender);
		}

		private void m_rightThumb_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.isRightMouseDrag)
			{
				double delta = this.rightStartXPos - e.GetPosition(this.realSlider).X;
				this.HandleValueSet(delta);
			}
		}

		private void m_rightThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.isRightMouseDrag = false;
			Mouse.Capture(null); // Release the mouse capture
		}
		#endregion

		private void OnManipulationStarting(object sender, ManipulationStartingEventArgs e)
		{
			// With single touch disabled, one finger does not start a manipulation, so one-finger
			// drags go only through the thumb touch handlers.
			e.IsSingleTouchEnabled = false;
		}

		private void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			this.rightStartValue = this.realSlider.Value;

			if (e.Manipulators.Count() >= 2)
			{
				this.realSlider.Focus();
				this.orgDistanceBetweenThumbs = Math.Abs(e.Manipulators.ElementAt(0).GetPosition(this.realSlider).X - e.Manipulators.ElementAt(1).GetPosition(this.realSlider).X);
			}
		}

		private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			if (e.Manipulators.Count() >= 2)
			{
				// Pinching closer gives a positive delta; when the start value lies above the
				// midpoint, the sign is flipped.
				double delta = this.orgDistanceBetweenThumbs - Math.Abs(e.Manipulators.ElementAt(0).GetPosition(this.realSlider).X - e.Manipulators.ElementAt(1).GetPosition(this.realSlider).X);

				if (this.rightStartValue > ((this.realSlider.Maximum + this.realSlider.Minimum) / 2))
				{
					delta = -delta;
				}

				this.HandleValueSet(delta);
			}
		}

		private void HandleValueSet(double delta)
		{
			var vm = this.DataContext as SelectableRealAssignerControlData;

			// Without this view model type as DataContext, drags change nothing.
			if (vm == null)
			{
				return;
			}

			// Pixels become value units over the track width less 35; with a range of 100 and a
			// 235-wide track, a 20-pixel delta adds 10 to the start value.
			double newValue = this.rightStartValue + ((this.realSlider.Maximum - this.realSlider.Minimum) * delta / (this.rangedFader.ActualWidth - 35));

			vm.RealValueViewModel.Value.ControlPosition = newValue;
		}
	}
}

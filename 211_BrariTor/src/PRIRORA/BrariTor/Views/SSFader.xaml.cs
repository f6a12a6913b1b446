/*
 * Fader view that wraps a SelectableSlider taken from its template. Touch drags on the slider
 * become value changes scaled to the track length. Each value or size change recomputes two
 * repeater heights that measure how far the value sits above or below the range midpoint.
 * ThumbSize sets the thumb size and insets the track background by half the thumb at each end. It
 * can only take effect after both this template and the slider's own template are applied. The
 * control law and its change event come from the view model's Value.
 */
namespace PRIRORA.BrariTor.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using GUIFramework.Assigner;
    using WpfCustomControls;
    using GUIUtils;
    using NetworkTypes;
    using UIFramework.Assigner;
    using PRIRORA.DisplayUtils;
    using PRIRORA.DisplayUtils.Laws;

    public partial class SSFader : AssignerControlView, IFaderControl
    {
        /// <summary>
        /// Track part of the slider, looked up on the first touch move and kept for later moves.
        /// </summary>
        FrameworkElement lineList;
        /// <summary>
        /// Last position of the touch that owns the drag; null means no drag is in progress.
        /// </summary>
        TouchPoint touchPoint;
        SelectableSlider sliderContainer;
        RealAssignerControlViewModel ssFaderAssignerControlViewModel;
        public SSFader()
        {
            // The view model starts with its output marked as not valid.
            this.ssFaderAssignerControlViewModel = new RealAssignerControlViewModel() { OutputValid = OutputValidity.NotValid };
            this.DataContext = ssFaderAssignerControlViewModel;
            InitializeComponent();
        }

        public static readonly DependencyProperty SliderOrientationProperty =
           DependencyProperty.Register("SliderOrientation", typeof(Orientation), typeof(SSFader), new PropertyMetadata(Orientation.Vertical));

        /// <summary>
        /// Changing ThumbSize resizes the thumb immediately when the slider is already known; the
        /// default is 42.
        /// </summary>
        public static readonly DependencyProperty ThumbSizeProperty =
            DependencyProperty.Register("ThumbSize", typeof(double), typeof(SSFader), new PropertyMetadata(Convert.ToDouble(42.0), OnThumbSizePropertyChanged));

        /// <summary>
        /// Written only by RepositionIcon, one of the pair always being zero.
        /// </summary>
        internal static readonly DependencyProperty TopRepeaterHeightProperty =
           DependencyProperty.Register("TopRepeaterHeight", typeof(double), typeof(SSFader), new UIPropertyMetadata(0.0));

        internal static readonly DependencyProperty BottomRepeaterHeightProperty =
          DependencyProperty.Register("BottomRepeaterHeight", typeof(double), typeof(SSFader), new UIPropertyMetadata(0.0));




        public Orientation SliderOrientation
        {
            get { return (Orientation)GetValue(SliderOrientationProperty); }
            set { SetValue(SliderOrientationProperty, value); }
        }

        private static void OnThumbSizePropertyChanged(object source, DependencyPropertyChangedEventArgs e)
        {
            (source as SSFader).UpdateThumbSize();
        }

        public double ThumbSize
        {
            get { return (double)GetValue(ThumbSizeProperty); }
            set { SetValue(ThumbSizeProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain an element named ActualSlider, or the subscription on the
            // next line fails.
            sliderContainer = (SelectableSlider)this.Template.FindName("ActualSlider", this);
            // Thumb sizing waits for the slider's own template, because SliderThumb and
            // TrackBackground exist only after it.
            sliderContainer.TemplateApplied += new RoutedEventHandler(slider_TemplateApplied);

        }

        private void slider_TemplateApplied(object sender, RoutedEventArgs e)
        {
            UpdateThumbSize();
        }

        private void UpdateThumbSize()
        {
            // This does nothing until OnApplyTemplate has run, so a ThumbSize set earlier is
            // applied later through slider_TemplateApplied. For example, a ThumbSize of 42 gives
            // 21-pixel margins at both ends along the slider's axis.
            if (sliderContainer != null)
            {
                sliderContainer.SliderThumb.Width = sliderContainer.SliderThumb.Height = this.ThumbSize;
                Border trackBackground = (Border)sliderContainer.Template.FindName("TrackBackground", sliderContainer);
                trackBackground.Margin = (SliderOrientation == Orientation.Vertical) ? new Thickness(0, (ThumbSize / 2), 0, (ThumbSize / 2)) : new Thickness((ThumbSize / 2), 0, (ThumbSize / 2), 0);
            }
        }

        private void ActualSlider_TouchDown(object sender, TouchEventArgs e)
        {
            if (Fader.GenerateValueChangesFromTouch == false) return;
            // Only the first touch is captured; further touches are ignored until it lifts.
            if (touchPoint == null)
            {
                Slider sl = sender as Slider;
                this.touchPoint = e.GetTouchPoint(sl);
                sl.CaptureTouch(e.TouchDevice);
                e.Handled = true;
            }
        }

        private void ActualSlider_TouchMove(object sender, TouchEventArgs e)
        {
            if (Fader.GenerateValueChangesFromTouch == false) return;
            // Moves from any touch device other than the one that started the drag are ignored.
            if (touchPoint != null && e.TouchDevice.Id == touchPoint.TouchDevice.Id)
            {
                Slider sl = sender as Slider;
                TouchPoint currntPoint = e.GetTouchPoint(sl);
                double difference;
                if (SliderOrientation == Orientation.Vertical)
                {
                    difference = currntPoint.Position.Y - touchPoint.Position.Y;
                }
                else
                {
                    // The signs are chosen so that moving down or left lowers the value, and
                    // moving up or right raises it.
                    difference = touchPoint.Position.X - currntPoint.Position.X;
                }

                if (lineList == null)
                {
                    lineList = (FrameworkElement)sl.Template.FindName("PART_Track", sl);
                }
                double actVal;
                if (SliderOrientation == Orientation.Vertical)
                {
                    // This scales pixels to value units. With a range of 0 to 100 and a track 200
                    // pixels high, dragging 20 pixels down lowers the value by 10.
                    actVal = sl.Value - ((sl.Maximum - sl.Minimum) * difference / lineList.ActualHeight);
                }
                else
                {
                    actVal = sl.Value - ((sl.Maximum - sl.Minimum) * difference / lineList.ActualWidth);
                }
                // The result is clamped to the slider's range so that dragging past the track end
                // stops at Minimum or Maximum.
                if (actVal < sl.Minimum)
                {
                    actVal = sl.Minimum;
                }
                else if (actVal > sl.Maximum)
                {
                    actVal = sl.Maximum;
                }
                sl.Value = actVal;
                // Storing the current point makes each move incremental rather than measured from
                // where the touch began.
                this.touchPoint = currntPoint;
                e.Handled = true;
            }
        }

        private void ActualSlider_TouchUp(object sender, TouchEventArgs e)
        {
            if (Fader.GenerateValueChangesFromTouch == false) return;
            if (touchPoint != null && e.TouchDevice.Id == touchPoint.TouchDevice.Id)
            {
                (sender as Slider).ReleaseTouchCapture(e.TouchDevice);
                this.touchPoint = null;
                e.Handled = true;
            }
        }


        private void ActualSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            RepositionIcon(sender);
        }

        private void ActualSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RepositionIcon(sender);
        }

        private void RepositionIcon(object sender)
        {
            Slider sl = sender as Slider;
            // The midpoint is the centre of the range between Minimum and Maximum.
            double deltaValue = Math.Abs(sl.Value - (sl.Maximum + sl.Minimum) / 2);
            // This maps the distance from the midpoint onto half the control height less 17.5.
            // With a range of 0 to 100, a value of 75 and an ActualHeight of 235, the distance is
            // 25, and 25 × (117.5 − 17.5) / 50 gives 50.
            deltaValue = deltaValue * ((this.ActualHeight / 2) - 17.5) / ((sl.Maximum - sl.Minimum) / 2);

            // A value exactly at the midpoint takes the else branch with a distance of 0, so both
            // heights become zero.
            if (sl.Value > (sl.Maximum + sl.Minimum) / 2)
            {
                this.SetValue(TopRepeaterHeightProperty, deltaValue);
                this.SetValue(BottomRepeaterHeightProperty, 0.0);
            }
            else
            {
                this.SetValue(TopRepeaterHeightProperty, 0.0);
                this.SetValue(BottomRepeaterHeightProperty, deltaValue);
            }

        }

        private void Thumb_TouchDown(object sender, TouchEventArgs e)
        {
        }

        public ILaw GetControlLaw()
        {
            // The law is read from whatever Value the view model currently holds.
            return ssFaderAssignerControlViewModel?.Value.Law;
        }

    public event EventHandler ControlLawChanged
    {
      // Handlers attach to the Value instance that exists at subscription time; removal must
      // happen while that same instance is still in place.
      add { ssFaderAssignerControlViewModel.Value.LawChanged += value; }
      remove { ssFaderAssignerControlViewModel.Value.LawChanged -= value; }
    }
  }
}

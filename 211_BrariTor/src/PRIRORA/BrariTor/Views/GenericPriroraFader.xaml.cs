/*
 * Runs a fader view around a SelectableSlider taken from its template. It sizes that slider's
 * thumb and track background, turns touch drags into slider value changes, and sets two repeater
 * height properties from the value's distance to the middle of the range. OnApplyTemplate only
 * finds the slider and subscribes to its TemplateApplied. The thumb is sized once that event
 * fires, because the thumb and track background exist only after the inner template is applied.
 * Touch handling keeps one captured touch in _touchStart from down through move to up, and only
 * while Fader.GenerateValueChangesFromTouch is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.GUIUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for RegularFader.xaml
    /// </summary>
    public partial class RegularFader : AssignerControlView, IFaderControl
    {
        #region Members

        /// <summary>
        /// Stays null until OnApplyTemplate runs, and UpdateThumbSize does nothing while it is
        /// null.
        /// </summary>
        private SelectableSlider _slider;
        /// <summary>
        /// Looked up on the first touch move and then reused; its actual size converts pixel drags
        /// into value steps.
        /// </summary>
        private FrameworkElement _track;
        /// <summary>
        /// The last touch point of the current drag, or null when no drag is in progress. It is
        /// replaced on every move, so each move measures only the distance since the previous one.
        /// </summary>
        private TouchPoint _touchStart;

        #endregion

        #region Viewmodel

        private readonly RealAssignerControlViewModel _viewModel;

        #endregion

        public RegularFader()
        {
            _viewModel = new RealAssignerControlViewModel();
            DataContext = _viewModel;

            InitializeComponent();
        }

        #region Dependency Properties

        #region Slider Orientation

        /// <summary>
        /// DependencyProperty for the Orientation of the slider.
        /// </summary>
        public static readonly DependencyProperty SliderOrientationProperty =
            DependencyProperty.Register("SliderOrientation", typeof(Orientation), typeof(RegularFader),
            new PropertyMetadata(Orientation.Vertical));

        /// <summary>
        /// Gets or sets the Orientation of the slider.
        /// </summary>
        public Orientation SliderOrientation
        {
            get { return (Orientation)GetValue(SliderOrientationProperty); }
            set { SetValue(SliderOrientationProperty, value); }
        }

        #endregion

        #region Thumb Size

        /// <summary>
        /// DependencyProperty for the thumb size of the slider.
        /// </summary>
        public static readonly DependencyProperty ThumbSizeProperty =
            DependencyProperty.Register("ThumbSize", typeof(double), typeof(RegularFader),
            new PropertyMetadata(42.0, OnThumbSizePropertyChanged));

        /// <summary>
        /// A change made before the slider exists is dropped by the null check, and
        /// Slider_TemplateApplied applies the current ThumbSize later.
        /// </summary>
        private static void OnThumbSizePropertyChanged(object source, DependencyPropertyChangedEventArgs e)
        {
            ((RegularFader)source).UpdateThumbSize();
        }

        /// <summary>
        /// Gets or sets the thumb size of the slider.
        /// </summary>
        public double ThumbSize
        {
            get { return (double)GetValue(ThumbSizeProperty); }
            set { SetValue(ThumbSizeProperty, value); }
        }

        #endregion

        #region Repeaters

        /// <summary>
        /// DependencyProperty for the TopRepeater Height of the slider.
        /// </summary>
        internal static readonly DependencyProperty TopRepeaterHeightProperty =
            DependencyProperty.Register("TopRepeaterHeight", typeof(double), typeof(RegularFader),
            new UIPropertyMetadata(0.0));

        /// <summary>
        /// DependencyProperty for the BottomRepeater Height of the slider.
        /// </summary>
        internal static readonly DependencyProperty BottomRepeaterHeightProperty =
            DependencyProperty.Register("BottomRepeaterHeight", typeof(double), typeof(RegularFader),
            new UIPropertyMetadata(0.0));

        #endregion

        #endregion

        #region Template

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must hold an element named ActualSlider of type SelectableSlider for
            // the cast and the next line to succeed.
            _slider = (SelectableSlider)Template.FindName("ActualSlider", this);
            _slider.TemplateApplied += Slider_TemplateApplied;
        }

        private void Slider_TemplateApplied(object sender, RoutedEventArgs e)
        {
            UpdateThumbSize();
        }

        private void UpdateThumbSize()
        {
            if (_slider == null)
                return;

            // The thumb is kept square, so ThumbSize sets both sides.
            _slider.SliderThumb.Width = _slider.SliderThumb.Height = ThumbSize;

            // The background is inset by half the thumb on both ends of the slide axis, so it runs
            // between the thumb's centre positions; a ThumbSize of 42 gives 21 at each end.
            var thumbBackground = (Border)_slider.Template.FindName("TrackBackground", _slider);
            thumbBackground.Margin = SliderOrientation == Orientation.Vertical
                ? new Thickness(0, ThumbSize / 2.0, 0, ThumbSize / 2.0)
                : new Thickness(ThumbSize / 2.0, 0, ThumbSize / 2.0, 0);
        }

        #endregion

        #region Touch Handling

        private void ActualSlider_TouchDown(object sender, TouchEventArgs e)
        {
            if (!Fader.GenerateValueChangesFromTouch)
                return;

            // While one touch is being tracked, any other touch down is ignored.
            if (_touchStart != null) return;

            var slider = sender as Slider;
            _touchStart = e.GetTouchPoint(slider);
            // Capturing the device keeps move and up events coming to this slider even after the
            // finger leaves it.
            slider.CaptureTouch(e.TouchDevice);
            e.Handled = true;
        }

        private void ActualSlider_TouchMove(object sender, TouchEventArgs e)
        {
            if (!Fader.GenerateValueChangesFromTouch)
                return;

            // Only moves from the device that started the drag change the value.
            if (_touchStart == null || e.TouchDevice.Id != _touchStart.TouchDevice.Id) return;

            var slider = sender as Slider;
            var touchEnd = e.GetTouchPoint(slider);

            double delta;
            if (SliderOrientation == Orientation.Vertical)
            {
                // Screen Y grows downward, so dragging down gives a positive delta, which lowers
                // the value below; in the horizontal case the sign is flipped so that dragging
                // right raises the value.
                delta = touchEnd.Position.Y - _touchStart.Position.Y;
            }
            else
            {
                delta = _touchStart.Position.X - touchEnd.Position.X;
            }

            if (_track == null)
                _track = (FrameworkElement)slider.Template.FindName("PART_Track", slider);

            double newValue;
            if (SliderOrientation == Orientation.Vertical)
            {
                // The pixel delta is scaled by value range per track pixel; with range 0 to 100, a
                // track 200 high and a 20 pixel drag down, the value falls by 10.
                newValue = slider.Value - (slider.Maximum - slider.Minimum) * delta / _track.ActualHeight;
            }
            else
            {
                newValue = slider.Value - (slider.Maximum - slider.Minimum) * delta / _track.ActualWidth;
            }

            // Clamped here so the value never leaves the range, however far the finger travels.
            if (newValue < slider.Minimum)
                newValue = slider.Minimum;
            else if (newValue > slider.Maximum)
                newValue = slider.Maximum;

            slider.Value = newValue;
            // The point reached becomes the start of the next move, so each move's delta is
            // incremental.
            _touchStart = touchEnd;
            e.Handled = true;
        }

        private void ActualSlider_TouchUp(object sender, TouchEventArgs e)
        {
            if (!Fader.GenerateValueChangesFromTouch)
                return;

            if (_touchStart == null || e.TouchDevice.Id != _touchStart.TouchDevice.Id) return;

            (sender as Slider).ReleaseTouchCapture(e.TouchDevice);
            // Clearing the start point lets the next touch down begin a new drag.
            _touchStart = null;
            e.Handled = true;
        }

        #endregion

        private void ActualSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateRepeaterHeights(sender);
        }

        private void ActualSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateRepeaterHeights(sender);
        }

        /// <summary>
        /// Maps the value's distance from the range midpoint onto a height up to ActualHeight / 2 -
        /// 17.5, given to the top repeater above the midpoint and to the bottom one otherwise. With
        /// range 0 to 100, value 75 and ActualHeight 235, the distance is 25 and the maximum is
        /// 100, so the top gets 25 * 100 / 50 = 50 and the bottom 0.
        /// </summary>
        private void UpdateRepeaterHeights(object sender)
        {
            var slider = sender as Slider;

            // Distance of the value from the midpoint of the range, the centre between Minimum and
            // Maximum.
            var positionDelta = Math.Abs(slider.Value - ((slider.Maximum + slider.Minimum) / 2.0));

            var maxRepeaterHeight = ActualHeight / 2 - 17.5;
            positionDelta = positionDelta * maxRepeaterHeight / ((slider.Maximum - slider.Minimum) / 2.0);
            
            // A value exactly at the midpoint takes the else branch with a distance of zero, so
            // both heights become 0.
            if (slider.Value > ((slider.Maximum + slider.Minimum) / 2.0))
            {
                SetValue(TopRepeaterHeightProperty, positionDelta);
                SetValue(BottomRepeaterHeightProperty, 0.0);
            }
            else
            {
                SetValue(TopRepeaterHeightProperty, 0.0);
                SetValue(BottomRepeaterHeightProperty, positionDelta);
            }
        }

        private void Thumb_TouchDown(object sender, TouchEventArgs e) { }

        public ILaw GetControlLaw()
        {
            // Reads the Law of the view model's current Value.
            return _viewModel?.Value.Law;
        }

        /// <summary>
        /// The handler is attached to the Value object present at the time of subscribing, so
        /// removing it only works while the same Value is still in place.
        /// </summary>
        public event EventHandler ControlLawChanged
        {
            add { _viewModel.Value.LawChanged += value; }
            remove { _viewModel.Value.LawChanged -= value; }
        }
    }
}

/*
 * Drives a fader built on a slider, whose view-model value changes when the user drags either of
 * two thumbs by touch or mouse, or pinches with two fingers. CopyCondition converts the slider
 * value into a repeater width and a right thumb margin, held in two internal dependency
 * properties. It runs when the slider loads, resizes or changes value, and when the centered mode
 * flips. Input handlers record the slider value and pointer position when a gesture starts. On
 * each move they pass the total displacement to IncreaseProject, which converts pixels to range
 * units and writes the result to the view model instead of to the slider. While a touch drag is in
 * progress, the right thumb's mouse handlers do nothing.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Interaction logic for DualFaderView.xaml
    /// </summary>
    public partial class DualFaderView
    {
        #region Dependency properties
        /// <summary>
        /// A change to this value recomputes the repeater width and thumb margin at once, because
        /// the two modes use different formulas.
        /// </summary>
        public static readonly DependencyProperty IsCenteredFaderProperty =
            DependencyProperty.Register(nameof(IsCenteredFader),
                typeof(bool), typeof(DualFaderView),
                new PropertyMetadata(false,
                    (o, args) => ((DualFaderView)o).CopyCondition())
            );

        public static readonly DependencyProperty FaderEnclosingGridBrushProperty =
            DependencyProperty.Register(nameof(FaderEnclosingGridBrush), typeof(Brush),
                typeof(DualFaderView), new PropertyMetadata(null));

        public bool IsCenteredFader
        {
            get => (bool)GetValue(IsCenteredFaderProperty);
            set => SetValue(IsCenteredFaderProperty, value);
        }

        public Brush FaderEnclosingGridBrush
        {
            get => (Brush)GetValue(FaderEnclosingGridBrushProperty);
            set => SetValue(FaderEnclosingGridBrushProperty, value);
        }
        #endregion Dependency properties

        public DualFaderView()
        {
            InitializeComponent();
        }

        #region Display properties
        public static readonly DependencyProperty DisplayAutoLabelProperty =
            DependencyProperty.Register(nameof(DisplayAutoLabel),
                typeof(bool), typeof(DualFaderView),
                new PropertyMetadata(true));

        public static readonly DependencyProperty DisplayLAndROnSlidersProperty =
            DependencyProperty.Register(nameof(DisplayLAndROnSliders),
                typeof(bool), typeof(DualFaderView),
                new PropertyMetadata(true));

        public static readonly DependencyProperty LeftEndstopLabelProperty =
            DependencyProperty.Register(nameof(LeftEndstopLabel),
                typeof(string), typeof(DualFaderView),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty RightEndstopLabelProperty =
            DependencyProperty.Register(nameof(RightEndstopLabel),
                typeof(string), typeof(DualFaderView),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty FaderBackgroundBrushProperty =
            DependencyProperty.Register(nameof(FaderBackgroundBrush),
                typeof(Brush), typeof(DualFaderView),
                new PropertyMetadata(null));

        public static readonly DependencyProperty FaderBorderBrushProperty =
            DependencyProperty.Register(nameof(FaderBorderBrush),
                typeof(Brush), typeof(DualFaderView),
                new PropertyMetadata(null));

        public static readonly DependencyProperty FaderThumbBrushProperty =
            DependencyProperty.Register(nameof(FaderThumbBrush),
                typeof(Brush), typeof(DualFaderView),
                new PropertyMetadata(null));

        public static readonly DependencyProperty LeftRepeaterOverlayBrushProperty =
            DependencyProperty.Register(nameof(LeftRepeaterOverlayBrush),
                typeof(Brush), typeof(DualFaderView),
                new PropertyMetadata(null));

        public static readonly DependencyProperty RightRepeaterOverlayBrushProperty =
            DependencyProperty.Register(nameof(RightRepeaterOverlayBrush),
                typeof(Brush), typeof(DualFaderView),
                new PropertyMetadata(null));

        /// <summary>
        /// Only CopyCondition writes this value: the pixel distance of the slider value from zero
        /// in centered mode, or from the midpoint of the range otherwise.
        /// </summary>
        internal static readonly DependencyProperty RepeaterWidthProperty =
            DependencyProperty.Register("RepeaterWidth",
                typeof(double), typeof(DualFaderView),
                new UIPropertyMetadata(0.0));

        /// <summary>
        /// No metadata is given, so this stays a zero Thickness until CopyCondition first runs, and
        /// CopyCondition sets only its right side.
        /// </summary>
        internal static readonly DependencyProperty RightThumbMarginProperty =
            DependencyProperty.Register("RightThumbMargin",
                typeof(Thickness), typeof(DualFaderView));


        public bool DisplayAutoLabel
        {
            get => (bool)GetValue(DisplayAutoLabelProperty);
            set => SetValue(DisplayAutoLabelProperty, value);
        }

        public bool DisplayLAndROnSliders
        {
            get => (bool)GetValue(DisplayLAndROnSlidersProperty);
            set => SetValue(DisplayLAndROnSlidersProperty, value);
        }

        public string LeftEndstopLabel
        {
            get => (string)GetValue(LeftEndstopLabelProperty);
            set => SetValue(LeftEndstopLabelProperty, value);
        }

        public string RightEndstopLabel
        {
            get => (string)GetValue(RightEndstopLabelProperty);
            set => SetValue(RightEndstopLabelProperty, value);
        }
        public Brush FaderBackgroundBrush
        {
            get => (Brush)GetValue(FaderBackgroundBrushProperty);
            set => SetValue(FaderBackgroundBrushProperty, value);
        }

        public Brush FaderBorderBrush
        {
            get => (Brush)GetValue(FaderBorderBrushProperty);
            set => SetValue(FaderBorderBrushProperty, value);
        }

        public Brush FaderThumbBrush
        {
            get => (Brush)GetValue(FaderThumbBrushProperty);
            set => SetValue(FaderThumbBrushProperty, value);
        }

        public Brush LeftRepeaterOverlayBrush
        {
            get => (Brush)GetValue(LeftRepeaterOverlayBrushProperty);
            set => SetValue(LeftRepeaterOverlayBrushProperty, value);
        }

        public Brush RightRepeaterOverlayBrush
        {
            get => (Brush)GetValue(RightRepeaterOverlayBrushProperty);
            set => SetValue(RightRepeaterOverlayBrushProperty, value);
        }
        #endregion Display properties

        /// <summary>
        /// Only the Loaded handler sets this field, and while it is null CopyCondition and every
        /// input handler do nothing.
        /// </summary>
        private Slider _actualSlider;
        /// <summary>
        /// The track is looked up once in the slider template and then cached; IncreaseProject
        /// divides by its width, so it depends on CopyCondition having run after Loaded.
        /// </summary>
        private Track _sliderTrack;
        /// <summary>
        /// Holds the slider value when a gesture starts; each move is applied from this value, so a
        /// move sets an absolute value instead of adding a step.
        /// </summary>
        private double _initialPosition;
        private double _initialTouchPosition;
        private double _initialPinchWidth;
        /// <summary>
        /// The right thumb's mouse and touch handlers both use this start position.
        /// </summary>
        private double _initialMousePosition;
        private bool _isMouseDown;
        /// <summary>
        /// Holds the id of the touch device that started the current thumb drag, so moves from
        /// other fingers are ignored.
        /// </summary>
        private int _touchId = -1;
        /// <summary>
        /// Is true from a thumb TouchDown until its TouchUp, and makes the right thumb's mouse
        /// handlers return so a touch does not also drive the mouse path.
        /// </summary>
        private bool _firstTouchId;

        private void ActualSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CopyCondition();
        }

        private void ActualSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CopyCondition();
        }

        private void ActualSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // If the sender is not a Slider, the reference stays null and the fader ignores all
            // input.
            _actualSlider = sender as Slider;
            CopyCondition();
        }

        private void CopyCondition()
        {
            // Widths here come from the view's own ActualWidth less 35 pixels, while
            // IncreaseProject uses the track's width less 35.
            var slider = _actualSlider;
            if (slider == null)
                return;

            // ReSharper disable once PossibleNullReferenceException
            if (_sliderTrack == null)
                _sliderTrack = (Track)slider.Template.FindName("PART_Track", slider);

            double fraction;
            double rightMargin;
            if (IsCenteredFader == true)
            {
                // The distance is measured from zero and divided by the full range. With range
                // -10..10, ActualWidth 235 and Value 5, fraction is 5 * 100 / 20 = 25 and
                // rightMargin is 5 * 200 / 40 + 100 = 125, so in this mode the margin equals the
                // fraction plus half the usable width.
                fraction = Math.Abs(slider.Value);
                fraction = fraction * ((ActualWidth / 2.0) - (35.0 / 2.0))
                           / (slider.Maximum - slider.Minimum);
                rightMargin = Math.Abs(slider.Value) * (ActualWidth - 35) / (2.0 * (slider.Maximum - slider.Minimum))
                              + (ActualWidth - 35) / 2.0;
            }
            else
            {
                // Here the distance is measured from the midpoint of the range, and it is divided
                // by half the range. With range 0..10 half the range is 5
                // and Value 8 gives 3 * 100 / 5 = 60 pixels at ActualWidth 235. An empty range
                // makes the divisor zero.
                fraction = Math.Abs(slider.Value - ((slider.Maximum + slider.Minimum) / 2.0));
                fraction = fraction * ((ActualWidth / 2.0) - (35.0 / 2.0))
                           / ((slider.Maximum - slider.Minimum) / 2.0);
                // Unlike the fraction, this margin uses the raw value over the full range: with
                // range 0..10, Value 8 and ActualWidth 235 it is 8 * 200 / 10 = 160.
                rightMargin = Math.Abs(slider.Value) * (ActualWidth - 35) / (slider.Maximum - slider.Minimum);
            }

            // Neither branch can produce a negative value from a finite range, but an empty range
            // still gives a zero divisor and can produce infinity or NaN.
            if (fraction < 0) fraction = 0;
            SetValue(RepeaterWidthProperty, fraction);
            SetValue(RightThumbMarginProperty, new Thickness(0, 0, rightMargin, 0));
        }

        private void m_leftThumb_TouchDown(object sender, TouchEventArgs e)
        {
            var slider = _actualSlider;
            if (slider != null)
            {
                _firstTouchId = true;
                _initialTouchPosition = e.GetTouchPoint(slider).Position.X;
                // Capturing the touch below keeps move events coming to this thumb after the
                // finger leaves it.
                _touchId = e.TouchDevice.Id;
                _initialPosition = slider.Value;
                ((Thumb)sender).CaptureTouch(e.TouchDevice);
                e.Handled = true;
            }
        }

        private void m_leftThumb_TouchMove(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice.Id == _touchId)
            {
                var slider = _actualSlider;
                if (slider != null)
                {
                    // On the left thumb, a drag to the right gives a positive delta and raises the
                    // value.
                    var delta = e.GetTouchPoint(slider).Position.X - _initialTouchPosition;
                    IncreaseProject(delta);
                    e.Handled = true;
                }
            }
        }

        private void m_leftThumb_TouchUp(object sender, TouchEventArgs e)
        {
            // Only the touch flag is reset; _touchId keeps the last id until the next TouchDown.
            _firstTouchId = false;
            ((Thumb)sender).ReleaseAllTouchCaptures();
        }

        private void m_rightThumb_TouchDown(object sender, TouchEventArgs e)
        {
            var slider = _actualSlider;
            if (slider != null)
            {
                _firstTouchId = true;
                // This stores into _initialMousePosition, not _initialTouchPosition, so the right
                // thumb's touch and mouse paths share one start point.
                _initialMousePosition = e.GetTouchPoint(slider).Position.X;
                _touchId = e.TouchDevice.Id;
                _initialPosition = slider.Value;
                ((Thumb)sender).CaptureTouch(e.TouchDevice);
                e.Handled = true;
            }
        }

        private void m_rightThumb_TouchMove(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice.Id == _touchId)
            {
                var slider = _actualSlider;

                if (slider != null)
                {
                    // The sign is the reverse of the left thumb's, so dragging left gives a
                    // positive delta and raises the value.
                    var delta = _initialMousePosition - e.GetTouchPoint(slider).Position.X;
                    IncreaseProject(delta);
                    e.Handled = true;
                }
            }
        }


        private void m_rightThumb_TouchUp(object sender, TouchEventArgs e)
        {
            _firstTouchId = false;
            ((Thumb)sender).ReleaseAllTouchCaptures();
        }

        private void m_rightThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The handler ignores the press while a touch drag is in progress, so a touch does not
            // start a second, mouse-driven drag.
            if (_firstTouchId)
                return;


            var slider = _actualSlider;
            if (slider != null)
            {
                _initialMousePosition = e.GetPosition(slider).X;
                _isMouseDown = true;
                _initialPosition = slider.Value;
                // The mouse capture keeps MouseMove arriving after the pointer leaves the thumb,
                // until the button-up handler releases it.
                Mouse.Capture((Thumb)sender);
            }
        }

        private void m_rightThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (_firstTouchId)
                return;

            if (_isMouseDown)
            {
                var slider = _actualSlider;
                if (slider != null)
                {
                    var delta = _initialMousePosition - e.GetPosition(slider).X;
                    IncreaseProject(delta);
                }
            }
        }

        private void m_rightThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_firstTouchId)
                return;

            _isMouseDown = false;
            Mouse.Capture(null);
        }

        private void OnManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // With single-touch manipulation turned off, one finger does not start a manipulation,
            // so single-finger drags are left to the thumb handlers and the pinch needs two
            // contacts.
            e.IsSingleTouchEnabled = false;
        }

        private void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            var slider = _actualSlider;
            if (slider != null)
            {
                _initialPosition = slider.Value;
                // The pinch width is recorded only when at least two contacts are present at the
                // start, and with more than two only the first two are used.
                if (e.Manipulators.Count() >= 2)
                {
                    slider.Focus();
                    _initialPinchWidth = Math.Abs(
                        e.Manipulators.ElementAt(0).GetPosition(slider).X
                        - e.Manipulators.ElementAt(1).GetPosition(slider).X);
                }
            }
        }

        private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (e.Manipulators.Count() >= 2)
            {
                var slider = _actualSlider;
                if (slider != null)
                {
                    //Getting absolute values because pinch zoom on the right side of the screen is reversed.
                    var delta = Math.Abs(e.Manipulators.ElementAt(0).GetPosition(slider).X
                                         - e.Manipulators.ElementAt(1).GetPosition(slider).X)
                                - _initialPinchWidth;


                    // In the non-centered mode, if the gesture began above the midpoint, widening
                    // the pinch lowers the value. With range 0..10 and start 8, a spread from 50
                    // to 70 pixels gives delta 20, which is negated to -20; with a 235-pixel track
                    // IncreaseProject yields 8 + 10 * -20 / 200 = 7.
                    if (IsCenteredFader != true && _initialPosition > (slider.Maximum + slider.Minimum) / 2.0)
                        delta = -delta;

                    IncreaseProject(delta);
                }
            }
        }

        /// <summary>
        /// Converts a pixel displacement to range units and sets the view model's ControlPosition;
        /// nothing is written unless the DataContext is a SelectableRealAssignerControlData, and
        /// this method does not clamp the result to the slider range.
        /// </summary>
        private void IncreaseProject(double delta)
        {
            if (!(DataContext is SelectableRealAssignerControlData viewModel))
                return;

            var slider = _actualSlider;
            if (slider != null)
            {
                // For example, range 0..10, start 5, a 235-pixel track and delta 40 give 5 + 10 *
                // 40 / 200 = 7.
                var newValue = _initialPosition
                               + ((slider.Maximum - slider.Minimum) * delta) / (_sliderTrack.ActualWidth - 35.0);
                viewModel.RealValueViewModel.Value.ControlPosition = newValue;
            }
        }
    }
}

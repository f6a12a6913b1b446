/*
 * Draws a centred fader with two thumbs and turns touch, mouse and two-finger pinch input on it
 * into a new control position for the bound view model. DoTheMath runs whenever the slider's value
 * or size changes. It caches the slider and its track, then sets RepeaterWidth and LeftThumbMargin
 * from the absolute slider value. Each gesture handler first records the slider value in
 * mFirstControlValue. It then passes a horizontal pixel offset to StepValue, which scales that
 * offset by the track width and writes the result to ControlPosition.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for CenteredDualFader.xaml
    /// </summary>
    public partial class CenteredDualFader
    {
        public CenteredDualFader()
        {
            InitializeComponent();
        }

        private RealAssignerControlViewModel ViewModel
        {
            get { return ViewModel<RealAssignerControlViewModel>(); }
        }

        /// <summary>
        /// Assigned only in DoTheMath, so the gesture handlers that read it need ValueChanged or
        /// SizeChanged to have fired at least once.
        /// </summary>
        private Slider mActualSlider;
        private Track mPart;

        /// <summary>
        /// Id of the touch device that last went down on either thumb; moves from any other finger
        /// are ignored. Stays -1 until the first touch.
        /// </summary>
        private int mTouchID = -1;
        private double mRightTouchStartX;
        private double mLeftTouchStartX;
        /// <summary>
        /// Slider value when the current gesture began. StepValue adds each offset to this value,
        /// so an offset always counts from the start of the gesture and does not add up across
        /// moves.
        /// </summary>
        private double mFirstControlValue;

        private void ActualSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DoTheMath(sender);
        }

        private void ActualSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DoTheMath(sender);
        }

        private void DoTheMath(object sender)
        {
            mActualSlider = sender as Slider;
            // The template's track is looked up once and cached. StepValue divides by its
            // ActualWidth, so this must run before any gesture.
            if (mPart == null)
            {
                mPart = (Track)mActualSlider.Template.FindName("PART_Track", mActualSlider);
            }

            var value = Math.Abs(mActualSlider.Value);
            // For example, with ActualWidth 235, a range of 10 and Value -2, the width is 2 *
            // (117.5 - 17.5) / 10 = 20, and the margin below comes out the same. Only the
            // magnitude counts, so negative and positive values fill the same distance from the
            // centre.
            var setWith = value * (ActualWidth / 2 - 17.5) / (mActualSlider.Maximum - mActualSlider.Minimum);
            var setMargin = Math.Abs(mActualSlider.Value) * (ActualWidth - (17.5 * 2)) / (2 * (mActualSlider.Maximum - mActualSlider.Minimum));
            // A width can only go negative when Maximum is below Minimum, so this clamp keeps the
            // width valid.
            if (setWith < 0) setWith = 0;
            SetValue(RepeaterWidthProperty, setWith);
            SetValue(LeftThumbMarginProperty, new Thickness(0, 0, setMargin, 0));
        }

        internal static readonly DependencyProperty RepeaterWidthProperty =
            DependencyProperty.Register("RepeaterWidth", typeof(double), typeof(CenteredDualFader), new UIPropertyMetadata(0.0));

        internal static readonly DependencyProperty LeftThumbMarginProperty =
            DependencyProperty.Register("LeftThumbMargin", typeof(Thickness), typeof(CenteredDualFader));

        #region WindowsShit

        private void m_rightThumb_TouchDown(object sender, TouchEventArgs e)
        {
            mRightTouchStartX = e.GetTouchPoint(mActualSlider).Position.X;
            mTouchID = e.TouchDevice.Id;
            mFirstControlValue = mActualSlider.Value;
            ((Thumb)sender).CaptureTouch(e.TouchDevice);
            e.Handled = true;
        }

        private void m_rightThumb_TouchMove(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice.Id != mTouchID) return;
            // Dragging the right thumb to the right gives a positive offset.
            double delta = e.GetTouchPoint(mActualSlider).Position.X - mRightTouchStartX;
            StepValue(delta);
            e.Handled = true;
        }

        private void m_rightThumb_TouchUp(object sender, TouchEventArgs e)
        {
            ((Thumb)sender).ReleaseAllTouchCaptures();
        }

        private void m_leftThumb_TouchDown(object sender, TouchEventArgs e)
        {
            mLeftTouchStartX = e.GetTouchPoint(mActualSlider).Position.X;
            mTouchID = e.TouchDevice.Id;
            mFirstControlValue = mActualSlider.Value;
            ((Thumb)sender).CaptureTouch(e.TouchDevice);
            e.Handled = true;
        }

        private void m_leftThumb_TouchMove(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice.Id != mTouchID) return;

            // The sign is reversed from the right thumb, so dragging the left thumb outward to the
            // left also gives a positive offset. The two thumbs behave as mirror images.
            double delta = mLeftTouchStartX - e.GetTouchPoint(mActualSlider).Position.X;
            StepValue(delta);
            e.Handled = true;
        }

        private void m_leftThumb_TouchUp(object sender, TouchEventArgs e)
        {
            ((Thumb)sender).ReleaseAllTouchCaptures();
        }

        private bool mIsMouseCaptured;

        private void m_leftThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mLeftTouchStartX = e.GetPosition(mActualSlider).X;
            mIsMouseCaptured = true;
            mFirstControlValue = mActualSlider.Value;
            Mouse.Capture((Thumb)sender);
        }

        private void m_leftThumb_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored unless the button went down on the left thumb first.
            if (!mIsMouseCaptured) return;
            double delta = mLeftTouchStartX - e.GetPosition(mActualSlider).X;
            StepValue(delta);
        }

        private void m_leftThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mIsMouseCaptured = false;
            Mouse.Capture(null);
        }

        /// <summary>
        /// Finger spacing at the start of the manipulation. It is not updated during the gesture,
        /// so each delta is measured against the spacing at the start.
        /// </summary>
        private double mLastDif;

        private void OnManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Turns off single-touch manipulation so that a pinch needs two fingers; single-finger
            // drags are left to the thumb touch handlers.
            e.IsSingleTouchEnabled = false;
        }

        private void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // The start value is recorded even when fewer than two manipulators are present, which
            // resets the base for the next StepValue call.
            mFirstControlValue = mActualSlider.Value;
            if (e.Manipulators.Count() < 2) return;
            mActualSlider.Focus();
            mLastDif = Math.Abs(e.Manipulators.ElementAt(0).GetPosition(mActualSlider).X - e.Manipulators.ElementAt(1).GetPosition(mActualSlider).X);
        }

        private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (e.Manipulators.Count() < 2) return;

            // Spreading the fingers apart gives a positive delta and pinching them together a
            // negative one, in pixels measured from the starting spacing.
            double delta = Math.Abs(e.Manipulators.ElementAt(0).GetPosition(mActualSlider).X - e.Manipulators.ElementAt(1).GetPosition(mActualSlider).X) - mLastDif;
            StepValue(delta);
        }


        #endregion

        private void StepValue(double delta)
        {

            var viewModel = DataContext as SelectableRealAssignerControlData;
            // Without a SelectableRealAssignerControlData context, gestures have no effect.
            if (viewModel == null) return;

            // The 17.5 px at each end of the track are left out. For example, with a range of 10,
            // a track width of 235 and a delta of 20, the position moves by 10 * 20 / 200 = 1 from
            // the start value.
            var moveValue = mFirstControlValue + ((mActualSlider.Maximum - mActualSlider.Minimum) * delta) / (mPart.ActualWidth - 17.5 * 2);

            viewModel.RealValueViewModel.Value.ControlPosition = moveValue;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Input;

namespace PRIRORA.WpfCustomControls.PlotManipulation
{
    /// <summary>
    /// Follows the one touch that went down on a thumb: captures it, gives the thumb the distance
    /// it moved since the last report, and tells at its lift whether it was the second tap of a
    /// double tap (a touch that went down within <see cref="DoubleTapTime"/> of the previous
    /// touch's lift).
    /// </summary>
    public class TouchThumbDragTracker
    {
        /// <summary>
        /// No caller names a time: the system's usual double-click time.
        /// </summary>
        public static readonly TimeSpan DoubleTapTime = TimeSpan.FromMilliseconds(500);

        private readonly Func<TouchEventArgs, TouchPoint> getTouchPoint;
        private readonly Func<TouchEventArgs, bool> acceptTouch;

        private TouchDevice trackedDevice;
        private UIElement captureElement;
        private Point lastPosition;
        private DateTime downTime;
        private DateTime lastUpTime = DateTime.MinValue;

        /// <param name="getTouchPoint">Gives the touch's point in the coordinates the thumb moves in.</param>
        /// <param name="acceptTouch">Decides whether a touch may start a drag; null takes every touch.</param>
        public TouchThumbDragTracker(Func<TouchEventArgs, TouchPoint> getTouchPoint, Func<TouchEventArgs, bool> acceptTouch)
        {
            this.getTouchPoint = getTouchPoint;
            this.acceptTouch = acceptTouch;
        }

        /// <summary>
        /// Starts following the touch and captures it to the element; false while another touch is
        /// followed or when the touch is not accepted.
        /// </summary>
        public bool ProcessTouchDown(TouchEventArgs e, UIElement element)
        {
            if (trackedDevice != null)
                return false;
            if (acceptTouch != null && !acceptTouch(e))
                return false;

            trackedDevice = e.TouchDevice;
            captureElement = element;
            lastPosition = getTouchPoint(e).Position;
            downTime = DateTime.Now;
            if (captureElement != null)
                captureElement.CaptureTouch(e.TouchDevice);
            return true;
        }

        /// <summary>
        /// The distance the followed touch moved since the last report; false for another touch.
        /// </summary>
        public bool ProcessTouchMove(TouchEventArgs e, out Vector delta)
        {
            delta = default(Vector);
            if (trackedDevice == null || e.TouchDevice != trackedDevice)
                return false;

            var position = getTouchPoint(e).Position;
            delta = position - lastPosition;
            lastPosition = position;
            return true;
        }

        /// <summary>
        /// Ends following the touch and releases its capture; false for another touch.
        /// </summary>
        public bool ProcessTouchUp(TouchEventArgs e, out bool isDoubleTap)
        {
            isDoubleTap = false;
            if (trackedDevice == null || e.TouchDevice != trackedDevice)
                return false;

            isDoubleTap = downTime - lastUpTime <= DoubleTapTime;
            lastUpTime = DateTime.Now;

            if (captureElement != null)
                captureElement.ReleaseTouchCapture(e.TouchDevice);
            trackedDevice = null;
            captureElement = null;
            return true;
        }
    }
}

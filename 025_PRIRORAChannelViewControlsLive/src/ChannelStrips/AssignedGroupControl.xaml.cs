/*
 * Turns mouse-wheel notches and vertical touch drags into one-step changes of
 * path_control.ScrollOffset. A wheel notch up lowers the offset and a notch down raises it. Touch
 * down records the finger's Y position and captures the touch device to the sender's subtree. Each
 * touch move steps the offset once the finger has travelled more than m_spinOffset from that
 * recorded Y, then re-anchors there. Touch up releases the capture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for AssignedGroupControl.xaml
    /// </summary>
    public partial class AssignedGroupControl : UserControl
    {
        /// <summary>
        /// Y of the touch anchor, relative to the sender; reset after every scroll step so a long
        /// drag yields several steps.
        /// </summary>
        private double m_startTouchPosition;
        /// <summary>
        /// Drag distance, in layout units, that must be exceeded before one scroll step occurs.
        /// </summary>
        private int m_spinOffset = 20;

        public AssignedGroupControl()
        {
            InitializeComponent();
        }

        private void OnMouseWheelMoved(object sender, MouseWheelEventArgs e)
        {
            // A Delta of zero matches neither branch and leaves the offset unchanged.
            if (Math.Sign(e.Delta) == 1)
            {
                path_control.ScrollOffset -= 1;
            }
            else if (Math.Sign(e.Delta) == -1)
            {
                path_control.ScrollOffset += 1;         
            }
        }
        private void OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            base.OnPreviewTouchDown(e);
            m_startTouchPosition = e.GetTouchPoint((FrameworkElement)sender).Position.Y;
            // Captures only when no element already holds the touch, so an existing capture is not
            // taken over.
            if (e.TouchDevice.Captured == null)
            {
                e.TouchDevice.Capture((FrameworkElement)sender,
               CaptureMode.SubTree);
            }
        }

        private void OnPreviewTouchMove(object sender, TouchEventArgs e)
        {
            // Example: anchor at 100, finger moves to 79, which is below 80, so the offset rises
            // by 1 and 79 becomes the new anchor; a move to 85 does nothing.
            if (e.GetTouchPoint((FrameworkElement)sender).Position.Y < m_startTouchPosition - m_spinOffset)
            {
                path_control.ScrollOffset += 1;
                m_startTouchPosition = e.GetTouchPoint((FrameworkElement)sender).Position.Y;
            }
            else if (e.GetTouchPoint((FrameworkElement)sender).Position.Y > m_startTouchPosition + m_spinOffset)
            {
                path_control.ScrollOffset -= 1;
                m_startTouchPosition = e.GetTouchPoint((FrameworkElement)sender).Position.Y;
            }
        }

        private void OnPreviewTouchUp(object sender, TouchEventArgs e)
        {
            base.OnTouchUp(e);
            // Releases only a capture this sender holds, leaving captures taken by other elements
            // alone.
            if (e.TouchDevice.Captured == (FrameworkElement)sender)
            {
                ReleaseTouchCapture(e.TouchDevice);
            }
        }
    }
}

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PRIRORA.MultiTouchDrivers
{
    /// <summary>
    /// A WPF touch device for one digitizer contact: each report of the contact, in the root
    /// visual's coordinates of its window, goes down, moves or goes up in that window.
    /// </summary>
    public class CustomTouchDevice : TouchDevice
    {
        private Point m_position;
        private Size m_size;
        private TouchAction m_lastAction = TouchAction.Move;

        public CustomTouchDevice(int id, PresentationSource source) : base(id)
        {
            SetActiveSource(source);
        }

        public void ReportContact(PresentationSource source, Point position, Size size, bool down)
        {
            m_position = position;
            m_size = size;
            if (down)
            {
                if (!IsActive)
                {
                    if (ActiveSource != source)
                        SetActiveSource(source);
                    Activate();
                    m_lastAction = TouchAction.Down;
                    ReportDown();
                }
                else
                {
                    m_lastAction = TouchAction.Move;
                    ReportMove();
                }
            }
            else
            {
                SendReleaseToWindowWhenNotIntersecting();
            }
        }

        /// <summary>
        /// Lifts the contact in the window it went down in, as when it leaves for no window or
        /// for another process's.
        /// </summary>
        public void SendReleaseToWindowWhenNotIntersecting()
        {
            if (!IsActive)
                return;
            m_lastAction = TouchAction.Up;
            ReportUp();
            Deactivate();
        }

        public override TouchPoint GetTouchPoint(IInputElement relativeTo)
        {
            Point point = m_position;
            Visual rootVisual = ActiveSource?.RootVisual;
            if (relativeTo is Visual visual && rootVisual != null && visual != rootVisual)
                point = rootVisual.TransformToDescendant(visual).Transform(point);
            return new TouchPoint(this, point, new Rect(point, m_size), m_lastAction);
        }

        public override TouchPointCollection GetIntermediateTouchPoints(IInputElement relativeTo)
        {
            return new TouchPointCollection();
        }
    }
}

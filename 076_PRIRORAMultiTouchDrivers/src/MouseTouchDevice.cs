using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PRIRORA.MultiTouchDrivers
{
    /// <summary>
    /// Mouse to touch debugging: the left mouse button on a window acts as one touch contact, which
    /// goes down, moves and goes up in that window as the mouse does.
    /// </summary>
    public class MouseTouchDevice : TouchDevice
    {
        private static MouseTouchDevice s_device;
        private Point m_position;
        private TouchAction m_lastAction = TouchAction.Move;

        private MouseTouchDevice(int id) : base(id)
        {
        }

        public static void RegisterEvents(FrameworkElement root)
        {
            root.PreviewMouseDown += MouseDown;
            root.PreviewMouseMove += MouseMove;
            root.PreviewMouseUp += MouseUp;
        }

        private static void MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;
            if (s_device != null && s_device.IsActive)
                s_device.Release();
            s_device = new MouseTouchDevice(e.MouseDevice.GetHashCode());
            s_device.SetActiveSource(e.MouseDevice.ActiveSource);
            s_device.m_position = e.GetPosition(null);
            s_device.Activate();
            s_device.m_lastAction = TouchAction.Down;
            s_device.ReportDown();
        }

        private static void MouseMove(object sender, MouseEventArgs e)
        {
            if (s_device == null || !s_device.IsActive)
                return;
            s_device.m_position = e.GetPosition(null);
            s_device.m_lastAction = TouchAction.Move;
            s_device.ReportMove();
        }

        private static void MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left || s_device == null || !s_device.IsActive)
                return;
            s_device.m_position = e.GetPosition(null);
            s_device.Release();
            s_device = null;
        }

        private void Release()
        {
            m_lastAction = TouchAction.Up;
            ReportUp();
            Deactivate();
        }

        public override TouchPoint GetTouchPoint(IInputElement relativeTo)
        {
            Point point = m_position;
            if (relativeTo is Visual visual && ActiveSource?.RootVisual is Visual rootVisual && visual != rootVisual)
                point = rootVisual.TransformToDescendant(visual).Transform(point);
            return new TouchPoint(this, point, new Rect(point, new Size(1, 1)), m_lastAction);
        }

        public override TouchPointCollection GetIntermediateTouchPoints(IInputElement relativeTo)
        {
            return new TouchPointCollection();
        }
    }
}

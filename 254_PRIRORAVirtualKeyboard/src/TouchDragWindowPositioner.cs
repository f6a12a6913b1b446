using System.Windows;
using System.Windows.Input;

namespace PRIRORA.VirtualKeyboard
{
    /// <summary>
    /// Moves a window by a touch drag on one of its handles: the window follows the finger that
    /// began the drag, by the change since the last move, in screen coordinates.
    /// </summary>
    public class TouchDragWindowPositioner
    {
        private readonly Window window;
        private bool drag;
        private Point lastDragPos;
        private int touchId = -1;

        public TouchDragWindowPositioner(Window window)
        {
            this.window = window;
        }

        public void BeginDrag(TouchEventArgs e, IInputElement handle)
        {
            drag = true;
            lastDragPos = window.PointToScreen(e.GetTouchPoint(window).Position);
            touchId = e.TouchDevice.Id;
            e.TouchDevice.Capture(handle);
        }

        public void UpdateDrag(TouchEventArgs e, IInputElement handle)
        {
            if (!drag || e.TouchDevice.Id != touchId)
                return;

            Point pos = window.PointToScreen(e.GetTouchPoint(window).Position);
            Vector shift = pos - lastDragPos;
            window.Left += shift.X;
            window.Top += shift.Y;
            lastDragPos = pos;
        }

        public void EndDrag(TouchEventArgs e)
        {
            if (e.TouchDevice.Id != touchId)
                return;

            drag = false;
            touchId = -1;
            e.TouchDevice.Capture(null);
        }
    }
}

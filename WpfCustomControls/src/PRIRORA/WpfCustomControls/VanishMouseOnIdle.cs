using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// Hides the mouse pointer over a window once the mouse has not moved for a while, and shows
    /// it again as soon as it moves. Disposing it shows the pointer and stops watching.
    /// </summary>
    public sealed class VanishMouseOnIdle : IDisposable
    {
        /// <summary>
        /// How long the mouse must rest before the pointer goes; no caller names a time, so this is
        /// this build's own choice.
        /// </summary>
        private static readonly TimeSpan s_idleTime = TimeSpan.FromSeconds(3);

        private readonly FrameworkElement m_element;
        private readonly DispatcherTimer m_idleTimer;
        private readonly Cursor m_cursor;
        private bool m_disposed;

        public VanishMouseOnIdle(FrameworkElement element)
        {
            m_element = element;
            m_cursor = element.Cursor;
            m_idleTimer = new DispatcherTimer(s_idleTime, DispatcherPriority.Normal, OnIdle, element.Dispatcher);
            m_element.PreviewMouseMove += OnMouseMove;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            m_element.Cursor = m_cursor;
            m_idleTimer.Stop();
            m_idleTimer.Start();
        }

        private void OnIdle(object sender, EventArgs e)
        {
            m_idleTimer.Stop();
            m_element.Cursor = Cursors.None;
        }

        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }

            m_disposed = true;
            m_idleTimer.Stop();
            m_element.PreviewMouseMove -= OnMouseMove;
            m_element.Cursor = m_cursor;
        }
    }
}

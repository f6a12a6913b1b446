/*
 * Hands a WPF window's native handle to a WindowHost as its guest window, optionally creating a
 * StubResolver, and defines an enum of channel states.
 */
using System.Windows;
using System.Windows.Interop;
using PRIRORA.NetworkTypes;
using PRIRORA.WpfCustomControls;

namespace FrontPanel.Shared
{
    public class EditorFactory
    {
        private readonly Window m_window;
        private readonly FunctionId m_address;
        private readonly WindowHost m_windowHost;

        public EditorFactory(Window win, WindowHost host, FunctionId id = null)
        {
            m_window = win;
            m_windowHost = host;
            m_address = id;

            // Shown at 1 by 1 so it gets a native handle while staying barely visible.
            m_window.Width = 1.0;
            m_window.Height = 1.0;
            m_window.Loaded += OnWindowLoaded;
            m_window.Show();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed first so the handoff runs once; the handle is read after Loaded, then
            // the window is hidden, and a StubResolver is created only when an id was given.
            m_window.Loaded -= OnWindowLoaded;
            m_windowHost.SetGuestWindow(new WindowInteropHelper(m_window).Handle);
            m_window.Hide();

            if (m_address != null)
                new StubResolver(m_window, m_address);
        }
    }

    public enum ContextCollection
    {
        /// <summary>
        /// Channel select state
        /// </summary>
        Select,
        /// <summary>
        /// Channel solo state
        /// </summary>
        Solo,
        /// <summary>
        /// Channel AFL state
        /// </summary>
        Afl,
        /// <summary>
        /// Channel PFL state
        /// </summary>
        Pfl,
        /// <summary>
        /// Channel query state
        /// </summary>
        Query
    }
}

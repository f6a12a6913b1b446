/*
 * A channel details window whose show, hide, close and visibility calls are safe to make from any
 * thread. Each method checks CheckAccess. Off the UI thread it re-invokes itself synchronously
 * through Dispatcher.Invoke. On the UI thread it runs the real work inside
 * TopLevelExceptionHandling.Invoke with this class's trace source. Alt+F4 is swallowed. Showing
 * the window also reports the owner as visible to m_channelDetails.
 */
using System.Windows;
using System.Windows.Input;
using PRIRORA.Severity;
using PRIRORA.Utils;
using PRIRORA.Utils.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ChannelDetailsWindow.xaml
    /// </summary>
    public partial class ChannelDetailsWindow : AppMenuWindow
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ChannelDetailsWindow");

        public ChannelDetailsWindow()
        {
            InitializeComponent();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+F4 arrives as Key.System with the real key in SystemKey. Marking it handled
            // before the base call suppresses the default close for that key combination.
            if(e.Key == Key.System && e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        public bool GetVisible()
        {
            if (CheckAccess())
            {
                // Exceptions from reading Visibility go to TopLevelExceptionHandling with s_trace
                // instead of reaching the caller directly.
                return TopLevelExceptionHandling.Invoke(() => Visibility == Visibility.Visible, s_trace);
            }
            // Dispatcher.Invoke blocks the caller until the UI thread runs GetVisible again, where
            // CheckAccess succeeds and the first branch returns the result.
            return Dispatcher.Invoke(GetVisible);
        }

        public void TryShow()
        {
            if (CheckAccess())
            {
                TopLevelExceptionHandling.Invoke(() =>
                {
                    Show();
                    // Runs after Show so that m_channelDetails records the owner as visible once
                    // the window is shown.
                    Update(true);
                },
                s_trace);
                return;
            }
            // Re-enters TryShow on the UI thread and blocks until it finishes.
            Dispatcher.Invoke(TryShow);
        }

        public void TryHide()
        {
            if (CheckAccess())
            {
                TopLevelExceptionHandling.Invoke(Hide, s_trace);
                return;
            }
            Dispatcher.Invoke(TryHide);
        }

        /// <summary>
        /// Only forwards the flag to m_channelDetails; this window does not consult it itself.
        /// </summary>
        public void SetAllowedToClose(bool allowClosing = true)
        {
            m_channelDetails.SetAllowedToClose(allowClosing);
        }

        public void TryClose()
        {
            if (CheckAccess())
            {
                TopLevelExceptionHandling.Invoke(Close, s_trace);
                return;
            }
            Dispatcher.Invoke(TryClose);
        }

        /// <summary>
        /// The only effect is passing ownerVisible on to m_channelDetails.StoreOwnerVisibility;
        /// TryShow calls it with true.
        /// </summary>
        internal void Update(bool ownerVisible)
        {
            m_channelDetails.StoreOwnerVisibility(ownerVisible);
        }
    }
}

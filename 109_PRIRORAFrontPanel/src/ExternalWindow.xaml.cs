/*
 * Hosts one of three things in a secondary front-panel window: nothing (the logo is shown), a WPF
 * UserControl moved into a canvas, or another process's native window embedded through a host
 * element. SetExternalControl and SetExternalWindow record what is shown and set the display mode,
 * and ShowLockScreen sets a separate flag; each then calls UpdateVisibilities, which applies the
 * mode to the visible elements, the title and the minimum size. The lock screen overrides every
 * mode without changing it, so unlocking brings back the previous view. Closing is blocked unless
 * ForceClose was called, or it is passed on to the start sequencer.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using System.ComponentModel;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.GUIUtils;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.TempestUtils;
using PRIRORA.Utils.NativeInterop.Win32;
using System.Text;
using PRIRORA.GUICommon;
using PRIRORA.WpfCustomControls;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel
{
    /// <summary>
    /// Interaction logic for ExternalWindow.xaml
    /// </summary>
    public partial class ExternalWindow : FrontPanelWindow
    {
        private bool m_allowClosing;
        /// <summary>
        /// The placeholder is filled by UpdateVisibilities with "None", the hosted control's title
        /// or the embedded window's own text.
        /// </summary>
        private const string TitleFormat = "{0} - Fabrikam Audio";

        private bool m_showingLockScreen;
        /// <summary>
        /// Starts as Default, so the logo shows until a control or window is set.
        /// </summary>
        private DisplayMode m_curDisplayMode = DisplayMode.Default;
        private UserControl m_curUserControl;
        private IntPtr m_curExtWindowHandle = IntPtr.Zero;

        public ExternalWindow()
        {
            m_isSecondaryWindow = true;
            InitializeComponent();
            SetExternalControl(null);

            // The hosted content area is fixed at 1280 by 1024, and the window size is that plus
            // the borders ScreenUtils adds.
            m_externalControl.Width = 1280;
            m_externalControl.Height = 1024;
            Width = ScreenUtils.GetWidthWithBorders(1280);
            Height = ScreenUtils.GetHeightWithBorders(1024);

            ((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel).ValueChanged += CurrentModel_ValueChanged;
            NetworkTypes.Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();            
            // If the converter returns null, the null-conditional leaves only the fixed prefix,
            // because string concatenation treats null as empty.
            Title = "External Window - Fabrikam Audio " + EnumDescriptionConverter.Instance.Convert(model, typeof(string), null, CultureInfo.CurrentCulture)?.ToString();
        }

        public string LogoImage => "PRIRORALogo-HD.jpg";

        private void CurrentModel_ValueChanged(object sender, EventArgs e)
        {
            // The update is queued on the window's dispatcher, so Title is set on the UI thread
            // whatever thread raises the event.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                NetworkTypes.Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                Title = "External Window - Fabrikam Audio " + EnumDescriptionConverter.Instance.Convert(model, typeof(string), null, CultureInfo.CurrentCulture)?.ToString();
            }));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys the checker rejects are marked handled and never reach the base handler.
            if (KeyPressedChecker.KeyIsInvalid(e))
            {
                e.Handled = true;
                return;
            }
            
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Set this window to show the given user control
        /// </summary>
        /// <param name="control">The control to set, or null to remove all controls</param>
        /// <returns></returns>
        internal UserControl SetExternalControl(UserControl control)
        {
            // Passing the control already shown, including null when nothing is shown, returns
            // null and changes nothing, so a null result does not always mean nothing was shown
            // before.
            if (m_curUserControl == control)
            {
                return null;
            }

            UserControl prevControl = m_curUserControl;
            m_curUserControl = control;

            if (control == null)
            {
                m_curDisplayMode = DisplayMode.Default;
                m_externalControl.Children.Clear();
            }
            else
            {
                m_curDisplayMode = DisplayMode.ExtControl;
                // A WPF element can have only one parent, so the control is taken out of its
                // current canvas before being added here.
                if (control.Parent != null)
                {
                    (control.Parent as Canvas).Children.Remove(control);
                }

                m_externalControl.Children.Add(control);
            }

            UpdateVisibilities();

            return prevControl;
        }

        
        /// <summary>
        /// Set this window to host external windows, using the given window's handle. If handle is set to zero, 
        /// the external window is reset
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        internal IntPtr SetExternalWindow(IntPtr handle)
        {
            // Unlike SetExternalControl, a repeated handle returns that same handle, not null.
            if (m_curExtWindowHandle == handle)
            {
                return handle;
            }

            IntPtr prevHandle = m_curExtWindowHandle;
            m_curExtWindowHandle = handle;
            // The host gets the new guest, or zero to release it, before the mode changes, so the
            // embedded content is in place when the host is made visible.
            m_externalWindowHost.SetGuestWindow(handle);

            m_curDisplayMode = (handle == IntPtr.Zero) ? DisplayMode.Default : DisplayMode.ExtWindow;
            UpdateVisibilities();

            return prevHandle;
        }

        internal void ShowLockScreen(bool showLockScreen)
        {
            // Repeated calls with the same state do not redo the visibility pass.
            if (m_showingLockScreen == showLockScreen)
            {
                return;
            }

            m_showingLockScreen = showLockScreen;
            UpdateVisibilities();
        }

        private void UpdateVisibilities()
        {
            // While locked, the method returns before the title and minimum size are touched, so
            // they keep the values from the last unlocked pass.
            if (m_showingLockScreen)
            {
                m_lockImage.Visibility = Visibility.Visible;
                m_logo.Visibility = Visibility.Collapsed;
                m_scrollViewer.Visibility = Visibility.Collapsed;
                m_externalWindowHost.Visibility = Visibility.Collapsed;
                return;
            }

            m_lockImage.Visibility = Visibility.Collapsed;

            // The limits are reset on every pass, so only ExtWindow mode, which sets them again
            // below, imposes a minimum size.
            FrontPanelWindow.MinHeight = 0;
            FrontPanelWindow.MinWidth = 0;
            if (m_curDisplayMode == DisplayMode.Default)
            {
                Title = string.Format(TitleFormat, "None");
                m_logo.Visibility = Visibility.Visible;
                m_scrollViewer.Visibility = Visibility.Collapsed;
                m_externalWindowHost.Visibility = Visibility.Collapsed;
            }
            else if (m_curDisplayMode == DisplayMode.ExtControl)
            {
                // WindowTitleProvider.GetTitle supplies the title text here; "Unknown" covers a
                // null control.
                string title = (m_curUserControl != null) ? WindowTitleProvider.GetTitle(m_curUserControl) : "Unknown";
                Title = string.Format(TitleFormat, title);
                m_logo.Visibility = Visibility.Collapsed;
                m_scrollViewer.Visibility = Visibility.Visible;
            }
            else if (m_curDisplayMode == DisplayMode.ExtWindow)
            {
                IntPtr handle = m_curExtWindowHandle;
                if (handle != IntPtr.Zero)
                {
                    // GetWindowText copies at most the buffer's capacity, so longer window titles
                    // are cut to fit the 256-character buffer.
                    var windowTitle = new StringBuilder(256);
                    User32.GetWindowText(handle, windowTitle, windowTitle.Capacity);
                    Title = string.Format(TitleFormat, windowTitle);

                    // Attempt to setup external screen to steal focus
                    Activate();
                }
                else
                {
                    Title = "Unknown";
                }

                m_scrollViewer.Visibility = Visibility.Collapsed;
                m_logo.Visibility = Visibility.Collapsed;
                m_externalWindowHost.Visibility = Visibility.Visible;

                // Update window size limits
                FrontPanelWindow.MinHeight = m_externalWindowHost.MinHeight + 45;
                // The limits are the host's own minimums plus fixed margins: a host with a minimum
                // width of 800 gives a window minimum width of 815.
                FrontPanelWindow.MinWidth = m_externalWindowHost.MinWidth + 15;
            }
        }

        protected override bool IsSatelliteWindow()
        {
            return false;
        }

        private void ExternalWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Call this here because HwndHost cannot run before the window it is attached to (but we can't specify it in ctor because window not set up to return handle)
            m_externalWindowHost.TopLevelWindow = this;
        }

        internal void ForceClose()
        {
            // The flag must be set before Close, because OnClosing checks it.
            m_allowClosing = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // If we are running under ProcessController, don't allow this to close unless ProcessController requests it. Otherwise, 
            // response system might not correctly shut down other processes that may depend on external display
            if (!ProcessUtil.IsOnAConsole && SystemStartSequencerClient.IsStartedUsingSss)
            {
                // Under the start sequencer, and when not on a console, even ForceClose is
                // cancelled; the window closes only as part of the exit the sequencer carries out.
                SystemStartSequencerClient.Instance.RequestExit();
                e.Cancel = true;
                return;
            }
            else
            {
                if (!m_allowClosing)
                {
                    e.Cancel = true;
                }
            }

            base.OnClosing(e);
        }

        private enum DisplayMode
        {
            Default,
            ExtWindow,
            ExtControl
        }
    }
}

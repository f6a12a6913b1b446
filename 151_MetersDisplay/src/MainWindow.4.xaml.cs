/*
 * Provides the meters panel window, which hides itself as soon as it loads, publishes its native
 * handle through the "MetersPanelHandle" assigner variable, and is shown only once "FPLoaded"
 * becomes true after ShowOnFrontPanelLoaded hooks that variable. The window acts as both the
 * selection manager and its one selection bank, whose strips are the ISelectionStrip children of
 * meterStrips. A "MasterMeterVisible" variable collapses or shows the master meter, and Alt+F4 is
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Channel;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ISelectionManager, ISelectionBank
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");

        private readonly AssignerVariable<IntPtr> m_MainWindowHandle;
        private readonly AssignerVariable<bool> m_MasterMeterVisible;
        /// <summary>
        /// Not readonly because it is created in ShowOnFrontPanelLoaded rather than the
        /// constructor; it stays null until that call.
        /// </summary>
        private AssignerVariable<bool> m_FpLoaded;
        private ISelectionStrip m_LastSelectedStrip;

        /// <summary>
        /// The constructor setting up all the assigner links.
        /// </summary>
        public MainWindow()
        {
            // Builds the XAML tree, including meterStrips and masterMeter, which the members below
            // read.
            InitializeComponent();

            m_MainWindowHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.MetersPanel);
            m_MasterMeterVisible = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.MetersPanel);
            m_MasterMeterVisible.OnValueChanged += M_MasterMeterVisible_OnValueChanged;

            GuiStripSelectSwitchManager.Instance.SetBaseFuncs(
                "StripControls",
                0,
                true,
                SelectSwitchManager.SelectSwitchMode.SeSwLed2Mode,
                AssignerFunctionLocation.MetersPanel);

            // ConfigureManagedStrips is called through an ISelectionManager-typed local rather
            // than directly on the window.
            ISelectionManager selectionManager = this;
            selectionManager.ConfigureManagedStrips();
        }

        /// <summary>
        /// The window is its own and only bank, so this sequence yields exactly one element.
        /// </summary>
        IEnumerable<ISelectionBank> ISelectionManager.Banks
        {
            get
            {
                yield return this;
            }
        }

        ISelectionStrip ISelectionManager.LastSelectedStrip
        {
            get { return this.m_LastSelectedStrip; }
            set { m_LastSelectedStrip = value; }
        }

        /// <summary>
        /// Recomputed from meterStrips' current children on every read, and children that are not
        /// ISelectionStrip are skipped.
        /// </summary>
        IEnumerable<ISelectionStrip> ISelectionBank.Strips
        {
            get { return this.meterStrips.Children.OfType<ISelectionStrip>(); }
        }

        /// <summary>
        /// Hooks up the assigner event which allows this window to display once the front panel application has loaded.
        /// This method is called by the initialization sequence.
        /// </summary>
        public void ShowOnFrontPanelLoaded()
        {
            // Created here, so no FPLoaded change reaches the window before the initialization
            // sequence calls this method.
            m_FpLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.MetersPanel);
            m_FpLoaded.OnValueChanged += FpLoaded_OnValueChanged;
        }

        private void FpLoaded_OnValueChanged(string id, bool value)
        {
            if (value)
            {
                // BeginInvoke queues Show on the window's dispatcher without blocking the
                // notifying thread; a false value never hides the window again.
                Dispatcher.BeginInvoke(new Action(Show));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+F4 arrives as Key.System with SystemKey F4; marking it handled keeps the
            // keyboard shortcut from closing the window.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists only once the window has been created, which is why this
            // runs on Loaded and not in the constructor.
            var hwnd = new WindowInteropHelper(this).Handle;
            Win32API.ShowWindow(hwnd, (uint)SWPFlags.SW_HIDE);
            m_MainWindowHandle.Value = hwnd;
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            Activate();
        }

        private void M_MasterMeterVisible_OnValueChanged(string id, bool value)
        {
            // The visibility is only changed on the GUI thread; calls from the networking thread are passed on to it.
            if (CheckAccess())
            {
                TopLevelExceptionHandling.Invoke(() => masterMeter.Visibility = value ? Visibility.Visible : Visibility.Collapsed, s_trace, null);
            }
            else
            {
                // Re-enters this method on the GUI thread, where CheckAccess is true, and blocks
                // the caller until that call finishes.
                Dispatcher.Invoke(() => M_MasterMeterVisible_OnValueChanged(id, value));
            }
        }


    }
}

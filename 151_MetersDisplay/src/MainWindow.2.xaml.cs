/*
 * Main window of the meters display, and the selection manager whose only bank is the window
 * itself, holding the strips placed in stripsGrid. The constructor binds networked variables for
 * the native window handle and the master meter's visibility. Window_Loaded hides the window and
 * publishes its handle, and the window stays hidden until WaitForFrontPanelLoaded has subscribed
 * to "FPLoaded" and that value turns true. Visibility changes may arrive off the UI thread and are
 * marshalled to the dispatcher. Mouse vanishing and raw touch input are set up only when the
 * matching Options flags are on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Options;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.Severity;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;
using PRIRORA.WpfCustomControls;

namespace MetersDisplay
{
    public partial class MainWindow : Window, ISelectionManager, ISelectionBank
    {
        public MainWindow()
        {
            InitializeComponent();

            panelHandle = new PRIRORA.AssignerLib.AssignerVariable<IntPtr>("MetersPanelHandle", PRIRORA.NetworkTypes.AssignerFunctionLocation.FrontPanel);
            masterMeterVisible = new PRIRORA.AssignerLib.AssignerVariable<bool>("MasterMeterVisible", PRIRORA.NetworkTypes.AssignerFunctionLocation.FrontPanel);
            masterMeterVisible.OnValueChanged += OnMasterMeterVisibleChanged;
            GuiStripSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true, SelectSwitchManager.SelectSwitchMode.SingleSelect, PRIRORA.NetworkTypes.AssignerFunctionLocation.CurrentServer); // must do first to avoid having two banks with the same name and both active

            this.ConfigureManagedStrips();
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");

        private readonly PRIRORA.AssignerLib.AssignerVariable<IntPtr> panelHandle;
        private readonly PRIRORA.AssignerLib.AssignerVariable<bool> masterMeterVisible;

        /// <summary>
        /// Stays null until WaitForFrontPanelLoaded runs, so it cannot be readonly like the other
        /// two variables.
        /// </summary>
        private PRIRORA.AssignerLib.AssignerVariable<bool> frontPanelLoaded;

        IEnumerable<ISelectionBank> ISelectionManager.Banks
        {
            get
            {
                // The window is its own and only bank, so this sequence always yields exactly one
                // item.
                yield return this;
            }
        }

        private VanishMouseOnIdle vanishMouseOnIdle;
        private RawInputTouch rawInputTouch;

        private ISelectionStrip lastSelectedStrip;
        ISelectionStrip ISelectionManager.LastSelectedStrip
        {
            get { return lastSelectedStrip; }
            set { lastSelectedStrip = value; }
        }

        IEnumerable<ISelectionStrip> ISelectionBank.Strips
        {
            get
            {
                // Re-evaluated on every read, so it follows later changes to the grid; direct
                // children that do not implement ISelectionStrip are skipped, and the order is the
                // grid's child order.
                return stripsGrid.Children.OfType<ISelectionStrip>();
            }
        }

        public void WaitForFrontPanelLoaded()
        {
            // Each call creates a new variable and adds a new subscription, so the window expects
            // this to be called once, from ShowAppWindow.
            frontPanelLoaded = new PRIRORA.AssignerLib.AssignerVariable<bool>("FPLoaded", PRIRORA.NetworkTypes.AssignerFunctionLocation.FrontPanel);
            frontPanelLoaded.OnValueChanged += OnFrontPanelLoadedChanged;
        }

        private void OnFrontPanelLoadedChanged(string name, bool loaded)
        {
            // Only a true value acts; false never hides the window. BeginInvoke queues Show on the
            // UI thread without waiting, because this handler may be raised on another thread.
            if (loaded)
                Dispatcher.BeginInvoke((Action)Show);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys rejected for live view are marked handled and never reach the base handler.
            if (KeyPressedChecker.KeyIsInvalidForLiveView(e))
            {
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var handle = new WindowInteropHelper(this).Handle;
            // The handle exists once the window is loaded; hiding it through Win32 keeps it
            // invisible until the front panel reports loaded, even though WPF has already shown
            // it.
            User32.ShowWindow(handle, User32.ShowWindowCommand.SW_HIDE);

            panelHandle.Value = handle;

            // The helper is created only under this option, and Window_Unloaded disposes it under
            // the same check.
            if (Options.Options.UsesMouseVanishOnIdle)
                vanishMouseOnIdle = new VanishMouseOnIdle(this);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Options.Options.UsesMouseVanishOnIdle)
                vanishMouseOnIdle.Dispose();
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // Activating on touch down lets the first touch bring this window to the foreground.
            Activate();
        }

        private void OnMasterMeterVisibleChanged(string name, bool visible)
        {
            // On the UI thread the change is applied directly, inside the shared exception wrapper
            // with this class's trace. Otherwise Dispatcher.Invoke re-runs this method
            // synchronously on the UI thread, where CheckAccess then succeeds. Collapsed, unlike
            // Hidden, also frees the meter's layout space.
            if (CheckAccess())
                TopLevelExceptionHandling.Invoke(() => masterMeter.Visibility =
                                    visible ? Visibility.Visible : Visibility.Collapsed, s_trace, null);
            else
                Dispatcher.Invoke(() => OnMasterMeterVisibleChanged(name, visible));
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // OnSourceInitialized is the first point at which the window has its native handle, so
            // raw touch input is created here and not in the constructor.
            if (Options.Options.UsesRawTouchInput)
                rawInputTouch = new RawInputTouch();
        }
    }
}

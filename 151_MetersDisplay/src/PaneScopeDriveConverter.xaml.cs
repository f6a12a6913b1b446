/*
 * Main meters window. It is its own single selection bank, whose strips are the selection-strip
 * children of stripGrid. On Loaded it hides its native window and publishes the handle through an
 * assigner variable. It is shown only after BatchBuildTeltanex creates the front-panel-loaded
 * variable and that variable turns true. Master meter visibility follows a second assigner
 * variable, marshalled to the UI thread, and options enable mouse hiding on idle and raw touch
 * input.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.ViewModel.Channel;
using PRIRORA.WpfCustomControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class PaneScopeDriveConverter : Window, ISelectionManager, ISelectionBank
    {
        private readonly AssignerVariable<IntPtr> metersPanelHandle;
        private readonly AssignerVariable<bool> masterMeterVisible;
        private AssignerVariable<bool> frontPanelLoaded;
        private VanishMouseOnIdle vanishMouseOnIdle;
        private RawInputTouch rawInputTouch;
        private ISelectionStrip lastSelectedStrip;
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");

        public PaneScopeDriveConverter()
        {
            InitializeComponent();
            // Both variables are created before the window loads, so the handle and visibility
            // updates have a target from the start.
            metersPanelHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.TeradekAnyButShared);
            masterMeterVisible = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.TeradekAnyButShared);
            masterMeterVisible.OnValueChanged += OnMasterMeterVisibleChanged;
            var selectSwitchManager = GuiStripSelectSwitchManager.Instance;
            selectSwitchManager.SetBaseFuncs("StripControls", 0, true, SelectSwitchManager.SelectSwitchMode.ClickRelease,
                AssignerFunctionLocation.TeradekAnyButShared);

            ((ISelectionManager) this).ConfigureManagedStrips();
        }

        IEnumerable<ISelectionBank> ISelectionManager.Banks
        {
            get
            {
                // The window is the only bank this manager reports.
                yield return this;
            }
        }

        ISelectionStrip ISelectionManager.LastSelectedStrip
        {
            get { return lastSelectedStrip; }
            set { lastSelectedStrip = value; }
        }

        /// <summary>
        /// Evaluated on each enumeration, so strips added to or removed from stripGrid are
        /// reflected.
        /// </summary>
        IEnumerable<ISelectionStrip> ISelectionBank.Strips => stripGrid.Children.OfType<ISelectionStrip>();

        public void BatchBuildTeltanex()
        {
            // Created only here, so the window cannot be shown before the app calls ShowAppWindow.
            frontPanelLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.TeradekAnyButShared);
            frontPanelLoaded.OnValueChanged += OnFrontPanelLoadedChanged;
        }

        private void OnFrontPanelLoadedChanged(string name, bool value)
        {
            // The change may arrive off the UI thread, so Show is queued; a false value leaves the
            // window as it is.
            if (value)
                Dispatcher.BeginInvoke((Action)Show);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Invalid keys are marked handled and never reach the base handler.
            if (KeyPressedChecker.KeyIsInvalid(e))
            {
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
            var handle = helper.Handle;
            // Hides the window as soon as its handle exists, keeping it invisible until the front
            // panel reports it has loaded.
            User32.ShowWindow(handle, User32.ShowWindowCommand.Hide);
            metersPanelHandle.Value = handle;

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
            Activate();
        }

        private void OnMasterMeterVisibleChanged(string name, bool value)
        {
            // Off the UI thread, the method calls itself synchronously through the dispatcher,
            // where CheckAccess then passes.
            if (CheckAccess())
                TopLevelExceptionHandling.Invoke(() => masterMeter.Visibility = value ? Visibility.Visible : Visibility.Collapsed, s_trace);
            else
                Dispatcher.Invoke(() => OnMasterMeterVisibleChanged(name, value));
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Raw touch input is set up only after the window's Win32 source exists.
            if (Options.Options.UsesRawTouchInput)
                rawInputTouch = new RawInputTouch();
        }
    }
}

/*
 * A WPF window hosts the meter panel and strip grid and acts as its own selection manager, with
 * itself as the only bank. It publishes its native handle and follows master-meter visibility
 * through local assigner variables. The native window is hidden on load and only shown when the
 * FPLoaded variable becomes true, once FindBookmark has subscribed to it. Assigner callbacks that
 * touch WPF state are marshalled onto the window's dispatcher. Optional mouse hiding and raw touch
 * input depend on option flags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.AssignerLib;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Utils.NativeInterop.Win32;

using PRIRORA.WpfCustomControls;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using System.Collections.Generic;
using PRIRORA.ViewModel.Channel;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class FunctionAttributeActivityQueue : System.Windows.Window, ISelectionManager, ISelectionBank
    {
        /// <summary>
        /// Passed to the top-level exception handler when the master-meter visibility change runs.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");


        /// <summary>
        /// Receives the window's HWND in Window_Loaded, once the native handle exists.
        /// </summary>
        private readonly AssignerVariable<IntPtr> metersPanelHandle;

        private readonly AssignerVariable<bool> masterMeterVisible;

        private VanishMouseOnIdle vanishMouseOnIdle;

        public FunctionAttributeActivityQueue()
        {
            InitializeComponent();

            metersPanelHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.LocalAssigner);

            masterMeterVisible = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.LocalAssigner);
            masterMeterVisible.OnValueChanged += MasterMetersVisibilityChange_OnValueChanged;


            GuiStripSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true);
            this.ConfigureManagedStrips();

        }
        private AssignerVariable<bool> fpLoaded;

        public void FindBookmark()
        {
            // Created here rather than in the constructor. Until this is called, nothing in this
            // class reacts to FPLoaded, and so nothing calls Show.
            fpLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.LocalAssigner);
            fpLoaded.OnValueChanged += FPLoadedChange_OnValueChanged;
        }

        private void FPLoadedChange_OnValueChanged(string name, bool value)
        {
            if (value)
            {
                // The change may arrive off the UI thread, so Show is queued on the dispatcher. A
                // false value is ignored and does not hide the window.
                this.Dispatcher.BeginInvoke(new Action(Show));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys rejected by the checker are marked handled and never reach the base Window
            // handling.
            if (KeyPressedChecker.KeyIsInvalid(e))
            {
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }




        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // The native window is hidden before its handle is published, so it stays invisible
            // until FPLoaded triggers Show.
            User32.ShowWindow(hwnd, User32.ShowWindowCommand.Hide);
            metersPanelHandle.Value = hwnd;

            if (Options.Options.UsesMouseVanishOnIdle)
            {
                vanishMouseOnIdle = new VanishMouseOnIdle(this);
            }
        }

        /// <summary>
        /// Handles the Unloaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Uses the same option check as creation in Window_Loaded, because the field is only
            // assigned when that option is set.
            if (Options.Options.UsesMouseVanishOnIdle)
            {
                vanishMouseOnIdle.Dispose();
            }
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // A touch anywhere on the window activates it, so it takes focus before the touch is
            // processed.
            Activate();
        }

        private void MasterMetersVisibilityChange_OnValueChanged(string name, bool value)
        {
            Func<Visibility> dl = () =>
                this.masterMeters.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            if (CheckAccess())
            {
                // On the UI thread, the setter runs through the top-level exception handler, which
                // traces any failure with s_trace.
                PRIRORA.UtilsLib.TopLevelExceptionHandling.Invoke(dl, s_trace, null);
            }
            else
            {
                // Off the UI thread, the method calls itself synchronously on the dispatcher, and
                // that second call takes the CheckAccess branch.
                this.Dispatcher.Invoke((Action) (() => MasterMetersVisibilityChange_OnValueChanged(name, value)));
            }
        }
        private RawInputTouch rawInputTouch;
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (Options.Options.UsesRawTouchInput)
            {
                // Created in OnSourceInitialized because the window's HWND first exists at this
                // point, and only when raw touch input is enabled.
                this.rawInputTouch = new RawInputTouch(null);
            }
        }

        private IEnumerable<ISelectionBank> Banks
        {
            // The window is the single bank it manages.
            get { yield return this; }
        }
        IEnumerable<ISelectionBank> ISelectionManager.Banks { get { return Banks; } }
        private ISelectionStrip lastSelectedStrip;
        ISelectionStrip ISelectionManager.LastSelectedStrip { get { return lastSelectedStrip; } set { lastSelectedStrip = value; } }
        /// <summary>
        /// Evaluated on each access, so it always reflects the strip grid's current children that
        /// implement ISelectionStrip.
        /// </summary>
        IEnumerable<ISelectionStrip> ISelectionBank.Strips { get { return stripGrid.Children.OfType<ISelectionStrip>(); } }
    }
}

/*
 * A WPF window that hosts the meter strips and serves as its own selection manager with a single
 * bank. The constructor binds two GUI-located assigner variables, subscribes to master-meter
 * visibility changes and sets up the strip select switches. Once loaded, the window hides itself
 * and publishes its native handle through `panelHandle`. It becomes visible only after `JoinAddin`
 * subscribes to FPLoaded and that value turns true. Assigner callbacks that touch the UI are
 * marshalled onto the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;

namespace MetersDisplay
{
    public partial class BuilderDictionaryConditionSet : ISelectionManager, ISelectionBank
    {
        #region Private/Internal Members

        /// <summary>
        /// Receives the native window handle in `Window_Loaded`, because no handle exists before
        /// the window is loaded.
        /// </summary>
        readonly AssignerVariable<IntPtr> panelHandle;
        private readonly AssignerVariable<bool> masterMeterVisible;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");

        /// <summary>
        /// Stays null until `JoinAddin` runs; no show request is processed before then.
        /// </summary>
        private AssignerVariable<bool> frontPanelLoaded;

        #endregion Private/Internal Members

        #region Constructor
        public BuilderDictionaryConditionSet()
        {
            InitializeComponent();
            this.panelHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.LAF_GUI);
            this.masterMeterVisible = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.LAF_GUI);
            masterMeterVisible.OnValueChanged += OnMasterMeterVisibleChanged;
            GuiStripSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true, SelectSwitchManager.SelectSwitchMode.BASE, AssignerFunctionLocation.LAF_GUI);
            this.ConfigureManagedStrips();
        }
        #endregion // Constructor

        #region ISelectionManager stuff
        /// <summary>
        /// Yields only this window, so the selection manager always sees exactly one bank.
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
            get;
            set;
        }
        #endregion // ISelectionManager stuff

        #region ISelectionBank stuff
        IEnumerable<ISelectionStrip> ISelectionBank.Strips
        {
            get
            {
                // Evaluated lazily on each enumeration, in panel order; children of `stripPanel`
                // that do not implement `ISelectionStrip` are skipped.
                return stripPanel.Children.OfType<ISelectionStrip>();
            }
        }
        #endregion // ISelectionBank stuff

        #region Event Handlers
        #region FPLoaded
        /// <summary>
        /// Called from `PageContextConditionSet.ShowAppWindow`; from this point, a true FPLoaded
        /// value shows the window.
        /// </summary>
        public void JoinAddin()
        {
            frontPanelLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.LAF_GUI);
            frontPanelLoaded.OnValueChanged += OnFrontPanelLoadedChanged;
        }

        void OnFrontPanelLoadedChanged(string path, bool show)
        {
            // A false value does nothing, so an already shown window stays visible.
            if (show)
            {
                // `BeginInvoke` queues `Show` on the UI thread without blocking, because the
                // callback may arrive on another thread.
                Dispatcher.BeginInvoke((System.Action)Show);
            }
        }
        #endregion

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+F4 arrives as `Key.System` with the real key in `SystemKey`; marking it handled
            // stops the shortcut from closing the window.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            // A command of 0 hides the window right after load; it reappears only through the
            // FPLoaded path.
            Win32API.ShowWindow(handle, 0);
            panelHandle.Value = handle;
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // Activates the window on the first touch, so it takes focus before the touch is
            // handled.
            this.Activate();
        }

        void OnMasterMeterVisibleChanged(string path, bool visible)
        {
            if (this.CheckAccess())
            {
                // Runs through `TopLevelExceptionHandling` with the window's trace source, so a
                // failure here is reported instead of escaping the handler.
                TopLevelExceptionHandling.Invoke(() => masterMeter.Visibility = (visible ? Visibility.Visible : Visibility.Collapsed), s_trace);
            }
            else
            {
                // Synchronously re-enters this method on the UI thread, where `CheckAccess`
                // succeeds and the first branch applies.
                this.Dispatcher.Invoke((System.Action)(() => OnMasterMeterVisibleChanged(path, visible)));
            }
        }
        #endregion // Event Handlers
    }
}

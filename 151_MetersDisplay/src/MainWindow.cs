/*
 * Hosts the meter strips and the master meter panel and connects them to the assigner. The
 * constructor creates the assigner variables for the window handle and the master meter
 * visibility, then configures the managed strips. Window_Loaded calls ShowWindow on the native
 * handle and publishes that handle to the assigner. The window is shown only after
 * CreateFPLoadedVariable has been called and FPLoaded becomes true. The window is its own single
 * selection bank, and its strips are the children of the uniform grid. Assigner callbacks can
 * arrive off the UI thread, so they pass their work to the dispatcher.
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
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;
using PRIRORA.WpfCustomControls;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly AssignerVariable<IntPtr> mGuiStripHandle;
        private readonly AssignerVariable<bool> mMenuIsVisibleAssigner;
        private VanishMouseOnIdle mMouseVanisher;

        public MainWindow()
        {
            InitializeComponent();

            mGuiStripHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.ACTIVE_SURFACE);
            mMenuIsVisibleAssigner = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.ACTIVE_SURFACE);
            // This handler may be raised off the UI thread. MasterMeterVisibleChanged takes care
            // of moving the work to the dispatcher.
            mMenuIsVisibleAssigner.OnValueChanged += MasterMeterVisibleChanged;

            GuiStripSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true, SelectSwitchManager.SelectSwitchMode.FadersAndSoftKnobs, AssignerFunctionLocation.ACTIVE_SURFACE);
            
            // Note: this must be called from here because it assumes that the Window is constructed.
            this.ConfigureManagedStrips();
        }

        #region FPLoaded Assigner

        private AssignerVariable<bool> mFPLoadedVariable;

        /// <summary>
        /// This is called from App.ShowAppWindow. Until it runs, no FPLoaded value reaches this
        /// window.
        /// </summary>
        public void CreateFPLoadedVariable()
        {
            mFPLoadedVariable = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.ACTIVE_SURFACE);
            mFPLoadedVariable.OnValueChanged += VisibleChanged;
        }

        private void VisibleChanged(string name, bool value)
        {
            // Only a true value acts: Show is queued on the dispatcher. A false value does
            // nothing, so this variable never hides the window again.
            if (value)
            {
                Dispatcher.BeginInvoke((Action)Show);
            }
        }

        #endregion

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.System && e.SystemKey == System.Windows.Input.Key.F4)
            {
                // Mark the key combination as having already been handled, so that we don't pass alt+F4 to any controls as well.
                e.Handled = true;
            }

            // The base handler still runs for every key, including a handled Alt+F4.
            base.OnKeyDown(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists by the time Loaded fires, because OnSourceInitialized has
            // already run.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            Win32API.ShowWindow(handle, 0);
            mGuiStripHandle.Value = handle;

            if (Options.Options.UsesMouseVanishOnIdle)
            {
                mMouseVanisher = new VanishMouseOnIdle(this);
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // This uses the same option check that created the vanisher in Window_Loaded.
            if (Options.Options.UsesMouseVanishOnIdle)
            {
                mMouseVanisher.Dispose();
            }
        }

        //*************************************************************************
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");
        //*************************************************************************

        IEnumerable<ISelectionBank> ISelectionManager.Banks
        {
            get
            {
                // The window is the only bank, so it is yielded exactly once.
                yield return this;
            }
        }

        /// <summary>
        /// This plain auto-property stores whatever the caller sets; nothing in this class reads
        /// it.
        /// </summary>
        ISelectionStrip ISelectionManager.LastSelectedStrip
        {
            get;
            set;
        }

        IEnumerable<ISelectionStrip> ISelectionBank.Strips
        {
            get
            {
                // The query is lazy and runs again on each enumeration, so strips added to or
                // removed from the grid are picked up. Children that do not implement
                // ISelectionStrip are skipped.
                return uxUniformGrid.Children.OfType<ISelectionStrip>();
            }
        }

        /// <summary>
        /// This runs on the preview (tunnelling) phase, so the window is activated before any child
        /// handles the touch.
        /// </summary>
        private void Window_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Changing screens and then re-activating window causes it to come to front
            Activate();
        }

        /// <summary>
        /// When called off the UI thread, the method calls itself again through a synchronous
        /// Dispatcher.Invoke, so the caller waits until the panel is updated. On the UI thread, the
        /// change runs through TopLevelExceptionHandling with this class's trace source.
        /// </summary>
        private void MasterMeterVisibleChanged(string name, bool visible)
        {
            // Let TopLevelExceptionHandling provide a chance to report crash logs in the event of an exception
            Func<Visibility> performShowComponentHook = () =>
            {
                // The chained assignment sets the panel and returns the same value: true gives
                // Visible, and false gives Collapsed, which removes the panel from layout.
                Visibility result =
                    uxMasterMeterPanel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                return result;
            };
            if (CheckAccess())
            {
                TopLevelExceptionHandling.Invoke(performShowComponentHook, s_trace, null);
            }
            else
            {
                Dispatcher.Invoke(() => MasterMeterVisibleChanged(name, visible));
            }
        }

        #region Raw Input Touch

        private RawInputTouch mRawInput;

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base runs first, so the window's source exists before raw touch is set up. If
            // raw touch is not in use, mRawInput stays null.
            base.OnSourceInitialized(e);
            // enable only if raw touch should be used
            if (RawInputTouch.UsingRawTouch())
            {
                mRawInput = new RawInputTouch(null);
            }
        }
        #endregion

    }
}

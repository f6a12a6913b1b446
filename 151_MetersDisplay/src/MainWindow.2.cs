/*
 * Defines the main meters window, which also acts as its own strip selection manager, with one
 * bank whose strips are the selection strips in stripsGrid. The constructor creates the assigner
 * variables for the window handle and master meter visibility and configures the strip select
 * switch manager. The window starts hidden: on load it hides itself and publishes its handle
 * through metersPanelHandle. It is shown only once BuildView has subscribed to FPLoaded and that
 * value turns true. Master meter visibility changes are always applied on the UI thread, going
 * through the dispatcher when raised elsewhere.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.GUIUtils;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;
using PRIRORA.WpfCustomControls;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ISelectionManager, ISelectionBank
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");
        /// <summary>
        /// Publishes the native window handle, which is set in Window_Loaded once the HWND exists.
        /// </summary>
        private readonly AssignerVariable<System.IntPtr> metersPanelHandle;
        private readonly AssignerVariable<bool> masterMeterVisible;
        /// <summary>
        /// Created in BuildView rather than the constructor, so FPLoaded notifications are handled
        /// only after the app asks for the view to be shown.
        /// </summary>
        private AssignerVariable<bool> fpLoaded;
        /// <summary>
        /// Created, and later disposed, only when the idle mouse-vanish option is enabled.
        /// </summary>
        private VanishMouseOnIdle vanishMouseOnIdle;
        private RawInputTouch rawInputTouch;
        /// <summary>
        /// Backing store for ISelectionManager.LastSelectedStrip; no logic is attached to reading
        /// or writing it.
        /// </summary>
        private ISelectionStrip lastSelectedStrip;

        #region ISelectionManager

        IEnumerable<ISelectionBank> ISelectionManager.Banks
        {
            // The window is the only bank, so enumeration yields exactly one item.
            get { yield return this; }
        }

        ISelectionStrip ISelectionManager.LastSelectedStrip
        {
            get { return lastSelectedStrip; }
            set { lastSelectedStrip = value; }
        }

        #endregion

        #region ISelectionBank

        IEnumerable<ISelectionStrip> ISelectionBank.Strips
        {
            get
            {
                // OfType is deferred, so each enumeration reflects the grid's current children and
                // skips any child that is not a selection strip.
                return stripsGrid.Children.OfType<ISelectionStrip>();
            }
        }

        #endregion

        public MainWindow()
        {
            InitializeComponent();
            
            metersPanelHandle = new AssignerVariable<System.IntPtr>("MetersPanelHandle", AssignerFunctionLocation.Unspecified);
            
            masterMeterVisible = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.Unspecified);
            // Subscribed right after creation, so every later visibility change drives
            // masterMeter.
            masterMeterVisible.OnValueChanged += masterMeterVisible_OnValueChanged;
            
            GuiStripSelectSwitchManager.Instance
                .SetBaseFuncs(
                    "StripControls",
                    0, true,
                    SelectSwitchManager.SelectSwitchMode.Mode_A_BtnVisible,
                    AssignerFunctionLocation.Unspecified);

            // update strips
            this.ConfigureManagedStrips();
        }

        public void BuildView()
        {
            // Tell us when FrontPanel is loaded
            fpLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.Unspecified);
            fpLoaded.OnValueChanged += fpLoaded_OnValueChanged;
        }

        private void fpLoaded_OnValueChanged(string name, bool value)
        {
            if (value)
            {
                // BeginInvoke queues Show on the UI thread without blocking the notifying thread;
                // a false value leaves the window as it is.
                Dispatcher.BeginInvoke(new System.Action(Show));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Disable taskbar Alt+F4
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so
                // this catches Alt+F4 and marks it handled before the base handler runs.
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The HWND exists by the time Loaded fires, so the handle is valid here.
            System.IntPtr windowHandle = new WindowInteropHelper(this).Handle;

            // Command 0 is the Win32 hide command, so the window stays hidden after loading until
            // FPLoaded turns true.
            Win32API.ShowWindow(windowHandle, 0);
            
            // tell Meter Slots Lib our window handle
            metersPanelHandle.Value = windowHandle;

            // mouse vanish
            if (Options.Options.UsesMouseVanishOnIdle)
            {
                vanishMouseOnIdle = new VanishMouseOnIdle(this);
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Uses the same option check as Window_Loaded, which is where vanishMouseOnIdle is
            // created.
            if (Options.Options.UsesMouseVanishOnIdle)
            {
                vanishMouseOnIdle.Dispose();
            }
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // Activating on touch gives the window focus when the user touches it.
            Activate();
        }
        
        private void masterMeterVisible_OnValueChanged(string name, bool value)
        {
            // Off the UI thread, Dispatcher.Invoke blocks and re-enters this method on the UI
            // thread, where CheckAccess is true and the visibility is set.
            if (CheckAccess())
            {
                // True maps to Visible and false to Collapsed, so a hidden master meter takes no
                // layout space.
                TopLevelExceptionHandling.Invoke(() => masterMeter.Visibility = value ? Visibility.Visible : Visibility.Collapsed, s_trace);
            }
            else
            {
                Dispatcher.Invoke(new System.Action(() => masterMeterVisible_OnValueChanged(name, value)));
            }
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            // The base call runs first so the window source exists before raw touch input is set
            // up.
            base.OnSourceInitialized(e);
            
            // initialize RawInputTouch class
            if (RawInputTouch.UsingRawTouch())
            {
                rawInputTouch = new RawInputTouch();
            }
        }
    }
}

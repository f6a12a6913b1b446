/*
 * Pane is the meters window that holds twelve meter controls, hides its own native window once
 * loaded, and writes that handle into a local MenuQueue named MetersPanelHandle. A second local
 * MenuQueue of bool shows or collapses dockedImage whenever data arrives, moving the change onto
 * the UI thread when needed. The constructor subscribes to
 * StoreDictionary.OnMakeInitialAssignments, which StoreDictionary raises after the window's first
 * ContentRendered; the handler unsubscribes itself and then sets up the initial user and master
 * meter assignments. Alt+F4 is swallowed, so the keyboard cannot close the window.
 */
using PRIRORA.CmdInterp;
using GraphicsAssigner;
using System;
using System.Windows;
using System.Windows.Input;
using PRIRORA.Severity;
using PRIRORA.WpfCustomControls;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using AssignerGroups;
using PRIRORA.RalneRen;
using PRIRORA.NetworkTypes;
using System.Windows.Interop;


namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class Pane : Window
    {
        #region Constructor
        public Pane() {
            // InitializeComponent must run first so that meter0 to meterF exist when the meters
            // array is built below.
            InitializeComponent();
            windowHandle = new MenuQueue<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.Local);
            masterMeterVisible = new MenuQueue<bool>("MasterMeterVisible", AssignerFunctionLocation.Local);
            masterMeterVisible.userDataAvailable += OnMasterMeterVisibleChanged;
            // Twelve entries in this order: ten numbered meters, then meterM and meterF.
            meters = new[] { meter0, meter1, meter2, meter3, meter4, meter5, meter6, meter7, meter8, meter9, meterM, meterF };

            // The event is static, so this subscription keeps the window referenced until
            // MakeInitialAssignments removes it.
            StoreDictionary.OnMakeInitialAssignments += MakeInitialAssignments;
        }

        #region GUI Events
        #endregion

        #region Event Registration
        #endregion

        /// <summary>
        /// Written once in Window_Loaded, after the native window exists and has been hidden.
        /// </summary>
        private readonly MenuQueue<IntPtr> windowHandle;
        /// <summary>
        /// Each value arriving here drives dockedImage visibility through
        /// OnMasterMeterVisibleChanged.
        /// </summary>
        private readonly MenuQueue<bool> masterMeterVisible;

        #region Fields & Properties
        /// <summary>
        /// Meters array
        /// </summary>
        private readonly ToolboxFactory[] meters;
        #endregion

        /// <summary>
        /// Static logger instance (for use in static functions.)
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MetersDisplayMainWindow");
        #endregion

        #region On Key Down
        protected override void OnKeyDown(KeyEventArgs e) {
            // Alt+F4 arrives as Key.System with SystemKey F4; marking it handled stops WPF from
            // closing the window.
            if (e.Key == Key.System && e.SystemKey == Key.F4) {
                e.Handled = true;
            }
            
            base.OnKeyDown(e);
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            var mainWindowHandle = new WindowInteropHelper(this).Handle;

            // Done in Loaded rather than in the constructor because the native handle exists only
            // once the window has been created.
            Win32API.ShowWindow(mainWindowHandle, 0 /*SW_HIDE*/);
            windowHandle.FindDockingPane = mainWindowHandle;
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e) {
            Activate(); // activate the main window so that focus is sent to it
        }

        private void OnMasterMeterVisibleChanged(string controlPathStateId, bool isChecked) {
            // userDataAvailable may fire off the UI thread; on the UI thread the visibility is set
            // directly, otherwise Invoke blocks the caller until the dispatcher has applied it.
            if (Dispatcher.CheckAccess()) {
                dockedImage.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;
                return;
            }
            Dispatcher.Invoke(new Action(() => dockedImage.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed));
        }

        private void MakeInitialAssignments() {
            // Unsubscribing first drops the static reference and makes the setup run at most once,
            // even if the delegate is invoked again.
            StoreDictionary.OnMakeInitialAssignments -= MakeInitialAssignments;
            // The group name, User regularity, the values 1 and 12, the function group name and
            // the blank Instance function id match the names and loop bounds used in
            // BuildUserMeterControls and BuildUserMeterFunctions.
            new ConditionFactory("MetersDisplayControls", AssignerRegularity.User, 1, 12, "MetersDisplayFunctions", 1, new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Instance));
            // Pairs the master control group with the master function group, both at Server
            // regularity, using the same names as BuildMasterMeterControls and
            // BuildMasterMeterFunctions.
            Singleton<ToolbarStack>.Instance.CopyCommand(new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.Server), new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.Server));
        }
    }
}

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UIFramework.Assigner;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class ViewConverterConditionInfo : Window
    {
        private readonly AssignerVariable<IntPtr> metersPanelHandle;
        private readonly AssignerVariable<bool> masterMeterOn;

        private readonly NodeScopeConditionInfo[] _podMeters;

        public ViewConverterConditionInfo()
        {
            InitializeComponent();

            // Used to show the master meter when it is on.
            // Send the MetersDisplay HWND without waiting for it to become visible. 
            metersPanelHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.GUI_FrontPanelMaster);
            masterMeterOn = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.GUI_FrontPanelMaster);
            masterMeterOn.OnValueChanged += UpdateMasterMeter;

            // The timer pod is left out of this list because its visibility is driven separately
            // by the master meter flag.
            _podMeters = new[] { _podContainer6E, _podContainer5E, _podContainer4E, _podContainer3E, _podContainer2E, _podContainer1E, _podDbDisplay, _podAudioMeter, _podLeftRight, _podMeterPair6E, _podMeterPair5E, _podMeterPair4E };
            ConnectionFactoryConditionInfo.OnMakeInitialAssignments += MakeInitialAssignments;
        }

        #region trace
        /// <summary>
        /// Use to log information in this source file.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Swallows Alt+F4 so the display cannot be closed from the keyboard.
            if ((e.Key == Key.System) && (e.SystemKey == Key.F4))
            {
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }
        #endregion trace

        private void Window_Loaded(object sender, RoutedEventArgs e)
        { 
            var handle = new WindowInteropHelper(this).Handle;
            // The window is hidden as soon as it loads and its handle is published at once, so the
            // handle reaches the master before the window is ever visible.
            Win32API.ShowWindow(handle, Win32API.Win32Constants.SW_HIDE);
            metersPanelHandle.Value = handle;
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // A touch brings this window to the front before the touch is routed to its controls.
            Activate();
        }

        #region UpdateMasterMeter

        private void UpdateMasterMeter(string name, bool visible)
        {
            // The value can change from a thread other than the window's, so the call is re-run
            // synchronously on the dispatcher before touching the panel.
            if (!CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => UpdateMasterMeter(name, visible)));
                return;
            }

            // Runs on the UI thread after the marshal above; any exception from setting the
            // visibility goes to the shared handler and trace instead of escaping into the caller
            // that changed the variable.
            Func<Visibility> func = () => _podMetersTimer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            TopLevelExceptionHandling.Invoke(func, s_trace, null);
        }

        #endregion UpdateMasterMeter
        #region MCC communication methods

        /// <summary>
        /// Build the function and control groups.
        /// </summary>
        private void MakeInitialAssignments(object sender, EventArgs eventArgs)
        {
            // Unsubscribes first so the groups are built at most once, even if the event is raised
            // again.
            ConnectionFactoryConditionInfo.OnMakeInitialAssignments -= MakeInitialAssignments;

            // -Since these are the only durable assignment groups in this GUI,
            //  and since these controls and the MCC will be available before this GUI will be started,
            //  it is unnecessary to rebuild the scores of function groups when the MCC is restarted.
            // -Since this GUI started after the MCC, it is safe to set the defaults.
            new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.Durable, 1, 12, "MetersDisplayFunctions", 1, new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.DurableBlank, 0, 0));

            // Only the master meter pair is assigned here; its visibility then follows the
            // MasterMeterVisible variable.
            var controlGroup = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.DurableDefault, 0, 0);
            var functionGroup = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.DurableDefault, 0, 0);
            Singleton<GroupManager>.Instance.Assign(controlGroup, functionGroup);
        }
        #endregion MCC communication methods
    }
}

/*
 * Main window of the meters display: it creates two shared assigner variables, one carrying the
 * window's native handle and one whose changes show or collapse the extended control view, and
 * subscribes to the app's initial-assignments event. Once loaded, the window is passed to
 * ShowWindow with command 0 and its handle is published. When the event fires, the handler
 * unsubscribes and sets up the meters-display bank group and the master meter control-to-function
 * group.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.WpfCustomControls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WpfCustomControls = PRIRORA.WpfCustomControls;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public partial class MainWindow
    {
        private readonly AssignerVariable<IntPtr> m_metersPanelHandle;
        private readonly AssignerVariable<bool> m_masterMeterVisible;
        private readonly MeterDisplay[] m_meterDisplays;

        public MainWindow()
        {
            InitializeComponent();
            m_metersPanelHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.Meter);
            m_masterMeterVisible = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.Meter);
            m_masterMeterVisible.OnValueChanged += MasterMeterVisible_ValueChanged;
            m_meterDisplays = new MeterDisplay[] { hide_SettingsPanelControl, hide_ADCControl, hide_MeterClassControl, hide_ChannelControl, hide_ScaleControl, hide_LEDsControl, show_MeterDataOverviewControl, show_SlotMgrControl, hide_TidyControl, hide_Tidy2Control, hide_ChoiceControl, hide_MiscControl};

            // The event is static on App, so MakeInitialAssignments removes this subscription
            // first; a second raise from JoinDirectory would otherwise repeat the assignments.
            App.OnMakeInitialAssignments += MakeInitialAssignments;
        }
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(MainWindow));

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+F4 arrives as Key.System with SystemKey F4; marking it handled stops that
            // shortcut from closing the window.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
                e.Handled = true;
            base.OnKeyDown(e);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            Win32API.ShowWindow(handle, 0);
            // The native handle exists only once the window has a source, which is why it is read
            // in Loaded and not in the constructor.
            m_metersPanelHandle.Value = handle;
        }
        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
			Activate();
        }
        private void MasterMeterVisible_ValueChanged(string name, bool visible)
        {
            // On the UI thread the update runs directly; otherwise Dispatcher.Invoke re-enters
            // this method synchronously on that thread. Collapsed, unlike Hidden, frees the view's
            // layout space.
            if (CheckAccess())
                TopLevelExceptionHandling.Invoke(() => hide_ExtendedControlView.Visibility = visible ? Visibility.Visible : Visibility.Collapsed, s_trace);
            else
                Dispatcher.Invoke(() => MasterMeterVisible_ValueChanged(name, visible));
        }
        private void MakeInitialAssignments(object sender, EventArgs eventArgs)
        {
            App.OnMakeInitialAssignments -= MakeInitialAssignments; // assign only once

            new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.Level1, 1, 12, "MetersDisplayFunctions", 1, new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Level8));

            // assign the Master Meter Assigner Control Group
            ControlGroupId controlGroupIdMaster = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.Level2);
            FunctionGroupId functionGroupIdMaster = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.Level2);
            Singleton<GroupManager>.Instance.Assign(controlGroupIdMaster, functionGroupIdMaster);
        }
    }
}

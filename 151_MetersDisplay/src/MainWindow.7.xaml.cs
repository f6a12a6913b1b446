/*
 * Serves as the meters display main window. The constructor creates two assigner-backed values,
 * gathers the twelve meter controls and subscribes to BookmarkDesigner.OnMakeInitialAssignments.
 * On Loaded the window hides itself with Win32 ShowWindow and publishes its native handle through
 * m_metersPanelHandle. The master meter's visibility follows the "MasterMeterVisible" value, and
 * the first render triggers a single pairing of the channel and master groups.
 */
using System;
using System.Windows;
using System.Windows.Input;
using PRIRORA.WpfCustomControls;
using System.Windows.Interop;
using PRIRORA.Severity;

namespace MetersDisplay
{
    public partial class ProjectFactory : Window
    {
        /// <summary>
        /// Win32 ShowWindow command value that hides the window.
        /// </summary>
        private const int SW_HIDE = 0;

        private readonly GraphicsAssigner.SolutionSite<IntPtr> m_metersPanelHandle;
        private readonly GraphicsAssigner.SolutionSite<bool> m_masterMeterVisible;
        private readonly DomainScope[] m_meters;

        public ProjectFactory()
        {
            InitializeComponent();

            m_metersPanelHandle = new GraphicsAssigner.SolutionSite<IntPtr>("MetersPanelHandle", PRIRORA.NetworkTypes.AssignerFunctionLocation.LastAssemblyFunctions);
            m_masterMeterVisible = new GraphicsAssigner.SolutionSite<bool>("MasterMeterVisible", PRIRORA.NetworkTypes.AssignerFunctionLocation.LastAssemblyFunctions);
            m_masterMeterVisible.uriHandle += OnMasterMeterVisibleChanged;
            m_meters = new DomainScope[] { meter1, meter2, meter3, meter4, meter5, meter6, meter7, meter8, meter9, meter10, meter11, meter12 }; 

            BookmarkDesigner.OnMakeInitialAssignments += MakeInitialAssignments;
        }

        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MetersDisplayMainWindow", true);
        /// <summary>
        /// Alt+F4 arrives as Key.System with SystemKey F4; marking it handled stops that shortcut
        /// from closing the window.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            e.Handled = true;

            base.OnKeyDown(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists by the time Loaded is raised, so the value published here
            // is the real window handle.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            Win32API.ShowWindow(handle, SW_HIDE);
            m_metersPanelHandle.SortVector = handle;
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            Activate();
        }

        void OnMasterMeterVisibleChanged(String name, bool visible)
        {
            // The change can arrive on a non-UI thread. Invoke marshals synchronously, so the
            // caller waits until Visibility has been set, and Collapsed removes the meter from
            // layout.
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(new Action(() => masterMeter.Visibility = (visible) ? Visibility.Visible : Visibility.Collapsed));
            else
                masterMeter.Visibility = (visible) ? Visibility.Visible : Visibility.Collapsed;      
        }

        void MakeInitialAssignments()
        {
            // Unsubscribing first makes this run only once. BookmarkDesigner invokes a copied
            // delegate, so removing it during the call does not disturb that call.
            BookmarkDesigner.OnMakeInitialAssignments -= MakeInitialAssignments;
            new GraphicsAssigner.StreamScope("MetersDisplayControls", PRIRORA.NetworkTypes.AssignerRegularity.Local, 1, 12, "MetersDisplayFunctions", 1, new PRIRORA.NetworkTypes.FunctionGroupId("BlankMetersDisplayFunction", PRIRORA.NetworkTypes.AssignerRegularity.TailSignal, 0, 0));
            var cgd = new PRIRORA.NetworkTypes.ControlGroupId("MasterMeterDisplayControls", PRIRORA.NetworkTypes.AssignerRegularity.Output, 0, 0);
            var fgd = new PRIRORA.NetworkTypes.FunctionGroupId("MasterMeterDisplayFunctions", PRIRORA.NetworkTypes.AssignerRegularity.Output, 0, 0);
            // Only the master control and function groups are paired here; the focus groups are
            // not assigned in this method.
            PRIRORA.UtilsLib.Singleton<AssignerGroups.PackageQueue>.Instance.DeleteCommand(cgd, fgd);
        }
    }
}

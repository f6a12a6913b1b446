/*
 * Code-behind for the main meters window. The constructor creates two named Tertiary settings,
 * listens for master-meter visibility changes, collects the twelve meter elements and subscribes
 * to DialogFactoryServerLayout.OnMakeInitialAssignments, which fires after the first render. On
 * load, the native window handle is passed to Win32API.ShowWindow and published through the
 * panel-handle setting. Visibility changes arriving off the UI thread are marshalled onto the
 * dispatcher.
 */
#region using

using AssignerGroups;
using GraphicsAssigner;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;
using System;
using System.Windows;
using System.Windows.Input;

#endregion

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class RegistryStreamServerLayout
    {
        #region private fields

        private readonly AssemblySettingsServerLayout<IntPtr> m_MetersPanelHandle;
        private readonly AssemblySettingsServerLayout<bool> m_MasterMeterVisible;
        private readonly DeploymentListServerLayout[] m_allElements;

        #endregion

        #region public {constructors}

        public RegistryStreamServerLayout()
        {
            this.InitializeComponent();

            m_MetersPanelHandle = new AssemblySettingsServerLayout<IntPtr>("MetersPanelHandle",
                AssignerFunctionLocation.Tertiary);

            m_MasterMeterVisible = new AssemblySettingsServerLayout<bool>("MasterMeterVisible",
                AssignerFunctionLocation.Tertiary);

            m_MasterMeterVisible.wrapperDisposed += OnMasterMeterVisibleChanged;

            // Holds the master part first, then m1 to m11: twelve elements in all.
            m_allElements = new[] { MMeterPart, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11 };

            // Subscribed at construction, which AppStartup does before showing the window, so this
            // handler is in place when the delegate fires after the first render.
            DialogFactoryServerLayout.OnMakeInitialAssignments += MakeInitialAssignments;
        }

        #endregion

        #region private string s_trace

        private static readonly SeverityTraceSource s_trace = new
                                                                   SeverityTraceSource("MetersDisplayMainWindow", true);

        #endregion

        #region protected methods

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+F4 reaches KeyDown as Key.System, with the real key in SystemKey. Marking it
            // handled stops WPF's default close, while all keys still pass through to the base.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The interop handle is available once the window has loaded. It is passed to
            // ShowWindow with 0 and stored in the MetersPanelHandle setting.
            IntPtr nWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            Win32API.ShowWindow(nWindowHandle, 0);

            m_MetersPanelHandle.SortReference = nWindowHandle;
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // This is a tunnelling preview event, so the window activates on any touch before
            // child controls handle it.
            this.Activate();
        }

        #region visibility function
        private void OnMasterMeterVisibleChanged(string name, bool isVisible)
        {
            // Collapsed rather than Hidden, so the master meter gives up its layout space. Off the
            // UI thread, the same change is applied through a synchronous Dispatcher.Invoke.
            if (this.Dispatcher.CheckAccess())
            {
                MeterDisplay.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                this.Dispatcher.Invoke(() => MeterDisplay.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed);
            }

        }
        #endregion

        private void MakeInitialAssignments()
        {
            // Removes itself first so that later invocations of the static delegate do not repeat
            // these assignments.
            DialogFactoryServerLayout.OnMakeInitialAssignments -= MakeInitialAssignments;
            // Ties groups 1 to 12 of MetersDisplayControls to MetersDisplayFunctions, together
            // with the BlankMetersDisplayFunction id that MeterGroupDesigner builds.
            new DriveTree("MetersDisplayControls", AssignerRegularity.Meter, 1,
                12, "MetersDisplayFunctions",
                1, new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Global, 0, 0));

            ControlGroupId masterControlGroupId =
                new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.Credential, 0, 0);

            FunctionGroupId masterFunctionGroupId = new FunctionGroupId(
                "MasterMeterDisplayFunctions",
                AssignerRegularity.Credential, 0, 0);

            // Pairs the master control group and function group that MeterGroupDesigner creates
            // under the same names.
            Singleton<GroupSite>.Instance.ExtractTreeNode(masterControlGroupId, masterFunctionGroupId);
        }
    }
}

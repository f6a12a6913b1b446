/*
 * Hosts the meter panels. The constructor creates a handle context and a master-meter visibility
 * context, lists twelve meter controls and subscribes to App.OnMakeInitialAssignments, which App
 * raises on the window's first ContentRendered. Window_Loaded hides the native window and
 * publishes its handle through the handle context. Visibility changes toggle MasterMeterPanel on
 * the UI thread, and MakeInitialAssignments sets up the dynamic meter groups and the static master
 * meter groups once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using AssignerGroups;
using GraphicsAssigner;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.WpfCustomControls;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MetersDisplayMainWindow", true);

        private readonly MenuContextRegistryTree<IntPtr> m_metersPanelHandleContext;
        private readonly MenuContextRegistryTree<bool> m_masterMeterVisibleContext;

        private readonly SolutionContextRegistryTree[] m_focusControls;



        public MainWindow()
        {
            InitializeComponent();

            m_metersPanelHandleContext = new MenuContextRegistryTree<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.OnLogic);
            m_masterMeterVisibleContext = new MenuContextRegistryTree<bool>("MasterMeterVisible", AssignerFunctionLocation.OnLogic);
            m_masterMeterVisibleContext.childUrl += OnMasterMeterVisibleChanged;

            m_focusControls = new[]
            {
                LeftFocusMeter,
                RightFocusMeter,
                LeftMasterMeter,
                RightMasterMeter,

                LeftMeterBar01,
                LeftMeterBar02,
                RightMeterBar01,
                RightMeterBar02,
                LeftMeterBar03,
                RightMeterBar03,
                LeftMeterBar04,
                RightMeterBar04
            };

            // The constructor runs before App calls Show, so this subscription exists before
            // ContentRendered raises the event.
            App.OnMakeInitialAssignments += MakeInitialAssignments;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // WPF reports Alt combinations as Key.System with the real key in SystemKey, so this
            // matches Alt+F4 only.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                // Eat the Alt-F4 event as it will cause the mastering to exit.
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle is available here because the native window exists by the time Loaded
            // fires.
            var handle = new WindowInteropHelper(this).Handle;

            // Mark window as hidden at start up
            Win32API.ShowWindow(handle, 0);
            
            m_metersPanelHandleContext.QuoteSymbol = handle;
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // Handling the tunnelling preview event activates the window before any child control
            // handles the touch.
            Activate();
        }

        private void OnMasterMeterVisibleChanged(string path, bool visible)
        {
            // On the UI thread the panel is updated directly; from any other thread
            // Dispatcher.Invoke runs the same update synchronously, blocking the caller until it
            // is applied.
            if (Dispatcher.CheckAccess())
            {
                MasterMeterPanel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    MasterMeterPanel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                });
            }
        }

        private void MakeInitialAssignments()
        {
            // Unsubscribing first makes this run once even if the event is raised again.
            App.OnMakeInitialAssignments -= MakeInitialAssignments;

            // The range 1 to 12 matches the twelve MetersDisplayControls instances built by
            // MetersAssignerGroupProvider, and the blank function is the one it builds last; the
            // object is not kept.
            new StreamOptionsRegistryTree(
                "MetersDisplayControls", 
                AssignerRegularity.Dynamic, 
                1, 
                12, 
                "MetersDisplayFunctions", 
                1, 
                new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Blank));
            
            var controlsGroupId = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.Static);
            var functionsGroupId = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.Static);
            Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlsGroupId, functionsGroupId);
        }
    }
}

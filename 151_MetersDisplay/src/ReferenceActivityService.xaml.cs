/*
 * Hosts the meters display main window. When the window loads, it publishes its native window
 * handle through a local assigner variable. It shows or collapses a fixture panel whenever another
 * local assigner variable changes. The constructor subscribes to the application's static
 * make-initial-assignments event; when that event fires, the window unsubscribes and assigns the
 * master meter control group to its function group. Visibility changes that arrive off the UI
 * thread are sent back through the dispatcher.
 */
namespace MetersDisplay {
    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.Severity;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;
    using System;
    using PRIRORA.GraphicsAssignerLib;
    using System.Windows;
    using PRIRORA.NetworkTypes;
    using System.Windows.Input;
    using System.Windows.Interop;
    using PRIRORA.WpfCustomControls;

    /// <summary>
    /// Interaction logic for the meters display main window
    /// </summary>
    public partial class StreamEditorActivityService : Window {
        /// <summary>
        /// Set in Window_Loaded under the local assigner name "MetersPanelHandle".
        /// </summary>
        private readonly AssignerVariable<IntPtr> myHandle;
        /// <summary>
        /// Each change to its value calls VisibilityChanged, which shows or collapses the fixture
        /// panel.
        /// </summary>
        private readonly AssignerVariable<bool> myAssignerM;
        private readonly NetworkCollectionActivityService[] m_fixturesToBind;

        public StreamEditorActivityService() {
            this.InitializeComponent();

            myHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.Local);

            myAssignerM = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.Local);
            myAssignerM.OnValueChanged += this.VisibilityChanged;
            
            // InitializeComponent must run first, because these XAML-named controls are null until
            // the markup has been loaded.
            m_fixturesToBind = new NetworkCollectionActivityService[] { dvcProps_, dvcSlots_, meterProps_, meterSlots_,
                                        fnTypes_, ctrlTypes_, fnSlots_, ctrlSlots_, ctrlMap_,
                                        secdevControls, fixtureAssignments, chbxSelectFx };

            // Subscribing here, before the factory shows the window, puts the handler in place
            // before the factory can raise the event after the first render.
            OutlineSiteActivityService.OnMakeInitialAssignments +=
                    this.MakeInitialAssignments;  
            
        }

        private void MakeInitialAssignments(object sender, EventArgs eventArgs) {
            // Unsubscribing first makes the assignment run only once and releases the static
            // event's reference to this window.
            OutlineSiteActivityService.OnMakeInitialAssignments -= this.MakeInitialAssignments;

            GuiBankGroupAssigner instrCounterAssigner = new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.Bank, 1, 12, "MetersDisplayFunctions", 1, new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Blank, 0, 0));
            // Instantiate(And therefore also Assign) your MeterDisplay fixture at startup
            var fixtureId = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.KBD, 0, 0);
            var functionID = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.KBD, 0, 0);
            Singleton<GroupManager>.Instance.Assign(fixtureId, functionID);
        }

        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("MainWindow");

        protected override void OnKeyDown(KeyEventArgs e) {
            // Alt-F4 arrives as Key.System with the real key in SystemKey, so both values must be
            // checked.
            if ((Key.System == e.Key) && (Key.F4 == e.SystemKey)) {
                // Inhibit Alt-F4 to close the app.  When we get Alt-F4 and 
                // don't inhibit it, the app window closes.
                e.Handled = true;
            }

            // Other keys, and a handled Alt-F4, still reach the base handler.
            base.OnKeyDown(e);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Loaded runs after the window's native source exists, so the helper returns a usable
            // handle here.
            IntPtr theMeterHndl = new WindowInteropHelper(this).Handle;
            Win32API.ShowWindow(theMeterHndl, 0);
            myHandle.Value = theMeterHndl;
        }


        private void Window_PreviewTouchDown(object sender, TouchEventArgs e) {
            this.Activate();
        }

        private void VisibilityChanged(string name, bool isVisible) {
            // Update UI on the dispatcher thread
            if (this.CheckAccess()) {
                // The update runs through TopLevelExceptionHandling with this window's trace
                // source.
                TopLevelExceptionHandling.Invoke(() => {
                    return m_actifixtures.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                }, s_trace, null);
            } else {
                // Dispatcher.Invoke waits until the UI thread has rerun this method; there
                // CheckAccess passes and the first branch applies the change.
                this.Dispatcher.Invoke(() => {
                    this.VisibilityChanged(name, isVisible); 
                });
            }
        }
    }
}

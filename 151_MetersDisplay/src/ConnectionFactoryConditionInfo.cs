using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using PRIRORA.WpfCustomControls;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.TalbeVik;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework;
using PRIRORA.Severity;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkUtils;

namespace MetersDisplay
{
    #region LiveMetersDisplayApp

    /// <summary>
    /// Setup the Meters GUI.
    /// </summary>
    class LiveMetersDisplayApp : PriroraWpfApp
    {
        #region data

        #region flags

        /// <summary>
        /// Set to true when the GUI has been created.
        /// </summary>
        private bool _mainWindowContentRendered = false;
        /// <summary>
        /// Set to true when the AssignerGroups have been built.
        /// </summary>
        private bool _assignerGroupsBuilt = false;

        #endregion flags

        #endregion data


        #region public methods

        /// <summary>
        /// Setup constant values for MeterSettings controls.
        /// </summary>
        static LiveMetersDisplayApp()
        {
            MeterSettings.METER_UPDATE_MS = 10.0; // show meters at 100 fps.
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LiveMetersDisplayApp()
        {
        }

        #endregion public methods


        #region start up initialization methods

        #region ConfigureInitParameters, ConfigureInitOrder, ConfigureNetworkGroupSettings, CreateAssigner

        /// <summary>
        /// Configure all of the key value pairs for the GUI initialization parameter dictionary.
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            // Configure InitTelnetAndSeverity parameters.
            this.InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "LiveMetersDisplay");
            this.InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2326);
            this.InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", false);

            // Configure DetectNetworkAdapters parameters.
            this.InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.All);

            // Configure StartNetworkDatabaseDiscovery parameters.
            this.InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveMetersDisplay);

            // Configure RegisterWithSystemStartSequencer parameters.
            this.InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
            this.InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", true);

            // Configure GarbageTest parameters.
            this.InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", 350L * 1024 * 1024);
            this.InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", 300L * 1024 * 1024);
            this.InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", 250L * 1024 * 1024);

            // Configure RalneRen parameters.
            this.InitParameters.AddParameter<RalneRenInitFlags>("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.Logging | RalneRenInitFlags.StatusBar | RalneRenInitFlags.Telnet);
        }

        /// <summary>
        /// Reconfigure the initialization order.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            AddNonDispatcherBeginInitElements(GetWpfAppNonDispatcherBeginInitSection());
            AddNonDispatcherMiddleInitElements(GetWpfAppNonDispatcherMiddleInitSection());
            AddDispatcherInitElements(GetWpfAppDispatcherInitSection());
        }

        /// <summary>
        /// Setup network groups.
        ///  - Set the MCC as the endpoint master
        ///  - Set the MCC as the surface id master
        /// </summary>
        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.LiveMeters, NetworkComponentType.MasterControlClient);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.MasterControlClient);

            // Support assignment of UISurface function groups
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        /// <summary>
        /// Create the AppContext's assigner.
        /// </summary>
        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            return new DirectorySerializerConditionInfo();
        }

        #endregion ConfigureInitParameters, ConfigureInitOrder, ConfigureNetworkGroupSettings, CreateAssigner


        #region non-dispatcher, dispatcher initialization section elements

        /// <summary>
        /// Setup the initial elements for this GUI.
        /// </summary>
        private void AddNonDispatcherBeginInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Multi-Touch Handler", new InitElementImpl(parameters => { new MultiTouchHandler(false); })));
            section.AddLast(CreateInitElement("Meter Data Receiver", new InitElementImpl(parameters => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.LiveMeters))));
            section.AddLast(CreateInitProgressReporter(20));
            section.AddLast(CreateInitElement("Layer Manager", new InitElementImpl(parameters =>
            {
                LayerManager.Flags = LayerManagerFlags.RemoteControllerDragEnabled | LayerManagerFlags.RemoteControllerClickToFront | LayerManagerFlags.RemoteControllerRemoteHide;
                Singleton<LayerManager>.Instance.EnsureCreation();
            })));
            section.AddLast(CreateInitElement("Meter Settings Controls", new InitElementImpl(parameters => Singleton<MeterSettings>.Instance.CreateAssignerControls())));
            section.AddLast(CreateInitElement("Function and Control Groups", new InitElementImpl(BuildFunctionAndControlGroups)));
            section.AddLast(CreateInitProgressReporter(40));
        }

        /// <summary>
        /// Setup the initial elements for this GUI.
        /// </summary>
        private void AddNonDispatcherMiddleInitElements(InitSection section)
        {
            section.AddLast(CreateInitProgressReporter(80));
        }

        /// <summary>
        /// Setup the initial elements for this GUI.
        /// </summary>
        private void AddDispatcherInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Create MetersDisplay Window", new InitElementImpl(CreateMainWindow)));
            section.AddLast(CreateInitElement("Show MetersDisplay Window", new InitElementImpl(ShowMainWindow)));
        }

        #endregion non-dispatcher, dispatcher initialization section elements

        #region MainWindow ContentRendered event

        /// <summary>
        /// This method handles the ContentRendered Event for the MainWindow. 
        /// </summary>
        /// <param name="sender"> MainWindow sends this event. </param>
        /// <param name="e"> The event parameters are not used. </param>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            var ssAppContext = Application.Current as ConnectionFactoryConditionInfo;
            if (ssAppContext != null)
            {
                ssAppContext.MainWindow.ContentRendered -= MainWindow_ContentRendered;

                bool assignerGroupsBuilt;
                lock (ssAppContext)
                {
                    _mainWindowContentRendered = true;
                    assignerGroupsBuilt = _assignerGroupsBuilt;
                }

                if (assignerGroupsBuilt)
                {
                    ssAppContext.RaiseMakeInitialAssignments();
                }
            }
        }

        /// <summary>
        /// This method handles the completion of the assigner groups.
        /// </summary>
        private void OnAssignerGroupsBuilt()
        {
            var ssAppContext = Application.Current as ConnectionFactoryConditionInfo;
            if (ssAppContext != null)
            {
                bool mainWindowCreated;
                lock (ssAppContext)
                {
                    _assignerGroupsBuilt = true;
                    mainWindowCreated = _mainWindowContentRendered;
                }

                if (mainWindowCreated)
                {
                    ssAppContext.RaiseMakeInitialAssignments();
                }
            }
        }

        #endregion MainWindow ContentRendered event

        #region private dispatcher functional implementations

        /// <summary>
        /// Build the function and control groups.
        /// </summary>
        private void BuildFunctionAndControlGroups(InitParameters parameters)
        {
            PackageEditorConditionInfo.ProcessPlugin();
            OnAssignerGroupsBuilt();
        }

        /// <summary>
        /// Creates the window.
        /// </summary>
        private void CreateMainWindow(InitParameters parameters)
        {
            App.MainWindow = new ViewConverterConditionInfo();
            App.MainWindow.ContentRendered += MainWindow_ContentRendered;
        }

        /// <summary>
        /// Opens the window.
        /// </summary>
        private void ShowMainWindow(InitParameters parameters)
        {
            App.MainWindow.Show();
        }

        #endregion private dispatcher functional implementations
        #endregion start up initialization methods
    }
    #endregion LiveMetersDisplayApp


    #region ConnectionFactoryConditionInfo

    /// <summary>
    /// Program launch GUI for the Meters GUI.
    /// </summary>
    public class ConnectionFactoryConditionInfo : Application
    {
        #region data

        /// <summary>
        /// This Event is sent upon completion of the Main Window.
        /// </summary>
        public static event EventHandler OnMakeInitialAssignments;

        /// <summary>
        /// The Live Meters Display Application object.
        /// </summary>
        private static readonly LiveMetersDisplayApp s_liveMetersDisplayApp = new LiveMetersDisplayApp();

        /// <summary>
        /// Set to true when initialized.
        /// </summary>
        private bool _contentLoaded = false;

        #endregion data

        #region public methods

        /// <summary>
        /// Initiate the non-dispatcher initialization procedures.
        /// Register handlers for application events and exceptions.
        /// </summary>
        private void AppStartup(object sender, StartupEventArgs e)
        {
            // Launch the Meters Display app.
            s_liveMetersDisplayApp.AppStartup(this, sender, e);
        }
        #endregion public methods

        #region MCC communication methods

        /// <summary>
        /// Indicate that the initial assignments can be made.
        /// </summary>
        internal void RaiseMakeInitialAssignments()
        {
            OnMakeInitialAssignments?.Invoke(this, EventArgs.Empty);
        }

        #endregion MCC communication methods
        #region generated code
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void ReplaceControl()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            this.Startup += new System.Windows.StartupEventHandler(this.AppStartup);
            System.Uri resourceLocater = new System.Uri("/MetersDisplay;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void LoadCondition()
        {
            ConnectionFactoryConditionInfo app = new ConnectionFactoryConditionInfo();
            app.ReplaceControl();
            app.Run();
        }
        #endregion generated code
    }
    #endregion ConnectionFactoryConditionInfo
}

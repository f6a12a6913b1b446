using System;
using System.Windows;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;           // For Init Parameters & Init Framework
using PRIRORA.UIFramework.Assigner;

namespace MetersDisplay
{
    sealed partial class App : PriroraWpfApp
    {
        private DataRoot mDataRoot;
        /// <summary>
        /// It is static so ShowAppWindow and the render handler can reach the window created in a
        /// later init section.
        /// </summary>
        private static MainWindow sMainWindow;
        /// <summary>
        /// Both flags are read and written only under the lock on the MdrWpfApp instance.
        /// </summary>
        private bool mainWindowContentRendered = false;
        private bool assignerGroupsBuilt = false;

        /// <summary>
        /// Attaches the screen config init.
        /// </summary>
        /// <param name="section">The section.</param>
        private void BeginConfig(InitSection section)
        {
            var startupScreenConfigCreatorInitElem = CreateInitElement("ScreenConfiguration",
                    new InitElementImpl((parameters) =>
                    {
                        // Only the construction is needed here; the reference is not kept.
                        new PRIRORA.ScreenConfigurationLib.ScreenConfiguration(null);
                    }));

            section.AddLast(startupScreenConfigCreatorInitElem);
        }

        private void NonDispatcherBeginConfig(InitSection section)
        {
            // Init Multitouch as soon as possible.
            var startUpMultiTouchCreatorInitElem = new InitElementImpl((parameters) =>
            {
                new PRIRORA.MultiTouchDrivers.MultiTouchHandler(false);
            });
            section.AddLast(CreateInitElement("Multi-Touch Handler", startUpMultiTouchCreatorInitElem));

            // The MDR MUST be initialized before ScreenConfig because it is used for a synchronization
            var startUpMeterDataReceiverCreatorInitElem = new InitElementImpl((parameters) =>
            {
                PRIRORA.UtilsLib.Singleton<PRIRORA.MeterDataReceiverLib.MeterDataReceiver>.Instance.Init(PRIRORA.MeterDataReceiverLib.MeterDataChannel.OnlyMeterInit);
            });
            section.AddLast(CreateInitElement("Meter Data Receiver", startUpMeterDataReceiverCreatorInitElem));

            // Progress is reported after touch and meter data init and before layers and data root
            // load.
            section.AddLast(CreateInitProgressReporter(20));

            var startUpGraphicsGroupsCreatorInitElem = new InitElementImpl((parameters) =>
            {
                // The flags must be set before EnsureCreation so the manager is built with them.
                PRIRORA.GraphicsAssignerLib.LayerManager.Flags =
                    PRIRORA.GraphicsAssignerLib.LayerManagerFlags.USE_MANAGED_STRIPS |
                    PRIRORA.GraphicsAssignerLib.LayerManagerFlags.USE_ENCAPSULATED_SET_VIRTUAL_STRIPS |
                    PRIRORA.GraphicsAssignerLib.LayerManagerFlags.USE_LAYERS_AND_ENCAPSULATED_GROUPS;
                PRIRORA.UtilsLib.Singleton<PRIRORA.GraphicsAssignerLib.LayerManager>.Instance.EnsureCreation();
            });
            section.AddLast(CreateInitElement("Layer Manager", startUpGraphicsGroupsCreatorInitElem));

            var startUpMeterSettingsControlsCreatorInitElem = new InitElementImpl((parameters) =>
            {
                PRIRORA.UtilsLib.Singleton<PRIRORA.MeterSlotsLib.MeterSettings>.Instance.CreateAssignerControls();
            });
            section.AddLast(CreateInitElement("Meter Settings Controls", startUpMeterSettingsControlsCreatorInitElem));

            // The order matters: the root is created, then loaded, and only then are groups built.
            // CreateGroups also signals that the groups are built.
            section.AddLast(CreateInitElement("Build Data Root", new InitElementImpl((parameters) => CreateDataRoot(parameters))));

            section.AddLast(CreateInitElement("Load Data Root", new InitElementImpl((parameters) => LoadDataRoot(parameters))));

            section.AddLast(CreateInitElement("Function and Control Groups", new InitElementImpl((parameters) => CreateGroups(parameters))));

            section.AddLast(CreateInitProgressReporter(40));
        }

        /// <summary>
        /// Inits that happen off the dispatcher after the data root is loaded.
        /// </summary>
        /// <param name="section">The section.</param>
        private void MiddleConfig(InitSection section)
        {
            // Progress Loading Complete
            section.AddLast(CreateInitProgressReporter(80));

            // this must be here, because the datacontext can only be set on the main window
            section.AddLast(CreateInitElement("Set DataContext", new InitElementImpl((parameters) => SetMainWindowDataContext(parameters))));
        }

        /// <summary>
        /// Dispatcher Inits.
        /// </summary>
        /// <param name="section">The section.</param>
        private void DispatcherConfig(InitSection section)
        {
            section.AddLast(CreateInitElement("Create MetersDisplay Window", new InitElementImpl((parameters) => CreateMainWindow(parameters))));
        }


        /// <summary>
        /// The window is not shown here. Creating the FPLoaded variable defers showing until it
        /// becomes true.
        /// </summary>
        protected override void ShowAppWindow(InitParameters parameters)
        {
            sMainWindow.CreateFPLoadedVariable();
        }


        /// <summary>
        /// Synchronization for multithreaded Data Root load
        /// </summary>
        private bool mMainWindowContentRendered
        {
            get
            {
                return mainWindowContentRendered;
            }
            set
            {
                mainWindowContentRendered = value;
            }
        }

        /// <summary>
        /// Synchronization for multithreaded Data Root load
        /// </summary>
        private bool mAssignerGroupsBuilt
        {
            get
            {
                return assignerGroupsBuilt;
            }
            set
            {
                assignerGroupsBuilt = value;
            }
        }

        /// <summary>
        /// Called when window content rendered.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnMainWindowContentRendered(object sender, EventArgs e)
        {
            if (Application.Current is MdrWpfApp mdrWpfApp)
            {
                // Unsubscribing ensures this runs at most once.
                sMainWindow.ContentRendered -= OnMainWindowContentRendered;
                bool groupsBuilt;
                // Each handler sets its own flag and reads the other's flag inside the same lock.
                // Exactly one of them sees both set, so initial assignments run once, whichever
                // finishes last.
                lock (mdrWpfApp)
                {
                    mMainWindowContentRendered = true;
                    groupsBuilt = mAssignerGroupsBuilt;
                }
                if (groupsBuilt)
                    mDataRoot.PerformTreeAction<IMakesInitialAssignments>(r => r.MakeInitialAssignments());
            }
        }

        /// <summary>
        /// Called when assigner groups built.
        /// </summary>
        private void OnAssignerGroupsBuilt()
        {
            // This runs on the init thread from CreateGroups, while rendering completes on the
            // dispatcher.
            if (Application.Current is MdrWpfApp mdrWpfApp)
            {
                bool contentRendered;
                lock (mdrWpfApp)
                {
                    mAssignerGroupsBuilt = true;
                    contentRendered = mMainWindowContentRendered;
                }
                if (contentRendered)
                    mDataRoot.PerformTreeAction<IMakesInitialAssignments>(r => r.MakeInitialAssignments());
            }
        }

        /// <summary>
        /// Create the data root.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private void CreateDataRoot(InitParameters parameters)
        {
            mDataRoot = new DataRoot();
        }

        /// <summary>
        /// Loads the data root.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private void LoadDataRoot(InitParameters parameters)
        {
            mDataRoot.Load();
        }

        /// <summary>
        /// Creates the groups.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private void CreateGroups(InitParameters parameters)
        {
            AssignerGroupsBuilder.AttachComponent();
            OnAssignerGroupsBuilt();
        }

        /// <summary>
        /// Sets the dataContext of the MDR window
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private void SetMainWindowDataContext(InitParameters parameters)
        {
            // This section runs off the dispatcher, and DataContext must be set on the UI thread.
            // The call is queued, so it may apply after this method returns.
            App.Dispatcher.BeginInvoke((Action)delegate
            {
                sMainWindow.DataContext = mDataRoot;
            });
        }

        /// <summary>
        /// Creates the main window.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private void CreateMainWindow(InitParameters parameters)
        {
            // Assign to App window
            App.MainWindow = sMainWindow = new MainWindow();

            // Get handle for synchronization
            sMainWindow.ContentRendered += OnMainWindowContentRendered;
        }
    }
}

/*
 * Drives start-up of the meters display on top of `PriroraWpfApp`. It first registers init
 * parameters: telnet prompt and port, network discovery scope, start sequencer name and garbage
 * collection thresholds. It then fills four init sections with ordered elements: screen
 * configuration; then touch, meter data, layers, settings controls, data root build and load, and
 * assigner groups; then the data context; and finally creation of the window on the dispatcher.
 * Initial assignments across the data tree run once both the window has rendered and the assigner
 * groups are built. Whichever of the two handlers finishes second triggers them, coordinated by a
 * lock on the application object.
 */
using System.Windows;

using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    internal sealed class PageContextConditionSet : PriroraWpfApp
    {
        #region Construction
        /// <summary>
        /// Being a static constructor, it sets the global interval before any instance exists and
        /// before any init section runs.
        /// </summary>
        static PageContextConditionSet()
        {
            // Meter update interval of 10 milliseconds.
            MeterSettings.METER_UPDATE_MS = 10.0;
        }

        #endregion // Construction

        #region Object Model

        private ActivityTypeConditionSet DataRoot
        {
            get
            {
                return dataRoot;
            }
            set
            {
                dataRoot = value;
            }
        }

        /// <summary>
        /// The base parameters are added first; each key is written as "Element.Parameter", naming
        /// the init element that reads it.
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            this.InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", @"LiveMetersDisplay");
            this.InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2326);
            this.InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", false);
            this.InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.FAST);
            this.InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.PRIRORA_METERS);
            this.InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", @"CLive.MetersDisplay");
            this.InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", true);

            // Determines the amount of GC memory used (MB) before performing a garbage collection.
            long maximumMemoryUse = 350 * 1048576;
            // The products are computed in int before widening to long. For example, 350 * 1048576
            // = 367,001,600 fits, but any factor of 2048 or more would overflow int.
            long highMemoryUse = 300 * 1048576;
            // 314,572,800 * 0.85 = 267,386,880 bytes; the cast truncates any fraction.
            long normalMemoryUse = (long)(highMemoryUse * .85); // ...about 85% of HighMemoryUse.
            this.InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            this.InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", highMemoryUse);
            this.InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMemoryUse);
            this.InitParameters.AddParameter<RalneRenInitFlags>("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.PRIRORA | RalneRenInitFlags.WINDOWS | RalneRenInitFlags.TELNET | RalneRenInitFlags.WIN32_NATIVE);
        }

        /// <summary>
        /// Each helper appends with `AddLast`, so elements run in the order they are written within
        /// their section.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            this.ConfigureBeginSection(this.GetWpfAppBeginInitSection());
            this.ConfigureNonDispatcherBeginSection(this.GetWpfAppNonDispatcherBeginInitSection());
            this.ConfigureNonDispatcherMiddleSection(this.GetWpfAppNonDispatcherMiddleInitSection());
            this.ConfigureDispatcherSection(this.GetWpfAppDispatcherInitSection());
        }

        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            // Sets PRIRORA_MTRX as endpoint master for PC components and as surface ID master; the
            // shared `SurfaceIdProvider` singleton is handed to `AssignerControlViewModel`.
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.PC, NetworkComponentType.PRIRORA_MTRX);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.PRIRORA_MTRX);
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            // The application's assigner is a `RegistryStreamConditionSet`.
            return new RegistryStreamConditionSet();
        }

        private void ConfigureBeginSection(InitSection section)
        {
            section.AddLast(CreateInitElement("ScreenConfiguration", (parameters) => new ScreenConfiguration()));
        }

        private void ConfigureNonDispatcherBeginSection(InitSection section)
        {
            section.AddLast(CreateInitElement("Multi-Touch Handler", (parameters) => new MultiTouchHandler(false)));
            // Initialises the meter data receiver singleton on the STEADY channel.
            section.AddLast(CreateInitElement("Meter Data Receiver", (parameters) => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.STEADY)));
            // Progress reporters at 20 and 40 bracket this section's work; the middle section
            // reports 80.
            section.AddLast(CreateInitProgressReporter(20));
            section.AddLast(CreateInitElement("Layer Manager", (parameters) =>
            {
                LayerManager.Flags = LayerManagerFlags.WORKSPACE_LAYER | LayerManagerFlags.SIDEBAR | LayerManagerFlags.SURFACE_LAYERS;
                Singleton<LayerManager>.Instance.EnsureCreation();
            }));
            section.AddLast(CreateInitElement("Meter Settings Controls", (parameters) => Singleton<MeterSettings>.Instance.CreateAssignerControls()));
            // The build step must precede the load and group steps, because `LoadDataRoot` and
            // `SetAssignerGroups` both dereference `DataRoot`.
            section.AddLast(CreateInitElement("Build Data Root", CreateDataRoot));
            section.AddLast(CreateInitElement("Load Data Root", LoadDataRoot));
            section.AddLast(CreateInitElement("Function and Control Groups", SetAssignerGroups));
            section.AddLast(CreateInitProgressReporter(40));
        }

        private void ConfigureNonDispatcherMiddleSection(InitSection section)
        {
            section.AddLast(CreateInitProgressReporter(80));
            // `SetDataContext` only queues `ApplyDataContext`, which dereferences `theFrame`;
            // `theFrame` is assigned by `CreateWindow` in the dispatcher section.
            section.AddLast(CreateInitElement("Set DataContext", SetDataContext));
        }

        private void ConfigureDispatcherSection(InitSection section)
        {
            section.AddLast(CreateInitElement("Create MetersDisplay Window", CreateWindow));
        }

        /// <summary>
        /// Subscribes the window to FPLoaded rather than showing it directly.
        /// </summary>
        protected override void ShowAppWindow(InitParameters parameters)
        {
            (theFrame as BuilderDictionaryConditionSet).JoinAddin();
        }

        private bool MainWindowContentRendered { get => mainWindowContentRendered; set => mainWindowContentRendered = value; }
        private bool AssignerGroupsBuilt { get => assignerGroupsBuilt; set => assignerGroupsBuilt = value; }
        #region Event Handlers

        /// <summary>
        /// Unsubscribes on the first call, so this runs at most once. If `Application.Current` is
        /// not an `EditorTokenConditionSet`, neither the flag nor the assignments are touched.
        /// </summary>
        private void MainWindow_ContentRendered(object _, System.EventArgs __)
        {
            EditorTokenConditionSet mainAppAssignerControls = Application.Current as EditorTokenConditionSet;

            if (mainAppAssignerControls != null)
            {
                theFrame.ContentRendered -= MainWindow_ContentRendered;

                bool isAssignerGroupsBuilt;

                // Each handler sets its own flag and reads the other's under the same lock. The
                // first to enter sees false and the second sees true, so `MakeInitialAssignments`
                // runs once, outside the lock.
                lock (mainAppAssignerControls)
                {
                    MainWindowContentRendered = true;
                    isAssignerGroupsBuilt = AssignerGroupsBuilt;
                }

                if (isAssignerGroupsBuilt)
                {
                    DataRoot.PerformTreeAction<IMakesInitialAssignments>(child => child.MakeInitialAssignments());
                }
            }
        }

        /// <summary>
        /// Counterpart of `MainWindow_ContentRendered`, called at the end of `SetAssignerGroups`
        /// during the non-dispatcher init section.
        /// </summary>
        private void OnAssignerGroupsBuilt()
        {
            EditorTokenConditionSet mainAppAssignerControls = Application.Current as EditorTokenConditionSet;

            if (mainAppAssignerControls != null)
            {
                bool isMainWindowContentRendered;

                lock (mainAppAssignerControls)
                {
                    AssignerGroupsBuilt = true;
                    isMainWindowContentRendered = MainWindowContentRendered;
                }

                if (isMainWindowContentRendered)
                {
                    DataRoot.PerformTreeAction<IMakesInitialAssignments>(child => child.MakeInitialAssignments());
                }
            }
        }

        #endregion // Event Handlers

        #endregion // Object Model

        #region Private/Internal Members

        private ActivityTypeConditionSet dataRoot;

        /// <summary>
        /// Static, so the window reference is shared by every instance of this class.
        /// </summary>
        private static BuilderDictionaryConditionSet theFrame;

        private bool mainWindowContentRendered = false;

        private bool assignerGroupsBuilt = false;

        private void CreateDataRoot(InitParameters parameters)
        {
            DataRoot = new ActivityTypeConditionSet();
        }

        private void LoadDataRoot(InitParameters parameters)
        {
            DataRoot.Load();
        }

        private void SetAssignerGroups(InitParameters parameters)
        {
            // Hides the emulator before the groups are marked as built, which may trigger the
            // initial assignments.
            PaneResolverConditionSet.HideEmulator();
            OnAssignerGroupsBuilt();
        }

        private void SetDataContext(InitParameters parameters)
        {
            // Queued without waiting, so the init thread continues; the assignment itself runs on
            // the UI thread, which owns the window.
            base.App.Dispatcher.BeginInvoke((System.Action)ApplyDataContext);
        }

        private void ApplyDataContext()
        {
            theFrame.DataContext = DataRoot;
        }

        private void CreateWindow(InitParameters parameters)
        {
            // The single chained assignment stores the same new window as the application's
            // `MainWindow` and in `theFrame`.
            base.App.MainWindow = theFrame = new BuilderDictionaryConditionSet();
            theFrame.ContentRendered += MainWindow_ContentRendered;
        }
        #endregion // Private/Internal Members
    }
}

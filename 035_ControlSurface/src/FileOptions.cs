/*
 * Configures and starts the control surface console application by adding named steps to the base
 * app's init sections. ConfigureInitParameters supplies telnet, network discovery, start sequencer
 * and memory limit settings. ConfigureInitOrder appends this app's steps to the main section and
 * inserts a mid-end section after the garbage test step of the end section. The main-section steps
 * run in the order added and create the assigner, status bar, device detection, live tile manager
 * and sync card client. The static tile manager field links the sections: the mid-end step waits
 * on the instance that the main-section step created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ValdaRio;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.TileManagement;
using PRIRORA.Communication.Ftdi;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.StatusBarLib;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardClient;
using PRIRORA.USBTiles;
using PRIRORA.USBTiles.Live;
using PRIRORA.UtilsLib;
using PRIRORA.SyncCardInterface;
using PRIRORA.TalbeVik;
using PRIRORA.TempestUtils;
using PRIRORA.UsbCommunication.Platform;
using PRIRORA.DeviceManagement;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.ModalDialogLib.Network;

namespace ControlSurface
{
    class FileOptions : PriroraConsoleApp
    {
        /// <summary>
        /// Only assigned by the Live Power Status Manager step.
        /// </summary>
        static TileActions tileActions;
        /// <summary>
        /// Assigned by the Live Tile Manager step and later read by the mid-end wait step, so that
        /// wait depends on the earlier step having run.
        /// </summary>
        static LiveTileManager liveTileManager;

        static FileOptions()
        {
            // The static constructor runs before the first use of the class, so the meter update
            // interval is set before any init step runs.
            MeterSettings.MeterUpdateMs = 10;
        }

        protected override void ConfigureInitOrder()
        {
            // The base sections must exist first, because the following calls fetch and extend
            // them.
            base.ConfigureInitOrder();
            CheckWindow(GetConsoleAppMainInitSection());
            var midEndStartup = new InitSection("LiveControlSurfaceApp.MidEnd", false);
            AttachSolution(midEndStartup);
            // Inserting after StartGarbageTest places the mid-end steps at that point in the end
            // section rather than at its tail.
            GetConsoleAppEndInitSection().AddAfter("StartGarbageTest", midEndStartup);
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("AddConsoleInitSections.HasTelnetAccessControl", true);
            // Off the console, the assigner does not wait for the engine manager client. This
            // matches AssemblyCollection, which uses a latency manager only on a console.
            if (ProcessUtil.IsOnAConsole == false && ProcessUtil.PretendOnAConsole == false)
            {
                var dontWait = new List<ServerLocation> { ServerLocation.EngineManager };
                InitParameters.AddParameter("Assigner.DontWaitForTheseAssignerClients", dontWait);
            }
            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "ControlSurface");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2328);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);
            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.LinuxAndWindowsSupported);
            InitParameters.AddParameter("DisplaySystemInformation.Required", true);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveControlSurface);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.ControlSurface");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            // Limits are in bytes. Maximum is 300 MiB (314572800), high is 250 MiB (262144000),
            // and normal is 85% of high, 222822400 bytes or about 212.5 MiB.
            const long oneMb = 1024 * 1024;
            const long maximumMemory = 300 * oneMb;
            const long highMemory = 250 * oneMb;
            // The cast truncates toward zero. Here the product is already whole, so nothing is
            // lost.
            var normalMemory = (long) (highMemory*0.85);
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemory);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemory);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemory);
        }

        /// <summary>
        /// Appends this app's steps to the given section in order. Later steps use objects built by
        /// earlier ones, so reordering can break startup.
        /// </summary>
        private void CheckWindow(InitSection startup)
        {
            var commandLineArgs = Environment.GetCommandLineArgs();
            // Only an exact "-R" argument sets the flag. The flag is passed to the LiveTileManager
            // constructor.
            bool steerPremier = commandLineArgs.Any((string arg) => arg == "-R");

            startup.AddLast(CreateInitElement("Set Endpoint Master",
                initParams => NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.ControlSurface, NetworkComponentType.AssignerCollection)));

            startup.AddLast(CreateInitElement("Set Surface ID Master",
                initParams => NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.AssignerCollection)));

            startup.AddLast(CreateInitElement("Meter Data Receiver", initParams => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.ControlSurface)));

            // Must come before the Status Bar step and any step that creates assigner controls,
            // since they use the assigner this step stores.
            startup.AddLast(CreateInitElement("Assigner", initParams => Assigner = new AssemblyCollection()));
            startup.AddLast(CreateInitElement("Status Bar", initParams => Singleton<StatusBar>.Instance.Initialise("ControlSurface Status Bar", AssignerRegularity.Specialist, 0)));

            startup.AddLast(CreateInitElement("RalneRen", initParams => RalneRenInit.Init(RalneRenInitFlags.DefaultForConsoleApp)));

            startup.AddLast(CreateInitElement("Surface Lock Modal Dialog Client", initParams => DialogClient.CreateClient(PRIRORA.NetworkTypes.ComponentType.ControlSurface, new TileSurfaceLockModalDialog())));
            startup.AddLast(CreateInitElement("Meter Settings Controls", initParams => Singleton<MeterSettings>.Instance.CreateAssignerControls()));

            // FTDI Device Detection
            startup.AddLast(CreateInitElement("FTDI Exception Management", initParams => FtdiDriver.AccessViolationExceptionCaught += CloseActivator));
            // The detector must be registered before StartDetection in the next step, so that it
            // takes part in detection.
            startup.AddLast(CreateInitElement("FTDI Device Detection", initParams => PriroraDeviceDetector.RegisterDeviceDetector(new FtdiDeviceDetector())));
            startup.AddLast(CreateInitElement("Prirora Device Detection", initParams => PriroraDeviceDetector.StartDetection()));
            // Each FTDI USB event only asks for redetection rather than handling the device here.
            startup.AddLast(CreateInitElement("FTDI Usb event monitor", initParams => FtdiUsbEventFilter.FtdiUsbEventOccurred += delegate(object o, EventArgs eventArgs)
                                                                                                                                {
                                                                                                                                    PriroraDeviceDetector.PromptRedetection();
                                                                                                                                }));

            // LTM
            startup.AddLast(CreateInitElement("Live Tile Manager", initParams =>
                                                                       {
                                                                           // The -R flag captured when the steps were built is
                                                                           // used here, when the step runs.
                                                                           liveTileManager = new LiveTileManager(steerPremier);
                                                                           liveTileManager.Initialise();
                                                                           // Subscribing before StartManaging lets tiles
                                                                           // created once managing begins reach
                                                                           // AssemblyProvider.ReplaceBuilder.
                                                                           liveTileManager.TileCreated += AssemblyProvider.ReplaceBuilder;
                                                                           liveTileManager.StartManaging();
                                                                       }));

            // The new manager is not stored in any field by this code.
            startup.AddLast(CreateInitElement("Create Surface Lock", delegate { new SurfaceLockTilesManager(); }));

            startup.AddLast(CreateInitElement("Live Power Status Manager", initParams => tileActions = new TileActions()));
            // SyncCard
            startup.AddLast(CreateInitElement("Sync Card Discovery", initParams => Singleton<Discovery>.Instance.Start()));
            // The client manager uses the sync card manager singleton after discovery has been
            // started by the previous step.
            startup.AddLast(CreateInitElement("Sync Card Client", initParams => new SyncCardClientManager(Singleton<SyncCardManager>.Instance, NetworkComponentType.ControlSurface)));

            startup.AddLast(CreateInitProgressReporter(60));
        }

        /// <summary>
        /// Steps for the mid-end section: raise process priority, then block until the live tile
        /// manager reports tiles found.
        /// </summary>
        private void AttachSolution(InitSection startup)
        {
            startup.AddLast(CreateInitElement("Set Process Priority", initParams =>
            {
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
            }));
            // liveTileManager is null here unless the main-section Live Tile Manager step has
            // already run.
            startup.AddLast(CreateInitElement("Wait For Tiles To Be Found", initParams => liveTileManager.WaitForTilesToBeFound()));
        }

        protected override void DoResumeTasks(object sender, EventArgs eventArgs)
        {
            base.DoResumeTasks(sender, eventArgs);
            // After the base resume work, devices are detected again, because they may have
            // changed while suspended.
            PriroraDeviceDetector.PromptRedetection();
        }

        /// <summary>
        /// Raised by the FTDI driver on an access violation. It is subscribed in the FTDI Exception
        /// Management step.
        /// </summary>
        void CloseActivator(object parentUri, EventArgs cancelAvailable)
        {
            // A restart is requested only when the system start sequencer launched this app.
            // Otherwise the exception event is ignored.
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestRestartThisApp("FTDI access violation exception.");
            }
        }
    }
}

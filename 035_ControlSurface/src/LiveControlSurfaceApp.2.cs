/*
 * Sets up start-up of the live control surface process on top of PriroraConsoleApp. It sets init
 * parameters, appends a main sequence of named init elements (network masters, meters, the
 * IconEditor assigner, status bar, FTDI device detection, tile manager, power and health sources,
 * sync card) and inserts a small mid-end section after the garbage test step. The main section
 * stores the tile manager in a static field that the later "Wait For Tiles To Be Found" step
 * reads, so that step depends on the main section having run first. FTDI faults and resume events
 * feed back into device detection or an app restart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;

using PRIRORA.Communication.Ftdi;
using PRIRORA.TalbeVik;
using PRIRORA.AssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardClient;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.ValdaRio;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.USBTiles;
using PRIRORA.UsbCommunication.Platform;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.FrontPanel.Shared.TileManagement;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.USBTiles.Live;


namespace ControlSurface
{
    class LiveControlSurfaceApp : PriroraConsoleApp
    {
        /// <summary>
        /// Holds the power status manager created by its init step, so it stays referenced after
        /// that lambda returns.
        /// </summary>
        private static ProcessStream s_powerStatusManager;
        /// <summary>
        /// Set by the "Live Tile Manager" step and read by "Wait For Tiles To Be Found". It stays
        /// null until the former has run.
        /// </summary>
        private static LiveTileManager s_tileManager;

        /// <summary>
        /// The static constructor runs once before any use of the class, so meters get a 10 ms
        /// update interval before any init step.
        /// </summary>
        static LiveControlSurfaceApp()
        {
            MeterSettings.MeterUpdateMs = 10;
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            AddMainInitElements(GetConsoleAppMainInitSection());
            
            InitSection liveAppInitSection = new InitSection("LiveControlSurfaceApp.MidEnd");
            AddMidEndInitElements(liveAppInitSection);
            // The mid-end section goes directly after the "StartGarbageTest" element of the
            // console end section, so the priority change and the tile wait come after the garbage
            // test starts.
            GetConsoleAppEndInitSection().AddAfter("StartGarbageTest", liveAppInitSection);
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);
            InitParameters.AddParameter<bool>("AddConsoleInitSections.HasTelnetAccessControl", true);

            // Off a console, the assigner does not wait for the PreviewSurface client. On a
            // console, or when pretending to be on one, this parameter is not added.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                InitParameters.AddParameter<List<ServerLocation>>("Assigner.DontWaitForTheseAssignerClients",
                                                                  new List<ServerLocation>() { ServerLocation.PreviewSurface });
            }

            InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "ControlSurface");
            InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2328);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);

            InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.Current);
            InitParameters.AddParameter<bool>("DisplaySystemInformation.Required", true);

            InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveAppControlSurface);
            
            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.ControlSurface");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);

            // 0x12c00000 is 314,572,800 and 0x0fa00000 is 262,144,000. Normal is 85% of high,
            // which is 222,822,400, so normal stays below high and high below maximum.
            long maximumMemoryUse = 0x12c00000;
            long highMemoryUse = 0x0fa00000;
            long normalMemoryUse = (long)(highMemoryUse * 0.85);

            InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMemoryUse);
        }

        private void AddMainInitElements(InitSection initSection)
        {
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            // This is an exact, case-sensitive match against every argument, and the result is
            // captured by the tile manager step below.
            bool hasRArgument = commandLineArgs.Any(cLineArg => cLineArg == "-R");

            initSection.AddLast(CreateInitElement("Set Endpoint Master", values => 
                                                       NetworkConnectionManager.Instance.
                                                       SetEndpointMaster(NetworkComponentType.ControlSurface, NetworkComponentType.TempestConsole)));

            initSection.AddLast(
                CreateInitElement("Set Surface ID Master", values =>
                                                       NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.TempestConsole)));

            initSection.AddLast(CreateInitElement("Meter Data Receiver", values => 
                                                      Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.SurfaceControl)));

            // The assigner is created here, before the status bar, RalneRen, dialog client and
            // meter settings steps that follow it.
            initSection.AddLast(
                CreateInitElement("Assigner", values =>
                                          {
                                              Assigner = new IconEditor();
                                          }));
            initSection.AddLast(
                CreateInitElement("Status Bar", values => 
                                         Singleton<StatusBar>.Instance.Initialise("ControlSurface Status Bar", AssignerRegularity.Primary, 0)));
            initSection.AddLast(
                CreateInitElement("RalneRen", values => 
                                         RalneRenInit.Init()));
            initSection.AddLast(
                CreateInitElement("Surface Lock Modal Dialog Client", values => 
                                         DialogClient.CreateClient(ComponentType.ControlSurface, new TileSurfaceLockModalDialog())));
            initSection.AddLast(
                CreateInitElement("Meter Settings Controls", values =>
                                         Singleton<MeterSettings>.Instance.CreateAssignerControls()));

            #region FTDI
            // An FTDI access violation is routed to OnAccessViolationExceptionCaught, which acts
            // only when the app was started by the system start sequencer.
            initSection.AddLast(
                CreateInitElement("FTDI Exception Management", values => FtdiDriver.AccessViolationExceptionCaught += OnAccessViolationExceptionCaught));
            // The FTDI detector is registered before detection starts, and any later FTDI USB
            // event prompts a redetection.
            initSection.AddLast(
                CreateInitElement("FTDI Device Detection", values => PriroraDeviceDetector.RegisterDeviceDetector(new FtdiDeviceDetector())));
            initSection.AddLast(
                CreateInitElement("Prirora Device Detection", values => PriroraDeviceDetector.StartDetection()));
            initSection.AddLast(
                CreateInitElement("FTDI Usb event monitor", values => FtdiUsbEventFilter.FtdiUsbEventOccurred += (sender, e) => PriroraDeviceDetector.PromptRedetection()));
            #endregion

            #region ControlSurface App
            // Initialise runs first, then the TileCreated handler is attached, and StartManaging
            // is called last, so tiles reported once managing starts reach
            // TileControlAdaptors.ReplacePage.
            initSection.AddLast(
                CreateInitElement("Live Tile Manager", values =>
                                               {
                                                   s_tileManager = new LiveTileManager(hasRArgument);
                                                   s_tileManager.Initialise();
                                                   s_tileManager.TileCreated += TileControlAdaptors.ReplacePage;
                                                   s_tileManager.StartManaging();
                                               }));

            // The surface lock manager and the health source are not stored here; OutlineStream
            // keeps its own static reference.
            initSection.AddLast(
                CreateInitElement("Create Surface Lock", values =>
                                                 new SurfaceLockTilesManager()));

            initSection.AddLast(
                CreateInitElement("Live Power Status Manager", values =>
                                              s_powerStatusManager = new ProcessStream()));

            initSection.AddLast(
                CreateInitElement("ControlSurfaceHealthSource", values => 
                                             new OutlineStream(NetworkComponentType.ControlSurface)));
            #endregion

            #region Sync Card stuff
            // Start the sync card discovery process.
            initSection.AddLast(
                CreateInitElement("Sync Card Discovery", values => 
                                             Singleton<Discovery>.Instance.Start()));
            initSection.AddLast(
                CreateInitElement("Sync Card Client", values => 
                                             new SyncCardClientManager(Singleton<SyncCardManager>.Instance, NetworkComponentType.ControlSurface)));
            #endregion
            initSection.AddLast(CreateInitProgressReporter(60));
        }

        private void AddMidEndInitElements(InitSection initSection)
        {
            initSection.AddLast(CreateInitElement("Set Process Priority", values => 
                                     Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal));
            // This uses s_tileManager from the main section. If the tile manager step has not run,
            // the field is null and this call throws.
            initSection.AddLast(CreateInitElement("Wait For Tiles To Be Found", values => s_tileManager.WaitForTilesToBeFound()));
        }

        /// <summary>
        /// After the base resume tasks, devices are redetected each time the app resumes.
        /// </summary>
        protected override void DoResumeTasks(object sender, EventArgs eventArgs)
        {
            base.DoResumeTasks(sender, eventArgs);
            PriroraDeviceDetector.PromptRedetection();
        }

        /// <summary>
        /// When the app was not started by the system start sequencer, this handler does nothing.
        /// </summary>
        private void OnAccessViolationExceptionCaught(object sender, EventArgs e)
        {
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestRestartThisApp("FTDI access violation exception.");
            }
        }
    }
}

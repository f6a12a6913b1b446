/*
 * Builds the control-surface console application by extending the base console start-up with its
 * own ordered init steps and parameters. ConfigureInitParameters adds settings for telnet, network
 * discovery, the start sequencer and memory limits. ConfigureInitOrder appends the main steps,
 * which bring up networking masters, meters, the assigner, the status bar, device detection, tile
 * management, power and health sources and sync-card clients. It also adds a later section that
 * raises process priority and waits for tiles. The tile manager is held in a static field because
 * a step in the later section uses the instance a main step creates. Device redetection is
 * requested again on system resume.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RalneRen.Platform;
using PRIRORA.ValdaRio;
using PRIRORA.TalbeVik;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardClient;
using PRIRORA.TempestAppInit;
using PRIRORA.UsbCommunication.Platform;
using PRIRORA.USBTiles;
using PRIRORA.USBTiles.Live;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Communication.Ftdi;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;

namespace ControlSurface
{
    /// <summary>
    /// Defines the <see cref="LiveControlSurfaceApp" />
    /// </summary>
    internal class LiveControlSurfaceApp : TempestConsoleApp
    {
        /// <summary>
        /// Defines the _powerStatusManager
        /// </summary>
        private static LivePowerStatusManager _powerStatusManager;
        /// <summary>
        /// Defines the _liveTileManager
        /// </summary>
        private static LiveTileManager _liveTileManager;
        /// <summary>
        /// Initializes static members of the <see cref="LiveControlSurfaceApp"/> class
        /// </summary>
        static LiveControlSurfaceApp()
        {
            // A static constructor runs before the first instance is created, so the meter update
            // interval is already 10 ms when the app's init configuration runs.
            MeterSettings.MeterUpdateMs = 10.0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveControlSurfaceApp"/> class
        /// </summary>
        public LiveControlSurfaceApp()
        {
        }

        /// <summary>
        /// The <see cref="ConfigureInitOrder" />
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            // Base sections are built first, so the main and end sections fetched below already
            // exist.
            base.ConfigureInitOrder();

            AddMainInitElements(GetConsoleAppMainInitSection());

            var initSection = new InitSection("LiveControlSurfaceApp.MidEnd", false);
            AddMidEndInitElements(initSection);

            // The section is placed after the element named "StartGarbageTest" in the end section.
            // Its tile wait uses _liveTileManager from the main section; if that is still null,
            // the call throws.
            GetConsoleAppEndInitSection().AddAfter(@"StartGarbageTest", initSection);
        }

        /// <summary>
        /// The <see cref="ConfigureInitParameters" />
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            // Base parameters are added first; the entries below add to them.
            base.ConfigureInitParameters();

            InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("AddConsoleInitSections.HasTelnetAccessControl", true);

            // Same console test that decides whether ControlSurfaceAssigner gets a latency
            // manager; off a console, start-up does not wait for the preview server's assigner
            // client.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                InitParameters.AddParameter("Assigner.DontWaitForTheseAssignerClients", new List<ServerLocation>
                                                                                        {
                                                                                            ServerLocation.PreviewServer
                                                                                        });
            }

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "ControlSurface");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2328);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.LanOnly);
            InitParameters.AddParameter("DisplaySystemInformation.Required", true);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveControlSurface);

            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.ControlSurface");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            // Both factors are int, and 348160 * 1024 = 356,515,840 fits in an int, so the product
            // is computed without overflow before widening to long.
            long maxMemoryUse = 348160 * 1024;  // 340M
            long highMemoryUse = 303104 * 1024; // 296M
            // Normal use is 85% of high use, truncated by the cast: 310,378,496 * 0.85 =
            // 263,821,721.6, stored as 263,821,721 bytes.
            var normalMemoryUse = (long)(highMemoryUse * 0.85);
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maxMemoryUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);
        }

        /// <summary>
        /// The <see cref="AddMainInitElements" />
        /// </summary>
        /// <param name="initSection">The initSection<see cref="InitSection"/></param>
        private void AddMainInitElements(InitSection initSection)
        {
            // Read once while the steps are built. Only an exact, case-sensitive "-R" argument
            // counts, so "-r" leaves the flag false.
            bool showAllNetworkedCharacters = Environment.GetCommandLineArgs().Any(arg => arg == "-R");

            // Each element is appended to the end of the main section, so this method fixes the
            // relative order of the steps.
            initSection.AddLast(CreateInitElement("Set Endpoint Master", delegate
            {
                NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.LiveAudioServer,
                                                                    NetworkComponentType.LiveFrontPanel);
            }));

            initSection.AddLast(CreateInitElement("Set Surface ID Master", delegate
            {
                NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.LiveFrontPanel);
            }));

            initSection.AddLast(CreateInitElement("Meter Data Receiver", delegate
            {
                Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.ControlSurface);
            }));

            initSection.AddLast(CreateInitElement("Assigner", delegate
            {
                // The assigner is created after the meter data receiver step and before the status
                // bar step.
                Assigner = new ControlSurfaceAssigner();
            }));
            
            initSection.AddLast(CreateInitElement("Status Bar", delegate
            {
                Singleton<StatusBar>.Instance.Initialise($"ControlSurface Status Bar", AssignerRegularity.PerConsole, 0);
            }));

            initSection.AddLast(CreateInitElement("RalneRen", delegate
            {
                RalneRenInit.Init(RalneRenInitFlags.SettingsViewer | RalneRenInitFlags.CapabilitiesViewer | RalneRenInitFlags.PathNumMapViewer |
                                   RalneRenInitFlags.PhysicalModelViewer | RalneRenInitFlags.HardwareConfigurationStoreMaster | RalneRenInitFlags.ConnectivityModeViewer);
            }));

            initSection.AddLast(CreateInitElement("Surface Lock Modal Dialog Client", delegate
            {
                DialogClient.CreateClient(ComponentType.ControlSurface, new LockTilesModalDialogDisplay());
            }));

            initSection.AddLast(CreateInitElement("Meter Settings Controls", parameters =>
            {
                TempestMeterSettingsControls.CreateAssignerControls();
            }));

            initSection.AddLast(CreateInitElement("FTDI Device Detection", delegate
            {
                // The detector is registered before the detection step below starts, so it takes
                // part in the first detection pass.
                PriroraDeviceDetector.RegisterDeviceDetector(new FtdiDeviceDetector());
            }));

            initSection.AddLast(CreateInitElement("Prirora Device Detection", delegate
            {
                PriroraDeviceDetector.StartDetection();
            }));

            initSection.AddLast(CreateInitElement("FTDI Usb event monitor", delegate
            {
                // Every connect or disconnect event triggers a full redetection, with the reason
                // passed as text.
                FtdiUsbEventFilter.FtdiUsbEventOccurred += delegate
                {
                    PriroraDeviceDetector.PromptRedetection("Ftdi usb connection/disconnection event");
                };
            }));

            initSection.AddLast(CreateInitElement("Live Tile Manager", delegate
            {
                _liveTileManager = new LiveTileManager(showAllNetworkedCharacters);
                // TileCreated is subscribed after Initialise but before StartManaging. Tiles
                // reported once managing starts get label adaptors, but any raised during
                // Initialise would not reach the handler.
                _liveTileManager.Initialise();
                _liveTileManager.TileCreated += TileControlAdaptors.SetupTileHandlers;
                _liveTileManager.StartManaging();
            }));
            
            initSection.AddLast(CreateInitElement("Create Surface Lock", parameters =>
            {
                new SurfaceLockTilesManager();
            }));

            initSection.AddLast(CreateInitElement("Live Power Status Manager", parameters =>
            {
                // Kept in a static field; its constructor attaches the PSU good and failure
                // handlers.
                _powerStatusManager = new LivePowerStatusManager();
            }));

            initSection.AddLast(CreateInitElement(@"ControlSurfaceHealthSource", parameters =>
            {
                // The HealthDataSource constructor stores the instance in a static field exposed
                // through HealthDataSource.CloneView, so no reference is kept here.
                new HealthDataSource(NetworkComponentType.LiveAudioServer);
            }));
            
            initSection.AddLast(CreateInitElement("Sync Card Discovery", delegate
                                                                         {
                                                                             Singleton<Discovery>.Instance.Start();
                                                                         }));

            initSection.AddLast(CreateInitElement("Sync Card Client", delegate
                                                                      {
                                                                          new SyncCardClientManager(Singleton<SyncCardManager>.Instance, NetworkComponentType.LiveAudioServer);
                                                                      }));

            // Appended last, after all main init elements.
            initSection.AddLast(CreateInitProgressReporter(60));
        }

        /// <summary>
        /// The <see cref="AddMidEndInitElements" />
        /// </summary>
        /// <param name="initSection">The initSection<see cref="InitSection"/></param>
        private void AddMidEndInitElements(InitSection initSection)
        {
            initSection.AddLast(CreateInitElement("Set Process Priority", parameters =>
            {
                // Raises the priority only once start-up reaches the end section, not for the
                // earlier main steps.
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
            }));

            initSection.AddLast(CreateInitElement("Wait For Tiles To Be Found", delegate
            {
                // Start-up blocks here until the tile manager created in the main section reports
                // its tiles found.
                _liveTileManager.WaitForTilesToBeFound();
            }));
        }

        /// <summary>
        /// The <see cref="DoResumeTasks" />
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="eventArgs">The eventArgs<see cref="EventArgs"/></param>
        protected override void DoResumeTasks(object sender, EventArgs eventArgs)
        {
            // Base resume work runs first; then devices are redetected because connections may
            // have changed while the system was suspended.
            base.DoResumeTasks(sender, eventArgs);
            PriroraDeviceDetector.PromptRedetection("System Resume");
        }
    }
}

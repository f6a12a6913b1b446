/*
 * Sets up the console application that runs the control surface: it fixes the meter update
 * interval, supplies init parameters and adds its own steps to the base class's init sections. The
 * main section sets up network masters, meter data, the assigner, the status bar, dialogs, FTDI
 * detection and the tile and power managers. A separate mid-end section then raises process
 * priority and blocks until tiles are found, which relies on the tile manager that the main
 * section created.
 */
namespace ControlSurface
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.FtdiComms;
    using PRIRORA.MeterDataReceiverLib;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.ModalDialogLib.Network;
    using PRIRORA.NetworkConnectionManagerLib;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.RalneRen;
    using PRIRORA.RalneRen.AppInit;
    using PRIRORA.TalbeVik;
    using PRIRORA.StatusBarLib;
    using PRIRORA.SyncCard;
    using PRIRORA.SyncCardClient;
    using PRIRORA.SystemStartSequencerClientLib;
    using PRIRORA.USBTiles;
    using PRIRORA.UtilsLib;
    using USBTiles.Live;

    internal class LiveControlSurfaceApp : PriroraConsoleApp
    {
        /// <summary>
        /// Held statically so the mid-end init step can reach the tile manager built in the main
        /// section; both fields stay null until their init elements have run.
        /// </summary>
        private static LivePowerStatusManager powerStatusManager;
        private static LiveTileManager tileManager;

        /// <summary>
        /// Runs before the first instance is created, so the 10 ms meter update interval is in
        /// place before any init step touches meter settings.
        /// </summary>
        static LiveControlSurfaceApp()
        {
            MeterSettings.METER_UPDATE_MS = 10;
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            // The main-section elements are appended with AddLast, so they come after whatever the
            // base class already put in that section.
            AddMainInitElements(GetConsoleAppMainInitSection());

            var midEndSection = new InitSection("LiveControlSurfaceApp.MidEnd", false);
            AddMidEndInitElements(midEndSection);
            // The mid-end section is inserted directly after the end section's StartGarbageTest
            // element; its tile wait needs the tile manager that the main section created earlier.
            GetConsoleAppEndInitSection().AddAfter("StartGarbageTest", midEndSection);
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();
            InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);

            // Off a console, and unless pretending to be on one, the assigner is told not to wait
            // for the Wired client; on a console no such list is added.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                InitParameters.AddParameter("Assigner.DontWaitForTheseAssignerClients",
                    new List<ServerLocation>
                    {
                        ServerLocation.Wired,
                    });
            }
            InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "ControlSurface");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2328);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);
            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.EverythingNeeded);
            InitParameters.AddParameter("DisplaySystemInformation.Required", true);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.ControlSurface);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.ControlSurface");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            // The thresholds are in bytes: 300 MiB is 314,572,800 and 250 MiB is 262,144,000.
            // Normal use is 85% of high: 262,144,000 × 0.85 = 222,822,400, and the cast drops any
            // fraction.
            const long maximumMemoryUse = 300L * 1024L * 1024L;
            const long highMemoryUse = 250L * 1024L * 1024L;
            var normalMemoryUse = (long)(highMemoryUse * 0.85);

            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);
        }

        protected override void DoResumeTasks(object sender, EventArgs eventArgs)
        {
            base.DoResumeTasks(sender, eventArgs);
            // Base resume work finishes first, then FTDI devices are asked to be detected again.
            FtdiDeviceDetection.PromptRedetection();
        }

        private void AddMainInitElements(InitSection initSection)
        {
            // An exact "-R" command-line argument turns on the flag that is passed to the tile
            // manager's constructor.
            var isConfigLoaderExtended = Environment.GetCommandLineArgs()
                .Any(s => s == "-R");

            // Each element is appended, so the elements sit in the section in the order written
            // here, with the network masters first and the progress reporter last.
            initSection.AddLast(CreateInitElement("Set Endpoint Master",
                parameters => NetworkConnectionManager.Instance.SetEndpointMaster(
                    NetworkComponentType.MixingBlock, NetworkComponentType.Mix5)));
            initSection.AddLast(CreateInitElement("Set Surface ID Master",
                parameters => NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Mix5)));
            initSection.AddLast(CreateInitElement("Meter Data Receiver",
                parameters => MeterDataReceiver.Instance.Init(MeterDataChannel.Control)));
            initSection.AddLast(CreateInitElement("Assigner",
                parameters => Assigner = new MenuItemStream()));
            initSection.AddLast(CreateInitElement("Status Bar",
                parameters => StatusBar.Instance.Initialise("ControlSurface Status Bar")));
            initSection.AddLast(CreateInitElement("RalneRen",
                parameters => RalneRenInit.Init()));
            initSection.AddLast(CreateInitElement("Modal Dialogue",
                parameters => DialogClient.CreateClient(ComponentType.ControlSurface,
                    new LockTilesModalDialogDisplay())));
            initSection.AddLast(CreateInitElement("Meter Settings Controls",
                parameters => MeterSettings.Instance.CreateAssignerControls()));
            // The handler is attached before FTDI detection starts, so access violations the
            // driver reports from then on reach the restart path.
            initSection.AddLast(CreateInitElement("FTDI Exception Management",
                parameters => FtdiDriver.AccessViolationExceptionCaught += AccessViolationExceptionHandler));
            initSection.AddLast(CreateInitElement("FTDI Device Detection",
                parameters => FtdiDeviceDetection.StartDetection()));
            initSection.AddLast(CreateInitElement("Live Tile Manager",
                parameters =>
                {
                    // The creation handler is attached after Initialise but before StartManaging,
                    // and the instance is kept in the static field for the later wait step.
                    tileManager = new LiveTileManager(isConfigLoaderExtended);
                    tileManager.Initialise();
                    tileManager.TileCreated += TileControlAdaptors.TileCreationHandler;
                    tileManager.StartManaging();
                }));
            initSection.AddLast(CreateInitElement("Live Power Status Manager",
                parameters => powerStatusManager = new LivePowerStatusManager()));
            initSection.AddLast(CreateInitElement("Sync Card Discovery",
                parameters => Singleton<Discovery>.Instance.Start()));
            initSection.AddLast(CreateInitElement("Sync Card Client",
                parameters => new SyncCardClientManager(Singleton<SyncCardManager>.Instance,
                    NetworkComponentType.MixingBlock)));
            initSection.AddLast(CreateInitProgressReporter());
        }

        private void AddMidEndInitElements(InitSection initSection)
        {
            initSection.AddLast(CreateInitElement("Set Process Priority",
                parameters => { Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal; }));
            // This runs in the mid-end section and dereferences the field set by the main
            // section's Live Tile Manager step, so that step must already have run.
            initSection.AddLast(CreateInitElement("Wait For Tiles To Be Found",
                parameters => { tileManager.WaitForTilesToBeFound(); }));
        }

        private void AccessViolationExceptionHandler(object sender, EventArgs eventArgs)
        {
            // A restart is requested only when the app was launched through the start sequencer;
            // otherwise the event has no effect.
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestRestartThisApp("FTDI access violation exception.");
            }
        }
    }
}

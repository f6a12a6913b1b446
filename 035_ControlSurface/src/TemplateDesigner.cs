/*
 * Sets up the control-surface console app by adding named init steps and parameters to the base
 * app's startup sequence. A main section brings up networking masters, the meter receiver, the
 * assigner, the status bar, dialogs, FTDI handling, the tile manager, power status and sync-card
 * clients in that order. A second section, inserted into the base end section, raises process
 * priority and then blocks until tiles are found. The tile manager is kept in a static field so
 * that the later section can wait on the manager the main section created. Program builds the
 * single app instance and hands the command-line arguments to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FtdiComms;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.StatusBarLib;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardClient;
using PRIRORA.SyncCardInterface;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.USBTiles;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;

using USBTiles.Live;

namespace ControlSurface
{
	class LiveControlSurfaceApp : PriroraConsoleApp
	{
	    private static LivePowerStatusManager s_p;
        private static LiveTileManager s_tileManager;

        /// <summary>
        /// Runs before the first instance is built, so the 10 ms meter update period is in place
        /// before any init step uses MeterSettings.
        /// </summary>
        static LiveControlSurfaceApp()
        {
            MeterSettings.METER_UPDATE_MS = 10;
        }

        protected override void ConfigureInitOrder()
        {
            // Base ordering is set up first, so the sections it creates exist before they are
            // fetched and extended below.
            base.ConfigureInitOrder();

            AddMainInitElements(GetConsoleAppMainInitSection());

            var lockTiles = new InitSection("LiveControlSurfaceApp.MidEnd");
            AddMidEndInitElements(lockTiles);

            // The new section goes after the "StartGarbageTest" element of the end section, so its
            // steps run late in startup.
            GetConsoleAppEndInitSection().AddAfter("StartGarbageTest", lockTiles);
        }

        private void AddMainInitElements(InitSection orderInitSection)
        {
            // Find out if we will just display right (Output 5.1)
            var args = Environment.GetCommandLineArgs();
            // Matches only the exact, case-sensitive argument "-R"; GetCommandLineArgs also
            // includes the program path, which never matches.
            var rightOption = args.Any(x => x == "-R");

            // Each step's lambda ignores its parameter b; the steps are appended with AddLast, so
            // they stand in the order written here.
            orderInitSection.AddLast(CreateInitElement("Set Endpoint Master", b => NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.Teensy, NetworkComponentType.Prirora)));
            orderInitSection.AddLast(CreateInitElement("Set Surface ID Master", b => NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Prirora)));
            orderInitSection.AddLast(CreateInitElement("Meter Data Receiver", b => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.CrestObjectDamping)));
            orderInitSection.AddLast(CreateInitElement("Assigner", b => Assigner = new EmulatorProvider()));
            orderInitSection.AddLast(CreateInitElement("Status Bar", b => Singleton<StatusBar>.Instance.Initialise("ControlSurface Status Bar", AssignerRegularity.Failover, 0)));
            orderInitSection.AddLast(CreateInitElement("RalneRen", b => RalneRenInit.Init(RalneRenInitFlags.AssignerFlags)));
            orderInitSection.AddLast(CreateInitElement("Modal Dialogue", b => DialogClient.CreateClient(ComponentType.USBTilesLockServer, new LockTilesModalDialogDisplay())));
            orderInitSection.AddLast(CreateInitElement("Meter Settings Controls", b => Singleton<MeterSettings>.Instance.CreateAssignerControls()));
            // Hooks the handler before device detection starts, so an access violation during
            // detection can already trigger a restart request.
            orderInitSection.AddLast(CreateInitElement("FTDI Exception Management", b => FtdiDriver.AccessViolationExceptionCaught += OnFtdiAccessViolation));
            orderInitSection.AddLast(CreateInitElement("FTDI Device Detection", b => FtdiDeviceDetection.StartDetection()));
            orderInitSection.AddLast(CreateInitElement("Live Tile Manager", b =>
            {
                s_tileManager = new LiveTileManager(rightOption);
                s_tileManager.Initialise();
                // Subscribing before StartManaging means tiles created once management begins are
                // passed to the adaptors; subscribing later could miss them.
                s_tileManager.TileCreated += TileControlAdaptors.OnTileCreated;
                s_tileManager.StartManaging();
            }));
            orderInitSection.AddLast(CreateInitElement("Live Power Status Manager", b => s_p = new LivePowerStatusManager()));
            orderInitSection.AddLast(CreateInitElement("Sync Card Discovery", b => Singleton<Discovery>.Instance.Start()));
            orderInitSection.AddLast(CreateInitElement("Sync Card Client", b => new SyncCardClientManager(Singleton<SyncCardManager>.Instance, NetworkComponentType.Teensy)));
            // An init time of 60 s is supported
            orderInitSection.AddLast(CreateInitProgressReporter(60));
        }

        private void AddMidEndInitElements(InitSection lockTiles)
        {
            lockTiles.AddLast(CreateInitElement("Set Process Priority", b => Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal));
            // Needs s_tileManager from the "Live Tile Manager" step; if that step has not run, the
            // field is null and this call throws.
            lockTiles.AddLast(CreateInitElement("Wait For Tiles To Be Found", b => s_tileManager.WaitForTilesToBeFound()));
        }

        protected override void ConfigureInitParameters() 
        {
            base.ConfigureInitParameters();

            InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);

            // The UmpCore client is waited for only when running on a console or pretending to.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                InitParameters.AddParameter("Assigner.DontWaitForTheseAssignerClients", new List<ServerLocation> {ServerLocation.UmpCore});
            }

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "ControlSurface");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2328);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.AllAdaptersOrDisabledAdapters);
            InitParameters.AddParameter("DisplaySystemInformation.Required", true);

            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.ControlSurface);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.ControlSurface");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            // The limits are in bytes: 300 MiB is 314,572,800 and 250 MiB is 262,144,000.
            long maximumMemoryUse = 300L*1024L*1024L;
            long highMemoryUse = 250L*1024L*1024L;
            // 85% of the high level: 262,144,000 × 0.85 gives 222,822,400 bytes, and the cast
            // drops any fraction.
            long normalMemoryUse = (long) (highMemoryUse*0.85);

            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);
        }

        protected override void DoResumeTasks(object sender, EventArgs eventArgs)
        {
            // The base resume work runs first, and FTDI devices are then asked to be detected
            // again.
            base.DoResumeTasks(sender, eventArgs);

            FtdiDeviceDetection.PromptRedetection();
        }

        private void OnFtdiAccessViolation(object sender, EventArgs e)
        {
            // Only apps started by the start sequencer can request a restart; otherwise the
            // exception has no further effect here.
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestRestartThisApp("FTDI access violation exception.");
            }
        }
	}

    internal class Program
    {
        /// <summary>
        /// The static initialiser builds the app before Main runs, which also triggers the app's
        /// static constructor.
        /// </summary>
        private static readonly LiveControlSurfaceApp s_app = new LiveControlSurfaceApp();

        private static void Main(string[] args)
        {
            s_app.Main(args);
        }
    }
}

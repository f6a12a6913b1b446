/*
 * Configures startup of the control surface console app. It appends its own steps to the base
 * class's main init section and inserts a mid-end section after the "StartGarbageTest" element of
 * the end section. It also sets init parameters under dotted keys. Static fields carry the tile
 * manager and power status manager created by those steps. TileControlAdaptors attaches function
 * panel label adaptors to each tile as the tile manager reports it created.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.Communication.Ftdi;
using PRIRORA.DeviceManagement;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.TileManagement;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.StatusBarLib;
using PRIRORA.ValdaRio;
using PRIRORA.TalbeVik;
using PRIRORA.USBTiles;
using PRIRORA.USBTiles.Live;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

using System.Net.NetworkInformation;
using System.Diagnostics;
using PRIRORA.UsbCommunication.Platform;


using PRIRORA.SyncCard;
using PRIRORA.SyncCardClient;
using PRIRORA.SyncCardInterface;
#endregion // Using Directives


namespace ControlSurface
{
    class ControlSurfaceApp : PriroraConsoleApp
    {
        #region ConfigureInitOrder

        protected override void ConfigureInitOrder()
        {
            // The base order is set up first so that the main and end sections it provides exist
            // before they are extended here.
            base.ConfigureInitOrder();

            this.AddMainInitElements(base.GetConsoleAppMainInitSection());

            InitSection midEnd = new InitSection("LiveControlSurfaceApp.MidEnd", false);
            this.AddMidEndInitElements(midEnd);

            // This placement relies on an element named "StartGarbageTest" being in the base end
            // section.
            base.GetConsoleAppEndInitSection().AddAfter("StartGarbageTest", midEnd);
        }

        private void AddMainInitElements(InitSection section)
        {
            // Computed once, while the elements are built, and then captured by the tile manager
            // step; GetCommandLineArgs also includes the executable path as its first entry.
            bool hasRArgument = Environment.GetCommandLineArgs().Any(IsRArgument);

            section.AddLast(base.CreateInitElement("Set Endpoint Master", (parameters) => NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.Liveos, NetworkComponentType.SysCon)));
            section.AddLast(base.CreateInitElement("Set Surface ID Master", (parameters) => NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.SysCon)));

            section.AddLast(base.CreateInitElement("Meter Data Receiver", (parameters) => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.LiveControlSurfaceApp)));
            // The FormFactory constructor wires assigner status messages to the status bar before
            // the status bar itself is initialised by the next element appended.
            section.AddLast(base.CreateInitElement("Assigner", (parameters) => this.Assigner = new FormFactory()));
            section.AddLast(base.CreateInitElement("Status Bar", (parameters) => Singleton<StatusBar>.Instance.Initialise("ControlSurface Status Bar", AssignerRegularity.DoEverything)));
            // XOR with All toggles the EditToolInit bit, clearing it when All includes it, so
            // every other RalneRen init flag is kept.
            section.AddLast(base.CreateInitElement("RalneRen", (parameters) => RalneRenInit.Init(RalneRenInitFlags.All ^ RalneRenInitFlags.EditToolInit)));
            section.AddLast(base.CreateInitElement("Surface Lock Modal Dialog Client", (parameters) => DialogClient.CreateClient(ComponentType.LiveControlSurfaceApp, new TileSurfaceLockModalDialog())));
            section.AddLast(base.CreateInitElement("Meter Settings Controls", (parameters) => Singleton<MeterSettings>.Instance.CreateAssignerControls()));

            // The FTDI handlers and detector are registered before detection starts, and after
            // that every FTDI USB event asks the device detector to look for devices again.
            section.AddLast(base.CreateInitElement("FTDI Exception Management", (parameters) => FtdiDriver.AccessViolationExceptionCaught += this.OnFtdiAccessViolation));
            section.AddLast(base.CreateInitElement("FTDI Device Detection", (parameters) => PriroraDeviceDetector.RegisterDeviceDetector(new FtdiDeviceDetector())));
            section.AddLast(base.CreateInitElement("Prirora Device Detection", (parameters) => PriroraDeviceDetector.StartDetection()));
            section.AddLast(base.CreateInitElement("FTDI Usb event monitor", (parameters) => FtdiUsbEventFilter.FtdiUsbEventOccurred += (sender, e) => PriroraDeviceDetector.PromptRedetection()));

            section.AddLast(base.CreateInitElement("Live Tile Manager", (parameters) =>
                {
                    // Stored in a static field because the mid-end step later waits on this same
                    // instance; TileCreated is subscribed before StartManaging so that tiles
                    // created once managing begins reach TileControlAdaptors.
                    s_tileManager = new LiveTileManager(hasRArgument);
                    s_tileManager.Initialise();
                    s_tileManager.TileCreated += TileControlAdaptors.OnTileCreated;
                    s_tileManager.StartManaging();
                })
            );

            section.AddLast(base.CreateInitElement("Create Surface Lock", (parameters) => new SurfaceLockTilesManager()));
            section.AddLast(base.CreateInitElement("Live Power Status Manager", (parameters) => s_powerStatusManager = new LivePowerStatusManager()));

            section.AddLast(base.CreateInitElement("Sync Card Discovery", (parameters) => Singleton<Discovery>.Instance.Start()));
            section.AddLast(base.CreateInitElement("Sync Card Client", (parameters) => new SyncCardClientManager(Singleton<SyncCardManager>.Instance, NetworkComponentType.Liveos)));

            section.AddLast(base.CreateInitProgressReporter(60));
        }

        /// <summary>
        /// The match is exact and case-sensitive, so "-r" or "-R1" does not count.
        /// </summary>
        private static bool IsRArgument(string argument)
        {
            return argument == "-R";
        }

        private void AddMidEndInitElements(InitSection section)
        {
            // Raising the priority class lifts the base priority of every thread in the process,
            // not only the one running this step.
            section.AddLast(base.CreateInitElement("Set Process Priority", (parameters) =>
                {
                    Process currentProcess = Process.GetCurrentProcess();
                    currentProcess.PriorityClass = ProcessPriorityClass.AboveNormal;
                }));

            // This step dereferences s_tileManager, so the "Live Tile Manager" main step must
            // already have run and succeeded.
            section.AddLast(base.CreateInitElement("Wait For Tiles To Be Found", (parameters) => s_tileManager.WaitForTilesToBeFound()));
        }

        #endregion

        #region ConfigureInitParameters
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            base.InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);
            base.InitParameters.AddParameter<bool>("AddConsoleInitSections.HasTelnetAccessControl", true);

            // Assigner clients are waiting for MU to respond but if MU isn't running then the app stalls here.
            // Normal failover only applies when PC is running.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                // The condition is the inverse of the one that chooses a latency manager in
                // FormFactory, so exactly one of these two console-dependent settings applies.
                base.InitParameters.AddParameter<List<ServerLocation>>("Assigner.DontWaitForTheseAssignerClients", new List<ServerLocation> { ServerLocation.LiveMu });
            }

            base.InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "ControlSurface");
            base.InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2328);
            base.InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);

            base.InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.All);
            base.InitParameters.AddParameter<bool>("DisplaySystemInformation.Required", true);
            base.InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveControlSurfaceApp);

            base.InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.ControlSurface");
            base.InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);

            // The products are worked out in int before widening to long: 300 × 1024 × 1024 =
            // 314,572,800, well inside the int range.
            long maximumMem = 300 * 1024 * 1024;
            long highMem = 250 * 1024 * 1024;
            // 85% of the high level: 262,144,000 × 0.85 = 222,822,400 bytes, so the limits fall in
            // order maximum > high > normal.
            long normalMem = (long)(highMem * 0.85);
            base.InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", maximumMem);
            base.InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", highMem);
            base.InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMem);
        }
        #endregion

        #region DoResumeTasks

        protected override void DoResumeTasks(object sender, EventArgs eventArgs)
        {
            // Base resume work runs first, and then the device detector is asked to redetect, the
            // same call made on each FTDI USB event.
            base.DoResumeTasks(sender, eventArgs);

            PriroraDeviceDetector.PromptRedetection();
        }

        #endregion

        static LivePowerStatusManager s_powerStatusManager;

        static LiveTileManager s_tileManager;

        private void OnFtdiAccessViolation(object sender, EventArgs e)
        {
            // A restart is requested only when the app was launched through the system start
            // sequencer; otherwise the event has no effect.
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestRestartThisApp("FTDI access violation exception.");
            }
        }

        /// <summary>
        /// Runs once, before the first instance or static member of ControlSurfaceApp is used, so
        /// MeterUpdateMs is already 10.0 when any init step runs.
        /// </summary>
        static ControlSurfaceApp()
        {
            MeterSettings.MeterUpdateMs = 10.0;
        }
    }

    /// <summary>
    /// Chooses function panel label adaptors for a newly created tile according to its tile type.
    /// </summary>
    static class TileControlAdaptors
    {
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileControlAdaptors");
        /// <summary>
        /// Channel types are tested before control types, so a type matching both gets only channel
        /// adaptors, and a type matching neither gets none.
        /// </summary>
        public static void OnTileCreated(object sender, TileValueEventArgs e)
        {
            if (e.TileType.IsChannelTileType())
            {
                // A channel tile type whose arguments are of any other class is logged as an error
                // and skipped.
                ChanTileValueEventArgs chanArgs = e as ChanTileValueEventArgs;

                if (chanArgs == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "TileValueEventsArgs isn't correct type for Channel tile ({0}).", e.GetType());
                    return;
                }

                int stripStart = chanArgs.StripOffset;
                // The end is inclusive: StripOffset 4 with NumStrips 3 covers strips 4, 5 and 6,
                // each with a strip and a fader adaptor. NumStrips 0 puts the end one below the
                // start, so the loop does nothing.
                int stripEnd = stripStart + chanArgs.NumStrips - 1;

                for (int i = stripStart; i <= stripEnd; i++)
                {
                    new FunctionPanelLabelAdaptor("ChanTileStripFP.", AssignerRegularity.DoOnlyIfServer, i);
                    new FunctionPanelLabelAdaptor("ChanTileStripFaderFP.", AssignerRegularity.DoOnlyIfServer, i);
                }
            }
            else if (e.TileType.IsControlTileType())
            {
                // A control tile gets one context adaptor at index 0, using DoEverything rather
                // than the DoOnlyIfServer used for channel strips.
                new FunctionPanelLabelAdaptor("ControlTile.Context.", AssignerRegularity.DoEverything, 0);
            }
        }
    }
}

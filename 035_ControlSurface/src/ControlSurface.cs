/*
 * Builds the control surface console application: ContextInfo is its network-connected assigner,
 * and LiveControlSurfaceApp extends the base console app's startup with its own parameters and
 * ordered init elements. ConfigureInitParameters supplies telnet, discovery, start-sequencer and
 * memory thresholds. ConfigureInitOrder appends the main elements and inserts a mid-end section
 * after the "StartGarbageTest" element of the end section. The main elements set network masters,
 * create the assigner, status bar, device detection, tile manager, power, health and sync card
 * objects. The mid-end section later raises process priority and waits on the tile manager stored
 * in a static field by the main section, so the two sections must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.MeterSlotsLib;
using PRIRORA.Communication.Ftdi;
using PRIRORA.DeviceManagement;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.TileManagement;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkTypes;
using PRIRORA.SnmpService;
using PRIRORA.TempestUtils;
using PRIRORA.RalneRen.Platform;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.StatusBarLib;
using PRIRORA.Severity;
using PRIRORA.TempestAppInit;
using PRIRORA.USBTiles;
using PRIRORA.USBTiles.Live;
using PRIRORA.UsbCommunication.Platform;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.ValdaRio;
using PRIRORA.TalbeVik;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardClient;
using PRIRORA.SyncCardInterface;

namespace ControlSurface
{
    /// <summary>
    /// Assigner for the control surface that also reports its control and function dictionary sizes
    /// through IReportsAssignerDictionarySizes.
    /// </summary>
    public class ContextInfo : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        private readonly AssignerDictionarySizeManager dictionarySizeManager;

        /// <summary>
        /// The dictionary sizes are read from the ini files while the base constructor's arguments
        /// are evaluated, so they are fixed before the assigner exists. A latency manager in
        /// passive mode is passed only on a real or pretend console, otherwise null. The array asks
        /// for three clients, one each for the local console, the device and the surface servers.
        /// </summary>
        public ContextInfo() :
            base(ServerLocation.Tempest, ComponentType.ControlSurface, Singleton<HostNetworkInfo>.Instance,
                // Notes on fetching dictionary sizes:
                // 1) Because the folder generator queries the assigner for the sizes, the assigner must be updated 
                // *AFTER* the dictionary sizes are updated on disk. 
                // 2) Because there is no way to host the included binders in the main assigner dictionary for Tempest,  
                // small  "patch dictionary_xxx_size.ini" files are included within the included binders that need to be
                // merged into "dictionary_xx_size.ini" before we query them
                AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                    ? new AssignerLatencyManager(AssignerLatencyMode.Passive)
                    : null,
                true, false, true,
                new[]
                {
                    new ConnectedAssigner.ClientCreationInfo() { ServerNetworkComponentType = NetworkComponentType.ControlSurface, ServerLocation = ServerLocation.LocalConsole },
                    new ConnectedAssigner.ClientCreationInfo() { ServerNetworkComponentType = NetworkComponentType.SurfaceControlMaster, ServerLocation = ServerLocation.Device },
                    new ConnectedAssigner.ClientCreationInfo() { ServerNetworkComponentType = NetworkComponentType.Surface, ServerLocation = ServerLocation.Surface }
                })
        {
            // Built only after the base constructor has finished, because it is given this
            // assigner.
            this.dictionarySizeManager = new AssignerDictionarySizeManager(this);

            // Set the Default Message Display.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // Every status message raised by the base assigner goes to the status bar through
            // OnAssignerStatus.
            base.AssignerStatusEvent += OnAssignerStatus;
        }

        /// <summary>
        /// Handles Console and Local Status Messages.
        /// Isolates the AssignerClient so it need not know about the StatusBar.
        /// </summary>
        /// <param name="sender">Notification token.</param>
        /// <param name="e">Message Text.</param>
        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        public int GetControlDictionarySize()
        {
            // The cast is needed to reach the base's IAssignerInternals member; this method and
            // the next only forward to it.
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }
    }

    internal class AssemblyInfoAttribute : Attribute { public AssemblyInfoAttribute(string str) { } }

    internal class LiveControlSurfaceApp : TempestConsoleApp
    {
        /// <summary>
        /// Kept in a static field so the power status manager stays referenced after its init
        /// element returns.
        /// </summary>
        private static RegistryContext powerStatusManager;
        /// <summary>
        /// Set by the "Live Tile Manager" main element and read by the "Wait For Tiles To Be Found"
        /// mid-end element, so it is null if the mid-end section runs first.
        /// </summary>
        private static LiveTileManager liveTileManager;

        /// <summary>
        /// A static constructor, so the meter update period is set before the first
        /// LiveControlSurfaceApp instance is built.
        /// </summary>
        static LiveControlSurfaceApp()
        {
            // Set the fader update frequency.
            MeterSettings.MeterUpdateMs = 10d;
        }

        public LiveControlSurfaceApp()
        {
        }

        protected override void ConfigureInitOrder()
        {
            
            // The base order is configured first, so the sections fetched below already exist when
            // they are extended.
            base.ConfigureInitOrder();

            InitSection consoleAppMainInitSection = this.GetConsoleAppMainInitSection();
            this.AddMainSectionElements(consoleAppMainInitSection);

            var midEnd = new InitSection("LiveControlSurfaceApp.MidEnd", false);
            this.AddMidEndSectionElements(midEnd);

            InitSection postEnd = this.GetConsoleAppEndInitSection();
            // midEnd is placed after the "StartGarbageTest" element of the end section, so
            // priority and tile waiting happen only after the main section has run.
            postEnd.AddAfter("StartGarbageTest", midEnd);
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            base.InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);
            base.InitParameters.AddParameter<bool>( "AddConsoleInitSections.HasTelnetAccessControl", true);

            // The Device client is excluded from waiting only when the process is neither on a
            // console nor pretending to be on one.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                base.InitParameters.AddParameter<List<ServerLocation>>("Assigner.DontWaitForTheseAssignerClients", new List<ServerLocation>() { ServerLocation.Device });
            }

            base.InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "ControlSurface");
            base.InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2328);
            base.InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);
            base.InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.LocalAreaNetwork);
            base.InitParameters.AddParameter<bool>("DisplaySystemInformation.Required", true);
            base.InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.KrangJob);
            base.InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.ControlSurface");
            base.InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);

            // Memory thresholds in bytes for the garbage test. The normal level is 85% of the high
            // level: 310378496 × 0.85 = 263821721.6, and the cast to long truncates it to
            // 263821721.
            long maxMemoryUse   = 356515840;
            long highMemoryUse = 310378496; 
            long normalMemoryUse = (long)(highMemoryUse * 0.85);
            base.InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", maxMemoryUse);
            base.InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", highMemoryUse);
            base.InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMemoryUse);
        }

        /// <summary>
        /// Adds the main init elements.
        /// </summary>
        /// <param name="section">InitSection.</param>
        private void AddMainSectionElements(InitSection section)
        {
            // Read once when the section is built, then captured by the tile manager element. The
            // match is exact and case-sensitive, so "-r" does not count.
            bool rArgumentGiven = Environment.GetCommandLineArgs().Any(x => x == "-R");

            section.AddLast(CreateInitElement("Set Endpoint Master", delegate(InitParameters parameters)
                {
                    // AssignerClient needs to know about Endpoint Consoles like, SYNC, FlyingBridge etc..
                    NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.ControlSurface, NetworkComponentType.Surface);
                }));
            section.AddLast(CreateInitElement("Set Surface ID Master", delegate(InitParameters parameters)
                {
                    NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Surface);
                }));
            section.AddLast(CreateInitElement("Meter Data Receiver", delegate(InitParameters parameters)
                {
                    // Meter Data Receiver.
                    Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.Network);
                }));
            section.AddLast(CreateInitElement("Assigner", delegate(InitParameters parameters)
                {
                    // Created after the endpoint and surface ID masters are set, and before the
                    // Status Bar, RalneRen and control registration elements, which all come
                    // later in this section.
                    this.Assigner = new ContextInfo();
                }));

            section.AddLast(CreateInitElement("Status Bar", delegate(InitParameters parameters)
                {
                    // Initialise the Status Bar
                    Singleton<StatusBar>.Instance.Initialise("ControlSurface Status Bar", AssignerRegularity.Primary, ComponentVariant.Instance0);
                }));

            section.AddLast(CreateInitElement("RalneRen", delegate(InitParameters parameters)
                {
                    // Initialise Common
                    RalneRenInit.Init(RalneRenInitFlags.All ^ RalneRenInitFlags.AssignerClient ^ RalneRenInitFlags.LatencyUnit ^ RalneRenInitFlags.FerryMan ^ RalneRenInitFlags.DataCorruption);
                }));

            section.AddLast(CreateInitElement("Surface Lock Modal Dialog Client", delegate(InitParameters parameters)
            {
                DialogClient.CreateClient(ComponentType.ControlSurface, new TileSurfaceLockModalDialog());
            }));

            section.AddLast(CreateInitElement("Meter Settings Controls", delegate(InitParameters parameters)
            {
                // Register the Mic and Line controls for changing the Meter Settings (MDS only)
                // Must happen after other functions are registered
                TempestMeterSettingsControls.CreateAssignerControls();
            }));

            #region Tile Manager related
            // Added after the Assigner and RalneRen elements, and the detector is registered
            // before "Prirora Device Detection" starts detection.
            section.AddLast(CreateInitElement("FTDI Device Detection", delegate(InitParameters parameters)
            {
                // This must occur after the Network Database has been created otherwise it will find nothing.
                PriroraDeviceDetector.RegisterDeviceDetector(new FtdiDeviceDetector());
            }));

            section.AddLast(CreateInitElement("Prirora Device Detection", delegate(InitParameters parameters)
            {
                // Start the detection through the connection manager.
                PriroraDeviceDetector.StartDetection(); 
            }));
            
            section.AddLast(CreateInitElement("FTDI Usb event monitor", delegate(InitParameters parameters)
            {
                // Subscribe to FTDI USB events
                FtdiUsbEventFilter.FtdiUsbEventOccurred += delegate
                {
                    // Prompt PriroraDeviceDetector to re-detect.
                    PriroraDeviceDetector.PromptRedetection("Ftdi usb connection/disconnection event");
                };
            })); 

            section.AddLast(CreateInitElement("Live Tile Manager", delegate(InitParameters parameters)
            {
                // The -R flag read at section build time is passed to the tile manager.
                liveTileManager = new LiveTileManager(rArgumentGiven);
                liveTileManager.Initialise();
                // The handler is attached before StartManaging, so tiles created once managing
                // starts reach TileControlAdaptors.
                liveTileManager.TileCreated += TileControlAdaptors.OnTileCreated;
                liveTileManager.StartManaging();
            })); 
                       
            section.AddLast(CreateInitElement("Create Surface Lock", delegate(InitParameters parameters)
            {
                // Create the SurfaceLock USB Tiles - The SurfaceLockTilesManager will connect to the SurfaceLockEvent automatically on being created:
                new SurfaceLockTilesManager();
            })); 
            #endregion

            section.AddLast(CreateInitElement("Live Power Status Manager", delegate(InitParameters parameters)
            {
                powerStatusManager = new RegistryContext();
            }));
            section.AddLast(CreateInitElement("ControlSurfaceHealthSource", delegate(InitParameters parameters)
            {
                // Not stored here, but the DeviceAttribute constructor keeps itself in its static
                // instance field.
                new DeviceAttribute(NetworkComponentType.ControlSurface);
            }));

            section.AddLast(CreateInitElement("Sync Card Discovery", delegate(InitParameters parameters)
            {
                Singleton<Discovery>.Instance.Start();
            })); 
            section.AddLast(CreateInitElement("Sync Card Client", delegate(InitParameters parameters)
            {
                new SyncCardClientManager(Singleton<SyncCardManager>.Instance,NetworkComponentType.ControlSurface);
            }));

            // Don't remove this, keep this as the last element in the list
            section.AddLast(CreateInitProgressReporter(60));
        }

        private void AddMidEndSectionElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Set Process Priority", delegate(InitParameters parameters)
            {
                // Runs in the mid-end section, after the main section has finished.
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
            }));

            section.AddLast(CreateInitElement("Wait For Tiles To Be Found", delegate(InitParameters parameters)
            {
                // Give some time to find the Tiles.
                liveTileManager.WaitForTilesToBeFound();
            }));
        }

        protected override void DoResumeTasks(object sender, EventArgs eventArgs)
        {
            base.DoResumeTasks(sender, eventArgs);

            // After the base resume work, devices are detected again, since USB devices may have
            // changed while the system was suspended.
            PriroraDeviceDetector.PromptRedetection("System Resume");
        }
    }
}

/*
 * Configures and starts the control surface console application by registering named init elements
 * and parameters on top of PriroraConsoleApp. ConfigureInitOrder appends the main elements to the
 * console app's main section. It also builds a mid-end section and inserts it into the end section
 * after the StartGarbageTest element. The main elements create the assigner, the status bar, the
 * meter receiver, the modal dialogue client and the static tile and power status managers. The
 * mid-end elements then wait for tiles and start sync card work. The tile manager is shared state:
 * the tile wait and DoResumeTasks both use it, so they depend on the Live Tile Manager element
 * having run.
 */
namespace ControlSurface
{
    using System.Diagnostics;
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
    using PRIRORA.USBTiles;
    using PRIRORA.UtilsLib;
    using USBTiles.Live;

    internal class LiveControlSurfaceApp : PriroraConsoleApp
    {
        #region Constructors

        /// <summary>
        /// Runs once before the first instance is built, so the 10 ms meter update interval is
        /// already set when any init element uses MeterSettings.
        /// </summary>
        static LiveControlSurfaceApp()
        {
            MeterSettings.METER_UPDATE_MS = 10;
        }

        #endregion Constructors

        /// <summary>
        /// The live power status manager
        /// </summary>
        private static LivePowerStatusManager powerStatusManager;

        /// <summary>
        /// Set by the Live Tile Manager init element and read later by the tile wait step and
        /// DoResumeTasks; it stays null until that element runs.
        /// </summary>
        private static LiveTileManager liveTileManager;

        #region Methods

        /// <summary>
        /// Calls the base first so its sections are configured before this class appends to them
        /// and inserts the mid-end section.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            this.AddMainInitElements(this.GetConsoleAppMainInitSection());

            var initSection = new InitSection("LiveControlSurfaceApp.MidEnd", false);

            this.AddMidEndInitElements(initSection);
            this.GetConsoleAppEndInitSection().AddAfter("StartGarbageTest", initSection);
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            this.InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
            this.InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "ControlSurface");
            this.InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2328);
            this.InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);

            base.InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.IPv4);

            base.InitParameters.AddParameter("DisplaySystemInformation.Required", true);

            base.InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.Client);

            base.InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.ControlSurface");
            base.InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui",  false);

            // The L suffix makes each product a long. 300 * 1024 * 1024 gives 314,572,800 bytes;
            // the high and normal limits are 250 and 200 MiB on the same scale.
            base.InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", 300 * 1024 * 1024L);
            base.InitParameters.AddParameter("GarbageTest.HighMemoryUse",    250 * 1024 * 1024L);
            base.InitParameters.AddParameter("GarbageTest.NormalMemoryUse",  200 * 1024 * 1024L);
        }

        /// <summary>
        /// Elements are added with AddLast, so they stand in the order written here.
        /// </summary>
        private void AddMainInitElements(InitSection initSection)
        {
            initSection.AddLast(this.CreateInitElement("Set Endpoint Master", new InitElementImpl(parameters => NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.ControlSurface, NetworkComponentType.Console))));
            initSection.AddLast(this.CreateInitElement("Set Surface ID Master", new InitElementImpl(parameters => NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Console))));
            initSection.AddLast(this.CreateInitElement("Meter Data Receiver", new InitElementImpl(parameters => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.ControlSurface))));
            initSection.AddLast(this.CreateInitElement("Assigner", new InitElementImpl(this.CreateAssigner)));
            initSection.AddLast(this.CreateInitElement("Status Bar", new InitElementImpl(parameters => Singleton<StatusBar>.Instance.Initialise("ControlSurface Status Bar", AssignerRegularity.Global, 0))));
            initSection.AddLast(this.CreateInitElement("RalneRen", new InitElementImpl(parameters => RalneRenInit.Init((RalneRenInitFlags)175))));
            initSection.AddLast(this.CreateInitElement("Modal Dialogue", new InitElementImpl(parameters => DialogClient.CreateClient(ComponentType.ControlSurface, new LockTilesModalDialogDisplay()))));
            initSection.AddLast(this.CreateInitElement("Meter Settings Controls", new InitElementImpl(parameters => Singleton<MeterSettings>.Instance.CreateAssignerControls())));
            initSection.AddLast(this.CreateInitElement("Live Tile Manager", new InitElementImpl(parameters =>
            {
                liveTileManager = new LiveTileManager();
                liveTileManager.Initialise();
                // The label handler is attached before StartManaging, so it is in place for tiles
                // created once the FTDI device browser is in use.
                liveTileManager.TileCreated += TileControlAdaptors.OnTileCreated;
                liveTileManager.StartManaging(new FtdiDeviceBrowser());
            })));
            // The static field keeps a reference to the manager, whose constructor subscribes the
            // PSU good and bad handlers.
            initSection.AddLast(this.CreateInitElement("Live Power Status Manager", new InitElementImpl(parameters => powerStatusManager = new LivePowerStatusManager())));

            initSection.AddLast(this.CreateInitProgressReporter(60));
        }

        private void AddMidEndInitElements(InitSection initSection)
        {
            // Raises the whole process to AboveNormal priority before the tile wait and the sync
            // card steps.
            initSection.AddLast(this.CreateInitElement("Set Process Priority",        new InitElementImpl(parameters => Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal)));
            initSection.AddLast(this.CreateInitElement("Wait For Tiles To Be Found",  new InitElementImpl(parameters => liveTileManager.WaitForTilesToBeFound())));
            initSection.AddLast(this.CreateInitElement("Sync Card Discovery",         new InitElementImpl(parameters => Discovery.Instance.Start())));
            // The client manager is built from the shared SyncCardManager singleton, and the new
            // object is not stored here.
            initSection.AddLast(this.CreateInitElement("Sync Card Client",            new InitElementImpl(parameters => new SyncCardClientManager(Singleton<SyncCardManager>.Instance, NetworkComponentType.ControlSurface))));
        }

        /// <summary>
        /// Runs the base resume tasks first, then asks the tile manager to search for tiles again.
        /// </summary>
        protected override void DoResumeTasks(object sender, System.EventArgs eventArgs)
        {
            base.DoResumeTasks(sender, eventArgs);
            liveTileManager.SearchForTiles();
        }

        private void CreateAssigner(InitParameters parameters)
        {
            // ConfigSite is this product's ConnectedAssigner subclass. This element runs after the
            // meter data receiver and before the status bar is initialised.
            this.Assigner = new ConfigSite();
        }

        #endregion Methods
    }
}

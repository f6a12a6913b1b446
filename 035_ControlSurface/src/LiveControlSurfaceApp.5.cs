/*
 * Configures and starts the control surface console process on top of PriroraConsoleApp.
 * ConfigureInitParameters supplies keyed settings for the base init steps: telnet prompt and port,
 * network detection, start-sequencer registration and memory thresholds. ConfigureInitOrder
 * appends this app's own steps to the base main section and inserts a second section after the
 * "StartGarbageTest" step of the base end section. The main steps set network masters, meters, the
 * assigner, status bar, FTDI detection, tile and power managers and sync cards in the order added.
 * The later section raises process priority and blocks until tiles are found, using the static
 * tileManager a main step creates.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.FrontPanel.Shared;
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
using PRIRORA.SyncCardInterface;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.USBTiles;
using USBTiles.Live;
using PRIRORA.UtilsLib;

namespace ControlSurface
{
  internal class LiveControlSurfaceApp : PriroraConsoleApp
  {
    #region Non-Public Static Data

    private static LivePowerStatusManager powerStatusManager;
    /// <summary>
    /// Static so the init delegates and the later mid-end step share one instance; tileManager
    /// stays null until the "Live Tile Manager" step runs.
    /// </summary>
    private static LiveTileManager tileManager;

    #endregion

    #region Constructor

    static LiveControlSurfaceApp()
    {
      // A static constructor runs before the first instance is built, so the 10 ms meter update
      // interval is set before any init step runs.
      MeterSettings.METER_UPDATE_MS = 10;
    }
    public LiveControlSurfaceApp()
    {
    }

    #endregion

    #region Non-Public Methods

    protected override void ConfigureInitOrder()
    {
      base.ConfigureInitOrder();

      AddMainInitElements(GetConsoleAppMainInitSection());

      InitSection s = new InitSection("LiveControlSurfaceApp.MidEnd", false);

      AddMidEndInitElements(s);

      // The mid-end section goes right after "StartGarbageTest" in the end section; its wait step
      // reads tileManager, which a main step assigns.
      GetConsoleAppEndInitSection()
      .AddAfter("StartGarbageTest", s);
    }

    protected override void ConfigureInitParameters()
    {
      base.ConfigureInitParameters();

      // Each key joins an init step name and one of its settings with a dot.
      InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
      InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "ControlSurface");
      InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2328);
      InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);
      InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.Any);
      InitParameters.AddParameter("DisplaySystemInformation.Required", true);
      InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.Controller);
      InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.ControlSurface");
      InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

      // In mega-byte (1024x1024x300).
      long MAXIMUM_MEMORY_USE_IN_BYTES = 1024 * 1024 * 300;
      // The thresholds are in bytes: 300 MiB is 314,572,800, 250 MiB is 262,144,000, and normal is
      // 85% of high, which is 222,822,400 after the cast. The products are computed in int before
      // widening to long, and at these sizes they stay below int.MaxValue.
      long HIGH_MEMORY_USE_IN_BYTES = 1024 * 1024 * 250;
      long NORMAL_MEMORY_USE_IN_BYTES = (long)(HIGH_MEMORY_USE_IN_BYTES * 0.85);

      InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", MAXIMUM_MEMORY_USE_IN_BYTES);
      InitParameters.AddParameter("GarbageTest.HighMemoryUse", HIGH_MEMORY_USE_IN_BYTES);
      InitParameters.AddParameter("GarbageTest.NormalMemoryUse", NORMAL_MEMORY_USE_IN_BYTES);
    }

    private void AddMainInitElements(InitSection initSection)
    {
      // "-R" must match exactly and can appear anywhere in the arguments; the flag is captured by
      // the Live Tile Manager step's delegate.
      bool debugMode = Environment.GetCommandLineArgs().Any(arg => arg == "-R");

      // AddLast keeps the steps in the order written here.
      initSection.AddLast(CreateInitElement("Set Endpoint Master", delegate (InitParameters parameters)
      {
        NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.Surface,
                                                            NetworkComponentType.WorkStation);
      }));

      initSection.AddLast(CreateInitElement("Set Surface ID Master", delegate (InitParameters parameters)
      {
        NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.WorkStation);
      }));

      initSection.AddLast(CreateInitElement("Meter Data Receiver", delegate (InitParameters parameters)
      {
        Singleton<MeterDataReceiver>.Instance
                                    .Init(MeterDataChannel.WorkStation);
      }));

      initSection.AddLast(CreateInitElement("Assigner", delegate (InitParameters parameters)
      {
        Assigner = new ConfigStream();
      }));

      initSection.AddLast(CreateInitElement("Status Bar", delegate (InitParameters parameters)
      {
        Singleton<StatusBar>.Instance.Initialise("ControlSurface Status Bar", AssignerRegularity.ActiveInMulti, 0);
      }));

      initSection.AddLast(CreateInitElement("RalneRen", delegate (InitParameters parameters)
      {
        RalneRenInit.Init(RalneRenInitFlags.InitPlugins
                         | RalneRenInitFlags.InitPowerSwitches
                         | RalneRenInitFlags.InitTileControlAdaptors
                         | RalneRenInitFlags.InitTileControlManager
                         | RalneRenInitFlags.InitDisplayTileManager);
      }));

      initSection.AddLast(CreateInitElement("Modal Dialogue", delegate (InitParameters parameters)
      {
        DialogClient.CreateClient(ComponentType.AssignerConfigWizard,
                                  new LockTilesModalDialogDisplay());
      }));

      initSection.AddLast(CreateInitElement("Meter Settings Controls", delegate (InitParameters parameters)
      {
        Singleton<MeterSettings>.Instance.CreateAssignerControls();
      }));

      initSection.AddLast(
        CreateInitElement("FTDI Exception Management",
                          delegate (InitParameters parameters)
                          {
                            // The event is static and this handler is an instance method, so the
                            // event keeps this app object referenced.
                            FtdiDriver.AccessViolationExceptionCaught += OnFtdiAccessViolation;
                          })
       );

      initSection.AddLast(CreateInitElement("FTDI Device Detection", delegate (InitParameters parameters)
      {
        FtdiDeviceDetection.StartDetection();
      }));

      // The delegate omits its parameter list, so it fits the init delegate type without naming
      // the parameters.
      initSection.AddLast(CreateInitElement("Live Tile Manager",
                                            delegate
                                            {
      tileManager = new LiveTileManager
                      (debugMode);

      tileManager.Initialise();

      // The handler is subscribed before StartManaging, so tiles reported once managing starts
      // reach TileControlAdaptors.OnTileCreated.
      tileManager.TileCreated += TileControlAdaptors.OnTileCreated;

      tileManager.StartManaging();
                                            }));

      initSection.AddLast(CreateInitElement("Live Power Status Manager", delegate (InitParameters parameters)
      {
        // Its constructor subscribes the PSU good and bad handlers, so creating it is the whole
        // step; this class does not read the field again.
        powerStatusManager = new LivePowerStatusManager();
      }));

      initSection.AddLast(CreateInitElement("Sync Card Discovery", delegate (InitParameters parameters)
      {
        Singleton<Discovery>.Instance.Start();
      }));

      initSection.AddLast(CreateInitElement("Sync Card Client", delegate (InitParameters parameters)
      {
        SyncCardClientManager client =
          new SyncCardClientManager(Singleton<SyncCardManager>.Instance, NetworkComponentType.Surface);
      }));

      initSection.AddLast(CreateInitProgressReporter(60));
    }

    private void AddMidEndInitElements(InitSection initSection)
    {
      initSection.AddLast(CreateInitElement("Set Process Priority", delegate (InitParameters parameters)
      {
        Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
      }));

      initSection.AddLast(CreateInitElement("Wait For Tiles To Be Found", delegate (InitParameters parameters)
      {
        // Blocks this init step until the tile manager finishes its search, and it relies on the
        // Live Tile Manager step having already assigned tileManager.
        tileManager.WaitForTilesToBeFound();
      }));
    }

    protected override void DoResumeTasks(object sender, EventArgs eventArgs)
    {
      // The base resume work runs first, and then FTDI devices are asked to be detected again.
      base.DoResumeTasks(sender, eventArgs);

      FtdiDeviceDetection.PromptRedetection();
    }

    private void OnFtdiAccessViolation(object sender, EventArgs e)
    {
      // Outside the start sequencer nothing is done here and no restart is requested.
      if (SystemStartSequencerClient.IsStartedUsingSss)
      {
        SystemStartSequencerClient.Instance.RequestRestartThisApp("FTDI access violation exception.");
      }
    }

    #endregion
  }
}

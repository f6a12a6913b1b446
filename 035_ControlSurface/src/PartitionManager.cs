/*
 * Configures and runs the control surface console application. ConfigureInitOrder appends named
 * steps to the base class's main init section in a fixed order. It also inserts a second section
 * after the end section's "StartGarbageTest" step, which raises process priority and waits for
 * tiles. ConfigureInitParameters supplies telnet, network discovery, start-sequencer and
 * memory-limit settings. Two static fields carry state between steps: the live tile manager,
 * created in the main section and awaited in the later section, and the power status manager.
 * ProcessTable holds a static application instance and forwards command-line arguments to its
 * Main.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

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
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.ValdaRio;
using PRIRORA.StatusBarLib;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardClient;
using PRIRORA.SyncCardInterface;
using PRIRORA.TempestUtils;
using PRIRORA.UsbCommunication.Platform;
using PRIRORA.USBTiles;
using PRIRORA.USBTiles.Live;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;

namespace ControlSurface
{
  // Defines the main run path for the application.
  // Further defines the configuration of the application.
  // Does not define the run environment the application will be run in.
  class PartitionManager : PriroraConsoleApp
  {
    private static StoreLoader s_powerStatusManager;
    private static LiveTileManager s_liveTileManager;

    /// <summary>
    /// The static constructor sets the meter update interval before any instance exists or any init
    /// step runs.
    /// </summary>
    static PartitionManager()
    {
      MeterSettings.MeterUpdateMs = 10.0;
    }

    public PartitionManager()
    {
    }

    protected override void ConfigureInitOrder()
    {
      base.ConfigureInitOrder();

      NavigateDomain(GetConsoleAppMainInitSection());

      // Placing this section after StartGarbageTest means the tile wait in HideResource runs only
      // after every main-section step, including the one that creates s_liveTileManager.
      InitSection consoleAppStartInitSection = new InitSection("LiveControlSurfaceApp.MidEnd", false);
      RebuildPartition(consoleAppStartInitSection);

      GetConsoleAppEndInitSection().AddAfter("StartGarbageTest", consoleAppStartInitSection);
    }

    protected override void ConfigureInitParameters()
    {
      base.ConfigureInitParameters();

      InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);
      InitParameters.AddParameter<bool>("AddConsoleInitSections.HasTelnetAccessControl", true);

      // Off a console (and not pretending to be on one), assigner start-up does not wait for the
      // ProcessorNode1 client.
      if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
      {
        InitParameters.AddParameter("Assigner.DontWaitForTheseAssignerClients", new List<ServerLocation> { ServerLocation.ProcessorNode1 });
      }

      InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "ControlSurface");
      InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2328);
      InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);

      InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.EthernetOnly);
      InitParameters.AddParameter<bool>("DisplaySystemInformation.Required", true);

      InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.ControlSurface);

      InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.ControlSurface");
      InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);

      // The limits are 300 MiB (314,572,800 bytes) maximum and 250 MiB (262,144,000) high. Normal
      // is 85% of high: 262,144,000 × 0.85 = 222,822,400 bytes, truncated to long.
      long maximumVirtualMemoryUse = (long)(300 * 1024 * 1024);
      long setMaxUsedMemory = (long)(250 * 1024 * 1024);
      long safeMaxMemoryLoad = (long)(setMaxUsedMemory * .85);

      InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", maximumVirtualMemoryUse);
      InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", setMaxUsedMemory);
      InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", safeMaxMemoryLoad);
    }

    private void NavigateDomain(InitSection mainInitSection)
    {
      // Only an argument exactly equal to "-R" turns this on. The value is captured for the Live
      // Tile Manager step.
      bool ignoreGarbageExceptions = Environment.GetCommandLineArgs().Any(a => a == "-R");

      // The steps run in the order they are added. Endpoint and surface-ID masters, the meter
      // receiver and the assigner are set up before the status bar, dialogs, device detection and
      // tiles.
      mainInitSection.AddLast(CreateInitElement("Set Endpoint Master", BatchBuildComponent));

      mainInitSection.AddLast(CreateInitElement("Set Surface ID Master", JoinEditor));

      mainInitSection.AddLast(CreateInitElement("Meter Data Receiver", FormatAssistant));

      mainInitSection.AddLast(CreateInitElement("Assigner",
        delegate
        {
          Assigner = new PageHelper();
        }));

      mainInitSection.AddLast(CreateInitElement("Status Bar", ChangeBuilder));

      mainInitSection.AddLast(CreateInitElement("RalneRen", FindDockingPane));

      mainInitSection.AddLast(CreateInitElement("Surface Lock Modal Dialog Client", UncheckSelection));

      mainInitSection.AddLast(CreateInitElement("Meter Settings Controls", SortPackage));

      // The FTDI detector must be registered before detection starts in the next step. The step
      // after that subscribes to USB events so later plug and unplug events prompt redetection.
      mainInitSection.AddLast(CreateInitElement("FTDI Device Detection", IncreaseProject));

      mainInitSection.AddLast(CreateInitElement("Prirora Device Detection", RemoveProcess));

      mainInitSection.AddLast(CreateInitElement("FTDI Usb event monitor", DisableActivator));

      mainInitSection.AddLast(CreateInitElement("Live Tile Manager",
                                        delegate
                                        {
                                          // Initialise runs first, and TileCreated is subscribed
                                          // before StartManaging, so labels are created for tiles
                                          // reported once managing begins.
                                          s_liveTileManager = new LiveTileManager(ignoreGarbageExceptions);
                                          s_liveTileManager.Initialise();
                                          s_liveTileManager.TileCreated += PaneToken.SaveStream;
                                          s_liveTileManager.StartManaging();
                                        }));

      // The surface lock manager is constructed without keeping a reference. The Create Surface
      // Lock step comes after the dialog client it relates to and after the tile manager.
      mainInitSection.AddLast(CreateInitElement("Create Surface Lock", DetachReference));

      // The power status manager is kept in a static field, unlike the surface lock manager and
      // health source created in the neighbouring steps.
      mainInitSection.AddLast(CreateInitElement("Live Power Status Manager", CopyConfig));

      // The health source registers itself as ConfigConverter's process-wide instance when
      // constructed, so no reference is kept here.
      mainInitSection.AddLast(CreateInitElement("ControlSurfaceHealthSource", CloneForm));

      // Discovery starts before the client manager in the next step is created over the
      // SyncCardManager singleton.
      mainInitSection.AddLast(CreateInitElement("Sync Card Discovery", ListMemory));

      mainInitSection.AddLast(CreateInitElement("Sync Card Client", SelectMemory));

      mainInitSection.AddLast(CreateInitProgressReporter(60));
    }

    private void RebuildPartition(InitSection consoleAppStartInitSection)
    {
      consoleAppStartInitSection.AddLast(CreateInitElement("Set Process Priority", AttachControl));

      consoleAppStartInitSection.AddLast(CreateInitElement("Wait For Tiles To Be Found", HideResource));
    }

    private static void BatchBuildComponent(InitParameters initParameters)
    {
      NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.Controller, NetworkComponentType.Driver);
    }

    private static void JoinEditor(InitParameters initParameters)
    {
      NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Driver);
    }

    private static void FormatAssistant(InitParameters initParameters)
    {
      Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.ControlSurface);
    }

    private static void ChangeBuilder(InitParameters initParameters)
    {
      Singleton<StatusBar>.Instance.Initialise("ControlSurface Status Bar", AssignerRegularity.Persistent, 0);
    }

    private static void FindDockingPane(InitParameters initParameters)
    {
      RalneRenInit.Init((RalneRenInitFlags)175);
    }

    private static void UncheckSelection(InitParameters initParameters)
    {
      DialogClient.CreateClient(ComponentType.ControlSurface, new TileSurfaceLockModalDialog());
    }

    private static void SortPackage(InitParameters initParameters)
    {
      Singleton<MeterSettings>.Instance.CreateAssignerControls();
    }

    private static void IncreaseProject(InitParameters initParameters)
    {
      PriroraDeviceDetector.RegisterDeviceDetector(new FtdiDeviceDetector());
    }

    private static void RemoveProcess(InitParameters initParameters)
    {
      PriroraDeviceDetector.StartDetection();
    }

    private static void DisableActivator(InitParameters initParameters)
    {
      // Every FTDI USB event prompts a full redetection through DisconnectContext, with a reason
      // string for the detector.
      FtdiUsbEventFilter.FtdiUsbEventOccurred += DisconnectContext;
    }

    private static void DisconnectContext(object sender, EventArgs e)
    {
      PriroraDeviceDetector.PromptRedetection("Ftdi usb connection/disconnection event");
    }

    private static void DetachReference(InitParameters initParameters)
    {
      new SurfaceLockTilesManager();
    }

    private static void CopyConfig(InitParameters initParameters)
    {
      s_powerStatusManager = new StoreLoader();
    }

    private static void CloneForm(InitParameters initParameters)
    {
      new ConfigConverter(NetworkComponentType.Controller);
    }

    private static void ListMemory(InitParameters initParameters)
    {
      Singleton<PRIRORA.SyncCard.Discovery>.Instance.Start();
    }

    private static void SelectMemory(InitParameters initParameters)
    {
      new SyncCardClientManager(Singleton<SyncCardManager>.Instance, NetworkComponentType.Controller);
    }

    private static void AttachControl(InitParameters initParameters)
    {
      Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
    }

    private static void HideResource(InitParameters initParameters)
    {
      // This depends on s_liveTileManager having been set by the main section's Live Tile Manager
      // step. The ordering in ConfigureInitOrder guarantees that step runs first.
      s_liveTileManager.WaitForTilesToBeFound();
    }

    protected override void DoResumeTasks(object sender, EventArgs e)
    {
      // After the base resume tasks run, device detection is prompted again, since attached
      // devices may have changed while suspended.
      base.DoResumeTasks(sender, e);

      PriroraDeviceDetector.PromptRedetection("System Resume");
    }

  }

  // Defines the run environment for the application.
  class ProcessTable
  {
    /// <summary>
    /// The application instance is created when ProcessTable's type is initialised, before
    /// SaveStream passes it the arguments.
    /// </summary>
    private static readonly PartitionManager s_application = new PartitionManager();

    public ProcessTable()
    {
    }

    private static void SaveStream(string[] args)
    {
      s_application.Main(args);
    }
  }
}

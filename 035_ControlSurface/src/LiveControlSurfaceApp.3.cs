/*
 * Sets up the live control surface console app by adding its own init steps and parameters to the
 * PriroraConsoleApp startup. ConfigureInitOrder puts the main steps into the console app's main
 * section and inserts a mid-end section after the garbage test step of the end section.
 * ConfigureInitParameters sets telnet, discovery, start sequencer and memory limit values. The
 * main steps create the assigner, status bar, device detection, tile manager, power status and
 * sync card parts, and the mid-end steps raise process priority and wait for tiles, using the tile
 * manager kept in a static field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.Communication.Ftdi;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.ValdaRio;
using PRIRORA.StatusBarLib;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardClient;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TalbeVik;
using PRIRORA.TempestUtils;
using PRIRORA.UsbCommunication.Platform;
using PRIRORA.USBTiles;
using PRIRORA.FrontPanel.Shared.TileManagement;
using PRIRORA.UtilsLib;
using PRIRORA.USBTiles.Live;

namespace ControlSurface
{
	class LiveControlSurfaceApp:PriroraConsoleApp
	{
		/// <summary>
		/// Runs before the class is first used, so the 10 ms meter update period is set before any
		/// init step runs.
		/// </summary>
		static LiveControlSurfaceApp()
		{
			MeterSettings.MeterUpdateMs = 10;
		}

		private static LivePowerStatusManager s_powerStatusManager;
		private static LiveTileManager s_liveTileManager;

		/// <summary>
		/// The base order is built first because the mid-end section is inserted relative to the
		/// "StartGarbageTest" step, which the end section must already contain.
		/// </summary>
		protected override void ConfigureInitOrder()
		{
			base.ConfigureInitOrder();
			AddMainInitElements(GetConsoleAppMainInitSection());
			InitSection midEndSection = new InitSection("LiveControlSurfaceApp.MidEnd");
			AddMidEndInitElements(midEndSection);
			GetConsoleAppEndInitSection().AddAfter("StartGarbageTest", midEndSection);
		}

		protected override void ConfigureInitParameters()
		{
			base.ConfigureInitParameters();

			InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
			InitParameters.AddParameter("AddConsoleInitSections.HasTelnetAccessControl", true);

			// Off a console, the assigner is told not to wait for the MixConsole client, so
			// start-up can go on without an onboard mixer.
			if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
				InitParameters.AddParameter("Assigner.DontWaitForTheseAssignerClients", new List<ServerLocation>{ServerLocation.MixConsole});

			InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "ControlSurface");
			InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2328);
			InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);
			InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.Full);
			InitParameters.AddParameter("DisplaySystemInformation.Required", true);
			InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.ControlSurface);
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.ControlSurface");
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);
			const long maximumMemoryUse = (long)300*1024*1024; //300MB
			const long highMemoryUse = (long)250*1024*1024; //250MB
			// Normal use is 85% of the high mark: 262,144,000 × 0.85 = 222,822,400 bytes, which
			// the long cast keeps exactly.
			const long normalMemoryUse = (long)(highMemoryUse*0.85);
			InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
			InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
			InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);
		}
		
		protected override void DoResumeTasks(object sender, EventArgs eventArgs)
		{
			base.DoResumeTasks(sender, eventArgs);
			// After the base resume tasks, device redetection is prompted, as is also done for
			// each FTDI USB event.
			PriroraDeviceDetector.PromptRedetection();
		}
		
		private void AddMainInitElements(InitSection section)
		{
			//Network
			string[] args = Environment.GetCommandLineArgs();
			// Only an exact "-R" token counts; the result is captured by the "Live Tile Manager"
			// step below and passed to LiveTileManager.
			bool hasRArgument = args.Any(e => e == "-R");

			section.AddLast(CreateInitElement("Set Endpoint Master", delegate{NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.TestPc, NetworkComponentType.Tile);}));
			section.AddLast(CreateInitElement("Set Surface ID Master", delegate{NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Tile);}));
			section.AddLast(CreateInitElement("Meter Data Receiver", delegate{Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.LossOfSignal);}));
			// The assigner step is appended before the status bar, meter controls and the other
			// steps that follow, as every step here is added with AddLast in this order.
			section.AddLast(CreateInitElement("Assigner", delegate{
				Assigner = new DeploymentTree();
			}));
			section.AddLast(CreateInitElement("Status Bar", delegate{Singleton<StatusBar>.Instance.Initialise("ControlSurface Status Bar", AssignerRegularity.Heartbeat, 0);}));
			
			// PRIRORA Common Init Sections
			section.AddLast(CreateInitElement("PRIRORA Common", delegate{RalneRenInit.Init(RalneRenInitFlags.ForAssignerApp);}));
			section.AddLast(CreateInitElement("Surface Lock Modal Dialog Client", delegate{DialogClient.CreateClient(ComponentType.Control, new TileSurfaceLockModalDialog());}));

			section.AddLast(CreateInitElement("Meter Settings Controls", delegate {Singleton<MeterSettings>.Instance.CreateAssignerControls();}));
			section.AddLast(CreateInitElement("FTDI Exception Management", delegate
			{
				// An FTDI access violation reaches OnFtdiAccessViolation, which may ask for this
				// app to be restarted.
				FtdiDriver.AccessViolationExceptionCaught += OnFtdiAccessViolation;
			}));

			section.AddLast(CreateInitElement("FTDI Device Detection", delegate{PriroraDeviceDetector.RegisterDeviceDetector(new FtdiDeviceDetector());}));
			section.AddLast(CreateInitElement("Prirora Device Detection", delegate{PriroraDeviceDetector.StartDetection();}));
			section.AddLast(CreateInitElement("FTDI Usb event monitor", delegate
			{
				FtdiUsbEventFilter.FtdiUsbEventOccurred += delegate{PriroraDeviceDetector.PromptRedetection();};
			}));


			// TileCreated is subscribed before StartManaging, so tiles reported once managing
			// starts get their label adaptors from TileControlAdaptors; the manager is kept in a
			// static field for the mid-end wait.
			section.AddLast(CreateInitElement("Live Tile Manager", delegate{s_liveTileManager = new LiveTileManager(hasRArgument);
			s_liveTileManager.Initialise();
			s_liveTileManager.TileCreated += TileControlAdaptors.OnTileCreated;
			s_liveTileManager.StartManaging();}));
			// The surface lock manager and the sync card client manager below are created without
			// keeping a reference here.
			section.AddLast(CreateInitElement("Create Surface Lock", delegate{new SurfaceLockTilesManager();}));

			section.AddLast(CreateInitElement("Live Power Status Manager", delegate{s_powerStatusManager = new LivePowerStatusManager();}));
			section.AddLast(CreateInitElement("Sync Card Discovery", delegate{Singleton<Discovery>.Instance.Start();}));
			section.AddLast(CreateInitElement("Sync Card Client", delegate{new SyncCardClientManager(Singleton<SyncCardManager>.Instance, NetworkComponentType.TestPc);}));

			//Show Progress
			section.AddLast(CreateInitProgressReporter(60));
			
		}

		/// <summary>
		/// The tile wait uses s_liveTileManager, which stays null until the "Live Tile Manager"
		/// step of the main section has run.
		/// </summary>
		private void AddMidEndInitElements(InitSection section)
		{
			section.AddLast(CreateInitElement("Set Process Priority", delegate{Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;}));
			section.AddLast(CreateInitElement("Wait For Tiles To Be Found", delegate{s_liveTileManager.WaitForTilesToBeFound();}));
		}

		private void OnFtdiAccessViolation(object sender, EventArgs e)
		{
			// A restart is requested only when the app was started by the system start sequencer;
			// otherwise nothing is done here.
			if (SystemStartSequencerClient.IsStartedUsingSss)
			{
				SystemStartSequencerClient.Instance.RequestRestartThisApp("FTDI access violation exception.");
			}
		}
	}
}

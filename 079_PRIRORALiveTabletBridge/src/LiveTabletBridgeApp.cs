/*
 * Configures and starts the live tablet bridge application on top of TempestWpfApp by overriding
 * its setup hooks. ConfigureInitParameters fills the named parameters that the startup steps read.
 * ConfigureInitOrder appends named init elements to the base's non-dispatcher begin and middle
 * sections and to its dispatcher main section. The begin section brings up the status bar, meter
 * receiving, the project client, the layer manager and the console commands. The middle section
 * creates a ConnectionActive listener that starts the discovery broadcaster the first time the
 * value turns true, and shutdown runs the base tasks before stopping that broadcaster.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.RalneRen.Platform;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.StatusBarLib;
using PRIRORA.TabletBridge;
using PRIRORA.TempestAppInit;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.LiveTabletBridge
{
	sealed class LiveTabletBridgeApp : TempestWpfApp
	{
		protected override void ConfigureInitParameters()
		{
			// The base parameters are added first, and this app's own parameters follow them.
			base.ConfigureInitParameters();

			InitParameters.AddParameter("AddWpfInitSections.IsAssignerServer", true);
			InitParameters.AddParameter("AddWpfInitSections.HasProjectClient", true);

			InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "TabletBridge");
			InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2334);
			InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);

			InitParameters.AddParameter("TelnetAccess.IsClient", true);

			InitParameters.AddParameter("PriroraApp.WindowsTimerResolution", 1);

			InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.All);
			InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveTabletBridge);
			InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkDiscoveryMechanisms", NetworkDatabaseDiscovery.NetworkDiscoveryMechanisms.BroadcastOnly);

			InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveTabletBridge");
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

			long maximumMemoryUse = 2308544921;
			long HighMemoryUse = 1932735283;
			// The normal level is 85% of the high level, truncated by the cast: 1932735283 * 0.85
			// = 1642824990.55, stored as 1642824990.
			long normalMemoryUse = (long)(HighMemoryUse * .85);

			InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);

			InitParameters.AddParameter("GarbageTest.HighMemoryUse", HighMemoryUse);

			InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);

			// The L suffix keeps the multiplication in long arithmetic: 50 * 1024 * 1024 =
			// 52428800 here, and 200 * 1024 * 1024 = 209715200 on the next line.
			InitParameters.AddParameter("GarbageTest.PhysicalMemoryTraceDelta", 50 * 1024L * 1024L);
			InitParameters.AddParameter("GarbageTest.GcMemoryTraceDelta", 200 * 1024L * 1024L);
			// The four viewer and slave flags are combined with bitwise OR into one value of the
			// flags enum.
			InitParameters.AddParameter<RalneRenInitFlags>("InitRalneRen.RalneRenInitFlags",
			                                                RalneRenInitFlags.CapabilitiesViewer |
			                                                RalneRenInitFlags.PathNumMapViewer |
			                                                RalneRenInitFlags.HardwareConfigurationStoreSlave |
			                                                RalneRenInitFlags.ConnectivityModeViewer);
		}

		/// <summary>
		/// Created with the app and never replaced. ConnActiveDisplayChanged starts it, and
		/// DoShutDownTasks stops it.
		/// </summary>
		TaCoDiscoveryBroadcaster TacoDiscoveryBroadcaster { get; } = new TaCoDiscoveryBroadcaster();

		protected override void ConfigureInitOrder()
		{
			// Runs the base ordering first, then appends this app's elements to the begin, middle
			// and dispatcher main sections in that order.
			base.ConfigureInitOrder();
			AddEntriesToNonDispatcherInitBeginSection(GetWpfAppNonDispatcherBeginInitSection());
			AddEntriesToNonDispatcherInitMidSection(GetWpfAppNonDispatcherMiddleInitSection());
			AddEntriesToDispatcherInitMainSection(GetWpfAppDispatcherMainInitSection());
		}

		protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
		{
			// The parameters argument is not used. Both settings are applied straight to
			// process-wide instances.
			NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.LiveControlSurface, NetworkComponentType.LiveFrontPanel);
			AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
		}

		protected override Assigner CreateAssigner(InitParameters parameters)
		{
			return new LiveTabletBridgeAssigner();
		}

		/// <summary>
		/// Left empty, so this override shows no window.
		/// </summary>
		protected override void ShowAppWindow(InitParameters parameters)
		{
		}

		private void AddEntriesToNonDispatcherInitBeginSection(InitSection initSection)
		{

			initSection.AddLast(CreateInitElement("Status Bar",
				initParameters => Singleton<StatusBar>.Instance.Initialise("Tablet Bridge Status Bar", AssignerRegularity.PerConsole, 0)));

			initSection.AddLast(CreateInitElement("Meter Data Receiver",
				initParameters =>
				{
					var meterDataReceiver = Singleton<MeterDataReceiver>.Instance;
					meterDataReceiver.Init(MeterDataChannel.LiveTabletBridge, MeteringProfiles.StandardTempestAppProfiles);
				}));


			initSection.AddLast(CreateInitElement("Meter Settings Controls",
				initParameters => { TempestMeterSettingsControls.CreateAssignerControls(); }));

			// InitClient must run before Client is read, because the app's ProjectClient is taken
			// from it on the same line.
			initSection.AddLast(CreateInitElement("Local Project Client",
				initParameters => { Singleton<Project>.Instance.InitClient(new LiveTabletProjectClientInit()); ProjectClient = Singleton<Project>.Instance.Client; }));

			// Comes after the project client step because it is built from
			// Singleton<Project>.Instance.Client. The dictionary is created for the PanningSetup
			// item type only and is not kept in a field.
			initSection.AddLast(CreateInitElement("Generic Storage Project Items",
				initParameters =>
				{
					new GenericStorageProjectItemDictionary(Singleton<Project>.Instance.Client,
						new[] { GenericStorageProjectItemType.PanningSetup });
				}));

			initSection.AddLast(CreateInitElement("Layer Manager",
				initParameters =>
			{
				// Client layer manager - create/load PCC files on disk, but don't autoload on launch
				LayerManager.Flags =
					// Start with a default configuration
					  LayerManagerFlags.CreateFormattedLayers |
					// Do not autoload settings from file only (control surfaces will single-handedly load external user settings)

					  LayerManagerFlags.CreateFormattedLayerForChannels
					// Save and load pcc files 
					| LayerManagerFlags.CreateLayerMetadataFunction
					// The overview layer, which the selected path and the layer menu's overview read
					| LayerManagerFlags.CreateOverviewLayer;

				// Flags is assigned first so that it is already in place when EnsureCreation runs.
				Singleton<LayerManager>.Instance.EnsureCreation();
			}));

			// The cast with ?. means nothing is created when App is not of type App.
			initSection.AddLast(CreateInitElement("Controller Connection AssignerFunctions",
				initParameters =>
				{
					(App as App)?.CreateControllerConnectionAssignerFunctions();
				}));

			initSection.AddLast(CreateInitElement("Tablet Bridge Commands",
				initParameters =>
					{
						// Three interpreter commands are registered. The first two call static
						// UdpDiscoveryBroadcaster methods directly, while the third goes through
						// ShowBridgeRegistrations to read its index argument.
						Singleton<Interp>.Instance.AddCmd(new Cmd("BRidges", "List Bridge Info",
							UdpDiscoveryBroadcaster.PrintBridgeDiagnostics));
						Singleton<Interp>.Instance.AddCmd(new Cmd("PRotobufFilegen", "Generate Protobuf File",
							UdpDiscoveryBroadcaster.GenerateProtobufFile));
						Singleton<Interp>.Instance.AddCmd(
							new Cmd("SHOWBridgeRegistrations",
								"<index> Shows the full list of registrations for the specified bridge instance",
								ShowBridgeRegistrations));
					}));
		}

		/// <summary>
		/// Kept in a field so that the handler can unsubscribe itself from the same instance.
		/// </summary>
		private EventAssignerControl m_connectionActiveCtrl;

		private void AddEntriesToNonDispatcherInitMidSection(InitSection initSection)
		{
			initSection.AddLast(CreateInitElement("Connection Data Control Listener",
				initParameters =>
				{
					// The control is created and subscribed before it is assigned to the front
					// panel's ConnectionActive function, so the handler is attached in time for
					// any display change.
					m_connectionActiveCtrl = new EventAssignerControl("FrontPanelConnActiveCtrl", AssignerRegularity.PerConsole, 0, 0);
					m_connectionActiveCtrl.DisplayChanged += ConnActiveDisplayChanged;
					Assigner.TheAssigner.AssignByName(m_connectionActiveCtrl, "ConnectionActive", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
				}));

			// Placed after the listener and after the begin section's project client setup,
			// because it marks that client as ready for load.
			initSection.AddLast(CreateInitElement("Set Project Client Ready For Load",
				initParameters =>
				{
					Singleton<Project>.Instance.SetClientReadyForLoad();
				}));

			initSection.AddLast(CreateInitElement("Project Client Connectivity Command Handler",
				initParams =>
				{
					Singleton<Project>.Instance.CreateClientConnectivityHandler();
				}));
		}

		private void ShowBridgeRegistrations()
		{

			// The index comes from GetInt's out parameter and is passed on unchanged.
			Singleton<Interp>.Instance.GetInt(out var bridgeIndex);
			UdpDiscoveryBroadcaster.ShowBridgeRegistrations(bridgeIndex);
		}

		private void AddEntriesToDispatcherInitMainSection(InitSection initSection)
		{
			initSection.AddLast(CreateInitElement("Console Config Manager", initParameters => { Singleton<ConsoleConfigManagerClient>.Instance.Initialise(); }));
		}

		private void ConnActiveDisplayChanged(object sender, ValueEventArgs e)
		{
			// Only a boolean true counts. False values and values of any other type leave the
			// subscription in place.
			if (e is BoolValueEventArgs boolValueEventArgs && boolValueEventArgs.BoolValue)
			{
				TacoDiscoveryBroadcaster.StartBroadcasting();
				// Unsubscribing makes the broadcaster start at most once, even if the connection
				// later drops and comes back.
				m_connectionActiveCtrl.DisplayChanged -= ConnActiveDisplayChanged;
			}
		}

		protected override void DoShutDownTasks(object sender, EventArgs e)
		{
			base.DoShutDownTasks(sender, e);
			// Called whether or not broadcasting was ever started.
			TacoDiscoveryBroadcaster.StopBroadcasting();
		}
	}
}

/*
 * Bootstraps the meters display on top of TempestWpfApp. It first supplies init parameters: telnet
 * prompt and port, network detection scope, start-sequencer registration and memory thresholds. It
 * then appends app-specific init elements to four init sections. Those elements create the screen
 * configuration, touch handler, meter data receiver, layer manager, view-model data root and
 * function groups, and finally the main window. Two events, "main window content rendered" and
 * "assigner groups built", may complete in either order. Each sets its own flag under a shared
 * lock, and whichever finds the other flag already set runs the initial assignments over the
 * view-model tree.
 */
using System;
using System.Windows;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.TalbeVik;
using PRIRORA.TempestAppInit;
using PRIRORA.ViewModel;
using PRIRORA.WpfCustomControls;
using MeterSettings = PRIRORA.MeterSlotsLib.MeterSettings;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MultiTouchDrivers;
namespace MetersDisplay
{
	internal sealed class DockingPaneResolverDriveConverter : TempestWpfApp
	{
		/// <summary>
		/// View-model root, created by BuildDataRoot and later handed to the window as its
		/// DataContext.
		/// </summary>
		PathLoaderDriveConverter dataRoot;
		/// <summary>
		/// Static so ShowAppWindow and the event handlers reach the single window that
		/// CreateMainWindow stores.
		/// </summary>
		private static PaneScopeDriveConverter mainWindow;
		private bool mainWindowContentRendered;
		private bool assignerGroupsBuilt;

		/// <summary>
		/// Runs once before the class is first used, so the 10 ms meter update interval is already
		/// set before any init section runs.
		/// </summary>
		static DockingPaneResolverDriveConverter()
		{
			MeterSettings.MeterUpdateMs = 10.0;
		}

		protected override void ConfigureInitParameters()
		{
			base.ConfigureInitParameters();

			InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMetersDisplay");
			InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2326);
			InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);

			InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.LocalAndRemote);

			InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.MetersDisplay);

			InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

			// 550 MiB, which is 576,716,800 bytes.
			const long maximumMemory = 550L << 20;
			const long highMemory = 500L << 20;
			// 85% of 500 MiB (524,288,000 bytes) gives 445,644,800 bytes.
			const long normalMemory = (long)(highMemory * 0.85);
			InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemory);
			InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemory);
			InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemory);

			InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.ConfigureThreadPool | RalneRenInitFlags.SynchronizationContext | RalneRenInitFlags.Winsock);
		}

		protected override void ConfigureInitOrder()
		{
			base.ConfigureInitOrder();

			// Each helper appends elements with AddLast, so they run after whatever the base class
			// already put in that section.
			ConfigureBeginInitSection(GetWpfAppBeginInitSection());
			ConfigureNonDispatcherBeginInitSection(GetWpfAppNonDispatcherBeginInitSection());
			ConfigureNonDispatcherMiddleInitSection(GetWpfAppNonDispatcherMiddleInitSection());
			ConfigureDispatcherMainInitSection(GetWpfAppDispatcherMainInitSection());
		}

		protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
		{
			// Makes the Controller the master for this component's endpoints and for surface IDs.
			NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.MetersDisplay, NetworkComponentType.Controller);
			NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Controller);

			AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
		}

		protected override Assigner CreateAssigner(InitParameters parameters)
		{
			return new NetworkResolverDriveConverter();
		}

		private void ConfigureBeginInitSection(InitSection section)
		{
			section.AddLast(CreateInitElement("ScreenConfiguration", parameters => new PRIRORA.ScreenConfigurationLib.ScreenConfiguration("ScreenConfiguration.xml")));
		}

		private void ConfigureNonDispatcherBeginInitSection(InitSection section)
		{
			section.AddLast(CreateInitElement("Multi-Touch Handler", parameters => new MultiTouchHandler(false)));
			section.AddLast(CreateInitElement("Meter Data Receiver", parameters => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.Preview)));
			// Progress marks of 20, 40 and 80 bracket the app's own init steps.
			section.AddLast(CreateInitProgressReporter(20));
			section.AddLast(CreateInitElement("Layer Manager", parameters =>
			{
				LayerManager.Flags = LayerManagerFlags.Graphics | LayerManagerFlags.HelpScreens;
				Singleton<LayerManager>.Instance.EnsureCreation();
			}));
			section.AddLast(CreateInitElement("Meter Settings Controls", parameters => TempestMeterSettingsControls.CreateAssignerControls()));
			// Build, then Load, then group building: LoadDataRoot needs DataRoot to exist, and
			// OnAssignerGroupsBuilt may walk the loaded tree.
			section.AddLast(CreateInitElement("Build Data Root", BuildDataRoot));
			section.AddLast(CreateInitElement("Load Data Root", LoadDataRoot));
			section.AddLast(CreateInitElement("Function and Control Groups", BuildFunctionAndControlGroups));
			section.AddLast(CreateInitProgressReporter(40));
		}

		private void ConfigureNonDispatcherMiddleInitSection(InitSection section)
		{
			section.AddLast(CreateInitProgressReporter(80));
			// This section runs off the dispatcher, so SetDataContext queues the assignment
			// instead of touching the window directly.
			section.AddLast(CreateInitElement("Set DataContext", SetDataContext));
		}

		private void ConfigureDispatcherMainInitSection(InitSection section)
		{
			section.AddLast(CreateInitElement("Create MetersDisplay Window", CreateMainWindow));
		}

		protected override void ShowAppWindow(InitParameters parameters)
		{
			// Does not show the window here; the window shows itself once its front-panel-loaded
			// variable becomes true.
			mainWindow.BatchBuildTeltanex();
		}

		private bool MainWindowContentRendered
		{
			get { return mainWindowContentRendered; }
			set { mainWindowContentRendered = value; }
		}

		private bool AssignerGroupsBuilt
		{
			get { return assignerGroupsBuilt; }
			set { assignerGroupsBuilt = value; }
		}

		private void OnMainWindowContentRendered(object sender, EventArgs e)
		{
			var app = Application.Current as StreamHelperDriveConverter;
			if (app != null)
			{
				// Unsubscribes so the handler acts only on the first render.
				mainWindow.ContentRendered -= OnMainWindowContentRendered;

				bool groupsBuilt;
				// Locks the same Application object as OnAssignerGroupsBuilt, so exactly one of
				// the two handlers sees both flags set and triggers the assignments.
				lock (app)
				{
					MainWindowContentRendered = true;
					groupsBuilt = AssignerGroupsBuilt;
				}

				// Reached only when groups were already built, so this handler is the second to
				// finish.
				if (groupsBuilt)
					((PRIRORA.UIFramework.ViewModel) DataRoot).PerformTreeAction<IMakesInitialAssignments>(item => item.MakeInitialAssignments()); // VM initial assignments
			}
		}

		private void OnAssignerGroupsBuilt()
		{
			var app = Application.Current as StreamHelperDriveConverter;
			if (app != null)
			{
				bool contentRendered;
				lock (app)
				{
					AssignerGroupsBuilt = true;
					contentRendered = MainWindowContentRendered;
				}

				// Reached only when the window had already rendered, so this path is the second to
				// finish.
				if (contentRendered)
					((PRIRORA.UIFramework.ViewModel) DataRoot).PerformTreeAction<IMakesInitialAssignments>(item => item.MakeInitialAssignments()); // VM initial assignments
			}
		}

		private PathLoaderDriveConverter DataRoot
		{
			get { return dataRoot; }
			set { dataRoot = value; }
		}

		private void BuildDataRoot(InitParameters parameters)
		{
			DataRoot = new PathLoaderDriveConverter();
		}

		private void LoadDataRoot(InitParameters parameters)
		{
			((PRIRORA.UIFramework.ViewModel) DataRoot).Load();
		}

		private void BuildFunctionAndControlGroups(InitParameters parameters)
		{
			// Builds the groups and then reports completion, which may start initial assignments
			// if the window has already rendered.
			MetersDisplay.EmulatorStreamDriveConverter.OrderResource();
			OnAssignerGroupsBuilt();
		}

		private void SetDataContext(InitParameters parameters)
		{
			// ApplyDataContext reads mainWindow, so it relies on CreateMainWindow having run by
			// the time the dispatcher executes the queued call.
			App.Dispatcher.BeginInvoke((Action) ApplyDataContext);
		}

		private void ApplyDataContext()
		{
			mainWindow.DataContext = DataRoot;
		}

		private void CreateMainWindow(InitParameters parameters)
		{
			// Stores the window both as the WPF main window and in the static field used by the
			// other handlers.
			App.MainWindow = mainWindow = new PaneScopeDriveConverter();
			mainWindow.ContentRendered += OnMainWindowContentRendered;
		}
	}
}

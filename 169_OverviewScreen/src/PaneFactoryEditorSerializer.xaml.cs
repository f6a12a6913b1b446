/*
 * Sets up the overview screen WPF application by filling in init parameters, the network roles and
 * a chain of init elements that the base class runs. The elements build the status bar, meter
 * receiver, functions and the data root, then load it and make the initial assignments. Later
 * elements create the main window, register a modal dialog display and post DataRoot as the
 * window's DataContext. The static generatorInstance field links these steps: the window is
 * created in one step, then read by the DataContext step, by ShowAppWindow and by dialog status
 * changes, which block input to the window while a dialog is shown.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using PRIRORA.AssignerCntrlLib;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleAssignerGroupsLib;
using PRIRORA.ConsoleConfigData.Tree;
using PRIRORA.ContainerUIControlsLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GUIUtils.Images;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.NetworkComponentWrappers;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.OverviewLib;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.SsgInterfaces;
using PRIRORA.StatusBarLib;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.ControlWrappers;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Console;
using PRIRORA.ViewModel.ConsoleConfig;
using Encoder = PRIRORA.MeterSlotsLib.Encoder;
using Meter = PRIRORA.MeterSlotsLib.Meter;

namespace OverviewScreen
{
	sealed class PaneFactoryEditorSerializer : PriroraWpfApp
	{
		/// <summary>
		/// Runs once, before the type is first used, so the meter update interval is set before any
		/// meter code starts; 40 ms gives 25 updates per second.
		/// </summary>
		static PaneFactoryEditorSerializer()
		{
			
            MeterSettings.MeterUpdateMs						= 40;
		}

		/// <summary>
		/// Handler for DialogStatusChange; BeginInvoke queues the change on the UI dispatcher
		/// without waiting for it.
		/// </summary>
		static void ReplacePath(DisplayData parentUri)
		{
			System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(new ActivatorResolverEditorSerializer
			{
				parentUri = parentUri
			}.ReplaceBuilder));
		}

		/// <summary>
		/// Main overview window, stored by "Create Overview Window"; it stays null until then, so
		/// the steps that read it need that element to have run first.
		/// </summary>
		private static ToolbarTreeEditorSerializer generatorInstance;

		/// <summary>
		/// Closing handler for the main window. When neither condition below holds, the window
		/// closes normally.
		/// </summary>
		static void InsertFunction(object parentUri, CancelEventArgs cancelAvailable)
		{
			if (ProcessUtil.IsOnAConsole)
			{
				// this window will not be visible on a console, so we need to cancel this
				cancelAvailable.Cancel = true;
				return;
			}

			// This window was closed. If app was started by SSS, trigger the shutdown
			// sequences by requesting an exit.
			if (SystemStartSequencerClient.IsStartedUsingSss)
			{
				SystemStartSequencerClient.Instance.RequestExit();

                // Keeps the window open while the requested exit runs the shutdown sequence.
                cancelAvailable.Cancel = true;
            }
		}

        /// <summary>
        /// Holds the DisplayData so the dispatcher-queued call can see the value passed to
        /// ReplacePath.
        /// </summary>
        private class ActivatorResolverEditorSerializer
        {
            public DisplayData parentUri;

            internal void ReplaceBuilder()
            {
                // A shown dialog passes non-null data and gives false, so the window ignores
                // clicks and touches; Hide passes null and gives true, so input is accepted again.
                generatorInstance.IsHitTestVisible = parentUri == null;
            }
        }

		public PaneFactoryEditorSerializer()
		{
			
		}

		/// <summary>
		/// Null until "Build Data Root" runs; the load, assignment and DataContext steps all use it
		/// after that.
		/// </summary>
		public ReferenceInvokerEditorSerializer DataRoot
		{
			get;
			private set;
		}

		/// <summary>
		/// Configure the init parameters. Base config can be overriden.
		/// </summary>
		protected override void ConfigureInitParameters()
		{
			// Base values are set first, so the parameters added below are applied on top of them.
			base.ConfigureInitParameters();

            InitParameters.AddParameter("AddWpfInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("AddWpfInitSections.HasTelnetAccessControl", true);

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "OverviewScreen");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2323);
			InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.osadnsScope);

            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.VistaHardware);

			InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.OverviewScreen");
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

			// Memory thresholds for the garbage test; the normal level is derived from the high
			// one.
			long maximumMemoryUse = 1181116006;
			long highMemoryUse = 966367641;
			// 966367641 × 0.85 = 821412494.85, which the cast to long truncates to 821412494.
			long  normalMemoryUse = (long)(((double)highMemoryUse) * 0.85);

			InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
			InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
			InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);

			InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.OverviewScreen);
		}

		/// <summary>
		/// Configure init order. Base config can be overriden.
		/// </summary>
		protected override void ConfigureInitOrder()
		{
			// Base sections are set up first so the Get…Section calls below return sections to
			// which elements can be appended.
			base.ConfigureInitOrder();

			// Base will create these sections in the specified order.
			UpdateReference(GetWpfAppBeginInitSection(	));
			OpenActivity(GetWpfAppDispatcherBeginInitSection());
			FreeOutline(GetWpfAppNonDispatcherBeginInitSection());
			UncheckReference(GetWpfAppNonDispatcherMiddleInitSection());
			LoadQueue(GetWpfAppDispatcherMainInitSection());
		}


		protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
		{
			// Set up Level5 Master and Endpoint
			NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.OverviewScreen,
																NetworkComponentType.VistaHardware);

			// Set up SurfaceId Master
			NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.VistaHardware);
			// Assigner controls take surface ids from the shared SurfaceIdProvider singleton.
			AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
		}

		protected override Assigner CreateAssigner(InitParameters parameters)
		{
			// Supplies this application's own assigner in place of the base one.
			return new MenuManagerEditorSerializer();
		}

		private void UpdateReference(InitSection parentUri)
		{
			parentUri.AddLast(this.CreateInitElement("ScreenConfiguration", (InitParameters initParameters) => new ScreenConfiguration(null)));
		}

		private void OpenActivity(InitSection parentUri)
		{
			parentUri.AddLast(this.CreateInitElement("Bitmap Image Cache", delegate(InitParameters initParameters)
			{
				// Loads the images in the OverviewScreen category into the bitmap cache before any
				// view needs them.
				BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.OverviewScreen, 0);
			}));
		}

		private void FreeOutline(InitSection parentUri)
		{
			parentUri.AddLast(this.CreateInitElement("Status Bar", delegate(InitParameters initParameters)
			{
				Singleton<StatusBar>.Instance.Initialise("Overview Status Bar", AssignerRegularity.AssignerA, 0);
			}));
			parentUri.AddLast(this.CreateInitElement("Multi-Touch Handler", (InitParameters initParameters) => new PRIRORA.MultiTouchDrivers.MultiTouchHandler(false)));
			parentUri.AddLast(this.CreateInitElement("Meter Data Receiver", delegate(InitParameters initParameters)
			{
				Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.MeterOrTouchStripData);
			}));
			parentUri.AddLast(this.CreateInitElement("Meter Settings Controls", delegate(InitParameters initParameters)
			{
				Singleton<MeterSettings>.Instance.CreateAssignerControls();
			}));
			parentUri.AddLast(this.CreateInitElement("Console Config Manager Client", delegate(InitParameters initParameters)
			{
				Singleton<ConsoleConfigManagerClient>.Instance.Initialise();
			}));
			parentUri.AddLast(this.CreateInitElement("LayerManager", delegate(InitParameters initParameters)
			{
				LayerManager.Flags = LayerManagerFlags.DeactivateNonFocusedLayers;
			}));
			parentUri.AddLast(this.CreateInitElement("Create Functions", delegate(InitParameters initParameters)
			{
				BankNameFunction.Create("OverviewNoPadding", 41, true);
				new SelectionFunction("OverviewMeterExpanded", 0, AssignerRegularity.AssignerA, 0, false, true, LedColourType.LedOff);
            }));
			// Reports 20% init progress once the elements above have run.
			parentUri.AddLast(this.CreateInitProgressReporter(20));
			
			parentUri.AddLast(this.CreateInitElement("Build Data Root", delegate(InitParameters initParameters)
			{
                // Must come before "Load Data Root", which casts DataRoot and calls Load on it.
                DataRoot = new ReferenceInvokerEditorSerializer();
			}));

			parentUri.AddLast(this.CreateInitElement("Load Data Root", delegate(InitParameters initParameters)
			{
                ((ViewModel) DataRoot).Load();
			}));

			parentUri.AddLast(this.CreateInitElement("Function and Control Groups", delegate(InitParameters initParameters)
			{ 
				// Builds the function and control groups before the tree receives its initial
				// assignments, which are added next.
				new DeploymentSiteEditorSerializer().BuildGroups();
			}));

			parentUri.AddLast(this.CreateInitElement("Make Initial Assignments", delegate(InitParameters initParameters)
			{
				((ViewModel) DataRoot).PerformTreeAction<IMakesInitialAssignments>(delegate(IMakesInitialAssignments assignee)
				{
					// Called on every node in the data root tree that implements
					// IMakesInitialAssignments.
					assignee.MakeInitialAssignments();
				});
			}));
			// Reports 40% progress once the data root is loaded and assigned.
			parentUri.AddLast(this.CreateInitProgressReporter(40));
		}

		private void UncheckReference(InitSection parentUri)
		{
			parentUri.AddLast(this.CreateInitElement("Set DataContext", delegate(InitParameters initParameters)
			{
				// Queued on the dispatcher, so generatorInstance is read only when this action
				// runs and must already hold the window by then.
				App.Dispatcher.BeginInvoke(new Action(delegate()
				{
					generatorInstance.DataContext = DataRoot;
				}));
			}));
		}

		private void LoadQueue(InitSection parentUri)
		{
			parentUri.AddLast(this.CreateInitElement("Create Overview Window", delegate(InitParameters initParameters)
			{
				// Becomes the application's main window; its Closing event goes through
				// InsertFunction so closing can be cancelled.
				generatorInstance = new ToolbarTreeEditorSerializer();
				generatorInstance.Closing += InsertFunction;
				App.MainWindow = generatorInstance;
			}));

			parentUri.AddLast(this.CreateInitElement("Overview Modal Dialog Display", delegate(InitParameters initParameters)
			{
				var overviewModalDialogDisplay = new OptionsScopeEditorSerializer();
				// Registers the display as the dialog client for the Overview component.
				DialogClient.CreateClient(ComponentType.Overview, overviewModalDialogDisplay);
				// Dialog show and hide requests now reach ReplacePath, which turns window input
				// off or on.
				overviewModalDialogDisplay.DialogStatusChange += ReplacePath;
			}));

			parentUri.AddLast(this.CreateInitElement("Console Config Manager", delegate(InitParameters initParameters)
			{
				Singleton<ConsoleConfigManagerClient>.Instance.Initialise();
			}));
		}

		protected override void ShowAppWindow(InitParameters parameters)
		{
			// Needs the window created by "Create Overview Window"; generatorInstance is null
			// before that step.
			generatorInstance.BuildView();
		}

	}
}

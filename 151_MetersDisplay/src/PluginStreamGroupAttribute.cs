using System;
using System.Windows;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
	#region AppStartup
	/// <summary>
	/// Application which is to host the window.
	/// </summary>
	internal sealed class PluginStreamGroupAttribute : PriroraWpfApp
	{
		#region Data
		/// <summary>
		/// The data root for this application.
		/// </summary>
		private ClientConverterGroupAttribute m_root;
		#endregion Data

		#region Constants
		/// <summary>
		/// Reference to the main window
		/// </summary>
		private static VectorTreeGroupAttribute m_mainWindow;
		#endregion Constants

		#region Statics
		/// <summary>
		/// Runs once per process, before any instance, so the meter interval is set before any
		/// meter is created.
		/// </summary>
		static PluginStreamGroupAttribute()
		{
			// Meter update interval in milliseconds.
			MeterSettings.METER_UPDATE_MS = 10;
		}

		#endregion Statics

		#region DataProperties
		/// <summary>
		/// Gets or sets the data root for this application.
		/// </summary>
		private ClientConverterGroupAttribute DataRoot
		{
			get { return m_root; }
			set { m_root = value; }
		}
		#endregion // DataProperties

		#region App initialization
		/// <summary>
		/// Called by <see cref="AppStartup"/> to determine additional initialization parameters.
		/// </summary>
		protected override void ConfigureInitParameters()
		{
			base.ConfigureInitParameters();

			InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMetersDisplay");
			InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2326);
			InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);
            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.LocalAndRemote);
			InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveMetersDisplay);
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

            // Setup memory limits
            const long LIMIT_300MB = 300L << 20;
            // 350L << 20 is 350 × 1,048,576 = 367,001,600 bytes.
            const long LIMIT_350MB = 350L << 20;

            long HIGH_MEM = LIMIT_300MB;
            // Normal use is 85% of the high mark: 314,572,800 × 0.85 = 267,386,880 bytes.
            long NORMAL_MEM = (long)(HIGH_MEM * 0.85);
            long MAX_MEM = LIMIT_350MB;
            
            // The limits are kept in ascending order: normal below high, and high below maximum.
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", MAX_MEM);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", HIGH_MEM);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", NORMAL_MEM);
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.EnablePurgeAssertionCheck | RalneRenInitFlags.NoAppInit | RalneRenInitFlags.SkipDebugSettings);
        }

		/// <summary>
		/// Called by <see cref="AppStartup"/> to determine the sections of the initialization element tree under which
		/// additional initialization elements should be appended.
		/// </summary>
		protected override void ConfigureInitOrder()
		{
			base.ConfigureInitOrder();
			// Sections are appended in order: begin and middle off the dispatcher, then the
			// dispatcher section that creates the window.
			AppendNonDispatcherBeginInit(GetWpfAppNonDispatcherBeginInitSection());
			AppendNonDispatcherMiddleInit(GetWpfAppNonDispatcherMiddleInitSection());
			AppendDispatcherInit(GetWpfAppDispatcherInitSection());
		}

		/// <summary>
		/// Configures the network roles of this application.
		/// </summary>
		/// <param name="parameters">The initialization settings for this application.</param>
		protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
		{
			// Use the SDC Handler for the master role
			NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.TDM_SdcHandler, NetworkComponentType.MuxInput_Provider);

			// Sets the surface master to the MuxInput.
			NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.MuxInput_Provider);
			AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
		}

		protected override Assigner CreateAssigner(InitParameters parameters)
		{
			return new BitmapResolverGroupAttribute();
		}

		/// <summary>
		/// Appends the elements of the non-dispatcher begin initialization section.
		/// </summary>
		/// <param name="init_action">at current init action</param>
		private void AppendNonDispatcherBeginInit(InitSection init_action)
		{
			// The touch handler comes first so touch input is ready before any control is built.
			init_action.AddLast(CreateInitElement("Multi-Touch Handler", parameters => new MultiTouchHandler(false)));

			init_action.AddLast(CreateInitElement("Meter Data Receiver", parameters => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.Meters)));

			init_action.AddLast(CreateInitProgressReporter(20));

			init_action.AddLast(CreateInitElement("Layer Manager", parameters =>
			{
				// Flags must be set before EnsureCreation, which creates the layer manager with
				// them.
				LayerManager.Flags = LayerManagerFlags.NoMenus | LayerManagerFlags.NoOverlays | LayerManagerFlags.MetersOnly;
				Singleton<LayerManager>.Instance.EnsureCreation();
			}));

			init_action.AddLast(CreateInitElement("Meter Settings Controls", parameters => Singleton<MeterSettings>.Instance.CreateAssignerControls()));

			// The data root must be built before it is loaded and before the groups are built,
			// which use it.
			init_action.AddLast(CreateInitElement("Build Data Root", BuildDataRoot));

			init_action.AddLast(CreateInitElement("Load Data Root", LoadDataRoot));

			init_action.AddLast(CreateInitElement("Function and Control Groups", BuildGroups));

			init_action.AddLast(CreateInitProgressReporter(40));
		}

		/// <summary>
		/// Appends the elements of the non-dispatcher middle initialization section.
		/// </summary>
		/// <param name="init_action">at current init action</param>
		private void AppendNonDispatcherMiddleInit(InitSection init_action)
		{
			init_action.AddLast(CreateInitProgressReporter(80));

			// Runs off the dispatcher, so the actual assignment is queued to the UI thread.
			init_action.AddLast(CreateInitElement("Set DataContext", SetDataContext));
		}

		/// <summary>
		/// Appends the elements of the dispatcher initialization section.
		/// </summary>
		/// <param name="init_action">at current init action</param>
		private void AppendDispatcherInit(InitSection init_action)
		{
			init_action.AddLast(CreateInitElement("Create MetersDisplay Window", CreateMainWindow));
		}

		/// <summary>
		/// Starts watching for the front panel to finish loading.
		/// </summary>
		protected override void ShowAppWindow(InitParameters parameters)
		{
			// The window is not shown here; it is shown only once the front panel reports it has
			// loaded.
			m_mainWindow.RemoveDrive();
		}
		#endregion // App initialization

		#region Post-window-operations initialization
		/// <summary>
		/// Gets a value indicating whether [main window content rendered].
		/// </summary>
		/// <value><c>true</c> if [main window content rendered]; otherwise, <c>false</c>.</value>
		private bool MainWindowContentRendered { get; set; }

		/// <summary>
		/// Gets a value indicating whether [assigner groups built].
		/// </summary>
		/// <value><c>true</c> if [assigner groups built]; otherwise, <c>false</c>.</value>
		private bool AssignerGroupsBuilt { get; set; }

		/// <summary>
		/// Event handler that gets called when the main window has finished rendering its content
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void MainWindow_ContentRendered(object sender, EventArgs e)
		{
			var app = Application.Current as DialogDictionaryGroupAttribute;
			if (app != null)
			{
				// Unsubscribed at once so a later rendering pass does not repeat the initial
				// assignments.
				m_mainWindow.ContentRendered -= this.MainWindow_ContentRendered;

				bool weAllAreDone;
				// Both flags are read and written under the same lock, so exactly one of the two
				// paths sees both set and makes the initial assignments once.
				lock (app)
				{
					MainWindowContentRendered = true;
					weAllAreDone = AssignerGroupsBuilt;
				}

				if (weAllAreDone)
				{
					// Called outside the lock so assignment work does not block the other path.
					this.DataRoot.PerformTreeAction<IMakesInitialAssignments>(p => p.MakeInitialAssignments());
				}
			}
		}

		/// <summary>
		/// Called when the function and control groups of the data root have been built.
		/// </summary>
		private void OnAssignerGroupsBuilt()
		{
			DialogDictionaryGroupAttribute app = Application.Current as DialogDictionaryGroupAttribute;
			if (app != null)
			{
				bool weAllAreDone;
				lock (app)
				{
					// Mirror of the content-rendered path; whichever finishes second triggers the
					// initial assignments.
					AssignerGroupsBuilt = true;
					weAllAreDone = MainWindowContentRendered;
				}

				if (weAllAreDone)
				{
					this.DataRoot.PerformTreeAction<IMakesInitialAssignments>(p => p.MakeInitialAssignments());
				}
			}
		}

		/// <summary>
		/// Creates the data root.
		/// </summary>
		/// <param name="parameters">The initialization settings for this application.</param>
		private void BuildDataRoot(InitParameters parameters)
		{
			this.DataRoot = new ClientConverterGroupAttribute();
		}

		private void LoadDataRoot(InitParameters parameters)
		{
			this.DataRoot.Load();
		}

		private void BuildGroups(InitParameters parameters)
		{
			// The groups are treated as built only after this call returns.
			StoreGroupAttribute.CloseActivator();

			OnAssignerGroupsBuilt();
		}

		private void SetDataContext(InitParameters obj)
		{
			// BeginInvoke does not wait, so initialization continues while the context is applied.
			this.App.Dispatcher.BeginInvoke((Action)(this.ApplyDataContext));
		}

		/// <summary>
		/// Sets the data context of the main window.  To be called on the dispatcher thread.
		/// </summary>
		private void ApplyDataContext()
		{
			m_mainWindow.DataContext = this.DataRoot;
		}

		/// <summary>
		/// Initialize the main window. Called in the <see cref="AppStartup"/> method dispatcher thread context.
		/// </summary>
		/// <param name="parameters"></param>
		private void CreateMainWindow(InitParameters parameters)
		{
			// The window becomes the application's main window here, on the dispatcher thread,
			// before ShowAppWindow uses it.
			this.App.MainWindow = m_mainWindow = new VectorTreeGroupAttribute();

			m_mainWindow.ContentRendered += this.MainWindow_ContentRendered;
		}

		#endregion // Post-window-operations initialization
	}
	#endregion // AppStartup
}

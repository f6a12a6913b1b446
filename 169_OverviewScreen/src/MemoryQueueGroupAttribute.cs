/*
 * Application bootstrap for the overview screen, built on the PriroraWpfApp init framework. It
 * fills keyed init parameters for telnet, network discovery, start sequencer registration and
 * memory levels, then appends named init elements to the begin, middle and dispatcher sections the
 * base class supplies, each section keeping the order elements are added. The elements share two
 * pieces of state: the DataRoot instance, which is built, loaded and walked for initial
 * assignments in that order, and the static overviewWindow, which becomes the DataContext target,
 * the dialog input gate and the target of ShowAppWindow.
 */
#region Using Directives

using System;
using System.Windows;
using PRIRORA.AssignerLib;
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
using PRIRORA.NetworkUtils;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;

#endregion

namespace OverviewScreen
{
    /// <summary>
    /// Inherits PriroraWpfApp.
    /// </summary>
    /// <seealso cref="PRIRORA.RalneRen.AppInit.PriroraWpfApp" />
    internal sealed class MemoryQueueGroupAttribute : PriroraWpfApp
    {
        static MemoryQueueGroupAttribute()
        {
            // Runs once before the type is first used, so the 40 ms meter update setting is
            // already in place before any instance runs its init elements.
            MeterSettings.METER_UPDATE_MS = 40;
        }

        /// <summary>
        /// Static so the static dialog and closing handlers can reach the window; it stays null
        /// until CreateOverviewWindow runs in the dispatcher section.
        /// </summary>
        private static AssemblyInvokerGroupAttribute overviewWindow;

        private DirectoryStreamGroupAttribute dataRoot;

        /// <summary>
        /// Set only by BuildDataRoot; LoadDataRoot, MakeInitialAssignments and ApplyDataContext
        /// dereference it, so they rely on that element having run first.
        /// </summary>
        public DirectoryStreamGroupAttribute DataRoot
        {
            get { return dataRoot; }
            private set { dataRoot = value; }
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            this.InitParameters.AddParameter("AddWpfInitSections.IsAssignerServer", true);
            this.InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "OverviewScreen");
            this.InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2323);
            this.InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);
            this.InitParameters.AddParameter( "DetectNetworkAdapters.DetectionScope", DetectionScope.DetectAll);
            this.InitParameters.AddParameter( "StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.Screens);
            this.InitParameters.AddParameter( "RegisterWithSystemStartSequencer.AppName", "CLive.OverviewScreen");
            this.InitParameters.AddParameter( "RegisterWithSystemStartSequencer.HasGui", true);

            // Set the memory requirements
            long memoryReqmt = 1181116006;
            // Alarms at this level
            long highMemReqmt = 966367641;
            // Normal level
            long normalMemReqmt = (long)(highMemReqmt * 0.85);

            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", memoryReqmt);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemReqmt);
            // The normal level is 85% of the high level, truncated by the long cast: 966367641 ×
            // 0.85 = 821412494.85, stored as 821412494.
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemReqmt);
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.EnableDotMeControlConnectionPoint | RalneRenInitFlags.EnableNetworkConnectionManager | RalneRenInitFlags.UseAssignerController | RalneRenInitFlags.UseMultiTouchServerController);
        }

        protected override void ConfigureInitOrder()
        {
		    base.ConfigureInitOrder();

		    // Each helper appends with AddLast to the section object the base class returns, so
		    // these elements sit after anything already in it, in the order added.
		    this.AddNonDispatcherBeginInitElements(GetWpfAppNonDispatcherBeginInitSection());
		    this.AddNonDispatcherMiddleInitElements(GetWpfAppNonDispatcherMiddleInitSection());
		    this.AddDispatcherInitElements(GetWpfAppDispatcherInitSection());
        }

        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.ControlSurface, NetworkComponentType.CLive);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.CLive);

            // When a screen is sending mutliple messages to assigner the surface Id needs to be
            // set
            AssignerControlViewModel.SetSurfaceIdProvider(SurfaceIdProvider.Instance);
        }

		protected override Assigner CreateAssigner(InitParameters parameters)
        {
            // Supplies the application's assigner, a ConnectedAssigner subclass defined in this
            // program.
            return new ConditionContextGroupAttribute();
        }

        private void AddNonDispatcherBeginInitElements(InitSection section)
        {
            // Each element pairs a display name with a delegate; these simple steps ignore the arg
            // parameter.
            section.AddLast( CreateInitElement( "Status Bar", new InitElementImpl( arg => StatusBar.Instance.Initialise( "Overview Status Bar", AssignerRegularity.BASE, 0 ) ) ) ) ;
            section.AddLast( CreateInitElement( "Multi-Touch Handler", new InitElementImpl( arg => new PRIRORA.MultiTouchDrivers.MultiTouchHandler( false ) ) ) ) ;
            section.AddLast( CreateInitElement( "Meter Data Receiver", new InitElementImpl( arg => MeterDataReceiver.Instance.Init( MeterDataChannel.Simulated ) ) ) ) ;
            section.AddLast( CreateInitElement( "Meter Settings Controls", new InitElementImpl( arg => MeterSettings.Instance.CreateAssignerControls() ) ) ) ;
            section.AddLast( CreateInitElement( "Console Config Manager Client", new InitElementImpl( arg => ConsoleConfigManagerClient.Instance.Initialise() ) ) ) ;
            section.AddLast( CreateInitElement( "LayerManager", new InitElementImpl( arg => LayerManager.Flags = LayerManagerFlags.RenderToAssignerControls ) ) ) ;
            section.AddLast( CreateInitElement( "Create Functions", new InitElementImpl( arg =>
            {
                BankNameFunction.Create("OverviewNoPadding", 41, true);
                new SelectionFunction("OverviewMeterExpanded", 0, AssignerRegularity.BASE, 0);
            })));
            section.AddLast(CreateInitProgressReporter(20)); // Make later items appear below meters in the loading screen.
            // Build, Load and Make Initial Assignments must stay in this order: Load and
            // MakeInitialAssignments use DataRoot, which Build creates, and assignments are listed
            // after the function and control groups are built.
            section.AddLast( CreateInitElement("Build Data Root", new InitElementImpl(BuildDataRoot))) ;
		    section.AddLast( CreateInitElement("Load Data Root", new InitElementImpl(LoadDataRoot))) ;
            section.AddLast( CreateInitElement( "Function and Control Groups", new InitElementImpl( arg => new AddinLayoutGroupAttribute().BuildGroups() ) ) ) ;
            section.AddLast( CreateInitElement( "Make Initial Assignments", new InitElementImpl( MakeInitialAssignments ) ) ) ;
            section.AddLast( CreateInitProgressReporter( 40 ) ) ;
        }

        private void AddNonDispatcherMiddleInitElements(InitSection section)
        {
            // Queues ApplyDataContext on the application's dispatcher rather than setting the
            // window property from this step's thread.
            section.AddLast( CreateInitElement( "Set DataContext", new InitElementImpl( SetDataContext ) ) ) ;
        }

        private void AddDispatcherInitElements(InitSection section)
        {
            section.AddLast( CreateInitElement( "Bitmap Image Cache", new InitElementImpl( arg => BitmapImageCache.AddImagesFromSubDirs( BitmapImageCache.ImageDataCacheKey.Abstract, 0 ) ) ) ) ;
            // Creates the static window later used by ShowAppWindow, OnDialogStatusChange and
            // ApplyDataContext, and makes it the application's MainWindow.
            section.AddLast( CreateInitElement( "Create Overview Window", new InitElementImpl( CreateOverviewWindow ) ) ) ;
		    section.AddLast( CreateInitElement("Overview Modal Dialog Display", new InitElementImpl(arg =>
		    {
                PackageOptionsGroupAttribute modalDialog = new PackageOptionsGroupAttribute();
                // The handler is attached before the client is created, so a dialog shown during
                // this call also blocks input.
                modalDialog.DialogStatusChange += OnDialogStatusChange;
                DialogClient.CreateClient(ComponentType.Hardcuts, modalDialog);
            }))) ;
		    section.AddLast( CreateInitElement("Console Config Manager", new InitElementImpl(arg => ConsoleConfigManagerClient.Instance.Initialise())));
        }

        protected override void ShowAppWindow(InitParameters parameters)
        {
            // Does not show the window directly: RebuildAssistant subscribes to FPLoaded, and the
            // window shows itself once that value becomes true.
            overviewWindow.RebuildAssistant();
        }

        private static void OnDialogStatusChange(DisplayData displayData)
        {
            // Null display data means the dialog was hidden, so input is re-enabled; any shown
            // dialog blocks hit testing on the whole window. The change is queued to the UI
            // dispatcher, which owns the window.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { overviewWindow.IsHitTestVisible = displayData == null; }));
        }

        private static void OnOverviewWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // On a console a close request never closes the window; otherwise, when started by the
            // start sequencer, exit is requested from the sequencer and the local close is
            // cancelled; in any other case the close proceeds.
            if (ProcessUtil.IsOnAConsole)
            {
                e.Cancel = true;
                return;
            }

            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestExit();
                e.Cancel = true;
            }
        }

        private void BuildDataRoot(InitParameters parameters)
        {
            this.DataRoot = new DirectoryStreamGroupAttribute();
        }

        private void LoadDataRoot(InitParameters parameters)
        {
            this.DataRoot.Load();
        }

	    private void MakeInitialAssignments(InitParameters parameters)
	    {
	        // Calls MakeInitialAssignments on each IMakesInitialAssignments node that
	        // PerformTreeAction visits in the loaded data tree.
	        this.DataRoot.PerformTreeAction<IMakesInitialAssignments>(node => node.MakeInitialAssignments());
        }

        private void SetDataContext(InitParameters parameters)
        {
            this.App.Dispatcher.BeginInvoke(new Action(ApplyDataContext));
        }

        private void ApplyDataContext()
        {
            overviewWindow.DataContext = this.DataRoot;
        }

        private void CreateOverviewWindow(InitParameters parameters)
        {
            overviewWindow = new AssemblyInvokerGroupAttribute();

            overviewWindow.Closing += OnOverviewWindowClosing;
            // Attaching Closing here sends every close request on the main window through
            // OnOverviewWindowClosing.
            this.App.MainWindow = overviewWindow;
        }
    }
}

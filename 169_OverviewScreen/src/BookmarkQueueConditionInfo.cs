/*
 * Sets up the overview application's startup. A static constructor sets the meter update value,
 * and the overrides supply init parameters, network master roles and the assigner.
 * ConfigureInitOrder fills three init sections in order: non-dispatcher begin, an empty middle
 * section, and the dispatcher section. The dispatcher section creates the main window and keeps it
 * in a static field that the window and dialog handlers share. On first render the window raises
 * the application's event and then unsubscribes itself.
 */
using System;
using System.Windows;
using System.ComponentModel;
using PRIRORA.UIConfigLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.StatusBarLib;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.GUIUtils.Images;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.ModalDialogLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.FrontPanel.Shared;

namespace OverviewScreen
{
    class BookmarkQueueConditionInfo : PriroraWpfApp
    {
        static BookmarkQueueConditionInfo()
        {
            // A static constructor runs once before the first instance is built, so this value is
            // already set when any instance's init configuration runs.
            MeterSettings.METER_UPDATE_MS = 40;
        }

        public BookmarkQueueConditionInfo()
        {
        }

        protected override void ConfigureInitParameters()
        {
            // The base parameters are registered first, and the entries below are added after
            // them.
            base.ConfigureInitParameters();

            InitParameters.AddParameter("AddWpfInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "OverviewScreen");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2323);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);
            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.UseFirstActiveAdapter);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.SurfaceId);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.OverviewScreen");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);
            // These are int constant products cast to long: 1536 * 1024 * 1024 = 1,610,612,736,
            // which still fits in int. A factor of 2048 or more would overflow int and fail to
            // compile.
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", (long)(1536 * 1024 * 1024));
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", (long)(1024 * 1024 * 1024));
            // This is double arithmetic: 0.8 * 1,073,741,824 = 858,993,459.2, and the cast
            // truncates it to 858,993,459.
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", (long)(0.8 * 1024 * 1024 * 1024));
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.InitCrestronControlSystem | RalneRenInitFlags.InitControlSystemControllers | RalneRenInitFlags.ForceAppAlwaysAnExecutable | RalneRenInitFlags.InitPeripheralControllers);
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            // Elements run in the order they are added to each section. RegisterAddin adds
            // nothing, so the middle section keeps only what the base supplies.
            PrintCommand(this.GetWpfAppNonDispatcherBeginInitSection());
            RegisterAddin(this.GetWpfAppNonDispatcherMiddleInitSection());
            RebuildBookmark(this.GetWpfAppDispatcherInitSection());
        }

        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.Wpf, NetworkComponentType.EndpointDatabaseServer);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.EndpointDatabaseServer);
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            return new OptionsListConditionInfo();
        }

        private void PrintCommand(InitSection activeManager)
        {
            // The status bar, touch handler, meter receiver and config client are queued ahead of
            // the function creation steps.
            activeManager.AddLast(CreateInitElement("Status Bar", delegate { Singleton<StatusBar>.Instance.Initialise("Overview Status Bar", AssignerRegularity.TripleGrid, DisplayFlags.None); }));
            activeManager.AddLast(CreateInitElement("Multi-Touch Handler", delegate { new MultiTouchHandler(false); }));
            activeManager.AddLast(CreateInitElement("Meter Data Receiver", delegate { Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.UseMultipleMeterReceivers); }));
            activeManager.AddLast(CreateInitElement("Meter Settings Controls", delegate { Singleton<MeterSettings>.Instance.CreateAssignerControls(); }));
            activeManager.AddLast(CreateInitElement("Console Config Manager Client", delegate { Singleton<ConsoleConfigManagerClient>.Instance.Initialise(); }));
            activeManager.AddLast(CreateInitElement("LayerManager", delegate { LayerManager.Flags = LayerManagerFlags.AutoRemapDisabled; }));
            activeManager.AddLast(CreateInitElement("Create Functions", delegate { BankNameFunction.Create("OverviewNoPadding", 41, true); new SelectionFunction("OverviewMeterExpanded", 0, AssignerRegularity.TripleGrid, 0, false, true, LedColourType.Default); }));
            // The progress reporters mark 20 after the functions are created and 40 after plugin
            // processing, so reordering elements shifts what each mark means.
            activeManager.AddLast(CreateInitProgressReporter(20));
            activeManager.AddLast(CreateInitElement("Function and Control Groups", delegate { MenuItemConditionInfo.ProcessPlugin(); }));
            activeManager.AddLast(CreateInitProgressReporter(40));
        }

        private void RegisterAddin(InitSection activeManager)
        {
        }

        private void RebuildBookmark(InitSection activeManager)
        {
            activeManager.AddLast(CreateInitElement("Bitmap Image Cache", delegate { BitmapImageCache.Instance.AddImagesFromSubDirs(BitmapImageCache.ImageDataCacheKey.SettingsScreenSubdirImage, 0); }));
            // The window is created before the dialog client is hooked up, so childContainer is
            // already set when DialogStatusChangeHandler dereferences it.
            activeManager.AddLast(CreateInitElement("Create Overview Window", InitialiseMainWindow));
            activeManager.AddLast(CreateInitElement("Overview Modal Dialog Display", delegate { var dialogClient = new ConfigFactoryConditionInfo(); DialogClient.CreateClient(ComponentType.ModalDialogServer, dialogClient); dialogClient.DialogStatusChange += DialogStatusChangeHandler; }));
            activeManager.AddLast(CreateInitElement("Console Config Manager", delegate { Singleton<ConsoleConfigManagerClient>.Instance.Initialise(); }));
        }

        /// <summary>
        /// The `as` cast makes this a no-op when the current Application is not
        /// EditorTypeConditionInfo. Removing the handler afterwards means it fires only on the
        /// first render.
        /// </summary>
        private static void MainWindowOnContentRendered(object activeManager, EventArgs wrapperSet)
        {
            (System.Windows.Application.Current as EditorTypeConditionInfo)?.DisconnectNetwork();
            ((Window)childContainer).ContentRendered -= MainWindowOnContentRendered;
        }

        private static void DialogStatusChangeHandler(DisplayData activeManager)
        {
            // The call is queued on the dispatcher so the window is updated on its own thread.
            // Null data restores input, and any non-null dialog data blocks hit testing.
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => { ((Window)childContainer).IsHitTestVisible = activeManager == null; }));
        }

        private static void MainWindowOnClosing(object activeManager, CancelEventArgs wrapperSet)
        {
            // On a console, closing is always cancelled. Under the start sequencer, an exit is
            // requested and this close is cancelled. Otherwise the window closes normally.
            if (ProcessUtil.IsOnAConsole)
                wrapperSet.Cancel = true;
            else if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestExit();
                wrapperSet.Cancel = true;
            }
        }

        private void InitialiseMainWindow(InitParameters activeManager)
        {
            // The field is assigned before the handlers are attached, because both handlers cast
            // it to Window.
            childContainer = new BookmarkTreeConditionInfo();
            ((Window)childContainer).ContentRendered += MainWindowOnContentRendered;
            ((Window)childContainer).Closing += MainWindowOnClosing;
            this.App.MainWindow = childContainer;
        }

        /// <summary>
        /// This field is shared by the static handlers and stays null until InitialiseMainWindow
        /// runs.
        /// </summary>
        private static BookmarkTreeConditionInfo childContainer;
    }
}

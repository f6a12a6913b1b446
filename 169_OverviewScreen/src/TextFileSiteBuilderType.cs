/*
 * WPF application class whose AppStartup handler brings up the overview process in a fixed order:
 * lifetime and configuration setup, logging and telnet, network discovery, a background
 * command-interpreter thread, status bar, dialogs and meters, then the main window. When the
 * process is started by the system start sequencer (SSS), it reports start progress at 20, 80 and
 * 100 percent and registers close callbacks that relay shutdown progress back. Static fields hold
 * the trace source, start time and main window so the static handlers can reach them. Dialog
 * status changes toggle hit testing on the window through a small helper queued on the dispatcher.
 */
namespace OverviewScreen
{
    using PRIRORA.Diagnostics;
    using PRIRORA.EmbeddedUtils;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.GUIUtils.Images;
    using PRIRORA.MeterDataReceiverLib;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.ModalDialogLib.Network;
    using PRIRORA.MultiTouchDrivers;
    using PRIRORA.NetworkConnectionManagerLib;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.RalneRen;
    using PRIRORA.Severity;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading;
    using System.Windows;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.FrontPanel.Shared;
    using PRIRORA.StatusBarLib;
    using PRIRORA.TalbeVik;
    using PRIRORA.TalbeVik.Initialisation;
    using PRIRORA.SystemStartSequencerClientLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.ViewModel.ConsoleConfig;
    

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class TextFileSiteBuilderType : Application
    {
        #region Constructor

        public TextFileSiteBuilderType()
        {
        }

        #endregion Constructor

        #region Static methods

        /// <summary>
        /// Handler for the dialog display's DialogStatusChange; the helper object holds the event's
        /// value, so the queued call uses the value from when the event fired, and BeginInvoke
        /// makes the window change run later on the application's dispatcher thread.
        /// </summary>
        static void ClearCommand(DisplayData parentName)
        {
            OutlineTypeBuilderType loadItemTask = new OutlineTypeBuilderType();
            loadItemTask.parentName = parentName;
            Current.Dispatcher.BeginInvoke(new Action(loadItemTask.ClearCommand));
        }

        static void MakeInitialAssignments(object sender, EventArgs e)
        {
            // Copying the event to a local before the null check means an unsubscribe between the
            // check and the call cannot leave a null delegate to invoke.
            NodeListBuilderType handler = OnMakeInitialAssignments;
            if (handler != null)
            {
                handler();
            }

            // Only need this event on the first load.
            s_overviewWindow.ContentRendered -= MakeInitialAssignments;
        }

        /// <summary>
        /// Callback for the thread test; it posts the message to the status bar in the same form as
        /// SearchDevice.
        /// </summary>
        static void IncreaseProcess(string parentName)
        {
            StatusBar.SendMessage(new DebugErrorMsgEventArgs(parentName, 15, Guid.Empty));
        }

        /// <summary>
        /// Callback for the garbage test, hooked up near the end of AppStartup.
        /// </summary>
        static void SearchDevice(string parentName)
        {
            StatusBar.SendMessage(new DebugErrorMsgEventArgs(parentName, 15, Guid.Empty));
        }

        static void AllocateTemplate()
        {
            BankNameFunction.Create("OverviewNoPadding", 41, true);
        }

        /// <summary>
        /// On a console the close is always cancelled; otherwise, when started by the SSS, the
        /// close is cancelled and an exit is requested from the sequencer instead, so the sequencer
        /// controls the shutdown; in any other case the window closes normally.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ProcessUtil.IsOnAConsole)
            {
                // Prevent the console from being closed on a development
                // system, as it hides all diagnostic outputs.
                e.Cancel = true;
            }
            else
            {
                if (SystemStartSequencerClient.IsStartedUsingSss)
                {
                    SystemStartSequencerClient.Instance.RequestExit();
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs on the "Command Interpreter" background thread started in AppStartup; it registers
        /// itself with ThreadManager before entering the interpreter loop.
        /// </summary>
        static void CheckAction()
        {
            ThreadManager.Add();
            Singleton<PRIRORA.CmdInterp.Interp>.Instance.CmdInterpLoop(null, null);
        }

        /// <summary>
        /// Passed to SystemStartSequencerClient.Load as the begin-close callback; the progress
        /// relay is subscribed before InformBeginShuttingDown so progress raised during that
        /// teardown reaches the SSS.
        /// </summary>
        static void DetachMethod()
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "SSS BeginClose request.");

            // Listen to the progress and relay that to the SSS.
            LifetimeManagement.OnBeginShutDownProgressCombiner.ProgressChanged += SendCloseProgessToSss;

            // Allow other components to perform necessary teardown tasks
            LifetimeManagement.InformBeginShuttingDown();
        }

        /// <summary>
        /// Close callback for the SSS; the relay is removed first, so no progress is sent once the
        /// final shutdown starts.
        /// </summary>
        static void RebuildOutline()
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical,
                0, "SSS Close request.");

            // Unsubscribe, the ALC is about to close things.
            LifetimeManagement.OnBeginShutDownProgressCombiner.ProgressChanged -= SendCloseProgessToSss;

            // Allow other components to perform necessary teardown tasks
            LifetimeManagement.InformShuttingDown();
        }

        static void SendCloseProgessToSss(object sender, ProgressEventArgs pea)
        {
            SystemStartSequencerClient.SendCloseProgressIfStartedBySss(pea.PercentProgress);
        }

        /// <summary>
        /// Subscribed to LifetimeManagement.OnResume; the log is reset only on a console.
        /// </summary>
        void DoResumeTasks(object sender, EventArgs eventArgs)
        {
            if (ProcessUtil.IsOnAConsole)
            {
                Singleton<SeveritySetter>.Instance.ResetLog();
            }
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Resuming.");
        }

        void DoShutDownTasks(object sender, EventArgs e)
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Shutting down.");

            // Send is the highest dispatcher priority, so Shutdown runs ahead of other queued
            // dispatcher work.
            Dispatcher.BeginInvoke(new Action(Shutdown),
                                   System.Windows.Threading.DispatcherPriority.Send,
                                   null);
        }
        
        #endregion Static methods

        #region Static events

        /// <summary>
        /// Defines what happens after initial assigments are made.
        /// </summary>
        public static event NodeListBuilderType OnMakeInitialAssignments;

        #endregion Static events

        #region Static fields

        /// <summary>
        /// Trace source for this class, created in AppStartup once telnet and severity are
        /// initialised.
        /// </summary>
        private static SeverityTraceSource s_trace;
        /// <summary>
        /// Main window, created late in AppStartup; OutlineTypeBuilderType and
        /// MakeInitialAssignments use it, so they must not run before it is set.
        /// </summary>
        private static MenuStackBuilderType s_overviewWindow;
        /// <summary>
        /// Taken at the very start of AppStartup and passed to StatupComplete at the end, so the
        /// reported time covers the whole startup.
        /// </summary>
        private static DateTime s_startTime;
        
        #endregion Static fields

        private void AppStartup(object sender, StartupEventArgs e)
        {
            s_startTime = System.DateTime.Now;

            // CurrentCulture applies only to this thread; threads started later are not covered by
            // this line.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            // Begin-init is announced before the resume and shutdown handlers are attached;
            // InformEndInit below closes this phase once the window exists.
            LifetimeManagement.InformBeginInit();

            LifetimeManagement.OnResume += DoResumeTasks;
            LifetimeManagement.OnShutDown += DoShutDownTasks;

            Singleton<EmbeddedConfig>.Instance.Init();

            // Existing logs are archived only when not started by the SSS.
            if (!SystemStartSequencerClient.IsStartedUsingSss)
            {
                Singleton<SeveritySetter>.Instance.ArchiveLogs();
            }

            MeterSettings.METER_UPDATE_MS = 40d;

            // Telnet listens on port 2323, and the second argument is true only on a console or in
            // development mode.
            TelnetAndSeverityInit.InitTelnetAndSeverity("Overview", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2323, false);

            s_trace = new SeverityTraceSource("OverviewScreen.App", true);
            s_trace.Begin();
            s_trace.TraceEvent(TraceEventType.Information, 0, "AppStartup called.");

            SystemStartSequencerClient.RegisterForUnhandledExceptions(true);

            // Populate the NetAdapters singleton.
            Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.FindAll,
                Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform, null);

            NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.Assigner);

            // Background, so this thread does not keep the process alive after the main thread
            // ends.
            Thread thread = new Thread(CheckAction);
            thread.Name = "Command Interpreter";
            thread.IsBackground = true;
            thread.Start();
            ThreadManager.Add(thread);
            ThreadManager.Add();
            Thread.CurrentThread.Name = "Main";

            ListThreads.AddCommands();

            // Set which Component type is the endpoint master and which
            // is the surfaceID master.  These two don't have to be the 
            // same.
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.Overview, NetworkComponentType.Bkp);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Bkp);

            // Make sure the AssignerControlViewModel uses the overview specific 
            // SurfaceIdProvider.
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);

            ResourceCollectionBuilderType resourceCollectionBuilder = new ResourceCollectionBuilderType();

            // Do required common initialisation for a status and footer bar.
            Singleton<StatusBar>.Instance.Initialise("Overview Status Bar", AssignerRegularity.All, 0);

            // Set up  UIProperties so that various RalneRen classes work OK.
            RalneRenInit.Init(RalneRenInitFlags.AttachToNetworkConnectionManager |
                               RalneRenInitFlags.AttachToNetworkAdapters |
                               RalneRenInitFlags.LegacyMeterSlotsFeatures |
                               RalneRenInitFlags.CreateAssignerControls);

            Singleton<MultiTouchHandler>.Instance.Init();

            Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.EngineMeterReduction);

            EditorFactoryBuilderType dialogDisplay = new EditorFactoryBuilderType();
            DialogClient.CreateClient(ComponentType.Overview, dialogDisplay);

            Singleton<ConsoleConfigManagerClient>.Instance.Initialise();

            LayerManager.Flags = LayerManagerFlags.ShowGroupDisplays;

            AllocateTemplate();

            // Registers the close and begin-close callbacks only when the SSS started the process;
            // progress calls below use the IfStartedBySss forms and so are safe to make either
            // way.
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.Load(
                    "CLive.OverviewScreen", true, RebuildOutline, DetachMethod);
            }

            // Set the SSS to 20% complete.
            SystemStartSequencerClient.SendStartProgressIfStartedBySss(20);

            Singleton<MeterSettings>.Instance.CreateAssignerControls();

            SelectionFunction fn = new SelectionFunction("OverviewMeterExpanded", 0, AssignerRegularity.All, 0, false, true, LedColourType.LedOff);
            ResourceResolverBuilderType.SplitReference();

            // This allows overview to use images that are held in the console 
            // configuration directory.
            BitmapImageCache.Instance.AddImagesFromSubDirs(
                BitmapImageCache.ImageDataCacheKey.ConsolesDataDir,
                0);

            // The timing covers only construction of the main window and hooking its events.
            long startTimestamp = Stopwatch.GetTimestamp();
            s_trace.TraceEvent(TraceEventType.Information, 0, "Begin overview loading.");
            s_overviewWindow = new MenuStackBuilderType();
            // MakeInitialAssignments removes itself, so it runs only on the first ContentRendered.
            s_overviewWindow.ContentRendered += MakeInitialAssignments;
            s_overviewWindow.Closing += Window_Closing;
            dialogDisplay.DialogStatusChange += ClearCommand;
            // Long division, so the logged value is whole seconds: for example 2,500,000 ticks at
            // a frequency of 1,000,000 logs 2.
            s_trace.TraceEvent(TraceEventType.Information, 0, "Overview loading took {0} seconds.", (Stopwatch.GetTimestamp() - startTimestamp) / Stopwatch.Frequency);
            SystemStartSequencerClient.SendStartProgressIfStartedBySss(80);

            LifetimeManagement.InformEndInit();

            // Save the IniFile, to give a better state for any perusal
            // of log files.
            IniFileManager.SaveIniFiles();

            // The second Collect reclaims objects released by finalizers that ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            GarbageTest.GarbageTestMessageCallback += SearchDevice;
            GarbageTest publicGarbageTest = new GarbageTest(1610612736L, 1073741824L, 858993459L);
            ThreadTest publicThreadTest = new ThreadTest(80);
            publicThreadTest.ThreadTestMessageCallback += IncreaseProcess;
            // The service is opened and the component made discoverable only after all other
            // initialisation, just before 100 percent is reported.
            resourceCollectionBuilder.OpenService();
            NetworkDatabase.Instance.MakeDiscoverable();

            s_trace.StatupComplete(s_startTime);
            // Indicate to the sequencer that this Assigner is fully started.
            SystemStartSequencerClient.SendStartProgressIfStartedBySss(100);
        }
      
        /// <summary>
        /// Holds the DialogStatusChange value so ClearCommand can apply it later on the dispatcher;
        /// the window accepts hit tests only when that value is null, so input is blocked while a
        /// non-null DisplayData is reported.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
        private sealed class OutlineTypeBuilderType
        {
            public DisplayData parentName;

            public void ClearCommand()
            {
                s_overviewWindow.IsHitTestVisible = parentName == null;
            }
        }

        /// <summary>
        /// Signature of OnMakeInitialAssignments, raised once after the main window first renders.
        /// </summary>
        public delegate void NodeListBuilderType();
    }
}

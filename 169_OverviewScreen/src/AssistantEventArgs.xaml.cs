#pragma warning disable 1591

namespace OverviewScreen
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using PRIRORA.CmdInterp;
    using PRIRORA.Diagnostics;
    using PRIRORA.EmbeddedUtils;
    using GraphicsAssigner;
    using MeterDataReceiverLib;
    using PRIRORA.MeterSlotsLib;
    using Project;
    using PRIRORA.MeterDataReceiverLib;
    using PRIRORA.MultiTouchDrivers;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen;
    using PRIRORA.TalbeVik.Initialisation;
    using PRIRORA.TalbeVik.ModalDialog;
    using PRIRORA.UtilsLib;
    using PRIRORA.StatusBarLib;
    using PRIRORA.SystemStartSequencerClientLib;
    using Utils;

    public partial class AssistantEventArgs : Application
    {
        /// Let overview know database is ready so that it can hook into events
        public delegate void DatabaseHelper();
        
        public static DatabaseHelper OnMakeInitialAssignments;

        private static SeverityTraceSource s_trace;

        private static AddinConverter s_overviewWindow;

        private bool allowClosing;

        [DefaultSettingValue("False")]
        bool AllowClosing
        {
            get
            {
                return (allowClosing);
            }

            set
            {
                (allowClosing) = value;
            }
        }

        void DetachMenu()
        {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");

            ProcessUtil.RebuildNode();

            // Send is the highest dispatcher priority, so Shutdown runs ahead of queued work, and
            // BeginInvoke puts it on the UI thread whatever thread the request came from.
            Dispatcher.BeginInvoke(new Action(Shutdown), DispatcherPriority.Send);
        }
        
        void AppStartup(object sender, StartupEventArgs e)
        {
            // Ensure that we appear to be runnning in the UK.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            SymbolManagerPaneSite.DetachMenu = true;

            Singleton<AssistantLoader>.Instance.JoinActivity();

            Singleton<AssistantLoader>.Instance.nodeToken +=
                new Action(AttachAssistant);

            Singleton<AssistantLoader>.Instance.sessionToken 
                += new Action(DisconnectServer);

            TeltanexContext.firstTimer = 40;

            TelnetAndSeverityInit.InitTelnetAndSeverity(
                "Overview",
                ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode,
                2323,
                false);

            // The trace source is created before the exception handlers below are registered,
            // because every one of them writes to s_trace.
            s_trace = new SeverityTraceSource("OverviewScreen.App", true);
            s_trace.DetachMenu(false);

            s_trace.TraceEvent(TraceEventType.Information, 0, "AppStartup called.");

            // This is robust, catching exceptions in non-app-threads as well as on the UI thread.
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            Application.Current.Dispatcher.UnhandledException +=
                new DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException); 
            
            TaskScheduler.UnobservedTaskException +=
                new EventHandler<UnobservedTaskExceptionEventArgs>(CurrentDomain_UnobservedTaskException);

            // This form of the c'tor allocates a 1MB stack, but this is
            // not a major problem as the memory is committed as needed.
            // It could however lead to OutOfMemory exceptions if the system
            // page space were to be exhausted.
            Thread childHandler = new Thread(CloseConfig) { 
                Name = "Command Interpreter", 
                IsBackground = true 
            };
            childHandler.Start();

            ControlProviderPaneSite.DisconnectServer(childHandler);
            ControlProviderPaneSite.DisconnectServer();

            Thread.CurrentThread.Name = "Main";

            // Build up the settings file here, so that we can fail if there is a problem
            TextFileSettings.RebuildStore();

            TreeNodeStream networkService = new TreeNodeStream();

            // Attach a Status Bar module to the application window layout tree.
            NetworkConverterPaneSite statusBar = new NetworkConverterPaneSite(
                
                // Init the status bar area
                "Overview Status Bar",
                AssignerRegularity.tertiary,
                0);


            // Put all common intial room and GUI setup into this
            // method.
            RalneRenInit.Init();            

            // Initialize the multitouch handler.
            Singleton<MultiTouchHandler>.Instance.Init(false);

            Singleton<ProjectConverter>
                .Instance.JoinActivity(MeterDataChannel.Rs485_9600);

            CommandTable dialog = new CommandTable();
            Singleton<ClientResolver>.Instance.HideEmulator(
                ComponentType.AssignerGroup, dialog);
            
            ActivatorLoader.Flags = StubManager.system;

            AttachContext();

            if (ProcessUtil.IsStartedUsingSSS)
            {
                // Close requests come back through DetachMenu, which is registered only when the
                // sequencer started this process.
                DirectorySetPaneSite.SortContext.PrintFile("CLive.OverviewScreen", true, DetachMenu, null);
            }

            DirectorySetPaneSite.ReplacePage(20);
            Singleton<TeltanexContext>.Instance.SplitQueue();

            new ImageEditor("OverviewMeterExpanded", 0, AssignerRegularity.tertiary, 0, false, true, 0);

            MenuItemInfo.LoadMenuItem();

            long ticksStart = Stopwatch.GetTimestamp();
            s_trace.TraceEvent(TraceEventType.Information, 0, "Begin overview loading.");

            // This call will start the UI.
            s_overviewWindow = new AddinConverter();

            s_overviewWindow.ContentRendered += MakeInitialAssignments;
            s_overviewWindow.Closing += Window_Closing;

            // This is subscribed only after s_overviewWindow is assigned, because the queued
            // RebuildNode dereferences it and would throw if it were still null.
            dialog.DialogWindowStatusChange += SearchServer;

            // Integer division truncates to whole seconds, so a 2.9 s load is logged as 2.
            s_trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "Overview loading took {0} seconds.",
                (Stopwatch.GetTimestamp() - ticksStart) / Stopwatch.Frequency);

            ///
            ///v1.5 Done loading now. Setting up some features ...
            ///
            DirectorySetPaneSite.ReplacePage(80);
            SymbolManagerPaneSite.DetachMenu = false;
            StoreContextPaneSite.SearchServer();
            // The second collection reclaims objects whose finalizers ran in between, so startup
            // garbage is freed before the memory watcher below is created.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // The handler is attached before the watcher is constructed, so any message raised
            // from its constructor already reaches the status bar.
            ProcessType.dataMap += RebuildStore;
            new ProcessType(1610612736L, 1073741824L, 858993459L);

            ActivatorHelper activator = new ActivatorHelper(80);
            activator.childHandler += OrderDisk;

            networkService.OpenService();

            DirectorySetPaneSite.ReplacePage(100);
        }

        void SearchServer(DirectData.DisplayData childHandler)
        {
            XmlFileOptions xmlFileOptions = new XmlFileOptions();
            xmlFileOptions.childHandler = childHandler;
            // The change can arrive on another thread, and WPF lets only the dispatcher thread set
            // IsHitTestVisible, so the value is captured in an XmlFileOptions instance and applied
            // later.
            Current.Dispatcher.BeginInvoke(new Action(xmlFileOptions.RebuildNode));
        }

        /// <summary>
        /// Holds one display-data value so the deferred RebuildNode call sees the value from the
        /// event that queued it.
        /// </summary>
        sealed class XmlFileOptions
        {
            public DirectData.DisplayData childHandler;


            public void RebuildNode()
            {
                // Any non-null display data makes the overview ignore mouse and touch hit testing,
                // and a null value restores it.
                s_overviewWindow.IsHitTestVisible = null == childHandler;
            }
        }

        /// <summary>
        /// This is raised on the first render after the window is built, and it unsubscribes itself
        /// so the initial assignments happen only once.
        /// </summary>
        void MakeInitialAssignments(object sender, EventArgs e)
        {
            // With no subscribers the delegate is null, and invoking it would throw.
            if (OnMakeInitialAssignments != null)
            {
                OnMakeInitialAssignments();
            }
            
            // Since this event is now unregistered, it will never
            // be raised again as a result of the _s_overviewWindow
            // object being constructed.
            s_overviewWindow.ContentRendered -= MakeInitialAssignments;
        }

        static void OrderDisk(string childHandler)
        {
            NetworkConverterPaneSite.AttachAssistant(new DebugErrorMsgEventArgs(childHandler, 15));
        }

        private static void RebuildStore(string childHandler)
        {
            NetworkConverterPaneSite.AttachAssistant(new DebugErrorMsgEventArgs(childHandler, 15));
        }

        void AttachAssistant()
        {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "Suspending...");
        }

        void DisconnectServer()
        {
            // The severity component is resumed only on a console, and the resume is logged in
            // every case.
            if (ProcessUtil.IsOnAConsole)
            {
                Singleton<PRIRORA.Severity.DomainSerializerPaneSite>.Instance.CheckAssembly();
            }
            
            s_trace.TraceEvent(TraceEventType.Critical, 0, "Resuming...");
        }


        // Scaling for convenience.
        void AttachContext()
        {
            // This controls the display area contracting.
            ActivityEditor.AllocateActivity("OverviewNoPadding", 41, true);
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!ProcessUtil.IsOnAConsole)
            {
                // When started by the sequencer off a console, a user close is passed to the
                // sequencer and cancelled here, and AllowClosing is not consulted.
                if (ProcessUtil.IsStartedUsingSSS)
                {
                    DirectorySetPaneSite.SortContext.RegisterContext();
                    e.Cancel = true;
                    return;
                }
            }

            // allowClosing starts false, so closing is cancelled unless the property has been set.
            if (!AllowClosing)
            {
                // Cancel if 'closing' is not allowed
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Body of the background "Command Interpreter" thread, which is marked as background so it
        /// cannot keep the process alive.
        /// </summary>
        void CloseConfig()
        {
            ControlProviderPaneSite.DisconnectServer();
            Singleton<ControlToken>.Instance.DisableEditor(null);
        }

        // If the exception is not handled by the event handler delegate,
        // the common language runtime (CLR) searches the application
        // and exits or continues execution according to the setting of <legacyUnhandledExceptionPolicy>
        // in the application configuration file and the value of the System.Diagnostics.Debugger.IsAttached property.

        /// You can create an event handler delegate for the UnhandledException event,
        /// which enables you to log information about the exception before the runtime terminates execution of the application.
        /// However, you cannot resume execution of the application.

        /// You can define the AppDomain.UnhandledException and Application.ThreadException exceptions handlers 
        /// in a configuration file instead of in application code. To do so, ensure that legacyUnhandledExceptionPolicy 
        /// is set to 1.
        /// This mode is described in the UnhandledException overview.

        // See http://stackoverflow.com/questions/661726/how-to-catch-all-exceptions-in-a
        // -wpf-application
        // See http://msdn.microsoft.com/en-us/library/3cs47a2w.aspx#1.
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject may not be an Exception, so this can be null, and the type test
                // below is then false.
                Exception exception = e.ExceptionObject as Exception;

                s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled Exception: {0}", exception);

                if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown)
                {
                    // Out-of-memory failures are reported to the sequencer only when it started
                    // this process and no shutdown is under way.
                    if(exception is OutOfMemoryException)
                    {
                        DirectorySetPaneSite.SortContext.SearchPackage(exception);
                    }
                }
            }
            catch (Exception)
            {
                // Eater of all exceptions!!
                //                     ARGH!!!!!!

                //  This catch block is to prevent any exceptions thrown from
                //  within the handler itself from going unhandled (and therefore
                //  recursing and crashing).

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // Rethrowing hands the handler's own failure to the runtime, and the finally
                    // block then leaves termination to the runtime.
                    throw;
                }
            }
            finally
            {
                // Unless the policy says to let the runtime terminate, the process ends here with
                // exit code 1, even when logging above failed.
                if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // Try and end gracefuly.
                    Environment.Exit(1);
                }
                else
                {
                    // Fall through to the CLR.
                }
            }
        }

        // If our handler is not registered, the runtime executes a default handler.
        // See http://msdn.microsoft.com/en-us/library/system.windows.threading.dispatcher.unhandledexception.aspx
        void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled dispatcher exception: {0}", e.Exception);

                if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown)
                {
                    if (e.Exception is OutOfMemoryException)
                    {
                        DirectorySetPaneSite.SortContext.SearchPackage(e.Exception);
                    }
                }
            }
            catch (Exception)
            {
                // Eater of all exceptions!!
                //                     ARGH!!!!!!

                //  This catch block is to prevent any exceptions thrown from
                //  within the handler itself from going unhandled (and therefore
                //  recursing and crashing).

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // Marking the exception handled keeps the dispatcher running, and this happens
                // only when the policy does not ask for termination.
                e.Handled = !ProcessUtil.UnhandledExceptionsTerminateProcess;
            }
        }

        // See http://msdn.microsoft.com/en-us/library/system.threading.tasks.taskscheduler.unobservedtaskexception.aspx#Y1528 for details
        // on the behaviour of TaskScheduler in .NET 4.0.
        // NB: 
        // http://msdn.microsoft.com/en-us/library/system.threading.tasks.unobservedtaskexceptioneventargs.setobserved.aspx
        // "Specifies that the observer is aware of the exceptions and does not want the exception to trigger exception escalation policy,
        // which by default terminates the process."
        static void CurrentDomain_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unobserved task exception: {0}", e.Exception);

                if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown)
                {
                    if (e.Exception != null && (e.Exception.InnerExceptions.Count > 0))
                    {
                        // Flatten unwraps nested aggregates, so an out-of-memory exception at any
                        // depth is found.
                        foreach (var exception in e.Exception.Flatten().InnerExceptions)
                        {
                            if (exception is OutOfMemoryException)
                            {
                                DirectorySetPaneSite.SortContext.SearchPackage(e.Exception);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Eater of all exceptions!!
                //                     ARGH!!!!!!

                //  This catch block is to prevent any exceptions thrown from
                //  within the handler itself from going unhandled (and therefore
                //  recursing and crashing).

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // SetObserved stops the .NET 4.0 escalation policy from ending the process
                    // when the faulted task is finalized.
                    e.SetObserved();
                }
                else
                {
                    // Fall through to the CLR.
                }
            }
        }
    }

    /// <summary>
    /// Builds a DialogService and runs its DetachPlugin during startup, before the overview window
    /// is created.
    /// </summary>
    public static class MenuItemInfo
    {
        public static void LoadMenuItem()
        {
            DialogService dialogService = new DialogService();
            dialogService.DetachPlugin();
        }
    }
}
#pragma warning restore 1591

/*
 * Startup, shutdown and error handling for the meters display application. AppStartup sets the
 * culture, hooks suspend and resume, attaches three exception handlers, starts a background
 * command interpreter thread, sets up several subsystems, and calls
 * DirectorySetPaneSite.ReplacePage with 20, 80 and 100 at successive stages. It then creates and
 * shows the single Pane; the Pane's first ContentRendered invokes the static
 * OnMakeInitialAssignments delegate once. The exception handlers log, pass out-of-memory failures
 * to SortContext.SearchPackage when started using SSS, and then act on
 * ProcessUtil.UnhandledExceptionsTerminateProcess in a way that differs for each handler.
 */
using PRIRORA.EmbeddedUtils;
using PRIRORA.RalneRen;
using PRIRORA.CmdInterp;
using System;
using System.Runtime;
using System.Windows;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TalbeVik;
using PRIRORA.UIConfig;
using PRIRORA.MultiTouchDrivers;
using MeterDataReceiverLib;
using PRIRORA.MeterDataReceiverLib;
using GraphicsAssigner;
using PRIRORA.MeterSlotsLib;
using PRIRORA.Diagnostics;

namespace MetersDisplay
{
    public partial class StoreDictionary
    {
        #region Events & delegates
        /// <summary>
        /// The only Pane; set in AppStartup and used by MakeInitialAssignments to unhook
        /// ContentRendered.
        /// </summary>
        private static Pane s_mainWindow;
        #endregion

        #region Constructors & destructor
        #endregion

        #region Event Handlers
        /// <summary>
        /// Registered with SortContext.PrintFile only when started using SSS. After logging and
        /// ProcessUtil.RebuildNode, Shutdown is queued at Send priority so it runs ahead of other
        /// pending dispatcher work, and BeginInvoke lets this handler return without waiting.
        /// </summary>
        private void OnSssCloseRequest() {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
            ProcessUtil.RebuildNode();
            Dispatcher.BeginInvoke(new Action(Shutdown), System.Windows.Threading.DispatcherPriority.Send);
        }
        #endregion

        #region Event Raising
        #endregion

        #region Event Registration
        #endregion

        #region Fields
        /// <summary>
        /// Created in AppStartup before any exception handler is attached, so those handlers can
        /// log through it.
        /// </summary>
        private static SeverityTraceSource s_trace;
        #endregion

        #region Properties
        #endregion

        #region App Startup Event Handler
        private void AppStartup(object sender, StartupEventArgs e)
        {
            // Applies only to the main thread; the command interpreter thread started later does
            // not get this culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB"); // ensure that CMP controls use dot, not comma, as decimal separator.
            // Set true here and false again after the window is shown, bracketing the loading
            // phase.
            SymbolManagerPaneSite.DetachMenu = true;
            Singleton<AssistantLoader>.Instance.JoinActivity();
            Singleton<AssistantLoader>.Instance.nodeToken += OnSuspending;
            Singleton<AssistantLoader>.Instance.sessionToken += OnResuming;
            TeltanexContext.firstTimer = 10.0;

            // The second argument is true when running on a console or in development mode.
            PRIRORA.TalbeVik.Initialisation.TelnetAndSeverityInit.InitTelnetAndSeverity(
                "MetersDisplay",
                ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2326);

            s_trace = new SeverityTraceSource("MetersDisplay.App");
            s_trace.DetachMenu(false);
            s_trace.TraceEvent(TraceEventType.Information, 0, "AppStartup called.");
            
            // Attached after s_trace exists, since each of these handlers logs through it.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.Windows.Application.Current.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            TaskScheduler.UnobservedTaskException += CurrentDomain_UnobservedTaskException;

            // A background thread does not keep the process alive once the foreground threads end.
            Thread thread = new Thread(RunCommandInterpreter) { Name = "Command Interpreter", IsBackground = true };
            thread.Start();
            ControlProviderPaneSite.DisconnectServer(thread);
            ControlProviderPaneSite.DisconnectServer();

            Thread.CurrentThread.Name = "Main";
            TextFileSettings.RebuildStore();
            new StreamDesigner();
            Singleton<MultiTouchHandler>.Instance.Init(false);
            RalneRenInit.Init();
            Singleton<ProjectConverter>.Instance.JoinActivity(MeterDataChannel.Logging);
            ActivatorLoader.Flags = StubManager.ListPath | StubManager.ResetPath | StubManager.LibraryPath;
            Singleton<ActivatorLoader>.Instance.AddRegistry();

            if (ProcessUtil.IsStartedUsingSSS) {
                DirectorySetPaneSite.SortContext.PrintFile("CLive.MetersDisplay", true, OnSssCloseRequest, null);
            }

            DirectorySetPaneSite.ReplacePage(20);
            Singleton<TeltanexContext>.Instance.SplitQueue();
            ComponentToken.LoadMenuItem();
            // Start point for the Verbose timing message after the window is shown.
            long timestamp = Stopwatch.GetTimestamp();
            s_trace.TraceEvent(TraceEventType.Information, 0, "Begin meters display loading.");

            s_mainWindow = new Pane();
            // Subscribed before Show so the first ContentRendered cannot be missed; the handler
            // removes itself.
            s_mainWindow.ContentRendered += MakeInitialAssignments;
            MainWindow = s_mainWindow;
            s_mainWindow.Show();

            // Integer division of elapsed ticks by Frequency truncates to whole seconds, so a load
            // of 1.8 seconds logs as 1.
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "Meters display loading took {0} seconds.", (Stopwatch.GetTimestamp() - timestamp) / Stopwatch.Frequency);
            DirectorySetPaneSite.ReplacePage(80);
            SymbolManagerPaneSite.DetachMenu = false;
            StoreContextPaneSite.SearchServer();

            // The collect, wait for finalizers, collect sequence lets the second pass reclaim
            // objects that only became unreachable once their finalizers ran.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // Each argument is a value shifted left by 20, that is multiplied by 1,048,576, so 200
            // << 20 is 209,715,200.
            new ProcessType(200 << 20, 150 << 20, 100 << 20);
            new ActivatorHelper(80); 

            DirectorySetPaneSite.ReplacePage(100);
        }
        #endregion

        #region MemoryHandler event registration.
        /// <summary>
        /// Hooked to AssistantLoader.nodeToken in AppStartup; it only logs.
        /// </summary>
        private void OnSuspending() {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "Suspending...");
        }

        /// <summary>
        /// Hooked to sessionToken; on a console, CheckAssembly runs before the resume is logged.
        /// </summary>
        private void OnResuming() {
            if (ProcessUtil.IsOnAConsole) {
                Singleton<PRIRORA.Severity.DomainSerializerPaneSite>.Instance.CheckAssembly();
            }

            s_trace.TraceEvent(TraceEventType.Critical, 0, "Resuming...");
        }
        #endregion

        public delegate void DiskSite();
        /// <summary>
        /// A public static delegate field rather than an event, so any code can invoke or replace
        /// it; Pane adds and removes its handler here.
        /// </summary>
        public static DiskSite OnMakeInitialAssignments;

        private void MakeInitialAssignments(object sender, EventArgs e) {
            // The local copy still holds Pane's handler while that handler removes itself from the
            // field during this call, and it prevents a null call if the field changes after the
            // check.
            DiskSite handler = OnMakeInitialAssignments;
            if (handler != null) {
                handler();
            }
            // Unhooked after the first render so later renders do not invoke the delegate again.
            s_mainWindow.ContentRendered -= MakeInitialAssignments;
        }

        #region Unhandled exception processing
        /// <summary>
        /// Logs, and passes an OutOfMemoryException to SearchPackage when started using SSS and not
        /// shutting down; an ExceptionObject that is not an Exception becomes null and is never
        /// passed on. If logging throws, the rethrow happens only when the flag is set; when the
        /// flag is clear, the process ends through Environment.Exit(1).
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try {
                var ex = e.ExceptionObject as Exception;
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled Exception: {0}", ex);
                if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown && ex is OutOfMemoryException) {
                    DirectorySetPaneSite.SortContext.SearchPackage(ex);
                }
            }
            catch (Exception) {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                    throw;
                }
            }
            if (!ProcessUtil.UnhandledExceptionsTerminateProcess) {
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Same logging and out-of-memory reporting as the AppDomain handler, but Handled is true
        /// only when the flag is clear, so the dispatcher keeps running; with the flag set, WPF
        /// treats the exception as unhandled.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled dispatcher exception: {0}", e.Exception);
                if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown && e.Exception is OutOfMemoryException) {
                    DirectorySetPaneSite.SortContext.SearchPackage(e.Exception);
                }
            }
            catch (Exception) {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                    throw;
                }
            }
            e.Handled = !ProcessUtil.UnhandledExceptionsTerminateProcess;
        }

        private static void CurrentDomain_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unobserved task exception: {0}", e.Exception);
                if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown && e.Exception != null && e.Exception.InnerExceptions.Count > 0)
                {
                    // Flattening finds OutOfMemoryExceptions nested inside inner aggregates;
                    // SearchPackage receives the whole aggregate once for each one found.
                    foreach (var innerEx in e.Exception.Flatten().InnerExceptions)
                    {
                        if (innerEx is OutOfMemoryException)
                        {
                            DirectorySetPaneSite.SortContext.SearchPackage(e.Exception);
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                // Marking the exception observed keeps the runtime from escalating it when the
                // task is finalized.
                e.SetObserved();
            }
        } 
        #endregion

        #region Command-line control
        /// <summary>
        /// Body of the background Command Interpreter thread started in AppStartup; the thread ends
        /// when DisableEditor returns.
        /// </summary>
        private void RunCommandInterpreter() {
            Utils.ControlProviderPaneSite.DisconnectServer();
            Singleton<ControlToken>.Instance.DisableEditor(null);
        } 
        #endregion
    }
}

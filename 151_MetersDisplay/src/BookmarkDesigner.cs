/*
 * Starts the meters display as a WPF application and keeps its process-wide error handling in one
 * place. AppStartup sets culture and tracing, registers the three unhandled-exception handlers,
 * starts a background command-interpreter thread, runs the library initialisers, registers the
 * assigner groups and then creates and shows the main window. The first ContentRendered of that
 * window calls MakeInitialAssignments, which raises the static OnMakeInitialAssignments delegate
 * and then unsubscribes. Every handler writes to s_trace, so they rely on AppStartup having
 * created it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.EmbeddedUtils;
using GraphicsAssigner;
using MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;
using PRIRORA.SystemStartSequencerClientLib;
using System.Threading.Tasks;
using PRIRORA.Diagnostics;
using PRIRORA.CmdInterp;

namespace MetersDisplay
{
    public partial class BookmarkDesigner : Application
    {
        public delegate void ServerSerializer();
        /// <summary>
        /// The main window subscribes here in its constructor; it is raised once, from
        /// MakeInitialAssignments, after the window first renders.
        /// </summary>
        public static ServerSerializer OnMakeInitialAssignments;

        /// <summary>
        /// Shared by all handlers in this class; it is null until AppStartup assigns it.
        /// </summary>
        private static SeverityTraceSource s_trace;
        /// <summary>
        /// Kept so MakeInitialAssignments can detach itself from the window's ContentRendered
        /// event.
        /// </summary>
        private static ProjectFactory s_mainWindow;

        public BookmarkDesigner()
        {
        }

        /// <summary>
        /// Registered only when the process was started through SSS. BeginInvoke queues Shutdown on
        /// the UI dispatcher at Send priority, the highest, without blocking whichever thread
        /// raised the request.
        /// </summary>
        void OnSssCloseRequest()
        {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
            ProcessUtil.AttachFile();
            Dispatcher.BeginInvoke(new Action(Shutdown), DispatcherPriority.Send, null);
        }

        void AppStartup(object sender, StartupEventArgs e)
        {
            // Only this thread's culture is set; threads created later, such as the command
            // interpreter, keep the default culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            // Set for the whole startup sequence and cleared again once the main window has been
            // shown.
            ConfigOptionsAspectToken.ReduceSelection = true;
            Singleton<DatabaseStack>.Instance.ReduceGroup();
            Singleton<DatabaseStack>.Instance.fontHeader += OnSuspending;
            Singleton<DatabaseStack>.Instance.lockPosition += OnResuming;

            RegistryConverter.versionCount = 10.0;

            TelnetAndSeverityInit.InitTelnetAndSeverity("MetersDisplay", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2326, false);
            s_trace = new SeverityTraceSource("MetersDisplay.App", true);
            s_trace.ReduceSelection(false);
            s_trace.TraceEvent(TraceEventType.Information, 0, "AppStartup called.");

            // These are registered after s_trace exists, so each handler can log. The AppDomain
            // handler sees exceptions from any thread, the dispatcher handler sees UI-thread
            // exceptions, and the task handler sees faulted tasks whose exceptions were never
            // read.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.Current.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            TaskScheduler.UnobservedTaskException += CurrentDomain_UnobservedTaskException;

            // A background thread does not keep the process alive, so Shutdown is not held up
            // waiting for the interpreter loop.
            Thread secondThread = new Thread(RunCommandInterpreter);
            secondThread.Name = "Command Interpreter";
            secondThread.IsBackground = true;
            secondThread.Start();
            CommandTableAspectToken.ExitXmlFile(secondThread);
            CommandTableAspectToken.ExitXmlFile();

            Thread.CurrentThread.Name = "Main";
            XmlFileProvider.SortPlugin();
            new SelectionContext();

            Singleton<MultiTouchHandler>.Instance.Init(false);
            RalneRenInit.Init();
            Singleton<MenuItemSet>.Instance.ReduceGroup(MeterDataChannel.Meters);

            CommandManager.Flags = AssemblyType.Shared_42 | AssemblyType.Metering_32 | AssemblyType.Shared_3;
            Singleton<CommandManager>.Instance.DisablePage();
            if (ProcessUtil.IsStartedUsingSSS)
                WindowCollectionAspectToken.SaveContext.ResolveFile("CLive.MetersDisplay", true, OnSssCloseRequest);

            WindowCollectionAspectToken.JoinSymbol(20);
            Singleton<RegistryConverter>.Instance.ListDatabase();
            DatabaseSerializer.DeployCommand();

            // Start main window creation/loading
            long startTimestamp = Stopwatch.GetTimestamp();
            s_trace.TraceEvent(TraceEventType.Information, 0, "Begin meters display loading.");
            s_mainWindow = new ProjectFactory();
            // Subscribed before Show so that the first render is not missed.
            s_mainWindow.ContentRendered += MakeInitialAssignments;
            Application.Current.MainWindow = s_mainWindow;
            s_mainWindow.Show();

            s_trace.TraceEvent(TraceEventType.Information, 0, "Meters display loading took {0} seconds.", (Stopwatch.GetTimestamp() - startTimestamp) / Stopwatch.Frequency);
            // End main window creation/loading

            WindowCollectionAspectToken.JoinSymbol(80);
            ConfigOptionsAspectToken.ReduceSelection = false;

            BuilderInfoAspectToken.PublishClient();

            // A full collection is followed by waiting for finalizers, and then a second
            // collection reclaims the objects those finalizers released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // The L suffix makes each product a long. For example, 200L * 1024 * 1024 is
            // 209,715,200 bytes.
            new DomainFactory(200L * 1024 * 1024, 150L * 1024 * 1024, 100L * 1024 * 1024);
            new FileManager(80);

            WindowCollectionAspectToken.JoinSymbol(100);
        }

        void OnSuspending()
        {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "Suspending...");
        }

        void OnResuming()
        {
            // On a console, ShowComponent runs before the resume is logged.
            if (ProcessUtil.IsOnAConsole)
                Singleton<PRIRORA.Severity.ViewStreamAspectToken>.Instance.ShowComponent();

            s_trace.TraceEvent(TraceEventType.Critical, 0, "Resuming...");
        }

        void MakeInitialAssignments(object sender, EventArgs e)
        {
            // A local copy is taken so the null check and the call see the same delegate. A
            // subscriber that removes itself during the call does not change the list being
            // invoked.
            ServerSerializer onMakeInitialAssignments = OnMakeInitialAssignments;
            if (onMakeInitialAssignments != null)
                onMakeInitialAssignments();

            // Detaching here means the delegate is raised only once for the window.
            s_mainWindow.ContentRendered -= MakeInitialAssignments;
        }

        /// <summary>
        /// ex is null when the thrown object is not an Exception. If logging or CloseEmulator
        /// throws, it is rethrown only when unhandled exceptions are meant to end the process.
        /// Otherwise it is swallowed and Environment.Exit(1) ends the process with code 1.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = e.ExceptionObject as Exception;
                s_trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", ex);
                // CloseEmulator is only called for an OutOfMemoryException, under SSS, while no
                // shutdown is in progress.
                if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown && ex is OutOfMemoryException)
                    WindowCollectionAspectToken.SaveContext.CloseEmulator(ex);
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }

            if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
                Environment.Exit(1);
        }

        void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                s_trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled dispatcher exception: {0}", e.Exception);
                if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown && e.Exception is OutOfMemoryException)
                    WindowCollectionAspectToken.SaveContext.CloseEmulator(e.Exception);
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }

            // Marking the exception handled keeps the dispatcher running, which happens only when
            // unhandled exceptions are not meant to terminate the process.
            e.Handled = !ProcessUtil.UnhandledExceptionsTerminateProcess;
        }

        /// <summary>
        /// Flatten unwraps nested AggregateExceptions, so an OutOfMemoryException several levels
        /// deep is still found. The whole aggregate is passed to CloseEmulator once for each one
        /// found.
        /// </summary>
        static void CurrentDomain_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                s_trace.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
                if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown && e.Exception != null && e.Exception.InnerExceptions.Count > 0)
                {
                    foreach (Exception ex in e.Exception.Flatten().InnerExceptions)
                        if (ex is OutOfMemoryException)
                            WindowCollectionAspectToken.SaveContext.CloseEmulator(e.Exception);
                }
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }

            // SetObserved stops the runtime from escalating the task's exception.
            if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
                e.SetObserved();
        }

        /// <summary>
        /// Runs on the background thread; the thread ends when SelectMethod returns.
        /// </summary>
        void RunCommandInterpreter()
        {
            CommandTableAspectToken.ExitXmlFile();
            Singleton<DatabaseScope>.Instance.SelectMethod();
        }
    }
}

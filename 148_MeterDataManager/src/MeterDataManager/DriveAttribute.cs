/*
 * Entry point for the meter data forwarding process. Main fixes the main thread's culture, hooks
 * the DatabaseStack events, sets up telnet and severity tracing, installs process-wide exception
 * handlers and, when started by the start sequencer, registers OnCloseRequest with it. It then
 * starts the command interpreter thread and builds the UDP receiver and forwarder (TextFileList)
 * with its destination-feed assigner (VectorTable). Main blocks on closeEvent until OnCloseRequest
 * sets it. The static trace must be assigned before any handler that logs through it runs.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using PRIRORA.CmdInterp;

using PRIRORA.EmbeddedUtils;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;

using PRIRORA.SystemStartSequencerClientLib;


namespace MeterDataManager
{
    class DriveAttribute
    {
        private static SeverityTraceSource trace;

        /// <summary>
        /// Starts unsignalled, so WaitOne in Main blocks until OnCloseRequest calls Set.
        /// </summary>
        private static readonly AutoResetEvent closeEvent = new AutoResetEvent(false);
        private static void OnCloseRequest()
        {
            trace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
            ProcessUtil.AttachFile();
            closeEvent.Set();
        }

        private static void Main(string[] args)
        {
            // Setting CurrentCulture affects only this thread; threads started later keep their
            // own default culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            Singleton<DatabaseStack>.Instance.ReduceGroup();
            Singleton<DatabaseStack>.Instance.lockPosition += OnResuming;
            Singleton<DatabaseStack>.Instance.fontHeader += OnSuspending;

            TelnetAndSeverityInit.InitTelnetAndSeverity("MeterDataManager", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2327, true);
            trace = new SeverityTraceSource("MeterDataManager.DriveAttribute", true);

            trace.ReduceSelection(false);

            // Both exception handlers log through trace, so they are registered only after trace
            // is created.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            if (ProcessUtil.IsStartedUsingSSS)
            {
                // OnCloseRequest is only registered here, so when the process is not started by
                // the sequencer nothing in this class sets closeEvent and Main keeps waiting.
                WindowCollectionAspectToken.SaveContext.ResolveFile("EvteZo.MeterDataManager", false, OnCloseRequest, null);
            }

            WindowCollectionAspectToken.JoinSymbol(10);

            // As a background thread it does not keep the process alive once Main returns.
            Thread commandInterp = new Thread(RunCommandInterpreter) { Name = "Command Interpreter", IsBackground = true };
            CommandTableAspectToken.ExitXmlFile(commandInterp);
            commandInterp.Start();

            CommandTableAspectToken.ExitXmlFile();
            Thread.CurrentThread.Name = "Main";

            Diagnostics.XmlFileProvider.SortPlugin();

            // The TextFileList constructor binds the receive socket and starts its receive thread,
            // so forwarding begins here; VectorTable is handed it so feed updates can replace its
            // address list.
            TextFileList textFileList = new TextFileList();
            new VectorTable(textFileList);

            new Diagnostics.DomainFactory(104857600L, 52428800L, 41943040L);
            new Diagnostics.FileManager(80);

            WindowCollectionAspectToken.JoinSymbol(100);

            // The main thread parks here for the life of the process.
            closeEvent.WaitOne();

            trace.PublishClient();
        }

        private static void RunCommandInterpreter()
        {
            CommandTableAspectToken.ExitXmlFile();
            // Runs on the command interpreter thread, not on Main.
            Singleton<DatabaseScope>.Instance.SelectMethod(null);
        }

        private static void OnSuspending()
        {
            trace.TraceEvent(TraceEventType.Critical, 0, "Suspending...");
        }

        private static void OnResuming()
        {
            // ShowComponent is called before the resume is logged.
            Singleton<PRIRORA.Severity.ViewStreamAspectToken>.Instance.ShowComponent();
            trace.TraceEvent(TraceEventType.Critical, 0, "Resuming...");
        }

        /// <summary>
        /// Logs the unhandled exception and, if it is an OutOfMemoryException, hands it to the start sequencer.
        /// Exits the process unless ProcessUtil.UnhandledExceptionsTerminateProcess is set.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject need not be an Exception; then ex is null and the trace line
                // formats it as empty.
                Exception ex = e.ExceptionObject as Exception;
                trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", ex);
                // Only an OutOfMemoryException is passed to CloseEmulator, and not while the
                // application is already shutting down.
                if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown && ex is OutOfMemoryException)
                    WindowCollectionAspectToken.SaveContext.CloseEmulator(ex);
            }
            catch (Exception)
            {
                // If logging or CloseEmulator throws and the flag is set, the failure propagates;
                // otherwise it is swallowed and the exit below still runs.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;     // Never mind what happens in logging and termination trying to handle an unhandled exception
            }
            // Exit code 1 marks termination by an unhandled exception.
            if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
                Environment.Exit(1); // Indicate that we failowed: unhandled exception.
        }

        /// <summary>
        /// Logs the unobserved task exception and, if it contains an OutOfMemoryException, hands it to the start sequencer.
        /// Marks the exception observed unless ProcessUtil.UnhandledExceptionsTerminateProcess is set.
        /// </summary>
        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
                if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown && e.Exception != null && e.Exception.InnerExceptions.Count > 0)
                {
                    // Flatten unwraps nested AggregateExceptions so an OutOfMemoryException at any
                    // depth is found; CloseEmulator gets the whole aggregate, once for each such
                    // exception found.
                    foreach (Exception ex in e.Exception.Flatten().InnerExceptions)
                    {
                        if (ex is OutOfMemoryException)
                            WindowCollectionAspectToken.SaveContext.CloseEmulator(e.Exception);
                    }
                }
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;     // Never mind what happens in logging and termination trying to handle an unhandled exception
            }
            // Marking it observed keeps the runtime from escalating the exception under the
            // unobserved-task policy.
            if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
                e.SetObserved();
        }
    }
}

/*
 * Process entry point. It sets up culture, configuration, logging and the lifetime and exception
 * handlers, and registers with the start sequencer when started by it. It then starts the command
 * interpreter thread and builds the forwarder and its assigner. After that, the main thread blocks
 * until a close request signals closeEvent. The static handlers log through trace and report
 * out-of-memory failures to the sequencer.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.Diagnostics;
using PRIRORA.EmbeddedUtils;
using PRIRORA.MeterDataManager;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    internal class NodeQueue
    {
        private static SeverityTraceSource trace;
        /// <summary>
        /// Main returns only after this is set, and only OnCloseRequest sets it. OnCloseRequest is
        /// registered only when the process is started by the sequencer.
        /// </summary>
        private static readonly AutoResetEvent closeEvent = new AutoResetEvent(false);

        private static void OnCloseRequest()
        {
            trace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
            LifetimeManagement.InformShuttingDown(ShutdownSource.SystemStartSequencer);
            closeEvent.Set();
        }

        private static void Main(string[] args)
        {
            // CurrentCulture is per thread, so this fixes formatting for the main thread only.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            LifetimeManagement.InformBeginInit();
            Singleton<EmbeddedConfig>.Instance.Init();
            LifetimeManagement.OnResume += OnResume;
            LifetimeManagement.OnSuspend += OnSuspend;
            // The log and settings folders depend on this machine's platform, which no caller sets.
            ProcessUtil.InitFromProductHardwarePlatform(Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform.ToString());
            TelnetAndSeverityInit.InitTelnetAndSeverity("MeterDataManager", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2327, true);
            // trace is assigned here, after the telnet and severity setup has run.
            trace = new SeverityTraceSource("MeterDataManager.NodeQueue", true);
            trace.Begin();
            // These handlers are attached after trace exists, so they can log through it.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                // Registers OnCloseRequest as the close callback. Without this registration
                // closeEvent is never set and Main waits forever.
                SystemStartSequencerClient.Instance.Load("CLive.MeterDataManager", false, OnCloseRequest, null);
            }
            // Start progress is reported as 10 here and as 100 once construction is finished.
            SystemStartSequencerClient.SendStartProgressIfStartedBySss(10);
            Thread thread = new Thread(CommandInterpreterThread)
                                {Name = "Command Interpreter", IsBackground = true};
            ThreadManager.Add(thread);
            thread.Start();
            ThreadManager.Add();
            Thread.CurrentThread.Name = "Main";
            ListThreads.AddCommands();
            MeterDataForwarder forwarder = new MeterDataForwarder();
            // ReSharper disable ObjectCreationAsStatement
            new MeterDataManagerAssigner(forwarder);
            // The listeners that the forwarder made before the assigner existed join it now.
            LifetimeManagement.InformEndInit();
            new GarbageTest(104857600L, 52428800L, 41943040L);
            new ThreadTest(80);
            // ReSharper restore ObjectCreationAsStatement
            SystemStartSequencerClient.SendStartProgressIfStartedBySss(100);
            // Blocks the main thread for the life of the process.
            closeEvent.WaitOne();
            trace.End();
        }

        private static void CommandInterpreterThread()
        {
            ThreadManager.Add();
            Singleton<PRIRORA.CmdInterp.Interp>.Instance.CmdInterpLoop();
        }

        private static void OnSuspend(object sender, EventArgs e)
        {
            trace.TraceEvent(TraceEventType.Critical, 0, "Suspending...");
        }

        private static void OnResume(object sender, EventArgs e)
        {
            // The log is reset before the first message after a resume.
            Singleton<SeveritySetter>.Instance.ResetLog();
            trace.TraceEvent(TraceEventType.Critical, 0, "Resuming...");
        }

        /// <summary>
        /// Logs the exception. When the process was started by the sequencer, is not already
        /// shutting down and the failure is an OutOfMemoryException, the error is also flagged to
        /// the sequencer. If logging itself fails, the exception is rethrown only when that setting
        /// terminates the process.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // Using as gives null when a non-Exception object was thrown. The log then shows
                // it empty and the out-of-memory check fails.
                Exception exceptionObject = e.ExceptionObject as Exception;
                trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", exceptionObject);
                if (SystemStartSequencerClient.IsStartedUsingSss && 
                    !ProcessUtil.ApplicationIsShuttingDown &&
                    exceptionObject is OutOfMemoryException)
                {
                SystemStartSequencerClient.Instance.FlagError(exceptionObject);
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
                //We need to explicitly Exit this thread, otherwise it will hang since
                //there are other foreground Threads running around which prevent the native process from exiting.
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Logs and inspects the aggregate exception. Flatten lifts the exceptions out of nested
        /// aggregates. FlagError gets the whole aggregate once per out-of-memory inner exception,
        /// so two such inner exceptions flag it twice.
        /// </summary>
        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
                if (SystemStartSequencerClient.IsStartedUsingSss &&
                    !ProcessUtil.ApplicationIsShuttingDown && 
                    ((e.Exception!=null)&&e.Exception.InnerExceptions.Count>0))
                {
                    foreach (Exception exception in e.Exception.Flatten().InnerExceptions)
                    {
                        if (exception is OutOfMemoryException)
                        {
                            SystemStartSequencerClient.Instance.FlagError(e.Exception);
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
                // Marking the exception observed stops the runtime from escalating it under an
                // unobserved-exception policy that would end the process.
                e.SetObserved();
            }
        }
    }
}

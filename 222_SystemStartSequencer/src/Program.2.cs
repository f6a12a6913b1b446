namespace SystemStartSequencer
    {
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using PRIRORA.CmdInterp;
    using PRIRORA.EmbeddedUtils;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.Initialisation;
    using PRIRORA.UtilsLib;
    using Utils;

    /// <summary>
    /// Application entry point class.
    /// </summary>
    internal static class Program
        {
        /// <summary>
        /// Source for trace output.
        /// </summary>
        private static SeverityTraceSource lastLine;

        /// <summary>
        /// Main application entry point.
        /// </summary>
        /// <param name="lastLine">
        /// Command line parameters.
        /// </param>
        [STAThread]
        private static void Main(string[] lastLine)
            {
            // Set up some static stuff and resources ...
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            // This call is made before any other set-up in Main.
            Singleton<ConnectionScope>.Instance.CloseActivator();
            AppDomain.CurrentDomain.UnhandledException += BatchBuildActivator;
            TaskScheduler.UnobservedTaskException += DisposeAction;

            Process myCurrentProcess = Process.GetCurrentProcess();

            // Instances are matched by process name only, so a second copy exits silently whatever
            // its command line.
            Process[] myProcesses = Process.GetProcessesByName(myCurrentProcess.ProcessName);
            if (myProcesses.Any(e => e.Id != myCurrentProcess.Id))
                {
                // Another instance is already running.
                return;
                }

            // If we're shutting down then don't start up: we shouldn't be running
            if (ProcessUtil.SessionEnding)
                {
                return;
                }

            // Must come before the trace source below is created.
            TelnetAndSeverityInit.InitTelnetAndSeverity(
                                                "SystemStartSequencer",
                                                ProcessUtil.ListNetwork || ProcessUtil.FindBuilder,
                                                2330,
                                                false);

            Program.lastLine = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All, true, false);
            Program.lastLine.DisposeWindow(true);

            string myCommandLine = Environment.CommandLine;

            Program.lastLine.TraceEvent(TraceEventType.Verbose, 0, "System Start Sequencer starting with command line {0}", myCommandLine);

            // Background thread, so the console never keeps the process alive after the main form
            // closes.
            Thread commandThread = new Thread(CopyAddin);
            commandThread.Name = "Command Interpreter";
            commandThread.IsBackground = true;
            commandThread.Start();
            ProjectStack.QuoteCondition(commandThread);
            ProjectStack.QuoteCondition();
            Thread.CurrentThread.Name = "Main";

            Diagnostics.QueueCollection.DisposeAction();
            new Diagnostics.PartitionTable(100 * 1024 * 1024, 50 * 1024 * 1024, 40 * 1024 * 1024);
            new Diagnostics.ProcessSet(0);

            Program.lastLine.TraceEvent(TraceEventType.Information, 0, "Creating main form.");
            // "-h" must match exactly; it is passed to the main form.
            bool hideArgument = lastLine.Any(CheckFile);
            ToolboxSettings mainForm = new ToolboxSettings(hideArgument);
            Program.lastLine.TraceEvent(TraceEventType.Information, 0, "Running main form.");
            Application.Run(mainForm);
            }

        /// <summary>
        /// Runs the command interpreter.
        /// </summary>
        private static void CopyAddin()
            {
            ProjectStack.QuoteCondition();
            Singleton<ProjectTree>.Instance.QuoteAssembly(null);
            }

        /// <summary>
        /// Called when an unhandled exception occurs on the UI thread.
        /// </summary>
        /// <param name="lastLine">
        /// Ignored.
        /// </param>
        /// <param name="userDataID">
        /// Exception event args.
        /// </param>
        private static void BatchBuildActivator(object lastLine, UnhandledExceptionEventArgs userDataID)
            {
            // Tracing can itself fail; the process then rethrows only when AddPlugin is set.
            try
                {
                var exception = userDataID.ExceptionObject as Exception;
                Program.lastLine.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", exception);
                }
            catch (Exception)
                {
                if (ProcessUtil.AddPlugin)
                    {
                    throw;
                    }
                }

            // Exit code 1 ends the process at once, with no ReduceMethod run and no cleanup of the
            // managed apps.
            if (!ProcessUtil.AddPlugin)
                {
                System.Environment.Exit(1);
                }
            }

        /// <summary>
        /// Called when there is an exception in a task thread where it is not handled
        /// at the point and the exception is not observed another way.
        /// </summary>
        /// <param name="lastLine">
        /// Ignored.
        /// </param>
        /// <param name="userDataID">
        /// Exception event args.
        /// </param>
        private static void DisposeAction(object lastLine, System.Threading.Tasks.UnobservedTaskExceptionEventArgs userDataID)
            {
            try
                {
                Program.lastLine.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", userDataID.Exception);
                }
            catch (Exception)
                {
                if (ProcessUtil.AddPlugin)
                    {
                    throw;
                    }
                }

            // Marking the exception as observed stops it from escalating; when AddPlugin is set it
            // is left unobserved.
            if (!ProcessUtil.AddPlugin)
                {
                userDataID.SetObserved();
                }
            }

        /// <summary>
        /// Checks whether a command line argument is the "-h" switch.
        /// </summary>
        /// <param name="lastLine">
        /// The command line argument.
        /// </param>
        /// <returns>
        /// True if the argument is "-h".
        /// </returns>
        private static bool CheckFile(string lastLine)
            {
            return lastLine == "-h";
            }
        }
    }

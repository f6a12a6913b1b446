/*
 * Provides the ConMon profiler console command, which prints the tardy work records kept by the
 * ConMon client's profiler through AssemblyOptions.PublishLine. TraceTardyClientWork is a second
 * route: it copies the records into a TardyWorkTracer and runs it on a thread-pool task. There, a
 * report built by AssemblyOptions.RebuildServer is written to the client's trace as a warning.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Threading.Tasks;

    using SolteRen.ConMon;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.DanteDotNet.Profiling;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    internal sealed class SymbolOptions : Command
    {
        public SymbolOptions() { }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    "PROFiler",
                    "Prints tardy ConMon client activity.",
                    this.PrintTardyWork);
            }
        }

        private void PrintTardyWork(UserArgumentValues arguments)
        {
            AssemblyOptions.PublishLine(DanteAPI.ConMonClient.Profiler.TardyWork);
        }

        private void TraceTardyClientWork()
        {
            TardyWorkTracer tracer = new TardyWorkTracer();
            var profiler = DanteAPI.ConMonClient.Profiler;
            // A missing profiler or an empty record array returns before any task starts, so
            // nothing is traced when there is no tardy work.
            if (profiler == null)
            {
                return;
            }

            tracer.Records = profiler.TardyWork;
            if (tracer.Records.Length == 0)
            {
                return;
            }

            Task.Run(tracer.Run);
        }

        /// <summary>
        /// Holds the records for the background run, and Records must be set before Run is called.
        /// </summary>
        private sealed class TardyWorkTracer
        {
            public TimedWorkRecord[] Records;

            public TardyWorkTracer() { }

            internal void Run()
            {
                try
                {
                    // The thread has a debug name for the length of the run, and the finally block
                    // clears it whether the report succeeds or fails.
                    ThreadManager.AddAndSetDebugName("DanteDotNet.Diagnostics.ConMon.ProfilerCommand.TraceTardyClientWork");
                    var report = AssemblyOptions.RebuildServer(this.Records);

                    DanteAPI.ConMonClient.Trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Warning,
                        0,
                        "{0} has {1} records of tardy work:\n{2}",
                        DanteAPI.ConMonClient.Name,
                        this.Records.Length,
                        report);
                }
                catch (Exception ex)
                {
                    DanteAPI.ConMonClient.Trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "TraceTardyClientWork: Exception: {0}",
                        ex);

                    // Every exception is traced as an error. It is rethrown out of the task only
                    // when ProcessUtil.UnhandledExceptionsTerminateProcess is set; otherwise it
                    // stops here.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }
    }
}

/*
 * Exposes tardy ConMon client work in two ways: a PROFiler command that hands the profiler's tardy
 * work records to AssemblyToken.PublishAssistant, and an automatic trace written whenever the
 * client's state changes. The automatic path subscribes to StateChanged once the base reports a
 * client available. On each change it snapshots the records into a TardyWorkTrace and runs it on
 * the thread pool, which logs a warning with the client name, the record count and the report.
 */
using System;
using System.Threading.Tasks;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.UtilsLib;
using Client = PRIRORA.DanteDotNet.ConMon.Client;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ProfilerCommand : Command
    {
        public ProfilerCommand()
        {
        }

        public override CmdBase Cmd => new Cmd("PROFiler", "Prints tardy ConMon client activity.", PrintTardyWork);

        private void PrintTardyWork(UserArgumentValues args)
        {
            AssemblyToken.PublishAssistant(Client.Profiler.TardyWork);
        }

        protected override void HandleClientAvailable()
        {
            base.HandleClientAvailable();
            // Runs the base handling first, then hooks state changes; each call to this method
            // adds another StateChanged subscription.
            Client.StateChanged += OnClientStateChanged;
        }

        /// <summary>
        /// Does nothing when the client has no profiler or no tardy records, so quiet state changes
        /// start no background work.
        /// </summary>
        private void TraceTardyClientWork()
        {
            var tardyWorkTrace = new TardyWorkTrace();
            tardyWorkTrace.command = this;
            Profiler profiler = Client.Profiler;
            if (profiler == null)
            {
                return;
            }
            tardyWorkTrace.records = profiler.TardyWork;
            if (tardyWorkTrace.records.Length == 0)
            {
                return;
            }
            Task.Run(tardyWorkTrace.Run);
        }

        private void OnClientStateChanged(object sender, EventArgs e)
        {
            TraceTardyClientWork();
        }

        private sealed class TardyWorkTrace
        {
            public TimedWorkRecord[] records;
            public ProfilerCommand command;

            public TardyWorkTrace()
            {
            }

            /// <summary>
            /// Tags the worker thread with a debug name for the run and clears it in finally. A
            /// failure is traced as an error and rethrown only when
            /// ProcessUtil.UnhandledExceptionsTerminateProcess is set.
            /// </summary>
            public void Run()
            {
                try
                {
                    ThreadManager.AddAndSetDebugName(
                        "DanteDotNet.Diagnostics.ConMon.ProfilerCommand.TraceTardyClientWork");
                    var report = AssemblyToken.DeleteStore(records);
                    command.Client.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                        "{0} has {1} records of tardy work:\n{2}", (object) command.Client.Name,
                        (object) records.Length,
                        (object) report);
                }
                catch (Exception ex)
                {
                    command.Client.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "TraceTardyClientWork: Exception: {0}", (object) ex);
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

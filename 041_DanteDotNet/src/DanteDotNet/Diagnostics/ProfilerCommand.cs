/*
 * Registers a PROFiler command whose handler passes the TardyWork records of the ConMon client's
 * profiler to DialogToken.AddCommand. TraceTardyClientWork reads the same records and, when any
 * exist, formats them on a background task. It then writes them to Client.Trace as one warning
 * that names the client and gives the record count.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.UtilsLib;

using SolteRen.ConMon;

using Debug = System.Diagnostics.Debug;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    internal sealed class ProfilerCommand :
        Command
    {
        public ProfilerCommand()
        { }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    "PROFiler",
                    "Prints tardy ConMon client activity.",
                    PrintTardyWork);
            }
        }

        private void PrintTardyWork(UserArgumentValues args)
        {
            // The user arguments are not read; the command declares none.
            DialogToken.AddCommand(
                DanteAPI.ConMonClient.Profiler.TardyWork);
        }

        private
        void
        TraceTardyClientWork()
        {
            var profiler = DanteAPI.ConMonClient.Profiler;
            // Returns without starting a task when there is no profiler or when it has no tardy
            // records, so nothing is traced.
            if (profiler == null)
            {
                return;
            }
            // The task uses this captured array for both the formatted text and the count, so the
            // two agree within one warning.
            var tardyWork = profiler.TardyWork;
            if (tardyWork.Length == 0)
            {
                return;
            }
            Task.Run(() =>
                     {
                         try
                         {
                             // Names the pool thread for debugging while the work runs. The
                             // finally block clears the name even when formatting or tracing
                             // throws.
                             ThreadManager.AddAndSetDebugName(
                                 "DanteDotNet.Diagnostics.ConMon." +
                                 "ProfilerCommand.TraceTardyClientWork");
                             string timedWork =
                                 DialogToken.CheckComponent(tardyWork);
                             Client.Trace.TraceEvent(
                                 TraceEventType.Warning,
                                 0,
                                 "{0} has {1} records of tardy work:\n{2}",
                                 DanteAPI.ConMonClient.Name,
                                 tardyWork.Length,
                                 timedWork);
                         }
                         catch (Exception ex)
                         {
                             Client.Trace.TraceEvent(
                                 TraceEventType.Error,
                                 0,
                                 "TraceTardyClientWork: Exception: {0}",
                                 ex);
                             // Every error is traced. It is rethrown, which faults the task, only
                             // when ProcessUtil says unhandled exceptions should end the process.
                             if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                             {
                                 throw;
                             }
                         }
                         finally
                         {
                             ThreadManager.ClearDebugName();
                         }
                     });
        }
    }
}

/*
 * Provides the PROFiler command and a helper for tardy ConMon client work. The command handler
 * reads the tardy work records from DanteAPI.ConMonClient.Profiler and passes them to
 * VectorToken.ReplaceDomain. TraceTardyClientWork formats those records with
 * VectorToken.ConnectToolbox on a background task and writes the result as a warning to the
 * client's trace source.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using SolteRen;

using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.DanteDotNet.Profiling;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ProfilerCommand : Command
    {
        public ProfilerCommand()
        {
        }

        public override CmdBase Cmd =>
            new Cmd("PROFiler", "Prints tardy ConMon client activity.",
                    HandleCommand);

        private void HandleCommand(UserArgumentValues values) =>
            VectorToken.ReplaceDomain(DanteAPI.ConMonClient.Profiler.TardyWork);

        private void TraceTardyClientWork()
        {
            var profiler = DanteAPI.ConMonClient.Profiler;

            // Nothing is traced when there is no profiler or when the profiler has no tardy
            // records.
            if (profiler == null)
                return;

            TimedWorkRecord[] records = profiler.TardyWork;

            if (records.Length == 0)
                return;

            // The report is built and traced off the caller's thread, and it covers the records
            // array captured here.
            Task.Run(() =>
                     {
                         try
                         {
                             // The thread is named for debugging while the work runs; the finally
                             // block clears the name even if tracing fails.
                             ThreadManager.AddAndSetDebugName(
                                         "DanteDotNet.Diagnostics.ConMon.ProfilerCommand.TraceTardyClientWork");
                             string report =
                                 VectorToken.ConnectToolbox(records);
                             DanteAPI.ConMonClient.Trace.TraceEvent(TraceEventType.Warning, 0,
                                                                    "{0} has {1} records of tardy work:\n{2}",
                                                                    DanteAPI.ConMonClient.Name, records.Length,
                                                                    report);
                         }
                         catch (Exception ex)
                         {
                             DanteAPI.ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0,
                                                                    "TraceTardyClientWork: Exception: {0}", ex);
                             // After the error is logged, the exception is rethrown only when the
                             // process is set to terminate on unhandled exceptions. Otherwise it
                             // is swallowed.
                             if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                 throw;
                         }
                         finally
                         {
                             ThreadManager.ClearDebugName();
                         }
                     });
        }
    }
}

/*
 * Provides a PROFiler command and traces tardy ConMon client work automatically. Once a client is
 * available the command listens to its StateChanged event. Each change reads the profiler's
 * tardy-work records and, if there are any, builds and logs a warning report on a thread-pool
 * task, so the code raising the event does not wait for the report.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Threading.Tasks;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.DanteDotNet.Profiling;
    using PRIRORA.UtilsLib;

    sealed class ProfilerCommand : Command
    {
        public ProfilerCommand()
        {
        }

        public override CmdBase Cmd => new Cmd("PROFiler", "Prints tardy ConMon client activity.", this.HandleCommand);

        protected override void HandleClientAvailable()
        {
            base.HandleClientAvailable();
            // The handler is attached only here, so state changes are not traced before a client
            // becomes available.
            Client.StateChanged += this.HandleStateChanged;
        }

        private void HandleStateChanged(object sender, EventArgs e)
        {
            this.TraceTardyClientWork();
        }

        private void HandleCommand(UserArgumentValues args)
        {
            DriveContext.ClearServer(Client.Profiler.TardyWork);
        }

        private void TraceTardyClientWork()
        {
            var profiler = Client.Profiler;
            // A missing profiler or an empty record array means nothing is reported and no task is
            // started.
            if (profiler == null)
            {
                return;
            }

            // The array is read once here and captured by the task, so the logged count and the
            // report describe the same records.
            var tardyWork = profiler.TardyWork;
            if (tardyWork.Length == 0)
            {
                return;
            }

            Task.Run(
                delegate
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("DanteDotNet.Diagnostics.ConMon.ProfilerCommand.TraceTardyClientWork");

                        var report = DriveContext.AttachConnection(tardyWork);

                        Client.Trace.TraceEvent(
                            System.Diagnostics.TraceEventType.Warning,
                            0,
                            "{0} has {1} records of tardy work:\n{2}",
                            Client.Name,
                            tardyWork.Length,
                            report);
                    }
                    catch (Exception ex)
                    {
                        Client.Trace.TraceEvent(
                            System.Diagnostics.TraceEventType.Error,
                            0,
                            "TraceTardyClientWork: Exception: {0}",
                            ex);

                        // Otherwise the exception is logged and dropped; in both cases the finally
                        // block still clears the thread's debug name.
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

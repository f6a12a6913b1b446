/*
 * Provides the PROFiler command and, once the client is ready, traces tardy client work on every
 * client state change. Each state change reads the profiler's TardyWork records. When there are
 * any, a background task formats them and logs them as a warning through the client's own trace
 * source, so the event handler returns without waiting for the formatting.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics {
    [Export(typeof (Command))]
    sealed internal class ProfilerCommand: Command {
        public override CmdBase Cmd {
            get { return new Cmd("PROFiler", "Prints tardy ConMon client activity.", PrintTardyWork); }
        }

        private void PrintTardyWork(UserArgumentValues args)
        {
            StreamQueue.DisconnectNetwork(Client.Profiler.TardyWork);
        }

        /// <summary>
        /// The base handler runs first, and the StateChanged subscription starts only after it, so
        /// no tardy-work tracing happens before the client is ready.
        /// </summary>
        protected override void HandleClientReady() {
            base.HandleClientReady();

            Client.StateChanged += HandleClientStateChanged;
        }

        /// <summary>
        /// Returns without starting a task when there is no profiler or no records. The array read
        /// here is the one the task formats, so the count in the message matches the formatted
        /// text.
        /// </summary>
        private void TraceTardyClientWork() {
            var tracer = new TardyWorkTracer();
            tracer.Owner = this;

            Profiler profiler = Client.Profiler;
            if (profiler == null) return;

            tracer.Records = profiler.TardyWork;
            if (tracer.Records.Length == 0) return;

            Task.Run(tracer.Run);
        }

        private void HandleClientStateChanged(object sender, EventArgs e) {
            TraceTardyClientWork();
        }

        private sealed class TardyWorkTracer {
            public TimedWorkRecord[] Records;
            public ProfilerCommand Owner;

            /// <summary>
            /// Failures are logged at Error level on the client's trace and rethrown only when
            /// ProcessUtil is set to let unhandled exceptions end the process. The debug name is
            /// cleared either way.
            /// </summary>
            internal void Run() {
                try {
                    ThreadManager.AddAndSetDebugName("DanteDotNet.Diagnostics.ConMon.ProfilerCommand.TraceTardyClientWork");

                    String text = StreamQueue.ReplaceControl(Records);
                    ((SolteRen.ConMon.Client) Owner.Client)
                        .Trace.TraceEvent(
                                          System.Diagnostics.TraceEventType.Warning,
                                          0,
                                          "{0} has {1} records of tardy work:\n{2}",
                                          ((SolteRen.ConMon.Client) Owner.Client).Name,
                                          Records.Length,
                                          text);
                }
                catch (Exception ex) {
                    ((SolteRen.ConMon.Client) Owner.Client)
                        .Trace.TraceEvent(
                                          System.Diagnostics.TraceEventType.Error,
                                          0,
                                          "TraceTardyClientWork: Exception: {0}",
                                          ex);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw; 
                }
                finally {
                    ThreadManager.ClearDebugName();
                }
            }
        }
    }
}

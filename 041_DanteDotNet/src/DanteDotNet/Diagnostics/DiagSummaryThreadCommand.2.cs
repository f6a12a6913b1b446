/*
 * Starts or stops the ConMon client's diagnostic summary thread from the console, depending on an
 * optional shouldRun flag.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class DiagSummaryThreadCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        public DiagSummaryThreadCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("DiagSummaryThread", "Start and Stop Diagnostic Summary Thread.", RunDiagSummaryThread,
                    new OptionalArgument("shouldRun", "(True|False) Whether to run the thread."));
            }
        }

        private void RunDiagSummaryThread(UserArgumentValues args)
        {
            // With no argument, the command starts the thread, the same as passing True.
            if (!args.ArgumentIsPresent("shouldRun"))
            {
                DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
                return;
            }

            // The flag's value chooses between the start and stop calls below; a false flag is the
            // only way to reach StopDiagnosticSummaryThread.
            args.GetBoolValueForArgument("shouldRun", out bool shouldRun);
            if (shouldRun)
            {
                DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
            }
            else
            {
                DanteAPI.ConMonClient.StopDiagnosticSummaryThread();
            }
        }
    }
}

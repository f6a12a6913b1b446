/*
 * Adds a DiagSummaryThread console command that starts or stops the ConMon client's diagnostic
 * summary thread through static Client calls, chosen by an optional boolean argument.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

using Client = PRIRORA.DanteDotNet.ConMon.Client;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class DiagSummaryThreadCommand : Command
    {
        public DiagSummaryThreadCommand()
        {
        }

        public override CmdBase Cmd => new Cmd("DiagSummaryThread", "Start and Stop Diagnostic Summary Thread.", SetDiagnosticSummaryThread, new OptionalArgument("shouldRun", "(True|False) Whether to run the thread."));

        /// <summary>
        /// With shouldRun absent the thread is started, the same as shouldRun True; only an
        /// explicit False stops it.
        /// </summary>
        private void SetDiagnosticSummaryThread(UserArgumentValues args)
        {
            if (!args.ArgumentIsPresent("shouldRun"))
            {
                Client.StartDiagnosticSummaryThread();
                return;
            }

            bool shouldRun;
            args.GetBoolValueForArgment("shouldRun", out shouldRun);
            if (shouldRun)
            {
                Client.StartDiagnosticSummaryThread();
            }
            else
            {
                Client.StopDiagnosticSummaryThread();
            }
        }
    }
}

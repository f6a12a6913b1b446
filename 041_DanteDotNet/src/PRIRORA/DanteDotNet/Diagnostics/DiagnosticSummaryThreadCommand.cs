/*
 * Provides the DiagSummaryThread ConMon command, which starts or stops the Client's diagnostic
 * summary thread according to an optional shouldRun argument.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ConMon.Command))]
    internal sealed class DiagnosticSummaryThreadCommand : ConMon.Command
    {
        public DiagnosticSummaryThreadCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    "DiagSummaryThread",
                    "Start and Stop Diagnostic Summary Thread.",
                    SetDiagnosticSummaryThread,
                    new OptionalArgument("shouldRun", "(True|False) Whether to run the thread."));
            }
        }

        private void SetDiagnosticSummaryThread(UserArgumentValues args)
        {
            // With no argument the command starts the thread, so DiagSummaryThread on its own
            // behaves like DiagSummaryThread True.
            if (!args.ArgumentIsPresent("shouldRun"))
            {
                Client.StartDiagnosticSummaryThread();
            }
            else
            {
                bool shouldRun;
                // Only the out value decides the branch: true starts the thread and false stops
                // it.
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
}

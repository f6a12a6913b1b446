/*
 * Starts or stops the ConMon client's diagnostic summary thread through the DiagSummaryThread
 * command, depending on an optional boolean argument.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class DiagSummaryThreadCommand : Command
    {
        public DiagSummaryThreadCommand()
        {
        }

        public override CmdBase Cmd =>
            new Cmd("DiagSummaryThread", "Start and Stop Diagnostic Summary Thread.",
                    HandleCommand,
                    new OptionalArgument("shouldRun", "(True|False) Whether to run the thread."));

        private void HandleCommand(UserArgumentValues values)
        {
            // Leaving out shouldRun behaves like shouldRun=True: the thread is started.
            if (!values.ArgumentIsPresent("shouldRun"))
            {
                DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
                return;
            }

            values.GetBoolValueForArgument("shouldRun", out bool shouldRun);

            // Only a false value stops the thread; true starts it.
            if (shouldRun)
                DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
            else
                DanteAPI.ConMonClient.StopDiagnosticSummaryThread();
        }
    }
}

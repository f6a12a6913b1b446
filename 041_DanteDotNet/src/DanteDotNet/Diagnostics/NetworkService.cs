/*
 * Provides a console command that starts or stops the diagnostic summary thread of
 * DanteAPI.ConMonClient, depending on the optional shouldRun argument.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    internal sealed class NetworkService : Command
    {
        public NetworkService() { }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    "DiagSummaryThread",
                    "Start and Stop Diagnostic Summary Thread.",
                    this.RunDiagnosticSummaryThread,
                    new OptionalArgument(
                        "shouldRun",
                        "(True|False) Whether to run the thread."));
            }
        }

        private void RunDiagnosticSummaryThread(UserArgumentValues arguments)
        {
            // Leaving out shouldRun is treated the same as True, and the thread is started.
            if (!arguments.ArgumentIsPresent("shouldRun"))
            {
                DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
                return;
            }

            // The value decides only when shouldRun is present: True starts the thread and False
            // stops it.
            arguments.GetBoolValueForArgument("shouldRun", out var shouldRun);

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

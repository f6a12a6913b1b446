/*
 * Offers a DiagSummaryThread command that starts or stops the client's diagnostic summary thread,
 * driven by a single optional true/false argument.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;

    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    sealed class DiagSummaryThreadCommand : Command
    {
        public DiagSummaryThreadCommand()
        {
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    "DiagSummaryThread",
                    "Start and Stop Diagnostic Summary Thread.",
                    this.SetSummaryThread,
                    new OptionalArgument("shouldRun", "(True|False) Whether to run the thread."));
            }
        }

        /// <summary>
        /// Starts or stops the diagnostic summary thread of the client.
        /// </summary>
        /// <param name="args">The args coming from the command interpreter.</param>
        void SetSummaryThread(UserArgumentValues args)
        {
            // With no argument the command starts the thread, so a bare DiagSummaryThread behaves
            // like DiagSummaryThread True.
            if (!args.ArgumentIsPresent("shouldRun"))
            {
                Client.StartDiagnosticSummaryThread();
                return;
            }

            bool enable;
            args.GetBoolValueForArgment("shouldRun", out enable);
            // Example: shouldRun False reaches StopDiagnosticSummaryThread, while a true value
            // takes the same path as giving no argument at all.
            if (enable)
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

/*
 * Defines the Summary browsing command, which prints a summary of browsing activity to the console
 * through a SummaryPrinter.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using Browsing = PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class CommandSummary : Browsing.Command
    {
        /// <summary>
        /// Created once in the constructor and reused by every execution of the command, so any
        /// state it holds persists between runs.
        /// </summary>
        private readonly SummaryPrinter summaryPrinter;

        internal CommandSummary()
        {
            this.summaryPrinter = new SummaryPrinter( );
            }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "Summary",
                    "Information about browsing activity.",
                    Execute
                    );
            }
        }

        private void Execute()
        {
            summaryPrinter.PrintSummaryToConsole();
        }
    }
}

/*
 * Defines the "Summary" command, which takes no arguments and reports browsing activity by
 * delegating all output to a SummaryPrinter.
 */
#region Using Directives

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
#endregion

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class SummaryCommand : Command
    {
        /// <summary>
        /// Created once in the constructor and reused on every Execute, so repeated runs share one
        /// printer instance.
        /// </summary>
        readonly SummaryPrinter summaryPrinter;
        internal SummaryCommand()
        {
            summaryPrinter = new SummaryPrinter();
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "Summary",
                    "Information about browsing activity.",
                    Execute);
            }
        }

        private void Execute()
        {
            summaryPrinter.PrintSummaryToConsole();
        }
    }
}

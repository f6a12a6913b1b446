/*
 * Implements the Summary command, which prints browsing activity to the console by delegating to a
 * SummaryPrinter.
 */
namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
    internal sealed class SummaryCommand : PRIRORA.DanteDotNet.Diagnostics.Browsing.Command
    {
        /// <summary>
        /// Created once in the constructor and reused for every run of the command.
        /// </summary>
        private readonly SummaryPrinter summaryPrinter;

        internal SummaryCommand()
        {
            summaryPrinter = new SummaryPrinter();
        }

        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd("Summary", "Information about browsing activity.", 
                    Summary);
            }
        }

        private void Summary()
        {
            summaryPrinter.PrintSummaryToConsole();
        }
    }
}

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Command to print summary of browsing activity
    /// </summary>
    internal sealed class SummaryCommand : Command
    {
        private readonly SummaryPrinter summaryPrinter;

        internal SummaryCommand()
        {
            // One printer is created per command and reused on every Summary call.
            this.summaryPrinter = new SummaryPrinter();
        }

        /// <summary>
        /// Command component of this class
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("Summary", "Information about browsing activity.",
                    PrintSummary);
            }
        }

        /// <summary>
        /// Once command has been triggered, asks
        /// <see cref="SummaryPrinter"/> to print summary
        /// </summary>
        private void PrintSummary()
        {
            this.summaryPrinter.PrintSummaryToConsole();
        }
    }
}

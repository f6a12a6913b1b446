using SolteRen;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using Browsing = PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command to print a summary of browsing activity.
    /// </summary>
    internal sealed class SummaryCommand : Browsing.Command
    {
        /// <summary>
        /// One printer is created per command instance and reused for every Summary call.
        /// </summary>
        private readonly Browsing.SummaryPrinter _summaryPrinter;

        internal SummaryCommand()
        {
            _summaryPrinter = new Browsing.SummaryPrinter();
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                // The command takes no arguments.
                return new Cmd("Summary",
                                       "Information about browsing activity.",
                                       PrintSummary);
            }
        }

        /// <summary>
        /// The Cmd callback
        /// </summary>
        private void PrintSummary()
        {
            // Prints straight to the console, not through Trace like the ConMon commands.
            _summaryPrinter.PrintSummaryToConsole();
        }
    }
}

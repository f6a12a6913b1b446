/*
 * Defines the Summary command, which prints browsing activity to the console through a single
 * SummaryPrinter. The printer is created together with the command instance and reused each time
 * that command runs.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.DanteDotNet.Diagnostics.Browsing;
    using PRIRORA.CmdInterp;

    /// <summary>
    /// A command to print information about browsing activity.
    /// </summary>
    internal sealed class SummaryCommand : Command
    {
        private readonly SummaryPrinter summaryPrinter;

        internal SummaryCommand()
        {
            summaryPrinter = new SummaryPrinter();
        }

        public override Cmd Cmd
        {
            get { return new Cmd("Summary", "Information about browsing activity.", ShowSummary); }
        }

        private void ShowSummary()
        {
            summaryPrinter.PrintSummaryToConsole();
        }
    }
}

/*
 * Prints a summary of browsing activity to the console by delegating to an imported
 * SummaryPrinter.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    sealed class SummaryCommand : Command
    {
        readonly SummaryPrinter summaryPrinter;

        /// <summary>
        /// The printer is supplied through the constructor, so the command cannot be created
        /// without it.
        /// </summary>
        [ImportingConstructor]
        SummaryCommand(SummaryPrinter summaryPrinter)
        {
            this.summaryPrinter = summaryPrinter;
        }

        #region ICommand
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                Cmd ret = new Cmd("Summary", "Information about browsing activity.",
                                  PrintSummary);
                return ret;
            }
        }
        #endregion

        private void PrintSummary()
        {
            summaryPrinter.PrintSummaryToConsole();
        }
    }
}

/*
 * Implements the Summary command, which forwards each invocation to one SummaryPrinter that prints
 * browsing activity to the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics {
	internal sealed class SummaryCommand : Command {
    public override Cmd Cmd => new Cmd("Summary", "Information about browsing activity.",
      PrintSummary);

    private void PrintSummary() {
      summaryPrinter.PrintSummaryToConsole();
    }

    internal SummaryCommand() {
      summaryPrinter = new SummaryPrinter();
    }

    /// <summary>
    /// Created once per command instance and reused on every invocation.
    /// </summary>
    readonly SummaryPrinter summaryPrinter;
  }
}

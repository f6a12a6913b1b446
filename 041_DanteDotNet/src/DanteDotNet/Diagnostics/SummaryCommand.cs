/*
 * Registers the Summary command, whose handler delegates to a SummaryPrinter that is created once
 * per command instance and reused on every invocation to write browsing activity to the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  internal sealed class SummaryCommand : Command
  {
    private readonly SummaryPrinter summaryPrinter;
    internal SummaryCommand()
    {
      summaryPrinter = new SummaryPrinter();
    }

    public override Cmd Cmd
    {
      get
      {
        return new Cmd("Summary", "Information about browsing activity.",
                       Execute);
      }
    }

    private void Execute()
    {
      summaryPrinter.PrintSummaryToConsole();
    }
  }
}

/*
 * Registers a DiagSummaryThread command whose optional true/false argument starts or stops the
 * diagnostic summary thread on the inherited Client, and omitting the argument starts it.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
// ReSharper disable EmptyConstructor

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon {

  /// <summary>A command to start the Diagnostic Summary Thread.</summary>
  [Export(typeof(Command))]
  sealed class DiagSummaryThreadCommand : Command {
    private const string ShouldRunArg = "shouldRun";

    /// <summary>Creates a <see cref="DiagSummaryThreadCommand"/> command.</summary>
    public DiagSummaryThreadCommand() {
    }

    /// <inheritdoc/>
    public override CmdBase Cmd => 
      new Cmd(
        "DiagSummaryThread",
        "Start and Stop Diagnostic Summary Thread.",
        SetThreadState,
        new OptionalArgument(
          "shouldRun", 
          "(True|False) Whether to run the thread."));

    private void SetThreadState(UserArgumentValues userArgs) {

      // No argument at all is handled the same as a true value, so a bare DiagSummaryThread starts
      // the thread.
      if (!userArgs.ArgumentIsPresent(ShouldRunArg)) {
        Client.StartDiagnosticSummaryThread();

        return;
      }

      userArgs.GetBoolValueForArgument(ShouldRunArg, out bool shouldRun);

      if (shouldRun) {
        Client.StartDiagnosticSummaryThread();
      }
      else {
        // Only an explicit false value reaches this branch and stops the thread.
        Client.StopDiagnosticSummaryThread();
      }
    }
  }
}

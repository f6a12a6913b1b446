/*
 * Registers a console command that starts or stops the client's diagnostic summary thread, taking
 * an optional True/False argument.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  internal sealed class ActivatorTable: Command
  {
    public ActivatorTable()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd("DiagSummaryThread", "Start and Stop Diagnostic Summary Thread.",
          RunSummaryThread, new OptionalArgument("shouldRun", "(True|False) Whether to run the thread."));
      }
    }

    void RunSummaryThread(UserArgumentValues args)
    {
      // With no argument the thread is started, so a bare command acts like passing True.
      if (!args.ArgumentIsPresent("shouldRun"))
      {
        Client.StartDiagnosticSummaryThread();
        return;
      }
      bool shouldRun;
      args.GetBoolValueForArgment("shouldRun", out shouldRun);
      if (shouldRun)
        Client.StartDiagnosticSummaryThread();
      else
        Client.StopDiagnosticSummaryThread();
    }
  }
}

using System;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  internal sealed class ProcessScope: Command
  {
    public ProcessScope()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd("MsgDelay", "Set Diagnostic Message Delay in MS.",
          SetMessageDelay);
      }
    }

    void SetMessageDelay()
    {
      // Reads the delay straight from the interpreter's remaining input instead of named
      // arguments.
      if(Singleton<Interp>.Instance.EndOfLine())
      {
        Console.WriteLine("Missing time in ms paramaeter");
        return;
      }
      int delayMs;
      Singleton<Interp>.Instance.GetInt(out delayMs);
      // The signed value is cast to unsigned, so a negative entry becomes a very large delay.
      Client.SetMessageThreadDiagnosticDelay((uint)delayMs);
    }
  }
}

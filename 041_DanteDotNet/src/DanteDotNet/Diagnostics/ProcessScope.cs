/*
 * Provides a console command that reads a delay in milliseconds from the interpreter's current
 * input line and passes it to the client as the message-thread diagnostic delay.
 */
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
      // When nothing is left on the line, the command prints a message and leaves the delay
      // unchanged.
      if(Singleton<Interp>.Instance.EndOfLine())
      {
        Console.WriteLine("Missing time in ms paramaeter");
        return;
      }
      int delayMs;
      Singleton<Interp>.Instance.GetInt(out delayMs);
      // A negative entry is refused, as the cast to unsigned would make it a very large delay.
      if(delayMs < 0)
      {
        Console.WriteLine("Time in ms must not be negative");
        return;
      }
      Client.SetMessageThreadDiagnosticDelay((uint)delayMs);
    }
  }
}

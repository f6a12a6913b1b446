/*
 * Collects every exported Command through MEF, builds each into one "PRIRORA" command level at
 * construction, and hands that level to the caller's tree in AddToLevel. It also subscribes to the
 * message handler's received-instruction event and traces the direction, channel type and content
 * of each instruction at information level.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.Severity;

namespace PRIRORA.WelveZo.Diagnostics
{
  [Export(typeof(ICommand))]
  internal class VendorCommands : ICommand
  {
    static readonly TraceSource trace = new SeverityTraceSource("WelveZo.Diagnostics");

    readonly CmdLevel commandLevel;

    [ImportingConstructor]
    public VendorCommands([ImportMany] IEnumerable<Command> commands)
    {
      MessageHandler.Instance.ReceivedInstruction += OnReceivedInstruction;
      commandLevel = new CmdLevel("PRIRORA", "PRIRORA vendor ConMon commands");
      foreach (Command command in commands)
      {
        // BuildCmd is read once per command here, so a command whose BuildCmd throws stops
        // construction.
        commandLevel.AddCmd(command.BuildCmd);
      }
    }

    void OnReceivedInstruction(object sender, InstructionEventArgs e)
    {
      trace.TraceEvent(TraceEventType.Information, 0, "PRIRORA Vendor message handler got {0} instruction on {1} channel: {2}", e.Direction, e.ChannelType, e.Instruction);
    }

    public void AddToLevel(CmdLevel level)
    {
      // Nests every vendor command under one "PRIRORA" level of the caller's tree.
      level.AddCmd(commandLevel);
    }
  }
}

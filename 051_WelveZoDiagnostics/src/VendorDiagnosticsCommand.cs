using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.Severity;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.WelveZo.Diagnostics
{
  /// <summary>
  /// Diagnostics command level that holds all PRIRORA vendor commands.
  /// </summary>
  [Export(typeof(ICommand))]
  internal class VendorDiagnosticsCommand :
    ICommand
  {
    private static readonly TraceSource trace =
      new SeverityTraceSource("WelveZo.Diagnostics");

    private readonly CmdLevel commandLevel;

    /// <summary>
    /// Adds the PRIRORA vendor command level to the given diagnostic level.
    /// </summary>
    /// <param name="level">Level to add the PRIRORA vendor command level to.</param>
    public void AddToLevel(CmdLevel level)
    {
      // Adds the same level object each time, so calling this for several parent levels shares one
      // set of commands.
      level.AddCmd(commandLevel);
    }

    [ImportingConstructor]
    public VendorDiagnosticsCommand([ImportMany] IEnumerable<Command> commands)
    {
      // The handler subscribes to a singleton and never unsubscribes, so it lives as long as the
      // message handler and each extra instance traces every instruction again.
      MessageHandler.Instance.ReceivedInstruction += OnReceivedInstruction;

      commandLevel = new CmdLevel("PRIRORA", "PRIRORA vendor ConMon commands");
      // Every imported Command's BuildCmd is read here, so an export whose getter throws breaks
      // composition of this whole command.
      foreach (var command in commands)
        commandLevel.AddCmd(command.BuildCmd);
    }

    // Trace all message instructions seen by the message handler.
    private void OnReceivedInstruction(object sender, InstructionEventArgs e)
    {
      // Event id is always 0; only direction, channel type and the instruction text tell entries
      // apart.
      trace.TraceEvent(TraceEventType.Information, 0,
        "PRIRORA Vendor message handler got {0} instruction on {1} channel: {2}", e.Direction, e.ChannelType, e.Instruction);
    }
  }
}

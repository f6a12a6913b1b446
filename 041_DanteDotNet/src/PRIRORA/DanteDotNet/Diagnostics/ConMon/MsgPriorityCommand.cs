/*
 * Registers a MsgPriority command that prints the message handler's current thread priority when
 * called without an argument, or otherwise parses the argument as a ThreadPriority and applies it
 * through the inherited Client.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
// ReSharper disable EmptyConstructor

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon {

  /// <summary>
  /// Command to set the thread priority of a DIAG Message handler.
  /// </summary>
  [Export(typeof(Command))]
  sealed class MsgPriorityCommand : Command {
    /// <summary>Creates a new MsgPriority command.</summary>
    public MsgPriorityCommand() {
    }

    /// <inheritdoc/>
    public override CmdBase Cmd =>
      new Cmd("MsgPriority",
        "Set Diagnostic Message Priority.",
        SetPriority,
        new OptionalArgument(
          "priority",
          "Priority mode to use (" + GetMaxEnumMemberListString(typeof(ThreadPriority)) + ")"));

    private void SetPriority(UserArgumentValues userArgs) {
      if (!userArgs.ArgumentIsPresent("priority")) {
        ThreadPriority? threadPriority = Client.GetMessageThreadPriority();
        // A null result from the client prints nothing, so the command stays silent when no
        // priority is reported.
        if (threadPriority != null) {
          Console.WriteLine("Current priority: {0}",
            threadPriority.Value);
        }
      }
      else {
        userArgs.GetEnumValueForArgument("priority",
          out ThreadPriority priority);
        Client.SetMessageThreadPriority(priority);
      }
    }

    /// <summary>
    /// Builds the help text by appending every name of the given enum in Enum.GetNames order, each
    /// followed by a bar, so the bar also ends the string.
    /// </summary>
    private string GetMaxEnumMemberListString(Type t) {
      var names = Enum.GetNames(t);
      StringBuilder namesBuilder = new StringBuilder();
      foreach (var name in names) {
        namesBuilder.Append(name);
        namesBuilder.Append("|");
      }

      return namesBuilder.ToString();
    }
  }
}

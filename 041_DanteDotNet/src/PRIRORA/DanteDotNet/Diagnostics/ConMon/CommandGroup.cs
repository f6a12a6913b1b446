using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon {
  /// <summary>A command level that collects additional imported commands.</summary>
  /// <typeparam name="TCommand">The type of the imported commands.</typeparam>
  internal abstract class CommandGroup<TCommand> : Command
    where TCommand : Command {
    /// <summary>
    /// Filled by MEF composition, so it is null until the part is composed and Cmd must not be read
    /// before then.
    /// </summary>
    [ImportMany]
    private IEnumerable<TCommand> subCommands;

    /// <summary>Gets the command level the imported commands are added to.</summary>
    public abstract CmdLevel Level { get; }

    /// <summary>Creates a <see cref="CommandGroup{TCommand}"/>.</summary>
    protected CommandGroup() {
    }

    /// <inheritdoc/>
    public override CmdBase Cmd {
      // Each read adds every imported command to the level again, so reading Cmd twice on the same
      // Level instance would register the sub-commands twice.
      get {
        CmdLevel level = Level;

        foreach (TCommand cmd in subCommands) {
          level.AddCmd(cmd.Cmd);
        }

        return level;
      }
    }
  }
}

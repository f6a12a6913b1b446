using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon {
  /// <summary>Adds ConMon-related commands to the command tree.</summary>
  [Export(typeof(ICommand))]
  class ConMonCommands : ICommand {
    private readonly CmdLevel conMonLevel;

    /// <summary>
    /// Creates a <see cref="ConMonCommands"/>.
    /// </summary>
    /// <param name="commands">
    /// The list of <see cref="Command"/> objects specifying the ConMon
    /// commands.
    /// </param>
    [ImportingConstructor]
    public ConMonCommands(
      [ImportMany] IEnumerable<Command> commands) {
      // The level is built once at composition time, so commands exported later are not picked up.
      conMonLevel = CreateConMonLevel(commands);
    }

    private static CmdLevel CreateConMonLevel(
      IEnumerable<Command> commands) {
      CmdLevel level =
        new CmdLevel(
          "Conmon",
          "ConMon commands");
      foreach (Command cmd in commands) {
        level.AddCmd(cmd.Cmd);
      }

      return level;
    }

    /// <summary>
    /// Adds the one prebuilt level object; calling this for several parent levels shares that same
    /// instance.
    /// </summary>
    void ICommand.AddToLevel(CmdLevel level) {
      level.AddCmd(conMonLevel);
    }
  }
}

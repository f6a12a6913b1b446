using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.Diagnostics
{
  /// <summary>
  /// Interface for a contribution to the command interpreter.
  /// </summary>
  internal interface ICommandGroup
  {
    /// <summary>
    /// Create the command for this group.
    /// </summary>
    CmdBase CommandGroupCmd();
  }
}

using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  /// <summary>Represents extended test command.</summary>
  public interface ICommand
  {
    /// <summary>Adds additional information (options, description, handlers etc.) to corresponding command level.</summary>
    /// <param name="level">The level to add the information.</param>
    void AddToLevel(CmdLevel level);
  }
}
